/*
 * Base class for a signable document. It holds the signature policy, the signatures and their
 * manifest references, and a configuration object, and it runs the signing, two-stage external
 * signing, signature removal, validation, protection and encryption flows. Subclasses supply the
 * storage operations that are declared abstract. Crypto services come from a per-instance current
 * service or, in packet mode, from a static queue shared by all instances: GetCryptoService takes
 * from it and FreeCryptoService puts back. Signing runs IsSignable, then PrepareSignature, then
 * crypto signing, the license check, AddSignature and AddLabels. Validation fills manifests and
 * schema sets lazily and keeps them in fields reused across the per-signer Validate calls, with
 * _allValidate deciding when the document-wide checks are skipped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using BraneDor.Certificate;
using BraneDor.Certificate.Enum;
using BraneDor.Certificate.Factory;
using BraneDor.Collection;
using BraneDor.Configuration;
using BraneDor.Core.Properties;
using BraneDor.Core.Service.Interface;
using BraneDor.Core.Utilities;
using BraneDor.Crypto;
using BraneDor.Crypto.Enum;
using BraneDor.Crypto.Factory;
using BraneDor.Document;
using BraneDor.Document.Enum;
using BraneDor.Licensing;
using BraneDor.Properties;
using BraneDor.SignaturePolicy;
using BraneDor.SignaturePolicy.Collection;
using BraneDor.SignaturePolicy.Enum;
using BraneDor.SignaturePolicy.Factory;
using BraneDor.Signature;
using BraneDor.Signature.Factory;
using BraneDor.Encription;

namespace BraneDor.Core
{
	/// <summary>
	/// Class for work with document 
	/// </summary>
	public abstract class DocumentCore : IDocument
	{

		#region What need implements to finish this class

		public abstract object Parent
		{
			get;
		}
		public abstract bool IsOpened
		{
			get;
			set;
		}
		public abstract bool IsModified
		{
			get;
			set;
		}
		/// <summary>
		/// Creates another document object of the same kind for value. The paralel and
		/// withOutCryptoService flags are handed to the subclass, which decides how to use them.
		/// </summary>
		public abstract IDocument NewInstance(object value, bool paralel = false, bool withOutCryptoService = false);
		public abstract void Open(string fileName = "");
		public abstract void Close();
		public abstract void Save();
		public abstract void MarkAsFinal(bool final);
		public abstract void AppendChanges();
		protected abstract bool CheckCompatibilityMode();
		protected abstract void AddWaterMarkInDocument(string text);
		protected abstract void DeleteWaterMarkFromDocument();
		/// <summary>
		/// Validate calls this when Manifest has no references. It calls it with oldHash true when
		/// the old-hash manifest is empty, so the subclass is expected to fill whichever manifest
		/// the flag selects.
		/// </summary>
		protected abstract void GetManifest(ICryptoService service, bool oldHash = false);
		/// <summary>
		/// Its result is added once into _manifestLoverVer4, which Validate then uses for
		/// signatures below version 4.
		/// </summary>
		protected abstract IEnumerable<IReference> GetBaseReferenceCollection(ICryptoService service);
		/// <summary>
		/// PrepareSignature calls this with keys of the form "signerId_labelId" mapped to decoded
		/// image bytes, and only while the document has no signatures.
		/// </summary>
		protected abstract void SetLabelsBackgroundImageHash(ICryptoService service, Dictionary<string, byte[]> items);
		protected abstract void SetConfig(Config config);
		protected abstract void RemoveConfig();
		protected abstract void RemoveSignaturePolicy();
		protected abstract void AddCustomXmlPart(string xml);
		/// <summary>
		/// The returned reference is stored with the policy in _signaturePolicy. PrepareSignature
		/// embeds its DigestValue in each new signature, and Validate compares signatures against
		/// it.
		/// </summary>
		protected abstract IReference SetSignaturePolicy(ISignaturePolicy signaturePolicy,
			ICryptoService service);
		protected abstract int GetSignaturePolicyFileCount();
		public abstract void ClearSignatureCollection();
		/// <summary>
		/// Sign and SignAfter call this while the crypto service they took is still held, before
		/// labels are added.
		/// </summary>
		protected abstract void AddSignature(ISignature signature,
			ICryptoService service);
		/// <summary>
		/// The public RemoveSignature calls this only after RemoveSignatureRule has accepted the
		/// removal and a signature for the signer was found.
		/// </summary>
		protected abstract void RemoveSignature(ISignature signature, ISigner signer);
		public abstract void MoveOldSignature();
		public abstract Encryption GetEncryption();
		protected abstract bool CheckTextLabel(ICryptoService service);
		/// <summary>
		/// ValidateSignaturesByXsdSchema reads each entry; the Uri key identifies the signature in
		/// the error message.
		/// </summary>
		protected abstract Dictionary<Uri, XmlDocument> GetSignaturesXml();
		protected abstract void InsertLabels();
		/// <summary>
		/// The policy setter passes a copy of the policy that was in effect before the change, so
		/// the labels it laid out can still be found after its files are gone.
		/// </summary>
		protected abstract void RemoveLabels(ISignaturePolicy policy);

		/// <summary>
		/// Sign and SignAfter call this after the signature has been added. In the external path
		/// the background image is passed only for policies of version 4 and up.
		/// </summary>
		protected abstract void AddLabels(ICertificateInfo certificateInfo, ISigner signer, ICommitment commitment,
			string comment, byte[] backGroundImage = null);

		/// <summary>
		/// Validate hashes the third item of each tuple and keeps the first two unchanged in
		/// _originalBackgroundLabelList.
		/// </summary>
		protected abstract IEnumerable<Tuple<Uri, string, byte[]>> GetOriginalBackgroundLabelList();
		/// <summary>
		/// IsProtected combines this with Configuration.IsProtected to tell protection set by
		/// Protect() apart from other protection.
		/// </summary>
		protected abstract bool IsProtect();
		protected abstract void Protect(string password);
		protected abstract bool UnProtect(string password);

		#endregion
		/// <summary>
		/// Password for protected document. 
		/// </summary>
		private const string ProtectPassword = "EA6BB2E9-A583-4DE3-ABFD-AF86B017A3E8";
		/// <summary>
		/// Manifest file with hashs.
		/// </summary>
		private readonly IManifest _badManifest = ManifestFactory.NewInstance();
		/// <summary>
		/// Validate picks one of three manifests for each signature. This one serves signatures of
		/// version 4 and up with a matching policy hash, _manifestLoverVer4 serves older versions,
		/// and the old-hash one declared above serves old-style hashes or Uris. Each is filled
		/// once, when it is first found empty.
		/// </summary>
		private readonly IManifest _manifest = ManifestFactory.NewInstance();
		private readonly IManifest _manifestLoverVer4 = ManifestFactory.NewInstance();
		/// <summary>
		/// Both schema sets stay null until first use and are compiled once by their properties.
		/// </summary>
		private XmlSchemaSet _signatureSchemaSet;
		private XmlSchemaSet _signatureSchemaSetVer4;
		/// <summary>
		/// SetOldHashObjects replaces this collection. Validate uses it instead of
		/// _signatureCollection to build additional references when a signature uses the old hash
		/// style.
		/// </summary>
		private Dictionary<ISignature, IReference> _badSignatureCollection = new Dictionary<ISignature, IReference>();
		/// <summary>
		/// Its reference digest is a second policy hash that Validate accepts when the signature's
		/// hash differs from the current one.
		/// </summary>
		private KeyValuePair<ISignaturePolicy, IReference> _badSignaturePolicy = new KeyValuePair<ISignaturePolicy, IReference>(null, null);
		/// <summary>
		/// SetConfig writes this object into the document whenever the policy or the protection
		/// state changes.
		/// </summary>
		private Config _config = new Config();
		/// <summary>
		/// Maps each signature to its reference in the document. Its keys are exposed as
		/// SignatureCollection, so every count and lookup in this class reads from here.
		/// </summary>
		private Dictionary<ISignature, IReference> _signatureCollection = new Dictionary<ISignature, IReference>();
		/// <summary>
		/// Key is the policy and Value its reference in the document. A pair of nulls means the
		/// document has no policy.
		/// </summary>
		protected KeyValuePair<ISignaturePolicy, IReference> _signaturePolicy = new KeyValuePair<ISignaturePolicy, IReference>(null, null);
		/// <summary>
		/// Rebuilt at the start of each full validation with base64 hashes of the original
		/// background images, then passed to each signature's Validate.
		/// </summary>
		private readonly List<Tuple<Uri, string, string>> _originalBackgroundLabelList = new List<Tuple<Uri, string, string>>();

		#region Property

		/// <summary>
		/// Password for protected document.
		/// </summary>
		protected string Password
		{
			get
			{
				return ProtectPassword;
			}
		}
		/// <summary>
		/// Manifest file with hashs.
		/// </summary>
		protected IManifest Manifest
		{
			get
			{
				return _manifest;
			}
		}
		protected Config Configuration
		{
			get
			{
				return _config;
			}
			set
			{
				_config = value;
			}
		}
		/// <summary>
		/// Schema for sign validate (All versions)
		/// </summary>
		protected XmlSchemaSet SignatureSchemaSet
		{
			get
			{
				// The first access builds the set with the pre-version-4 first schema, and the set
				// is reused afterwards.
				return _signatureSchemaSet ?? (_signatureSchemaSet = GetXsdSchemaSet(false));
			}
		}
		/// <summary>
		/// Schema for sign validate (4 version)
		/// </summary>
		protected XmlSchemaSet SignatureSchemaSetVer4
		{
			get
			{
				// Same as SignatureSchemaSet, but the first schema is the version 4 one.
				// ValidateSignaturesByXsdSchema picks this set when a signature's major version is
				// above 3.
				return _signatureSchemaSetVer4 ?? (_signatureSchemaSetVer4 = GetXsdSchemaSet(true));
			}
		}
		protected bool ContainsOldSignature
		{
			get
			{
				// Signatures stored under the "/BraneDorSign" path count as old.
				return _signatureCollection.Any(o => o.Key.UriSign.StartsWith("/BraneDorSign"));
			}
		}
		/// <summary>
		/// The current BraneDor signature version.
		/// </summary>
		public virtual int CurrentSignatureVersion
		{
			get
			{
				// Creates a new signature object on each read just to ask for the current version
				// number.
				return SignatureFactory.NewInstance().CurrentVersion;
			}
		}
		/// <summary>
		/// The type of the document.
		/// </summary>
		public virtual EDocumentType DocumentType
		{
			get;
			protected set;
		}
		/// <summary>
		/// The document file.
		/// </summary>
		public virtual FileInfo File
		{
			get;
			protected set;
		}
		/// <summary>
		/// return true, if document open like as xml document
		/// </summary>
		public bool IsInvalidFormat
		{
			get;
			set;
		}
		/// <summary>
		/// Gets or sets a value indicating whether final state of the documet.
		/// </summary>
		public bool IsFinal
		{
			get;
			set;
		}
		/// <summary>
		/// Gets or sets a value indicating whether encryption of the documet.
		/// </summary>
		public bool IsEncryption
		{
			get;
			set;
		}
		/// <summary>
		/// Gets or sets a value indicating whether protect state of the document.
		/// </summary>
		public virtual EProtectStatus IsProtected
		{
			get
			{
				// Protection in the document together with the config flag gives Protect.
				// Protection without the flag gives SignatureProtect, which Protect() and
				// UnProtect() both refuse to change and answer false.
				bool isProtect = IsProtect();
				if (isProtect && Configuration.IsProtected)
				{
					return EProtectStatus.Protect;
				}
				if (isProtect && !Configuration.IsProtected)
				{
					return EProtectStatus.SignatureProtect;
				}
				return EProtectStatus.None;
			}
		}
		/// <summary>
		/// Gets a value indicating whether packet mode of the document is.
		/// </summary>
		/// <value>
		/// <c>true</c> if packet mode is; otherwise, <c>false</c>.
		/// </value>
		public bool IsPacketMode
		{
			get
			{
				// True only if the license allows packet mode, a policy is set and some signer
				// slot is still free. For example, 3 signers with 2 signatures gives true, and 3
				// signatures gives false.
				ILicenseProxy licProxy = Factory<ILicenseProxy>.Singleton;
				return licProxy.PacketMode > 0 && SignaturePolicy != null && (SignatureCollection.IsNullOrEmpty() || SignaturePolicy.SignerCollection.Count > SignatureCollection.Count());
			}

		}
		/// <summary>
		/// Определяет находится ли документ в режиме руководителя.
		/// </summary>
		public bool IsDirectorMode
		{
			get
			{
				if (SignaturePolicy == null)
				{
					return false;
				}
				// This is a deferred query, so it is evaluated again by Any and by the lookup in
				// the signature filter below.
				var mainsigners = SignaturePolicy.SignerCollection.Where(p => p.SignType == ESignType.Seal);
				if (!mainsigners.Any())
				{
					return false;
				}
				if (SignatureCollection.IsNullOrEmpty())
				{
					return true;
				}
				// Selects signatures whose SignerId belongs to a seal signer. Director mode lasts
				// while a seal slot is unsigned: 2 seal signers with one signature gives 2 > 1, so
				// true.
				IEnumerable<ISignature> s = SignatureCollection.Where(o => mainsigners.Any(i => i.Id == o.SignerId));

				return SignaturePolicy.SignerCollection.Where(p => p.SignType == ESignType.Seal).Count() > s.Count();
			}
		}

		/// <summary>
		/// Gets a value indicating whether state of the LegalStatus document.
		/// </summary>
		public EDocumentLegalStatus LegalStatus
		{
			get;
			protected set;
		}

		/// <summary>
		/// Gets or sets the signature policy.
		/// </summary>
		/// <value>
		/// The signature policy.
		/// </value>
		public virtual ISignaturePolicy SignaturePolicy
		{
			get
			{
				return _signaturePolicy.Key;
			}
			set
			{
				//Проверка режима совместимости документа, если требуется.
				if (!CheckCompatibilityMode())
				{
					throw new CheckException(OperationState.BadCompatibilityMode, IBraneDor_Res.Error_CompatibilityMode);
				}

				// A policy can be replaced or removed only on an unsigned document. With
				// signatures present, the setter throws before the Changing event.
				if (!SignatureCollection.IsNullOrEmpty())
				{
					throw new CheckException(OperationState.ChangePolicySignedDocument, IBraneDor_Res.Error_CannotDeletePolicyWithSigns);
				}
				// Handlers get the old policy before anything in the document changes.
				SignaturePolicyChangingEvent(new SignaturePolicyEventArgs(_signaturePolicy.Key));

				//Сбросить финальное состояние.
				MarkAsFinal(false);

				// The old policy is rebuilt from its XML before its files are removed, so
				// RemoveLabels still gets the label layout that was in effect.
				ISignaturePolicy oldPolicy = _signaturePolicy.Key != null
					? SignaturePolicyFactory.NewInstance(_signaturePolicy.Key.ToXml())
					: null;

				//Удаляет из документа файлы политики подписи.
				RemoveSignaturePolicy();

				//Удаляет из документа файл конфигурации.
				RemoveConfig();

				//Удаляет из документа файлы о метках.
				RemoveLabels(oldPolicy);
				// Stays a pair of nulls when value is null, so assigning null clears the policy
				// together with its config and labels.
				var signPolicyReference = new KeyValuePair<ISignaturePolicy, IReference>(null, null);
				//Если политика подписи не задана, нет смысла выполнять действия ниже.
				if (value != null)
				{
					ICryptoService service = null;
					try
					{
						//Выбираем сервис подписи.
						service = GetCryptoService();
						//Вносим новую политику подписи.
						IReference reference = SetSignaturePolicy(value, service);
						signPolicyReference = new KeyValuePair<ISignaturePolicy, IReference>(value, reference);
						//Обновляются параметры конфигурации и сама конфигурация добавляется в документ.
						_config.SignaturePolicyId = SignaturePolicyFactory.CurrentSignaturePolicy.Key;
						_config.SignaturePolicyType = SignaturePolicyFactory.CurrentSignaturePolicy.Value;
						SetConfig(_config);
					}
					finally
					{
						//Освобождаем сервис подписи.
						FreeCryptoService(service);
					}
				}
				// The field is replaced only after the new policy and config were written, and
				// InsertLabels then works from the new policy.
				_signaturePolicy = signPolicyReference;
				//Вносит текстовые метки в документ.
				InsertLabels();

				SignaturePolicyChangedEvent(new SignaturePolicyEventArgs(_signaturePolicy.Key));
			}
		}

		/// <summary>
		/// Gets or sets the signature collection.
		/// </summary>
		/// <value>
		/// The signature collection.
		/// </value>
		public IEnumerable<ISignature> SignatureCollection
		{
			get
			{
				return _signatureCollection.Keys;
			}
		}

		public virtual bool IsProtectable
		{
			get
			{
				return true;
			}
		}

		#endregion

		/// <summary>
		/// Добавляет водяной знак.
		/// </summary>
		/// <param name="text">Пользовательский текст водяного знака.</param>
		public void AddWaterMark(string text)
		{
			// Watermarks change only on an unsigned document. Once any signature exists, the call
			// does nothing and raises no error.
			if (!SignatureCollection.Any())
			{
				AddWaterMarkInDocument(text);
			}
		}

		/// <summary>
		/// Удаляет водяной знак.
		/// </summary>
		public void DeleteWaterMark()
		{
			if (!SignatureCollection.Any())
			{
				DeleteWaterMarkFromDocument();
			}
		}

		#region Events
		public event SignaturePolicyEventHandler SignaturePolicyChanging;
		protected virtual void SignaturePolicyChangingEvent(SignaturePolicyEventArgs e)
		{
			// The handler is copied to a local before the null check, so a handler removed on
			// another thread between the check and the call does not turn the call into a null
			// invocation. Every raiser below uses the same pattern.
			SignaturePolicyEventHandler h = SignaturePolicyChanging;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event SignaturePolicyEventHandler SignaturePolicyChanged;
		protected virtual void SignaturePolicyChangedEvent(SignaturePolicyEventArgs e)
		{
			SignaturePolicyEventHandler h = SignaturePolicyChanged;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event SignatureEventHandler Signing;
		protected virtual void SigningEvent(SignatureEventArgs e)
		{
			SignatureEventHandler h = Signing;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event SignatureEventHandler Signed;
		protected virtual void SignedEvent(SignatureEventArgs e)
		{
			SignatureEventHandler h = Signed;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event SignatureEventHandler Unsigning;
		protected virtual void UnsigningEvent(SignatureEventArgs e)
		{
			SignatureEventHandler h = Unsigning;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event SignatureEventHandler Unsigned;
		protected virtual void UnsignedEvent(SignatureEventArgs e)
		{
			SignatureEventHandler h = Unsigned;
			if (h != null)
			{
				h(this, e);
			}
		}

		public event SignatureEventHandler SignatureValidating;
		protected virtual void SignatureValidatingEvent(SignatureEventArgs e)
		{
			SignatureEventHandler h = SignatureValidating;
			if (h != null) h(this, e);
		}

		public event SignatureEventHandler SignatureValidated;
		protected virtual void SignatureValidatedEvent(SignatureEventArgs e)
		{
			SignatureEventHandler h = SignatureValidated;
			if (h != null) h(this, e);
		}


		public event DocumentEventHandler Validating;
		protected virtual void ValidatingEvent(DocumentEventArgs e)
		{
			DocumentEventHandler h = Validating;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event DocumentEventHandler Validated;
		protected virtual void ValidatedEvent(DocumentEventArgs e)
		{
			DocumentEventHandler h = Validated;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event DocumentEventHandler Finalized;
		protected virtual void FinalizedEvent(DocumentEventArgs e)
		{
			DocumentEventHandler h = Finalized;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event DocumentEventHandler Unfinalized;
		protected virtual void UnfinalizedEvent(DocumentEventArgs e)
		{
			DocumentEventHandler h = Unfinalized;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event DocumentEventHandler Encrypting;
		protected virtual void EncryptingEvent(DocumentEventArgs e)
		{
			DocumentEventHandler h = Encrypting;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event DocumentEventHandler Encrypted;
		protected virtual void EncryptedEvent(DocumentEventArgs e)
		{
			DocumentEventHandler h = Encrypted;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event DocumentEventHandler Unencrypting;
		protected virtual void UnencryptingEvent(DocumentEventArgs e)
		{
			DocumentEventHandler h = Unencrypting;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event DocumentEventHandler Unencrypted;
		protected virtual void UnencryptedEvent(DocumentEventArgs e)
		{
			DocumentEventHandler h = Unencrypted;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event DocumentEventHandler Opened;
		protected virtual void OpenedEvent(DocumentEventArgs e)
		{
			DocumentEventHandler h = Opened;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event DocumentEventHandler Closed;
		protected virtual void ClosedEvent(DocumentEventArgs e)
		{
			DocumentEventHandler h = Closed;
			if (h != null)
			{
				h(this, e);
			}
		}
		public event DocumentEventHandler Saved;
		protected virtual void SavedEvent(DocumentEventArgs e)
		{
			DocumentEventHandler h = Saved;
			if (h != null)
			{
				h(this, e);
			}
		}
		#endregion

		/// <summary>
		/// Static, so spare crypto services returned in packet mode are shared by every
		/// DocumentCore instance. Dequeue and Enqueue run under a lock on the queue itself.
		/// </summary>
		private static readonly Queue<ICryptoService> Queue = new Queue<ICryptoService>();
		/// <summary>
		/// Текущий сервис подписи.
		/// </summary>
		private ICryptoService _cryptoService;
		/// <summary>
		/// Пакетный режим.
		/// </summary>
		private bool _packetMode;

		/// <summary>
		/// Все подписи были проверены.
		/// </summary>
		private bool _allValidate;

		/// <summary>
		/// Sign checks licProxy.Hash of the policy against these values and skips the license check
		/// when one matches.
		/// </summary>
		public static readonly string[] Demohash = { "GRCaBD1uAUTsSZl/J3HdqAJuox0SV84qnwW7PYiu/r0=", "lzNRg9C7v7R9pjrONHwN6P85JX7WVrcBRxLYwl2vDjw=", "t1sdhn+OanU0/WlbI2LMZjbcxczrzpt8LJkfpcBdqp0=" };

		/// <summary>
		/// Включает/выключает пакетный режим.
		/// </summary>
		/// <param name="packetMode"><c>true</c> Пакетный реэим включен; иначе, отключен.</param>
		protected void SetPacketMode(bool packetMode = false)
		{
			_packetMode = packetMode;
		}

		/// <summary>
		/// Returns relations only for signers with the Seal role, a sign type other than
		/// SignatureVisa and at least one relation; otherwise the list is empty. Every related
		/// signer must already have a signature, or this throws. SingleOrDefault also throws if two
		/// signatures share that SignerId.
		/// </summary>
		protected IEnumerable<IRelation> GetSignRelation(ISigner signer)
		{
			var items = new List<IRelation>();
			if (signer.Role == ESignPolicyRole.Seal && signer.SignType != ESignType.SignatureVisa &&
				signer.TimingAndSequence != null &&
				signer.TimingAndSequence.RelationCollection.Any())
			{
				foreach (IRelation relative in signer.TimingAndSequence.RelationCollection)
				{
					ISignature signature = SignatureCollection.SingleOrDefault(p => p.SignerId == relative.SignerId);
					if (signature == null)
					{
						throw new Exception(string.Format(IBraneDor_Res.Error_Sign_Not_Relative, relative.SignerId));
					}
					items.Add(relative);
				}
			}
			return items;
		}

		/// <summary>
		/// Lets a subclass fill the old-hash state that Validate falls back to: the old policy
		/// pair, the old manifest references and the old signature map.
		/// </summary>
		protected void SetOldHashObjects(KeyValuePair<ISignaturePolicy, IReference> policy, IEnumerable<IReference> baseReferences, Dictionary<ISignature, IReference> signatures)
		{
			_badSignaturePolicy = policy;
			_badManifest.AddRangeReference(baseReferences, true);
			_badSignatureCollection = signatures;
		}
		/// <summary>
		/// Sets the policy pair directly, without the public setter's compatibility and signature
		/// checks, events, config writes or label changes.
		/// </summary>
		protected void SetSignaturePolicy(KeyValuePair<ISignaturePolicy, IReference> value)
		{
			_signaturePolicy = value;
		}
		protected IReference GetSignaturePolicyReference()
		{
			return _signaturePolicy.Value;
		}

		/// <summary>
		/// The setter replaces the whole map, so SignatureCollection reflects the new keys right
		/// away.
		/// </summary>
		protected Dictionary<ISignature, IReference> SignatureDictionary
		{
			get
			{
				return _signatureCollection;
			}
			set
			{
				_signatureCollection = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether signable of the certificate.
		/// </summary>
		/// <param name="keyParameters">The key parameters.</param>
		/// <param name="signer">The signer.</param>
		/// <param name="commitment">The commitment.</param>
		/// <param name="ignoreRelation">if set to <c>true</c> [ignore relation].</param>
		/// <param name="signerCount">The signer count.</param>
		/// <returns>
		/// <c>true</c> if script is signable; otherwise, <c>false</c>.
		/// </returns>
		public virtual bool IsSignable(ICryptoKeyParameters keyParameters, ISigner signer, ICommitment commitment, bool ignoreRelation, out int signerCount)
		{
			// Switches the current crypto service first. If the certificate is missing, it is
			// fetched and stored back into keyParameters, so Sign reuses it without a second
			// lookup.
			SetCryptoService(keyParameters.CryptoServiceId);
			if (keyParameters.CertificateInfo == null)
			{
				ICryptoService cryptoService = GetCryptoService();
				try
				{
					keyParameters.CertificateInfo = cryptoService.GetCertificate(keyParameters);
				}
				finally
				{
					FreeCryptoService(cryptoService);
				}
			}
			ICertificateInfo certInfo = keyParameters.CertificateInfo;
			return IsSignable(certInfo, signer, commitment, ignoreRelation, out signerCount);
		}

		/// <summary>
		/// Gets the signature.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>Signature.</returns>
		public ISignature GetSignature(ISigner value)
		{
			return SignatureExtensions.GetSignature(value, _signatureCollection);
		}

		/// <summary>
		/// Gets the certificate.
		/// </summary>
		/// <param name="cryptoParams">The crypto parameters.</param>
		/// <returns>Certificate.</returns>
		public ICertificateInfo GetCertificate(ICryptoKeyParameters cryptoParams)
		{
			// Like the other certificate helpers below, this also switches the current service for
			// all later calls on this document.
			SetCryptoService(cryptoParams.CryptoServiceId);
			return _cryptoService.GetCertificate(cryptoParams);
		}

		/// <summary>
		/// Determines whether certificate presents and it usage type is correct
		/// </summary>
		/// <param name="cryptoParams">The crypto params.</param>
		/// <param name="usageType">Type of the usage.</param>
		/// <returns>
		/// <c>true</c> if certificate is present; otherwise, <c>false</c>.
		/// </returns>
		public ICertificateInfo IsCertificatePresent(ICryptoKeyParameters cryptoParams, ECertUsageTypes usageType)
		{
			SetCryptoService(cryptoParams.CryptoServiceId);
			return _cryptoService.IsCertificatePresent(cryptoParams, usageType);
		}
		/// <summary>
		/// Loads the certificate.
		/// </summary>
		/// <param name="cryptoParams">The crypto parameters.</param>
		/// <param name="rawData">Raw data certificate.</param>
		public void LoadCertificate(ICryptoKeyParameters cryptoParams, byte[] rawData)
		{
			SetCryptoService(cryptoParams.CryptoServiceId);
			_cryptoService.LoadCertificate(rawData);
		}
		/// <summary>
		/// Loads the certificate cmp.
		/// </summary>
		/// <param name="cryptoParams">The crypto parameters.</param>
		public void LoadCertificateCMP(ICryptoKeyParameters cryptoParams)
		{
			SetCryptoService(cryptoParams.CryptoServiceId);
			_cryptoService.LoadCertificateCMP(cryptoParams);
		}

		/// <summary>
		/// Подписывает документ.
		/// </summary>
		/// <param name="keyParameters">Параметры ключа.</param>
		/// <param name="signer">Подписант.</param>
		/// <param name="commitment">Заявление.</param>
		/// <param name="licenseIndex">Индекс лицензии.</param>
		/// <param name="clearLabel">Очистить метку.</param>
		/// <param name="backGroundImage">Фон метки.</param>
		/// <param name="comment">Комментарий.</param>
		/// <param name="goodLicense">Вызывается при найденной лицензии.</param>
		/// <param name="paralel">Пакетный режим.</param>
		/// <returns>Succes-<c>true</c>; not success-<c>false</c>.</returns>
		public virtual bool Sign(ICryptoKeyParameters keyParameters, ISigner signer, ICommitment commitment, ref int licenseIndex, bool clearLabel,
			byte[] backGroundImage = null, string comment = null, ReceiveGoodLicenseDelegate goodLicense = null, bool paralel = false)
		{
			// Signing is raised before any check, so handlers see it even when the call later
			// returns false or throws. Signed is raised only on success.
			SigningEvent(new SignatureEventArgs(signer, null));
			SetCryptoService(keyParameters.CryptoServiceId);
			// In packet mode GetCryptoService may hand out a queued or new service instead of the
			// current one, and FreeCryptoService later puts that service back into the queue.
			_packetMode = paralel;
			ICryptoService service = GetCryptoService();
			ISignature signature;
			try
			{
				int signerCount;
				// The protected IsSignable either returns true or throws with all rule violations,
				// so false comes only from an override of the public method.
				if (!IsSignable(keyParameters, signer, commitment, false, out signerCount))
				{
					return false;
				}
				if (keyParameters.CertificateInfo == null)
				{
					keyParameters.CertificateInfo = service.GetCertificate(keyParameters);
				}
				// PrepareSignature returns a signature with an empty value. XmlToSign is the exact
				// text signed here and later checked by the verifier.
				signature = PrepareSignature(keyParameters.CertificateInfo, signer, service, commitment, comment, null);
				string xmlToSign = signature.XmlToSign();
				signature.SignatureValue = service.SignExternal(keyParameters, xmlToSign);
				// GetTimeStamp reads the time from the signature value and falls back to the value
				// plus the signed text if that fails. The license check below uses this time.
				keyParameters.CertificateInfo.TimeStamp = GetTimeStamp(signature, xmlToSign, service);

				//Проверка лицензии, при неудаче лицензия загружается и проверяется повторно.
				ILicenseProxy licProxy = Factory<ILicenseProxy>.Singleton;
				// At most two passes. A demo hash or a valid license ends the loop. On the first
				// failure the license is loaded and checked again, and a second failure throws
				// LicenseException carrying the certificate's identifiers.
				for (int attempt = 0; attempt < 2; attempt++)
				{
					if (Demohash.Contains(licProxy.Hash(SignaturePolicy)))
					{
						break;
					}
					bool isValid = licProxy.ValidLicense(keyParameters.CertificateInfo.Serial, keyParameters.CertificateInfo.EdrpouCode,
						keyParameters.CertificateInfo.DrfoCode, keyParameters.CertificateInfo.TimeStamp, SignaturePolicy, goodLicense, ref licenseIndex);
					if (isValid)
					{
						break;
					}
					if (attempt == 0)
					{
						licProxy.LoadLicense(keyParameters.CertificateInfo.Serial, keyParameters.CertificateInfo.DrfoCode, keyParameters.CertificateInfo.EdrpouCode);
					}
					else
					{
						throw new LicenseException
						{
							DrfoCode = keyParameters.CertificateInfo.DrfoCode,
							EdrpouCode = keyParameters.CertificateInfo.EdrpouCode,
							Serial = keyParameters.CertificateInfo.Serial,
							TimeStamp = keyParameters.CertificateInfo.TimeStamp
						};
					}
				}
				// Runs inside the try so the service taken above is still held while the signature
				// is written into the document.
				AddSignature(signature, service);
			}
			finally
			{
				FreeCryptoService(service);
			}
			// Labels are added after the service has been freed. They use the comment text stored
			// in the signature, not the raw comment argument.
			AddLabels(keyParameters.CertificateInfo, signer, commitment, signature.Comments, backGroundImage);
			SignedEvent(new SignatureEventArgs(signer, signature));
			return true;
		}

		private Dictionary<string, byte[]> GetBackgroundImageCollection()
		{
			// Keys have the form "signerId_labelId" and values are the decoded background bytes.
			// For example, signer "S1" linked to label "L2" gives "S1_L2". Only PDF labels with a
			// non-blank image background are included.
			var items = new Dictionary<string, byte[]>();
			var labels =
				SignaturePolicy.LabelCollection.Where(
					o =>
					o.Type == ESignatureLabelType.Pdf && o.Background != null &&
					o.Background.Type == ESignatureLabelBackground.Image && !o.Background.Value.IsNullOrWhiteSpace());
			if (!labels.Any())
			{
				return items;
			}
			foreach (var signer in SignaturePolicy.SignerCollection)
			{
				var tempLabels =
					labels.Where(
						o => signer.LabelCollection.Any(l => l.Id.ToLower() == o.Id.ToLower()));
				foreach (var label in tempLabels)
				{
					var key = string.Format("{0}_{1}", signer.Id, label.Id);
					// The indexer assignment lets a later match with the same key overwrite an
					// earlier one instead of throwing.
					items[key] = label.Background.Value.FromBase64String();
				}
			}
			return items;
		}

		protected IEnumerable<string> GetExcludeBackgroundImageElementName()
		{
			//Меткам до версии 4 бэкграунд не требуется.
			if (_signaturePolicy.Key.VersionNumber < 4)
			{
				// Returns null, not an empty list, both for policies below version 4 and when no
				// PDF label asks for its background to be replaced.
				return null;
			}
			var names = new List<string>();
			var labels =
				SignaturePolicy.LabelCollection.Where(
					o =>
					o.Type == ESignatureLabelType.Pdf && o.ReplaceBackgroundImage);
			if (!labels.Any())
			{
				return null;
			}
			foreach (var signer in SignaturePolicy.SignerCollection)
			{
				var tempLabels =
					labels.Where(
						o => signer.LabelCollection.Any(l => l.Id.ToLower() == o.Id.ToLower()));
				// Names use the same "signerId_labelId" form as the keys built by
				// GetBackgroundImageCollection.
				names.AddRange(tempLabels.Select(label => string.Format("{0}_{1}", signer.Id, label.Id)));
			}
			return names;
		}
		/// <summary>
		/// Alternative operation to sign, the second stage to make signature
		/// </summary>
		/// <param name="certificate"> public certificate </param>
		/// <param name="signerString"></param>
		/// <param name="comment">Text comment on sign</param>
		/// <param name="signatureParameters">Parameters for the signature string Timestamp, True -, set the signing time and the private certificate key, otherwise - you can get this value from crypto</param>
		/// <param name="xmlToSign"></param>
		/// <param name="signXml"></param>
		/// <param name="hash"></param>
		/// <param name="signDate"></param>
		/// <param name="commitmentString"></param>
		public virtual void SignBefore(byte[] certificate, string signerString, string commitmentString, string comment,
			ISignatureParameters signatureParameters, out string xmlToSign, out string signXml,
			out byte[] hash, out DateTime signDate)
		{
			// Forwards with clearLabel false and no background image.
			SignBefore(certificate, signerString, commitmentString, comment, signatureParameters, false, null, out xmlToSign, out signXml, out hash,
				out signDate);
		}
		public virtual void SignBefore(byte[] certificate, int signerIndex, int commitmentIndex, string comment, ISignatureParameters signatureParameters, out string xmlToSign, out string signXml, out byte[] hash, out DateTime signDate)
		{
			SignBefore(certificate, signerIndex, commitmentIndex, comment, signatureParameters, false, null, out xmlToSign, out signXml, out hash,
				out signDate);
		}
		public virtual void SignBefore(byte[] certificate, int signerIndex, int commitmentIndex, string comment,
			ISignatureParameters signatureParameters, bool clearLabel, byte[] backGroundImage, out string xmlToSign, out string signXml,
			out byte[] hash, out DateTime signDate)
		{
			//Если нет политики.
			if (SignaturePolicy == null)
			{
				throw new CheckException(OperationState.NoPolicy, IBraneDor_Res.Error_SignaturePolicy_Not_Found);
			}

			//Если не найдена группа.
			if (SignaturePolicy.SignerCollection.Count <= signerIndex)
			{
				throw new CheckException(OperationState.NoSigner,
					string.Format(IBraneDor_Res.Error_Validate_SignaturePolicy_SignerNotExist, SignaturePolicy.Name, signerIndex));
			}

			ISigner signer = SignaturePolicy.SignerCollection[signerIndex];
			if (signer == null)
			{
				throw new CheckException(OperationState.NoSigner,
					string.Format(IBraneDor_Res.Error_Validate_SignaturePolicy_SignerNotExist, SignaturePolicy.Name, signerIndex));
			}

			if (signer.CommitmentCollection.Count <= commitmentIndex)
			{
				throw new CheckException(OperationState.NoCommitment,
					string.Format(IBraneDor_Res.Error_Commitment_Not_Found, commitmentIndex));
			}
			ICommitment commitment = signer.CommitmentCollection[commitmentIndex];


			// The background image is passed on only for policies of version 4 and up; older
			// policies get null.
			SignBefore(certificate, comment, signatureParameters, out xmlToSign, out signXml, out hash, out signDate, signer, commitment, clearLabel, 
				_signaturePolicy.Key.VersionNumber >= 4 ? backGroundImage : null);
		}
		public virtual void SignBefore(byte[] certificate, string signerString, string commitmentString, string comment,
			ISignatureParameters signatureParameters, bool clearLabel, byte[] backGroundImage, out string xmlToSign, out string signXml,
			out byte[] hash, out DateTime signDate)
		{
			//Если нет политики.
			if (SignaturePolicy == null)
			{
				throw new CheckException(OperationState.NoPolicy, IBraneDor_Res.Error_SignaturePolicy_Not_Found);
			}

			//Если не найдена группа.
			ISigner signer = SignaturePolicy.SignerCollection.FirstOrDefault(s => s.Id == signerString);
			if (signer == null)
			{
				throw new CheckException(OperationState.NoSigner,
					string.Format(IBraneDor_Res.Error_Validate_SignaturePolicy_SignerNotExist, SignaturePolicy.Name, signerString));
			}

			//Если не найдено заявление.
			ICommitment commitment;
			// A blank commitment string selects the signer's first commitment; First throws if the
			// signer has none.
			if (commitmentString.IsNullOrWhiteSpace())
			{
				commitment = signer.CommitmentCollection.First();
			}
			else
			{
				commitment = signer.CommitmentCollection.FirstOrDefault(c => c.Text == commitmentString);
				if (commitment == null)
				{
					throw new CheckException(OperationState.NoCommitment,
						string.Format(IBraneDor_Res.Error_Commitment_Not_Found, commitmentString));
				}
			}

			SignBefore(certificate, comment, signatureParameters, out xmlToSign, out signXml, out hash, out signDate, signer, commitment, clearLabel, 
				_signaturePolicy.Key.VersionNumber >= 4 ? backGroundImage : null);
		}

		/// <summary>
		/// Второй этап внешней подписи: проверяет подпись и лицензию и добавляет подпись в документ.
		/// </summary>
		public virtual long SignAfter(string signXml, string xmlToSign, byte[] hash, byte[] signatureData, VerifyLicenseDelegate verifyLicense, out DateTime signDate)
		{
			return SignAfter(signXml, xmlToSign, hash, signatureData, null, verifyLicense, out signDate);
		}

		/// <summary>
		/// Второй этап внешней подписи: проверяет подпись и лицензию и добавляет подпись в документ.
		/// </summary>
		public virtual long SignAfter(string signXml, string xmlToSign, byte[] hash, byte[] signatureData, byte[] backGroundImage,
			VerifyLicenseDelegate verifyLicense, out DateTime signDate)
		{
			// Holds the verifyLicense return value, or stays 0 when no delegate is given; the
			// caller receives it.
			long result = 0;
			// Forces packet mode, so a queued or new service is used instead of the current one.
			_packetMode = true;
			ICryptoService service = GetCryptoService();
			try
			{
				ICertificateInfo certificateInfo;
				TimeStamp timeStamp;
				// An empty xmlToSign means only the hash is verified; otherwise the full signed
				// text is checked.
				if (string.IsNullOrWhiteSpace(xmlToSign))
				{
					service.VerifyHash(hash, signatureData, out certificateInfo, out timeStamp);
				}
				else
				{
					service.VerifyExternal(xmlToSign, signatureData, out certificateInfo, out timeStamp);
				}
				// The verified time stamp becomes both the returned sign date and the
				// certificate's TimeStamp that AddLabels later prints.
				signDate = certificateInfo.TimeStamp = timeStamp.Time;
				int licenseIndex = 0;
				// && binds tighter than ||, so there are two failure cases: a delegate that
				// returns -2, or no delegate and a license proxy that rejects the certificate. Any
				// other delegate value is accepted and returned.
				if (verifyLicense != null && (result = verifyLicense(certificateInfo, timeStamp)) == -2 ||
					verifyLicense == null && !Factory<ILicenseProxy>.Singleton.ValidLicense(certificateInfo.Serial, certificateInfo.EdrpouCode,
						certificateInfo.DrfoCode, timeStamp.Time, SignaturePolicy, null, ref licenseIndex))
				{
					throw new LicenseException("Valid license not found")
					{
						DrfoCode = certificateInfo.DrfoCode,
						EdrpouCode = certificateInfo.EdrpouCode,
						Serial = certificateInfo.Serial,
						TimeStamp = timeStamp.Time
					};
				}
				// Rebuilds the signature from the XML produced by SignBefore and attaches the
				// externally computed value.
				ISignature signature = SignatureFactory.NewInstance(signXml);
				signature.SignatureValue = signatureData;
				// First throws if the signature names a signer that is not in the current policy.
				ISigner signer = SignaturePolicy.SignerCollection.First(s => s.Id == signature.SignerId);
				string commitmentString = signature.SignatureProperty.SignaturePolicyCommitment;
				ICommitment commitment = commitmentString.IsNullOrWhiteSpace()
					? signer.CommitmentCollection.First()
					: signer.CommitmentCollection.First(c => c.Text == commitmentString);
				// A slot that is already signed, compared without regard to case, is refused here,
				// after verification and the license check but before the document is changed.
				if (SignatureCollection.Any(o => string.Equals(o.SignerId, signer.Id, StringComparison.CurrentCultureIgnoreCase)))
				{
					throw new CheckException(OperationState.AlreadySigned, IBraneDor_Res.Error_Document_Already_Sign_By_Slot);
				}
				AddSignature(signature, service);
				AddLabels(certificateInfo, signer, commitment, signature.Comments,
					_signaturePolicy.Key.VersionNumber >= 4 ? backGroundImage : null);
				SignedEvent(new SignatureEventArgs(signer, signature));
			}
			finally
			{
				FreeCryptoService(service);
			}
			return result;
		}

		/// <summary>
		/// Удаляет подпись подписанта.
		/// </summary>
		/// <param name="signer">The signer.</param>
		/// <param name="keyParameters">The key parameters delegate.</param>
		/// <param name="certificateSerial">The certificate serial number.</param>
		public virtual void RemoveSignature(ISigner signer, GetCryptoKeyParameters keyParameters, string certificateSerial = null)
		{
			// Unsigning is raised even when nothing ends up removed. Unsigned is raised only after
			// an actual removal.
			UnsigningEvent(new SignatureEventArgs(signer, null));
			if (_signatureCollection.Count == 0)
			{
				return;
			}
			// Throws when the policy's deletion rule forbids removal, or when no signature carries
			// exactly this signer's Id.
			RemoveSignatureRule(signer, keyParameters, certificateSerial);
			ISignature signature = GetSignature(signer);
			if (signature == null)
			{
				return;
			}
			RemoveSignature(signature, signer);
			// Any earlier validation result no longer applies once a signature is gone.
			LegalStatus = EDocumentLegalStatus.None;
			UnsignedEvent(new SignatureEventArgs(signer, signature));
		}

		/// <summary>
		/// Первый этап внешней подписи: готовит данные подписи и хэш.
		/// </summary>
		protected virtual void SignBefore(byte[] certificate, string comment, ISignatureParameters signatureParameters,
			out string xmlToSign, out string signXml, out byte[] hash, out DateTime signDate, ISigner signer,
			ICommitment commitment, bool clearLabel, byte[] backGroundImage = null)
		{
			// First stage of external signing: it returns the signature XML, the text to sign and
			// its hash, and SignAfter takes them back to finish.
			SigningEvent(new SignatureEventArgs(signer, null));
			_packetMode = true;
			ICryptoService service = GetCryptoService();
			try
			{
				ICertificateInfo certificateInfo = CertificateFactory.NewInstance(certificate);
				int signerCount;
				// When the certificate is not signable, every out value is set to null or
				// DateTime.MinValue and nothing is hashed.
				if (!IsSignable(certificateInfo, signer, commitment, false, out signerCount))
				{
					xmlToSign = null;
					signXml = null;
					hash = null;
					signDate = DateTime.MinValue;
					return;
				}
				ISignature signature = PrepareSignature(certificateInfo, signer, service, commitment, comment, signatureParameters);
				signDate = signature.SignatureTime;
				xmlToSign = signature.XmlToSign();
				signXml = signature.ToXml();
				// The hash covers xmlToSign and is computed with the raw certificate bytes passed
				// to the crypto service.
				hash = service.HashData(xmlToSign, false, certificate);
			}
			finally
			{
				FreeCryptoService(service);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the document is signable.
		/// </summary>
		/// <param name="certificateInfo">The cert.</param>
		/// <param name="signer">The signer.</param>
		/// <param name="commitment">The commitment.</param>
		/// <param name="ignoreRelation">if set to <c>true</c> [ignore relation].</param>
		/// <param name="signerCount">The signer count.</param>
		/// <returns>
		/// <c>true</c> if the specified cert is signable; otherwise, <c>false</c>.
		/// </returns>
		protected bool IsSignable(ICertificateInfo certificateInfo, ISigner signer, ICommitment commitment, bool ignoreRelation, out int signerCount)
		{

			//Временно в документах всегда игнорируются связи.
			ignoreRelation = true;

			//Проверка на версию подписи.
			if (SignatureCollection.Any(o => o.GetNumberVersion() > CurrentSignatureVersion))
			{
				throw new Exception(IBraneDor_Res.Error_Signature_Version);
			}

			string temp = string.Empty;
			StringBuilder errorMessages = null;

			// Identifiers are upper-cased once so the comparisons below ignore case. DRFO and
			// EDRPOU become empty strings when missing.
			string serial = certificateInfo.Serial.ToUpper();
			string drfo = (certificateInfo.DrfoCode ?? "").ToUpper();
			string edrpou = (certificateInfo.EdrpouCode ?? "").ToUpper();

			// An item matches when each of its non-empty fields equals the certificate's value;
			// empty fields act as wildcards. For example, an item with only Edrpou "123" accepts
			// any certificate with that EDRPOU. If no item matches, a detailed listing is built
			// and attached to the exception at the end.
			if (commitment != null && commitment.CommitmentItemCollection.Count > 0)
			{
				bool isok = false;
				foreach (ICommitmentItem item in commitment.CommitmentItemCollection)
				{
					if (!item.SerialNumber.IsNullOrEmpty())
					{
						if (serial != item.SerialNumber.ToUpper())
						{
							continue;
						}
					}
					if (!item.Edrpou.IsNullOrEmpty())
					{
						if (edrpou != item.Edrpou.ToUpper())
						{
							continue;
						}
					}
					if (!item.Drfo.IsNullOrEmpty())
					{
						if (drfo != item.Drfo.ToUpper())
						{
							continue;
						}
					}
					isok = true;
					break;
				}
				if (!isok)
				{
					errorMessages = new StringBuilder();
					errorMessages.Append("Input: ");
					if (!edrpou.IsNullOrEmpty())
					{
						errorMessages.Append(IBraneDor_Res.CommitmentItem_Edrpou);
						errorMessages.Append(':');
						errorMessages.Append(edrpou);
						errorMessages.Append(' ');
					}
					if (!drfo.IsNullOrEmpty())
					{
						errorMessages.Append(IBraneDor_Res.CommitmentItem_Drfo);
						errorMessages.Append(':');
						errorMessages.Append(drfo);
						errorMessages.Append(' ');
					}
					if (!serial.IsNullOrEmpty())
					{
						errorMessages.Append(IBraneDor_Res.CommitmentItem_Serial);
						errorMessages.Append(':');
						errorMessages.Append(serial);
						errorMessages.Append(' ');
					}
					errorMessages.AppendLine();
					foreach (ICommitmentItem item in commitment.CommitmentItemCollection)
					{
						if (!item.Value.IsNullOrEmpty())
						{
							errorMessages.Append(item.Value);
							errorMessages.Append(' ');
						}

						if (!item.Edrpou.IsNullOrEmpty())
						{
							errorMessages.Append(IBraneDor_Res.CommitmentItem_Edrpou);
							errorMessages.Append(':');
							errorMessages.Append(item.Edrpou);
							errorMessages.Append(' ');
						}

						if (!item.Drfo.IsNullOrEmpty())
						{
							errorMessages.Append(IBraneDor_Res.CommitmentItem_Drfo);
							errorMessages.Append(':');
							errorMessages.Append(item.Drfo);
							errorMessages.Append(' ');
						}

						if (!item.SerialNumber.IsNullOrEmpty())
						{
							errorMessages.Append(IBraneDor_Res.CommitmentItem_Serial);
							errorMessages.Append(':');
							errorMessages.Append(item.SerialNumber);
							errorMessages.Append(' ');
						}
						errorMessages.AppendLine();
					}
					temp += string.Format(IBraneDor_Res.Error_Not_Add_By_Policy_Short, commitment.Text) + Environment.NewLine;
				}

			}
			// Counts signatures for this slot, including numbered copies. For Id "A", the
			// signatures "A", "A-01" and "A-02" count as 3.
			signerCount = SignatureCollection.Count(
				o => string.Equals(o.SignerId, signer.Id, StringComparison.CurrentCultureIgnoreCase) ||
					 o.SignerId.StartsWith(signer.Id + "-", StringComparison.CurrentCultureIgnoreCase)
				);
			// Math.Max makes a MaxCount of 0 or less still allow one signature.
			if (signerCount >= Math.Max(1, signer.MaxCount))
			{
				temp += IBraneDor_Res.Error_Document_Already_Sign_By_Slot + Environment.NewLine;
			}

			//Выбираем все подписи в данном документе для выбранной политики подписи.
			var simplesigners = SignaturePolicy.SignerCollection.Where(s => s.SignCategory != ESignCategory.ReferencedPerson).Select(s => s.Id).ToList();
			List<ISignature> signatures = SignatureCollection.Where(s => simplesigners.Contains(s.SignerId)).ToList();

			//Если для данной политики только одна подпись может существовать с одного ключа
			if (!SignaturePolicy.CanSinglePersonManySigns)
			{
				//Если данный ключ уже ставил подпись в этом документе.
				if (signatures.Any(o => string.Equals(certificateInfo.Serial, o.Certificate.Serial, StringComparison.CurrentCultureIgnoreCase)))
				{
					string name = certificateInfo.SurName.IsNullOrEmpty() ? certificateInfo.CommonName : certificateInfo.SurName;
					temp += string.Format(IBraneDor_Res.Error_Document_Already_Sign_By_User, certificateInfo.Serial, name) + Environment.NewLine;
				}
			}

			//Если для документа заданы отношения везде начало роли секретарь
			if (signer.TimingAndSequence != null)
			{
				//Если задан интервал действия роли.
				if (signer.TimingAndSequence.AbsoluteInfo != null)
				{
					// Both limits are compared with the local DateTime.Now.
					if (signer.TimingAndSequence.AbsoluteInfo.NotBefore > DateTime.Now)
					{
						temp += string.Format(IBraneDor_Res.Error_Not_From, signer.TimingAndSequence.AbsoluteInfo.NotBefore.ToString(CultureInfo.CurrentCulture)) + Environment.NewLine;
					}

					if (signer.TimingAndSequence.AbsoluteInfo.NotAfter < DateTime.Now)
					{
						temp += string.Format(IBraneDor_Res.Error_Not_To, signer.TimingAndSequence.AbsoluteInfo.NotAfter.ToString(CultureInfo.CurrentCulture)) + Environment.NewLine;
					}
				}

				//Если заданы отношения подписей.
				if (signer.TimingAndSequence.RelationCollection.Any() && !ignoreRelation)
				{
					foreach (IRelation relative in signer.TimingAndSequence.RelationCollection)
					{
						ISignature signature = SignatureCollection.FirstOrDefault(o => o.SignerId == relative.SignerId);
						if (signature == null)
						{
							temp += string.Format(IBraneDor_Res.Error_Not_All_Relative,
								commitment != null ? commitment.Text : string.Empty,
								SignaturePolicy.SignerCollection.Single(s => s.Id == relative.SignerId).CommitmentCollection.First().Text)
									+ Environment.NewLine;
							break;
						}
						//Не больше дней.
						if (relative.MaxDelta != null)
						{
							// The delta check applies only when at least one component is
							// positive; an all-zero delta means no limit.
							if ((relative.MaxDelta.DeltaDays > 0 || relative.MaxDelta.DeltaHours > 0 ||
								 relative.MaxDelta.DeltaMinutes > 0 || relative.MaxDelta.DeltaSeconds > 0) &&
								!relative.MaxDelta.IsAllowed(signature.SignatureTime))
							{
								temp += IBraneDor_Res.Error_MaxDeltaExceeded + Environment.NewLine;
								break;
							}
						}
					}
				}
			}

			//Если подписант не имеет соответствующего права.
			bool isSeal = certificateInfo.IsSeal;
			// Seal certificates may only fill seal slots, and other certificates may not fill
			// them.
			if (isSeal && signer.SignType != ESignType.Seal)
			{
				temp += IBraneDor_Res.Error_CanNotAddStamp + Environment.NewLine;
			}
			if (!isSeal && signer.SignType == ESignType.Seal)
			{
				temp += IBraneDor_Res.Error_CanNotAddToStampSlot + Environment.NewLine;
			}

			//Только ФОП.
			if (!signer.UsingFop || !signer.UsingLegal || !signer.UsingIndividual)
			{
				if (!signer.UsingFop && !edrpou.IsNullOrEmpty())
				{
					if (char.IsLetter(edrpou[0]) || edrpou.Length == 10)
					{
						temp += IBraneDor_Res.Error_UsingFop + Environment.NewLine;
					}
				}

				//Только юр лицо.
				if (!signer.UsingLegal && !edrpou.IsNullOrEmpty())
				{
					if (!char.IsLetter(edrpou[0]) && edrpou.Length != 10)
					{
						temp += IBraneDor_Res.Error_UsingLegal + Environment.NewLine;
					}
				}
				//Только не юр лицо.
				if (!signer.UsingIndividual && edrpou.IsNullOrEmpty())
				{
					temp += IBraneDor_Res.Error_UsingIndividual + Environment.NewLine;
				}
			}

			// All violations are gathered and thrown together as one newline-separated message, so
			// the method never returns false.
			if (!temp.IsNullOrEmpty())
			{
				var ex = new Exception(temp);
				if (errorMessages != null)
				{
					ex.Data["CommitmentItemCollection"] = string.Format(IBraneDor_Res.Error_Not_Add_By_Policy,
						commitment.Text,
						errorMessages);
				}
				throw ex;
			}
			return true;
		}
		/// <summary>
		/// To verify the signature document
		/// </summary>
		/// <param name="signature">Signature</param>
		/// <returns></returns>
		protected ICertificateInfo VerifySignature(ISignature signature)
		{
			TimeStamp timeStamp;
			ICertificateInfo certificate;
			// The text is hashed as UTF-16 bytes (Encoding.Unicode). The current service is used
			// directly, not a pooled one.
			var hash = Encoding.Unicode.GetBytes(signature.XmlToValidate);

			_cryptoService.VerifyExternal(hash, signature.SignatureValue, out certificate, out timeStamp);
			// The certificate's time is replaced only when the verifier found a time stamp.
			if (timeStamp.IsStampAvaliable)
			{
				certificate.TimeStamp = timeStamp.Time;
			}
			return certificate;
		}

		/// <summary>
		/// Subclasses call this after removing signature files, so the in-memory map and the legal
		/// status match the document.
		/// </summary>
		protected void AfterClearSignatureCollection()
		{
			_signatureCollection.Clear();
			LegalStatus = EDocumentLegalStatus.None;
		}

		/// <summary>
		/// Removes the entry from the map only; the subclass moves the signature's data itself.
		/// </summary>
		protected void BeforeMoveOldSignature(ISignature signature)
		{
			_signatureCollection.Remove(signature);
		}

		/// <summary>
		/// Encrypt document
		/// </summary>
		/// <param name="value">The file to encrypt</param>
		/// <param name="device">Identity Device of sender</param>
		/// <param name="recieverCertificates">Certificates recipients</param>
		/// <param name="privacy">The Level Of Privacy</param>
		public Encryption Encrypt(FileInfo value, ICryptoKeyParameters device, IEnumerable<ICertificateInfo> recieverCertificates, EPrivacy privacy)
		{
			EncryptingEvent(new DocumentEventArgs());
			// Switches the current service to the device's one, so later calls on this document
			// also use it.
			SetCryptoService(device.CryptoServiceId);
			Encryption encryption = _cryptoService.Encrypt(value, device, recieverCertificates, privacy);
			EncryptedEvent(new DocumentEventArgs());
			return encryption;
		}

		/// <summary>
		/// Decrypt file by current identity (key parameters)
		/// </summary>
		/// <param name="device">Identity Device of registant</param>
		/// <param name="outFile">The out file</param>
		public void Decrypt(Encryption value,ICryptoKeyParameters device, FileInfo outFile)
		{
			UnencryptingEvent(new DocumentEventArgs());
			SetCryptoService(device.CryptoServiceId);
			_cryptoService.Decrypt(value, device, outFile);
			UnencryptedEvent(new DocumentEventArgs());
		}

		/// <summary>
		/// Removes the signature rule.
		/// </summary>
		/// <param name="signer">The signer.</param>
		/// <param name="keyParameters">The key parameters delegate.</param>
		/// <param name="certificateSerial">The certificate serial number.</param>
		protected void RemoveSignatureRule(ISigner signer, GetCryptoKeyParameters keyParameters, string certificateSerial)
		{
			// Only a signature whose SignerId equals the signer's Id exactly counts, so numbered
			// slots such as "A-01" are not found through "A".
			ISignature signature = SignatureCollection.FirstOrDefault(o => o.SignerId == signer.Id);
			if (signature == null)
			{
				throw new CheckException(OperationState.NoSignature, string.Format(IBraneDor_Res.Error_DelSign_NotSignForSigner, signer.Id));
			}
			switch (signer.Deleted)
			{
				case ESignPolicyDeleted.Never:
					throw new Exception(IBraneDor_Res.Error_Sign_Not_Delete);
				case ESignPolicyDeleted.All:
					break;
				case ESignPolicyDeleted.DrfoEdrpouOrgUnit:
					// Stays null when a serial is given, so only the serial comparison below can
					// allow the removal then.
					ICertificateInfo keyCertificate = null;
					if (certificateSerial.IsNullOrWhiteSpace())
					{
						// The delegate is told whether the slot is a seal slot, so it can return a
						// seal key or a personal key.
						ICryptoKeyParameters cryptoParameters = keyParameters(signer.SignType == ESignType.Seal);
						if (cryptoParameters == null)
						{
							throw new Exception(IBraneDor_Res.Error_DelSign_Key_NotSet);
						}
						keyCertificate = _cryptoService.GetCertificate(cryptoParameters);
						certificateSerial = keyCertificate.Serial;
					}
					// The signature's own certificate, or a key whose certificate has the same DRFO,
					// EDRPOU and organisational unit as the signature's.
					if (SignatureCollection.Where(o => o.SignerId == signer.Id)
						.All(o => !string.Equals(o.QualifyingProperties.CertificateSerialNumber, certificateSerial, StringComparison.OrdinalIgnoreCase)
							&& (keyCertificate == null || o.Certificate == null || o.Certificate.DrfoCode != keyCertificate.DrfoCode
								|| o.Certificate.EdrpouCode != keyCertificate.EdrpouCode || o.Certificate.OrgUnitName != keyCertificate.OrgUnitName)))
					{
						throw new Exception(IBraneDor_Res.Error_Sign_Not_Delete);
					}
					break;
				case ESignPolicyDeleted.AuthorOnly:
					if (certificateSerial.IsNullOrWhiteSpace())
					{
						ICryptoKeyParameters cryptoParameters = keyParameters(signer.SignType == ESignType.Seal);
						if (cryptoParameters == null)
						{
							throw new Exception(IBraneDor_Res.Error_DelSign_Key_NotSet);
						}
						ICertificateInfo certificateInfo = _cryptoService.GetCertificate(cryptoParameters);
						certificateSerial = certificateInfo.Serial;
					}
					// Only the holder of the certificate whose serial is recorded in the
					// signature, compared without regard to case, may remove it.
					if (SignatureCollection.Where(o => o.SignerId == signer.Id)
						.All(o => !string.Equals(o.QualifyingProperties.CertificateSerialNumber, certificateSerial, StringComparison.OrdinalIgnoreCase)))
					{
						throw new Exception(IBraneDor_Res.Error_Delete_Only_Author);
					}
					break;
			}
		}
		
		/// <summary>
		/// Validate the document.
		/// </summary>
		/// <returns>Состояние проверок документа.</returns>
		public virtual DocumentVerifyResult Validate()
		{
			var documentVerifyResult = new DocumentVerifyResult
										 {
											 DocumentStateException = null,
											 SignaturePolicy = SignaturePolicy,
											 Exception = null
										 };
			ValidatingEvent(new DocumentEventArgs(documentVerifyResult));
			try
			{
				foreach (ISigner signer in SignaturePolicy.SignerCollection)
				{
					// Multi-signature slots are tried as "<id>-<n>", with n zero-padded to the
					// width of MaxCount. For example, MaxCount 12 gives "-01" through "-12". At
					// the first missing number, the plain id is checked once more and the loop
					// stops. signer.Id is the plain id again afterwards.
					if (signer.MaxCount > 1)
					{
						string name = signer.Id;
						string format = new string('0', signer.MaxCount.ToString().Length);
						for (int i = 1; i <= signer.MaxCount; i++)
						{
							signer.Id = name + "-" + i.ToString(format);
							if (!VerifySigner(signer, documentVerifyResult))
							{
								signer.Id = name;
								VerifySigner(signer, documentVerifyResult);
								break;
							}
						}
						signer.Id = name;
					}
					else
					{
						VerifySigner(signer, documentVerifyResult);
					}
				}
				//Статус всех проверок.
				if (documentVerifyResult.SignatureVerifyCollection.All(o => o.SignatureStatus != ESignatureStatus.Fail))
				{
					if (documentVerifyResult.SignatureVerifyCollection.Any(o => o.SignatureStatus == ESignatureStatus.Exception))
					{
						documentVerifyResult.DocumentStatus = EDocumentLegalStatus.PartialVerified;
					}
				}
			}
			finally
			{
				// Reset even when an exception escapes, so the next validation runs the
				// document-wide checks again.
				_allValidate = false;
			}

			// Overwrites the status each per-signer Validate call stored on the way.
			LegalStatus = documentVerifyResult.DocumentStatus;

			ValidatedEvent(new DocumentEventArgs(documentVerifyResult));
			return documentVerifyResult;
		}

		private bool VerifySigner(ISigner signer, DocumentVerifyResult result)
		{
			// Returns false only when the slot has no signature. Validate() uses that as the
			// signal to stop trying numbered slots.
			ISignature signature = GetSignature(signer);
			//Подписи нет.
			if (signature == null)
			{
				if (signer.Mandatory)
				{
					result.DocumentStatus = EDocumentLegalStatus.Fail;
					string n =
						"\"" + signer.GroupName + " " + signer.CommitmentCollection[0].Text + "\"";
					string exceptionMessage = string.Format(IBraneDor_Res.Error_Validate_MandatorySignNotExist, n);
					// The format puts the earlier message first, then a newline, then the new one,
					// so messages collect in signer order.
					result.Exception = new Exception(string.Format("{2}{1}{0}",
						exceptionMessage,
						result.Exception != null ? Environment.NewLine : string.Empty,
						result.Exception != null ? result.Exception.Message : string.Empty));
					result.DocumentStateException = result.Exception.Message;
					result.SignatureVerifyCollection.Add(new SignatureVerifyResult(ESignatureStatus.NoSignature, null, null, DateTime.Now, new Exception(exceptionMessage)));
				}
				else
				{
					result.SignatureVerifyCollection.Add(new SignatureVerifyResult(ESignatureStatus.NoSignature, null, null, DateTime.Now, null));
				}
				return false;
			}

			DocumentVerifyResult currentVerifyStatus = Validate(signer);
			// Set after the first real per-signer check, so the document-wide checks run once per
			// Validate() call.
			_allValidate = true;
			//Если есть исключение.
			if (currentVerifyStatus.Exception != null)
			{
				result.Exception = new Exception(string.Format("{0}{1}{2}",
					result.Exception != null ? result.Exception.Message : string.Empty,
						result.Exception != null ? Environment.NewLine : string.Empty,
						currentVerifyStatus.Exception));
			}

			if (currentVerifyStatus.DocumentStateException != null)
			{
				if (result.DocumentStateException != null)
				{
					result.DocumentStateException += string.Format("{0}{1}", Environment.NewLine, currentVerifyStatus.DocumentStateException);
				}
				else
				{
					result.DocumentStateException = currentVerifyStatus.DocumentStateException;
				}
			}

			// Fail is never lowered once set by any signer.
			if (currentVerifyStatus.DocumentStatus == EDocumentLegalStatus.Fail)
			{
				result.DocumentStatus = EDocumentLegalStatus.Fail;
			}
			result.SignatureVerifyCollection.AddRange(currentVerifyStatus.SignatureVerifyCollection);
			// Valid is given only when every signer slot has a signature and no earlier signer set
			// a status. For example, 2 signers, 2 signatures and status None give Valid.
			if (SignatureCollection.Count() == SignaturePolicy.SignerCollection.Count() &&
				result.DocumentStatus == EDocumentLegalStatus.None)
			{
				result.DocumentStatus = EDocumentLegalStatus.Valid;

			}
			return true;
		}

		/// <summary>
		/// Проверка всех подписей документа.
		/// </summary>
		/// <param name="signer">signer</param>
		/// <returns></returns>
		public virtual DocumentVerifyResult Validate(ISigner signer)
		{
			ISignature signature = GetSignature(signer);
			var result = new DocumentVerifyResult
			{
				DocumentStateException = null,
				SignaturePolicy = SignaturePolicy,
				Exception = null,
				DocumentStatus = EDocumentLegalStatus.None
			};

			SignatureValidatingEvent(new SignatureEventArgs(signer, signature, result));
			// Starts true so a failure in the document-wide checks gives Fail. After the version
			// check passes it is true again. Only an exception from the version check itself
			// leaves it false, which gives the Exception status.
			bool isOldSignatureVersion = true;
			try
			{

				// Validation always switches the current service to the default crypto service.
				SetCryptoService(CryptoFactory.DefaultCryptoServiceId);
				ICryptoService service = GetCryptoService();
				if (!_allValidate)
				{
					ValidateSignaturesByXsdSchema();
					// The label-list check runs only when every signature is version 4 or later.
					if (SignatureCollection.All(o => o.VersionNumber >= 4))
					{
						if (!CheckTextLabel(service))
						{
							throw new Exception(BraneDor_Core_Res.BadSignerListFile);
						}
					}
					_originalBackgroundLabelList.Clear();
					_originalBackgroundLabelList.AddRange(GetOriginalBackgroundLabelList()
						.Select(
							o => new Tuple<Uri, string, string>(o.Item1, o.Item2, service.HashData(o.Item3, false, null).ToBase64String())));

				}

				//Указанная политика не задана.
				if (SignaturePolicy.SignerCollection.All(o => o.Name != signer.Name))
				{
					throw new Exception(string.Format(IBraneDor_Res.Error_Validate_SignaturePolicy_SignerNotExist, SignaturePolicy.Name, signer.Id));
				}

				//Подписи нет.
				if (signature == null)
				{
					result.DocumentStatus = EDocumentLegalStatus.Fail;
					result.SignatureVerifyCollection.Add(new SignatureVerifyResult(ESignatureStatus.NoSignature, null, null, DateTime.MinValue, null));
					return result;
				}

				//Проверка версии подписи.
				isOldSignatureVersion = false;
				isOldSignatureVersion = ValidateSignatureVersion(signature);

				//Если подписей больше одной для одного и того же подписанта - ошибка.
				if (SignatureCollection.Count(o => o.SignerId == signer.Id) > 1)
				{
					throw new Exception(BraneDor_Core_Res.BadSignatureCount);
				}

				//Если в манифесте более чем один файл политики подписи.
				if (GetSignaturePolicyFileCount() > 1)
				{
					throw new Exception(BraneDor_Core_Res.BadPolicyCount);
				}
				//Информация обэ старом типе хеширования.
				var isOldHashType = false;
				try
				{
					if (Manifest.References.IsNullOrEmpty())
					{
						GetManifest(service);
					}

					//Для верионности подписи меньшей 4, нужно в манифест внести базовые ссылки.
					if (signature.VersionNumber < 4 && _manifestLoverVer4.References.IsNullOrEmpty())
					{
						_manifestLoverVer4.AddRangeReference(GetBaseReferenceCollection(service), true);
					}

					//в подписи есть хеш.
					if (!signature.SignaturePolicyHash.IsNullOrEmpty())
					{
						//Политики не равны(новая неправильная)
						if (signature.SignaturePolicyHash != _signaturePolicy.Value.DigestValue)
						{
							isOldHashType = true;
							if (_badManifest.References.IsNullOrEmpty())
							{
								GetManifest(service, true);
							}
							//Проверка на нераспознанную политику и на то что uri в подписи старого типа.
							if (signature.SignaturePolicyHash != _badSignaturePolicy.Value.DigestValue &&
								!signature.IsOldUri)
							{
								throw new Exception(string.Format(IBraneDor_Res.Error_Validate_ValidateHash, "SignaturePolicy"));
							}
						}

						//Uri указывает на плохую ссылку.
						if (signature.IsOldUri)
						{
							isOldHashType = true;
							if (_badManifest.References.IsNullOrEmpty())
							{
								GetManifest(service, true);
							}
						}
					}
					else
					{
						isOldHashType = true;
						if (_badManifest.References.IsNullOrEmpty())
						{
							GetManifest(service, true);
						}
					}
				}
				finally
				{
					// The service is freed here. The signed-info hashes further down use the
					// current _cryptoService instead.
					FreeCryptoService(service);
				}

				//Проверка хэша подписи.
				IEnumerable<IReference> additionalReferences = 
					SignatureExtensions.GetAdditionalReferences(_signaturePolicy.Key, signer, !isOldHashType ? _signatureCollection : _badSignatureCollection);


				string message;
				// Picks the manifest. A version 4 signature with a current hash uses _manifest, a
				// version 3 one uses _manifestLoverVer4, and any old-hash case uses the old
				// manifest.
				if (!signature.Validate(!isOldHashType ? signature.VersionNumber > 3 ? _manifest : _manifestLoverVer4 : _badManifest, 
					additionalReferences, _originalBackgroundLabelList, out message))
				{
					throw new Exception(message);
				}

				// For version 4 and up, the signed-info digests are computed again and compared
				// with those stored in the signature.
				if (signature.VersionNumber > 3 && !signature.ValidateSignedInfoReferences(PrepareSignedInfoValues(signature, _cryptoService)))
				{
					throw new Exception(string.Format(BraneDor_Core_Res.BadSignatureFile, signature.UriSign));
				}

				//Проверка и метку времени подписи.
				ICertificateInfo certificateInfo = VerifySignature(signature);

				//Подписант указанный в подписи не совпадает с тем, кто фактически поставил подпись.
				if (signature.Certificate.Serial != certificateInfo.Serial ||
					signature.Certificate.IssuerSerialNumber != certificateInfo.IssuerSerialNumber)
				{
					throw new Exception(string.Format(BraneDor_Core_Res.BadSignatureFile, signature.UriSign));
				}

				var sivr = new SignatureVerifyResult(ESignatureStatus.Ok, signature, certificateInfo, DateTime.Now, null);
				result.SignatureVerifyCollection.Add(sivr);

				// With a single signer, one good signature makes the whole document valid right
				// away.
				if (SignaturePolicy.SignerCollection.Count() == 1)
				{
					result.DocumentStatus = EDocumentLegalStatus.Valid;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteError("Validate " + ex);
				result.Exception = ex;
				result.DocumentStateException = ex.Message;
				result.DocumentStatus = isOldSignatureVersion ? EDocumentLegalStatus.Fail : EDocumentLegalStatus.None;
				var svr = new SignatureVerifyResult(isOldSignatureVersion ? ESignatureStatus.Fail : ESignatureStatus.Exception,
					signature,
					null, DateTime.Now, ex);
				result.SignatureVerifyCollection.Add(svr);
			}
			// The per-signer result is also stored as LegalStatus; Validate() overwrites it at the
			// end.
			LegalStatus = result.DocumentStatus;
			SignatureValidatedEvent(new SignatureEventArgs(signer, signature, result));
			return result;
		}

		protected bool CheckTextLabel(List<XDocument> items, ICryptoService service)
		{
			// With no visible PDF labels in the policy, the document must have no label-list
			// files: any file gives false, and none gives true.
			if (!SignaturePolicy.LabelCollection.Any(o => o.Type == ESignatureLabelType.Pdf && o.Visible)
				&& !items.IsNullOrEmpty())
			{
				return false;
			}
			if (!SignaturePolicy.LabelCollection.Any(o => o.Type == ESignatureLabelType.Pdf && o.Visible)
				&& items.IsNullOrEmpty())
			{
				return true;
			}

			//Если существует файл меток более чем 
			if (items.Count > 1)
			{
				return false;
			}
			XDocument sourceDoc = GetLabelCollection(service);
			XDocument itemsDoc = items.FirstOrDefault();

			//Разное количество меток.
			if (sourceDoc.Root.Elements().Count() != itemsDoc.Root.Elements().Count())
			{
				return false;
			}
			foreach (XElement element in itemsDoc.Root.Elements())
			{
				if (!element.Elements().IsNullOrEmpty())
				{
					return false;
				}

				XElement x = sourceDoc.Root.Elements().FirstOrDefault(o => o.Name == element.Name);
				if (x == null || x.Value != element.Value)
				{
					return false;
				}
			}
			return true;
		}

		private static Dictionary<string, byte[]> PrepareSignedInfoValues(ISignature signature, ICryptoService service)
		{
			// Each signed-info part is hashed separately and stored under its key.
			// PrepareSignature stores these digests, and Validate compares them.
			var values = signature.GetSignedInfoXmlCollection();
			var result = new Dictionary<string, byte[]>();
			foreach (var item in values)
			{
				result[item.Key] = service.HashData(item.Value, false, null);
			}
			return result;
		}

		/// <summary>
		/// Подготовка подписи.
		/// </summary>
		/// <param name="certificateInfo">Информация о сертификате.</param>
		/// <param name="signer">Данные подписанта.</param>
		/// <param name="service">Сервис подписи.</param>
		/// <param name="commitment">заявленное устройство</param>
		/// <param name="comment">Комментарий</param>
		/// <param name="signatureParameters">Параметры подписи.</param>
		/// <returns>Returns a Signature.</returns>
		private ISignature PrepareSignature(ICertificateInfo certificateInfo, ISigner signer, ICryptoService service, ICommitment commitment, string comment, ISignatureParameters signatureParameters)
		{
			//добавить расширение с бэкграунд, если нужно
			//и сначала прогнать подпись и хэш расширения занести в подписанные объекты
			Dictionary<string, byte[]> backGroundList;
			// Background image hashes are written only before the first signature, so later
			// signers sign over the same stored values.
			if (!SignatureCollection.Any())
			{
				backGroundList = GetBackgroundImageCollection();
				if (backGroundList.Any())
				{
					SetLabelsBackgroundImageHash(service, backGroundList);
				}
			}
			if (_manifest.References.IsNullOrEmpty())
			{
				GetManifest(service);
			}

			ISignature signature = SignatureFactory.NewInstance();
			IManifest m = ManifestFactory.NewInstance();
			// The signature gets its own manifest filled with the document manifest's references,
			// not the shared manifest object.
			m.AddRangeReference(_manifest.References, true);
			//Заполнение информацию о подписанте.
			signature.Feel(
				certificateInfo,
				signer.Id,
				SignaturePolicy.Id.ToString(),
				_signaturePolicy.Value.DigestValue,
				m,
				commitment.Text,
				comment,
				signatureParameters);

			// An empty value stands in until the caller signs XmlToSign and sets the real
			// SignatureValue.
			signature.SignatureValue = new byte[0];
			signature.SignedInfoAddDigestValue(
				PrepareSignedInfoValues(signature, service));

			return signature;
		}

		/// <summary>
		/// Проверяет подпись документов на соответствие схеме.
		/// </summary>
		private void ValidateSignaturesByXsdSchema()
		{
			Dictionary<Uri, XmlDocument> items = GetSignaturesXml();
			StringBuilder temp = null;
			foreach (var item in items)
			{
				try
				{
					// The version comes from the Version attribute on the first grandchild of the
					// Object element with Id idOfficeObject. It defaults to 1 when the attribute
					// is absent.
					XmlNode node = item.Value.GetElementsByTagName("Object")
						.Cast<XmlNode>().FirstOrDefault(o => o.Attributes.Cast<XmlAttribute>()
							.Any(a => a.Name == "Id" && a.Value == "idOfficeObject"));
					XmlAttribute attr = node.FirstChild.FirstChild.Attributes.Cast<XmlAttribute>()
							.FirstOrDefault(o => o.Name == "Version");
					int ver = 1;
					if (attr != null)
					{
						// Keeps the major part before the first dot, so "4.1" gives 4 and the
						// version 4 schema set. Any exception here, including a missing Object
						// node or a Version without a dot, marks this file as bad.
						string s = attr.Value.Remove(attr.Value.IndexOf('.'));
						int.TryParse(s, out ver);
					}
					item.Value.Schemas.Add(ver > 3 ? SignatureSchemaSetVer4 : SignatureSchemaSet);
					item.Value.Validate(OnValidationErrorOccurs);
				}
				catch (Exception ex)
				{
					Logger.WriteError("Validate " + ex);
					if (temp == null)
					{
						temp = new StringBuilder();
					}
					temp.AppendLine(string.Format(BraneDor_Core_Res.BadSignatureFile, item.Key));
				}
			}
			// All bad files are reported together in one exception, one line each.
			if (temp != null)
			{
				throw new Exception(temp.ToString());
			}
		}

		/// <summary>
		/// Возвращает схему xsd для проверки документа.
		/// </summary>
		private static XmlSchemaSet GetXsdSchemaSet(bool newShema)
		{
			var schemaSet = new XmlSchemaSet();
			// Only the first schema differs between the two sets; the other three are shared.
			AddXmlShema(schemaSet, newShema ? BraneDor_Core_Res.SignatureVer4_1 : BraneDor_Core_Res.Signature1);
			AddXmlShema(schemaSet, BraneDor_Core_Res.Signature2);
			AddXmlShema(schemaSet, BraneDor_Core_Res.Signature3);
			AddXmlShema(schemaSet, BraneDor_Core_Res.Signature4);
			schemaSet.Compile();
			return schemaSet;
		}

		private static void AddXmlShema(XmlSchemaSet schemaSet, string xsd)
		{
			using (var textReader = new MemoryStream(xsd.Utf8GetBytes()))
			{
				XmlSchema schema = XmlSchema.Read(textReader, OnValidationErrorOccurs);
				schemaSet.Add(schema);
			}
		}

		/// <summary>
		/// Если при проверке xsd возникает ошибка, кидаем исключение.
		/// </summary>
		private static void OnValidationErrorOccurs(object sender, ValidationEventArgs e)
		{
			// Only XmlSchemaValidationException is rethrown. Events carrying other exception
			// types, such as schema reading errors, return without effect.
			var exc = e.Exception as XmlSchemaValidationException;
			if (exc == null)
			{
				return;
			}
			throw exc;
		}

		protected bool ValidateSignatureVersion(ISignature signature)
		{
			//Нельзя проверять подпись с версией выше текущей.
			if (signature.GetNumberVersion() > CurrentSignatureVersion)
			{
				// Returns true or throws; Validate relies on this to tell a failed version check
				// from later failures.
				throw new Exception(IBraneDor_Res.Error_CurrSignature_Version);
			}
			return true;
		}

		/// <summary>
		/// Возвращает время штампа.
		/// </summary>
		/// <param name="signature">
		/// The signature.
		/// </param>
		/// <param name="xmlToSign">xml информация о подписи</param>
		/// <param name="service">
		/// The service.
		/// </param>
		/// <returns>
		/// Временная метка.
		/// </returns>
		private static DateTime GetTimeStamp(ISignature signature, string xmlToSign, ICryptoService service)
		{
			try
			{
				// First reads the time stamp from the signature value alone. Any exception falls
				// back to reading it with the signed text.
				return service.GetStampTime(signature.SignatureValue);
			}
			catch
			{
				return service.GetStampTime(xmlToSign, signature.SignatureValue);
			}
		}

		private static XDocument GetLabelCollection(IEnumerable<string> labelNames)
		{
			// Builds a SignerList root with one empty child element per label name.
			var xDoc = new XDocument(new XDeclaration("1.0", "utf-8", null), new XElement("SignerList"));
			AddLabelCollection(xDoc, labelNames);
			return xDoc;
		}

		private static void AddLabelCollection(XDocument xDoc, IEnumerable<string> labelNames)
		{
			xDoc.Root.Add(labelNames.Select(o => new XElement(o)));
		}

		/// <summary>
		/// Возвращает коллекцию текста меток.
		/// </summary>
		protected XDocument GetLabelCollection(ICryptoService service)
		{
			XDocument xDoc = GetLabelCollection(new List<string>());
			if (_signaturePolicy.Key == null)
			{
				return xDoc;
			}
			ICommitment commitment = null;
			ICertificateInfo certInfo = null;
			// Visits every signer. Signed signers also get their commitment, certificate and time
			// stamp recovered from the signature to fill the templates.
			foreach (ISigner signer in _signaturePolicy.Key.SignerCollection)
			{
				commitment = null;
				certInfo = null;
				
				ISignature signature = GetSignature(signer);
				if (signature != null)
				{
					commitment = signer.CommitmentCollection.FirstOrDefault(o => o.Text == signature.Commitment);
					certInfo = service.GetCertificateFromSignature(signature.SignatureValue);
					certInfo.TimeStamp = GetTimeStamp(signature, signature.XmlToSign(), service);
				}

				foreach (ISignatureLabel label in signer.LabelCollection.Where(o => o.Type == ESignatureLabelType.Pdf && o.Visible))
				{
					var items = new List<string>();
					// A label without lines gives one element named after the label; otherwise
					// there is one element per line.
					if (!label.Lines.Any())
					{
						items.Add(label.GetListName(signer.Id));
					}
					else
					{
						items.AddRange(label.Lines.Select(o => label.GetListName(signer.Id, o.Name)));
					}
					AddLabelCollection(xDoc, items);
					if (signature != null)
					{
						AddLabels(xDoc, label, certInfo, signer, commitment, signature.Comments);
					}
				}
			}
			return xDoc;
		}

		private static void AddLabels(XDocument xDoc, ISignatureLabel label, ICertificateInfo certificateInfo,
			ISigner signer, ICommitment commitment, string comment)
		{
			var bodies = new List<Tuple<string, string>>();
			// The body template is used only when it is non-blank. Lines with no template produce
			// empty values.
			if (label.Body != null && !label.Body.Template.IsNullOrWhiteSpace())
			{
				bodies.Add(new Tuple<string, string>(label.GetListName(signer.Id), label.Body.Template));
			}
			label.Lines.ToList().ForEach(o =>
				bodies.Add(new Tuple<string, string>(label.GetListName(signer.Id, o.Name), !o.Template.IsNullOrEmpty() ? o.Template : string.Empty)));
			bodies.ForEach(o =>
				{
					XElement element = xDoc.Root.Element(o.Item1);
					if (element == null)
					{
						// Names with no element in the list are skipped, so the body entry is
						// ignored for labels that have lines.
						return;
					}
					element.Value = FillTemplate(o.Item2, certificateInfo, signer, commitment, comment);
				});
		}

		public static string FillTemplate(string template, ICertificateInfo certificateInfo, ISigner signer,
			ICommitment commitment, string comment)
		{
			var sbTempl = new StringBuilder();
			int iCnt, iPos = 0;
			while (true)
			{
				// Placeholders have the form %%name%%, and the name is parsed without regard to
				// case. A recognised name whose value is missing becomes an empty string, and an
				// unparsed name is removed.
				iCnt = template.IndexOf("%%", iPos, StringComparison.Ordinal);
				if (iCnt < 0)
				{
					sbTempl.Append(template.Substring(iPos));
					break;
				}
				int findingPoint = template.IndexOf("%%", iCnt + 2, StringComparison.Ordinal);
				string fillData = null;
				// With no closing %%, fillData stays null and only text up to and including the
				// first % is copied. For example, "50%% off" comes out unchanged.
				if (findingPoint > 0)
				{
					var name = template.Substring(iCnt + 2, findingPoint - iCnt - 2).ToLowerInvariant();
					fillData = string.Empty;
					SignatureLabelReplace slr;
					if (Enum.TryParse(name, true, out slr))
					{
						switch (slr)
						{
							case SignatureLabelReplace.CommitmentName:
								fillData = commitment != null
											   ? commitment.Text ?? string.Empty
											   : string.Empty;
								break;
							case SignatureLabelReplace.CommitmentSemantic:
								fillData = commitment != null
											? commitment.Semantic ?? string.Empty
											: string.Empty;
								break;
							case SignatureLabelReplace.CommitmentEmail:
								fillData = commitment != null
											? commitment.Email ?? string.Empty
											: string.Empty;
								break;
							case SignatureLabelReplace.CommonName:
								fillData = certificateInfo != null
											   ? certificateInfo.CommonName ?? string.Empty
											   : string.Empty;
								break;
							case SignatureLabelReplace.OrgName:
								fillData = certificateInfo != null
											   ? certificateInfo.OrgName.RemoveQuotes() ?? string.Empty
											   : string.Empty;
								break;
							case SignatureLabelReplace.OrgUnitName:
								fillData = certificateInfo != null
											   ? certificateInfo.OrgUnitName.RemoveQuotes() ?? string.Empty
											   : string.Empty;
								break;
							case SignatureLabelReplace.Drfo:
								fillData = certificateInfo != null ? certificateInfo.DrfoCode ?? string.Empty : string.Empty;
								break;
							case SignatureLabelReplace.Edrpou:
								fillData = certificateInfo != null
											   ? certificateInfo.EdrpouCode ?? string.Empty
											   : string.Empty;
								break;
							case SignatureLabelReplace.Serial:
								fillData = certificateInfo != null ? certificateInfo.Serial ?? string.Empty : string.Empty;
								break;
							case SignatureLabelReplace.Timestamp:
								// Both time stamp placeholders use a fixed day.month.year format,
								// not the current culture.
								fillData = certificateInfo != null ? certificateInfo.TimeStamp.ToString("dd.MM.yyyy HH:mm:ss") : string.Empty;
								break;
							case SignatureLabelReplace.Address:
								fillData = certificateInfo != null
											   ? certificateInfo.Address ?? string.Empty
											   : string.Empty;
								break;
							case SignatureLabelReplace.IssuerCommonName:
								fillData = certificateInfo != null
											   ? certificateInfo.IssuerCommonName.RemoveQuotes() ?? string.Empty
											   : string.Empty;
								break;
							case SignatureLabelReplace.Phone:
								fillData = certificateInfo != null
											   ? certificateInfo.Phone ?? string.Empty
											   : string.Empty;
								break;
							case SignatureLabelReplace.GroupName:
								fillData = signer != null ? signer.GroupName ?? string.Empty : string.Empty;
								break;
							case SignatureLabelReplace.Comments:
								fillData = comment.IsNullOrEmpty() ? string.Empty : WebUtility.HtmlDecode(comment);
								break;
							case SignatureLabelReplace.Title:
								fillData = certificateInfo != null
											   ? certificateInfo.Title ?? string.Empty
											   : string.Empty;
								break;
							case SignatureLabelReplace.TimeStampDate:
								fillData = certificateInfo == null
											   ? string.Empty
											   : certificateInfo.TimeStamp.ToString("dd.MM.yyyy");
								break;
							case SignatureLabelReplace.AutoSinger:
								{
									if (certificateInfo == null)
									{
										fillData = string.Empty;
										break;
									}
									var edrpou = certificateInfo.EdrpouCode ?? string.Empty;
									var drfo = certificateInfo.DrfoCode ?? string.Empty;
									string commonName = (certificateInfo.CommonName ?? string.Empty).Trim();
									string organization = (certificateInfo.OrgName.RemoveQuotes() ?? string.Empty).Trim();
									string title = (certificateInfo.Title.RemoveQuotes() ?? string.Empty).Trim();

									// The result depends on the certificate. An empty EDRPOU gives
									// the common name, and a seal gives the organisation.
									// Otherwise the common name, title and organisation are
									// combined, or title plus organisation when the common name
									// equals it. For example, "A", "Director" and "Org" give "A,
									// Director Org"; with an empty title, "A Org".
									if (edrpou.IsNullOrEmpty())
									{
										fillData = commonName;
									}
									else if (certificateInfo.IsSeal)
									{
										fillData = organization;
									}
									else if (!edrpou.IsNullOrEmpty() && !char.IsLetter(edrpou[0]) && edrpou.Length != 10)
									{
										//Обычный юр. лицо
										if (commonName == organization)
										{
											fillData = string.Format("{0} {1}", title, organization).Trim();
										}
										else
										{
											fillData = string.Format("{0}, {1}", commonName, title).Trim().Trim(',');
											fillData = string.Format("{0} {1}", fillData, organization).Trim();
										}
									}
									else
									{
										//ФОП
										if (edrpou.Trim() == drfo.Trim())
										{
											fillData = !organization.IsNullOrEmpty() ? organization : commonName;
										}
										else if (commonName == organization)
										{
											fillData = string.Format("{0} {1}", title, organization).Trim();
										}
										else
										{
											fillData = string.Format("{0}, {1}", commonName, title).Trim().Trim(',');
											fillData = string.Format("{0} {1}", fillData, organization).Trim();
										}
									}
								}
								break;
						}
					}
				}
				if (fillData == null)
				{
					// Copies one character and moves on by one, so scanning resumes at the second
					// % of an unclosed pair.
					sbTempl.Append(template.Substring(iPos, iCnt - iPos + 1));
					iPos = iCnt + 1;
				}
				else
				{
					sbTempl.Append(template.Substring(iPos, iCnt - iPos));
					sbTempl.Append(fillData);
					iPos = findingPoint + 2;
				}
			}
			return sbTempl.ToString();
		}

		protected void InitCryptoService()
		{
			_cryptoService = CryptoFactory.NewInstance();
		}

		private void SetCryptoService(Guid cryptoServiceId)
		{
			// The factory receives the current service together with the requested id, and its
			// result becomes the new current service.
			_cryptoService = CryptoFactory.NewInstance(_cryptoService, cryptoServiceId);
		}

		protected void FreeCryptoService(ICryptoService service)
		{
			// The current service is never queued, so in non-packet mode freeing does nothing.
			if (service == null || service == _cryptoService)
			{
				return;
			}
			lock (Queue)
			{
				Queue.Enqueue(service);
			}
		}

		protected ICryptoService GetCryptoService()
		{
			if (!_packetMode)
			{
				return _cryptoService;
			}
			// Count is read without the lock and checked again inside it, so a queue emptied in
			// between falls through to creating a new instance.
			if (Queue.Count > 0)
			{
				lock (Queue)
				{
					if (Queue.Count > 0)
					{
						return Queue.Dequeue();
					}
				}
			}
			return _cryptoService.NewInstance();
		}

		/// <summary>
		/// Защитить документ от изменений.
		/// </summary>
		/// <returns>If success protected - <c>true</c>; otherwise, <c>false</c>.</returns>
		public bool Protect()
		{
			// Nothing is done and true is returned when the document cannot be protected, is
			// already signed or is already protected by this method.
			if (!IsProtectable)
			{
				return true;
			}
			if (SignatureCollection.Any())
			{
				return true;
			}
			EProtectStatus protectStatus = IsProtected;
			switch (protectStatus)
			{
				case EProtectStatus.Protect:
					return true;
				case EProtectStatus.SignatureProtect:
					return false;
				default:
					MarkAsFinal(false);
					// The flag is set and written before Protect, so IsProtected later reports
					// Protect rather than SignatureProtect.
					Configuration.IsProtected = true;
					SetConfig(Configuration);
					Protect(ProtectPassword);
					Save();
					return true;
			}
		}

		/// <summary>
		/// Выполняет снятие защиты от изменения, если она есть
		/// </summary>
		/// <returns>If success proitect - <c>true</c>; otherwise, <c>false</c>.</returns>
		public bool UnProtect()
		{
			if (!IsProtectable)
			{
				return true;
			}
			EProtectStatus protectStatus = IsProtected;
			if (protectStatus == EProtectStatus.SignatureProtect)
			{
				return false;
			}
			// A document that is neither final nor protected needs no change.
			if (!IsFinal && protectStatus == EProtectStatus.None)
			{
				return true;
			}

			bool isFinal = IsFinal;
			if (IsFinal)
			{
				MarkAsFinal(false);
			}

			// When there is no protection, only the final mark had to be removed, which counts as
			// success.
			bool isSuccess = protectStatus == EProtectStatus.None || UnProtect(ProtectPassword);

			//Снятие финальности с документа.
			if (!isSuccess)
			{
				// On failure the final mark removed above is restored and saved.
				if (isFinal)
				{
					MarkAsFinal(true);
					Save();
				}
				return false;
			}
			//Необходимо удалить все подписи.
			bool isNeedRemoveAllSignature = SignatureCollection.Any() && protectStatus == EProtectStatus.Protect;
			Configuration.IsProtected = false;
			if (isNeedRemoveAllSignature)
			{
				ClearSignatureCollection();
				UnProtect(ProtectPassword);
			}
			SetConfig(Configuration);
			// Saved only if the file already exists on disk.
			if (File.Exists)
			{
				Save();
			}
			return true;
		}

		/// <summary>
		/// Сохранить как.
		/// </summary>
		/// <returns>Succes-<c>true</c>; not success-<c>false</c>.</returns>
		public virtual bool SaveAs()
		{
			// The base class does not support saving under another name; subclasses may override
			// this.
			return false;
		}
	}
}
