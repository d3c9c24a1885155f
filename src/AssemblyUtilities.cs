using System.Reflection;

/// <summary>
/// Assembly helpers used by ProductInfo and ExceptionReporter.
/// </summary>
internal static class AssemblyUtilities {
    /// <summary>
    /// Returns the simple name of the assembly, for example "Cyvivia.Controls.ZoomPanel".
    /// </summary>
    internal static string ProcessProductName(Assembly assembly) {
        return assembly.GetName().Name;
    }
}
