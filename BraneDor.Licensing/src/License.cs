namespace BraneDor.Licensing
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// &lt;License&gt;: the licence file's content once it is verified and decrypted (LicenseHelper.Load).
    /// The dates are text, "dd.MM.yyyy HH:mm:ss" or "dd-MM-yyyy HH:mm:ss"; Type is an ELicenseType.
    /// </summary>
    [Serializable]
    [XmlRoot("License")]
    public class License
    {
        public string Id { get; set; }

        public int Type { get; set; }

        public string Publisher { get; set; }

        public string Edition { get; set; }

        public string CreationDate { get; set; }

        public string ExpirationDate { get; set; }

        public LicensePacketMode PacketMode { get; set; }

        public LicenseClient Client { get; set; }

        public LicenseSignaturePolitics SignaturePolitics { get; set; }

        public LicenseSignaturePolitics TransportPolitics { get; set; }

        public ParamItem[] ParamItems { get; set; }
    }

    /// <summary>
    /// &lt;PacketMode&gt;: the batch signing a licence allows; Type is an EPacketMode name.
    /// </summary>
    [Serializable]
    public class LicensePacketMode
    {
        public string Type { get; set; }

        public int ThreadCountLimit { get; set; }

        public int DocumentCountLimit { get; set; }
    }

    /// <summary>
    /// &lt;Client&gt;: whom the licence is for; Code is the EDRPOU, DRFO or certificate serial that
    /// the licence type names.
    /// </summary>
    [Serializable]
    public class LicenseClient
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }
    }

    /// <summary>
    /// &lt;SignaturePolitics&gt; and &lt;TransportPolitics&gt;: the policies a licence covers and the
    /// hash type of their hashes; none listed means every policy.
    /// </summary>
    [Serializable]
    public class LicenseSignaturePolitics
    {
        public string Type { get; set; }

        public LicenseSignaturePolicy[] SignaturePolicyCollection { get; set; }
    }

    /// <summary>
    /// One policy of a licence: its id, name, hash (LicenseHelper.GetHash) and the policy itself.
    /// </summary>
    [Serializable]
    public class LicenseSignaturePolicy
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Hash { get; set; }

        public global::BraneDor.SignaturePolicy.Xml.SignaturePolicy SignaturePolicy { get; set; }
    }

    /// <summary>
    /// A named value of a licence (LicenseHelper.Dictionary), such as "drfo" of a DrfoEdrpou licence.
    /// </summary>
    [Serializable]
    public class ParamItem
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
