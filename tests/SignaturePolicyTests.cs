/*
 * xUnit tests that load a sample signature policy from an XML file in the test output folder,
 * check its fields, and load it again from text, bytes and a file through the factory.
 * AssertSample holds the checks the sample must pass and is reused after each reload, so a field
 * dropped on writing fails there. Other tests build a policy from the part factories, check that
 * the hash is stable, read other names of enum values, and sort signers. No state is shared
 * between tests; the sample text is read from disk on each access.
 */
using System;
using System.IO;
using System.Linq;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Enum;
using BraneDor.SignaturePolicy.Factory;
using Xunit;

namespace Security.Tests
{
    public class SignaturePolicyTests
    {
        /// <summary>
        /// Reads the file on every get, so each test gets fresh text; File.ReadAllText throws if
        /// Data/SamplePolicy.xml was not copied beside the test assembly.
        /// </summary>
        internal static string SampleXml
        {
            get { return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "SamplePolicy.xml")); }
        }

        internal static void AssertSample(ISignaturePolicy policy)
        {
            Assert.Equal("TEST_Рахунок-фактура", policy.Name);
            Assert.Equal(new Guid("2b2c1478-c1c9-4383-9a34-8d5e26fee9e9"), policy.Id);
            Assert.Equal("ТОВ «Зразок»", policy.PolicyIssuerName);

            // Single throws when the sample has zero or several signers, so the signer count is
            // checked as well.
            var signer = policy.SignerCollection.Single();
            Assert.Equal("SignerP1", signer.Id);
            Assert.Equal(ESignPolicyDeleted.AuthorOnly, signer.Deleted);
            Assert.Equal(ESignPolicyRole.PS, signer.Role);
            Assert.Equal(ESignType.Personal, signer.SignType);
            Assert.True(signer.Mandatory);
            Assert.Equal("тест-група Петренко", signer.GroupName);
            Assert.NotNull(signer.TimingAndSequence);

            var commitment = signer.CommitmentCollection.Single();
            Assert.Equal("ВИКОНАВЕЦЬ", commitment.Text);
            Assert.Equal("qwerty@mail.example", commitment.Email);
            var item = commitment.CommitmentItemCollection.Single();
            Assert.Equal("7CF85A114A8661B1040000008CC607007AF40900", item.SerialNumber);
            Assert.Equal("Петренко", item.Value);

            // Order matters here: the signer's labels must come back as 12 then 13.
            Assert.Equal(new[] { "12", "13" }, signer.LabelCollection.Select(o => o.Id));
            var bottom = policy.LabelCollection.Single(o => o.Id == "12");
            Assert.Equal(ESignatureLabelPosition.Buttom, bottom.Position);
            Assert.Contains("%%commitmenttext%%", bottom.Body.Template);
            // The signer's first label must be the very object held in the policy's label list, so
            // a separate copy fails.
            Assert.Same(bottom, signer.LabelCollection[0]);
        }

        [Fact]
        public void SamplePolicyLoadsFromTextAndWritesXmlThatLoadsAgain()
        {
            var policy = SignaturePolicyFactory.NewInstance(SampleXml);
            AssertSample(policy);

            // Loading the written XML must give equal hashes, so nothing the hash covers is lost
            // in the rewrite.
            var again = SignaturePolicyFactory.NewInstance(policy.ToXml());
            AssertSample(again);
            Assert.Equal(policy.GetHash(), again.GetHash());
        }

        [Fact]
        public void PolicySavedToFileLoadsFromFile()
        {
            // GetTempFileName creates an empty file; the finally block deletes it even when an
            // assertion throws.
            var file = new FileInfo(Path.GetTempFileName());
            try
            {
                SignaturePolicyFactory.NewInstance(SampleXml).Save(file);
                AssertSample(SignaturePolicyFactory.NewInstance(file));
            }
            finally
            {
                file.Delete();
            }
        }

        [Fact]
        public void PolicyBuiltThroughThePartFactoriesRoundTrips()
        {
            var policy = SignaturePolicyFactory.NewInstance();
            policy.Id = Guid.NewGuid();
            policy.Name = "Договір";
            policy.DateOfIssue = new DateTime(2024, 5, 1);

            var label = SignatureLabelFactory.NewInstance();
            label.Id = "7";
            label.Type = ESignatureLabelType.Pdf;
            // Background and Location are used without being created, so the test relies on the
            // factory's label having them already.
            label.Background.Type = ESignatureLabelBackground.Color;
            label.Background.Value = "Gainsboro";
            label.Location.RightUpperX = 110;
            var line = SignatureLabelLineFactory.NewInstance();
            line.Alignment = "Center";
            line.Font.Size = "14";
            line.Font.Style = "Bold";
            // Uses the same double-percent form as the sample's %%commitmenttext%% template.
            line.Template = "%%" + SignatureLabelReplace.CertificateCommonName + "%%";
            label.AddLine(line);
            policy.LabelCollection.Add(label);

            var signer = SignerFactory.NewInstance();
            signer.Id = "SignerP2";
            signer.SignType = ESignType.Seal;
            signer.Deleted = ESignPolicyDeleted.Never;
            // The same label object goes into both the policy and the signer, as in the sample.
            signer.LabelCollection.Add(label);
            var commitment = CommitmentFactory.NewInstance();
            commitment.Text = "ЗАТВЕРДЖУЮ";
            var item = CommitmentItemFactory.NewInstance();
            item.Edrpou = "12345678";
            commitment.CommitmentItemCollection.Add(item);
            signer.CommitmentCollection.Add(commitment);
            var relation = RelationFactory.NewInstance();
            // The relation names SignerP1, which this policy does not contain; the value must
            // still survive the round trip.
            relation.SignerId = "SignerP1";
            relation.MaxDelta.DeltaDays = 2;
            signer.TimingAndSequence.RelationCollection.Add(relation);
            policy.SignerCollection.Add(signer);

            // Loads from ToBytes, the third input form after text and file.
            var loaded = SignaturePolicyFactory.NewInstance(policy.ToBytes());

            var loadedSigner = loaded.SignerCollection.Get("SignerP2");
            Assert.Equal(ESignType.Seal, loadedSigner.SignType);
            Assert.Equal(ESignPolicyDeleted.Never, loadedSigner.Deleted);
            Assert.Equal("12345678", loadedSigner.CommitmentCollection.Single().CommitmentItemCollection.Single().Edrpou);
            Assert.Equal(2, loadedSigner.TimingAndSequence.RelationCollection.Single().MaxDelta.DeltaDays);
            var loadedLabel = loadedSigner.LabelCollection.Single();
            Assert.Equal("Gainsboro", loadedLabel.Background.Value);
            Assert.Equal(110, loadedLabel.Location.RightUpperX);
            var loadedLine = loadedLabel.Lines.Single();
            // Alignment was stored as the string "Center" and Size and Style as "14" and "Bold";
            // these checks show the strings are read back as typed values.
            Assert.Equal(System.Drawing.StringAlignment.Center, loadedLine.StringAlignment);
            // System.Drawing.Font is IDisposable, so the font from GetFont is disposed by the
            // using block.
            using (var font = loadedLine.Font.GetFont())
            {
                Assert.Equal(14f, font.Size);
                Assert.True(font.Bold);
            }
        }

        [Fact]
        public void HashIsStableAndFollowsTheSigners()
        {
            var first = SignaturePolicyFactory.NewInstance(SampleXml);
            var second = SignaturePolicyFactory.NewInstance(SampleXml);
            Assert.Equal(first.GetHash(), second.GetHash());

            // Changing only the first signer's group name must change the hash, so signer fields
            // feed into it.
            second.SignerCollection[0].GroupName = "інша група";
            Assert.NotEqual(first.GetHash(), second.GetHash());
            // Calling GetHash on a null reference does not throw, so it is an extension method
            // that returns null for a null policy.
            Assert.Null(((ISignaturePolicy)null).GetHash());
        }

        [Fact]
        public void OtherNamesOfStoredEnumsReadAsTheirMeaningAndEveryValueWritesItsOneName()
        {
            // Each Replace swaps a stored name for another spelling: Duty must read as Never,
            // Signer as PS, SignatureMain as Seal, and BottomRight as Buttom, while the added type
            // Image reads as Pdf.
            var xml = SampleXml.Replace("deleted=\"AuthorOnly\"", "deleted=\"Duty\"").Replace("role=\"PS\"", "role=\"Signer\"")
                .Replace("<SignType>Personal<", "<SignType>SignatureMain<").Replace("position=\"Buttom\"", "position=\"BottomRight\" type=\"Image\"");
            var policy = SignaturePolicyFactory.NewInstance(xml);
            var signer = policy.SignerCollection[0];
            Assert.Equal(ESignPolicyDeleted.Never, signer.Deleted);
            Assert.Equal(ESignPolicyRole.PS, signer.Role);
            Assert.Equal(ESignType.Seal, signer.SignType);
            Assert.Equal(ESignatureLabelPosition.Buttom, signer.LabelCollection[0].Position);
            Assert.Equal(ESignatureLabelType.Pdf, signer.LabelCollection[0].Type);

            // The policy hash and the XML print the values: each prints its one name on every runtime.
            Assert.Equal("Seal PS Never AuthorOnly All Top Buttom Color Image Number Office Pdf", string.Join(" ", new object[]
            {
                ESignType.Seal, ESignPolicyRole.PS, ESignPolicyDeleted.Never, ESignPolicyDeleted.AuthorOnly, ESignPolicyDeleted.All,
                ESignatureLabelPosition.Top, ESignatureLabelPosition.Buttom, ESignatureLabelBackground.Color, ESignatureLabelBackground.Image,
                ESignatureLabelSheet.Number, ESignatureLabelType.Office, ESignatureLabelType.Pdf
            }));
            // Writing back prints the main names, not the other spellings that were read.
            var written = policy.ToXml();
            Assert.Contains("role=\"PS\"", written);
            Assert.Contains("<SignType>Seal</SignType>", written);
            Assert.Contains("position=\"Buttom\"", written);
        }

        [Fact]
        public void SortingSignersKeepsEverySigner()
        {
            var policy = SignaturePolicyFactory.NewInstance();
            foreach (var id in new[] { "B", "C", "A" })
            {
                var signer = SignerFactory.NewInstance();
                signer.Id = id;
                policy.SignerCollection.Add(signer);
            }

            // Sort orders by Id ascending and Sort(true) descending; comparing the whole sequence
            // also shows no signer is lost or repeated.
            policy.SignerCollection.Sort();
            Assert.Equal(new[] { "A", "B", "C" }, policy.SignerCollection.Select(o => o.Id));
            policy.SignerCollection.Sort(true);
            Assert.Equal(new[] { "C", "B", "A" }, policy.SignerCollection.Select(o => o.Id));
        }
    }
}
