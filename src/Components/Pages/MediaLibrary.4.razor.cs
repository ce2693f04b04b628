using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using BrinoRex.Blazor.Components;
using BrinoRex.Modules.MediaLibrary.Models;
using BrinoRex.Modules.MediaLibrary.Services;

namespace BrinoRex.Modules.MediaLibrary.Components.Pages;

/// <summary>
/// Gallery-style media library module with a left control panel and a center panel
/// that hosts the media grid and the inline player.
/// </summary>
public partial class MediaLibrary : ComponentBase, IAsyncDisposable
{
}
