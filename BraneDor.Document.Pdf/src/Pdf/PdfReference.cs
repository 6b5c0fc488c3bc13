/*
 * Adapts a PdfName to the IReference contract. Uri reports the name's text and Type reports its
 * .NET type name, and both ignore assignments. Transforms are kept in a plain string list.
 */
using System;
using System.Collections.Generic;
using BraneDor.Signature;
using iTextSharp.text.pdf;

namespace BraneDor.Document.Pdf
{
    public class PdfReference : IReference
    {
        private readonly PdfName _value;

        public PdfReference()
        {
            Transforms = new List<string>();
        }

        public PdfReference(PdfName value)
        {
            _value = value;
            Transforms = new List<string>();
        }

        #region IReferencia Membros

        /// <summary>
        /// The setter discards the value, so Uri always reflects the name given to the constructor.
        /// </summary>
        public string Uri
        {
            get
            {
                return _value.ToString();
            }
            set
            {
            }
        }

        public string Type
        {
            get
            {
                return _value.GetType().ToString();
            }
            set
            {
            }
        }

        public string DigestMethod { get; set; }
        public string DigestValue { get; set; }
        /// <summary>
        /// Created in both constructors. AddTransform accepts duplicates, and RemoveTransform drops
        /// only the first equal entry.
        /// </summary>
        public List<string> Transforms { get; private set; }

        public bool ExistsTransform(string value)
        {
            return false;
        }

        public void AddTransform(string value)
        {
            Transforms.Add(value);
        }

        public void RemoveTransform(string value)
        {
            Transforms.Remove(value);
        }

        public void ClearTransforms()
        {
            Transforms.Clear();
        }
        #endregion

        public string GetPartName()
        {
            throw new NotImplementedException();
        }

        public Uri GetUri()
        {
            throw new NotImplementedException();
        }
    }
}
