/*
 * Runs the registration flow end to end and checks the result code for each kind of request. Each
 * case builds a registration data model for one action state, wraps it in a view model carrying a
 * key or a licence file name, and passes it with a web server registrar to
 * RegistrationProcess.Register. Other tests check proxy form validation and its change events,
 * licence file lengths, and unregistering, which must delete the stored licence file. The "Licence
 * store" collection stops xUnit running these tests in parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using GarreTor.Framework.Registration;
using GarreTor.Interfaces.Enumerations;
using GarreTor.Registration;
using GarreTor.Utilities;
using Xunit;

namespace GarreTor.Tests.Registration
{
    [Collection("Licence store")]
    public class RegistrationProcessTests
    {
        /// <summary>
        /// Only Value1 of what Register returns is compared. The registrar always gets a proxy view
        /// model over a default ProxyInfo, so no test here goes through a configured proxy.
        /// </summary>
        private static RegistrationResult Register(RegistrationActionState state, string key = null, string file = null)
        {
            var model = new RegistrationDataViewModel(new RegistrationDataModel(state)) { LicenseKey = key, LicenseFileName = file };
            var registrar = new WebServerRegistrar(new ProxyInfoViewModel(new ProxyInfo()));
            return new RegistrationProcess(registrar, model).Register().Value1;
        }

        [Fact]
        public void TheServerRefusesAKey()
        {
            // The registration server runs only inside this using block and is disposed after the
            // assertion. The result is a server error, so the request got past the local key
            // checks and reached the server.
            using (new GarreTor.RegistrationServer.RegistrationServer(ConfigurationManager.AppSettings["RegistrationServer"]))
            {
                Assert.Equal(RegistrationResult.ServerErrorLicenseNotFound, Register(RegistrationActionState.UseLicenseKey, "ABCDEFGH12345678"));
            }
        }

        /// <summary>
        /// A licence file holds 36 bytes of product data and 40 hex characters, in base64.
        /// </summary>
        [Theory]
        [InlineData(104, RegistrationResult.KeyChecksumFail)]
        [InlineData(100, RegistrationResult.DataPacketTooShort)]
        [InlineData(-1, RegistrationResult.LicenseFileMissing)]
        public void TheKeyCheckRefusesALicenseFile(int length, RegistrationResult expected)
        {
            // The packet is 36 zero bytes plus 40 'A' bytes, 76 bytes in all, which base64 writes
            // as ceil(76/3)*4 = 104 characters. At 104 the whole packet is written and only its
            // checksum fails. At 100 it is cut short, giving DataPacketTooShort.
            string file = Path.Combine(TestFiles.NewFolder(), "license.txt");
            // With -1 nothing is written, so the path names a file that does not exist, giving
            // LicenseFileMissing.
            if (length > 0)
            {
                var packet = new byte[36].Concat(Encoding.ASCII.GetBytes(new string('A', 40))).ToArray();
                File.WriteAllText(file, Convert.ToBase64String(packet).Substring(0, length));
            }
            Assert.Equal(expected, Register(RegistrationActionState.UseLicenseFile, file: file));
        }

        [Fact]
        public void TheProxyFormIsValidWithTheIEProxyAndNoServerNameAndAgainWhenABadPortIsCleared()
        {
            // With the IE proxy selected, the form is valid even though ServerName is empty.
            var proxy = new ProxyInfoViewModel(new ProxyInfo()) { UseProxyInfo = true, UseIEProxy = true, LoginName = "me", LoginPassword = "secret" };
            Assert.True(proxy.IsValid);

            proxy.UseIEProxy = false;
            proxy.ServerName = "proxy";
            // "80a" is not a number, so the form becomes invalid.
            proxy.ServerPort = "80a";
            Assert.False(proxy.IsValid);
            var changed = new List<string>();
            // The handler is attached only after the invalid state is set up, so only the events
            // from clearing the port are recorded.
            proxy.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            proxy.ServerPort = "";
            Assert.True(proxy.IsValid);
            // Clearing the port raises ServerPort first and then IsValid, in that order.
            Assert.Equal(new[] { "ServerPort", "IsValid" }, changed);
        }

        [Fact]
        public void ALicenseFileEndingInANewlineHasTheRightLength()
        {
            string file = Path.Combine(TestFiles.NewFolder(), "license.txt");
            // The 104 characters match a full packet's base64 length. The file is valid only if
            // the trailing newline is not counted toward that length.
            File.WriteAllText(file, new string('A', 104) + Environment.NewLine);
            Assert.True(new RegistrationDataViewModel(new RegistrationDataModel(RegistrationActionState.UseLicenseFile)) { LicenseFileName = file }.IsValid);
        }

        [Fact]
        public void UnregisterRunsAdminBootstrapperAndRemovesTheStoredKey()
        {
            string path = GarreTorKey.LicenseFilePath;
            KeptFile.KeepLicense(() =>
            {
                FileUtilities.EnsureDirectoryExists(path);
                // The content does not matter. The test only checks that Unregister returns
                // Success and that the file is gone afterwards.
                File.WriteAllBytes(path, new byte[56]);
                Assert.Equal(RegistrationResult.Success, Register(RegistrationActionState.Unregister));
                Assert.False(File.Exists(path));
            });
        }
    }
}
