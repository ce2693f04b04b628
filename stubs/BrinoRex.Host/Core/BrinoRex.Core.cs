// Stand-in for the host's BrinoRex.Core library: the localizer and user-preference contracts the
// module calls, with small working implementations for the example host and the tests.
using System.Globalization;
using System.Resources;
using System.Text.Json;

namespace BrinoRex.Core;

public interface IBrinoRexLocalizer
{
    string this[string key, params object[] arguments] { get; }
}

/// <summary>Looks keys up in a resource manager; a missing key returns the key itself.</summary>
public sealed class ResourceBrinoRexLocalizer(ResourceManager resources) : IBrinoRexLocalizer
{
    public string this[string key, params object[] arguments]
    {
        get
        {
            var value = resources.GetString(key, CultureInfo.CurrentUICulture) ?? key;
            return arguments.Length == 0 ? value : string.Format(CultureInfo.CurrentCulture, value, arguments);
        }
    }
}

public interface IUserPreferences
{
    string? Get(string key, string defaultValue);

    void Set(string key, string value);
}

/// <summary>Preferences kept in memory for the life of the instance.</summary>
public class MemoryUserPreferences : IUserPreferences
{
    protected readonly Dictionary<string, string> Values = new(StringComparer.Ordinal);

    public string? Get(string key, string defaultValue)
    {
        lock (Values)
        {
            return Values.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }

    public virtual void Set(string key, string value)
    {
        lock (Values)
        {
            Values[key] = value;
        }
    }
}

/// <summary>Preferences kept in one JSON file, rewritten on every change.</summary>
public sealed class JsonFileUserPreferences : MemoryUserPreferences
{
    private readonly string _path;

    public JsonFileUserPreferences(string path)
    {
        _path = path;
        if (File.Exists(path))
        {
            foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? [])
                Values[pair.Key] = pair.Value;
        }
    }

    public override void Set(string key, string value)
    {
        lock (Values)
        {
            Values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path))!);
            File.WriteAllText(_path, JsonSerializer.Serialize(Values));
        }
    }
}
