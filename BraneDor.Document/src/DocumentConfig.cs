/*
 * Holds the result types for document scanning and verification. DocumentCollection gathers
 * qualifying sibling files and per-category counters, which the DocumentExtensions scans fill in.
 * DocumentVerifyResult groups one SignatureVerifyResult per checked signature under an overall
 * legal status.
 */
using System;
using System.IO;
using System.Collections.Generic;

using BraneDor.Document.Enum;

namespace BraneDor.Document
{
	public class DocumentCollection
	{

		public DocumentCollection()
		{
			this.DocumentFileInfos = new List<FileInfo>();
		}

		/// <summary>
		/// Holds only files that passed every check of the scan that built this collection. The
		/// counters below also count rejected files.
		/// </summary>
		public List<FileInfo> DocumentFileInfos { get; set; }
		/// <summary>
		/// Counts include the source document itself, since both scans start AllDocumentCount and
		/// AllDocumentWithPolicy at one before reading any sibling.
		/// </summary>
		public Int32 AllDocumentCount { get; set; }
		public Int32 AllDocumentWithOutPolicy { get; set; }
		public Int32 AllDocumentWithOtherPolicy { get; set; }
		public Int32 AllDocumentWithPolicy { get; set; }
		public Int32 AllDocumentBusy { get; set; }
		public Int32 AllDocumentBad { get; set; }

	}

	public class DocumentVerifyResult
	{

		public EDocumentLegalStatus DocumentStatus { get; set; }
		public SignaturePolicy.ISignaturePolicy SignaturePolicy { get; set; }
		public List<SignatureVerifyResult> SignatureVerifyCollection { get; set; }

		public string DocumentStateException { get; set; }
		public Exception Exception { get; set; }

		/// <summary>
		/// Starts as Unknown with an empty, non-null signature list, so callers can add results
		/// without first creating the list.
		/// </summary>
		public DocumentVerifyResult()
		{
			this.DocumentStatus = EDocumentLegalStatus.Unknown;
			this.SignatureVerifyCollection = new List<SignatureVerifyResult>();
		}

	}

	public class SignatureVerifyResult
	{
		/// <summary>
		/// Every member is set once in the constructor and is read-only afterwards.
		/// </summary>
		public ESignatureStatus SignatureStatus { get; private set; }
		public Signature.ISignature Signature { get; private set; }
		public Certificate.ICertificateInfo CertificateResult { get; private set; }

		public DateTime VerificationDate { get; private set; }
		public Exception Exception { get; private set; }

		public SignatureVerifyResult(
			ESignatureStatus signatureStatus,
			Signature.ISignature signature,
			Certificate.ICertificateInfo certificate,
			DateTime verificationDate,
			Exception exception)
		{
			SignatureStatus = signatureStatus;
			Signature = signature;
			CertificateResult = certificate;

			VerificationDate = verificationDate;
			Exception = exception;
		}
	}

}
