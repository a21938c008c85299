#pragma warning disable SA1801

using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Provides information about the git repository the compiling assemblies originated from.
/// </summary>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.9.50.28654")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// Gets the build configuration.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// Gets the file version applied to assemblies.
    /// </summary>
    internal const string AssemblyFileVersion = "11.0.1267.0";

    /// <summary>
    /// Gets the informational version applied to assemblies.
    /// </summary>
    internal const string AssemblyInformationalVersion = "11.0.1267+ca9fa42242";

    /// <summary>
    /// Gets the root assembly name.
    /// </summary>
    internal const string AssemblyName = "IconsLibrary";

    /// <summary>
    /// Gets the title applied to assemblies.
    /// </summary>
    internal const string AssemblyTitle = "IconsLibrary";

    /// <summary>
    /// Gets the version applied to assemblies.
    /// </summary>
    internal const string AssemblyVersion = "11.0.0.0";

    /// <summary>
    /// Gets the git commit hash of the most recent commit.
    /// </summary>
    internal const string GitCommitId = "ca9fa42242b6395e1a940d9a9efa31fdc8c3829e";

    /// <summary>
    /// Gets the default namespace of the local project.
    /// </summary>
    internal const string RootNamespace = "IconsLibrary";

    /// <summary>
    /// Gets the author date (in UTC) of the most recent commit.
    /// </summary>
    internal static readonly System.DateTime GitCommitAuthorDate = new System.DateTime(639277625450000000, System.DateTimeKind.Utc);

    /// <summary>
    /// Gets the date of the most recent commit (in UTC).
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(639277625450000000, System.DateTimeKind.Utc);

    /// <summary>
    /// Gets a value indicating whether this version is a prerelease.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// Gets a value indicating whether this version is a public release.
    /// </summary>
    internal const bool IsPublicRelease = true;
}
