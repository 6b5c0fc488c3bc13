/*
 * Reads and edits the XML parts of an Office Open XML package (a Word document under /word or a
 * workbook under /xl), mainly its custom XML data items, their itemProps parts and relationship
 * files, and the picture references tied to label lists. Lookups find parts by URI prefix or
 * substring and then parse them to match a root element name; ReadString with a UTF-16 retry
 * handles parts that fail to parse as read first. Edits go back through WriteString or
 * SetPackagePart, which truncate each part before writing. A new data item typically gets its URI
 * from CreateNewUri, then CreateCustomItemProps builds its properties part and the item-to-props
 * relationship, and AddSignatureRelation links it from the main document's relationships.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

public static class PackageExtensions
{
    /// <summary>
    /// Builds the next free custom XML item URI from the first run of digits in each existing
    /// "/customXml/item" URI (case-insensitive), skipping the itemProps parts. For example,
    /// item1.xml and item3.xml give "/customXml/item4.xml"; an item with no digits counts as 0.
    /// With no matching part, Max runs over an empty sequence and throws.
    /// </summary>
    public static Uri CreateNewUri(this Package value)
    {
        int max =
            value.GetParts().Select(o => o.Uri.ToString()).Where(o => o.StartsWith("/customXml/item", StringComparison.InvariantCultureIgnoreCase) && !o.Contains("Props")).Select(o =>
                                                                                                                                                                            {
                                                                                                                                                                                int result;
                                                                                                                                                                                if (!int.TryParse(Regex.Match(o, @"\d+").Value, out result))
                                                                                                                                                                                    result = 0;

                                                                                                                                                                                return result;
                                                                                                                                                                            }).Max();

        return new Uri(string.Format("{0}{1}.xml", "/customXml/item", max + 1), UriKind.Relative);
    }

    /// <summary>
    /// Prefix selection followed by a root-name filter; the values are the raw XML text of each
    /// matching part.
    /// </summary>
    public static Dictionary<PackagePart, string> GetParts(this Package value, IEnumerable<string> path, string name)
    {
        return GetXmlFromParts(GetParts(value, path), name);
    }

    public static Dictionary<PackagePart, XDocument> GetPartsDocument(this Package value, IEnumerable<string> path, string name)
    {
        return GetPartsDocument(GetParts(value, path), name);
    }

    /// <summary>
    /// Each prefix is matched case-insensitively at the start of the part URI. Prefixes are checked
    /// one at a time, so a part matching two of them is listed twice.
    /// </summary>
    public static IEnumerable<PackagePart> GetParts(this Package value, IEnumerable<string> path)
    {
        var lst = new List<PackagePart>();
        foreach (string item in path)
        {
            lst.AddRange(value.GetParts().Where(o => o.Uri.ToString().ToLower().StartsWith(item.ToLower())));
        }
        return lst.AsEnumerable();
    }

    public static void AddSignatureRelation(this Package package, string uriSign, bool isWord)
    {
        // The Word main document and the workbook each keep their relationships in a rels part
        // beside them, so the flag picks which one to edit.
        string uriPartRels = isWord ? "/word/_rels/document.xml.rels" : "/xl/_rels/workbook.xml.rels";
        var uri = new Uri(uriPartRels, UriKind.Relative);

        PackagePart relPart = package.GetPart(uri);
        AddSignatureRelation(relPart, uriSign);
    }

    /// <summary>
    /// Drops the first three characters, which in this package format are the "rId" prefix, and
    /// parses the rest: "rId7" gives 7. A remainder that is not a number gives 0.
    /// </summary>
    private static int GetRelationId(string relationId)
    {
        string id = relationId.Remove(0, 3);
        int relId = 0;
        int.TryParse(id, out relId);

        return relId;
    }

    public static void AddSignatureRelation(this PackagePart part, string uriSign)
    {
        string xml = part.ReadString();

        var xDoc = new XmlDocument();
        xDoc.LoadXml(xml);

        // The new Id is one above the highest numeric Id already present, so rId1 to rId5 yield
        // rId6. Every child of the root must be an element for Cast to succeed.
        int relationId = xDoc.DocumentElement.ChildNodes.Cast<XmlElement>().Select(o => GetRelationId(o.GetAttribute("Id"))).Max() + 1;


        string @namespace = xDoc.DocumentElement.NamespaceURI;
        // Created in the root's namespace; otherwise the new element would land in no namespace
        // and would not be read as a Relationship.
        var el = xDoc.CreateElement("Relationship", @namespace);
        el.SetAttribute("Id", "rId" + relationId);
        el.SetAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXml");
        // Targets in this rels file resolve against the /word or /xl folder, so a package-absolute
        // URI such as "/customXml/item4.xml" becomes "../customXml/item4.xml".
        el.SetAttribute("Target", ".." + uriSign);

        xDoc.DocumentElement.AppendChild(el);

        xml = xDoc.InnerXml;
        part.WriteString(xml);
    }

    public static void RemoveSignatureRelation(this Package package, IEnumerable<Uri> uriSign, bool isWord)
    {
        string uriPartRels = isWord ? "/word/_rels/document.xml.rels" : "/xl/_rels/workbook.xml.rels";
        var uri = new Uri(uriPartRels, UriKind.Relative);

        PackagePart relPart = package.GetPart(uri);
        RemoveSignatureRelation(relPart, uriSign);
    }

    public static void RemoveSignatureRelation(this PackagePart part, IEnumerable<Uri> uriSign)
    {
        string xml = part.ReadString();

        var xDoc = new XmlDocument();
        xDoc.LoadXml(xml);

        foreach (Uri item in uriSign)
        {
            // Both sides are lower-cased, so the match ignores case. The ".." prefix mirrors the
            // form AddSignatureRelation writes.
            string target = ".." + item.ToString().ToLower();
            var el =
                xDoc.DocumentElement.ChildNodes.Cast<XmlElement>().FirstOrDefault(o => o.GetAttribute("Target").ToLower().Equals(target));
            if (el != null)
            {
                xDoc.DocumentElement.RemoveChild(el);
            }
        }

        xml = xDoc.InnerXml;
        part.WriteString(xml);
    }

    /// <summary>
    /// Creates the itemProps part for a data item with a fresh upper-case GUID in braces as itemID
    /// and one schema reference, then links the item to it. CreatePart fails if the props part
    /// already exists, which IsCustomItemPropsPresent can test first.
    /// </summary>
    public static void CreateCustomItemProps(this Package package, Uri itemUri)
    {
        Uri propsUri = GetCustomItemPropsUri(itemUri);
        PackagePart part = package.CreatePart(propsUri, "application/vnd.openxmlformats-officedocument.customXmlProperties+xml",
                                              CompressionOption.Normal);

        XNamespace ns = "http://schemas.openxmlformats.org/officeDocument/2006/customXml";

        var xDoc = new XDocument(new XDeclaration("1.0", "utf-8", "no"),
                                 new XElement(ns + "datastoreItem",
                                              new XAttribute(ns + "itemID", "{" + Guid.NewGuid().ToString().ToUpper() + "}"),
                                              new XAttribute(XNamespace.Xmlns + "ds", ns),
                                              new XElement(ns + "schemaRefs", new XElement(ns + "schemaRef", new XAttribute(ns + "uri", "http://www.w3.org/2001/XMLSchema")))));

        part.SetPackagePart(xDoc);

        CreateCustomItemPropsRelation(package, itemUri, propsUri);
    }

    /// <summary>
    /// Uses the first digits in the item URI: "/customXml/item4.xml" maps to
    /// "/customXml/itemProps4.xml". With no digits, or a value of 0, the name is
    /// "/customXml/itemProps.xml".
    /// </summary>
    private static Uri GetCustomItemPropsUri(Uri itemUri)
    {
        string orginal = itemUri.OriginalString;
        int max;

        if (!int.TryParse(Regex.Match(orginal, @"\d+").Value, out max))
            max = 0;

        return new Uri(string.Format("/customXml/itemProps{0}.xml", max > 0 ? max.ToString() : String.Empty), UriKind.Relative);
    }

    public static bool IsCustomItemPropsPresent(this Package package, Uri itemUri)
    {
        Uri uri = GetCustomItemPropsUri(itemUri);
        return package.PartExists(uri);
    }

    public static void CreateCustomItemPropsRelation(this Package package, Uri itemUri, Uri itemPropsUri)
    {
        // The search for "item" is ordinal and case-sensitive. For "/customXml/item4.xml" the file
        // name "item4.xml" is taken, so the rels part becomes "/customXml/_rels/item4.xml.rels".
        string item = itemUri.OriginalString.Substring(itemUri.OriginalString.IndexOf("item", StringComparison.Ordinal));
        // The target is the bare file name, which resolves against the /customXml folder that
        // holds the item.
        string props = itemPropsUri.OriginalString.Substring(itemPropsUri.OriginalString.IndexOf("itemProps", StringComparison.Ordinal));

        var uri = new Uri(string.Format("/customXml/_rels/{0}.rels", item), UriKind.Relative);
        PackagePart part = package.CreatePart(uri, "application/vnd.openxmlformats-package.relationships+xml",
                                              CompressionOption.Normal);

        XNamespace ns = "http://schemas.openxmlformats.org/package/2006/relationships";
        var xDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                                 new XElement(ns + "Relationships",
                                              new XElement(ns + "Relationship",
                                                           new XAttribute("Id", "rId1"),
                                                           new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/customXmlProps"),
                                                           new XAttribute("Target", props))));
        part.SetPackagePart(xDoc);
    }

    /// <summary>
    /// Serializes the document into a string writer constructed with UTF-8, then stores that text
    /// through WriteString, which replaces the whole part.
    /// </summary>
    public static void SetPackagePart(this PackagePart part, XDocument xDoc)
    {
        using (var writer = new ClassExtensions.EncodingStringWriter(Encoding.UTF8))
        {
            xDoc.Save(writer);
            part.WriteString(writer.GetStringBuilder().ToString());
        }
    }

    public static void ClearSignatureCollection(this Package value, IEnumerable<Uri> parts)
    {
        // Only URIs that name an existing part are deleted, so absent entries are skipped without
        // error.
        foreach (Uri part in parts.Where(value.PartExists))
        {
            value.DeletePart(part);
        }
    }

    public static void ClearLabel(this Package value, string signerId)
    {
        // The first customXml item whose root is a SignerList with no namespace is used. When none
        // exists the default pair has a null Key, and the method does nothing.
        KeyValuePair<PackagePart, XDocument> signerList =
            value.GetPartsDocument(new[] {"/customXml/item"}, "SignerList").FirstOrDefault();

        if (signerList.Key != null)
        {
            bool saveData = false;
            // Matches children whose local name begins with the signer id, so several fields for
            // one signer are emptied together.
            foreach (XElement item in signerList.Value.Root.Elements().Where(o => o.Name.LocalName.StartsWith(signerId)))
            {
                item.Value = String.Empty;
                saveData = true;
            }
            // The part is rewritten only when at least one element was cleared.
            if (saveData)
            {
                signerList.Key.SetPackagePart(signerList.Value);
            }
        }
    }

    public static void ClearLabelCollection(this Package value)
    {
        KeyValuePair<PackagePart, XDocument> signerList =
            value.GetPartsDocument(new[] { "/customXml/item" }, "SignerList").FirstOrDefault();

        if (signerList.Key != null)
        {
            foreach (XElement item in signerList.Value.Root.Elements())
            {
                item.Value = String.Empty;
            }

            // Unlike ClearLabel, the part is written back whenever a SignerList exists, even if it
            // had no children.
            signerList.Key.SetPackagePart(signerList.Value);
        }
    }

    private static Dictionary<PackagePart, string> GetXmlFromParts(this IEnumerable<PackagePart> parts, string name)
    {
        var dic = new Dictionary<PackagePart, string>();

        foreach (PackagePart part in parts)
        {
            string xml = part.ReadString();
            var xDoc = new XmlDocument();

            // ReadString defaults to UTF-8, detecting any byte order mark, so a part that fails to
            // parse is read again as UTF-16 little-endian. Parts that fail both ways are skipped.
            try
            {
                xDoc.LoadXml(xml);
            }

            catch (Exception exc)
            {
                xml = part.ReadUnicodeString();
                try
                {
                    xDoc.LoadXml(xml);
                }
                catch (Exception exc2)
                {
                    continue;
                }
            }

            // Compares the qualified name, so a prefixed root such as "x:SignerList" does not
            // match "SignerList".
            if (xDoc.DocumentElement != null && xDoc.DocumentElement.Name == name)
            {
                // Add throws if the same part arrives twice, as it can when GetParts was given
                // overlapping prefixes.
                dic.Add(part, xml);
            }
        }

        return dic;
    }

    private static Dictionary<PackagePart, XDocument> GetPartsDocument(this IEnumerable<PackagePart> parts, string name)
    {
        var dic = new Dictionary<PackagePart, XDocument>();

        foreach (PackagePart part in parts)
        {
            string xml = part.ReadString();
            var xDoc = new XDocument();

            try
            {
                xDoc = XDocument.Parse(xml);
            }

            catch (Exception exc)
            {
                xml = part.ReadUnicodeString();
                try
                {
                    xDoc = XDocument.Parse(xml);
                }
                catch (Exception exc2)
                {
                    continue;
                }
            }

            // A plain string converts to a name with no namespace, so only roots outside any
            // namespace match.
            if (xDoc.Root != null && xDoc.Root.Name == name)
            {
                // A declaration with version 1.0 and utf-8 is supplied where the part had none, so
                // the document written back by SetPackagePart keeps these values.
                if (xDoc.Declaration == null)
                {
                    xDoc.Declaration = new XDeclaration("1.0", "utf-8", null);
                }
                // Using the indexer means a part listed twice simply overwrites its earlier entry.
                dic[part] = xDoc;
            }
        }

        return dic;
    }

    public static IEnumerable<PackagePart> GetPackagePartsByName(this Package package, string path)
    {
        // A case-insensitive substring match anywhere in the URI, looser than the prefix match
        // used by GetParts.
        return package.GetParts().Where(p => p.Uri.ToString().ToLower().Contains(path.ToLower()));
    }

    public static IEnumerable<string> GetImagesUri(this Package package, IEnumerable<string> rootPath)
    {
        return GetImagesUri(package, rootPath, "LabelImageList", new List<string>());
    }

    public static IEnumerable<string> GetBackGroundImagesUri(this Package package, IEnumerable<string> rootPath, IEnumerable<string> elementsName)
    {
        return GetImagesUri(package, rootPath, "LabelBackgroundList", elementsName, true);
    }

    /// <summary>
    /// Collects the extUri attributes of a label list stored in a customXml item, then returns the
    /// package paths of pictures whose blip extension uri equals one of them. With inTlb set, only
    /// list entries whose names match elementsName are used, and in Word only pictures inside table
    /// cells are searched.
    /// </summary>
    private static IEnumerable<string> GetImagesUri(Package package, IEnumerable<string> rootPath, string rootName,IEnumerable<string> elementsName, bool inTlb = false)
    {
        var images = new List<string>();

        KeyValuePair<PackagePart, string> labelImageList = GetParts(package, new[] {"/customXml/item"}, rootName).FirstOrDefault();
        if (labelImageList.Key == null)return images;

        var extUries = new List<string>();

        string xml = labelImageList.Key.ReadString();
        XDocument xDoc = xml.ParseToXDocument();
        if(!inTlb)
            extUries.AddRange(xDoc.Root.Elements().Select(o => o.GetAttrValue("extUri")));
        else if(!elementsName.IsNullOrEmpty())
        {
            // Names compare case-insensitively with XName.ToString, which wraps any namespace in
            // braces before the local name.
            extUries.AddRange(xDoc.Root.Elements().Where(o => elementsName.Any(e => e.ToLower() == o.Name.ToString().ToLower())).Select(o => o.GetAttrValue("extUri")));
        }

        // Only an exact "/xl" or "/word" entry selects a branch; any other value returns the empty
        // list.
        string path = rootPath.FirstOrDefault(o => o == "/xl" || o == "/word");
        if (path.IsNullOrEmpty()) return images;

        XNamespace a = "http://schemas.openxmlformats.org/drawingml/2006/main";
        XNamespace r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        switch (path)
        {
            case "/xl":
                // Used as a prefix, so it selects drawing1.xml, drawing2.xml and so on, but not
                // the files under drawings/_rels.
                string imageRelInXlsPath = string.Format("{0}/drawings/drawing", path);

                List<PackagePart> imageRelLst = GetParts(package, new[] {imageRelInXlsPath}).ToList();
                foreach (PackagePart imageRel in imageRelLst)
                {
                    xml = imageRel.ReadString();
                    xDoc = xml.ParseToXDocument();

                    XNamespace xDrawingNs = "http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing";

                    IEnumerable<XElement> absoluteAnchor = xDoc.Root.Elements(xDrawingNs + "absoluteAnchor");
                    // Only absolutely anchored pictures are examined; pictures with other anchor
                    // types in the drawing are not returned.
                    if (absoluteAnchor.Any())
                    {
                        IEnumerable<XElement> blips =
                            from blip in absoluteAnchor.Elements(xDrawingNs + "pic").Elements(xDrawingNs + "blipFill").Elements(a + "blip")
                            let extLst = blip.Element(a + "extLst")
                            let ext = extLst != null ? extLst.Element(a + "ext") : null
                            let attribute = ext != null ? ext.Attribute("uri") : null
                            where attribute != null && extUries.Any(e => e == attribute.Value)
                            select blip;

                        // The embed id is resolved through the drawing part's own relationships.
                        // Targets such as "../media/image1.png" are rewritten against the root,
                        // giving "/xl/media/image1.png".
                        images.AddRange(blips.Select(o => o.Attribute(r + "embed").Value).Select(imageRel.GetRelationship).Select(relationship => relationship.TargetUri.OriginalString.Replace("..", path)));
                    }
                }             
                break;

            case "/word":
                string imageRelInDocPath = string.Format("{0}/document.xml", path);
                var uri = new Uri(imageRelInDocPath, UriKind.Relative);
                PackagePart part = package.GetPart(uri);

                xDoc = part.ReadString().ParseToXDocument();

                XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
                XNamespace wp = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
                XNamespace pic = "http://schemas.openxmlformats.org/drawingml/2006/picture";

                var headerFooters = new List<XElement>();

                if (!inTlb)
                {
                    // Outside table mode, only top-level body paragraphs that contain a run are
                    // searched.
                    headerFooters.AddRange(xDoc.Root.Element(w + "body").Elements(w + "p").Where(o => !o.Descendants(w + "r").IsNullOrEmpty()));
                }
                else
                {
                    IEnumerable<XElement> tbls = xDoc.Root.Element(w + "body").Elements(w + "tbl").Where(o => !o.Descendants(w + "tr").IsNullOrEmpty());

                    // Per table, each row becomes its sequence of cells, keeping rows that contain
                    // a paragraph; the loop below then gathers the paragraphs held directly in
                    // those cells.
                    IEnumerable<IEnumerable<IEnumerable<XElement>>> trsTcs =
                        tbls.Select(tbl => tbl.Elements(w + "tr"))
                            .Select(trs => trs.Select(tc => tc.Elements(w + "tc")).Where(o => !o.Descendants(w + "p").IsNullOrEmpty()));

                    foreach (IEnumerable<IEnumerable<XElement>> trsTc in trsTcs)
                    {
                        trsTc.Select(tc => tc.Elements(w + "p")).ToList().ForEach(headerFooters.AddRange);
                    }
                }

                IEnumerable<IEnumerable<XElement>> runs =
                    from p in headerFooters
                    let runs1 = p.Elements(w + "r")
                    where !runs1.Descendants(w + "drawing").IsNullOrEmpty()
                    select runs1;

                var pics = new List<XElement>();
                runs.Select(o => o.Descendants(w + "drawing")).ToList().ForEach(pics.AddRange);


                // Only floating (anchor) drawings are followed; inline pictures have no anchor, so
                // they drop out at the first null check.
                IEnumerable<XElement> blips1 = from drawing in pics
                                               let anchor = drawing.Element(wp + "anchor")
                                               let graphic = anchor != null ? anchor.Element(a + "graphic") : null
                                               let graphicData = graphic != null ? graphic.Element(a + "graphicData") : null
                                               let pic3 = graphicData != null ? graphicData.Element(pic + "pic") : null
                                               let blipFill = pic3 != null ? pic3.Element(pic + "blipFill") : null
                                               let blip = blipFill != null ? blipFill.Element(a + "blip") : null
                                               where blip != null
                                               let extLst = blip.Element(a + "extLst")
                                               let ext = extLst != null ? extLst.Element(a + "ext") : null
                                               let attribute = ext != null ? ext.Attribute("uri") : null
                                               where attribute != null && extUries.Any(external => external == attribute.Value)
                                               select blip;

                // Relationship targets from the document part are returned as stored, relative to
                // /word (for example "media/image1.png"), unlike the rewritten spreadsheet paths.
                images.AddRange(blips1.Select(o => o.Attribute(r + "embed").Value).Select(part.GetRelationship).Select(relationship => relationship.TargetUri.OriginalString));

                break;
        }

        return images;
    }

    public static string ReadString(this PackagePart part)
    {
        using (var sr = new StreamReader(part.GetStream()))
        {
            return sr.ReadToEnd();
        }
    }

    public static string ReadUnicodeString(this PackagePart part)
    {
        // StreamReader still honours a byte order mark if one is present; without one the bytes
        // are decoded as UTF-16 little-endian.
        using (var sr = new StreamReader(part.GetStream(), new UnicodeEncoding()))
        {
            return sr.ReadToEnd();
        }
    }

    public static byte[] ReadAllBytes(this PackagePart part)
    {
        // The reader only wraps the part stream; bytes are taken straight from BaseStream, so no
        // text decoding happens.
        using (var sr = new StreamReader(part.GetStream()))
        {
            sr.BaseStream.Position = 0;
            var bytes = new byte[sr.BaseStream.Length];
            int offset = 0;
            int read;
            // Read can return fewer bytes than requested, so the loop continues until the buffer
            // is full or the stream reports no more data.
            while (offset < bytes.Length && (read = sr.BaseStream.Read(bytes, offset, bytes.Length - offset)) > 0)
                offset += read;

            return bytes;
        }
    }

    public static void WriteString(this PackagePart part, string text)
    {
        // A StreamWriter built this way writes UTF-8 without a byte order mark; disposing it
        // flushes the text and closes the part stream.
        using (var sr = new StreamWriter(part.GetStream()))
        {
            // The old content is cut off first, so a shorter string leaves no trailing bytes from
            // the previous XML.
            sr.BaseStream.SetLength(0);
            sr.BaseStream.Position = 0;
            sr.BaseStream.Flush();
            sr.Write(text);
        }
    }

    public static void WriteBytes(this PackagePart part, byte[] data)
    {
        using (Stream stream = part.GetStream())
        {
            // Truncates before writing so writing fewer bytes than the part holds leaves no old
            // tail in place.
            stream.SetLength(0);
            stream.Position = 0;
            stream.Flush();
            // The whole array is written in one call; disposing the stream ends the write to the
            // part.
            stream.Write(data, 0, data.Length);
        }
    }
}
