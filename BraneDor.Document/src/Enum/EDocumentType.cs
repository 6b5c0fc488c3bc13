/*
 * Lists the three document formats the program handles: Word, Excel and Pdf.
 */
namespace BraneDor.Document.Enum
{
    public enum EDocumentType
    {
        Word,
        Excel,
        Pdf,
    }
}
