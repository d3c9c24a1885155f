using System.Collections;
using System.Linq;
using System.Resources;
using Xunit;

namespace Cyvivia.Controls.ZoomPanel.Tests
{
    public class ResourceTests
    {
        // ZoomPanel and the mini map load the cursors by these exact names; a missing one throws
        // when a panel is templated. The XAML resources are the default styles and the common
        // navigation resources that CommonNavigationResources loads.
        [Fact]
        public void Assembly_HoldsTheCursorsAndTheCompiledThemes()
        {
            var assembly = Library.Assembly;
            var names = assembly.GetManifestResourceNames();

            foreach (var cursor in new[] { "PanCursor", "PanCursorMouseDown", "RectangleCursor", "ZoomInCursor", "ZoomOutCursor" })
                Assert.Contains("Cyvivia.Controls.Resources.Cursors." + cursor + ".cur", names);

            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("Cyvivia.Controls.ZoomPanel.g.resources")))
            {
                var keys = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToList();

                Assert.Contains("themes/generic.baml", keys);
                Assert.Contains("themes/zoompanel/commonresources.baml", keys);
            }
        }
    }
}
