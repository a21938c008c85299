#pragma warning disable
using System;
using System.Reflection;

/// <summary>
/// Provides compile-time information about the working copy from which this project is built.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.7.62.49309")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
	/// <summary>
	/// The default version specified in Version.json or Version.txt.
	/// </summary>
	/// <remarks>
	/// This has the general form {version}-{prerelease}.{height}+{commit}, where the {height} and {commit} segments are optional.
	/// </remarks>
	internal const string AssemblyInformationalVersion = "1.0.18+777b482e3d";
	/// <summary>
	/// The current unmodified name of the assembly.
	/// </summary>
	/// <remarks>
	/// This may contain simple parameter substitutions from MSBuild, such as the project name.
	/// </remarks>
	internal const string AssemblyName = "Google.Apis.Kiota.Gmail";
	/// <summary>
	/// The product name, if specified in Version.json or Version.txt.
	/// </summary>
	internal const string AssemblyTitle = "Google.Apis.Kiota.Gmail";

	/// <summary>
	/// The assembly version, in {major}.{minor}.{build}.{revision} form, where {build} and {revision} are always zero.
	/// </summary>
	/// <remarks>
	/// The field is a 4-tuple, which corresponds to .NET's required representation of assembly versions.
	/// <para>See https://docs.microsoft.com/dotnet/api/system.version?view=net-5.0#remarks for more information.</para>
	/// </remarks>
	internal const string AssemblyVersion = "1.0.0.0";

	/// <summary>
	/// Whether the version is a prerelease or not.
	/// </summary>
	internal const bool IsPrerelease = false;

	/// <summary>
	/// The source revision ID. This is often the Git commit hash.
	/// </summary>
	internal const string GitCommitId = "777b482e3de005323b97eb302ef3c02a5cfe4462";

	/// <summary>
	/// The date that GitCommitId was committed, according to the local builder's clock.
	/// </summary>
	internal static readonly DateTime GitCommitDate = new DateTime(639190969640000000L, DateTimeKind.Utc);

	/// <summary>
	/// The file version used for the assembly and NuGet package.
	/// </summary>
	/// <remarks>
	/// This has the general form {version}.{height}.
	/// </remarks>
	internal const string AssemblyFileVersion = "1.0.18.30587";

	/// <summary>
	/// The current MSBuild configuration.
	/// </summary>
	internal const string AssemblyConfiguration = "Release";

	/// <summary>
	/// Whether the current build was produced from source in a public repository or not.
	/// </summary>
	internal const bool IsPublicRelease = false;

	/// <summary>
	/// The root namespace of the project.
	/// </summary>
	internal const string RootNamespace = "Google.Apis.Kiota.Gmail";
}
