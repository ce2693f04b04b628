using BrinoRex.App.CloudStorage;
using BrinoRex.Core;
using BrinoRex.Core.Maui;
using BrinoRex.Modules.MediaLibrary.App;
using BrinoRex.Modules.MediaLibrary.Localization;
using MediaLibraryHost.Components;

var builder = WebApplication.CreateBuilder(args);
var settings = builder.Configuration.GetSection("MediaLibraryHost");
// Serves the module's and the stand-ins' static files from their projects when run from a build.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();

// The host's services, here from the stand-ins in stubs/: preferences in a JSON file, the
// localizer over the module's strings, and the folder picker and cloud drives from settings.
builder.Services.AddSingleton<IUserPreferences>(new JsonFileUserPreferences(
    Path.Combine(builder.Environment.ContentRootPath, settings["PreferencesFile"] ?? "preferences.json")));
builder.Services.AddSingleton<IBrinoRexLocalizer>(new ResourceBrinoRexLocalizer(MediaLibraryStrings.ResourceManager));
builder.Services.AddSingleton<IMauiFolderPicker>(new SettingFolderPicker(settings["PickedFolder"]));
builder.Services.AddSingleton<IMauiFolderAccessScopeService, UnscopedFolderAccessService>();
builder.Services.AddSingleton<ICloudStorageProviderRegistry>(new LocalFolderCloudStorageProviderRegistry(new Dictionary<string, string?>
{
    ["google_drive"] = settings["GoogleDriveFolder"],
    ["onedrive"] = settings["OneDriveFolder"],
}));
builder.Services.AddMediaLibrary();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapMediaLibraryAssets();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(BrinoRex.Modules.MediaLibrary.Components.Pages.MediaLibrary).Assembly);

app.Run();

public partial class Program;
