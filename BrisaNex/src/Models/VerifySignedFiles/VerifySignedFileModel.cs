using System;
using System.IO;
using BrisaNex.CryptoLibrary;
using BrisaNex.Models.Common;
using BrisaNex.ViewsHelpers.AdditionalClasses;
using Caliburn.Micro;

namespace BrisaNex.Models.VerifySignedFiles
{
    /// <summary>
    /// One row of the verification result: a signature of a file, or the error of the file.
    /// </summary>
    public class VerifySignedFileModel : FileModelBase
    {
        public VerifySignedFileModel()
        {
        }

        /// <summary>
        /// A checked signature: Invalid with the error text when the check failed, else Valid. The
        /// signed content the check returned (Data) is saved in the folder under the signature
        /// file's name less its last extension (a.docx.p7s gives a.docx); a failure to save it is
        /// logged and becomes the row's error text.
        /// </summary>
        public VerifySignedFileModel(FileModelBase file, OperationResult<CryptoOperationResult> result, ILog logger, string folder)
            : base(file.Path)
        {
            CryptoOperationResult = result.Value;
            if (!string.IsNullOrWhiteSpace(result.ErrKey))
            {
                State = FileState.Invalid;
                ErrorMessage = result.ErrMessage;
                return;
            }

            State = FileState.Valid;
            if (result.Value == null || result.Value.Data == null || string.IsNullOrWhiteSpace(folder))
                return;

            try
            {
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(System.IO.Path.Combine(folder, System.IO.Path.GetFileNameWithoutExtension(file.Path)), result.Value.Data);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                ErrorMessage = ex.Message;
            }
        }

        public string ErrorMessage { get; set; }

        public FileState State { get; set; }

        /// <summary>
        /// The signer's certificate, the signed data and the signing time.
        /// </summary>
        public CryptoOperationResult CryptoOperationResult { get; private set; }
    }
}
