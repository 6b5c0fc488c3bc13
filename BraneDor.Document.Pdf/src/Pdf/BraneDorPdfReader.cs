using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using BraneDor.Certificate;
using BraneDor.Certificate.Factory;
using BraneDor.Configuration;
using BraneDor.Core;
using BraneDor.Core.Service.Interface;
using BraneDor.Core.Utilities;
using BraneDor.Crypto;
using BraneDor.Document.Pdf.Exeptions;
using BraneDor.Document.Properties;
using BraneDor.Encription;
using BraneDor.Licensing;
using BraneDor.Signature;
using BraneDor.SignaturePolicy;
using Org.BouncyCastle.X509;
using iTextSharp.text;

using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using Font = System.Drawing.Font;
using Path = System.IO.Path;
using Rectangle = iTextSharp.text.Rectangle;

namespace BraneDor.Document.Pdf
{
    public partial class BraneDorPdfReader : PdfReader
    {
        /// <summary>
        /// Shared by every instance as the folder in which GetTempFile builds its output paths.
        /// </summary>
        public static DirectoryInfo TempDirectory;

        /// <summary>
        /// Runs once before first use; if the folder cannot be created, the exception is swallowed
        /// and every later GetTempFile call fails.
        /// </summary>
        static BraneDorPdfReader()
        {
            try
            {
                TempDirectory = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "BraneDor"));

                if (!TempDirectory.Exists)
                {
                    TempDirectory.Create();
                }
            }
            catch 
            {
                
            }
        }
        
        /// <summary>
        /// Keys of the nested path Catalog /PieceInfo /BraneDor /Private /&lt;part&gt; that holds
        /// the extra data. Config, SignaturePolicy and Encryption name the parts, while XMLDSIG is
        /// looked up inside signature dictionaries instead.
        /// </summary>
        private readonly PdfName _pieceInfo = new PdfName("PieceInfo");
        private readonly PdfName _private = new PdfName("Private");
        private readonly PdfName _xmldsig = new PdfName("XMLDSIG");
        private readonly PdfName _applicatioName = new PdfName("BraneDor");
        private readonly PdfName _configPart = new PdfName("Config");
        private readonly PdfName _signaturePolicyPart = new PdfName("SignaturePolicy");
        private readonly PdfName _encryption = new PdfName("Encryption");
        private readonly PdfName _lastModified = new PdfName("LastModified");

        /// <summary>
        /// Filter and subfilter of the signature dictionaries this reader writes (GOST 34.311 signatures).
        /// </summary>
        public static readonly PdfName Gost34111 = new PdfName("GOST_34111");
        public static readonly PdfName Gost3411 = new PdfName("GOST_3411");
        
        /// <summary>
        /// Label bitmap size in pixels, starting at 480 by 140. CreatePdfLabel overwrites these
        /// fields from the label settings and may enlarge them for a background image, and nothing
        /// resets them, so a later label rendered by the same instance starts from the earlier
        /// one's size. The blank fallback background bitmaps use them too.
        /// </summary>
        private int _labelWidth = 480;
        private int _labelHeigth = 140;

        /// <summary>
        /// Cached dictionaries of the custom-part path, filled by LoadCustomParts at construction.
        /// Any of them may be null, and SetCustomPart creates and attaches the missing ones in this
        /// reader's catalog.
        /// </summary>
        private PdfDictionary _pdfApplicationData;
        private PdfDictionary _pdfCustomParts;
        private PdfDictionary _pdfPieceInfo;
        /// <summary>
        /// The password as ASCII bytes, passed to every fresh PdfReader that reopens the file; the
        /// base reader itself is opened without it.
        /// </summary>
        private readonly byte[] _password;

        /// <summary>
        /// Encoding.ASCII turns non-ASCII password characters into '?', and a null password makes
        /// GetBytes throw. Custom parts load only after the base constructor has parsed the file,
        /// so Catalog is available.
        /// </summary>
        public BraneDorPdfReader(FileInfo file, string pass)
            : base(file.FullName)
        {
            File = file;
            _password = Encoding.ASCII.GetBytes(pass);
            LoadCustomParts();
        }

        public FileInfo File { get; private set; }


        /// <summary>
        /// Reports whether the document carries an Encryption custom part; it does not look at the
        /// PDF's own encryption.
        /// </summary>
        public bool IsEncryption()
        {
            return GetCustomPart(_encryption) != null;
        }

        /// <summary>
        /// Only builds a unique GUID name ending in .pdf inside TempDirectory; the file exists only
        /// once a caller writes to it.
        /// </summary>
        private FileInfo GetTempFile()
        {
            return new FileInfo(String.Format("{0}.pdf", Path.Combine(TempDirectory.FullName, Guid.NewGuid().ToString())));
        }

        /// <summary>
        /// Converts millimetres to device pixels at the resolution a fresh bitmap's Graphics
        /// reports: value/10 gives centimetres, times DPI, divided by 2.54 cm per inch, truncated.
        /// At 96 DPI, 50 mm gives 5 * 96 / 2.54 = 188.98, so 188.
        /// </summary>
        private int MillimetersToPoint(int value, bool width)
        {
            using (var bitmap = new Bitmap(10, 10))
            using (var graphics = Graphics.FromImage(bitmap))
                return (int)(value / 10.0 * (width ? graphics.DpiX : graphics.DpiY) / 2.54);
        }

        /// <summary>
        /// Renders the signature stamp bitmap, which the caller owns and disposes. It takes the
        /// label size from the settings, may enlarge it for a background image, then draws the
        /// background colour, the image, the issuer logo and the text lines. When clearLabel is
        /// true the text lines are left out. With null labelSettings the result is a transparent
        /// bitmap of the current size.
        /// </summary>
        private Bitmap CreatePdfLabel(ICertificateInfo cert, ICommitment commitment, ISignatureLabel labelSettings, string comment, bool clearLabel, byte[] backGroundImage = null)
        {
            if (labelSettings != null)
            {
                // The Location rectangle is in millimetres; a zero or negative size keeps the
                // previous width or height.
                int widthPoints = MillimetersToPoint(labelSettings.Location.RightUpperX - labelSettings.Location.LeftLowX, true);
                if (widthPoints > 0)
                    _labelWidth = widthPoints;

                int heightPoints = MillimetersToPoint(labelSettings.Location.RightUpperY - labelSettings.Location.LeftLowY, false);
                if (heightPoints > 0)
                    _labelHeigth = heightPoints;
            }

            Bitmap backgroundImage = null;
            // The replacement bytes win only when ReplaceBackgroundImage is set and bytes were
            // passed. Either way, Background.Value must be non-null and the type must be Image, or
            // no image is used. The loaders never return null, so a failed load yields a blank
            // bitmap of the label size.
            if (labelSettings != null && labelSettings.Background.Value != null && labelSettings.Background.Type == ESignatureLabelBackground.Image)
                backgroundImage = labelSettings.ReplaceBackgroundImage && backGroundImage != null ? GetBackgroubdImage(backGroundImage) : GetBackgroubdImage(labelSettings.Background);

            // For a bare stamp, an image larger than the label in either direction enlarges the
            // label by the larger of the two ratios, keeping its proportions. Example: a 960x140
            // image on a 480x140 label gives x = 2 and y = 1, so the label becomes 960x280.
            if (clearLabel && backgroundImage != null)
            {
                var x = (double)backgroundImage.Width / (double)_labelWidth;
                var y = (double)backgroundImage.Height / (double)_labelHeigth;

                if (x > 1 || y > 1)
                {
                    if (y < x)
                    {
                        _labelWidth = (int)(x * _labelWidth);
                        _labelHeigth = (int)(x * _labelHeigth);
                    }
                    else
                    {
                        _labelWidth = (int)(y * _labelWidth);
                        _labelHeigth = (int)(y * _labelHeigth);
                    }
                }
            }

            var bitmap = new Bitmap(_labelWidth, _labelHeigth);

            var graphic = Graphics.FromImage(bitmap);
            graphic.TextRenderingHint = TextRenderingHint.AntiAlias;

            var color = Color.Transparent;

            // An empty or unparsable HTML colour leaves the background transparent.
            if (labelSettings != null && labelSettings.Background.Type == ESignatureLabelBackground.Color)
            {
                try
                {
                    if (!labelSettings.Background.Value.IsNullOrEmpty())
                        color = ColorTranslator.FromHtml(labelSettings.Background.Value);
                }
                catch
                {
                    color = Color.Transparent;
                }
            }

            graphic.FillRectangle(new SolidBrush(color), 0, 0, _labelWidth, _labelHeigth);

            // Fits the image inside the label without distortion by using the smaller scale
            // factor. The leftover space goes on the left or at the top, so the image sits against
            // the right or bottom edge. Example: a 200x200 image on a 480x140 label scales by 0.7
            // to 140x140 and is drawn at left = 480 - 140 = 340, top = 0.
            if (backgroundImage != null)
            {
                var width = backgroundImage.Width;
                var heigth = backgroundImage.Height;
                int left = 0; //width for x indent picture
                int top = 0; //height for y indent picture

                float scalingFactor; //scaling factor
                float scalingFactorWidth = (float)_labelWidth / (float)width;
                float scalingFactorHeight = (float)_labelHeigth / (float)heigth;

                if (scalingFactorHeight < scalingFactorWidth)
                {
                    scalingFactor = scalingFactorHeight;
                    left = Convert.ToInt32(_labelWidth - width * scalingFactor);
                }
                else
                {
                    scalingFactor = scalingFactorWidth;
                    top = Convert.ToInt32(_labelHeigth - heigth * scalingFactor);
                }

                var drawWidth = (int) (width*scalingFactor);
                var drawHeigth = (int) (heigth*scalingFactor);

                graphic.DrawImage(backgroundImage, left, top, drawWidth, drawHeigth);
            }

            // The logo is looked up in the resources by the certificate's issuer serial number and
            // drawn 40x40 at the top-left corner, over the background and under the text.
            if (labelSettings != null && labelSettings.Background.ShowIssuerLogo)
            {
                var img = DocumentExtensions.GetIssuerIcon(Resources.ResourceManager, cert.IssuerSerialNumber);
                if (img != null)
                    graphic.DrawImage(img, new System.Drawing.Rectangle(0, 0, 40, 40));
            }

            // Each line gets its own rectangle starting at IndentX/IndentY, converted from
            // millimetres to pixels. The rectangle runs to the right edge, and its height is
            // measured from the wrapped text.
            if (labelSettings != null && !clearLabel)
            {
                foreach (var line in labelSettings.Lines)
                {
                    StringFormat stringFormat = GetStringFormat(line);

                    // The default colour is written back into the caller's line settings, so
                    // rendering changes that object.
                    if (line.Font.Color.IsNullOrWhiteSpace())
                        line.Font.Color = "Black";

                    try
                    {
                        color = ColorTranslator.FromHtml(line.Font.Color);
                    }
                    catch
                    {
                        color = Color.Black;
                    }

                    int pointIndentX = MillimetersToPoint(line.IndentX, true);
                    var font = GetFont(line);

                    // Template placeholders are filled from the certificate, the commitment and
                    // the comment.
                    var text = DocumentCore.FillTemplate(line.Template, cert, null, commitment, comment);

                    // IndentX must come to fewer pixels than the label width, because a zero or
                    // negative width makes the measuring Bitmap constructor throw
                    // ArgumentException.
                    int pointCalculatedRectWidth = _labelWidth - pointIndentX;
                    int tempCalculatedRectHeight = 5;

                    using (var gr = Graphics.FromImage(new Bitmap(pointCalculatedRectWidth, 5)))
                    {
                        SizeF textSize = gr.MeasureString(text, font, pointCalculatedRectWidth);
                        tempCalculatedRectHeight = (int)Math.Ceiling(textSize.Height);
                    }

                    var descriptionRect = new RectangleF(
                        pointIndentX,
                        MillimetersToPoint(line.IndentY, false),
                        pointCalculatedRectWidth,
                        tempCalculatedRectHeight);

                    graphic.DrawString(text, font, new SolidBrush(color), descriptionRect, stringFormat);
                }
            }

            return bitmap;
        }

        private Font GetFont(ISignatureLabelLine value)
        {
            return value.Font.GetFont();
        }

        /// <summary>
        /// Only the horizontal alignment comes from the line; everything else is the generic
        /// default format.
        /// </summary>
        private StringFormat GetStringFormat(ISignatureLabelLine value)
        {
            StringFormat result = StringFormat.GenericDefault;
            
            result.Alignment = value.StringAlignment;

            return result;
        }

        /// <summary>
        /// Tries Value first as Base64-encoded image data, then as a path to an image file. It
        /// falls back to a blank bitmap of the current label size when both fail or Value is empty.
        /// </summary>
        private Bitmap GetBackgroubdImage(ISignatureLabelBackground value)
        {
            if (value == null || value.Value.IsNullOrWhiteSpace())
                return new Bitmap(_labelWidth, _labelHeigth);

            var convertTo = TypeDescriptor.GetConverter(typeof(Bitmap));

            try
            {
                return (Bitmap)convertTo.ConvertFrom(value.Value.FromBase64String());
            }
            catch { }

            try
            {
                FileInfo fileInfo = new FileInfo(value.Value);

                if (fileInfo.Exists)
                    return (Bitmap)convertTo.ConvertFrom(System.IO.File.ReadAllBytes(value.Value));
            }
            catch { }

            return new Bitmap(_labelWidth, _labelHeigth);
        }

        /// <summary>
        /// Decodes raw image bytes through the Bitmap type converter; null or undecodable bytes
        /// give a blank bitmap of the current label size.
        /// </summary>
        private Bitmap GetBackgroubdImage(byte[] value)
        {
            if (value == null)
                return new Bitmap(_labelWidth, _labelHeigth);

            var convertTo = TypeDescriptor.GetConverter(typeof(Bitmap));

            try
            {
                return (Bitmap)convertTo.ConvertFrom(value);
            }
            catch { }

            return new Bitmap(_labelWidth, _labelHeigth);
        }

        /// <summary>
        /// Builds the single-signer field name from SignerId without checking that such a field
        /// exists.
        /// </summary>
        private string GetSignatureName(ISignature value)
        {
            return "Signature-" + value.SignerId;
        }

        /// <summary>
        /// Returns null unless a field is named exactly "Signature-" plus the signer's Id. Numbered
        /// fields created with MaxSignerCount above 1 carry an extra suffix and are not matched
        /// here.
        /// </summary>
        private string GetSignatureName(ISigner value)
        {
            return AcroFields.GetSignatureNames().FirstOrDefault(o => o == "Signature-" + value.Id);
        }

        /// <summary>
        /// The index is zero-based, in the order iText's AcroFields reports the names; anything
        /// outside 0..Count-1 throws PdfDocumentException.
        /// </summary>
        private string GetSignatureName(int signatureIndex)
        {
            IList<string> signaruresList = AcroFields.GetSignatureNames();

            if (signatureIndex < 0 || signaruresList.Count <= signatureIndex)
            {
                throw new PdfDocumentException("Invalid signature index " + signatureIndex);
            }

            return signaruresList[signatureIndex];
        }

        /// <summary>
        /// Prepares a revision to be signed externally. It opens a second reader with the stored
        /// password, starts a signature stamper on outStream, fills the appearance and the
        /// signature dictionary, places the field, and calls PreClose so the byte ranges to hash
        /// are fixed. The caller receives the appearance and that reader. It must later close the
        /// appearance with the signature value, then close the reader and the stream.
        /// </summary>
        private void CreateSignedFile(ICertificateInfo cert, SignConfig signConfig, ISignatureLabel label, ICommitment commitment, out PdfSignatureAppearance aperance, out PdfReader reader, Stream outStream, bool clearLabel, byte[] backGroundImage = null)
        {
            reader = new PdfReader(File.FullName, _password);
            // '\0' keeps the PDF version, and the final true appends the signature as an
            // incremental update, leaving earlier revisions byte-for-byte intact.
            PdfStamper pdfStamper = PdfStamper.CreateSignature(reader, outStream, '\0', null, true);

            aperance = pdfStamper.SignatureAppearance;

            var parser = new X509CertificateParser();
            // The certificate object is changed here: its TimeStamp becomes the configured signing
            // time.
            cert.TimeStamp = signConfig.SignTime;

            var certificateChain = new[] { parser.ReadCertificate(cert.ToBytes()) };

            // Contact joins the non-empty certificate fields with '|' in a fixed order, adds the
            // comment with a "Comment_" prefix, and trims the outer pipes. Example: phone "123",
            // organisation "Org" and comment "ok" give "123|Org|Comment_ok".
            var contact = (cert.Phone.IsNullOrEmpty() ? string.Empty : cert.Phone + "|")
                        + (cert.EMailAddress.IsNullOrEmpty() ? string.Empty : cert.EMailAddress + "|")
                        + (cert.EdrpouCode.IsNullOrEmpty() ? string.Empty : cert.EdrpouCode + "|")
                        + (cert.DrfoCode.IsNullOrEmpty() ? string.Empty : cert.DrfoCode + "|")
                        + (cert.CommonName.IsNullOrEmpty() ? string.Empty : cert.CommonName + "|")
                        + (cert.OrgName.IsNullOrEmpty() ? string.Empty : cert.OrgName + "|");

            if (!signConfig.Comment.IsNullOrEmpty())
                contact += "Comment_" + signConfig.Comment + "|";

            contact = contact.Trim('|');

            aperance.Reason = signConfig.Commitment;
            aperance.SignDate = signConfig.SignTime;
            // Only the certificate chain is given to iText, with no private key, because the
            // signature bytes are supplied later.
            aperance.SetCrypto(null, certificateChain, null, null);
            aperance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
            aperance.Location = cert.Country;
            aperance.Acro6Layers = true;
            // The stamp alone: drawn over the whole field with its proportions, no description.
            aperance.Layer2Text = string.Empty;
            
            using (var image = CreatePdfLabel(cert, commitment, label, signConfig.Comment, clearLabel, backGroundImage))
            using (MemoryStream memStream = new MemoryStream())
            {
                // The label reaches iText as PNG bytes, which keep its transparent areas.
                image.Save(memStream, ImageFormat.Png);
                aperance.Image = iTextSharp.text.Image.GetInstance(memStream.ToArray());
                aperance.ImageScale = -1;
            }
            // Defaults used when no label is given: page 1 and a zero rectangle, which leaves the
            // signature field invisible.
            var pageCount = reader.NumberOfPages;
            int page = 1;
            Rectangle rectangleLocation = new Rectangle(0, 0, 0, 0);
            List<int> pages = null; 

            if (label != null)
            {
                #region Page

                switch (label.Sheet)
                {
                    case ESignatureLabelSheet.First:
                        page = 1;
                        break;
                    // Last means the last page, unless a signature field already sits on an
                    // earlier page; then the earliest such page is used. Example: with 5 pages and
                    // a field on page 2, the label goes on page 2. The first entry of
                    // GetFieldPositions is the field's page number.
                    case ESignatureLabelSheet.Last:
                        page = pageCount;
                        var fieldList = reader.AcroFields.GetSignatureNames();
                        if (fieldList.Count > 0)
                        {
                            foreach (var name in fieldList)
                            {
                                var field = reader.AcroFields.GetFieldPositions(name);
                                if (field != null && field.Length > 0)
                                    page = Math.Min(page, (int)field[0]);
                            }
                        }
                        break;
                    // SheetNumbers accepts "all" or a comma list of page numbers; entries that do
                    // not parse or lie outside 1..pageCount are dropped and the first valid one
                    // becomes the main page. With no
                    // list the single SheetNumber is clamped to 1..pageCount.
                    case ESignatureLabelSheet.Number:
                        if (!string.IsNullOrEmpty(label.SheetNumbers))
                        {
                            pages = new List<int>();
                            if ("all".Equals(label.SheetNumbers, StringComparison.OrdinalIgnoreCase))
                            {
                                for (int pageNumber = 1; pageNumber <= pageCount; pageNumber++)
                                {
                                    pages.Add(pageNumber);
                                }
                            }
                            else
                            {
                                foreach (string sheet in label.SheetNumbers.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                                {
                                    int pageNumber;
                                    if (int.TryParse(sheet, out pageNumber) && pageNumber >= 1 && pageNumber <= pageCount)
                                    {
                                        pages.Add(pageNumber);
                                    }
                                }    
                            }

                            if (pages.Count > 0)
                            {
                                page = pages[0];    
                            }
                        }
                        else
                        {
                            // Example: with 5 pages, SheetNumber 0 gives page 1 and SheetNumber 7
                            // gives page 5.
                            page = label.SheetNumber <= 1 ? 1 : label.SheetNumber >= pageCount ? pageCount : label.SheetNumber;
                        }
                        
                        break;
                }
                #endregion
                
                #region Визначення координат елементу у разі детекції відповідного тегу

                // A text marker "@SignerId@" in the page content overrides the page choice and
                // anchors the label at the marker's position; the first match in page order wins.
                var position = GetLabelCoordinates(reader, signConfig.SignerId).FirstOrDefault();

                if (position != null)
                    page = position.Page;
                
                #endregion            

                #region Position

                // The page height turns top-based Y offsets into PDF coordinates, which grow
                // upward from the bottom edge.
                var rect = reader.GetPageSize(page);
                var rectHeight = rect.Height;

                #endregion

                #region Location

                // Any Position other than the two cases below leaves the zero rectangle, so the
                // field stays invisible.
                switch (label.Position)
                {
                    // Buttom measures Location from the page's lower-left corner, in millimetres
                    // converted to points at 72 per inch. With a marker, only the size is kept and
                    // the lower-left corner moves to the marker. Example: LeftLowX 10 and
                    // RightUpperX 60 give x from 28.35 to 170.08 points.
                    case ESignatureLabelPosition.Buttom:
                        rectangleLocation = position != null
                                                ? new Rectangle(position.Rect.Left, position.Rect.Bottom, position.Rect.Left + (iTextSharp.text.Utilities.MillimetersToPoints(label.Location.RightUpperX) - iTextSharp.text.Utilities.MillimetersToPoints(label.Location.LeftLowX)), position.Rect.Bottom + (iTextSharp.text.Utilities.MillimetersToPoints(label.Location.RightUpperY) - iTextSharp.text.Utilities.MillimetersToPoints(label.Location.LeftLowY)))
                                                : new Rectangle(iTextSharp.text.Utilities.MillimetersToPoints(label.Location.LeftLowX), iTextSharp.text.Utilities.MillimetersToPoints(label.Location.LeftLowY), iTextSharp.text.Utilities.MillimetersToPoints(label.Location.RightUpperX), iTextSharp.text.Utilities.MillimetersToPoints(label.Location.RightUpperY));
                        break;
                    // Top measures Y from the page's top edge, so both Y values are subtracted
                    // from the height; "top" ends up as the lower PDF coordinate and "bottom" as
                    // the upper. Example: on an 842-point page, LeftLowY 10 and RightUpperY 40
                    // give 728.61 and 813.65.
                    case ESignatureLabelPosition.Top:
                        var top = rectHeight - iTextSharp.text.Utilities.MillimetersToPoints(label.Location.RightUpperY);
                        var bottom = rectHeight - iTextSharp.text.Utilities.MillimetersToPoints(label.Location.LeftLowY);

                        rectangleLocation = position != null
                                                ? new Rectangle(position.Rect.Left, position.Rect.Bottom, position.Rect.Left + (iTextSharp.text.Utilities.MillimetersToPoints(label.Location.RightUpperX) - iTextSharp.text.Utilities.MillimetersToPoints(label.Location.LeftLowX)), position.Rect.Bottom + (bottom - top))
                                                : new Rectangle(iTextSharp.text.Utilities.MillimetersToPoints(label.Location.LeftLowX), top, iTextSharp.text.Utilities.MillimetersToPoints(label.Location.RightUpperX), bottom);
                        break;
                }

                // An invisible label always goes to page 1 with a zero rectangle, overriding the
                // page and marker choices.
                if (!label.Visible)
                {
                    page = 1;
                    rectangleLocation = new Rectangle(0, 0, 0, 0);
                }
                else
                {
                    // When several signers are planned, the label moves down one label height for
                    // each earlier signer, so the stamps stack. If a shift puts the bottom below
                    // 0.2 points, the label moves to one label height below the top of the next
                    // page. A page the size of the previous one is added when the document has no
                    // next page. Example: a 30 mm label is 85.04 points, so SignerCount 2 moves it
                    // down 170.08 points.
                    if (signConfig.MaxSignerCount > 1 && signConfig.SignerCount > 0)
                    {
                        float top = iTextSharp.text.Utilities.MillimetersToPoints(label.Location.RightUpperY);
                        float bottom = iTextSharp.text.Utilities.MillimetersToPoints(label.Location.LeftLowY);

                        var diff = top - bottom;

                        for (int i = 0; i < signConfig.SignerCount; i++)
                        {
                            rectangleLocation = new Rectangle(rectangleLocation.Left, rectangleLocation.Bottom - diff, rectangleLocation.Right, rectangleLocation.Top - diff);

                            if (rectangleLocation.Bottom < 0.2)
                            {
                                page++;

                                if (page > pageCount)
                                    pdfStamper.InsertPage(page, reader.GetPageSize(page - 1));

                                // The new rectangle uses the height of the originally chosen page,
                                // not that of the page moved to.
                                rectangleLocation = new Rectangle(rectangleLocation.Left, rectHeight - 2 * diff, rectangleLocation.Right, rectHeight - diff);
                            }
                        }
                    }
                }

                #endregion
            }

            // Numbered field names keep several signatures with the same SignerId apart,
            // zero-padded to the digit count of MaxSignerCount. Example: MaxSignerCount 12 and
            // SignerCount 3 give "Signature-<id>-04".
            if (signConfig.MaxSignerCount > 1)
            {
                var sequenceFormat = new string('0', signConfig.MaxSignerCount.ToString().Length);

                aperance.SetVisibleSignature(rectangleLocation, page, string.Format("Signature-{0}-{1}", signConfig.SignerId, (signConfig.SignerCount + 1).ToString(sequenceFormat)));
            }
            else
                aperance.SetVisibleSignature(rectangleLocation, page, "Signature-" + signConfig.SignerId);

            // This dictionary replaces iText's default one. It sets the GOST filter and subfilter
            // and embeds the certificate bytes in Cert, along with reason, location, name, date
            // and contact.
            aperance.CryptoDictionary = new iTextSharp.text.pdf.PdfSignature(Gost34111, Gost3411)
            {
                Cert = cert.ToBytes(),
                Reason = aperance.Reason,
                Location = cert.Country,
                Name = cert.CommonName,
                Date = new PdfDate(signConfig.SignTime),
                Contact = contact,
            };

            // Reserves a fixed number of bytes for Contents and excludes them from the byte range;
            // the value written at Close must fit in that space. After this call, RangeStream
            // yields exactly the bytes to hash.
            aperance.PreClose(new System.util.NullValueDictionary<PdfName, int> { { PdfName.Contents, 163842 } });
        }

        private IEnumerable<LabelPositionHelper> GetLabelCoordinates(PdfReader reader, string searchText)
        {
            searchText = string.Format("@{0}@", searchText);

            var result = new List<LabelPositionHelper>();

            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                var extractionStrategy = new LocationTextExtractionStrategyExt(searchText, page, System.Globalization.CompareOptions.None);

                PdfTextExtractor.GetTextFromPage(reader, page, extractionStrategy);

                result.AddRange(extractionStrategy.LabelPositions);
            }

            return result;
        }

        /// <summary>
        /// Closes whatever GetHash left open. Failures are logged rather than thrown, so cleanup in
        /// a finally block never replaces the original exception. Either argument may be null.
        /// </summary>
        private void CloseSignedFile(PdfReader reader, Stream outStream)
        {
            if (reader != null)
            {
                try
                {
                    reader.Close();
                    reader.Dispose();   
                }
                catch (Exception e)
                {
                    Logger.WriteError(e.Message);
                }
            }

            if (outStream != null)
            {
                try
                {
                    outStream.Close();
                    outStream.Dispose();   
                }
                catch (Exception e)
                {
                    Logger.WriteError(e.Message);
                }
            }
        }

        /// <summary>
        /// Produces a temp copy without the named signature, or returns null for an unknown name.
        /// For the first name, every signature field is removed. Otherwise it extracts the revision
        /// covered by the preceding signature, which drops the named signature and everything
        /// appended after that revision. On any failure the temp file is deleted and the exception
        /// rethrown.
        /// </summary>
        private FileInfo RemoveSignature(string name)
        {
            var tempFileInfo = GetTempFile();

            try
            {
                using (PdfReader reader = new PdfReader(File.FullName, _password))
                {
                    // The names come from this instance's AcroFields, while the bytes come from
                    // the freshly opened reader of the same file.
                    var signatures = GetSignatureNames().ToList();

                    int index = signatures.IndexOf(name);

                    switch (index)
                    {
                        case -1:
                            tempFileInfo = null;
                            break;
                        case 0:
                            ClearSignatureCollection(reader, tempFileInfo);
                            break;
                        default:
                            // ExtractRevision yields the file bytes up to the end of the revision
                            // that the earlier signature covers.
                            Stream inputStream = reader.AcroFields.ExtractRevision(signatures[index - 1]);

                            System.IO.File.WriteAllBytes(tempFileInfo.FullName, ReadToEnd(inputStream));
                            break;
                    }

                    reader.Close();
                }
            }
            catch (Exception)
            {
                if (tempFileInfo != null && tempFileInfo.Exists)
                    tempFileInfo.Delete();

                tempFileInfo = null;

                throw;
            }

            return tempFileInfo;
        }

        /// <summary>
        /// Rewrites the whole document without any signature fields, building it in memory and then
        /// writing it to the given file. The field names come from this instance rather than from
        /// the passed reader.
        /// </summary>
        private void ClearSignatureCollection(PdfReader reader, FileInfo file)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                PdfStamper stamper = new PdfStamper(reader, stream);

                var signatures = GetSignatureNames().ToList();

                signatures.ForEach(o => stamper.AcroFields.RemoveField(o));

                stamper.Close();

                System.IO.File.WriteAllBytes(file.FullName, stream.ToArray());
            }
        }

        /// <summary>
        /// Opens the file without the stored password, unlike the other rewrites. It returns a temp
        /// copy, or deletes it and rethrows on failure.
        /// </summary>
        public FileInfo ClearSignatureCollection()
        {
            var tempFileInfo = GetTempFile();

            using (PdfReader reader = new PdfReader(File.FullName))
            {
                try
                {
                    ClearSignatureCollection(reader, tempFileInfo);
                }
                catch (Exception)
                {
                    if (tempFileInfo != null && tempFileInfo.Exists)
                        tempFileInfo.Delete();

                    tempFileInfo = null;

                    throw;
                }

                reader.Close();
            }

            return tempFileInfo;
        }
        
        /// <summary>
        /// Looks up a signature field by name; an unknown name throws PdfDocumentException. If the
        /// dictionary has an XMLDSIG entry, that entry is deserialised; otherwise the dictionary
        /// itself is wrapped. When a certificate is present, missing qualifying properties are
        /// filled from its serial, its issuer and the signing time.
        /// </summary>
        private ISignature GetSignature(string signatureName)
        {
            if (!AcroFields.GetSignatureNames().Contains(signatureName))
            {
                throw new PdfDocumentException(String.Format("Signature with name {0} not exists.", signatureName));
            }

            PdfDictionary signatureDictionary = AcroFields.GetSignatureDictionary(signatureName);
            ISignature pdfSignature = signatureDictionary.Contains(_xmldsig) ? signatureDictionary.Get(_xmldsig).ToSignature() : new PdfSignature(signatureDictionary, signatureName);

            if (pdfSignature.QualifyingProperties != null || pdfSignature.Certificate == null)
                return pdfSignature;
            
            QualifyingProperty qualifyingProperty = new QualifyingProperty { CertificateSerialNumber = pdfSignature.Certificate.Serial, CertificateIssuerName = pdfSignature.Certificate.Issuer, SigningTime = pdfSignature.SignatureTime };
            pdfSignature.QualifyingProperties = qualifyingProperty;

            return pdfSignature;
        }

        /// <summary>
        /// Follows Catalog /PieceInfo /BraneDor /Private, using /Private directly under /PieceInfo
        /// when the BraneDor level is absent. Without /PieceInfo all three stay null, and every
        /// custom part reads as absent.
        /// </summary>
        private void LoadCustomParts()
        {
            _pdfPieceInfo = Catalog.GetAsDict(_pieceInfo);
            if (_pdfPieceInfo == null)
            {
                return;
            }

            _pdfApplicationData = _pdfPieceInfo.GetAsDict(_applicatioName);
            _pdfCustomParts = _pdfApplicationData == null ? _pdfPieceInfo.GetAsDict(_private) : _pdfApplicationData.GetAsDict(_private);
        }

        /// <summary>
        /// Resolves an indirect reference to the stored object; the result is null when no parts
        /// dictionary exists or the key is missing.
        /// </summary>
        private PdfObject GetCustomPart(PdfName value)
        {
            return _pdfCustomParts == null ? null : PdfReader.GetPdfObject(_pdfCustomParts.Get(value));
        }

        /// <summary>
        /// Writes a full copy of the document to a temp file, with the data stored as a
        /// Flate-compressed stream object referenced from the parts dictionary. Missing
        /// dictionaries are created on this reader's own catalog before the stamper closes. The
        /// copy therefore includes them, and this instance reports the new part afterwards. A part
        /// with the same name is replaced.
        /// </summary>
        private FileInfo SetCustomPart(PdfName value, byte[] data)
        {
            var tempFileInfo = GetTempFile();

            using (var output = tempFileInfo.OpenWrite())
            using (PdfStamper stamper = new PdfStamper(this, output))
            {
                using (var stream = new MemoryStream(data))
                {
                    var pdfStream = new PdfStream(stream, stamper.Writer);
                    pdfStream.FlateCompress();
                    var pdfIndirectObject = stamper.Writer.AddToBody(pdfStream);
                    pdfStream.WriteLength();

                    if (_pdfPieceInfo == null)
                    {
                        _pdfPieceInfo = new PdfDictionary();
                        Catalog.Put(_pieceInfo, _pdfPieceInfo);
                    }

                    // When /Private sits directly under /PieceInfo, it is reused and no BraneDor
                    // level is added.
                    if (_pdfApplicationData == null && _pdfCustomParts == null)
                    {
                        _pdfApplicationData = new PdfDictionary();
                        _pdfPieceInfo.Put(_applicatioName, _pdfApplicationData);
                    }

                    if (_pdfCustomParts == null)
                    {
                        _pdfCustomParts = new PdfDictionary();
                        _pdfApplicationData.Put(_private, _pdfCustomParts);
                    }

                    _pdfCustomParts.Put(value, pdfIndirectObject.IndirectReference);
                }
            }

            return tempFileInfo;
        }
        
        public void Save()
        {
        }

        /// <summary>
        /// Returns null when no Config part is stored.
        /// </summary>
        public Config GetConfig()
        {
            var part = GetCustomPart(_configPart);
            return part != null ? Config.NewInstance(part.ToBytes()) : null;
        }

        public FileInfo SetConfig(Config value)
        {
            return SetCustomPart(_configPart, value.ToBytes());
        }

        /// <summary>
        /// Returns null when there is no Config part to remove.
        /// </summary>
        public FileInfo RemoveConfig()
        {
            return GetCustomPart(_configPart) != null ? RemoveCustomPart(new List<PdfName> { _configPart }) : null;
        }

        /// <summary>
        /// Both key and value are null when no policy part is stored; the reference carries the
        /// part's name.
        /// </summary>
        public KeyValuePair<ISignaturePolicy, IReference> GetSignaturePolicy()
        {
            var part = GetCustomPart(_signaturePolicyPart);
            return part != null ? new KeyValuePair<ISignaturePolicy, IReference>(part.ToSignaturePolicy(), new PdfReference(_signaturePolicyPart)) : new KeyValuePair<ISignaturePolicy, IReference>(null, null);
        }

        /// <summary>
        /// A policy can be added only once, and only before the document has any signatures;
        /// otherwise PdfDocumentException is thrown.
        /// </summary>
        public FileInfo SetSignaturePolicy(ISignaturePolicy value)
        {
            if (GetSignaturePolicy().Key != null)
            {
                throw new PdfDocumentException("Signature policy already exists.");
            }

            if (AcroFields.GetSignatureNames().Count > 0)
            {
                throw new PdfDocumentException("Signature collection is not empty.");
            }

            return SetCustomPart(_signaturePolicyPart, value.ToBytes());
        }

        /// <summary>
        /// Returns null when no policy is stored, and throws when the document is already signed.
        /// </summary>
        public FileInfo RemoveSignaturePolicy()
        {
            if (GetSignaturePolicy().Key == null)
                return null;

            if (AcroFields.GetSignatureNames().Count > 0)
                throw new PdfDocumentException("Signature collection is not empty.");

            return RemoveCustomPart(new List<PdfName> { _pieceInfo });
        }

        public IEnumerable<string> GetSignatureNames()
        {
            return AcroFields.GetSignatureNames();
        }

        /// <summary>
        /// Builds every signature once through GetSignature; each value carries the field name as a
        /// reference.
        /// </summary>
        public Dictionary<ISignature, IReference> GetSignatureCollection()
        {
            return GetSignatureNames().ToDictionary(GetSignature, o => new PdfReference(new PdfName(o)) as IReference);
        }

        /// <summary>
        /// Two-phase signing entry point. Without a key, the prepared file goes to a temp file
        /// named in signConfig.TempFile and the hash itself is written into Contents as a
        /// placeholder, which AddSignature later replaces. With a key, the document is built in
        /// memory, signed and checked here, the license is validated, and the finished bytes end up
        /// in signConfig.Body. Either way the result is the hash of the signed byte ranges.
        /// </summary>
        public byte[] GetHash(ICryptoService cryptoService, SignConfig signConfig, ISignatureLabel label, ICommitment commitment, ref int licenseIndex, ISignaturePolicy policy, bool clearLabel, byte[] backGroundImage = null, ICryptoKeyParameters key = null, ReceiveGoodLicenseDelegate goodLicense = null)
        {
            byte[] hash = null;
            Stream stream = null;
            PdfReader pdfReader = null;

            try
            {
                if (key == null)
                {
                    // FileShare.ReadWrite lets other code open the temp file while this stream is
                    // still open.
                    signConfig.TempFile = GetTempFile().FullName;
                    stream = new FileStream(signConfig.TempFile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                }
                else
                    stream = new MemoryStream();

                PdfSignatureAppearance sap;
                CreateSignedFile(CertificateFactory.NewInstance(signConfig.Certificate), signConfig, label, commitment, out sap, out pdfReader, stream, clearLabel, backGroundImage);

                // Hashes exactly the bytes outside the reserved Contents area, as PreClose fixed
                // them.
                hash = cryptoService.HashData(new MemoryStream(ReadToEnd(sap.RangeStream)), false, signConfig.Certificate);

                var signature = hash;

                if (key != null)
                {
                    signature = cryptoService.SignHash(key, hash);

                    ICertificateInfo info;
                    TimeStamp stamp;

                    // Verifying the fresh signature yields the signer details and timestamp that
                    // the license check uses.
                    cryptoService.VerifyHash(hash, signature, out info, out stamp);
                    key.CertificateInfo.TimeStamp = stamp.Time;

                    var licensingProxy = Factory<ILicenseProxy>.Singleton;

                    // Runs at most two license checks, and none when the policy's hash is in
                    // DocumentCore.Demohash. After a first failure, the license is loaded for the
                    // key's certificate and checked again. A second failure throws
                    // LicenseException carrying the certificate details.
                    for (var i = 0; i < 2; i++)
                    {
                        if (DocumentCore.Demohash.Contains(licensingProxy.Hash(policy)))
                            break;

                        var result = licensingProxy.ValidLicense(info.Serial, info.EdrpouCode, info.DrfoCode, stamp.Time, policy, goodLicense, ref licenseIndex);

                        if (result)
                            break;

                        if (i == 0)
                            licensingProxy.LoadLicense(key.CertificateInfo.Serial, key.CertificateInfo.DrfoCode, key.CertificateInfo.EdrpouCode);
                        else
                            throw new BraneDor.Licensing.LicenseException { DrfoCode = key.CertificateInfo.DrfoCode, EdrpouCode = key.CertificateInfo.EdrpouCode, Serial = key.CertificateInfo.Serial, TimeStamp = key.CertificateInfo.TimeStamp };
                    }
                }

                // Close writes the signature, or the hash placeholder, as a hex string into the
                // reserved space and finishes the output.
                PdfDictionary dic = new PdfDictionary();
                dic.Put(PdfName.Contents, new PdfString(signature).SetHexWriting(true));

                sap.Close(dic);
                pdfReader.Close();

                // Cleared after a successful close so the finally block does not close them again;
                // on failure they still point at the open objects.
                pdfReader = null;

                // Body is read before the stream closes; the file-based path leaves Body
                // untouched.
                if (key != null)
                    signConfig.Body = ((MemoryStream)stream).ToArray();

                stream.Close();
                stream = null;
            }
            catch (Exception exception)
            {
                Logger.WriteFatalException(exception);
                throw;
            }
            finally
            {
                CloseSignedFile(pdfReader, stream);
            }

            return hash;
        }

        /// <summary>
        /// Completes the external signature. It reads the whole prepared file, scans backward from
        /// the end for the hash placeholder written by GetHash, and overwrites it in place with the
        /// signature hex string. The match nearest the end of the file is used, and "Hash not
        /// found" is thrown when the scan finds nothing.
        /// </summary>
        public static void AddSignature(FileInfo file, IEnumerable<byte> hash, IEnumerable<byte> signature)
        {
            var bytes = System.IO.File.ReadAllBytes(file.FullName);

            // The placeholder was written as a hex string of the hash by GetHash; matching
            // includes the angle brackets so only a whole PDF hex string is replaced. The writer
            // puts hex digits in lower case.
            var hashStr = Encoding.ASCII.GetBytes("<" + hash.ConvertByteTotHexStr(false) + ">");
            var signatureStr = Encoding.ASCII.GetBytes("<" + signature.ConvertByteTotHexStr() + ">");

            var found = true;
            for (int i = bytes.Length - signatureStr.Length; i >= 0; i--)
            {
                found = !hashStr.Where((t, j) => (t != bytes[i + j])).Any();

                if (found)
                {
                    using (var writer = new FileStream(file.FullName, FileMode.Open, FileAccess.ReadWrite))
                    {
                        writer.Seek(i, SeekOrigin.Begin);
                        writer.Write(signatureStr, 0, signatureStr.Length);
                    }

                    break;
                }
            }

            if (!found)
                throw new Exception("Hash not found");
        }

        /// <summary>
        /// The bytes of iText's range and revision streams, whose reads end with -1 rather than 0
        /// (which Stream.CopyTo does not take).
        /// </summary>
        private static byte[] ReadToEnd(Stream value)
        {
            var result = new MemoryStream();
            var buffer = new byte[8192];
            for (int read; (read = value.Read(buffer, 0, buffer.Length)) > 0;)
                result.Write(buffer, 0, read);
            return result.ToArray();
        }

        /// <summary>
        /// Computes the Z array: z[i] is the length of the longest common prefix of s and s[i..],
        /// with z[0] left at 0. Values inside the rightmost matching window [l, r] are reused, so
        /// the whole pass is linear. Example: "aabxaab" gives 0,1,0,0,3,1,0.
        /// </summary>
        private static int[] ZAlgorithms(byte[] s)
        {
            var n = s.Length;
            var z = new int[n]; /* Z array */
            int l, r;

            l = r = 0; /* Z-box boundaries, Z[l..r] is Z-box */

            for (int i = 1; i < n; i++)
            {
                // Inside the window, the value mirrored from position i - l is a valid start,
                // capped at the window's end.
                if (i <= r)
                    z[i] = (int)Math.Min(r - i + 1, z[i - l]);

                while (i + z[i] < n && s[z[i]] == s[i + z[i]])
                    z[i]++;

                if (i + z[i] - 1 > r)
                {
                    l = i;
                    r = i + z[i] - 1;
                }
            }
            return z;
        }

        public FileInfo RemoveSignature(int signatureIndex)
        {
            return RemoveSignature(GetSignatureName(signatureIndex));
        }

        public FileInfo RemoveSignature(ISignature value)
        {
            return RemoveSignature(GetSignatureName(value));
        }

        /// <summary>
        /// Encrypts this reader's document into a temp copy; on failure the temp file is deleted
        /// and the exception rethrown.
        /// </summary>
        public FileInfo Protect(string pass)
        {
            var tempFileInfo = GetTempFile();

            try
            {
                using (var stream = new FileStream(tempFileInfo.FullName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // Only the owner password is set; the user password is null, so the file opens
                    // without a password and refuses changes. The permission value and strength
                    // flag are passed to iTextSharp as they stand.
                    PdfEncryptor.Encrypt(this, stream, true, null, pass, 2564);
                }
            }
            catch (Exception)
            {
                if(tempFileInfo != null && tempFileInfo.Exists)
                    tempFileInfo.Delete();

                tempFileInfo = null;

                throw;
            }
            return tempFileInfo;
        }

        /// <summary>
        /// Reopens the file with the stored password and rewrites it through a stamper that sets no
        /// encryption of its own, giving a temp copy; failures delete it and rethrow.
        /// </summary>
        public FileInfo UnProtect()
        {
            var tempFileInfo = GetTempFile();

            try
            {
                using (var reader = new PdfReader(File.FullName, _password))
                {
                    using (var stream = new MemoryStream())
                    {
                        PdfStamper stamper = new PdfStamper(reader, stream); //asign stamper
                        stamper.Close();
                        reader.Close();

                        System.IO.File.WriteAllBytes(tempFileInfo.FullName, stream.ToArray());
                    }
                }
            }
            catch (Exception)
            {
                if(tempFileInfo != null && tempFileInfo.Exists)
                    tempFileInfo.Delete();

                tempFileInfo = null;

                throw;
            }

            return tempFileInfo;
        }
        
        /// <summary>
        /// Checks one signature. It copies this reader, reads the raw Contents bytes and the
        /// ByteRange pairs, and cuts the signed bytes out of the revision the signature covers. The
        /// crypto service then checks data against signature and returns the signer and timestamp.
        /// A missing ByteRange, an odd count of numbers, or any range outside the revision throws
        /// PdfDocumentException.
        /// </summary>
        private void VerifySignature(ICryptoService cryptoService, string signatureName, out ICertificateInfo cert, out TimeStamp timeStamp)
        {
            using (var reader = new PdfReader(this))
            {
                var signatureDictionary = reader.AcroFields.GetSignatureDictionary(signatureName);

                var signature = (signatureDictionary.Get(PdfName.Contents) as PdfString).GetOriginalBytes();
                var array = signatureDictionary.GetAsArray(PdfName.Byterange);

                // The revision bytes come from this instance's AcroFields, while the dictionary
                // comes from the copy.
                var fdata = ReadToEnd(AcroFields.ExtractRevision(signatureName));

                if (array == null || array.Size % 2 != 0)
                    throw new PdfDocumentException("Invalid byte range of signature " + signatureName);

                long length = 0;
                for (int i = 0; i < array.Size; i += 2)
                {
                    var offsetNumber = array.GetAsNumber(i);
                    var countNumber = array.GetAsNumber(i + 1);

                    if (offsetNumber == null || countNumber == null)
                        throw new PdfDocumentException("Invalid byte range of signature " + signatureName);

                    var offset = offsetNumber.LongValue;
                    var count = countNumber.LongValue;

                    // Count is compared against the remaining length instead of computing offset +
                    // count, so large values cannot overflow. Example: ByteRange [0, 1000, 5000,
                    // 200] needs at least 5200 revision bytes and yields 1200 bytes of data.
                    if (offset < 0 || count < 0 || offset > fdata.Length || count > fdata.Length - offset)
                        throw new PdfDocumentException("Invalid byte range of signature " + signatureName);

                    length += count;

                    if (length > fdata.Length)
                        throw new PdfDocumentException("Invalid byte range of signature " + signatureName);
                }

                byte[] data;

                data = new byte[length];

                length = 0;

                // The ranges were validated above, so these copies stay inside both arrays; data
                // holds the ranges concatenated in order.
                for (int i = 0; i < array.Size; i += 2)
                {
                    var l = array.GetAsNumber(i + 1).LongValue;
                    var l2 = array.GetAsNumber(i).LongValue;

                    Array.Copy(fdata, l2, data, length, l);

                    length += l;
                }

                cryptoService.VerifyExternal(data, signature, out cert, out timeStamp);
            }
        }

        public void VerifySignature(ICryptoService cryptoService, ISignature signature, out ICertificateInfo cert, out TimeStamp timeStamp)
        {
            VerifySignature(cryptoService, GetSignatureName(signature), out cert, out timeStamp);
        }

        public void VerifySignature(ICryptoService cryptoService, ISigner signer, out ICertificateInfo cert, out TimeStamp timeStamp)
        {
            VerifySignature(cryptoService, GetSignatureName(signer), out cert, out timeStamp);
        }

        public void VerifySignature(ICryptoService cryptoService, int signatureIndex, out ICertificateInfo cert, out TimeStamp timeStamp)
        {
            VerifySignature(cryptoService, GetSignatureName(signatureIndex), out cert, out timeStamp);
        }

        /// <summary>
        /// The part passed on is null when the document has no Encryption part.
        /// </summary>
        public Encryption GetEncryption()
        {
            return (GetCustomPart(_encryption)).ToEncryption();
        }

        /// <summary>
        /// Rewrites the source file in place with a watermark, opening the document without the
        /// stored password. If layers whose names start with "BraneDorWatermark" already exist,
        /// they are only switched on, so the text is ignored on later calls. Otherwise every page
        /// gets its own layer with the text.
        /// </summary>
        public void AddWatermark(string text)
        {
            byte[] bytes = null;

            using (var reader = new PdfReader(File.FullName))
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (PdfStamper stamper = new PdfStamper(reader, stream))
                    {
                        var layers = stamper.GetPdfLayers();

                        if (layers.Keys.Any(o => o.StartsWith("BraneDorWatermark")))
                        {
                            foreach (var item in layers.Where(o => o.Key.StartsWith("BraneDorWatermark")).Select(entry => entry.Value))
                                item.On = true;
                        }
                        else
                        {
                            for (int p = 1; p <= reader.NumberOfPages; p++)
                            {
                                PdfLayer waterMarkLayer = new PdfLayer("BraneDorWatermark", stamper.Writer);

                                iTextSharp.text.Rectangle realPageSize = reader.GetPageSize(p);

                                //bufferingg content!
                                PdfContentByte bufferedContent = stamper.GetOverContent(p);

                                bufferedContent.BeginLayer(waterMarkLayer);

                                string fontname = "Arial";

                                // Arial is registered from the system fonts folder when that file
                                // exists; if no base font results, Helvetica in CP1252 is used
                                // instead.
                                if (!FontFactory.IsRegistered(fontname))
                                {
                                    string fname = string.Format("{0}.ttf", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fontname));

                                    if (System.IO.File.Exists(fname))
                                        FontFactory.Register(fname);
                                }

                                iTextSharp.text.Font font = FontFactory.GetFont(fontname, BaseFont.IDENTITY_H, true);

                                // The text is 70 points, 25% opaque, black, centred on the page
                                // and turned 45 degrees clockwise by the -45 angle.
                                bufferedContent.SetFontAndSize(font.BaseFont ?? BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false), 70);

                                PdfGState gs = new PdfGState { FillOpacity = 0.25f };

                                bufferedContent.SetGState(gs);

                                bufferedContent.SetColorFill(BaseColor.Black);

                                //putting watermark text...demo.
                                bufferedContent.BeginText();

                                    // Rotate the text 45 degrees
                                    bufferedContent.ShowTextAligned(Element.ALIGN_CENTER, text, realPageSize.Width / 2, realPageSize.Height / 2, -45);
                                bufferedContent.EndText();

                                //ending tasks
                                bufferedContent.EndLayer();
                            }
                        }
                    }

                    stream.Flush();
                    bytes = stream.ToArray();
                }

                reader.Close();
            }

            // The new bytes are captured before this reader is closed and the old file deleted;
            // they are then written to the same path.
            Close();

            if (File.Exists)
                File.Delete();

            File.WriteAllBytes(bytes);
        }

        /// <summary>
        /// Hides rather than removes the watermark: matching layers are switched off, and the file
        /// is rewritten in place as in AddWatermark. The file is rewritten even when no such layer
        /// exists.
        /// </summary>
        public void DeleteWaterMark()
        {
            byte[] bytes = null;

            using (var reader = new PdfReader(File.FullName))
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (PdfStamper stamper = new PdfStamper(reader, stream))
                    {
                        var layers = stamper.GetPdfLayers();

                        foreach (var item in layers.Where(o => o.Key.StartsWith("BraneDorWatermark")).Select(entry => entry.Value))
                            item.On = false;
                    }

                    stream.Flush();
                    bytes = stream.ToArray();
                }

                reader.Close();
            }

            Close();

            if (File.Exists)
                File.Delete();

            File.WriteAllBytes(bytes);
        }
        
        /// <summary>
        /// Settings for one signing run, read by GetHash and CreateSignedFile.
        /// </summary>
        public class SignConfig
        {
            public byte[] Certificate { get; set; }
            
            public string SignerId { get; set; }
            /// <summary>
            /// SignerCount is the number of signers before this one. It sets the downward shift of
            /// the stamp and the field's sequence number, SignerCount + 1. A MaxSignerCount above 1
            /// turns both on and sets the zero padding of that number.
            /// </summary>
            public int SignerCount { get; set; }
            public int MaxSignerCount { get; set; }
            
            public string Commitment { get; set; }
            public string Comment { get; set; }

            public DateTime SignTime { get; set; }

            /// <summary>
            /// Set by GetHash when signing without a key: the path of the prepared file that
            /// AddSignature later completes.
            /// </summary>
            public string TempFile { get; set; }

            /// <summary>
            /// Receives the finished document when GetHash signs with a key, and is left out of XML
            /// serialization.
            /// </summary>
            [XmlIgnore]
            internal byte[] Body { get; set; }
        }
    }

 
}
