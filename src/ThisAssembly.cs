/// <summary>
/// Values are stamped at build time by Nerdbank.GitVersioning, so change the versioning settings
/// rather than this class. AssemblyVersion keeps only major and minor, while the file and
/// informational versions add a build number. The informational suffix is the short commit id.
/// IsPublicRelease and IsPrerelease are independent flags, so both being false describes a
/// non-public build without a prerelease tag.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.9.50.28654")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
[global::System.Diagnostics.DebuggerNonUserCode]
[global::System.Runtime.CompilerServices.CompilerGenerated]
internal static class ThisAssembly {
    /// <summary>The version number for this assembly.</summary>
    internal const string AssemblyVersion = "1.6.0.0";
    /// <summary>The version number for the file version resource.</summary>
    internal const string AssemblyFileVersion = "1.6.3518.53957";
    /// <summary>The informational version number for this assembly.</summary>
    internal const string AssemblyInformationalVersion = "1.6.3518+d2c549588e";
    /// <summary>The commit id from which this assembly was built.</summary>
    internal const string GitCommitId = "d2c549588e5bb86482b5c87e0b62302025ac8c3a";
    /// <summary>The date of the commit from which this assembly was built.</summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(639196888710000000L, global::System.DateTimeKind.Utc);
    /// <summary>The date the commit was authored.</summary>
    internal static readonly global::System.DateTime GitCommitAuthorDate = new global::System.DateTime(639196888710000000L, global::System.DateTimeKind.Utc);
    /// <summary>Whether the assembly is "public release" (aka final release) or not (potentially a prerelease).</summary>
    internal const bool IsPublicRelease = false;
    /// <summary>Whether the assembly is a prerelease.</summary>
    internal const bool IsPrerelease = false;
    /// <summary>The build configuration, i.e. Debug or Release.</summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>Gets the name of the root namespace.</summary>
    internal const string RootNamespace = "BrinoRex.Modules.MediaLibrary";
    /// <summary>Gets the name of the assembly's own DLL.</summary>
    internal const string AssemblyName = "BrinoRex.Modules.MediaLibrary";
    /// <summary>Gets the assembly's own title.</summary>
    internal const string AssemblyTitle = "BrinoRex.Modules.MediaLibrary";
}
