/*
 * Declares the callback delegates and event argument types used for signature policy, signature
 * and document events. The argument classes are serializable and COM-visible, and only
 * DocumentEventArgs derives from EventArgs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using BraneDor.SignaturePolicy;
using BraneDor.Document;
using BraneDor.Certificate;
using BraneDor.Crypto;
using BraneDor.Signature;
using System.Xml.Linq;

namespace BraneDor.Document
{
	public delegate ICryptoKeyParameters GetCryptoKeyParameters(bool isStamp);
	public delegate bool AddLabelsAction(XDocument xDoc, IEnumerable<ISignatureLabel> labels, ICertificateInfo certificateInfo, ISigner signer, ICommitment commitment);

	public delegate void DocumentEventHandler(Object sender, DocumentEventArgs e);

	[Serializable]
	[ComVisible(true)]
	public class SignaturePolicyEventArgs
	{

		public SignaturePolicyEventArgs(ISignaturePolicy value)
		{
			this.SignaturePolicy = value;
		}

		public ISignaturePolicy SignaturePolicy { get; set; }

	}

	[Serializable]
	[ComVisible(true)]
	public class SignatureEventArgs
	{

		/// <summary>
		/// Leaves Result null; the three-argument constructor sets it alongside the signer and
		/// signature.
		/// </summary>
		public SignatureEventArgs(ISigner signer, ISignature signature)
		{
			Signer = signer;
			Signature = signature;
		}

		public SignatureEventArgs(ISigner signer, ISignature signature, DocumentVerifyResult result)
		{
			Signer = signer;
			Signature = signature;
			Result = result;
		}

		public ISigner Signer { get; set; }
		public ISignature Signature { get; set; }
		public DocumentVerifyResult Result { get; set; }

	}

	[Serializable]
	[ComVisible(true)]
	public class DocumentEventArgs
		: EventArgs
	{

		/// <summary>
		/// Leaves Result null, so handlers must check it before reading verification details.
		/// </summary>
		public DocumentEventArgs()
		{
		}

		public DocumentEventArgs(DocumentVerifyResult value)
		{
			this.Result = value;
		}

		public DocumentVerifyResult Result { get; set; }

	}

}
