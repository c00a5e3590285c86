/*
 * The library parts that other drivers and devices use: the SDK base's useApply route, the
 * linker's retry with its 'Invalid Pin.' filter, the interlock button list and AES ECB.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// A minimal CPLLCSDKExtension with one Host item that the tests expect to be required. It
        /// records each apply's Host value and counts update calls, and badPin makes the apply
        /// report a PIN error.
        /// </summary>
        private class Driver : CPLLCSDKExtension
        {
            public List<string> applied = new List<string>();
            public int updates;
            public bool badPin;

            public Driver() : base(new DriverControllerCreationArgs(), new DriverImplementationResources(), new SOLNOTECBaseDevice(), new CPLLCSDKDeviceSettings(), "Library Driver")
            {
                nd = new CPLLCSDKAttributes(this);
                nd.addString("Host", "", "", string.Empty, true, false);
                // The first action runs during an apply and may add errors to eDict. The second is
                // counted, and the tests expect it to run only after an apply that ended with no
                // errors.
                useApply(() =>
                {
                    applied.Add(nd.getString("Host"));
                    if (badPin) { eDict["PIN"] = "Invalid Pin."; }
                }, () => updates++);
                establishConfiguration(ApplyConfigurationItems);
            }

            /// <summary>
            /// Lets the tests call linkAgain directly.
            /// </summary>
            public void retry(Action link) { linkAgain(link); }
        }

        [Fact]
        public void useApplyRunsStepsAfterACleanApply()
        {
            using (var driver = new Driver())
            {
                Assert.Equal("Required.", Host.apply(driver, "Host=")["Host"]);
                Assert.Null(Host.apply(driver, "Host=box"));
                // The failed apply with an empty Host never reached the apply step. So only box is
                // recorded, and the update count is one.
                Assert.Equal(new[] { "box" }, driver.applied);
                Assert.Equal(1, driver.updates);
                Assert.Equal("Unlicensed", driver.Properties["License"]);
            }
        }

        [Fact]
        public void retryingDropsInvalidPinOnTheFirstExpansionOnly()
        {
            using (var driver = new Driver { badPin = true })
            {
                // After linkAgain, the first InitialExpansion apply is expected to drop the
                // Invalid Pin. error, and the next one to report it again.
                driver.retry(() => { });
                Assert.Null(Host.apply(driver, DataDrivenConfigurationController.ApplyConfigurationAction.InitialExpansion, "Link", "Host=box"));
                Assert.Equal("Invalid Pin.", Host.apply(driver, DataDrivenConfigurationController.ApplyConfigurationAction.InitialExpansion, "Link", "Host=box")["PIN"]);
            }
        }

        [Fact]
        public void interlockKeepsOneModeSelected()
        {
            using (var driver = new Driver())
            {
                var list = new CPLLCSDKDeviceListInterlock(driver, new SOLNOTECListButtonsDevice { Name = "Scenes", coverType = "List" }, "Scene", 3);
                // The three modes are named Scene 1 to Scene 3, and the first is selected at the
                // start.
                Assert.Equal("Scene 1", list.Current);
                list.setMode("Scene 3");
                list.setMode("Scene 9");
                // A mode outside the list, Scene 9, is ignored. Scene 3 stays selected, and the
                // Scene Current property shows it too.
                Assert.Equal("Scene 3", list.Current);
                Assert.Equal("Scene 3", driver.Properties["Scene Current"]);
            }
        }

        [Fact]
        public void aesMatchesTheNistVectorAndRoundTrips()
        {
            byte[] key = Convert.FromHexString("2b7e151628aed2a6abf7158809cf4f3c");
            byte[] plain = Convert.FromHexString("6bc1bee22e409f96e93d7e117393172a");
            // A single 16-byte block, encrypted both through encrypt and through the reusable
            // encryptor, must match the expected known-answer ciphertext.
            Assert.Equal("3AD77BB40D7A3660A89ECAF32466EF97", Convert.ToHexString(SOLNOTECAesEcb.encrypt(key, plain, false)));
            using (var encryptor = SOLNOTECAesEcb.encryptor(key))
            {
                Assert.Equal("3AD77BB40D7A3660A89ECAF32466EF97", Convert.ToHexString(encryptor.TransformFinalBlock(plain, 0, 16)));
            }
            // Encrypting 10 bytes from offset 4 pads them to one 16-byte block. decrypt then
            // returns exactly those 10 bytes, plain[4..14].
            byte[] sealedData = SOLNOTECAesEcb.encrypt(key, plain, 4, 10);
            Assert.Equal(16, sealedData.Length);
            Assert.Equal(plain[4..14], SOLNOTECAesEcb.decrypt(key, sealedData));
        }
    }
}
