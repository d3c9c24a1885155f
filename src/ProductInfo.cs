/*
 * Derives a product name from the assembly name and builds website links from it: a purchase link,
 * a product page link, a feedback link and tracking query parameters. The product-specific parts
 * rest on a short name taken from a fixed table. An unknown product gets an empty short name,
 * which the properties turn into a plain link or an empty string.
 */
using System;
using System.Diagnostics;
using System.Security;

internal static class ProductInfo {

    internal static readonly string AssemblyName = AssemblyUtilities.ProcessProductName(typeof(ProductInfo).Assembly);

    internal const string WebsiteUrl = "https://www.telrabex.example";
    internal const string PurchasePage = "Purchase.aspx";
    internal const string FeedbackPage = "Feedback.aspx";

    internal const string PurchaseUrl = WebsiteUrl + "/" + PurchasePage;
    internal const string FeedbackUrl = WebsiteUrl + "/" + FeedbackPage;

    // Get Application Infos
    internal static string GetProductShortName() {
        // Any name not in the table maps to an empty string, which ProductAnchor,
        // ProductPurchaseUrl and ProductPageUrl treat as an unknown product.
        switch (ProductName) {
            case "Cyvivia.Controls.ZoomPanel": return "ZoomPanel";
            case "Cyvivia.ReaderSvg":          return "ReaderSvg";
            case "Cyvivia.ReaderWmf":          return "ReaderWmf";
            case "Elvozo.Reader3ds":          return "Reader3ds";
            case "Elvozo.PowerToys":          return "PowerToys";
            case "Elvozo.DXEngine":           return "DXEngine";
            default: return "";
        }
    }

    internal static string ProductName {
        // Edition suffixes are stripped so all editions map to one name: "Name.Evaluation" becomes
        // "Name".
        get { return ProductInfo.AssemblyName.Replace(".Evaluation", "").Replace(".Universal", "").Replace(".Commercial", ""); }
    }

    internal static string ProductAnchor {
        get {
            string productURLPage = GetProductShortName();
            return (productURLPage == "") ? "" : "#" + productURLPage;
        }
    }

    internal static string ProductPurchaseUrl {
        get {
            string productURLPage = GetProductShortName();
            string url = PurchaseUrl;
            if (productURLPage != "") url += "#" + productURLPage;
            return url;
        }
    }

    internal static string ProductPageUrl {
        get {
            string productUrlPage = GetProductShortName();
            return (productUrlPage != "") ? WebsiteUrl + "/" + productUrlPage + ".aspx" : "";
        }
    }

    internal static string GetFeedbackUrl(string subject) {
        string feedbackURL = FeedbackUrl;
        // Only spaces are escaped: "Bad link" gives ?Subject=Bad%20link.
        if (subject != "") feedbackURL += "?Subject=" + subject.Replace(" ", "%20");

        return feedbackURL;
    }

    internal static string AddUtmParameters(string url, string utmSourceSuffix, string utmCampaign, string utmContent) {
        // A URL that already has a query gets & instead of ?, and utm_content is left out when
        // empty.
        string utmUrlChar = url.IndexOf('?') == -1 ? "?" : "&";

        return $"{url}{utmUrlChar}utm_source={ProductInfo.AssemblyName}{utmSourceSuffix}&utm_medium=app&utm_campaign={utmCampaign}{(string.IsNullOrEmpty(utmContent) ? "" : "&utm_content=" + utmContent)}";
    }

    [SecurityCritical]
    internal static void OpenUrl(string url) {
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
    }

}
