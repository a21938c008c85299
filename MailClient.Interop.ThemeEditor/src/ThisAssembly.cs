using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable SA1300 // Element should begin with upper-case letter
#pragma warning disable RS0016 // Add public types and members to the declared API
#pragma warning disable CA1861
#pragma warning disable CA1307
#pragma warning disable CA2211

/// <summary>
/// A simple class to expose constants about this assembly that are injected at build time.
/// </summary>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.5.113.2217"), ExcludeFromCodeCoverage]
internal static class ThisAssembly {
    /// <summary>
    /// The version of the assembly according to NBGV.
    /// </summary>
    internal const string AssemblyInformationalVersion = "9.2.1628+a307a94e7c";

    /// <summary>
    /// The name of the assembly.
    /// </summary>
    internal const string AssemblyName = "MailClient.Interop.ThemeEditor";

    /// <summary>
    /// The title of the assembly, typically the project name.
    /// </summary>
    internal const string AssemblyTitle = "MailClient.Interop.ThemeEditor";

    /// <summary>
    /// The configuration this assembly was built in.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The git commit ID for the source utilized in this build.
    /// </summary>
    internal const string GitCommitId = "a307a94e7c4a79aaff48128698b9c9841e934fc7";

    /// <summary>
    /// Indicates whether this build is a public release.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// Indicates whether this build was the result of a pre-release build.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// the commit date of the last commit in the source tree.
    /// </summary>
    internal static readonly System.DateTime GitCommitDate = new System.DateTime(638129170050000000L, System.DateTimeKind.Utc);

    /// <summary>
    /// The root namespace the assembly was defined in.
    /// </summary>
    internal const string RootNamespace = "MailClient.Interop.ThemeEditor";

    /// <summary>
    /// The assembly version.
    /// </summary>
    internal const string AssemblyVersion = "9.2.0.0";

    /// <summary>
    /// The file version.
    /// </summary>
    internal const string AssemblyFileVersion = "9.2.1628.0";
}
