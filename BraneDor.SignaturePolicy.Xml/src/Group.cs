namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// &lt;Group name sortOrder&gt;: a signer group.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class Group : IGroup
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("sortOrder")]
        public int SortOrder { get; set; }
    }
}
