using System.Xml.Serialization;

namespace ASiC.Xsd
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://uri.etsi.org/02918/v1.2.1#")]
    [System.Xml.Serialization.XmlRootAttribute("ASiCManifest", Namespace = "http://uri.etsi.org/02918/v1.2.1#", IsNullable = false)]
    public class ASiCManifestType
    {
        private SigReferenceType sigReferenceField;

        private DataObjectReferenceType[] dataObjectReferenceField;

        private ExtensionType[] aSiCManifestExtensionsField;

        public SigReferenceType SigReference
        {
            get
            {
                return this.sigReferenceField;
            }
            set
            {
                this.sigReferenceField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("DataObjectReference")]
        public DataObjectReferenceType[] DataObjectReference
        {
            get
            {
                return this.dataObjectReferenceField;
            }
            set
            {
                this.dataObjectReferenceField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("Extension", IsNullable = false)]
        public ExtensionType[] ASiCManifestExtensions
        {
            get
            {
                return this.aSiCManifestExtensionsField;
            }
            set
            {
                this.aSiCManifestExtensionsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "0.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://uri.etsi.org/2918/v1.2.1#")]
    [System.Xml.Serialization.XmlRootAttribute("Extension", Namespace = "http://uri.etsi.org/2918/v1.2.1#", IsNullable = false)]
    public class ExtensionType 
    {

        private bool criticalField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Critical
        {
            get
            {
                return this.criticalField;
            }
            set
            {
                this.criticalField = value;
            }
        }
    }
}
