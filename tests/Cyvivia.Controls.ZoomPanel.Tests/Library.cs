using System.Reflection;
using Cyvivia.Licensing.ZoomPanel;

namespace Cyvivia.Controls.ZoomPanel.Tests
{
    // Mono cannot decode the library's ThemeInfo attribute (PresentationFramework is missing), and
    // it aborts when it checks InternalsVisibleTo for a direct call to an internal member. The
    // tests therefore reach the internal members through reflection.
    internal static class Library
    {
        public static readonly Assembly Assembly = typeof(LicenseHelper).Assembly;

        private const BindingFlags StaticMembers = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static object Get(string typeName, string memberName)
        {
            var type = Assembly.GetType(typeName, true);
            var property = type.GetProperty(memberName, StaticMembers);

            return property != null ? property.GetValue(null) : type.GetField(memberName, StaticMembers).GetValue(null);
        }

        public static object Call(string typeName, string methodName, params object[] arguments)
        {
            return Assembly.GetType(typeName, true).GetMethod(methodName, StaticMembers).Invoke(null, arguments);
        }
    }
}
