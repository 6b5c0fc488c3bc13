/*
 * Tests the shared pieces of BraneDor's base library. The configuration is looked up beside the
 * assemblies, FactoryBase creates types by name from a named assembly, WordTemplateGenerator
 * writes a Word package that passes validation, and Information builds reports on the system and
 * the process.
 */
using System;
using System.IO;
using System.Linq;
using BraneDor.Core.Utilities.Info;
using BraneDor.Factory;
using BraneDor.SignaturePolicy;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using GeneratedCode;
using Xunit;

namespace Security.Tests
{
    public class BaseLibraryTests
    {
        [Fact]
        public void ConfigurationIsFoundBesideTheAssembliesAndAMissingOneIsReported()
        {
            var map = BraneDorConfiguration.LoadExeConfigurationFileMap("IBraneDor.dll.config");
            // The configuration file is resolved against the application domain's base directory,
            // not against the current directory.
            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IBraneDor.dll.config"), map.ExeConfigFilename);
            Assert.NotNull(BraneDorConfiguration.LoadAppSettings("IBraneDor.dll.config").Settings["SignaturePolicy"]);

            // A missing configuration file throws FileNotFoundException instead of giving an empty
            // map.
            Assert.Throws<FileNotFoundException>(() => BraneDorConfiguration.LoadExeConfigurationFileMap("Missing.dll.config"));
        }

        [Fact]
        public void FactoryBaseCreatesTheNamedTypeFromItsAssembly()
        {
            // Given only the short type name and an assembly file name, the factory finds the type
            // inside that assembly. The result here is
            // BraneDor.SignaturePolicy.Xml.SignaturePolicy.
            var policy = FactoryBase<ISignaturePolicy>.NewInstance("SignaturePolicy", "BraneDor.SignaturePolicy.Xml.dll");
            Assert.Equal("BraneDor.SignaturePolicy.Xml.SignaturePolicy", policy.GetType().FullName);

            // An unknown type name in an assembly that does exist gives null, while an assembly
            // that cannot be found throws.
            Assert.Null(FactoryBase<ISignPolicyDigest>.NewInstance("NoSuchType", "BraneDor.SignaturePolicy.Xml.dll"));
            Assert.ThrowsAny<Exception>(() => FactoryBase<ISignPolicyInfo>.NewInstance("SignPolicyInfo", "NoSuch.dll"));
        }

        [Fact]
        public void WordTemplateIsAValidDocumentHoldingTheText()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".docx");
            try
            {
                // Disposing the package is what writes it to disk. The empty block only closes it.
                using (new WordTemplateGenerator().CreatePackage(path, "Шаблон документа"))
                {
                }

                using (var document = WordprocessingDocument.Open(path, false))
                {
                    // The validator reports no schema errors, and the title text ends up in a
                    // header part.
                    Assert.Empty(new OpenXmlValidator().Validate(document));
                    Assert.Contains(document.MainDocumentPart.HeaderParts, o => o.Header.InnerText == "Шаблон документа");
                    Assert.NotNull(document.MainDocumentPart.Document.Body);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void InformationReportsTheSystemAndTheProcess()
        {
            var os = new OSVersionInfo();
            // ProgramBits follows the bitness of the running process, not of the operating system.
            Assert.Equal(Environment.Is64BitProcess ? 64 : 32, os.ProgramBits);

            // The report is an HTML table whose rows read "Name = value".
            var osReport = Information.GetOsInformation();
            Assert.StartsWith("<table>", osReport);
            Assert.Contains("Version = " + Environment.OSVersion.Version, osReport);
            Assert.Contains("OSBits = " + os.OSBits, osReport);

            var processReport = Information.GetProcesInformation();
            Assert.Contains("FileName = ", processReport);
            Assert.EndsWith("</table>" + Environment.NewLine, processReport);

            // GetVersion gives the version of the assembly that holds DocumentCore.
            Assert.Equal(typeof(BraneDor.Core.DocumentCore).Assembly.GetName().Version.ToString(), Information.GetVersion());
        }
    }
}
