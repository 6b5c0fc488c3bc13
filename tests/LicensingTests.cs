/*
 * Drives the licence store through LicenseConfiguration and LicenseHelper against a temporary
 * folder. A stub Verify accepts any file that starts with an ASCII mark and hands back the bytes
 * after it. Tests write files into that folder, reload or save through LicenseConfiguration, and
 * check what stays on disk and what the licence checks report. The server test starts a local
 * LicenseServer on a free loopback port, on a thread of its own. PdfDocumentTests reuses
 * TestConfiguration to build its licence proxy.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using BraneDor.Core.Service.License;
using BraneDor.Core.Service.License.Server;
using BraneDor.Core.Utilities.Properties;
using BraneDor.Licensing;
using BraneDor.Licensing.Enum;
using BraneDor.SignaturePolicy.Factory;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The licence store and the licence server client as a host uses them. No file here is a
    /// licence: the test configuration's Verify only unwraps files marked as signed, and what they
    /// carry is not a licence.
    /// </summary>
    public class LicensingTests : IDisposable
    {
        /// <summary>
        /// VerifyMarked requires this prefix; a file without it counts as unsigned.
        /// </summary>
        private static readonly byte[] SignedMark = Encoding.ASCII.GetBytes("SIGNED-BY-TEST:");

        /// <summary>
        /// A new folder for each test instance, removed in Dispose.
        /// </summary>
        private readonly TestConfiguration _configuration = new TestConfiguration
        {
            LicenseDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName
        };

        public void Dispose()
        {
            Directory.Delete(_configuration.LicenseDirectory, true);
        }

        internal class TestConfiguration : ILicenseConfiguration
        {
            public string LicenseUrl { get; set; }
            public LicenseHelper.VerifyDelegate Verify { get { return VerifyMarked; } }
            public string LicenseDirectory { get; set; }
            public string LicenseExtension { get { return ".lic"; } }
            public string Program { get { return "Security.Tests"; } }
        }

        private static bool VerifyMarked(byte[] signature, string extension, out byte[] data)
        {
            // data is set even when the mark is missing, so only the return value decides; for a
            // file shorter than the mark, Take yields fewer bytes and SequenceEqual is false.
            data = signature.Skip(SignedMark.Length).ToArray();
            return signature.Take(SignedMark.Length).SequenceEqual(SignedMark);
        }

        private string Write(string name, byte[] content)
        {
            var path = Path.Combine(_configuration.LicenseDirectory, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        private static int FreePort()
        {
            // Port 0 lets the OS choose a free port; the listener is stopped once the port is
            // read, so the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void LicenceFolderRefusesUnverifiedFilesAndFilesThatAreNoLicence()
        {
            // XML without the mark: Verify refuses it, so Load throws with the bad-licence
            // message.
            var forged = Write("forged.lic", Encoding.UTF8.GetBytes("<License><Id>1</Id></License>"));
            // This file carries the mark, so it passes Verify, but the unwrapped bytes are no
            // licence, so Load still throws.
            var notLicence = Write("plain.lic", SignedMark.Concat(Encoding.UTF8.GetBytes("not a licence")).ToArray());

            var helper = new LicenseHelper();
            helper.Verify += _configuration.Verify;
            Assert.Equal(Strings.LicenseHelper_BadLicense, Assert.Throws<Exception>(() => helper.Load(new FileInfo(forged), ".lic", "1234567890")).Message);
            Assert.ThrowsAny<Exception>(() => helper.Load(new FileInfo(notLicence), ".lic", "1234567890"));

            // With no good licence beside them, the refused files are kept.
            Assert.Empty(new LicenseConfiguration(_configuration).ReloadLicense(true));
            Assert.True(File.Exists(forged) && File.Exists(notLicence));
        }

        [Fact]
        public void WithoutAValidLicenceNothingIsCoveredAndNoBatchModeIsGiven()
        {
            // The mark followed by 16 zero bytes passes Verify but is no licence, so the reload
            // leaves no valid licence.
            Write("plain.lic", SignedMark.Concat(new byte[16]).ToArray());
            var configuration = new LicenseConfiguration(_configuration);
            configuration.ReloadLicense(true);

            // The path is relative to the working directory, so Data/SamplePolicy.xml must be
            // present where the tests run.
            var policy = SignaturePolicyFactory.NewInstance(new FileInfo(Path.Combine("Data", "SamplePolicy.xml")));
            // index is passed by ref; starting it at 3 shows that ValidLicense leaves it unchanged
            // when it refuses.
            var index = 3;
            var covered = 0;
            // The callback counts the licences applied; with none valid it must never run.
            Assert.False(configuration.ValidLicense("7CF85A114A8661B1040000008CC607007AF40900", "12345678", "1234567890",
                DateTime.Now, policy, license => covered++, ref index));
            Assert.Equal(3, index);
            Assert.Equal(0, covered);

            Assert.Equal(EPacketMode.None, configuration.PacketMode);
            // The limits are static members of LicenseManager, not properties of this
            // configuration.
            Assert.Equal(0, LicenseManager.ThreadCountLimit);
            Assert.Equal(0, LicenseManager.DocumentCountLimit);
        }

        /// <summary>
        /// Runs test on a thread of its own. Mono's WCF channels complete the TransactionScope they
        /// open but never dispose of it, which leaves it current on the thread that opened them;
        /// later tests on that thread would meet it (System.Data.SQLite reads Transaction.Current).
        /// </summary>
        private static void OnOwnThread(Action test)
        {
            Exception error = null;
            // The exception is caught on the worker thread and rethrown on the test thread through
            // ExceptionDispatchInfo, which keeps its stack trace; without the catch, a failed
            // assertion would go unhandled on the worker instead of failing this test.
            var thread = new Thread(() =>
            {
                try { test(); }
                catch (Exception ex) { error = ex; }
            });
            thread.Start();
            // Join comes before error is read, so the worker's write is complete and visible.
            thread.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        [Fact]
        public void LicenceServerRequestsComeBackRefusedAndAnUnreachableServerFails()
        {
            OnOwnThread(() =>
            {
                // The URL goes into the shared _configuration, so the configuration and the server
                // use the same address.
                _configuration.LicenseUrl = string.Format("http://127.0.0.1:{0}/LicenseServer", FreePort());
                var configuration = new LicenseConfiguration(_configuration);

                using (LicenseServer.Start(_configuration.LicenseUrl))
                {
                    // The local server refuses, so no licence file is written to the folder.
                    configuration.LoadLicense("7CF85A11", "1234567890", "12345678");
                    Assert.Empty(Directory.GetFiles(_configuration.LicenseDirectory));

                    var server = configuration.GetLicenseServiceHelper(_configuration.LicenseUrl);
                    // The fault message quotes the requested key, which shows that the server
                    // received it.
                    Assert.Contains("\"ABC-123\"", Assert.ThrowsAny<FaultException>(() => server.LoadLicense("ABC-123")).Message);
                    Assert.Contains("user@mail.example", Assert.ThrowsAny<FaultException>(() => server.ResendActivationCode("user@mail.example")).Message);
                }

                // Once the using block has disposed the server, the same call finds no listener
                // and fails with CommunicationException.
                Assert.ThrowsAny<CommunicationException>(() => configuration.LoadLicense("7CF85A11", "1234567890", "12345678"));
            });
        }

        [Fact]
        public void SavedLicenceFilesAreKeptOnceAndDeletedWithTheirLicence()
        {
            var configuration = new LicenseConfiguration(_configuration);
            var bytes = Encoding.UTF8.GetBytes("licence file as the server sent it");

            // The first save returns true; saving the same bytes again returns false and adds no
            // file, hence Single below.
            Assert.True(configuration.SaveLicense(bytes, false));
            Assert.False(configuration.SaveLicense(bytes, true));
            var file = Directory.GetFiles(_configuration.LicenseDirectory).Single();
            // The whole file name, extension included, is 32 characters long.
            Assert.Equal(32, Path.GetFileName(file).Length);
            Assert.Equal(bytes, File.ReadAllBytes(file));

            // The licence window hands over the licence it shows, which knows its file.
            var shown = new LicenseHelper();
            // The file is set through reflection, giving the helper the file that a loaded licence
            // would carry.
            typeof(LicenseHelper).GetProperty("File").SetValue(shown, new FileInfo(file));
            Assert.True(configuration.DeleteLicense(shown));
            Assert.False(File.Exists(file));
            // A helper with no file has nothing to delete, so DeleteLicense returns false.
            Assert.False(configuration.DeleteLicense(new LicenseHelper()));
        }
    }
}
