/*
 * Stores, reads and removes private application data in the PieceInfo dictionary of a PDF catalog
 * held by a PdfReader. The data is nested as catalog → PieceInfo → app → Private → name. Adding
 * builds any missing level on the way down and stamps the app dictionary's LastModified entry.
 * Reading and removing walk the same path and stop quietly at the first missing level.
 */
using iTextSharp.text.pdf;

namespace BraneDor.Document.Pdf
{
    public class DocumentPieceInfo
    {
        private static PdfName PIECE_INFO = new PdfName("PieceInfo");
        private static PdfName LAST_MODIFIED = new PdfName("LastModified");
        private static PdfName PRIVATE = new PdfName("Private");

        /// <summary>
        /// Changes the reader's catalog in memory. A second call with the same app and name
        /// overwrites the earlier value, and every call resets LastModified to the current date.
        /// </summary>
        public void AddPieceInfo(PdfReader reader, PdfName app, PdfName name, PdfObject value)
        {
            PdfDictionary catalog = reader.Catalog;
            PdfDictionary pieceInfo = catalog.GetAsDict(PIECE_INFO);
            if (pieceInfo == null)
            {
                pieceInfo = new PdfDictionary();
                catalog.Put(PIECE_INFO, pieceInfo);
            }
            PdfDictionary appDic = pieceInfo.GetAsDict(app);
            if (appDic == null)
            {
                appDic = new PdfDictionary();
                pieceInfo.Put(app, appDic);
            }
            PdfDictionary privateDic = appDic.GetAsDict(PRIVATE);
            if (privateDic == null)
            {
                privateDic = new PdfDictionary();
                appDic.Put(PRIVATE, privateDic);
            }
            appDic.Put(LAST_MODIFIED, new PdfDate());
            privateDic.Put(name, value);
        }

        /// <summary>
        /// Returns null when PieceInfo, the app entry, its Private dictionary or the name itself is
        /// absent.
        /// </summary>
        public PdfObject GetPieceInfo(PdfReader reader, PdfName app, PdfName name)
        {
            PdfDictionary catalog = reader.Catalog;
            PdfDictionary pieceInfo = catalog.GetAsDict(PIECE_INFO);
            if (pieceInfo == null)
                return null;
            PdfDictionary appDic = pieceInfo.GetAsDict(app);
            if (appDic == null)
                return null;
            PdfDictionary privateDic = appDic.GetAsDict(PRIVATE);
            if (privateDic == null)
                return null;
            return privateDic.Get(name);
        }

        /// <summary>
        /// Leaves the Private, app and PieceInfo dictionaries in place even when they become empty,
        /// and does not update LastModified.
        /// </summary>
        public void RemovePieceInfo(PdfReader reader, PdfName app, PdfName name)
        {
            PdfDictionary catalog = reader.Catalog;
            PdfDictionary pieceInfo = catalog.GetAsDict(PIECE_INFO);
            if (pieceInfo == null)
                return;
            PdfDictionary appDic = pieceInfo.GetAsDict(app);
            if (appDic == null)
                return;
            PdfDictionary privateDic = appDic.GetAsDict(PRIVATE);
            if (privateDic == null)
                return ;
            privateDic.Remove(name);
        }
    }
}
