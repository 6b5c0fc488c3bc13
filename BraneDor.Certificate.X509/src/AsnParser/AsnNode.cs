using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;

namespace BraneDor.AsnParser
{
    /// <summary>
    /// One value of the tree, as BouncyCastle reads it: a SEQUENCE or SET has its elements as
    /// children, a tagged value has its base value ([n] IMPLICIT over a SEQUENCE: the elements;
    /// [n] IMPLICIT over a primitive: its untyped contents).
    /// </summary>
    public class AsnNode
    {
        private readonly Asn1Object _value;
        private readonly bool _untyped;

        internal AsnNode(Asn1Object value, AsnNode parent, bool untyped)
        {
            _value = value;
            _untyped = untyped;
            ParentNode = parent;

            var encoded = value.GetEncoded(Asn1Encodable.Der);
            Tag = encoded[0];
            // Short-form length: one byte; long form: 0x8n and n length bytes.
            var header = encoded[1] < 0x80 ? 2 : 2 + (encoded[1] & 0x7F);
            Data = encoded.Skip(header).ToArray();

            ChildNodeList = Children(value).ToList();
        }

        private IEnumerable<AsnNode> Children(Asn1Object value)
        {
            if (value is Asn1Sequence)
                return ((Asn1Sequence)value).Cast<Asn1Encodable>().Select(o => new AsnNode(o.ToAsn1Object(), this, false));
            if (value is Asn1Set)
                return ((Asn1Set)value).Cast<Asn1Encodable>().Select(o => new AsnNode(o.ToAsn1Object(), this, false));

            var tagged = value as Asn1TaggedObject;
            if (tagged == null)
                return Enumerable.Empty<AsnNode>();

            var baseObject = tagged.GetBaseObject().ToAsn1Object();
            if (!tagged.IsExplicit() && baseObject is Asn1Sequence)
                return Children(baseObject);
            return new[] { new AsnNode(baseObject, this, !tagged.IsExplicit()) };
        }

        /// <summary>
        /// The identifier octet: 0x30 for a SEQUENCE, 0x82 for [2] IMPLICIT, and so on.
        /// </summary>
        public int Tag { get; private set; }

        /// <summary>
        /// The contents octets (without tag and length).
        /// </summary>
        public byte[] Data { get; private set; }

        public AsnNode ParentNode { get; private set; }

        public List<AsnNode> ChildNodeList { get; private set; }

        /// <summary>
        /// Text for character strings and times and for the contents under an implicit tag (such
        /// as [0] GeneralizedTime), the dotted form for an OBJECT IDENTIFIER, upper-case hex of
        /// the value for anything else (a BIT STRING without its unused-bits octet).
        /// </summary>
        public string DataString
        {
            get
            {
                if (_value is DerObjectIdentifier)
                    return ((DerObjectIdentifier)_value).Id;
                if (_value is IAsn1String && !(_value is Asn1OctetString) && !(_value is DerBitString))
                    return ((IAsn1String)_value).GetString();
                if (_untyped || _value is Asn1GeneralizedTime || _value is Asn1UtcTime)
                    return Data.Utf8GetString();
                if (_value is DerBitString)
                    return ((DerBitString)_value).GetBytes().ConvertByteTotHexStr();
                return Data.ConvertByteTotHexStr();
            }
        }

        /// <summary>
        /// Null when there is no child at index.
        /// </summary>
        public AsnNode GetChildNode(int index)
        {
            return index >= 0 && index < ChildNodeList.Count ? ChildNodeList[index] : null;
        }

        /// <summary>
        /// Follows the last child down to a value without children; a node without children
        /// gives itself.
        /// </summary>
        public AsnNode GetLastChildNode()
        {
            return ChildNodeList.Any() ? ChildNodeList.Last().GetLastChildNode() : this;
        }

        /// <summary>
        /// The first OBJECT IDENTIFIER node below this one with the value oid, or null.
        /// </summary>
        public AsnNode GetNodeByOid(string oid)
        {
            return Descendants().FirstOrDefault(o => o._value is DerObjectIdentifier && o.DataString == oid);
        }

        /// <summary>
        /// Every node below this one whose identifier octet is tag.
        /// </summary>
        public IEnumerable<AsnNode> GetNodesByTag(int tag)
        {
            return Descendants().Where(o => o.Tag == tag);
        }

        private IEnumerable<AsnNode> Descendants()
        {
            return ChildNodeList.SelectMany(o => new[] { o }.Concat(o.Descendants()));
        }
    }
}
