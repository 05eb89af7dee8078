/*
 * Holds fixed identity, build and source-revision values for this assembly, and declares an
 * internal SkipLocalsInitAttribute in System.Runtime.CompilerServices so that code here can apply
 * that attribute by its usual name.
 */
using System;

internal static class ThisAssembly
{
    /// <summary>
    /// These are const fields, so each value is compiled into every place that reads it.
    /// </summary>
    internal const string AssemblyVersion = "7.1.0.0";
    internal const string AssemblyFileVersion = "7.1.3.1";
    internal const string AssemblyInformationalVersion = "7.1.3+0ce64d053b";
    internal const string AssemblyName = "Microsoft.Toolkit.Uwp.UI.Animations";
    internal const string AssemblyTitle = "Microsoft.Toolkit.Uwp.UI.Animations";
    internal const string AssemblyConfiguration = "Release";
    internal const string GitCommitId = "0ce64d053be11e928408393175851516bd253ccf";
    internal const bool IsPublicRelease = true;
    internal const bool IsPrerelease = false;
    internal const string RootNamespace = "Microsoft.Toolkit.Uwp.UI.Animations";
    /// <summary>
    /// This is static readonly rather than const because C# cannot declare a DateTime constant; the
    /// tick count is read as UTC.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(638029187870000000L, DateTimeKind.Utc);
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Specifies that the method that follows should not have locals init.
    /// </summary>
    /// <remarks>
    /// Used by the runtime when invoking the method that follows.
    /// </remarks>
    [AttributeUsage(
        AttributeTargets.Module |
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Interface |
        AttributeTargets.Constructor |
        AttributeTargets.Event |
        AttributeTargets.Method |
        AttributeTargets.Property,
        Inherited = false)]
    internal sealed class SkipLocalsInitAttribute : Attribute
    {
    }
}
