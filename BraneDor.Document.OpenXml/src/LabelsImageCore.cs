/*
 * Renders signature label images with System.Drawing and writes image bytes back into parts of an
 * Open Packaging Conventions file. A label's size comes from its Location in millimetres, turned
 * into pixels at the resolution of a new bitmap, or 96 dpi when none is reported. CreateEmptyLabel
 * draws gray placeholder text; CreateImageLabel paints background colour, background image, issuer
 * logo and then line texts. The GetBackgroubdImage overloads read background data as base64 or as
 * a file path and fall back to a blank bitmap. SaveLabelsParts opens the package once per attempt,
 * optionally replaces an XML part, overwrites each image part, and retries up to three times.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Packaging;
using System.Xml.Linq;
using System.Threading;

using BraneDor.SignaturePolicy;

namespace BraneDor.Document
{
    /// <summary>
    /// Has no instance fields, so its instance methods keep no state between calls.
    /// </summary>
    public class LabelsImageCore
    {

        #region Public

        #region Methods
        /// <summary>
        /// Returns a transparent bitmap the size of the label Location, with commitment centred
        /// along the top in gray 12-point italic Arial. When lId is not empty, lId is added in
        /// 3-point Arial. The caller owns the returned bitmap.
        /// </summary>
        static public Bitmap CreateEmptyLabel(ISignatureLabel label, string commitment, string lId)
        {

            // When the label hides empty text, an empty string is drawn, so only lId, if given, is
            // visible.
            commitment = label.ShowEmptyText ? commitment : string.Empty;

            // Location is in millimetres. At 96 dpi a 50 mm span gives 50 * 96 / 25.4 = 188.98,
            // truncated to 188 pixels.
            int width = MillimetersToPointsWithResolution(label.Location.RightUpperX - label.Location.LeftLowX, true);
            int height = MillimetersToPointsWithResolution(label.Location.RightUpperY - label.Location.LeftLowY, false);

            Bitmap img = new Bitmap(width, height);
            // Gives the bitmap a nonzero resolution that matches the one used to size it.
            img.SetResolution(Dpi(img.HorizontalResolution), Dpi(img.VerticalResolution));
            Graphics g = Graphics.FromImage(img);

            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.FillRectangle(new SolidBrush(Color.Transparent), 0, 0, width, height);

            StringFormat format = StringFormat.GenericDefault;
            format.Alignment = StringAlignment.Center;

            var font = new Font(new FontFamily("Arial"), 12, FontStyle.Italic);
            int textHeight = 5;
            // Measures the text wrapped to the label width on a scratch bitmap, so the text
            // rectangle is as tall as the wrapped text, rounded up. Anything taller than the label
            // is cut off at the bitmap edge.
            using (var mg = Graphics.FromImage(new Bitmap(width, 5)))
            {
                textHeight = (int)Math.Ceiling(mg.MeasureString(commitment, font, width).Height);
            }

            var rect = new RectangleF(0, 0, width, textHeight);

            g.DrawString(commitment, font, new SolidBrush(Color.Gray), rect, format);

            if (lId.IsNullOrEmpty())
                return img;
            // The id is right-aligned inside a 10x10 pixel box at the top-left corner.
            format.Alignment = StringAlignment.Far;
            font = new Font(new FontFamily("Arial"), 3, FontStyle.Regular);
            rect = new RectangleF(0, 0, 10, 10);
            g.DrawString(lId, font, new SolidBrush(Color.Gray), rect, format);

            return img;
        }

        /// <summary>
        /// Input is in twentieths of a point: divide by 20 for points, by 72 for inches, then
        /// multiply by 25.4 and truncate. For example, 2835 becomes 141.75 pt, then 1.96875 in,
        /// then 50.006 mm, returned as 50.
        /// </summary>
        static public int TwentiethsToMillimeters(uint value)
        {
            var p = value / 20.0;
            double inches = PointsToInches(p);

            int mm = InchesToMillimeters(inches);
            return mm;
        }

        /// <summary>
        /// Assumes a fixed 96 pixels per inch and uses integer arithmetic. 100 px gives 75, while
        /// 10 px gives 720 / 96 = 7, with the .5 dropped. The multiplication wraps for inputs above
        /// uint.MaxValue / 72.
        /// </summary>
        public uint PixelToPoint(uint value)
        {
            return (value * 72) / 96;
        }

        public uint PixelToTwentieths(uint value)
        {
            // Truncation happens before scaling, so 10 px gives 7 * 20 = 140, not 150.
            return PixelToPoint(value) * 20;
        }

        /// <summary>
        /// Multiplies the millimetres by the horizontal or vertical dpi of a scratch bitmap,
        /// divides by 25.4, and truncates toward zero. A negative span gives a negative result.
        /// </summary>
        static public int MillimetersToPointsWithResolution(int value, bool width)
        {
            double pw;
            // The scratch bitmap exists only to read the platform's default resolution and is
            // disposed straight away.
            using (var b = new Bitmap(10, 10))
            {
                if (width)
                    pw = value * Dpi(b.HorizontalResolution) / MmInInch;
                else
                    pw = value * Dpi(b.VerticalResolution) / MmInInch;
            }
            return (int)pw;
        }

        /// <summary>
        /// libgdiplus gives a fresh bitmap no resolution (0); Windows gives the display's, 96 by
        /// default.
        /// </summary>
        static private float Dpi(float resolution)
        {
            return resolution > 0 ? resolution : 96;
        }

        static public double MillimetersToInches(int value)
        {
            return value / MmInInch;
        }

        static public double MillimetersToPoints(int value)
        {
            // No truncation here. For example, 25 mm is 0.98425 in, which is 70.87 points.
            return InchesToPoints(MillimetersToInches(value));
        }

        static public double PointsToInches(double value)
        {
            return value / 72;
        }

        static public double InchesToPoints(double value)
        {
            return value * 72;
        }

        /// <summary>
        /// Truncates toward zero, so 1.99 in (50.546 mm) gives 50.
        /// </summary>
        static public int InchesToMillimeters(double value)
        {
            return (int)(value * MmInInch);
        }

        static public int PointsToMillimeters(double value)
        {
            // For example, 144 pt is 2 in, which is 50.8 mm, returned as 50.
            return InchesToMillimeters(PointsToInches(value));
        }

        /// <summary>
        /// Layers are drawn in this order, each over the last: background colour, background image,
        /// issuer logo, then every line's text. The size comes from Location, as in
        /// CreateEmptyLabel.
        /// </summary>
        public Bitmap CreateImageLabel(ISignatureLabel label, Dictionary<string, string> lineValuesCollection, string certIssuerSerialNumber, byte[] backGroundImage = null)
        {
            int width = MillimetersToPointsWithResolution(label.Location.RightUpperX - label.Location.LeftLowX, true);
            int height = MillimetersToPointsWithResolution(label.Location.RightUpperY - label.Location.LeftLowY, false);

            Bitmap img = new Bitmap(width, height);
            img.SetResolution(Dpi(img.HorizontalResolution), Dpi(img.VerticalResolution));
            Graphics g = Graphics.FromImage(img);

            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // Stays transparent unless the type is Color and Value parses as an HTML colour such
            // as "#FF0000" or "Red". A value that fails to parse also falls back to transparent.
            System.Drawing.Color backColor = System.Drawing.Color.Transparent;
            if (label.Background.Type == ESignatureLabelBackground.Color)
            {
                try
                {
                    if (!label.Background.Value.IsNullOrEmpty())
                        backColor = System.Drawing.ColorTranslator.FromHtml(label.Background.Value);
                }
                catch
                {
                    backColor = System.Drawing.Color.Transparent;
                }
            }
            g.FillRectangle(new SolidBrush(backColor), 0, 0, width, height);

            if (label.Background.Value != null && label.Background.Type == ESignatureLabelBackground.Image)
            {
                // A passed backGroundImage is used only when the label allows replacing the
                // background and the array is not null. Otherwise the label's own Value is
                // decoded.
                Bitmap backgroundImage = !label.ReplaceBackgroundImage || backGroundImage == null ? GetBackgroubdImage(label.Background, new Point(width, height)) :
                                                                                    GetBackgroubdImage(backGroundImage, new Point(width, height));

                // Scales the image to fit inside the label, keeping its aspect ratio, by the
                // smaller ratio. For example, a 200x100 label and a 400x100 image give ratios 0.5
                // and 1.0, so 0.5 is used and the image is drawn at 200x50.
                float ratioX = (float)width / (float)backgroundImage.Width;
                float ratioY = (float)height / (float)backgroundImage.Height;
                float ratio = ratioY < ratioX ? ratioY : ratioX;

                var newWidth = (int)(backgroundImage.Width * ratio);
                var newHeight = (int)(backgroundImage.Height * ratio);

                // Anchors the image bottom-right, so leftover space falls to the left and top. In
                // that example posX is 0 and posY is 50.
                int posX = width - newWidth;
                int posY = height - newHeight;

                g.DrawImage(
                        backgroundImage,
                        posX,
                        posY,
                        newWidth,
                        newHeight
                    );
            }



            #region if (label.Background.ShowIssuerLogo)

            if (label.Background.ShowIssuerLogo)
            {

                // Looks up the logo by the certificate issuer serial number in the resources. When
                // found, it is drawn as a fixed 40x40 pixel square at the top-left.
                Bitmap bmp = DocumentExtensions
                    .GetIssuerIcon(Properties.Resources.ResourceManager, certIssuerSerialNumber);

                if (bmp != null)
                    g.DrawImage(bmp, new Rectangle(0, 0, 40, 40));

            }

            #endregion // end if (label.Background.ShowIssuerLogo)

            // Форматирование текста
            foreach (ISignatureLabelLine lLine in label.Lines)
            {

                // Only the horizontal alignment comes from the line.
                StringFormat format = GetStringFormat(lLine);

                // A blank colour is written back into the line's font as "Black", so rendering
                // changes the label object.
                if (lLine.Font.Color.IsNullOrWhiteSpace())
                    lLine.Font.Color = "Black";

                try
                {
                    // backColor is reused here as the text colour. An unparsable colour becomes
                    // black.
                    backColor = System.Drawing.ColorTranslator.FromHtml(lLine.Font.Color);
                }
                catch
                {
                    backColor = System.Drawing.Color.Black;
                }

                // IndentX must lie inside the label width. If it does not, textWidth is zero or
                // negative and the scratch Bitmap constructor throws.
                int posX = MillimetersToPointsWithResolution(lLine.IndentX, true);

                Font font = lLine.Font.GetFont();
                // lineValuesCollection must contain every line's Name; a missing key throws
                // KeyNotFoundException.
                var text = lineValuesCollection[lLine.Name];

                int textWidth = width - posX;
                int textHeight = 5;
                // находим лучшую высоту строки
                using (var mg = Graphics.FromImage(new Bitmap(textWidth, 5)))
                {
                    var sz = mg.MeasureString(text, font, textWidth);
                    textHeight = (int)Math.Ceiling(sz.Height);
                }

                // Each line is placed at its own IndentY with its own measured height. Lines are
                // not stacked, so they can overlap.
                var rect = new RectangleF(posX,
                                          MillimetersToPointsWithResolution(lLine.IndentY, false),
                                          textWidth,
                                          textHeight);

                g.DrawString(text, font, new SolidBrush(backColor), rect, format);

            }

            return img;

        }
        #endregion


        #region Static
        /// <summary>
        /// Single attempt: opens the file for read/write and replaces the whole content of each
        /// part named by a key with its bytes. A key that names no part makes GetPart throw.
        /// </summary>
        static public void SaveImageList(Dictionary<Uri, byte[]> labelDataCollection, FileInfo file)
        {
            using (Package package = Package.Open(file.FullName, FileMode.Open, FileAccess.ReadWrite))
            {
                foreach (KeyValuePair<Uri, byte[]> kvp in labelDataCollection)
                {
                    PackagePart part = package.GetPart(kvp.Key);
                    
                    using (StreamWriter sw = new StreamWriter(part.GetStream()))
                    {
                        // Truncating first matters: a new image shorter than the old one would
                        // otherwise leave old trailing bytes in the part. The bytes then go
                        // straight to BaseStream, bypassing the writer's text encoding.
                        sw.BaseStream.SetLength(0);
                        sw.BaseStream.Position = 0;
                        sw.Flush();

                        sw.BaseStream.Write(kvp.Value, 0, kvp.Value.Length);
                    }
                }
                package.Flush();
            }

        }

        /// <summary>
        /// Writes the XML part, only when the tuple is given and its third item is true, together
        /// with all image parts in one package session per attempt.
        /// </summary>
        static public void SaveLabelsParts(FileInfo file, Dictionary<Uri, byte[]> labelDataCollection, Tuple<Uri, XDocument, bool> txtLabelList)
        {

            int i;
            // Allows at most three attempts. After failure 0 it logs and waits 500 ms, and after
            // failure 1 it waits 1000 ms. A third failure is rethrown with its original stack.
            for (i = 0; i < 3; i++)
            {
                try
                {
                    using (Package package = Package.Open(file.FullName, FileMode.Open, FileAccess.ReadWrite))
                    {
                        if(txtLabelList != null && txtLabelList.Item3)
                        {
                            // Item1 names the part and Item2 is its new XML content.
                            PackagePart txtListPart = package.GetPart(txtLabelList.Item1);
                            txtListPart.SetPackagePart(txtLabelList.Item2);
                        }

                        SaveImageList(package, labelDataCollection);

                        package.Flush();
                    }
                }
                catch (Exception ex)
                {
                    if (i == 2)
                        throw;

                    Logger.WriteFatalException("Magic Loop " + i, ex);

                    Thread.Sleep(500 + 500 * i);
                    continue;
                }

                // Reached only after a successful attempt, so no retry follows.
                break;

            }
        }

        /// <summary>
        /// Performs the same overwrite as the public overload, but on a package the caller has
        /// already opened and will flush and close.
        /// </summary>
        static private void SaveImageList(Package package, Dictionary<Uri, byte[]> labelDataCollection)
        {

            foreach (KeyValuePair<Uri, byte[]> kvp in labelDataCollection)
            {
                PackagePart part = package.GetPart(kvp.Key);

                using (StreamWriter sw = new StreamWriter(part.GetStream()))
                {
                    sw.BaseStream.SetLength(0);
                    sw.BaseStream.Position = 0;
                    sw.Flush();

                    sw.BaseStream.Write(kvp.Value, 0, kvp.Value.Length);
                }
            }

        }
        #endregion

        #region Convert
        /// <summary>
        /// Tries Value first as base64 image data, then as a file path. If Value is empty or
        /// neither source converts, it returns a blank point.X by point.Y bitmap instead of null.
        /// </summary>
        public Bitmap GetBackgroubdImage(ISignatureLabelBackground value, Point point)
        {

            if (value == null || value.Value.IsNullOrWhiteSpace())
                return new Bitmap(point.X, point.Y);


            byte[] imgData;
            System.ComponentModel.TypeConverter convert = System.ComponentModel.TypeDescriptor
                    .GetConverter(typeof(Bitmap));

            try
            {
                imgData = value.Value.FromBase64String();
                return (Bitmap)convert.ConvertFrom(imgData);
            }
            catch
            {
                try
                {
                    // Any failure reading or converting the file is swallowed, and the method
                    // drops through to the blank bitmap.
                    if (new FileInfo(value.Value).Exists)
                    {
                        imgData = File.ReadAllBytes(value.Value);
                        return (Bitmap)convert.ConvertFrom(imgData);
                    }
                }
                catch { }

                return new Bitmap(point.X, point.Y);
            }
        }

        public Bitmap GetBackgroubdImage(byte[] value, Point point)
        {
            // Gives the same blank-bitmap fallback as the other overload for null or unconvertible
            // bytes.
            if (value == null)
                return new Bitmap(point.X, point.Y);

            System.ComponentModel.TypeConverter convert = System.ComponentModel.TypeDescriptor
                    .GetConverter(typeof(Bitmap));

            try
            {
                return (Bitmap)convert.ConvertFrom(value);
            }
            catch
            {
                return new Bitmap(point.X, point.Y);
            }
        }

        /// <summary>
        /// Returns raw bytes, not a bitmap: the base64-decoded or file bytes, once they convert to
        /// a Bitmap. The converted Bitmap only validates the data and is not returned.
        /// </summary>
        public byte[] GetBackgroubdImage(ISignatureLabelBackground value)
        {
            // PNG bytes of a blank 10x10 bitmap are prepared first as the fallback result.
            Bitmap _Bmp = new Bitmap(10, 10);
            
            byte[] bytes = null;
            using (MemoryStream mStream = new MemoryStream())
            {
                _Bmp.Save(mStream, ImageFormat.Png);
                mStream.Position = 0;
                bytes = mStream.ToArray();
            }

            if (value == null || value.Value.IsNullOrWhiteSpace())
                return bytes;

            byte[] imgData;
            System.ComponentModel.TypeConverter convert = System.ComponentModel.TypeDescriptor
                    .GetConverter(typeof(Bitmap));

            try
            {
                imgData = value.Value.FromBase64String();
                _Bmp = (Bitmap)convert.ConvertFrom(imgData);
            }
            catch
            {
                try
                {
                    if (new FileInfo(value.Value).Exists)
                    {
                        imgData = File.ReadAllBytes(value.Value);
                        _Bmp = (Bitmap)convert.ConvertFrom(imgData);
                        return imgData;
                    }
                }
                catch { }

                return bytes;
            }

            return imgData;
        }
        #endregion

        #endregion

        #region Private

        public const double MmInInch = 25.4;
        /// <summary>
        /// Office Open XML counts 914400 EMUs per inch, which is 36000 per millimetre.
        /// </summary>
        public const int CoefEmu = 914400;

        /// <summary>
        /// Returns the generic default format with only the line's horizontal alignment applied.
        /// Vertical alignment and wrapping keep their defaults.
        /// </summary>
        private StringFormat GetStringFormat(ISignatureLabelLine value)
        {
            System.Drawing.StringFormat format = System.Drawing.StringFormat.GenericDefault;
            format.Alignment = value.StringAlignment;

            return format;
        }
        #endregion
    }
}
