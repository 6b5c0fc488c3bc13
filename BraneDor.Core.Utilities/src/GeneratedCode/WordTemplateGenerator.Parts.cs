/*
 * Fills the header, footer, font, settings, style, bibliography, data-store, note, web-settings
 * and theme parts of a Word package. Each method fills a part it is given and creates none. Typed
 * parts get their root element from OpenXML SDK classes. The bibliography and theme parts are
 * written as raw XML strings through FeedData. SetPackageProperties stamps the package's creation
 * and modification times in UTC.
 */
using System;
using System.IO;
using System.Text;
using DocumentFormat.OpenXml.CustomXmlDataProperties;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace GeneratedCode
{
    /// <summary>
    /// The remaining parts of the template, each in its plainest valid form; the default header
    /// carries the text given to CreatePackage.
    /// </summary>
    public partial class WordTemplateGenerator
    {
        /// <summary>
        /// The DrawingML namespace, bound to the "a" prefix of every element in the theme XML.
        /// </summary>
        private const string MainNamespace = "http://schemas.openxmlformats.org/drawingml/2006/main";

        private void GenerateHeaderPart1Content(HeaderPart headerPart1)
        {
            // A null _text gives an empty run. Preserve keeps leading and trailing spaces of the
            // text, which would otherwise be dropped.
            headerPart1.Header = new Header(new Paragraph(new Run(new Text(_text ?? string.Empty) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve })));
        }

        private void GenerateHeaderPart2Content(HeaderPart headerPart2)
        {
            headerPart2.Header = new Header(new Paragraph());
        }

        private void GenerateHeaderPart3Content(HeaderPart headerPart3)
        {
            headerPart3.Header = new Header(new Paragraph());
        }

        private void GenerateFooterPart1Content(FooterPart footerPart1)
        {
            footerPart1.Footer = new Footer(new Paragraph());
        }

        private void GenerateFooterPart2Content(FooterPart footerPart2)
        {
            footerPart2.Footer = new Footer(new Paragraph());
        }

        private void GenerateFooterPart3Content(FooterPart footerPart3)
        {
            footerPart3.Footer = new Footer(new Paragraph());
        }

        private void GenerateFontTablePart1Content(FontTablePart fontTablePart1)
        {
            // The one font listed is the same typeface the theme names for its major and minor
            // Latin fonts.
            fontTablePart1.Fonts = new Fonts(new Font() { Name = "Times New Roman" });
        }

        private void GenerateDocumentSettingsPart1Content(DocumentSettingsPart documentSettingsPart1)
        {
            // The value is in twentieths of a point, so 708 gives tab stops every 35.4 pt.
            documentSettingsPart1.Settings = new Settings(new DefaultTabStop() { Val = 708 });
        }

        private void GenerateStyleDefinitionsPart1Content(StyleDefinitionsPart styleDefinitionsPart1)
        {
            // The Normal style is marked Default, so paragraphs with no style of their own take
            // it.
            styleDefinitionsPart1.Styles = new Styles(new Style(new StyleName() { Val = "Normal" }, new PrimaryStyle())
            {
                Type = StyleValues.Paragraph, StyleId = "Normal", Default = true
            });
        }

        private void GenerateCustomXmlPart1Content(CustomXmlPart customXmlPart1)
        {
            // An empty source list that names APA as the selected bibliography style.
            FeedData(customXmlPart1, "<b:Sources xmlns:b=\"http://schemas.openxmlformats.org/officeDocument/2006/bibliography\" SelectedStyle=\"\\APA.XSL\" StyleName=\"APA\"/>");
        }

        private void GenerateCustomXmlPropertiesPart1Content(CustomXmlPropertiesPart customXmlPropertiesPart1)
        {
            // A new GUID on each call gives every generated package its own item id, upper-cased
            // and in braces.
            customXmlPropertiesPart1.DataStoreItem = new DataStoreItem(new SchemaReferences())
            {
                ItemId = "{" + Guid.NewGuid().ToString().ToUpper() + "}"
            };
        }

        private void GenerateEndnotesPart1Content(EndnotesPart endnotesPart1)
        {
            endnotesPart1.Endnotes = new Endnotes();
        }

        private void GenerateFootnotesPart1Content(FootnotesPart footnotesPart1)
        {
            footnotesPart1.Footnotes = new Footnotes();
        }

        private void GenerateWebSettingsPart1Content(WebSettingsPart webSettingsPart1)
        {
            webSettingsPart1.WebSettings = new WebSettings();
        }

        /// <summary>
        /// The smallest complete theme: the twelve scheme colours, the two fonts and three styles
        /// of each list.
        /// </summary>
        private void GenerateThemePart1Content(ThemePart themePart1)
        {
            var colors = new StringBuilder();
            foreach (var color in new[] { "dk1:000000", "lt1:FFFFFF", "dk2:1F497D", "lt2:EEECE1", "accent1:4F81BD", "accent2:C0504D", "accent3:9BBB59", "accent4:8064A2", "accent5:4BACC6", "accent6:F79646", "hlink:0000FF", "folHlink:800080" })
            {
                // Each entry splits at the colon into an element name and an sRGB value, e.g.
                // "dk1:000000" gives <a:dk1><a:srgbClr val="000000"/></a:dk1>.
                var pair = color.Split(':');
                colors.AppendFormat("<a:{0}><a:srgbClr val=\"{1}\"/></a:{0}>", pair[0], pair[1]);
            }

            // phClr is the placeholder that takes the colour of whatever uses the style. The same
            // fill is repeated because each style list needs three entries.
            var fill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
            var fills = fill + fill + fill;
            // Width is in EMUs at 12700 per point, so 9525 is a 0.75 pt line.
            var line = "<a:ln w=\"9525\">" + fill + "</a:ln>";
            var effect = "<a:effectStyle><a:effectLst/></a:effectStyle>";
            var font = "<a:latin typeface=\"Times New Roman\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/>";

            FeedData(themePart1, "<a:theme xmlns:a=\"" + MainNamespace + "\" name=\"Office\"><a:themeElements>" +
                "<a:clrScheme name=\"Office\">" + colors + "</a:clrScheme>" +
                "<a:fontScheme name=\"Office\"><a:majorFont>" + font + "</a:majorFont><a:minorFont>" + font + "</a:minorFont></a:fontScheme>" +
                "<a:fmtScheme name=\"Office\"><a:fillStyleLst>" + fills + "</a:fillStyleLst><a:lnStyleLst>" + line + line + line + "</a:lnStyleLst>" +
                "<a:effectStyleLst>" + effect + effect + effect + "</a:effectStyleLst><a:bgFillStyleLst>" + fills + "</a:bgFillStyleLst></a:fmtScheme>" +
                "</a:themeElements></a:theme>");
        }

        private void SetPackageProperties(OpenXmlPackage document)
        {
            // DateTime.UtcNow is read twice, so the two times can differ by a few ticks.
            document.PackageProperties.Created = DateTime.UtcNow;
            document.PackageProperties.Modified = DateTime.UtcNow;
        }

        private static void FeedData(OpenXmlPart part, string xml)
        {
            // The XML is encoded as UTF-8 bytes, and FeedData copies them into the part. The
            // stream is disposed once the copy is done.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                part.FeedData(stream);
            }
        }
    }
}
