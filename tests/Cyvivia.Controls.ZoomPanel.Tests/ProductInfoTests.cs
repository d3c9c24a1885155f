/*
 * Reads ProductInfo's internal members through Library's reflection helpers. It checks that the
 * product names, anchor and web links are built from the assembly's simple name, how a feedback
 * subject is escaped, and how tracking parameters are appended to a link.
 */
using Xunit;

namespace Cyvivia.Controls.ZoomPanel.Tests
{
    public class ProductInfoTests
    {
        /// <summary>
        /// The type is looked up by its bare name, since ProductInfo is declared outside any
        /// namespace and GetType would otherwise throw.
        /// </summary>
        private static object Get(string memberName) => Library.Get("ProductInfo", memberName);

        private static object Call(string methodName, params object[] arguments) => Library.Call("ProductInfo", methodName, arguments);

        [Fact]
        public void NamesAndLinks_AreDerivedFromTheAssemblyName()
        {
            Assert.Equal("Cyvivia.Controls.ZoomPanel", Get("AssemblyName"));
            Assert.Equal("Cyvivia.Controls.ZoomPanel", Get("ProductName"));
            // The short name and the anchor both use only the final segment of the assembly name.
            Assert.Equal("ZoomPanel", Call("GetProductShortName"));
            Assert.Equal("#ZoomPanel", Get("ProductAnchor"));

            Assert.Equal("https://www.telrabex.example/Purchase.aspx#ZoomPanel", Get("ProductPurchaseUrl"));
            Assert.Equal("https://www.telrabex.example/ZoomPanel.aspx", Get("ProductPageUrl"));
        }

        [Fact]
        public void GetFeedbackUrl_EscapesSpacesOnly_AndAddsNoSubjectForAnEmptyOne()
        {
            // Only the space becomes %20; the ampersand passes through unescaped.
            Assert.Equal("https://www.telrabex.example/Feedback.aspx?Subject=Zoom%20Panel&more", Call("GetFeedbackUrl", "Zoom Panel&more"));
            // An empty subject gives the bare feedback page with no query string.
            Assert.Equal("https://www.telrabex.example/Feedback.aspx", Call("GetFeedbackUrl", ""));
        }

        [Fact]
        public void AddUtmParameters_StartsOrExtendsTheQueryString()
        {
            // A link without a query gets '?'. The source is the product name followed by the
            // given suffix, and utm_content is added for non-empty content.
            Assert.Equal("https://a.example/p?utm_source=Cyvivia.Controls.ZoomPanel-dialog&utm_medium=app&utm_campaign=license&utm_content=x",
                         Call("AddUtmParameters", "https://a.example/p", "-dialog", "license", "x"));

            // An existing query is extended with '&'. An empty suffix leaves the bare product name
            // as the source, and empty content adds no utm_content.
            Assert.Equal("https://a.example/p?id=1&utm_source=Cyvivia.Controls.ZoomPanel&utm_medium=app&utm_campaign=c",
                         Call("AddUtmParameters", "https://a.example/p?id=1", "", "c", ""));
        }
    }
}
