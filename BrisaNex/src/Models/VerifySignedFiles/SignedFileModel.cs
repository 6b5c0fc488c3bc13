using BrisaNex.Models.Common;

namespace BrisaNex.Models.VerifySignedFiles
{
    /// <summary>
    /// A signed file chosen for verification.
    /// </summary>
    public class SignedFileModel : FileModelBase
    {
        public SignedFileModel(string path) : base(path)
        {
        }
    }
}
