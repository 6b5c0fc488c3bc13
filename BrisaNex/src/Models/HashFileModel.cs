using System;
using BrisaNex.LocalConverters;
using BrisaNex.Models.Common;
using BrisaNex.ViewsHelpers.AdditionalClasses;

namespace BrisaNex.Models
{
    /// <summary>
    /// A file of the hash page and its result: the hash, shown in hex (upper case, no separators)
    /// and Base64, or the error.
    /// </summary>
    public class HashFileModel : FileModelBase
    {
        private FileState _state;
        private string _errorMessage;
        private byte[] _hash;

        public HashFileModel(string path) : base(path)
        {
        }

        public FileState State
        {
            get { return _state; }
            set
            {
                _state = value;
                NotifyOfPropertyChange(() => State);
                NotifyOfPropertyChange(() => StringState);
            }
        }

        /// <summary>
        /// The state as the views show it.
        /// </summary>
        public string StringState
        {
            get { return FileStateToTextStaticConverter.Convert(State); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }

        public byte[] Hash
        {
            get { return _hash; }
            set
            {
                _hash = value;
                NotifyOfPropertyChange(() => Hash);
                NotifyOfPropertyChange(() => HashHex);
                NotifyOfPropertyChange(() => HashBase64);
            }
        }

        public string HashHex
        {
            get { return Hash == null ? string.Empty : BitConverter.ToString(Hash).Replace("-", string.Empty); }
        }

        public string HashBase64
        {
            get { return Hash == null ? string.Empty : Convert.ToBase64String(Hash); }
        }

        /// <summary>
        /// The hash of this file is made with the key read in the session.
        /// </summary>
        public bool IsUsedPrivateKey { get; set; }
    }
}
