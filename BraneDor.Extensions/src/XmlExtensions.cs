using System.Collections;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Lookups in XML nodes and in the data objects of an XML signature. Names are compared with
/// the qualified name as written, e.g. "xd:SignedProperties".
/// </summary>
public static class XmlExtensions
{
    public static XDocument ParseToXDocument( this string xml )
    {
        return XDocument.Parse( xml );
    }

    /// <summary>
    /// Value of the attribute, null when the element has none of that name.
    /// </summary>
    public static string GetAttrValue( this XElement element, string name )
    {
        var attribute = element.Attribute( name );
        return attribute == null ? null : attribute.Value;
    }

    /// <summary>
    /// First child element of that name, or null.
    /// </summary>
    public static XmlNode GetChildNode( this XmlNode node, string name )
    {
        return node.ChildNodes.Cast<XmlNode>().FirstOrDefault( o => o.Name == name );
    }

    /// <summary>
    /// Text of the first child of that name, or null.
    /// </summary>
    public static string GetChildNodeValue( this XmlNode node, string name )
    {
        var child = node.GetChildNode( name );
        return child == null ? null : child.InnerText;
    }

    public static string GetAttributeValue( this XmlNode node, string name )
    {
        var attribute = node.Attributes == null ? null : node.Attributes[name];
        return attribute == null ? null : attribute.Value;
    }

    /// <summary>
    /// The data object of the list whose Id is given, or null.
    /// </summary>
    public static DataObject GetDataObject( this IList objects, string id )
    {
        return objects.OfType<DataObject>().FirstOrDefault( o => o.Id == id );
    }

    /// <summary>
    /// The first data object that holds a node of that name, or null.
    /// </summary>
    public static DataObject GetDataObjectByXmlNode( this IList objects, string name )
    {
        return objects.OfType<DataObject>().FirstOrDefault( o => o.GetXmlNode( name ) != null );
    }

    /// <summary>
    /// The top node of that name in the object's data, or null.
    /// </summary>
    public static XmlNode GetXmlNode( this DataObject dataObject, string name )
    {
        return dataObject.Data.Cast<XmlNode>().FirstOrDefault( o => o.Name == name );
    }
}
