using System;
using Cyvivia.Licensing.ZoomPanel;
using Xunit;

namespace Cyvivia.Controls.ZoomPanel.Tests
{
    public class LicenseHelperTests
    {
        // SetLicense stores a licence once per process, so the whole sequence is one test.
        [Fact]
        public void SetLicense_ChecksArguments_AcceptsKnownTypeInAnyCase_AndRefusesASecondCall()
        {
            Assert.Throws<ArgumentNullException>(() => LicenseHelper.SetLicense(null, "SingleDeveloperLicense", "key"));
            Assert.Throws<ArgumentNullException>(() => LicenseHelper.SetLicense("Owner", null, "key"));
            Assert.Throws<ArgumentNullException>(() => LicenseHelper.SetLicense("Owner", "SingleDeveloperLicense", null));

            var unknownType = Assert.Throws<ArgumentException>(() => LicenseHelper.SetLicense("Owner", "FreeLicense", "key"));
            Assert.Contains("'FreeLicense'", unknownType.Message);

            // The refused calls stored nothing, so this one is the first that is accepted.
            LicenseHelper.SetLicense("Owner", "teamDEVELOPERlicense", "key");

            Assert.Throws<InvalidOperationException>(() => LicenseHelper.SetLicense("Owner", "TeamDeveloperLicense", "key"));
        }
    }
}
