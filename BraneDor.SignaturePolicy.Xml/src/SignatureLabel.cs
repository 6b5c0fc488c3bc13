/*
 * Describes one signature label for XML serialization and for code that works through the
 * interfaces. Each child element is kept in one field and exposed twice: a lower-case property
 * that the serializer uses with the concrete type, and an XmlIgnore interface property that casts
 * on set. Enum attributes are written by the value's name and read through EnumNames.Read, which
 * also accepts the other names.
 */
namespace BraneDor.SignaturePolicy.Xml
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Xml.Serialization;

    /// <summary>
    /// &lt;Label id name position ...&gt;: a signature label of the policy with its &lt;Location&gt;,
    /// &lt;Background&gt;, &lt;Body&gt; and &lt;Line&gt;s.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class SignatureLabel : ISignatureLabel
    {
        /// <summary>
        /// Readonly: the lines setter refills this list instead of replacing it, so Lines keeps
        /// returning the same list.
        /// </summary>
        private readonly List<SignatureLabelLine> linesField = new List<SignatureLabelLine>();

        private SignatureLabelLocation locationField = new SignatureLabelLocation();

        private SignatureLabelBackground backgroundField = new SignatureLabelBackground();

        private SignatureLabelBlock bodyField = new SignatureLabelBlock();

        /// <summary>
        /// Visible starts true to match DefaultValue(true). The serializer omits the attribute when
        /// it is true, so a missing attribute reads back as true.
        /// </summary>
        public SignatureLabel()
        {
            Visible = true;
        }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("visible"), DefaultValue(true)]
        public bool Visible { get; set; }

        [XmlAttribute("form")]
        public ESignatureLabelForm Form { get; set; }

        [XmlIgnore]
        public ESignatureLabelSheet Sheet { get; set; }

        [XmlAttribute("sheet")]
        public string SheetName
        {
            get { return Sheet.ToString(); }
            // For example "Numbers" reads as Number and is written back as "Number". A name
            // missing from the EnumNames table and from the enum makes Enum.Parse throw.
            set { Sheet = EnumNames.Read<ESignatureLabelSheet>(value); }
        }

        [XmlAttribute("sheetNumber")]
        public int SheetNumber { get; set; }

        [XmlAttribute("sheetNumbers")]
        public string SheetNumbers { get; set; }

        [XmlAttribute("showEmptyText")]
        public bool ShowEmptyText { get; set; }

        [XmlAttribute("replaceBackgroundImage")]
        public bool ReplaceBackgroundImage { get; set; }

        [XmlIgnore]
        public ESignatureLabelType Type { get; set; }

        [XmlAttribute("type")]
        public string TypeName
        {
            get { return Type.ToString(); }
            set { Type = EnumNames.Read<ESignatureLabelType>(value); }
        }

        [XmlIgnore]
        public ESignatureLabelPosition Position { get; set; }

        [XmlAttribute("position")]
        public string PositionName
        {
            get { return Position.ToString(); }
            // "TopRight" and "LeftTop" both read as Top, so such a label is written back with
            // position "Top".
            set { Position = EnumNames.Read<ESignatureLabelPosition>(value); }
        }

        [XmlElement("Location")]
        public SignatureLabelLocation location
        {
            get { return this.locationField; }
            set { this.locationField = value; }
        }

        [XmlElement("Background")]
        public SignatureLabelBackground background
        {
            get { return this.backgroundField; }
            set { this.backgroundField = value; }
        }

        [XmlElement("Body")]
        public SignatureLabelBlock body
        {
            get { return this.bodyField; }
            set { this.bodyField = value; }
        }

        [XmlElement("Line")]
        public SignatureLabelLine[] lines
        {
            get { return linesField.ToArray(); }
            set
            {
                linesField.Clear();
                if (value != null)
                    linesField.AddRange(value);
            }
        }

        [XmlIgnore]
        public ISignatureLabelLocation Location
        {
            get { return this.locationField; }
            set { this.locationField = (SignatureLabelLocation)value; }
        }

        [XmlIgnore]
        public ISignatureLabelBackground Background
        {
            get { return this.backgroundField; }
            set { this.backgroundField = (SignatureLabelBackground)value; }
        }

        [XmlIgnore]
        public ISignatureLabelBlock Body
        {
            get { return this.bodyField; }
            set { this.bodyField = (SignatureLabelBlock)value; }
        }

        [XmlIgnore]
        public IEnumerable<ISignatureLabelLine> Lines
        {
            // Returns the live list, so it reflects later line changes; changing the lines while
            // this is being enumerated throws InvalidOperationException.
            get { return linesField; }
        }

        /// <summary>
        /// The name of this label's element for the signer in the document's list of label texts;
        /// it begins with the signer's id.
        /// </summary>
        public string GetListName(string signerId)
        {
            // Signer "S1" and label id "L2" give "S1_L2"; the overload below appends the line
            // name, so line "3" gives "S1_L2_3".
            return signerId + "_" + Id;
        }

        public string GetListName(string signerId, string lineName)
        {
            return GetListName(signerId) + "_" + lineName;
        }

        public ISignatureLabelLine AddNewLine()
        {
            // The name is the count after adding, so the third line is named "3". After a removal,
            // a new name can repeat an existing one.
            var line = new SignatureLabelLine { Name = (linesField.Count + 1).ToString() };
            linesField.Add(line);
            return line;
        }

        public void ClearLines()
        {
            linesField.Clear();
        }

        public void AddLine(ISignatureLabelLine line)
        {
            linesField.Add((SignatureLabelLine)line);
        }

        public void AddRangeLines(IEnumerable<ISignatureLabelLine> range)
        {
            linesField.AddRange(range.Cast<SignatureLabelLine>());
        }

        public bool RemoveLine(ISignatureLabelLine line)
        {
            // The as cast gives null for other implementations, and Remove then returns false
            // unless the list holds a null.
            return linesField.Remove(line as SignatureLabelLine);
        }

        public bool RemoveLine(int index)
        {
            if (index < 0 || index >= linesField.Count)
                return false;

            linesField.RemoveAt(index);
            return true;
        }
    }
}
