using System.Threading;
using Cyvivia.Controls;
using Cyvivia.Licensing.ZoomPanel;

/// <summary>
/// Runs the licence check for the first ZoomPanel of a process.
/// </summary>
internal static class ZoomPanelInitializer {
    private static int s_isInitialized;

    /// <summary>
    /// Called from the ZoomPanel constructor. This build holds no licence key verifier, so no
    /// licence set with LicenseHelper.SetLicense can be accepted: the first panel of a process
    /// always shows the licensing dialog, and later panels show nothing.
    /// </summary>
    internal static void Initialize(ZoomPanel zoomPanel) {
        if (Interlocked.Exchange(ref s_isInitialized, 1) != 0)
            return;

        string[] licenseData = LicenseHelper.LicenseData;

        string message = licenseData == null
            ? "No license was set for " + ProductInfo.ProductName + " (call LicenseHelper.SetLicense before the first ZoomPanel is created)."
            : "The license set for '" + licenseData[0] + "' could not be verified.";

        var licenseWindow = new LicenseWindow() {
            WindowTitle = ProductInfo.ProductName + " license",
            Heading = ProductInfo.GetProductShortName() + " is not licensed",
            MessageText = message + "\n\nTo purchase a license visit:\n" + ProductInfo.ProductPurchaseUrl,
            ShowCancelButton = false
        };

        licenseWindow.ShowWindow(asDialog: true);
    }
}
