/*
 * Places signature label pictures in a Word document and later swaps their images for drawn stamps
 * or blank placeholders. CreateLabels adds a PNG image part and a page-anchored drawing for each
 * visible Pdf label, records each label name with a random blip extension URI in the
 * LabelImageList part, and then adds the label text elements. Later calls find a label's image
 * part through that URI, draw bitmaps with LabelsImageCore, close the document and have
 * LabelsImageCore write the bytes into the file by part URI. After AddLabels or either
 * RemoveLabels this object therefore holds no open document. The label list is loaded once in the
 * constructor, replaced by CreateLabels and cleared by DeleteLabels.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using BraneDor.SignaturePolicy;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace BraneDor.Document
{
    /// <summary>
    /// Signature label images in a .docx, the Word counterpart of ExcelLabelsImage: each visible
    /// image label of the policy is a picture anchored to the page, in the first paragraph (Top)
    /// or the last one (Buttom), at the label's location in millimetres from the left edge and
    /// from the top or bottom edge. The "LabelImageList" part ties each label ("signerId_labelId")
    /// to its picture by the blip extension URI.
    /// </summary>
    public class WordLabelsImage
    {
        /// <summary>
        /// English Metric Units per millimetre (914400 per inch divided by 25.4); label locations
        /// in whole millimetres are multiplied by it.
        /// </summary>
        private const long EmuInMillimeter = 36000;

        /// <summary>
        /// Draws the signed stamps; the blank placeholders come from static LabelsImageCore
        /// methods.
        /// </summary>
        private readonly LabelsImageCore _core = new LabelsImageCore();
        /// <summary>
        /// Null after Close, so any method that reads the document must run before it.
        /// </summary>
        private WordprocessingDocument _parent;
        /// <summary>
        /// Parsed LabelImageList, with one element per label name carrying its extUri; null when
        /// the document has none or after DeleteLabels.
        /// </summary>
        private XDocument _labelsConfig;
        /// <summary>
        /// The file that LabelsImageCore writes the images into once the document is closed.
        /// </summary>
        private readonly FileInfo _file;

        /// <summary>
        /// A read-only caller gets a fresh read-only handle: the passed-in document is closed
        /// first, so the caller must open it again afterwards.
        /// </summary>
        public WordLabelsImage(WordprocessingDocument parent, FileInfo file, bool edit)
        {
            _file = file;
            _parent = parent;
            if (!edit)
            {
                _parent.Close();
                _parent = WordprocessingDocument.Open(_file.FullName, false);
            }
            // Read after any reopen, from whichever handle is kept.
            _labelsConfig = _parent.GetLabelImageList();
        }

        public IEnumerable<ISignatureLabel> GetSignatureImageLabels(ISigner signer)
        {
            // The signer's labels that have an element in the loaded image list, from when it was
            // loaded or last replaced.
            return GetLabels(signer, _labelsConfig);
        }

        public IEnumerable<ISignatureLabel> GetSignatureBackgroundLabels(ISigner signer)
        {
            // The background list is read afresh from the document on each call.
            CustomXmlPart part = _parent.GetCustomXmlPart("LabelBackgroundList");
            return GetLabels(signer, part != null ? part.Xml() : null);
        }

        private static IEnumerable<ISignatureLabel> GetLabels(ISigner signer, XDocument list)
        {
            if (list == null)
            {
                return new List<ISignatureLabel>();
            }
            // A label counts when the list has an element named for the label as a whole; per-line
            // elements are not looked at.
            return signer.LabelCollection.Where(o => list.Root.Element(o.GetListName(signer.Id)) != null).ToList();
        }

        public void CreateLabels(ISignaturePolicy policy)
        {
            // With no policy or no labels, nothing is added, not even the label texts.
            if (policy == null || !policy.LabelCollection.Any())
            {
                return;
            }
            MainDocumentPart main = _parent.MainDocumentPart;
            Body body = main.Document.Body;
            var config = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("LabelImageList"));
            // New drawing ids continue above the highest docPr id in the document so they stay
            // unique; with none the first label gets id 1.
            uint id = main.Document.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>().Select(o => o.Id.Value).DefaultIfEmpty(0u).Max();
            var size = body.Descendants<PageSize>().FirstOrDefault();
            // Page height comes from the first page size, in twentieths of a point; without one an
            // A4 height of 297 mm is used. For example, 16838 gives about 297.
            int pageHeight = size != null && size.Height != null ? LabelsImageCore.TwentiethsToMillimeters(size.Height.Value) : 297;

            foreach (LabelInfo info in GetLabelInfos(policy))
            {
                ISignatureLabel label = info.SignatureLabel;
                ImagePart image = main.AddImagePart(ImagePartType.Png);
                // The image part first holds a blank placeholder showing the signer's commitment
                // text and the label's number; signing later replaces these bytes.
                Feed(image, LabelsImageCore.CreateEmptyLabel(label, info.PlaceHolder, info.TableRowId.ToString()));

                string name = label.GetListName(info.SignerId);
                // A random GUID as the blip extension URI is the only key that ties the label name
                // to this picture.
                string extUri = Guid.NewGuid().ToString();
                ISignatureLabelLocation location = label.Location;
                long x = location.LeftLowX * EmuInMillimeter;
                // Top labels take LeftLowY as their offset from the top edge; any other label
                // measures from the bottom, so its top offset is pageHeight minus RightUpperY. For
                // example, 297 and 40 give 257 mm, 9252000 EMU.
                long y = (label.Position == ESignatureLabelPosition.Top ? location.LeftLowY : pageHeight - location.RightUpperY) * EmuInMillimeter;
                // For example, LeftLowX 10 and RightUpperX 60 give a width of 50 mm, 1800000 EMU.
                long cx = (location.RightUpperX - location.LeftLowX) * EmuInMillimeter;
                long cy = (location.RightUpperY - location.LeftLowY) * EmuInMillimeter;
                id++;

                // The anchor is positioned against the page, so the paragraph only decides which
                // page carries the picture: the first one for Top and the last one otherwise.
                Paragraph paragraph = label.Position == ESignatureLabelPosition.Top
                    ? body.Elements<Paragraph>().FirstOrDefault()
                    : body.Elements<Paragraph>().LastOrDefault();
                if (paragraph == null)
                {
                    // A body without paragraphs gets an empty one at its start, which both top and
                    // bottom labels then share.
                    paragraph = body.InsertAt(new Paragraph(), 0);
                }
                // The image's relationship id binds the blip to its part, and extUri goes into the
                // blip's extension list.
                paragraph.AppendChild(new Run(new Drawing(string.Format(AnchorXml, x, y, cx, cy, id, name, main.GetIdOfPart(image), extUri))));
                // cellId is written empty because in Word no cell holds the label.
                config.Root.Add(new XElement(name, new XAttribute("extUri", extUri), new XAttribute("cellId", string.Empty)));
            }
            main.Document.Save();
            // When no label was placed, no image list is written and _labelsConfig keeps its
            // loaded value.
            if (config.Root.HasElements)
            {
                _labelsConfig = config;
                _parent.AddLabelImageList(config.Declaration + config.ToString(SaveOptions.DisableFormatting));
            }
            // Called even without placed labels; it writes nothing when it has no elements.
            _parent.CreateSignerList(policy);
        }

        /// <summary>
        /// Draws the signer's stamps from the line values ("signerId_labelId_lineName" elements of
        /// xDoc), closes the document and writes them, with the filled label texts of xmlPart,
        /// into the file.
        /// </summary>
        public void AddLabels(ISigner signer, IEnumerable<ISignatureLabel> labels, XDocument xDoc, string certIssuerSerialNumber,
            Tuple<Uri, XDocument, bool> xmlPart, byte[] backGroundImage = null)
        {
            var images = new Dictionary<Uri, byte[]>();
            foreach (ISignatureLabel label in labels)
            {
                // Each line value comes from the xDoc element named for that signer, label and
                // line, or is an empty string when the element is missing.
                var lines = label.Lines.ToDictionary(o => o.Name, o =>
                {
                    XElement element = xDoc.Root.Element(label.GetListName(signer.Id, o.Name));
                    return element != null ? element.Value : string.Empty;
                });
                // A bitmap is kept only when the label's picture is found through the image list;
                // otherwise it is dropped.
                AddImage(images, label.GetListName(signer.Id), _core.CreateImageLabel(label, lines, certIssuerSerialNumber, backGroundImage));
            }
            // The document is closed before LabelsImageCore writes into the same file, and xmlPart
            // carries the filled label texts with it.
            Close();
            LabelsImageCore.SaveLabelsParts(_file, images, xmlPart);
        }

        public void RemoveLabels(ISigner signer, IEnumerable<ISignatureLabel> imageLabels, IEnumerable<ISignatureLabel> backgroundLabels)
        {
            var images = new Dictionary<Uri, byte[]>();
            // The placeholder text is the signer's first commitment, or the signer id when there
            // is none.
            string commitment = signer.CommitmentCollection.Any() ? signer.CommitmentCollection.First().Text : signer.Id;
            // Distinct drops a label that appears in both collections, and -1 means the
            // placeholder is drawn without a number.
            AddEmptyImages(images, imageLabels.Concat(backgroundLabels).Distinct().Select(o => new LabelInfo(o, signer.Id, commitment, -1)));
            Close();
            LabelsImageCore.SaveImageList(images, _file);
        }

        public void RemoveLabels(ISignaturePolicy policy)
        {
            var images = new Dictionary<Uri, byte[]>();
            if (policy != null)
            {
                // With a null policy nothing is drawn, but the document is still closed and
                // SaveImageList still runs with an empty set.
                AddEmptyImages(images, GetLabelInfos(policy));
            }
            Close();
            LabelsImageCore.SaveImageList(images, _file);
        }

        /// <summary>
        /// The visible image labels of the policy, each with its signer, the signer's first
        /// commitment as placeholder and its number among them.
        /// </summary>
        private static List<LabelInfo> GetLabelInfos(ISignaturePolicy policy)
        {
            var labels = policy.LabelCollection.Where(o => o.Type == ESignatureLabelType.Pdf && o.Visible).ToList();
            var infos = new List<LabelInfo>();
            foreach (ISignatureLabel label in labels)
            {
                // The owner is the first signer that lists a label with the same Id. A label that
                // no signer lists is skipped, but it still takes up its index.
                ISigner signer = policy.SignerCollection.FirstOrDefault(o => o.LabelCollection.Any(l => l.Id == label.Id));
                if (signer != null)
                {
                    string commitment = signer.CommitmentCollection.Any() ? signer.CommitmentCollection.First().Text : signer.Id;
                    // The number is the label's zero-based index among all visible Pdf labels of
                    // the policy, the same number CreateLabels draws, so a reset placeholder shows
                    // the number it had before.
                    infos.Add(new LabelInfo(label, signer.Id, commitment, labels.IndexOf(label)));
                }
            }
            return infos;
        }

        /// <summary>
        /// The blank placeholders; a label without a number (-1) is drawn without one.
        /// </summary>
        private void AddEmptyImages(Dictionary<Uri, byte[]> images, IEnumerable<LabelInfo> infos)
        {
            foreach (LabelInfo info in infos)
            {
                AddImage(images, info.SignatureLabel.GetListName(info.SignerId),
                    LabelsImageCore.CreateEmptyLabel(info.SignatureLabel, info.PlaceHolder, info.TableRowId >= 0 ? info.TableRowId.ToString() : null));
            }
        }

        /// <summary>
        /// The original label backgrounds kept at signing: the picture's part, the stored digest
        /// and the image.
        /// </summary>
        public IEnumerable<Tuple<Uri, string, byte[]>> GetOriginalBackgroundLabelList()
        {
            var result = new List<Tuple<Uri, string, byte[]>>();
            CustomXmlPart part = _parent.GetCustomXmlPart("LabelBackgroundList");
            if (part == null)
            {
                return result;
            }
            // Entries whose extUri no longer finds a picture are left out, and the hash is
            // returned as stored, not recomputed.
            foreach (XElement element in part.Xml().Root.Elements())
            {
                ImagePart image = FindImage(element.GetAttrValue("extUri"));
                if (image != null)
                {
                    result.Add(new Tuple<Uri, string, byte[]>(image.Uri, element.GetAttrValue("hash"), element.Value.FromBase64String()));
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the label pictures, their images and the label lists; keepSignerList keeps the
        /// label texts.
        /// </summary>
        public void DeleteLabels(bool keepSignerList)
        {
            MainDocumentPart main = _parent.MainDocumentPart;
            // Without a loaded list no picture in the body is removed, but the list parts below
            // are still deleted.
            var uris = _labelsConfig == null
                ? new List<string>()
                : _labelsConfig.Root.Elements().Select(o => o.GetAttrValue("extUri").ToLower()).ToList();
            // The blips are copied to a list because removing runs changes the tree.
            foreach (var blip in main.Document.Body.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().ToList())
            {
                var ext = blip.Descendants<DocumentFormat.OpenXml.Drawing.BlipExtension>().FirstOrDefault();
                // Only the blip's first extension URI is compared, case-insensitively with the
                // list's lower-cased URIs, so pictures the list does not name stay.
                if (ext == null || ext.Uri == null || !uris.Contains(ext.Uri.Value.ToLower()))
                {
                    continue;
                }
                OpenXmlPart image = main.GetPartById(blip.Embed.Value);
                // The run holding the picture is removed before its image part is deleted.
                blip.Ancestors<Run>().First().Remove();
                main.DeletePart(image);
            }
            main.Document.Save();
            foreach (string root in keepSignerList ? new[] { "LabelImageList", "LabelBackgroundList" } : new[] { "LabelImageList", "LabelBackgroundList", "SignerList" })
            {
                CustomXmlPart part;
                // Loops until none is left, so every part with that root related to the main part
                // is removed, not only the first.
                while ((part = _parent.GetCustomXmlPart(root)) != null)
                {
                    main.DeletePart(part);
                }
            }
            // Cleared so that later AddImage calls find no pictures.
            _labelsConfig = null;
        }

        public void Close()
        {
            // Safe to call more than once; after the first call it does nothing.
            if (_parent == null)
            {
                return;
            }
            _parent.Close();
            _parent = null;
        }

        private void AddImage(Dictionary<Uri, byte[]> images, string name, System.Drawing.Bitmap bitmap)
        {
            // The picture is found by label name through the image list and then by extUri, so
            // labels missing from the list get no image.
            XElement config = _labelsConfig != null ? _labelsConfig.Root.Element(name) : null;
            ImagePart image = config != null ? FindImage(config.GetAttrValue("extUri")) : null;
            // Keyed by image part URI, so when two labels lead to the same part the first image
            // wins.
            if (image != null && !images.ContainsKey(image.Uri))
            {
                using (var ms = new MemoryStream())
                {
                    bitmap.Save(ms, ImageFormat.Png);
                    images.Add(image.Uri, ms.ToArray());
                }
            }
            // The bitmap is disposed in every case, whether or not it was kept.
            bitmap.Dispose();
        }

        private ImagePart FindImage(string extUri)
        {
            // An empty or missing extUri never matches a picture.
            if (extUri.IsNullOrEmpty())
            {
                return null;
            }
            MainDocumentPart main = _parent.MainDocumentPart;
            // Only the body is searched: the first blip with any extension URI equal to extUri,
            // ignoring case.
            var blip = main.Document.Body.Descendants<DocumentFormat.OpenXml.Drawing.Blip>()
                .FirstOrDefault(o => o.Descendants<DocumentFormat.OpenXml.Drawing.BlipExtension>()
                    .Any(e => e.Uri != null && string.Equals(e.Uri.Value, extUri, StringComparison.OrdinalIgnoreCase)));
            // Null when the embedded part is not an ImagePart.
            return blip != null ? main.GetPartById(blip.Embed.Value) as ImagePart : null;
        }

        private static void Feed(ImagePart part, System.Drawing.Bitmap bitmap)
        {
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                // Bitmap.Save leaves the stream at its end, so the position is reset for FeedData
                // to read the image from the start.
                ms.Position = 0;
                part.FeedData(ms);
            }
            bitmap.Dispose();
        }

        /// <summary>
        /// An anchored picture: {0},{1} offset from the page's left and top edges, {2},{3} its size
        /// (EMU), {4} the drawing id, {5} the name, {6} the image relationship, {7} the extension
        /// URI that keys it.
        /// </summary>
        private const string AnchorXml =
            "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" " +
            "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
            "<wp:anchor distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\" simplePos=\"0\" relativeHeight=\"251659264\" behindDoc=\"0\" locked=\"1\" layoutInCell=\"1\" allowOverlap=\"1\">" +
            "<wp:simplePos x=\"0\" y=\"0\"/><wp:positionH relativeFrom=\"page\"><wp:posOffset>{0}</wp:posOffset></wp:positionH>" +
            "<wp:positionV relativeFrom=\"page\"><wp:posOffset>{1}</wp:posOffset></wp:positionV><wp:extent cx=\"{2}\" cy=\"{3}\"/>" +
            "<wp:effectExtent l=\"0\" t=\"0\" r=\"0\" b=\"0\"/><wp:wrapNone/><wp:docPr id=\"{4}\" name=\"{5}\"/>" +
            "<wp:cNvGraphicFramePr><a:graphicFrameLocks noChangeAspect=\"1\"/></wp:cNvGraphicFramePr>" +
            "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic>" +
            "<pic:nvPicPr><pic:cNvPr id=\"{4}\" name=\"{5}\"/><pic:cNvPicPr/></pic:nvPicPr>" +
            "<pic:blipFill><a:blip r:embed=\"{6}\"><a:extLst><a:ext uri=\"{7}\"/></a:extLst></a:blip><a:stretch><a:fillRect/></a:stretch></pic:blipFill>" +
            "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{2}\" cy=\"{3}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>" +
            "</pic:pic></a:graphicData></a:graphic></wp:anchor></w:drawing>";
    }
}
