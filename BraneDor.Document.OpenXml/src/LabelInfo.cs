/*
 * Pairs a signature label with a signer id, a placeholder text and a table row id, all set through
 * the constructor. The placeholder is stored as given, but reading it returns an empty string
 * unless the label has content and is set to show empty text.
 */
using System.Linq;

using BraneDor.SignaturePolicy;

namespace BraneDor.Document
{
    public class LabelInfo
    {

        #region Private 

        private string _placeHolder;

        #endregion

        public LabelInfo (ISignatureLabel label, string id, string placeHolder, int rId)
        {

            SignatureLabel = label;
            SignerId = id;
            PlaceHolder = placeHolder;
            TableRowId = rId;

        }

        #region Public

        public ISignatureLabel SignatureLabel { get; set; }

        public string SignerId { get; set; }

        public string PlaceHolder { 
            get {
                // Content means at least one line, or a body whose template is not blank. Without
                // it the placeholder is empty even when ShowEmptyText is true.
                if (!SignatureLabel.Lines.Any() && (SignatureLabel.Body == null || SignatureLabel.Body.Template.IsNullOrWhiteSpace()))
                    return string.Empty;
                if (!SignatureLabel.ShowEmptyText)
                    return string.Empty;
                return _placeHolder;
            }
            set{
                _placeHolder = value;
            } 
        }

        public int TableRowId { get; set; }

        #endregion

    }
}
