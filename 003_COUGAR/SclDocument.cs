/*
 * Wraps an XmlDocument so that XPath queries can use the prefixes declared on its root element,
 * with the default namespace available as ns. Load either reads a file or adopts an existing
 * document. Both paths build the namespace manager that each Select method passes on to the
 * matching XmlDocument or XmlNode call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public class SclDocument
    {
        XmlDocument doc;
        SclNamespaceManager nsmgr;

        #region Construction

        public static SclDocument Load(string filename)
        {
            return new SclDocument(filename);
        }

        public static SclDocument Load(XmlDocument document)
        {
            return new SclDocument(document);
        }

        private SclDocument(string filename)
        {
            doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs the file
            // refers to.
            doc.XmlResolver = null;
            doc.Load(filename);
            nsmgr = new SclNamespaceManager(doc);
        }

        private SclDocument(XmlDocument doc)
        {
            // The given document is used directly, not copied, so queries see any later edits made
            // to it.
            this.doc = doc;
            nsmgr = new SclNamespaceManager(this.doc);
        }
        #endregion

        #region XmlNodeMethods

        public XmlNodeList SelectNodes(string xpath)
        {
            return doc.SelectNodes(xpath, nsmgr.NamespaceManager);
        }

        public XmlNode SelectSingleNode(string xpath)
        {
            return doc.SelectSingleNode(xpath, nsmgr.NamespaceManager);
        }

        public XmlNodeList SelectNodes(XmlNode sourceNode, string xpath)
        {
            return sourceNode.SelectNodes(xpath, nsmgr.NamespaceManager);
        }

        public XmlNode SelectSingleNode(XmlNode sourceNode, string xpath)
        {
            return sourceNode.SelectSingleNode(xpath, nsmgr.NamespaceManager);
        }

        #endregion

        public string GetNamespaceUri(string prefix)
        {
            return nsmgr.GetNamespaceUri(prefix);
        }


        private class SclNamespaceManager
        {
            private XmlNamespaceManager nsmgr;
            private Dictionary<string, string> namespaces;

            public SclNamespaceManager(XmlDocument doc)
            {
                nsmgr = new XmlNamespaceManager(doc.NameTable);
                XPathNavigator nav = doc.CreateNavigator();
                // Namespaces are read from the first element only, so a prefix declared only on a
                // deeper element is not registered, and XPath that uses it fails.
                nav.MoveToFollowing(XPathNodeType.Element);
                namespaces = (Dictionary<string, string>)nav.GetNamespacesInScope(XmlNamespaceScope.All);
                AddNamespacesForXmlNsManager();
            }

            private void AddNamespacesForXmlNsManager()
            {
                foreach (KeyValuePair<string, string> item in this.namespaces)
                {
                    // XPath 1.0 has no default namespace, so unprefixed names would never match
                    // elements in it; mapping the default namespace to ns lets queries write
                    // ns:SCL.
                    if (item.Key.Equals(string.Empty)) // add default namespace with prefix ns
                    {
                        nsmgr.AddNamespace("ns", item.Value);
                    }
                    else
                    {
                        nsmgr.AddNamespace(item.Key, item.Value);
                    }
                }
            }

            public XmlNamespaceManager NamespaceManager
            {
                get
                {
                    return nsmgr;
                }
            }

            public string GetNamespaceUri(string prefix)
            {
                string uri = string.Empty;
                // Looks in the raw in-scope table, where the default namespace sits under the
                // empty key rather than under ns; an unknown prefix gives an empty string.
                if (namespaces.ContainsKey(prefix))
                {
                    uri = namespaces[prefix];
                }
                return uri;
            }
        }
    }
}
