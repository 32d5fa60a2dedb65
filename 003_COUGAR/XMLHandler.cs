/*
 * Reads values out of XML in two ways: forward-only XmlReader scans over a fragment string or a
 * file, where a slash-separated path is matched one element name at a time, and XmlDocument loads
 * queried by XPath. GetElementValue hands any path longer than one step to GetAttributeValue,
 * which recurses on the inner XML of each matched element until one attribute step remains;
 * GetXMLFrag can supply the fragment both of them take. The XPath queries register the document
 * element's in-scope namespaces, give the default namespace the prefix local, and, for paths with
 * no colon, prefix plain element steps so unprefixed paths still match namespaced elements. The
 * comment removers walk a loaded document and delete comment nodes in place.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    /// <summary>
    /// All members are static and keep no state, so each call builds its own reader or document
    /// from the string, path or document it is given.
    /// </summary>
    public class XMLHandler
    {
        /// <summary>
        /// Gets the attribute value from a XML fragment for a given attribute name 
        /// </summary>
        /// <param name="xmlFrag">XML fragment</param>
        /// <param name="xPath">XPath to the attribute</param>
        /// <returns>attribute value</returns>
         public static string GetAttributeValue ( string xmlFrag , string xPath )
         {
            string delimStr  = "/";
            char [] delimiter = delimStr.ToCharArray();
            string [] path = null;            
            string attributeValue = "";
            string attributeName = "";
            string xPathRemainder = "";
             
            // The path splits on every slash. With one or two steps the last one is read as an
            // attribute by dropping its first character (the expected @); with three or more,
            // attributeName stays empty and the loop below recurses instead. For example, a/b/@c
            // first finds a, then calls itself on a's inner XML with b/@c, which reads attribute c
            // of the first b. An empty final step makes Substring(1) throw.
            path = xPath.Split(delimiter);

            if (path.Length == 2)
                attributeName = path[1].Substring(1);
            else if (path.Length == 1)
                attributeName = path[0].Substring(1);

            XmlReaderSettings readerSettings = new XmlReaderSettings ();
            readerSettings.CloseInput = true;
            readerSettings.IgnoreComments = true;
            XmlParserContext parserContext = new XmlParserContext (null, null,null, XmlSpace.None);
            // XmlNodeType.Element makes the reader take the string as element content, so it need
            // not have a single root; clearing the resolver keeps external resources from being
            // fetched while parsing.
            XmlTextReader textReader = new XmlTextReader(xmlFrag, XmlNodeType.Element, parserContext);
            textReader.XmlResolver = null;
            // Wrapping applies the settings, so comments in the fragment are skipped.
            XmlReader xReader = XmlReader.Create (textReader ,readerSettings);

             if (path.Length == 1)
             {
                 // A single step such as @id names an attribute of the fragment's first content
                 // node, normally its first element; GetAttribute returns null, not an empty
                 // string, when the attribute is absent.
                 xReader.MoveToContent();
                 attributeValue = xReader.GetAttribute (attributeName);
                 xReader.Close();
                 return attributeValue;
             }

             // Scans nodes in document order and stops at the first, at any depth, whose qualified
             // name, prefix included, equals the first step; the comparison is case-sensitive. If
             // none matches, the empty string set above is returned.
             while(xReader.Read())
             {
                 if (string.Compare (xReader.Name,path[0],false)==0)
                 {
                     if (attributeName != "")
                     {
                         attributeValue = xReader.GetAttribute (attributeName);
                         break;
                     }
                     else
                     {
                         // Drops the matched first step and rejoins the rest, so a/b/@c becomes
                         // b/@c; ReadInnerXml passes on only this element's content, so the next
                         // step is searched for among its descendants rather than across the whole
                         // fragment.
                         xPathRemainder = string.Join(delimStr,path,1,path.Length-1);
                         attributeValue = GetAttributeValue(xReader.ReadInnerXml(),xPathRemainder);
                         break;
                     }
                 }
             }
             xReader.Close();
             return attributeValue;
         }

        /// <summary>
        /// Gets element value from a XML fragment for a given XPath
        /// </summary>
        /// <param name="xmlFrag">XML fragment</param>
        /// <param name="xPath">XPath to the element</param>
        /// <returns>Element value</returns>
        public static string GetElementValue ( string xmlFrag , string xPath )
        {
            string delimStr  = "/";
            char [] delimiter = delimStr.ToCharArray();
            string [] path = null;
            string elementValue = "";
            string attributeName = "";

            // Unlike GetAttributeValue, the first step here names an element and no character is
            // stripped; one step returns that element's text, and a longer path has its remainder
            // handed on unchanged.
            path = xPath.Split(delimiter);


            XmlReaderSettings readerSettings = new XmlReaderSettings ();
            readerSettings.CloseInput = true;
            readerSettings.IgnoreComments = true;
            XmlParserContext parserContext = new XmlParserContext (null, null,null, XmlSpace.None);
            XmlTextReader textReader = new XmlTextReader(xmlFrag, XmlNodeType.Element, parserContext);
            textReader.XmlResolver = null;
            XmlReader xReader = XmlReader.Create (textReader ,readerSettings);

            while(xReader.Read())
            {

                if (string.Compare (xReader.Name,path[0],false)==0)
                {
                    if (path.Length == 1)
                    {
                        // ReadString returns the text that comes before the element's first child
                        // element, so mixed content yields only its leading text and an empty
                        // element gives an empty string.
                        elementValue = xReader.ReadString();
                        break;
                    }
                    else
                    {
                        // The remainder is applied to this element's inner XML, so a/b/@c reads
                        // attribute c from the first b inside a, while a/@c reads c from a's first
                        // child element, because the one-step attribute case looks at the
                        // fragment's first element.
                        attributeName = string.Join (delimStr,path,1,path.Length-1);
                        elementValue = GetAttributeValue(xReader.ReadInnerXml(),attributeName);
                        break;
                    }
                 }
            }
            xReader.Close();
            return elementValue;
        }

        /// <summary>
        /// Gets a XML fragment from a XML document for a given Element
        /// </summary>
        /// <param name="xmlFilePath">File name</param>
        /// <param name="elementName">Element Name </param>
        /// <returns>XML fragment</returns>
        public static string GetXMLFrag ( string xmlFilePath, string elementName )
        {
            string xmlFrag = "";
            XmlReaderSettings readerSettings = new XmlReaderSettings ();
            readerSettings.CloseInput = true;
            readerSettings.IgnoreComments = true;
            // The reader opens the file itself, and Close below releases it.
            XmlReader xReader = XmlReader.Create (xmlFilePath,readerSettings);

            while(xReader.Read())
            {

                // Name is the qualified name, so an element declared with a prefix must be asked
                // for as prefix:name; the match is case-sensitive and may be at any depth.
                if (string.Compare (xReader.Name,elementName,false)==0)
                {
                    // ReadOuterXml returns the element's own tags plus everything inside, the form
                    // GetAttributeValue and GetElementValue take as input; the first match wins,
                    // and an absent element leaves the empty string.
                    xmlFrag = xReader.ReadOuterXml();                        
                    break;
                }

            }

            xReader.Close();
            return xmlFrag;
        }

        /// <summary>
        /// Gets the first value of the node that matches with the XPath provided
        /// </summary>
        /// <param name="fileLocation">XML file path</param>
        /// <param name="xPath">XPath</param>
        /// <returns>Value of the first matching node</returns>
        public static string GetFirstXPathValue(string fileLocation, string xPath)
        {
            string strValue = "";
            XmlNode xNode;
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
                       
            // The whole file is parsed into memory; with the resolver cleared, external entities
            // and DTDs are not fetched.
            xDoc.Load(fileLocation);
            
            // No namespace manager is passed, so the XPath can use neither prefixes nor the local
            // prefix the methods below add; in a document with a default namespace, unprefixed
            // steps will not match its elements.
            xNode = xDoc.SelectSingleNode(xPath);

            if (xNode != null)
                strValue = xNode.Value;

            xNode = null;
            xDoc = null;
            return strValue;
        }

        /// <summary>
        /// Gets the all the values of the node that matches with the XPath provided
        /// </summary>
        /// <param name="fileLocation">XML file path</param>
        /// <param name="xPath">XPath</param>
        /// <returns>List of all values</returns>
        public static List<string> GetXPathValues(string fileLocation, string xPath)
        {
            List<string> valueList = new List<string>();
            XmlNodeList xNodeList;
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            string defaultNameSpacePrefix = "local";
            string defaultNameSpaceStr = "";            
            // Holds the XPath that is actually run; it is replaced only when the no-colon rewrite
            // below applies.
            string protobaseXML = xPath;

            xDoc.Load(fileLocation);

            string nameSpacePrefix = null ;
            if(xDoc != null)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);

                // Namespaces are read from the document element only, so one first declared on a
                // deeper element is not registered and cannot be used by prefix.
                XPathNavigator xpnav = xDoc.DocumentElement.CreateNavigator();

                // Walks each namespace node in scope on the document element. Prefixes starting
                // with xml, such as the built-in xml namespace, are skipped; continue inside
                // do-while still reaches MoveToNextNamespace, so the walk moves on. A prefixed
                // declaration is registered under its own prefix, while the default namespace,
                // whose name is empty, is registered as local and also sets local: as the prefix
                // for the rewrite.
                if (xpnav.MoveToFirstNamespace())
                {
                    do
                    {
                        if (xpnav.Name.StartsWith("xml")) continue;
                        if (xpnav.Name == "")
                        {
                            nameSpacePrefix = defaultNameSpacePrefix;
                            defaultNameSpaceStr = defaultNameSpacePrefix;
                            defaultNameSpaceStr = defaultNameSpaceStr + ":";
                            string uri = xpnav.Value;
                        }
                        else
                        {
                            nameSpacePrefix = xpnav.Name;

                        }
                        nsmgr.AddNamespace(nameSpacePrefix, xpnav.Value);
                    }
                    while (xpnav.MoveToNextNamespace());
                }

                // Add logic to process the Xpath which doesn't have namespace
                if (!xPath.Contains(":"))
                {
                
                    // Only a path with no colon at all is rewritten, so a single prefixed step, or
                    // a colon inside a predicate literal, leaves the whole path as given.
                    string delimStr = "/";
                    char[] delimiter = delimStr.ToCharArray();
                    string[] pathParts = null;
                    List<string> protobasePath = new List<string>();

                    // With a default namespace, /root/item/@id splits into an empty step, root,
                    // item and @id, and becomes /local:root/local:item/@id. Empty steps keep
                    // leading and double slashes, and steps starting with @ or * stay unprefixed.
                    // The split cuts at every slash, also inside predicates, and only a step's
                    // first character is tested, so item[@n='1'] becomes local:item[@n='1'].
                    // Without a default namespace the prefix is empty and the path is unchanged.
                    pathParts = xPath.Split(delimiter);
                    foreach (string strPathPart in pathParts)
                    {
                        if (string.IsNullOrEmpty(strPathPart))
                        {
                            protobasePath.Add(strPathPart);
                        }
                        else if (strPathPart.StartsWith( "@" ))
                        {
                            protobasePath.Add(strPathPart);
                        }
                        else if (strPathPart.StartsWith( "*" ))
                        {
                            protobasePath.Add(strPathPart);
                        }
                        else
                        {
                            protobasePath.Add(defaultNameSpaceStr + strPathPart);
                        }
                    }
                    protobaseXML = string.Join(delimStr, protobasePath.ToArray(), 0, pathParts.Length);
                }

                // Evaluated from the document element, so a relative path such as item/@id starts
                // below the root, while one beginning with a slash starts at the document.
                xNodeList = xDoc.DocumentElement.SelectNodes(protobaseXML, nsmgr);

                foreach (XmlNode node in xNodeList)
                {
                    // Element nodes contribute null, so the list can hold nulls; an empty list
                    // means nothing matched.
                    valueList.Add(node.Value);
                }

                xNodeList = null;
                xDoc = null;
            }
            else
            {
                return null;
            }

            return valueList;
        }
            
        /// <summary>
        /// Gets the nodes that match the given xPath
        /// </summary>
        /// <param name="fileLocation">File path</param>
        /// <param name="xPath">XPath</param>
        /// <returns>The XML nodes that match the criteria</returns>
        public static XmlNodeList GetXPathNodes(string fileLocation, string xPath)
        {
            XmlNodeList xNodeList;
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            string defaultNameSpacePrefix = "local";
            string defaultNameSpaceStr = "";

            // Same loading and namespace registration as GetXPathValues, but the path here also
            // goes through the ! rewrite below, and the matched nodes themselves are returned.
            xDoc.Load(fileLocation);

            string nameSpacePrefix = null;
            if (xDoc != null)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);

                XPathNavigator xpnav = xDoc.DocumentElement.CreateNavigator();

                if (xpnav.MoveToFirstNamespace())
                {
                    do
                    {
                        if (xpnav.Name.StartsWith("xml")) continue;
                        if (xpnav.Name == "")
                        {
                            nameSpacePrefix = defaultNameSpacePrefix;
                            defaultNameSpaceStr = defaultNameSpacePrefix;
                            defaultNameSpaceStr = defaultNameSpaceStr + ":";
                            string uri = xpnav.Value;
                        }
                        else
                        {
                            nameSpacePrefix = xpnav.Name;

                        }
                        nsmgr.AddNamespace(nameSpacePrefix, xpnav.Value);
                    }
                    while (xpnav.MoveToNextNamespace());
                }

                string protobaseXML = xPath;

                // Add logic to process the Xpath which doesn't have namespace
                if (!xPath.Contains(":"))
                {

                    string delimStr = "/";
                    char[] delimiter = delimStr.ToCharArray();
                    string[] pathParts = null;
                    List<string> protobasePath = new List<string>();

                    pathParts = xPath.Split(delimiter);
                    foreach (string strPathPart in pathParts)
                    {
                        if (string.IsNullOrEmpty(strPathPart))
                        {
                            protobasePath.Add(strPathPart);
                        }
                        else if (strPathPart.StartsWith("@"))
                        {
                            protobasePath.Add(strPathPart);
                        }
                        else  if(strPathPart.StartsWith("*"))
                        {
                            protobasePath.Add(strPathPart);
                        }
                        else
                        {
                            protobasePath.Add(defaultNameSpaceStr + strPathPart);
                        }
                    }
                    protobaseXML = string.Join(delimStr, protobasePath.ToArray(), 0, pathParts.Length);
                }

                // Each ! not directly followed by = becomes the letters NOT, so [@a!='1'] stays as
                // written while any other ! is replaced; this runs after the prefixing, and
                // GetXPathValues has no such step.
                if(protobaseXML.Contains("!"))
                {
                    protobaseXML = Regex.Replace(protobaseXML, "!(?!=)", "NOT");

                }

                // The nodes stay attached to the document loaded here, which the caller can reach
                // through each node's OwnerDocument.
                xNodeList = xDoc.DocumentElement.SelectNodes(protobaseXML, nsmgr);
                return xNodeList;
            }
            return null;
        }

        /// <summary>
        /// Gets the nodes that match the given xPath
        /// </summary>
        /// <param name="xDoc">XML Document</param>
        /// <param name="xPath">XPath</param>
        /// <returns>The XML nodes that match the criteria</returns>
        public static XmlNodeList GetXPathNodes(XmlDocument xDoc, string xPath)
        {
            XmlNodeList xNodeList;
            string defaultNameSpacePrefix = "local";
            string defaultNameSpaceStr = "";

            string nameSpacePrefix = null;
            // The caller's loaded document is used as is, not reloaded; a null document returns
            // null, and it needs a root element because both the namespace walk and the query
            // start there.
            if (xDoc != null)
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);

                XPathNavigator xpnav = xDoc.DocumentElement.CreateNavigator();

                if (xpnav.MoveToFirstNamespace())
                {
                    do
                    {
                        if (xpnav.Name.StartsWith("xml")) continue;
                        if (xpnav.Name == "")
                        {
                            nameSpacePrefix = defaultNameSpacePrefix;
                            defaultNameSpaceStr = defaultNameSpacePrefix;
                            defaultNameSpaceStr = defaultNameSpaceStr + ":";
                            string uri = xpnav.Value;
                        }
                        else
                        {
                            nameSpacePrefix = xpnav.Name;

                        }
                        nsmgr.AddNamespace(nameSpacePrefix, xpnav.Value);
                    }
                    while (xpnav.MoveToNextNamespace());
                }

                // From here the rewrite and query match the file-based overload, so both give the
                // same nodes for the same content and path.
                string protobaseXML = xPath;
                // Add logic to process the Xpath which doesn't have namespace
                if (!xPath.Contains(":"))
                {

                    string delimStr = "/";
                    char[] delimiter = delimStr.ToCharArray();
                    string[] pathParts = null;
                    List<string> protobasePath = new List<string>();

                    pathParts = xPath.Split(delimiter);
                    foreach (string strPathPart in pathParts)
                    {
                        if (string.IsNullOrEmpty(strPathPart))
                        {
                            protobasePath.Add(strPathPart);
                        }
                        else if (strPathPart.StartsWith("@"))
                        {
                            protobasePath.Add(strPathPart);
                        }
                        else if (strPathPart.StartsWith("*"))
                        {
                            protobasePath.Add(strPathPart);
                        }
                        else
                        {
                            protobasePath.Add(defaultNameSpaceStr + strPathPart);
                        }
                    }
                    protobaseXML = string.Join(delimStr, protobasePath.ToArray(), 0, pathParts.Length);
                }

                if (protobaseXML.Contains("!"))
                {
                    protobaseXML = Regex.Replace(protobaseXML, "!(?!=)", "NOT");

                } 

                xNodeList = xDoc.DocumentElement.SelectNodes(protobaseXML, nsmgr);
                return xNodeList;
            }
            return null;
        }

        /// <summary>
        /// Removes the comment nodes from XML Document.
        /// </summary>
        /// <param name="xDoc">The docuemnt whose nodes need to be removed.</param>
        public static void RemoveComments(ref XmlDocument xDoc)
        {
            List<XmlNode> nodesToRemove = new List<XmlNode>();
            // Only the document's own children are tested here; any child with children of its own
            // is handed to RecurceRemoveComments, so comments at every depth are reached. A
            // comment never has children, so it falls to the else branch.
            foreach (XmlNode node in xDoc.ChildNodes)
            {
                if (node.HasChildNodes)
                {
                    RecurceRemoveComments(node);
                }
                else
                {
                   if(node.NodeType == XmlNodeType.Comment)
                   {
                       // Matches are collected and removed after the loop because ChildNodes is a
                       // live list, and removing from it during enumeration would shift the nodes
                       // still to be visited.
                       nodesToRemove.Add(node);
                   }
                }
            }

            foreach (XmlNode node in nodesToRemove)
            {
                // Removes only comments directly under the document, such as those before or after
                // the root element; the caller's document is changed in place.
                xDoc.RemoveChild(node);
            }
        }

        /// <summary>
        /// An internal call to recursivly remove comments from the parent node.
        /// </summary>
        /// <param name="parentNode">The parent whose comment nodes need to be removed.</param>
        private static void RecurceRemoveComments(XmlNode parentNode)
        {
            List<XmlNode> nodesToRemove = new List<XmlNode>();
            // Depth-first: each child's subtree is cleaned before this level's comments are
            // removed, with the same collect-then-remove order keeping the ChildNodes enumeration
            // intact.
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (node.HasChildNodes)
                {
                    RecurceRemoveComments(node);
                }
                else
                { 
                    if(node.NodeType == XmlNodeType.Comment)
                    {
                        nodesToRemove.Add(node);
                    }
                }

            }
            foreach (XmlNode node in nodesToRemove)
            {
                // Each node was collected from this parent's own ChildNodes, so RemoveChild always
                // receives a direct child, as it requires.
                parentNode.RemoveChild(node);
            }
        }
    }
}
