/*
 * Places signature label pictures on Excel worksheets, and later swaps or removes them. The
 * constructors open the workbook and read a stored label list. CreateLabels adds one placeholder
 * PNG for each visible PDF-type label. It places the picture absolutely, using the paper size,
 * margins, scale, row heights, column widths, manual breaks and any print area. It records each
 * picture's blip-extension Uri and helper cell in the stored list. AddLabels and RemoveLabels find
 * those pictures by that Uri, render new images, close the package and pass the bytes to
 * LabelsImageCore.SaveImageList. DeleteLabels strips the pictures out of the open package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Collection;

using static ClassExtensions;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

using BlipFill = DocumentFormat.OpenXml.Drawing.Spreadsheet.BlipFill;
using NonVisualDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties;
using NonVisualPictureDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureDrawingProperties;
using NonVisualPictureProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualPictureProperties;
using Picture = DocumentFormat.OpenXml.Drawing.Spreadsheet.Picture;
using ShapeProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.ShapeProperties;
using Text = DocumentFormat.OpenXml.Spreadsheet.Text;
using Break = DocumentFormat.OpenXml.Spreadsheet.Break;

namespace BraneDor.Document
{
    /// <summary>
    /// Owns one open SpreadsheetDocument in _parent from construction until Close. AddLabels and
    /// both RemoveLabels overloads call Close themselves, so after them only members that read
    /// _labelsConfig still work.
    /// </summary>
    public class ExcelLabelsImage
    {
        #region Variables

        /// <summary>
        /// Renders filled label images for AddLabels; the empty placeholders come from the static
        /// LabelsImageCore.CreateEmptyLabel.
        /// </summary>
        private readonly LabelsImageCore _core = new LabelsImageCore();
        private SpreadsheetDocument _parent;
        /// <summary>
        /// Stored label list: one element per picture, named "{signerId}_{labelId}", with extUri
        /// and cellId attributes. CreateLabelImageList replaces it; the getters treat null as no
        /// labels.
        /// </summary>
        private XDocument _labelsConfig;
        private readonly FileInfo _file = null;
        /// <summary>
        /// Set by CreateLabels and RemoveLabels; FillEmptyLabelCollection reads it to number
        /// labels, so it must be assigned before that call.
        /// </summary>
        private ISignaturePolicy _policy = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Opens the file itself, editable when edit is true, then loads the stored label list from
        /// the package.
        /// </summary>
        public ExcelLabelsImage(FileInfo file, bool edit)
        {
            _file = file;

            // Makes up to eight attempts to open, for example while another process still holds
            // the file; the eighth failure rethrows the original exception.
            for (int i = 7; i >= 0; i--)
            {
                try
                {
                    _parent = SpreadsheetDocument.Open(file.FullName, edit);
                }
                catch (Exception)
                {
                    if (i == 0)
                        throw;

                    // The wait grows by 500 ms per failure: 200, 700, 1200 and so on up to 3200
                    // ms. That is about 11.9 s in all before the last attempt.
                    Thread.Sleep(200 + ((7 - i) * 500));
                    continue;
                }
                // Reached only after a successful open, so the loop ends with _parent set.
                break;
            }

            _labelsConfig = _parent.GetLabelImageList();
        }

        /// <summary>
        /// Takes over an already open document. A read-only request closes the caller's instance
        /// and reopens the file read-only, so the caller must not use its own reference afterwards.
        /// </summary>
        public ExcelLabelsImage(SpreadsheetDocument parent, FileInfo file, bool edit)
        {
            _file = file;

            _parent = parent;

            if (edit == false)
            {
                _parent.Close();
                _parent = SpreadsheetDocument.Open(_file.FullName, false);
            }

            _labelsConfig = _parent.GetLabelImageList();
        }

        #endregion

        #region Gets

        public bool IsLabelsPresent
        {
            get
            {
                // Labels count as present only when a list was stored and it has at least one
                // element.
                return _labelsConfig != null && GetNames().Any();
            }
        }

        /// <summary>
        /// Returns lowercased label ids taken from the stored element names for this signer. For
        /// signer "S1", the names "S1_L2" and "S2_L1" yield just "l2". The sequence is lazy and
        /// reads _labelsConfig when enumerated.
        /// </summary>
        public IEnumerable<string> GetSignerLabelIds(ISigner signer)
        {
            if (_labelsConfig == null)
            {
                return new List<string>();
            }

            var signerId = string.Format("{0}_", signer.Id);

            return (GetNames().Where(o => o.StartsWith(signerId)).Select(o => o.Replace(signerId, string.Empty).ToLower()));
        }

        #endregion

        #region Public methods
        
        /// <summary>
        /// For each visible label of type Pdf, adds an empty placeholder picture to the chosen
        /// sheet, near the top or below the printed content, plus any row or helper cell that
        /// placement needs. It then rewrites the stored label list from the pictures added in this
        /// call.
        /// </summary>
        public void CreateLabels(ISignaturePolicy policy)
        {
            _policy = policy;
            // With no policy or no labels, nothing is added and the stored list is left untouched.
            if (_policy == null || !_policy.LabelCollection.Any())
            {
                return;
            }

            var labels = _policy.LabelCollection.Where(o => o.Type == ESignatureLabelType.Pdf && o.Visible);
            var configImageList = new List<LabelImageConfig>();
            foreach (var label in labels)
            {
                // The number drawn on the placeholder is the label's zero-based position among the
                // visible Pdf labels. FillEmptyLabelCollection uses the same numbering, so redrawn
                // placeholders keep their numbers.
                var number = labels.ToList().IndexOf(label).ToString();

                var sheetNum = 1;
                // sheetNum ends up as a SheetId, not a position. Take sheets in order with
                // SheetIds 3, 1, 2: First gives 3, Number 2 gives 1, and Number 5 falls back to
                // the last, 2. Any other Sheet value keeps SheetId 1.
                switch (label.Sheet)
                {
                    case ESignatureLabelSheet.First:
                        sheetNum = (int)_parent.WorkbookPart.Workbook.Descendants<Sheet>().First().SheetId.Value;
                        break;
                    case ESignatureLabelSheet.Last:
                        sheetNum = (int)_parent.WorkbookPart.Workbook.Descendants<Sheet>().Last().SheetId.Value;
                        break;
                    case ESignatureLabelSheet.Number:
                        sheetNum = label.SheetNumber <= _parent.WorkbookPart.Workbook.Sheets.Count()
                            ? (int)_parent.WorkbookPart.Workbook.Descendants<Sheet>().ToList()[label.SheetNumber - 1].SheetId.Value
                            : (int)_parent.WorkbookPart.Workbook.Descendants<Sheet>().Last().SheetId.Value;
                        break;
                }

                // Looks the sheet up again by SheetId to get its relationship id, which resolves
                // the worksheet part.
                var sheetId = _parent.WorkbookPart.Workbook.Descendants<Sheet>().FirstOrDefault(o => o.SheetId == sheetNum).Id;
                var workSheetPart = _parent.WorkbookPart.GetPartById(sheetId) as WorksheetPart;

                var drawingsPart = workSheetPart.DrawingsPart ?? workSheetPart.AddNewPart<DrawingsPart>();

                // The worksheet gets a Drawing reference only if it has none. It is inserted
                // before the first element that must follow it in the worksheet schema order; if
                // none is present it is appended.
                if (!workSheetPart.Worksheet.ChildElements.OfType<Drawing>().Any())
                {
                    var newDrawing = new Drawing
                            {
                                Id = workSheetPart.GetIdOfPart(drawingsPart)
                            };
                    var nextElement = workSheetPart.Worksheet.ChildElements.FirstOrDefault(
                        o => o is LegacyDrawing || o is LegacyDrawingHeaderFooter || o is DrawingHeaderFooter ||
                             o is DocumentFormat.OpenXml.Spreadsheet.Picture || o is OleObjects || o is Controls ||
                             o is WebPublishItems || o is TableParts || o is WorksheetExtensionList);
                    if (nextElement != null)
                    {
                        workSheetPart.Worksheet.InsertBefore(newDrawing, nextElement);
                    }
                    else
                    {
                        workSheetPart.Worksheet.Append(newDrawing);
                    }
                }

                if (drawingsPart.WorksheetDrawing == null)
                {
                    drawingsPart.WorksheetDrawing = new WorksheetDrawing();
                }

                // Collects the pictures already on the sheet. Only anchors whose first child is a
                // Picture count.
                var pics =
                    drawingsPart.WorksheetDrawing.Elements().Select(o => o.GetFirstChild<Picture>()).Where(o => o != null);

                var ids = new List<uint>();
                if (pics.Any())
                {
                    ids.AddRange(pics.Select(o => o.GetFirstChild<NonVisualPictureProperties>().GetFirstChild<NonVisualDrawingProperties>().Id.Value));
                }
                    
                // Picks a drawing id one above the highest existing picture id: ids 1 and 3 give
                // 4, and an empty sheet gives 1.
                var id = (uint) 1 + (ids.Any() ? ids.Max() : 0);
                var imgPart = drawingsPart.AddImagePart(ImagePartType.Png);
                // The owner is the first signer whose labels include this label id. The
                // placeholder text is that signer's first commitment text, or the signer id when
                // there are no commitments.
                var signer = policy.SignerCollection.FirstOrDefault(o => o.LabelCollection.Any(lc => lc.Id == label.Id));
                var commitment = signer.CommitmentCollection.Any() ? signer.CommitmentCollection.FirstOrDefault().Text : signer.Id;

                var img = LabelsImageCore.CreateEmptyLabel(label, commitment, number);

                using (MemoryStream ms = new MemoryStream())
                {
                    // The bitmap is written as PNG and the stream is rewound, so FeedData copies
                    // it from the start.
                    img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    ms.Position = 0;
                    imgPart.FeedData(ms);
                }

                // This name links the picture to the stored list element and to the line names
                // that AddLabels looks up.
                var name = string.Format("{0}_{1}", signer.Id, label.Id);
                var noChangeAspect = new PictureLocks { NoChangeAspect = true };
                var nvdp = new NonVisualDrawingProperties { Id = id, Name = name };
                var nvpdp = new NonVisualPictureDrawingProperties { PictureLocks = noChangeAspect };

                var nvpp = new NonVisualPictureProperties
                {
                    NonVisualDrawingProperties = nvdp,
                    NonVisualPictureDrawingProperties = nvpdp
                };

                var stretch = new Stretch { FillRectangle = new FillRectangle() };

                var blipFill = new BlipFill();
                var blip = new Blip
                {
                    Embed = drawingsPart.GetIdOfPart(imgPart),
                    CompressionState = BlipCompressionValues.Print
                };

                var biExtLst = new BlipExtensionList();
                var bi = new BlipExtension();

                // A fresh GUID on the blip extension is the key that CreateImageList and
                // DeleteLabels later match case-insensitively. It is stored as extUri.
                bi.Uri = Guid.NewGuid().ToString();
                biExtLst.Append(bi);
                blip.Append(biExtLst);

                blipFill.Blip = blip;
                blipFill.SourceRectangle = new SourceRectangle();
                blipFill.Append(stretch);

                var t2D = new Transform2D();

                var offset = new Offset { X = 0, Y = 0 };
                t2D.Offset = offset;

                // Converts pixels to EMU (914400 per inch) through the image's DPI. For example,
                // 300 px at 96 dpi gives 3.125 in, which is 2857500.
                var extents = new Extents
                {
                    Cx = (long)(img.Width / img.HorizontalResolution * 914400),
                    Cy = (long)(img.Height / img.VerticalResolution * 914400)
                };

                // The bitmap is released only after its size has been read; the later code uses
                // extents instead.
                img.Dispose();

                t2D.Extents = extents;
                var shapeProperties = new ShapeProperties
                {
                    BlackWhiteMode = BlackWhiteModeValues.Auto,
                    Transform2D = t2D
                };

                var prstGeom = new PresetGeometry { Preset = ShapeTypeValues.Rectangle, AdjustValueList = new AdjustValueList() };
                shapeProperties.Append(prstGeom);

                var pic = new Picture
                {
                    NonVisualPictureProperties = nvpp,
                    BlipFill = blipFill,
                    ShapeProperties = shapeProperties
                };

                uint paperSize = 1;
                double scale = 100;
                OrientationValues pageOrientation = OrientationValues.Portrait;

                var pageSetup = workSheetPart.Worksheet.GetFirstChild<PageSetup>();
                if (pageSetup != null)
                {
                    // Without page setup the defaults are paper code 1, portrait and 100 percent
                    // scale.
                    paperSize = (uint) (pageSetup.PaperSize ?? 1);
                    pageOrientation = pageSetup.Orientation ?? OrientationValues.Portrait;
                    scale = (uint) (pageSetup.Scale ?? 100);
                }

                // Turns the percentage into a factor: 100 becomes 1.0, and 50 becomes 0.5.
                scale /= 100;
                // Default page margins, in inches, used when the sheet has no PageMargins element.
                double bottomMargin = 0.75, topMargin = 0.75, leftMargin = 0.7, rightMargin = 0.7;

                var pageMargins = workSheetPart.Worksheet.GetFirstChild<PageMargins>();

                if (pageMargins != null)
                {
                    bottomMargin = pageMargins.Bottom ?? 0.75;
                    topMargin = pageMargins.Top ?? 0.75;
                    leftMargin = pageMargins.Left ?? 0.7;
                    rightMargin = pageMargins.Right ?? 0.7;
                }

                var sheet = _parent.WorkbookPart.Workbook.Descendants<Sheet>().FirstOrDefault(o => o.SheetId == sheetNum);
                // The print-area name is matched by LocalSheetId, which is the zero-based position
                // of the sheet in the workbook, not its SheetId.
                var localSheetId = (uint) _parent.WorkbookPart.Workbook.Descendants<Sheet>().ToList().IndexOf(sheet);
                const string prnArea = "_xlnm.Print_Area";
                var definedNames = _parent.WorkbookPart.Workbook.Descendants<DefinedName>();

                // Looks for the built-in print-area name scoped to this sheet, compared
                // case-insensitively. When found, the label is positioned inside that range
                // instead of the computed used range.
                var dn = definedNames.IsNullOrEmpty()
                    ? null
                    : definedNames.FirstOrDefault(
                        o => String.Equals(((OpenXmlComparableSimpleReference<String>) o.Name).Value, prnArea, StringComparison.CurrentCultureIgnoreCase) &&
                             o.LocalSheetId == localSheetId);

                var isSheetHasPrintArea = dn != null;

                // Printable height in inches, with both margins removed. Dividing by the scale
                // lengthens it at reduced zoom: 9.48 in at 50 percent becomes 18.96. The result is
                // truncated to hundredths.
                var pageH = LabelsImageCore.MillimetersToInches(GetPageHeight(paperSize, pageOrientation == OrientationValues.Portrait)) - (bottomMargin + topMargin);
                pageH = Math.Floor(pageH / scale * 100) / 100;

                // Row height and column width used when the sheet's format properties give none.
                double defaultRowHeight = 15;
                double defaultColumnWidth = 9.140625;

                var sheetData = workSheetPart.Worksheet.Elements<SheetData>().FirstOrDefault();
                var sheetProps = workSheetPart.Worksheet.Elements<SheetFormatProperties>().FirstOrDefault();

                if (sheetProps != null)
                {
                    defaultRowHeight = sheetProps.DefaultRowHeight ?? 15;
                    defaultColumnWidth = sheetProps.DefaultColumnWidth ?? 9.140625;
                }

                // The last row that has cells and is not hidden sets the used range when there is
                // no print area. An empty sheet gives 0.
                var maxRow = sheetData.Elements<Row>().LastOrDefault(
                    o => (o.Elements<Cell>().Any()) && (o.Hidden == null || !o.Hidden.Value));
                uint firstRowIndex = 1, maxRowIndex = (uint) (maxRow != null ? maxRow.RowIndex : 0), firstColumnIndex = 1, maxColumdIndex = 0;

                if (isSheetHasPrintArea)
                {
                    // Parses an absolute range such as "Sheet1!$A$1:$D$20". Splitting on "!$"
                    // leaves "A$1:$D$20", splitting on ":$" gives "A$1" and "D$20", and these
                    // yield rows 1 to 20 and columns 1 to 4.
                    var refers = dn.InnerText.Split(new[] { "!$" }, StringSplitOptions.RemoveEmptyEntries)[1];
                    var rows = refers.Split(new[] { ":$" }, StringSplitOptions.RemoveEmptyEntries);

                    firstRowIndex = uint.Parse(rows[0].Split('$')[1]);
                    maxRowIndex = uint.Parse(rows[1].Split('$')[1]);

                    var cellRef = rows[0].Split('$')[0];
                    firstColumnIndex = GetColumnIndex(cellRef);

                    cellRef = rows[1].Split('$')[0];
                    maxColumdIndex = GetColumnIndex(cellRef);
                }

                var rowHeights = new Dictionary<uint, double>();
                Row localRow = null;
                for (uint i = 1; i <= maxRowIndex; i++)
                {
                    var r = sheetData.Elements<Row>().FirstOrDefault(o => o.RowIndex == i);

                    // Every row from 1 to maxRowIndex gets a height in points: 0 when hidden, its
                    // own height when set, otherwise the default. Missing rows use the default.
                    rowHeights[i] = r != null && r.Hidden != null && r.Hidden ? 0 : r != null && r.Height != null ? r.Height.Value : defaultRowHeight;
                }

                var pageBreaks = new List<Break>();
                var rowBreaks = workSheetPart.Worksheet.Elements<RowBreaks>().FirstOrDefault();
                if (rowBreaks != null)
                {
                    pageBreaks.AddRange(rowBreaks.Elements<Break>());
                }

                // passPages counts pages down the sheet, and pageH1 is the height already used on
                // the current page. startPointH is the height above the first printed row;
                // pageEndPointH is the height of the printed rows.
                var passPages = 1;
                var startPointH = 0D;
                var pageEndPointH = 0D;
                var pageH1 = 0D;
                var pageBreakInRow = new Dictionary<int, double>();
                var pageBreak = pageBreaks.OrderBy(o => o.Id).FirstOrDefault();
                foreach (var item in rowHeights)
                {
                    var height = LabelsImageCore.PointsToInches(item.Value);

                    // Rows above the print area only shift its top edge, measured from the top of
                    // the sheet.
                    if (item.Key < firstRowIndex)
                    {
                        startPointH = Math.Floor((startPointH + height) * 100) / 100;
                        continue;
                    }

                    // All heights are truncated to hundredths of an inch after each addition, so
                    // the sums follow the two-decimal page height.
                    pageEndPointH = Math.Floor((pageEndPointH + height) * 100) / 100;
                    if (!isSheetHasPrintArea)
                    {
                        // A break whose Id is one less than the current row starts a new page at
                        // this row, so Id is the last row of the previous page.
                        var currentBreak = pageBreaks.FirstOrDefault(o => o.Id + 1 == item.Key);
                        if (currentBreak != null)
                        {
                            var breakIndex = pageBreaks.OrderBy(o => o.Id).ToList().IndexOf(pageBreak);
                            pageBreak = breakIndex + 1 < pageBreaks.Count ? pageBreaks[breakIndex + 1] : null;

                            // Stores the height of the page just ended. Once the last manual break
                            // has passed, the page height grows to the tallest such page, so later
                            // pages are measured against it.
                            pageBreakInRow[passPages] = pageH1;

                            if (pageBreak == null)
                            {
                                var maxHeight = pageBreakInRow.Max(o => o.Value);
                                if (maxHeight > pageH)
                                {
                                    pageH = maxHeight;
                                }
                            }

                            passPages++;
                            pageH1 = Math.Floor(height * 100) / 100;
                            continue;
                        }

                        var pageEnd1 = Math.Floor((pageH1 + height) * 100) / 100;

                        // While a manual break is still ahead, rows never overflow. After that, a
                        // row that does not fit starts a page: with pageH 9.48 and 0.25 in rows,
                        // 37 rows fill 9.25 and the 38th opens page 2.
                        if (pageBreak != null || pageEnd1 <= pageH)
                        {
                            pageH1 = pageEnd1;
                            continue;
                        }

                        passPages++;
                        pageH1 = Math.Floor(height * 100) / 100;
                    }
                }

                // Printable width in inches, computed the same way as the height: margins removed,
                // divided by scale, truncated to hundredths.
                var pageW = LabelsImageCore.MillimetersToInches(GetPageWidth(paperSize, pageOrientation == OrientationValues.Portrait)) - (leftMargin + rightMargin);
                pageW = Math.Floor(pageW / scale * 100) / 100;

                var columnBreaks = new List<Break>();
                var colBreaks = workSheetPart.Worksheet.Elements<ColumnBreaks>().FirstOrDefault();
                if (colBreaks != null)
                {
                    columnBreaks.AddRange(colBreaks.Elements<Break>());
                }

                var columnsWidth = new Dictionary<uint, double>();
                // Scans from the highest row index down for the last visible row with cells. Its
                // last cell sets the column extent when there is no print area.
                foreach (var item in rowHeights.OrderByDescending(o => o.Key))
                {
                    var r = sheetData.Elements<Row>().FirstOrDefault(o => o.RowIndex == item.Key && o.Elements<Cell>().Any() && (o.Hidden == null || !o.Hidden.Value));
                    if (r != null)
                    {
                        localRow = r;
                        break;
                    }
                }

                // Without a print area the widest column is the column of that row's last cell;
                // with no such row it stays 0, so no column widths are summed.
                if (!isSheetHasPrintArea && localRow != null)
                {
                    var lastCell = localRow.Elements<Cell>().LastOrDefault().CellReference;
                    var colName = GetColumnName(lastCell);

                    maxColumdIndex = GetColumnIndex(colName);
                }

                var columns = workSheetPart.Worksheet.Elements<Columns>().FirstOrDefault();
                var columnList = new List<Column>();
                if (columns != null)
                {
                    columnList.AddRange(columns.Elements<Column>());
                }

                var columnWidths = new Dictionary<uint, double>();
                foreach (var col in columnList)
                {
                    // Each Column element covers Min to Max. Hidden columns and columns without a
                    // width count as zero width, which GetColumnWidthInInches keeps at 0.
                    var isHidden = col.Hidden ?? false;

                    var width = col.Width ?? 0D;

                    for (uint i = col.Min; i <= col.Max; i++)
                    {
                        columnWidths[i] = !isHidden ? width : 0;
                    }
                }

                // Builds widths in inches for columns 1 to the last one, using the sheet default
                // for columns not listed.
                for (uint i = 1; i <= maxColumdIndex; i++)
                {
                    columnsWidth[i] = columnWidths.ContainsKey(i)
                                          ? GetColumnWidthInInches(columnWidths[i])
                                          : GetColumnWidthInInches(defaultColumnWidth);
                }

                var passColumns = 1;
                var startColW = 0D;
                var pageEndColW = 0D;
                var pageW1 = 0D;
                // Caps the columns that are summed. When the last used cell's column lies between
                // the first print column and the current cap, the cap becomes that column.
                var maxPagesL = maxColumdIndex > 0 ? maxColumdIndex : 1u;
                var pageColumnBreak = 0D;

                if (localRow != null)
                {
                    var cr = localRow.Elements<Cell>().LastOrDefault().CellReference;
                    var cIndex = GetColumnIndex(GetColumnName(cr));
                    maxPagesL = cIndex >= firstColumnIndex && cIndex <= maxPagesL ? cIndex : maxPagesL;
                }

                var pageLastColumnBreak = new Dictionary<int, double>();
                pageBreak = columnBreaks.OrderBy(o => o.Id).FirstOrDefault();
                // Pages across the sheet as the row loop pages down it. pageColumnBreak is the
                // width used on the current page, pageEndColW the running total width, and pageW1
                // the total width left of the current page's first column.
                foreach (var item in columnsWidth)
                {
                    if (item.Key > maxPagesL)
                        break;

                    // Columns left of the print area only shift its left edge.
                    if (item.Key < firstColumnIndex)
                    {
                        startColW = Math.Floor((startColW + item.Value) * 100) / 100;
                        continue;
                    }

                    var currentBreak = columnBreaks.FirstOrDefault(o => o.Id + 1 == item.Key);

                    // A manual break after the previous column starts a new column page. After the
                    // last break, the page width grows to the widest recorded page.
                    if (currentBreak != null)
                    {
                        pageW1 = pageEndColW;
                        pageLastColumnBreak[passColumns] = pageColumnBreak;

                        var breakIndex = columnBreaks.OrderBy(o => o.Id).ToList().IndexOf(pageBreak);
                        pageBreak = breakIndex + 1 < columnBreaks.Count ? columnBreaks[breakIndex + 1] : null;
                        if (pageBreak == null)
                        {
                            var maxWidth = pageLastColumnBreak.Max(o => o.Value);
                            if (maxWidth > pageW)
                            {
                                pageW = maxWidth;
                            }
                        }

                        pageColumnBreak = Math.Floor(item.Value * 100) / 100;
                        pageEndColW = pageW1 + item.Value;
                        passColumns++;
                        continue;
                    }

                    var pageEnd = Math.Floor((pageColumnBreak + item.Value) * 100) / 100;

                    // While a manual break is still ahead, or while the column fits, it joins the
                    // current page. Otherwise a new page starts, and pageW1 records the width to
                    // its left edge.
                    if (pageBreak != null || pageEnd <= pageW)
                    {
                        pageColumnBreak = pageEnd;
                        pageEndColW = Math.Floor((pageEndColW + item.Value) * 100) / 100;
                        continue;
                    }

                    pageW1 = pageEndColW;
                    passColumns++;
                    pageColumnBreak = Math.Floor(item.Value * 100) / 100;
                    pageEndColW = pageW1 + item.Value;
                }

                // Here left holds the vertical offset and top the horizontal one; the anchor swaps
                // them back. Position values other than Top and Buttom keep left at 0 and top at
                // startColW.
                double left = 0, top = startColW;
                switch (label.Position)
                {
                    case ESignatureLabelPosition.Top:
                        // For Top, the label sits LeftLowY below the first printed row and
                        // LeftLowX right of the first printed column. Both are given in
                        // millimetres and converted to EMU.
                        left = (startPointH + LabelsImageCore.MillimetersToInches(label.Location.LeftLowY)) * 914400;
                        top = (top + (LabelsImageCore.MillimetersToInches(label.Location.LeftLowX)))  * 914400;
                        break;
                    case ESignatureLabelPosition.Buttom:

                        if(isSheetHasPrintArea)
                        {
                            // With a print area, the reference line is the bottom edge of that
                            // range.
                            left = startPointH + pageEndPointH;
                        }
                        else
                        {
                            // Without a print area, the page height is cut to whole millimetres
                            // and then to tenths of an inch, and multiplied by the page count.
                            // With 3 pages and 9.4 in, the line sits 28.2 in below the start.
                            pageH = LabelsImageCore.InchesToMillimeters(pageH);
                            pageH = LabelsImageCore.MillimetersToInches((int)pageH);

                            left = startPointH + Math.Floor((pageH * 10)) / 10 * passPages;
                        }

                        // Raises the label by its LeftLowY offset, truncated to hundredths of an
                        // inch.
                        left -= Math.Floor(LabelsImageCore.MillimetersToInches(label.Location.LeftLowY) * 100) / 100;
                        
                        // Subtracts the picture height so that its bottom edge, not its top, lands
                        // at the computed line.
                        left = (left * 914400 - extents.Cy.Value);

                        // Horizontally, the label starts at the left edge of the last column page
                        // plus LeftLowX.
                        top = (top + pageW1 + LabelsImageCore.MillimetersToInches(label.Location.LeftLowX)) * 914400;
                        break;
                }

                // for save margins
                if (!isSheetHasPrintArea)
                {
                    // Extends maxRowIndex past the used range until the rows reach the label's
                    // vertical position, so the printed area also covers the label. Missing rows
                    // count at the default height; hidden rows add nothing.
                    var pageSpace = left / 914400;
                    var pageHInt = Math.Floor(LabelsImageCore.PointsToInches(defaultRowHeight) * 100) / 100;

                    while (pageEndPointH <= pageSpace)
                    {
                        maxRowIndex++;

                        var r = sheetData.Elements<Row>().FirstOrDefault(o => (uint) o.RowIndex == maxRowIndex);
                        if (r == null)
                        {
                            pageEndPointH += (pageHInt);
                            continue;
                        }

                        if (r.Hidden != null && r.Hidden)
                            continue;

                        pageEndPointH += r.Height != null
                            ? Math.Floor(LabelsImageCore.PointsToInches(r.Height) * 100) / 100
                            : pageHInt;
                    }
                }

                // The row at maxRowIndex receives the helper cell. If it does not exist, it is
                // created and inserted before the next higher row, which keeps the rows in
                // ascending order.
                var lastRow = sheetData.Elements<Row>().FirstOrDefault(o => (uint)o.RowIndex == maxRowIndex);

                if (lastRow == null)
                {
                    var lr = maxRow ??sheetData.Elements<Row>().LastOrDefault(o => (uint) o.RowIndex < maxRowIndex);

                    var spans = "1:1";
                    
                    if (lr != null && lr.Spans != null)
                    {
                        // Copies the upper bound of the spans from the last used row, or from the
                        // nearest earlier row. For example, "1:6" stays "1:6", and with no source
                        // the span is "1:1".
                        spans = string.Format("1:{0}", lr.Spans.InnerText.Split(':')[1]);
                    }

                    var spans1 = new ListValue<StringValue> { InnerText = spans };

                    lastRow = new Row
                        {
                            RowIndex = maxRowIndex,
                            Spans = spans1,
                            DyDescent = lr != null && lr.DyDescent != null ? lr.DyDescent : 0.25
                        };

                    var nextRow = sheetData.Elements<Row>().FirstOrDefault(o => (uint)o.RowIndex > maxRowIndex);

                    if (nextRow != null)
                    {
                        sheetData.InsertBefore(lastRow, nextRow);
                    }
                    else
                    {
                        sheetData.Append(lastRow);
                    }
                }

                var newCellReference = String.Empty;
                // An empty row gets a cell in column A holding a single space from the shared
                // string table. Its reference is stored as cellId so DeleteLabels can find it. If
                // the row already has cells, cellId stays empty.
                if (!lastRow.Elements<Cell>().Any())
                {
                    const string origin = " ";

                    var shareTablePart = _parent.WorkbookPart.SharedStringTablePart ?? _parent.WorkbookPart.AddNewPart<SharedStringTablePart>();
                    if (shareTablePart.SharedStringTable == null)
                    {
                        shareTablePart.SharedStringTable = new SharedStringTable();
                    }

                    // Reuses an existing shared item with that text, or adds one. The cell value
                    // is the item's zero-based index in the table.
                    var si = shareTablePart.SharedStringTable.Elements<SharedStringItem>().FirstOrDefault(o => o.InnerText == origin);
                    if (si == null)
                    {
                        si = new SharedStringItem(new Text(origin));
                        shareTablePart.SharedStringTable.AppendChild(si);
                    }

                    var pos = shareTablePart.SharedStringTable.Elements<SharedStringItem>().ToList().IndexOf(si);
                    newCellReference = string.Format("A{0}", maxRowIndex);

                    var newCell = new Cell
                        {
                            CellReference = newCellReference,
                            CellValue = new CellValue(pos.ToString()),
                            DataType = new EnumValue<CellValues>(CellValues.SharedString)
                        };

                    lastRow.AppendChild(newCell);
                }
                
                // The horizontal EMU value goes to X and the vertical one to Y.
                var xPos = (long)top;
                var yPos = (long)left;

                var position = new DocumentFormat.OpenXml.Drawing.Spreadsheet.Position { X = xPos, Y = yPos };
                var extent = new DocumentFormat.OpenXml.Drawing.Spreadsheet.Extent { Cx = extents.Cx.Value, Cy = extents.Cy.Value };

                // An absolute anchor fixes the picture by page coordinates rather than by cells,
                // so resizing rows or columns does not move it. ClientData closes the anchor, as
                // its schema requires.
                var anchor = new AbsoluteAnchor { Position = position, Extent = extent };
                anchor.Append(pic);
                anchor.Append(new ClientData());
                drawingsPart.WorksheetDrawing.Append(anchor);

                configImageList.Add(new LabelImageConfig
                {
                    Name = name,
                    BlipExtUri = bi.Uri.Value,
                    CellId = newCellReference
                });
            }

            // Writes the list once for all labels added in this call. It replaces the previous
            // list rather than merging with it.
            CreateLabelImageList(configImageList);
        }

        /// <summary>
        /// Converts a width in characters to inches: each character beyond the first adds 7 units,
        /// plus 12, over 96. Width 9.140625 gives (8.140625*7+12)/96, about 0.719 in. Zero stays
        /// zero for hidden columns.
        /// </summary>
        private static double GetColumnWidthInInches(double width)
        {
            if (width == 0)
                return 0;

            return (((width - (double)1) * (double)7 + 12) / 96);
        }

        /// <summary>
        /// Returns the first run of letters in a cell reference, uppercased: "ab12" gives "AB".
        /// </summary>
        private static string GetColumnName(string cellName)
        {
            var regex = new System.Text.RegularExpressions.Regex("[A-Za-z]+");
            var match = regex.Match(cellName);

            return match.Value.ToUpper();
        }

        /// <summary>
        /// Reads uppercase letters as bijective base 26. For "AB", B adds 2, giving 1, and A adds
        /// 26, giving 27; the method returns 28. "A" gives 1 and an empty name gives 0.
        /// </summary>
        private static uint GetColumnIndex(string name)
        {
            var number = -1;
            var pow = 1;
            foreach (var c in name.ToCharArray().Reverse())
            {
                number += pow * (c - 'A' + 1);
                pow *= 26;
            }

            return (uint)(number + 1);
        }

        /// <summary>
        /// Returns the page height in millimetres for a paper-size code and orientation; landscape
        /// returns the width instead. Unlisted codes get the A4 values.
        /// </summary>
        private static int GetPageHeight(UInt32 pSize, bool isPortrait)
        {
            var pHeight = 297;

            switch (pSize)
            {
                case 1: // Letter paper (8.5 in. by 11 in.)
                    pHeight = isPortrait ? 279 : 216;
                    break;
                case 5: // Legal paper (8.5 in. by 14 in.)
                    pHeight = isPortrait ? 356 : 216;
                    break;
                case 6: // Statement (5.5 in. by 8.5 in.)
                    pHeight = isPortrait ? 216 : 140;
                    break;
                case 7: // Executive (7.25 in. by 10.5 in.)

                    pHeight = isPortrait ? 267 : 184;
                    break;
                case 8: // A3 paper (297 mm by 420 mm)
                    pHeight = isPortrait ? 420 : 297;
                    break;
                case 9: // A4 paper (210 mm by 297 mm)
                case 313:
                    pHeight = isPortrait ? 297 : 210;
                    break;
                case 11: // A5 paper (148 mm by 210 mm
                    pHeight = isPortrait ? 210 : 148;
                    break;
                case 12: // B4 paper (257 mm by 364 mm)
                    pHeight = isPortrait ? 364 : 257;
                    break;
                case 82:
                    pHeight = isPortrait ? 200 : 148;
                    break;
                case 13: // B5 paper (182 mm by 257 mm)
                    pHeight = isPortrait ? 257 : 182;
                    break;
                case 34: // B5 paper (176 mm by 250 mm)
                    pHeight = isPortrait ? 250 : 176;
                    break;
                case 283:
                    pHeight = isPortrait ? 394 : 273;
                    break;
                case 284:
                    pHeight = isPortrait ? 457 : 305;
                    break;
                case 17:
                    pHeight = isPortrait ? 432 : 280;
                    break;
                case 20: // Envelope (105 mm by 241 mm)
                    pHeight = isPortrait ? 241 : 105;
                    break;
                case 27: // Envelope (110 mm by 220 mm)
                    pHeight = isPortrait ? 220 : 110;
                    break;
                case 28: // Envelope (162 mm by 229 mm)
                    pHeight = isPortrait ? 229 : 162;
                    break;
                case 37: // Envelope Monarch (98 mm by 190.5 mm)
                    pHeight = isPortrait ? 190 : 98;
                    break;
                case 43:
                    pHeight = isPortrait ? 148 : 100;
                    break;
                case 70:
                    pHeight = isPortrait ? 148 : 105;
                    break;
                case 120:
                case 144:
                    pHeight = isPortrait ? 330 : 216;
                    break;
                case 161:
                    pHeight = isPortrait ? 273 : 197;
                    break;
                default:
                    pHeight = isPortrait ? 297 : 210;
                    break;
            }
            return pHeight;
        }

        /// <summary>
        /// Width counterpart of GetPageHeight. Each code swaps the same pair of values, so height
        /// and width always describe one sheet.
        /// </summary>
        private static int GetPageWidth(UInt32 pSize, bool isPortrait)
        {
            var pWidth = 297;

            switch (pSize)
            {
                case 1: // Letter paper (8.5 in. by 11 in.)
                    pWidth = isPortrait ? 216 : 279;
                    break;
                case 5: // Legal paper (8.5 in. by 14 in.)
                    pWidth = isPortrait ? 216 : 356;
                    break;
                case 6: // Statement (5.5 in. by 8.5 in.)
                    pWidth = isPortrait ? 140 : 216;
                    break;
                case 7: // Executive (7.25 in. by 10.5 in.)
                    pWidth = isPortrait ? 184 : 267;
                    break;
                case 8: // A3 paper (297 mm by 420 mm)
                    pWidth = isPortrait ? 297 : 420;
                    break;
                case 9: // A4 paper (210 mm by 297 mm)
                case 313:
                    pWidth = isPortrait ? 210 : 297;
                    break;
                case 11: // A5 paper (148 mm by 210 mm
                    pWidth = isPortrait ? 148 : 210;
                    break;
                case 12: // B4 paper (257 mm by 364 mm)
                    pWidth = isPortrait ? 257 : 364;
                    break;
                case 82:
                    pWidth = isPortrait ? 148 : 200;
                    break;
                case 13: // B5 paper (182 mm by 257 mm)
                    pWidth = isPortrait ? 182 : 257;
                    break;
                case 34: // B5 paper (176 mm by 250 mm)
                    pWidth = isPortrait ? 176 : 250;
                    break;
                case 283:
                    pWidth = isPortrait ? 273 : 394;
                    break;
                case 284:
                    pWidth = isPortrait ? 305 : 457;
                    break;
                case 17:
                    pWidth = isPortrait ? 280 : 432;
                    break;
                case 20: // Envelope (105 mm by 241 mm)
                    pWidth = isPortrait ? 105 : 241;
                    break;
                case 27: // Envelope (110 mm by 220 mm)
                    pWidth = isPortrait ? 110 : 220;
                    break;
                case 28: // Envelope (162 mm by 229 mm)
                    pWidth = isPortrait ? 162 : 229;
                    break;
                case 37: // Envelope Monarch (98 mm by 190.5 mm)
                    pWidth = isPortrait ? 98 : 190;
                    break;
                case 43:
                    pWidth = isPortrait ? 100 : 148;
                    break;
                case 70:
                    pWidth = isPortrait ? 105 : 148;
                    break;
                case 120:
                case 144:
                    pWidth = isPortrait ? 216 : 330;
                    break;
                case 161:
                    pWidth = isPortrait ? 197 : 273;
                    break;
                default:
                    pWidth = isPortrait ? 210 : 297;
                    break;
            }
            return pWidth;
        }

        /// <summary>
        /// Renders each label with its line values and matches the images to the stored pictures.
        /// It then closes the package and writes the collected PNG bytes into the file. Closing
        /// first releases the file for SaveImageList, and the instance has no open document
        /// afterwards.
        /// </summary>
        public void AddLabels(ISigner signer, IEnumerable<ISignatureLabel> labels, XDocument xDoc, string certIssuerSerialNumber, byte[] backGroundImage = null)
        {
            var labelDataCollection = new Dictionary<Uri, byte[]>();
            foreach (var label in labels)
            {
                var name = string.Format("{0}_{1}", signer.Id, label.Id);

                var lineValuesCollection = new Dictionary<string, string>();
                label.Lines.ToList().ForEach(o =>
                {
                    var xName = string.Format("{0}_{1}", name, o.Name);
                    // Each line value comes from the xDoc root element named
                    // "{signerId}_{labelId}_{lineName}"; a repeated line name would make Add
                    // throw.
                    lineValuesCollection.Add(o.Name, xDoc.Root.Element(xName).Value);
                });

                var image = _core.CreateImageLabel(label, lineValuesCollection, certIssuerSerialNumber, backGroundImage);
                CreateImageList(labelDataCollection, name, image);
            }

            Close();
            LabelsImageCore.SaveImageList(labelDataCollection, _file);
        }

        /// <summary>
        /// Adds PNG bytes of bm under the Uri of every image part whose picture carries this
        /// label's stored extUri. A label missing from the stored list, or without extUri,
        /// contributes nothing.
        /// </summary>
        private void CreateImageList(IDictionary<Uri, byte[]> labelDataCollection, string name, System.Drawing.Bitmap bm)
        {
            var config = _labelsConfig.Root.Element(name);

            if (config == null)
            {
                return;
            }

            var uriName = config.Attribute("extUri");

            if (uriName == null)
            {
                return;
            }

            var uri = uriName.Value.ToLower();

            // Checks every sheet, because the stored list does not record which sheet holds the
            // picture.
            foreach (var worksheetPart in _parent.WorkbookPart.Workbook.Descendants<Sheet>().Select(o => (WorksheetPart)_parent.WorkbookPart.GetPartById(o.Id)))
            {
                var drawingsPart = worksheetPart.DrawingsPart;

                if (drawingsPart != null && drawingsPart.WorksheetDrawing != null)
                {
                    var anchors = drawingsPart.WorksheetDrawing.Elements<AbsoluteAnchor>();

                    if (anchors.IsNullOrEmpty()) continue;

                    // Only absolute anchors are searched, which is the anchor type CreateLabels
                    // adds.
                    foreach (var blip in anchors.Select(o => o.GetFirstChild<Picture>().GetFirstChild<BlipFill>().GetFirstChild<Blip>()))
                    {
                        var blipExtUri = blip.GetFirstChild<BlipExtensionList>();

                        if (blipExtUri == null) continue;

                        var item = blipExtUri.GetFirstChild<BlipExtension>();

                        if (item == null || item.Uri.Value.ToLower() != uri) continue;

                        var id = blip.Embed.Value;

                        var imgPart = drawingsPart.GetPartById(id) as ImagePart;
                        // An image part already collected is skipped. This keeps Add from hitting
                        // a duplicate key, and the first image stored for a part wins.
                        if (labelDataCollection.Keys.Any(o => o.OriginalString == imgPart.Uri.OriginalString)) continue;

                        byte[] imgByte = null;
                        using (var ms = new MemoryStream())
                        {
                            bm.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                            ms.Position = 0;
                            imgByte = ms.ToArray();
                        }

                        labelDataCollection.Add(imgPart.Uri, imgByte);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the given labels' pictures with fresh empty placeholders, then closes the
        /// package and saves, as AddLabels does.
        /// </summary>
        public void RemoveLabels(ISigner signer, IEnumerable<ISignatureLabel> labels, ISignaturePolicy policy)
        {
            _policy = policy;
            var labelDataCollection = new Dictionary<Uri, byte[]>();
            FillEmptyLabelCollection(signer, labels, labelDataCollection);

            Close();
            LabelsImageCore.SaveImageList(labelDataCollection, _file);
        }

        /// <summary>
        /// Resets the pictures of every signer's PDF-type labels to placeholders. Labels hidden
        /// from view are passed too; they get no number.
        /// </summary>
        public void RemoveLabels(ISignaturePolicy policy)
        {
            _policy = policy;
            var labelDataCollection = new Dictionary<Uri, byte[]>();
            foreach (var signer in policy.SignerCollection)
            {
                FillEmptyLabelCollection(signer, signer.LabelCollection.Where(o => o.Type == ESignatureLabelType.Pdf), labelDataCollection);
            }

            Close();
            LabelsImageCore.SaveImageList(labelDataCollection, _file);
        }

        /// <summary>
        /// Draws each placeholder with the same text and number that CreateLabels used. The number
        /// is null when the label is not among the policy's visible PDF labels.
        /// </summary>
        private void FillEmptyLabelCollection(ISigner signer, IEnumerable<ISignatureLabel> labels, IDictionary<Uri, byte[]> labelDataCollection)
        {
            var commitment = signer.CommitmentCollection.Any() ? signer.CommitmentCollection.FirstOrDefault().Text : signer.Id;
            foreach (var label in labels)
            {
                var name = string.Format("{0}_{1}", signer.Id, label.Id);
                string number = null;
                var all = _policy.LabelCollection.Where(o => o.Type == ESignatureLabelType.Pdf && o.Visible);
                var lbl = all.FirstOrDefault(o => o.Id == label.Id);
                if (lbl != null)
                {
                    number = all.ToList().IndexOf(lbl).ToString();
                }

                var image = LabelsImageCore.CreateEmptyLabel(label, commitment, number);
                CreateImageList(labelDataCollection, name, image);
            }
        }

        /// <summary>
        /// Removes every picture whose extUri is in the stored list, their image parts and, where
        /// applicable, the helper cells. The stored list itself is not changed, and the package
        /// stays open.
        /// </summary>
        public void DeleteLabels()
        {
            // Expects every stored element to carry extUri; the Uris are lowercased so that the
            // comparison ignores case.
            var uriList = new List<string>(_labelsConfig.Root.Elements().Select(o => o.Attribute("extUri").Value.ToLower()));

            foreach (var workSheetPart in _parent.WorkbookPart.Workbook.Descendants<Sheet>().Select(o => _parent.WorkbookPart.GetPartById(o.Id) as WorksheetPart))
            {
                var drPart = workSheetPart.DrawingsPart;
                if (drPart != null && drPart.WorksheetDrawing != null)
                {
                    var anchors = drPart.WorksheetDrawing.Elements<AbsoluteAnchor>();

                    if (anchors.IsNullOrEmpty()) continue;

                    var removedItems = new List<AbsoluteAnchor>();
                    var removedImgParts = new List<ImagePart>();

                    var sheetData =
                        workSheetPart.Worksheet.Elements<SheetData>().FirstOrDefault();

                    foreach (var anchor in anchors)
                    {
                        var blip = anchor.GetFirstChild<Picture>().GetFirstChild<BlipFill>().GetFirstChild<Blip>();
                        var blipExtUri = blip.GetFirstChild<BlipExtensionList>();

                        if (blipExtUri == null) continue;

                        var bExt = blipExtUri.GetFirstChild<BlipExtension>();
                        if (bExt == null || uriList.All(o => o != bExt.Uri.Value.ToLower()))
                            continue;

                        var id = blip.Embed.Value;
                        var imgPart = drPart.GetPartById(id) as ImagePart;

                        // Several anchors may share one image part, so each part is queued for
                        // deletion once.
                        if (removedImgParts.All(o => o.Uri.OriginalString != imgPart.Uri.OriginalString))
                        {
                            removedImgParts.Add(imgPart);
                        }

                        removedItems.Add(anchor);

                        // The helper cell added by CreateLabels is found through the stored
                        // cellId. The cell is removed only when its value passes the IsNullOrEmpty
                        // check.
                        var cellId = GetCellIdByExtUri(bExt.Uri.Value.ToLower());
                        if (sheetData != null && !cellId.IsNullOrEmpty())
                        {
                            var row =
                                sheetData.Elements<Row>().FirstOrDefault(
                                    o => o.Elements<Cell>().Any(c => c.CellReference == cellId));

                            if (row != null)
                            {
                                var cell = row.Elements<Cell>().FirstOrDefault(o => o.CellReference == cellId);

                                if (cell.CellValue != null && cell.CellValue.IsNullOrEmpty())
                                {
                                    cell.Remove();
                                }
                            }
                        }
                    }

                    // Deletion waits until the loop ends, since removing anchors while enumerating
                    // them would break the enumeration.
                    removedImgParts.ForEach(o => drPart.DeletePart(o));
                    removedItems.ForEach(o => o.Remove());

                    // When no drawing objects remain, the drawing part and the worksheet's Drawing
                    // reference are both removed, so no dangling relationship is left.
                    if (!drPart.WorksheetDrawing.ChildElements.Any())
                    {
                        workSheetPart.DeletePart(workSheetPart.DrawingsPart);
                        workSheetPart.Worksheet.Descendants<Drawing>().FirstOrDefault().Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored cellId for a lowercased extUri, or an empty string when the label or
        /// the attribute is missing.
        /// </summary>
        private string GetCellIdByExtUri(string uri)
        {
            var el = _labelsConfig.Root.Elements().FirstOrDefault(o => o.Attribute("extUri").Value.ToLower() == uri);

            if (el == null)
            {
                return string.Empty;
            }

            var id = el.Attribute("cellId");

            if (id != null)
            {
                return id.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the signer's labels whose ids, compared case-insensitively, appear in the stored
        /// list, which means the labels placed in this workbook.
        /// </summary>
        public IEnumerable<ISignatureLabel> GetSignatureLabels(ISigner signer)
        {
            var labelList = GetSignerLabelIds(signer).ToList();
            if (labelList.Any())
            {
                return signer.LabelCollection.Where(o => labelList.Any(l => l == o.Id.ToLower())).ToList();
            }

            return new List<ISignatureLabel>();
        }

        /// <summary>
        /// Safe to call repeatedly; after the first call _parent is null, and members that use the
        /// document will fail.
        /// </summary>
        public void Close()
        {
            if (_parent == null)
                return;

            _parent.Close();
            _parent = null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Lists the element names of the stored list; the caller must make sure _labelsConfig is
        /// not null.
        /// </summary>
        private IEnumerable<string> GetNames()
        {
            var images = new List<string>();

            images.AddRange(_labelsConfig.Root.Elements().Select(o => o.Name.LocalName));

            return images;
        }

        /// <summary>
        /// Builds a new list document and writes it into the package through AddLabelImageList. An
        /// empty input leaves both the field and the package unchanged.
        /// </summary>
        private void CreateLabelImageList(IEnumerable<LabelImageConfig> config)
        {
            if (!config.Any())
            {
                return;
            }

            _labelsConfig = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("LabelImageList"));
            _labelsConfig.Root.Add(config.Select(CreateConfigElement));

            // Writing through a UTF-8 string writer makes the declaration in the saved text say
            // utf-8.
            using (var writer = new EncodingStringWriter(System.Text.Encoding.UTF8))
            {
                _labelsConfig.Save(writer);

                _parent.AddLabelImageList(writer.GetStringBuilder().ToString());
            }
        }

        /// <summary>
        /// The element name is "{signerId}_{labelId}", so both ids must form a valid XML name,
        /// otherwise XElement throws.
        /// </summary>
        private static XElement CreateConfigElement(LabelImageConfig element)
        {
            return new XElement(element.Name,
                new XAttribute("extUri", element.BlipExtUri),
                new XAttribute("cellId", element.CellId));
        }

        #endregion
    }
}
