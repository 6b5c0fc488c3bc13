using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf;

namespace BraneDor.Document.Pdf
{
    public partial class BraneDorPdfReader
    {
        /// <summary>
        /// Writes a temp copy without the given entries of the Private dictionary; the PieceInfo
        /// name removes the whole PieceInfo entry, with every stored part.
        /// </summary>
        private FileInfo RemoveCustomPart(List<PdfName> values)
        {
            var tempFileInfo = GetTempFile();

            using (var output = tempFileInfo.OpenWrite())
            using (PdfStamper stamper = new PdfStamper(this, output))
            {
                foreach (var value in values)
                {
                    if (value.Equals(_pieceInfo))
                    {
                        Catalog.Remove(_pieceInfo);
                        _pdfPieceInfo = null;
                        _pdfApplicationData = null;
                        _pdfCustomParts = null;
                    }
                    else if (_pdfCustomParts != null)
                        _pdfCustomParts.Remove(value);
                }
            }

            return tempFileInfo;
        }
    }
}
