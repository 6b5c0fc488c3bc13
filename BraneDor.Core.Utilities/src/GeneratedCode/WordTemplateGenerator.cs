/*
 * Builds a new Word document package on disk from fixed template content, using the Open XML SDK.
 * CreatePackage creates the file, stores the caller's text in a field and hands the package to
 * CreateParts, which adds the parts and fills each one through its own Generate method. The main
 * document's section properties refer to headers and footers by relationship id strings, so those
 * strings and the ids passed to AddNewPart must stay in step. The returned package is left open,
 * and the caller owns it.
 */
using DocumentFormat.OpenXml;

namespace GeneratedCode{

    public partial class WordTemplateGenerator
    {
        /// <summary>
        /// Holds the text passed to CreatePackage. It is assigned before CreateParts runs, so any
        /// generator in this partial class that reads it sees the current call's value. Because it
        /// is shared instance state, one generator instance should not build two packages at the
        /// same time.
        /// </summary>
        private string _text;

        /// <summary>
        /// Creates a Document-type package at filePath and fills it before returning it. The
        /// package is not disposed here, so the caller must dispose it, for example with a using
        /// block, for the parts to be written to the file.
        /// </summary>
        public DocumentFormat.OpenXml.Packaging.WordprocessingDocument CreatePackage(string filePath, string text)
        {
            // The field is set first so that it already holds this call's text while the parts are
            // being generated.
            _text = text;

            DocumentFormat.OpenXml.Packaging.WordprocessingDocument package = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Create(filePath, DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
            CreateParts(package);
            return package;
        }

        private void CreateParts(DocumentFormat.OpenXml.Packaging.WordprocessingDocument document)
        {
            // Relationship ids are scoped to the part that owns the relationship. This rId3
            // belongs to the package root, and the settings part below also uses rId3 under the
            // main document part, but the two do not clash.
            DocumentFormat.OpenXml.Packaging.ExtendedFilePropertiesPart extendedFilePropertiesPart1 = document.AddNewPart<DocumentFormat.OpenXml.Packaging.ExtendedFilePropertiesPart>("rId3");
            GenerateExtendedFilePropertiesPart1Content(extendedFilePropertiesPart1);

            // AddMainDocumentPart picks its relationship id itself. Its content is generated
            // before the headers and footers exist, which works because the section properties
            // hold only id strings that are resolved when the document is opened.
            DocumentFormat.OpenXml.Packaging.MainDocumentPart mainDocumentPart1 = document.AddMainDocumentPart();
            GenerateMainDocumentPart1Content(mainDocumentPart1);

            // rId8 must match the Default HeaderReference in the main document. In the same way,
            // rId7 is the even header and rId11 the first-page header, while rId10, rId9 and rId12
            // are the default, even and first-page footers. Renaming one side without the other
            // leaves a reference that points at no part.
            DocumentFormat.OpenXml.Packaging.HeaderPart headerPart1 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.HeaderPart>("rId8");
            GenerateHeaderPart1Content(headerPart1);

            DocumentFormat.OpenXml.Packaging.FontTablePart fontTablePart1 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.FontTablePart>("rId13");
            GenerateFontTablePart1Content(fontTablePart1);

            DocumentFormat.OpenXml.Packaging.DocumentSettingsPart documentSettingsPart1 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.DocumentSettingsPart>("rId3");
            GenerateDocumentSettingsPart1Content(documentSettingsPart1);

            DocumentFormat.OpenXml.Packaging.HeaderPart headerPart2 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.HeaderPart>("rId7");
            GenerateHeaderPart2Content(headerPart2);

            DocumentFormat.OpenXml.Packaging.FooterPart footerPart1 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.FooterPart>("rId12");
            GenerateFooterPart1Content(footerPart1);

            DocumentFormat.OpenXml.Packaging.StyleDefinitionsPart styleDefinitionsPart1 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.StyleDefinitionsPart>("rId2");
            GenerateStyleDefinitionsPart1Content(styleDefinitionsPart1);

            // Custom XML parts take an explicit content type, and this one is added as
            // application/xml under rId1 of the main part.
            DocumentFormat.OpenXml.Packaging.CustomXmlPart customXmlPart1 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.CustomXmlPart>("application/xml", "rId1");
            GenerateCustomXmlPart1Content(customXmlPart1);

            // This properties part hangs off the custom XML part, not the main part. Its rId1
            // therefore lives in the custom part's own relationship scope and does not collide
            // with the custom part's rId1 under the main part.
            DocumentFormat.OpenXml.Packaging.CustomXmlPropertiesPart customXmlPropertiesPart1 = customXmlPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.CustomXmlPropertiesPart>("rId1");
            GenerateCustomXmlPropertiesPart1Content(customXmlPropertiesPart1);

            DocumentFormat.OpenXml.Packaging.EndnotesPart endnotesPart1 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.EndnotesPart>("rId6");
            GenerateEndnotesPart1Content(endnotesPart1);

            DocumentFormat.OpenXml.Packaging.HeaderPart headerPart3 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.HeaderPart>("rId11");
            GenerateHeaderPart3Content(headerPart3);

            DocumentFormat.OpenXml.Packaging.FootnotesPart footnotesPart1 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.FootnotesPart>("rId5");
            GenerateFootnotesPart1Content(footnotesPart1);

            DocumentFormat.OpenXml.Packaging.FooterPart footerPart2 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.FooterPart>("rId10");
            GenerateFooterPart2Content(footerPart2);

            DocumentFormat.OpenXml.Packaging.WebSettingsPart webSettingsPart1 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.WebSettingsPart>("rId4");
            GenerateWebSettingsPart1Content(webSettingsPart1);

            DocumentFormat.OpenXml.Packaging.FooterPart footerPart3 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.FooterPart>("rId9");
            GenerateFooterPart3Content(footerPart3);

            DocumentFormat.OpenXml.Packaging.ThemePart themePart1 = mainDocumentPart1.AddNewPart<DocumentFormat.OpenXml.Packaging.ThemePart>("rId14");
            GenerateThemePart1Content(themePart1);

            // Package-level properties are set once all parts have been added.
            SetPackageProperties(document);
        }

        #region Part 1 : OpenXmlPart : ExtendedFilePropertiesPart
        /// <summary>
        /// Fills app.xml with fixed values. Pages, Words, Characters, Lines and Paragraphs are
        /// literals here and are not computed from _text.
        /// </summary>
        private void GenerateExtendedFilePropertiesPart1Content(
            DocumentFormat.OpenXml.Packaging.ExtendedFilePropertiesPart extendedFilePropertiesPart1)
        {
            DocumentFormat.OpenXml.ExtendedProperties.Properties properties49 = new DocumentFormat.OpenXml.ExtendedProperties.Properties();
            // Declares the vt prefix on the root so that any variant-typed property written under
            // it can use that prefix.
            properties49.AddNamespaceDeclaration("vt", "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes");
            DocumentFormat.OpenXml.ExtendedProperties.Template template56 = new DocumentFormat.OpenXml.ExtendedProperties.Template();
            template56.Text = "Normal.dotm";
            DocumentFormat.OpenXml.ExtendedProperties.TotalTime totalTime52 = new DocumentFormat.OpenXml.ExtendedProperties.TotalTime();
            totalTime52.Text = "3";
            DocumentFormat.OpenXml.ExtendedProperties.Pages pages73 = new DocumentFormat.OpenXml.ExtendedProperties.Pages();
            pages73.Text = "1";
            DocumentFormat.OpenXml.ExtendedProperties.Words words59 = new DocumentFormat.OpenXml.ExtendedProperties.Words();
            words59.Text = "0";
            DocumentFormat.OpenXml.ExtendedProperties.Characters characters86 = new DocumentFormat.OpenXml.ExtendedProperties.Characters();
            characters86.Text = "0";
            DocumentFormat.OpenXml.ExtendedProperties.Application application94 = new DocumentFormat.OpenXml.ExtendedProperties.Application();
            application94.Text = "Microsoft Office Word";
            DocumentFormat.OpenXml.ExtendedProperties.DocumentSecurity documentSecurity123 = new DocumentFormat.OpenXml.ExtendedProperties.DocumentSecurity();
            documentSecurity123.Text = "0";
            DocumentFormat.OpenXml.ExtendedProperties.Lines lines145 = new DocumentFormat.OpenXml.ExtendedProperties.Lines();
            lines145.Text = "0";
            DocumentFormat.OpenXml.ExtendedProperties.Paragraphs paragraphs168 = new DocumentFormat.OpenXml.ExtendedProperties.Paragraphs();
            paragraphs168.Text = "0";
            DocumentFormat.OpenXml.ExtendedProperties.ScaleCrop scaleCrop180 = new DocumentFormat.OpenXml.ExtendedProperties.ScaleCrop();
            scaleCrop180.Text = "false";
            DocumentFormat.OpenXml.ExtendedProperties.Company company192 = new DocumentFormat.OpenXml.ExtendedProperties.Company();
            company192.Text = "Company";
            DocumentFormat.OpenXml.ExtendedProperties.LinksUpToDate linksUpToDate196 = new DocumentFormat.OpenXml.ExtendedProperties.LinksUpToDate();
            linksUpToDate196.Text = "false";
            DocumentFormat.OpenXml.ExtendedProperties.CharactersWithSpaces charactersWithSpaces213 = new DocumentFormat.OpenXml.ExtendedProperties.CharactersWithSpaces();
            charactersWithSpaces213.Text = "0";
            DocumentFormat.OpenXml.ExtendedProperties.SharedDocument sharedDocument226 = new DocumentFormat.OpenXml.ExtendedProperties.SharedDocument();
            sharedDocument226.Text = "false";
            DocumentFormat.OpenXml.ExtendedProperties.HyperlinksChanged hyperlinksChanged233 = new DocumentFormat.OpenXml.ExtendedProperties.HyperlinksChanged();
            hyperlinksChanged233.Text = "false";
            DocumentFormat.OpenXml.ExtendedProperties.ApplicationVersion applicationVersion238 = new DocumentFormat.OpenXml.ExtendedProperties.ApplicationVersion();
            applicationVersion238.Text = "15.0000";

            // The SDK writes children in append order, so this sequence is the element order in
            // app.xml. A new property belongs at its schema position rather than at the end.
            properties49.Append(template56);
            properties49.Append(totalTime52);
            properties49.Append(pages73);
            properties49.Append(words59);
            properties49.Append(characters86);
            properties49.Append(application94);
            properties49.Append(documentSecurity123);
            properties49.Append(lines145);
            properties49.Append(paragraphs168);
            properties49.Append(scaleCrop180);
            properties49.Append(company192);
            properties49.Append(linksUpToDate196);
            properties49.Append(charactersWithSpaces213);
            properties49.Append(sharedDocument226);
            properties49.Append(hyperlinksChanged233);
            properties49.Append(applicationVersion238);

            // Assigning the root element attaches it to the part, and it is saved with the
            // package.
            extendedFilePropertiesPart1.Properties = properties49;
        }
        #endregion


        #region Part 2 : OpenXmlPart : MainDocumentPart
        /// <summary>
        /// Produces a body with one empty paragraph followed by the section settings. No run
        /// carrying text is created in this method.
        /// </summary>
        private void GenerateMainDocumentPart1Content(DocumentFormat.OpenXml.Packaging.MainDocumentPart mainDocumentPart1)
        {
            // Ignorable lists w14, w15 and wp14 so that readers which do not know those Word 2010
            // and 2012 namespaces can skip their content. Each listed prefix must also be declared
            // below, or the markup-compatibility attribute cannot be resolved.
            DocumentFormat.OpenXml.Wordprocessing.Document document44 = new DocumentFormat.OpenXml.Wordprocessing.Document(){ MCAttributes = new DocumentFormat.OpenXml.MarkupCompatibilityAttributes(){ Ignorable = "w14 w15 wp14" } };
            document44.AddNamespaceDeclaration("wpc", "http://schemas.microsoft.com/office/word/2010/wordprocessingCanvas");
            document44.AddNamespaceDeclaration("mc", "http://schemas.openxmlformats.org/markup-compatibility/2006");
            document44.AddNamespaceDeclaration("o", "urn:schemas-microsoft-com:office:office");
            document44.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
            document44.AddNamespaceDeclaration("m", "http://schemas.openxmlformats.org/officeDocument/2006/math");
            document44.AddNamespaceDeclaration("v", "urn:schemas-microsoft-com:vml");
            document44.AddNamespaceDeclaration("wp14", "http://schemas.microsoft.com/office/word/2010/wordprocessingDrawing");
            document44.AddNamespaceDeclaration("wp", "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing");
            document44.AddNamespaceDeclaration("w10", "urn:schemas-microsoft-com:office:word");
            document44.AddNamespaceDeclaration("w", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            document44.AddNamespaceDeclaration("w14", "http://schemas.microsoft.com/office/word/2010/wordml");
            document44.AddNamespaceDeclaration("w15", "http://schemas.microsoft.com/office/word/2012/wordml");
            document44.AddNamespaceDeclaration("wpg", "http://schemas.microsoft.com/office/word/2010/wordprocessingGroup");
            document44.AddNamespaceDeclaration("wpi", "http://schemas.microsoft.com/office/word/2010/wordprocessingInk");
            document44.AddNamespaceDeclaration("wne", "http://schemas.microsoft.com/office/word/2006/wordml");
            document44.AddNamespaceDeclaration("wps", "http://schemas.microsoft.com/office/word/2010/wordprocessingShape");

            DocumentFormat.OpenXml.Wordprocessing.Body body44 = new DocumentFormat.OpenXml.Wordprocessing.Body();

            // Rsid values are revision-session identifiers copied as fixed strings. They do not
            // affect layout.
            DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph2647 = new DocumentFormat.OpenXml.Wordprocessing.Paragraph(){ RsidParagraphAddition = "0068308D", RsidRunAdditionDefault = "0068308D" };

            // The start and end share Id 0, which pairs them, and placed back to back they enclose
            // nothing. A leading underscore marks a hidden bookmark in Word.
            DocumentFormat.OpenXml.Wordprocessing.BookmarkStart bookmarkStart2 = new DocumentFormat.OpenXml.Wordprocessing.BookmarkStart(){ Name = "_GoBack", Id = "0" };
            DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd bookmarkEnd2 = new DocumentFormat.OpenXml.Wordprocessing.BookmarkEnd(){ Id = "0" };

            paragraph2647.Append(bookmarkStart2);
            paragraph2647.Append(bookmarkEnd2);

            // The body's final sectPr describes the last section. It must be the body's last
            // child, which is why it is appended after the paragraph.
            DocumentFormat.OpenXml.Wordprocessing.SectionProperties sectionProperties2 = new DocumentFormat.OpenXml.Wordprocessing.SectionProperties() { RsidR =  "0068308D"  };
            // Word applies Even references only when the settings part enables different odd and
            // even pages, and First references only in a section with a distinct title page.
            // Default covers all other pages.
            DocumentFormat.OpenXml.Wordprocessing.HeaderReference headerReference44 = new DocumentFormat.OpenXml.Wordprocessing.HeaderReference(){ Type = DocumentFormat.OpenXml.Wordprocessing.HeaderFooterValues.Even, Id = "rId7" };
            DocumentFormat.OpenXml.Wordprocessing.HeaderReference headerReference45 = new DocumentFormat.OpenXml.Wordprocessing.HeaderReference(){ Type = DocumentFormat.OpenXml.Wordprocessing.HeaderFooterValues.Default, Id = "rId8" };
            DocumentFormat.OpenXml.Wordprocessing.FooterReference footerReference13 = new DocumentFormat.OpenXml.Wordprocessing.FooterReference(){ Type = DocumentFormat.OpenXml.Wordprocessing.HeaderFooterValues.Even, Id = "rId9" };
            DocumentFormat.OpenXml.Wordprocessing.FooterReference footerReference14 = new DocumentFormat.OpenXml.Wordprocessing.FooterReference(){ Type = DocumentFormat.OpenXml.Wordprocessing.HeaderFooterValues.Default, Id = "rId10" };
            DocumentFormat.OpenXml.Wordprocessing.HeaderReference headerReference46 = new DocumentFormat.OpenXml.Wordprocessing.HeaderReference(){ Type = DocumentFormat.OpenXml.Wordprocessing.HeaderFooterValues.First, Id = "rId11" };
            DocumentFormat.OpenXml.Wordprocessing.FooterReference footerReference15 = new DocumentFormat.OpenXml.Wordprocessing.FooterReference(){ Type = DocumentFormat.OpenXml.Wordprocessing.HeaderFooterValues.First, Id = "rId12" };
            // Sizes are in twentieths of a point, 1440 per inch: 12240 / 1440 = 8.5 in wide and
            // 15840 / 1440 = 11 in high.
            DocumentFormat.OpenXml.Wordprocessing.PageSize pageSize29 = new DocumentFormat.OpenXml.Wordprocessing.PageSize(){ Width = (UInt32Value)12240U, Height = (UInt32Value)15840U };
            // At about 567 twips per centimetre, top and bottom 1134 = 2 cm, left 1701 = 3 cm,
            // right 850 ≈ 1.5 cm, and the header and footer distance 708 ≈ 1.25 cm. Top and Bottom
            // are signed in the schema, so they take plain ints, while the other sides need
            // UInt32Value casts.
            DocumentFormat.OpenXml.Wordprocessing.PageMargin pageMargin29 = new DocumentFormat.OpenXml.Wordprocessing.PageMargin(){ Top = 1134, Right = (UInt32Value)850U, Bottom = 1134, Left = (UInt32Value)1701U, Header = (UInt32Value)708U, Footer = (UInt32Value)708U, Gutter = (UInt32Value)0U };
            // Space is the gap between columns in twips, so 708 ≈ 1.25 cm. With no column count
            // set, the section has a single column.
            DocumentFormat.OpenXml.Wordprocessing.Columns columns29 = new DocumentFormat.OpenXml.Wordprocessing.Columns(){ Space = "708" };
            // LinePitch is in twips, so 360 / 20 = 18 pt per grid line.
            DocumentFormat.OpenXml.Wordprocessing.DocGrid docGrid29 = new DocumentFormat.OpenXml.Wordprocessing.DocGrid(){ LinePitch = 360 };

            // The schema fixes the order of sectPr children: header and footer references come
            // first, then page size, margins, columns and the grid.
            sectionProperties2.Append(headerReference44);
            sectionProperties2.Append(headerReference45);
            sectionProperties2.Append(footerReference13);
            sectionProperties2.Append(footerReference14);
            sectionProperties2.Append(headerReference46);
            sectionProperties2.Append(footerReference15);
            sectionProperties2.Append(pageSize29);
            sectionProperties2.Append(pageMargin29);
            sectionProperties2.Append(columns29);
            sectionProperties2.Append(docGrid29);

            body44.Append(paragraph2647);
            body44.Append(sectionProperties2);

            document44.Append(body44);
            // Setting Document attaches the finished tree to the part as its root element.
            mainDocumentPart1.Document = document44;
        }
        #endregion

    }
}
