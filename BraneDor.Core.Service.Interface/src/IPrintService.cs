using BraneDor.Document;
using BraneDor.Document.Enum;

namespace BraneDor.Core.Service.Interface
{
    /// <summary>
    /// Интерфейс сервиса для печати
    /// </summary>
    public interface IPrintService
    {
        /// <summary>
        /// Выполняет предпросмотр печати списка подписчиков
        /// </summary>
        /// <param name="document">Документ офиса</param>
        void PrintPreviewSignersList(IDocument document, object doc, ESignatureType type);
    }
}
