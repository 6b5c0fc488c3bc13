/*
 * Builds, reads and reshapes an XML-DSig signature on top of the framework signature class,
 * keeping its custom data as DataObjects in ObjectList. The "idPackageObject" object holds the
 * Manifest and SignatureProperties, "idOfficeObject" holds the SignatureInfo, and an unnamed
 * object holds the QualifyingProperties. Each setter removes the old object and builds a
 * replacement, copying over the sibling nodes it keeps. Feel fills a new signature with empty
 * digests. GetSignedInfoXmlCollection then yields the XML of each referenced object for hashing,
 * SignedInfoAddDigestValue stores the digests, and XmlToSign extracts the text that gets signed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using BraneDor.Certificate;
using BraneDor.Core;
using XmlKeyInfo = System.Security.Cryptography.Xml.KeyInfo;
using XmlReference = System.Security.Cryptography.Xml.Reference;
using XmlSignature = System.Security.Cryptography.Xml.Signature;
using XmlSignedInfo = System.Security.Cryptography.Xml.SignedInfo;

namespace BraneDor.Signature
{
	/// <summary>
	/// The ISignature members read and write the XML held in the base class's SignedInfo, KeyInfo
	/// and ObjectList, so no separate copy of the signature's state has to be kept in step.
	/// </summary>
	public class SignatureA : XmlSignature, ISignature
	{
		#region Private static properties

		/// <summary>
		/// XML-DSig namespace given to every element this class builds, apart from those in the
		/// extension namespaces declared locally in the setters.
		/// </summary>
		private static readonly XNamespace DefaultNs = "http://www.w3.org/2000/09/xmldsig#";

		#endregion

		#region Private non static properties

		/// <summary>
		/// Wrapper exposed through KeyInfo, whose KeyInfos are copied to and from base.KeyInfo on
		/// each access.
		/// </summary>
		private IKeyInfo _keyInfo = new KeyInfoA();

		#endregion

		#region Public constructors

		/// <summary>
		/// Empty SignedInfo and KeyInfo let references and certificates be added before any LoadXml
		/// call.
		/// </summary>
		public SignatureA()
		{
			this.SignedInfo = new XmlSignedInfo();
			base.KeyInfo = new XmlKeyInfo();
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Reads and writes through SignatureInfo, so it depends on an "idOfficeObject" being
		/// present.
		/// </summary>
		public string Version
		{
			get => this.SignatureInfo.Version;
			set => this.SignatureInfo.Version = value;
		}

		public int VersionNumber
		{
			// The version must contain a dot: "3.0" loses everything from index 1 on, giving "3",
			// which parses to 3.
			get
			{
				var prefix = this.SignatureInfo.Version.Remove(this.SignatureInfo.Version.IndexOf('.'));
				var versionNumber = int.Parse(prefix);

				return versionNumber;
			}
			// The setter writes a major version only, so 4 is stored as "4.0".
			set => this.SignatureInfo.Version = string.Format("{0}.0", value);
		}

		public int CurrentVersion => new SignatureInfo().GetSignatureVersion();

		public IKeyInfo KeyInfo
		{
			get
			{
				// Refreshes the wrapper from base.KeyInfo first, so data loaded by LoadXml shows
				// up through it.
				this._keyInfo.KeyInfos = base.KeyInfo;

				return this._keyInfo;
			}
			set
			{
				this._keyInfo = value;

				base.KeyInfo = value.KeyInfos;
			}
		}

		public ICertificateInfo Certificate
		{
			get => this.KeyInfo.Certificate;
			set
			{
				// The certificate goes into the wrapper, whose KeyInfos then replace base.KeyInfo
				// so the serialized signature carries it.
				this._keyInfo.Certificate = value;

				base.KeyInfo = this._keyInfo.KeyInfos;
			}
		}

		public IManifest Manifest
		{
			get
			{
				var dataObject = this.ObjectList.GetDataObject("idPackageObject");
				if (dataObject == null)
				{
					return null;
				}

				var manifest = dataObject.GetXmlNode("Manifest");
				if (manifest != null)
				{
					return new Manifest(manifest);
				}

				return null;
			}
			// With a null value or one without references, an existing Manifest is stripped and
			// the object rebuilt; a non-null empty value with no existing Manifest still writes an
			// empty Manifest element.
			set
			{
				var doc = new XmlDocument();
				var xdoc = new XDocument(
					new XDeclaration("1.0", "utf-8", string.Empty),
					new XElement(
						DefaultNs + "Object",
						new XAttribute("Id", "idPackageObject")));

				var childsObj = new List<XmlNode>();
				XmlNode manifest = null;

				var dataObject = this.ObjectList.GetDataObject("idPackageObject");
				if (dataObject != null)
				{
					manifest = dataObject.GetXmlNode("Manifest");
				}
				if (value == null || value.References.IsNullOrEmpty())
				{
					if (manifest != null)
					{
						// Keeps every node of the old object except the Manifest, so that
						// SignatureProperties and other siblings survive the rebuild.
						childsObj.AddRange(dataObject.Data.Cast<XmlNode>().ToList().Where(n => n != manifest).ToList());
						this.ObjectList.Remove(dataObject);
						this.AddXElements(xdoc, childsObj);

						doc.Load(xdoc.CreateReader());
						var obj = new DataObject();
						obj.LoadXml(doc.DocumentElement);
						// The rebuilt object goes back at index 0, so the package object stays
						// first in ObjectList.
						this.ObjectList.Insert(0, obj);

						return;
					}
					if (value == null)
					{
						return;
					}
				}

				var xml = new XElement(DefaultNs + "Manifest");
				foreach (var reference in value.References)
				{
					var element = new XElement(
						DefaultNs + "Reference",
						new XAttribute("URI", reference.Uri),
						new XElement(DefaultNs + "DigestMethod", new XAttribute("Algorithm", reference.DigestMethod)),
						new XElement(DefaultNs + "DigestValue", reference.DigestValue));

					xml.Add(element);
				}
				// The Manifest is added to the root before the copied siblings, so it comes first
				// inside the object.
				xdoc.Root.Add(xml);
				if (dataObject != null)
				{
					childsObj.AddRange(dataObject.Data.Cast<XmlNode>().ToList().Where(n => n != manifest).ToList());
					this.ObjectList.Remove(dataObject);
				}

				this.AddXElements(xdoc, childsObj);

				doc.Load(xdoc.CreateReader());
				var obj2 = new DataObject();
				obj2.LoadXml(doc.DocumentElement);
				this.ObjectList.Insert(0, obj2);
			}
		}

		public ISignatureProperty SignatureProperty
		{
			get
			{
				var dataObject = this.ObjectList.GetDataObject("idPackageObject");
				if (dataObject == null)
				{
					return null;
				}

				var property = dataObject.GetXmlNode("SignatureProperties");
				if (property != null)
				{
					return new SignatureProperty(property);
				}

				return null;
			}
			// A null value removes an existing SignatureProperties; otherwise the siblings are
			// kept and a fresh SignatureProperties is appended after them.
			set
			{
				var doc = new XmlDocument();
				XNamespace ns = "http://schemas.openxmlformats.org/package/2006/digital-signature";
				var xdoc = new XDocument(
					new XDeclaration("1.0", "utf-8", string.Empty),
					new XElement(
						DefaultNs + "Object",
						new XAttribute("Id", "idPackageObject")));

				var childsObj = new List<XmlNode>();
				XmlNode signatureProperty = null;

				var dataObject = this.ObjectList.GetDataObject("idPackageObject");
				if (dataObject != null)
				{
					signatureProperty = dataObject.GetXmlNode("SignatureProperties");
				}
				if (value == null && signatureProperty != null)
				{
					childsObj.AddRange(dataObject.Data.Cast<XmlNode>().ToList().Where(n => n != signatureProperty).ToList());
					this.ObjectList.Remove(dataObject);

					this.AddXElements(xdoc, childsObj);

					doc.Load(xdoc.CreateReader());
					var obj = new DataObject();
					obj.LoadXml(doc.DocumentElement);
					this.ObjectList.Insert(0, obj);

					return;
				}
				if (value == null)
				{
					return;
				}
				if (dataObject != null)
				{
					childsObj.AddRange(dataObject.Data.Cast<XmlNode>().ToList().Where(n => n != signatureProperty).ToList());
					this.ObjectList.Remove(dataObject);
				}

				this.AddXElements(xdoc, childsObj);

				// SignatureTime is written in UTC round-trip ("o") form, and the mdssi prefix is
				// declared on that element for its namespace.
				var xml =
					new XElement(
						DefaultNs + "SignatureProperties",
						new XElement(
							DefaultNs + "SignatureProperty",
							new XAttribute("Id", value.Id),
							new XAttribute("Target", value.Target),
							new XElement(
								ns + "SignatureTime",
								new XAttribute(XNamespace.Xmlns + "mdssi", ns),
								new XElement(ns + "Format", value.TimeFormat),
								new XElement(ns + "Value", value.SignatureTime.ToUniversalTime().ToString("o")))),
						new XElement(DefaultNs + "SignaturePolicyIdentifier", value.SignaturePolicyIdentifier),
						new XElement(DefaultNs + "SignaturePolicyHash", value.SignaturePolicyHash),
						new XElement(DefaultNs + "SignerPolicyId", value.SignerPolicyId),
						new XElement(DefaultNs + "SignaturePolicyCommitment", value.SignaturePolicyCommitment));
				xdoc.Root.Add(xml);

				doc.Load(xdoc.CreateReader());
				var obj2 = new DataObject();
				obj2.LoadXml(doc.DocumentElement);
				this.ObjectList.Insert(0, obj2);
			}
		}

		public ISignatureInfo SignatureInfo
		{
			// Gives null when the object or its SignatureProperties is missing, and an empty
			// SignatureInfo when SignatureProperties has no SignatureProperty child.
			get
			{
				var dataObject = this.ObjectList.GetDataObject("idOfficeObject");
				if (dataObject == null)
				{
					return null;
				}

				var signatureProperties = dataObject.GetXmlNode("SignatureProperties");
				if (signatureProperties == null)
				{
					return null;
				}

				var property = signatureProperties.GetChildNode("SignatureProperty");
				if (property != null)
				{
					return new SignatureInfo(property);
				}

				return new SignatureInfo();
			}
			set
			{
				// The old object is removed before the null check, so assigning null deletes it.
				var dataObject = this.ObjectList.GetDataObject("idOfficeObject");
				if (dataObject != null)
				{
					this.ObjectList.Remove(dataObject);
				}
				if (value == null)
				{
					return;
				}

				var doc = new XmlDocument();
				XNamespace ns = "http://schemas.microsoft.com/office/2006/digsig";
				var xdoc = new XDocument(
					new XDeclaration("1.0", "utf-8", string.Empty),
					new XElement(
					DefaultNs + "DocElements",
						new XElement(
							DefaultNs + "SignatureProperties",
							new XElement(
								DefaultNs + "SignatureProperty",
								new XAttribute("Id", value.Id),
								new XAttribute("Version", value.Version),
								new XAttribute("Target", value.Target),
								new XElement(ns + "SignatureInfoV1",
									new XElement(ns + "SetupID", value.SetupID),
									new XElement(ns + "SignatureText", value.SignatureText),
									new XElement(ns + "SignatureImage", value.SignatureImage),
									new XElement(ns + "SignatureComments", value.SignatureComments),
									new XElement(ns + "WindowsVersion", value.WindowsVersion),
									new XElement(ns + "OfficeVersion", value.OfficeVersion),
									new XElement(ns + "ApplicationVersion", value.ApplicationVersion),
									new XElement(ns + "Monitors", value.Monitors),
									new XElement(ns + "HorizontalResolution", value.HorizontalResolution),
									new XElement(ns + "VerticalResolution", value.VerticalResolution),
									new XElement(ns + "ColorDepth", value.ColorDepth),
									new XElement(ns + "SignatureProviderId", value.SignatureProviderId),
									new XElement(ns + "SignatureProviderUrl", value.SignatureProviderUrl),
									new XElement(ns + "SignatureProviderDetails", value.SignatureProviderDetails),
									new XElement(ns + "ManifestHashAlgorithm", value.ManifestHashAlgorithm),
									new XElement(ns + "SignatureType", value.SignatureType))))));
				doc.Load(xdoc.CreateReader());
				// Only the children of the DocElements wrapper become the object's data; the
				// wrapper itself serves as a parse root for the XDocument.
				var obj = new DataObject
				{
					Id = "idOfficeObject",
					Data = doc.DocumentElement.ChildNodes
				};
				var dataObjectManifest = this.ObjectList.GetDataObject("idPackageObject");
				var index = -1;
				if (dataObjectManifest != null)
				{
					index = this.ObjectList.IndexOf(dataObjectManifest);
				}

				// Puts the office object just after the package object: at index 0 the insert
				// lands at 1, and with no package object -1 is incremented to 0.
				this.ObjectList.Insert(++index, obj);
			}
		}

		public IQualifyingProperty QualifyingProperties
		{
			get
			{
				// The lookup uses the prefixed name "xd:QualifyingProperties", which matches
				// because the setter declares the xd prefix for the ETSI namespace.
				var dataObject = this.ObjectList.GetDataObjectByXmlNode("xd:QualifyingProperties");
				if (dataObject == null)
				{
					return null;
				}

				var qualifying = dataObject.GetXmlNode("xd:QualifyingProperties");
				if (qualifying != null)
				{
					return new QualifyingProperty(qualifying);
				}

				return null;
			}
			set
			{
				var dataObject = this.ObjectList.GetDataObjectByXmlNode("xd:QualifyingProperties");
				if (dataObject != null)
				{
					this.ObjectList.Remove(dataObject);
				}
				if (value == null)
				{
					return;
				}

				var doc = new XmlDocument();
				XNamespace ns = "http://uri.etsi.org/01903/v1.3.2#";
				var declaration = new XDeclaration("1.0", "utf-8", string.Empty);
				var xdoc = new XDocument(
					declaration,
					new XElement(
					DefaultNs + "DocElements",
						new XElement(
							ns + "QualifyingProperties",
							new XAttribute("Target", value.Target),
							new XAttribute(XNamespace.Xmlns + "xd", ns),
							new XElement(
								ns + "SignedProperties",
								new XAttribute("Id", value.Id),
								new XElement(
									ns + "SignedSignatureProperties",
									new XElement(ns + "SigningTime", value.SigningTime.ToUniversalTime().ToString("o")),
									new XElement(
										ns + "SigningCertificate",
										new XElement(
											ns + "Cert",
											new XElement(
												ns + "IssuerSerial",
												new XElement(DefaultNs + "X509IssuerName", value.CertificateIssuerName),
												new XElement(DefaultNs + "X509SerialNumber", value.CertificateSerialNumber)))))),
							new XElement(ns + "UnsignedProperties", value.UnsignedProperties))));

				doc.Load(xdoc.CreateReader());
				// This object has no Id, so it is found by element name, and Add appends it after
				// the other objects.
				var dataObjectContener = new DataObject
				{
					Data = doc.DocumentElement.ChildNodes
				};

				this.ObjectList.Add(dataObjectContener);
			}
		}

		public byte[] SignatureValue
		{
			get => base.SignatureValue;
			set => base.SignatureValue = value;
		}

		public string SignedInfoCanonicalizationMethod
		{
			get => this.SignedInfo.CanonicalizationMethod;
			set => this.SignedInfo.CanonicalizationMethod = value;
		}

		public string SignedInfoSignatureMethod
		{
			get => this.SignedInfo.SignatureMethod;
			set => this.SignedInfo.SignatureMethod = value;
		}

		/// <summary>
		/// Each call wraps the current references in a new list built from their XML.
		/// </summary>
		public IEnumerable<IReference> SignedInfoReferences => this.SignedInfo.References
		   .Cast<XmlReference>()
		   .Select(reference => new Reference(reference.GetXml()))
		   .ToList();

		#endregion

		#region ISignature implementation

		string ISignature.Id
		{
			get => this.Id;
			set => this.Id = value;
		}

		public string UriSign { get; set; }

		/// <summary>
		/// Signatures whose UriSign starts with "/BraneDorSign" are treated as the old URI form.
		/// </summary>
		public bool IsOldUri => this.UriSign.StartsWith("/BraneDorSign");

		public DateTime SignatureTime
		{
			get => this.SignatureProperty.SignatureTime;
			set => this.SignatureProperty.SignatureTime = value;
		}

		public Guid SignaturePolicyId
		{
			// The stored policy identifier must be in GUID form, or the Guid constructor throws
			// FormatException.
			get => new Guid(this.SignatureProperty.SignaturePolicyIdentifier);
			set => this.SignatureProperty.SignaturePolicyIdentifier = value.ToString();
		}

		public string SignaturePolicyHash
		{
			get => this.SignatureProperty.SignaturePolicyHash;
			set => this.SignatureProperty.SignaturePolicyHash = value;
		}

		public string Commitment
		{
			get => this.SignatureProperty.SignaturePolicyCommitment;
			set => this.SignatureProperty.SignaturePolicyCommitment = value;
		}

		public string Comments
		{
			get => this.SignatureInfo.SignatureComments;
			set => this.SignatureInfo.SignatureComments = value;
		}

		public string SignerId
		{
			get => this.SignatureProperty.SignerPolicyId;
			set => this.SignatureProperty.SignerPolicyId = value;
		}

		public string SignerName
		{
			get
			{
				// The subject name is split on ';' and the first part containing "CN=" is used;
				// "CN=Name;T=Title" gives "Name", and only the text between the first and second
				// '=' comes back.
				var values = this.KeyInfo.SubjectName.Split(';');
				var subject = values.FirstOrDefault(o => o.Contains("CN="));

				if (!string.IsNullOrEmpty(subject))
				{
					return subject
						.Split('=')[1];
				}

				return string.Empty;
			}
		}

		public string SignerPosition
		{
			get
			{
				// Takes the first part containing "T=", so the order of parts in the subject
				// decides which one matches.
				var values = this.KeyInfo.SubjectName.Split(';');
				var subject = values.FirstOrDefault(o => o.Contains("T="));

				if (!string.IsNullOrEmpty(subject))
				{
					return subject
						.Split('=')[1];
				}

				return string.Empty;
			}
		}

		public string XmlToValidate { get; private set; }

		/// <summary>
		/// Loads the XML into this instance and returns it, rather than a new object, and takes
		/// XmlToValidate from the input text as given, not from a reserialization.
		/// </summary>
		public ISignature NewInstance(string xml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			var node = doc.DocumentElement;
			this.LoadXml(node);
			this.XmlToValidate = this.GetXmlForSign(xml);

			return this;
		}

		public void SignedInfoAddReference(IReference reference)
		{
			if (reference == null)
			{
				return;
			}

			// A null DigestValue stays null; any other value is decoded from Base64 through
			// FromBase64String.
			var signatureReference = new XmlReference
			{
				Uri = reference.Uri,
				Type = reference.Type,
				DigestMethod = reference.DigestMethod,
				DigestValue = reference.DigestValue != null ? reference.DigestValue.FromBase64String() : null
			};
			// Each transform string becomes an XmlDsigEnvelopedSignatureTransform whose Algorithm
			// is set to that string, so the URI written is the one given.
			reference.Transforms
				.Select(transform => new XmlDsigEnvelopedSignatureTransform { Algorithm = transform })
				.ToList()
				.ForEach(signatureReference.AddTransform);

			this.SignedInfo.AddReference(signatureReference);
		}

		public string ToXml()
		{
			// The declaration and the element are both appended to the element's owning document,
			// so OuterXml starts with the declaration.
			var xml = this.GetXml();
			var doc = xml.OwnerDocument;
			var node = doc.CreateXmlDeclaration("1.0", "utf-8", null);
			doc.AppendChild(node);
			doc.AppendChild(xml);

			return doc.OuterXml;
		}

		public Dictionary<string, string> GetSignedInfoXmlCollection()
		{
			var ids = this.SignedInfo.References.Cast<XmlReference>()
				.Select(o => o.Uri);
			var result = new Dictionary<string, string>();

			// Keeps the text from the first "<Object" to the last "</Object>"; the Root wrapper
			// lets several Object elements parse as one document.
			var xml = GetObjectForSign(this.ToXml());
			xml = $"<Root>{xml}</Root>";
			var xDoc = XDocument.Parse(xml);

			foreach (var id in ids)
			{
				// Drops the leading '#' of the URI, so "#idSignedProperties" is matched against
				// the Id attribute value "idSignedProperties".
				var idTemp = id.Substring(1);
				var item = xDoc.Root.Descendants()
					.FirstOrDefault(o => o.Attributes()
					.Any(a => a.Name == (XName)"Id" && a.Value == idTemp));

				if (item != null)
				{
					// Climbs to the ancestor directly under Root, which is the enclosing Object.
					// An element whose Id sits on an Object itself stops at once; one with an Id
					// deeper inside, such as SignedProperties, returns its whole containing
					// Object.
					while (true)
					{
						var temp = item.Parent;
						if (temp == xDoc.Root)
						{
							break;
						}
						item = item.Parent;
					}

					// The key keeps its '#', matching the key SignedInfoAddDigestValue expects.
					result[id] = item.ToString(SaveOptions.DisableFormatting);
				}
			}

			return result;
		}

		/// <summary>
		/// Each key must equal a reference URI exactly, '#' included; keys with no matching
		/// reference are skipped.
		/// </summary>
		public void SignedInfoAddDigestValue(Dictionary<string, byte[]> value)
		{
			foreach (var hash in value)
			{
				var item = this.SignedInfo.References.Cast<XmlReference>()
					.FirstOrDefault(o => o.Uri == hash.Key);

				if (item != null)
				{
					item.DigestValue = hash.Value;
				}
			}
		}

		/// <summary>
		/// Returns true only when the counts are equal and every supplied digest is byte-equal to
		/// the one stored on the reference with the same URI.
		/// </summary>
		public bool ValidateSignedInfoReferences(Dictionary<string, byte[]> value)
		{
			var items = this.SignedInfo.References.Cast<XmlReference>();
			if (this.SignedInfo.References.Count != value.Count)
			{
				return false;
			}

			return !value.Select(hash => new
				{
					hash,
					item = items.FirstOrDefault(o => o.Uri == hash.Key)
				})
				.Where(a => !a.item.DigestValue.SequenceEqual(a.hash.Value))
				.Select(a => a.hash)
				.Any();
		}

		public byte[] ToBytes() => this.ToXml().Utf8GetBytes();

		public string XmlToSign()
		{
			// Gives an empty string when there are no objects, since nothing is there to sign.
			if (this.ObjectList == null || this.ObjectList.Count == 0)
			{
				return string.Empty;
			}

			var signature = this.GetXmlForSign(this.ToXml());
			// Caches the extracted text so that later validation compares against exactly what was
			// signed.
			this.XmlToValidate = signature;

			return signature;
		}

		/// <summary>
		/// Reaches GetSignatureVersion through the ISignature interface, which may differ from the
		/// CurrentVersion read from a fresh SignatureInfo.
		/// </summary>
		public int GetNumberVersion() => ((ISignature)this).GetSignatureVersion();

		public void Feel(
			ICertificateInfo certificateInfo,
			string signerId,
			string policyId,
			string referenceDigestValue,
			IManifest manifest,
			string commitment,
			string comment,
			ISignatureParameters signatureParameters = null)
		{
			// The time is taken once, so SigningTime and SignatureTime carry the same instant.
			var currentTime = DateTime.UtcNow;
			if (signatureParameters == null)
			{
				signatureParameters = new SignatureParameters();
			}

			this.Certificate = certificateInfo;
			this.Id = "idPackageSignature";
			this.SignedInfoCanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315";
			this.SignedInfoSignatureMethod = "http://www.w3.org/2001/04/xmldsig-more#dstu4145";

			ISignatureInfo signatureInfo = new SignatureInfo();
			signatureInfo.Id = "idOfficeV1Details";
			signatureInfo.Target = this.Id;
			signatureInfo.SetupID = string.Empty;
			signatureInfo.SignatureText = string.Empty;
			signatureInfo.SignatureImage = string.Empty;
			// The comment is escaped with SecurityElement.Escape, so characters such as '<' and
			// '&' are stored as entities.
			signatureInfo.SignatureComments = SecurityElement.Escape(comment);
			signatureInfo.WindowsVersion = signatureParameters.WindowsVersion;
			signatureInfo.OfficeVersion = signatureParameters.OfficeVersion;
			signatureInfo.ApplicationVersion = signatureParameters.ApplicationVersion;
			signatureInfo.Monitors = signatureParameters.Monitors;
			signatureInfo.HorizontalResolution = signatureParameters.HorizontalResolution;
			signatureInfo.VerticalResolution = signatureParameters.VerticalResolution;
			signatureInfo.ColorDepth = signatureParameters.ColorDepth;
			signatureInfo.SignatureProviderId = signatureParameters.SignatureProviderId;
			signatureInfo.SignatureProviderUrl = string.Empty;
			signatureInfo.SignatureProviderDetails = signatureParameters.SignatureProviderDetails;
			signatureInfo.ManifestHashAlgorithm = signatureParameters.HashManifest;
			signatureInfo.SignatureType = signatureParameters.SignatureType;
			signatureInfo.OfficeType = string.Empty;
			signatureInfo.OsType = string.Empty;
			signatureInfo.OsVersion = string.Empty;
			// The office object is set before the package object exists, so it lands at index 0
			// and is shifted to index 1 when Manifest inserts at 0.
			this.SignatureInfo = signatureInfo;

			IQualifyingProperty qualifyingProperty = new QualifyingProperty();
			qualifyingProperty.Target = $"#{this.Id}";
			qualifyingProperty.Id = "idSignedProperties";
			qualifyingProperty.SigningTime = currentTime;
			qualifyingProperty.CertificateIssuerName = certificateInfo.Issuer;
			qualifyingProperty.CertificateSerialNumber = certificateInfo.Serial;
			qualifyingProperty.UnsignedProperties = string.Empty;
			// The qualifying properties object is appended after the other objects.
			this.QualifyingProperties = qualifyingProperty;

			// The three references point at the Ids given to the objects and to SignedProperties.
			// Their digests start empty and are filled later through SignedInfoAddDigestValue.
			IReference reference = new Reference
			{
				Uri = "#idPackageObject",
				Type = "http://www.w3.org/2000/09/xmldsig#Object",
				DigestMethod = "http://www.w3.org/2001/04/xmldsig-more#gost34311",
				DigestValue = string.Empty
			};
			this.SignedInfoAddReference(reference);

			reference = new Reference
			{
				Uri = "#idOfficeObject",
				Type = "http://www.w3.org/2000/09/xmldsig#Object",
				DigestMethod = "http://www.w3.org/2001/04/xmldsig-more#gost34311",
				DigestValue = string.Empty
			};
			this.SignedInfoAddReference(reference);

			reference = new Reference
			{
				Uri = "#idSignedProperties",
				Type = "http://uri.etsi.org/01903#SignedProperties",
				DigestMethod = "http://www.w3.org/2001/04/xmldsig-more#gost34311",
				DigestValue = string.Empty
			};
			// SignedProperties gets the canonicalization URI as its single transform.
			reference.Transforms.Add(this.SignedInfoCanonicalizationMethod);
			this.SignedInfoAddReference(reference);

			// Manifest is set before SignatureProperty, so inside the package object the Manifest
			// precedes SignatureProperties.
			this.Manifest = manifest;

			ISignatureProperty signatureProperty = new SignatureProperty();
			signatureProperty.Id = "idSignatureTime";
			signatureProperty.Target = "#idPackageSignature";
			signatureProperty.TimeFormat = signatureParameters.SignatureTimeFormat;
			signatureProperty.SignatureTime = currentTime;
			// policyId must be a GUID string for SignaturePolicyId to read it back.
			signatureProperty.SignaturePolicyIdentifier = policyId;
			signatureProperty.SignaturePolicyHash = referenceDigestValue;
			signatureProperty.SignerPolicyId = signerId;
			signatureProperty.SignaturePolicyCommitment = commitment;
			this.SignatureProperty = signatureProperty;
		}

		/// <summary>
		/// Recreates each kept node as an element with the same name in the XML-DSig namespace and
		/// moves only its child elements over; the node's own attributes and text are not copied.
		/// </summary>
		private void AddXElements(XDocument xdoc, IEnumerable<XmlNode> childsObj)
		{
			foreach (var item in childsObj)
			{
				var node = new XElement(DefaultNs + item.Name);
				node.Add(XElement.Parse(item.OuterXml).Elements());
				xdoc.Root.Add(node);
			}
		}

		private string GetXmlForSign(string signature)
		{
			// Versions below 4 sign the Object span, and any version other than exactly "1.0" also
			// has " />" collapsed to "/>"; from version 4 on, the SignedInfo element is signed.
			if (this.VersionNumber < 4)
			{
				signature = GetObjectForSign(signature);
				if (this.Version != "1.0")
				{
					return signature.Replace(" />", "/>");
				}

				return signature;
			}
			var start = signature.IndexOf("<SignedInfo", StringComparison.Ordinal);
			// The 13 is the length of "</SignedInfo>": a start at 100 with the closing tag at 500
			// gives 413 characters, which ends right after the tag.
			signature = signature.Substring(start, signature.LastIndexOf("</SignedInfo>", StringComparison.Ordinal) - start + 13);

			return signature;
		}

		private static string GetObjectForSign(string signature)
		{
			var start = signature.IndexOf("<Object", StringComparison.Ordinal);
			// The 9 is the length of "</Object>", so the span runs from the first Object through
			// the end of the last one.
			signature = signature.Substring(start, signature.LastIndexOf("</Object>", StringComparison.Ordinal) - start + 9);

			return signature;
		}

		#endregion
	}
}
