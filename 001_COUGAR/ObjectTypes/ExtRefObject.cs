/*
 * Represents one external reference as a pair of signals: a source built from the addressing
 * attributes of an XML ExtRef element, and a target built from its intAddr attribute and the name
 * of an ancestor element. Objects come either from such an element or from two ready signals, and
 * both signals can be replaced through setters. CompareExtrefs checks two objects field by field
 * on both signals. WriteExtrefNode builds a new ExtRef element from the source fields and the
 * target's internal address and returns it to the caller unattached.
 */
using System;
using System.Xml;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using Tools = DRAVEVIO.PCM.COUGAR.ConPackUtilities.XMLHandler;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes
{
    public class ExtRefObject
    {
        private ExtRefSignal _sourceSignal;
        private ExtRefSignal _targetSignal;

		/// <summary>
		/// Expects an ExtRef element whose sixth ancestor carries a name attribute. Missing
		/// optional addressing attributes become empty strings through GetAttributeValue, but a
		/// missing intAddr, fewer than six ancestors or an ancestor without a name throws
		/// NullReferenceException.
		/// </summary>
		public ExtRefObject(System.Xml.XmlNode extRefNode)
        {
            _sourceSignal = new ExtRefSignal(GetAttributeValue(extRefNode, "iedName"), GetAttributeValue(extRefNode, "ldInst"),
                GetAttributeValue(extRefNode, "prefix"), GetAttributeValue(extRefNode, "lnClass"), GetAttributeValue(extRefNode, "lnInst"),
                GetAttributeValue(extRefNode, "doName"), GetAttributeValue(extRefNode, "daName"));

            // The target is identified by the intAddr text plus the name of the element six levels
            // up, so nesting the ExtRef deeper or shallower in the XML changes which element's
            // name is used.
            _targetSignal = new ExtRefSignal(extRefNode.Attributes["intAddr"].Value, 
                extRefNode.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.Attributes["name"].Value);
        }

        /// <summary>
        /// The attribute collection indexer returns null for an absent attribute; that case is
        /// mapped here to an empty string instead of being passed on.
        /// </summary>
        private static string GetAttributeValue(System.Xml.XmlNode node, string name)
        {
            System.Xml.XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? String.Empty : attribute.Value;
        }

        public ExtRefObject(ExtRefSignal sourceSignal, ExtRefSignal targetSignal)
        {
            _sourceSignal = sourceSignal;
            _targetSignal = targetSignal;
        }

        public ExtRefSignal SourceSignal
        {
            get { return _sourceSignal; }
            set { _sourceSignal = value; }
        }

        public ExtRefSignal TargetSignal
        {
            get { return _targetSignal; }
            set { _targetSignal = value; }
        }

        /// <summary>
        /// Returns true only when every listed field of both source and target matches. Strings
        /// compare case-insensitively under the invariant culture, while IsDynamic and LNInst use
        /// plain equality. IEDName is compared on both sides only when compareIEDName is true. For
        /// example, lnClass "xcbr" and "XCBR" match, and two references differing only in iedName
        /// match when compareIEDName is false. Under String.Compare two nulls are equal, but a null
        /// and an empty string are not.
        /// </summary>
        public bool CompareExtrefs(ExtRefObject compareObject, bool compareIEDName)
        {
            // Checks stop at the first mismatch; their order affects only how soon a false result
            // is reached, not the result itself.
            if (String.Compare(_sourceSignal.DAName, compareObject.SourceSignal.DAName, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (String.Compare(_sourceSignal.DOName, compareObject.SourceSignal.DOName, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (_sourceSignal.IsDynamic != compareObject.SourceSignal.IsDynamic)
            {
                return false;
            }
            if (String.Compare(_sourceSignal.LDInst, compareObject.SourceSignal.LDInst, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (String.Compare(_sourceSignal.LNClass, compareObject.SourceSignal.LNClass, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (_sourceSignal.LNInst != compareObject.SourceSignal.LNInst)
            {
                return false;
            }
            if (String.Compare(_sourceSignal.LNType, compareObject.SourceSignal.LNType, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (String.Compare(_sourceSignal.LogicalCondition, compareObject.SourceSignal.LogicalCondition, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (String.Compare(_sourceSignal.Prefix, compareObject.SourceSignal.Prefix, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;    
            }
            if (compareIEDName && String.Compare(_sourceSignal.IEDName, compareObject.SourceSignal.IEDName, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }


            if (String.Compare(_targetSignal.DAName, compareObject.TargetSignal.DAName, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (String.Compare(_targetSignal.DOName, compareObject.TargetSignal.DOName, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (_targetSignal.IsDynamic != compareObject.TargetSignal.IsDynamic)
            {
                return false;
            }
            if (String.Compare(_targetSignal.LDInst, compareObject.TargetSignal.LDInst, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (String.Compare(_targetSignal.LNClass, compareObject.TargetSignal.LNClass, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (_targetSignal.LNInst != compareObject.TargetSignal.LNInst)
            {
                return false;
            }
            if (String.Compare(_targetSignal.LNType, compareObject.TargetSignal.LNType, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (String.Compare(_targetSignal.LogicalCondition, compareObject.TargetSignal.LogicalCondition, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (String.Compare(_targetSignal.Prefix, compareObject.TargetSignal.Prefix, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }
            if (compareIEDName && String.Compare(_targetSignal.IEDName, compareObject.TargetSignal.IEDName, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds an ExtRef element in the parent's namespace but does not append it to parentNode,
        /// so the caller must insert the returned element. The element gets the seven source
        /// addressing attributes and only the target's intAddr; the target's other fields are not
        /// written.
        /// </summary>
        public System.Xml.XmlElement WriteExtrefNode(XmlNode parentNode, XmlDocument xDoc)
        { 
                System.Xml.XmlElement extRefNode;
                System.Xml.XmlAttribute iedNameAttribute;
                System.Xml.XmlAttribute ldInstAttribute;
                System.Xml.XmlAttribute prefixAttribute;
                System.Xml.XmlAttribute lnClassAttribute;
                System.Xml.XmlAttribute lnInstAttribute;
                System.Xml.XmlAttribute doNameAttribute;
                System.Xml.XmlAttribute daNameAttribute;
                System.Xml.XmlAttribute intAddrAttribute;

                try
                {
                    extRefNode = xDoc.CreateElement("ExtRef", parentNode.NamespaceURI);

                    //Set attributes. 
                    iedNameAttribute = xDoc.CreateAttribute("iedName");
                    iedNameAttribute.Value = _sourceSignal.IEDName;
                    extRefNode.Attributes.Append(iedNameAttribute);

                    ldInstAttribute = xDoc.CreateAttribute("ldInst");
                    ldInstAttribute.Value = _sourceSignal.LDInst;
                    extRefNode.Attributes.Append(ldInstAttribute);

                    prefixAttribute = xDoc.CreateAttribute("prefix");
                    prefixAttribute.Value = _sourceSignal.Prefix;
                    extRefNode.Attributes.Append(prefixAttribute);

                    lnClassAttribute = xDoc.CreateAttribute("lnClass");
                    lnClassAttribute.Value = _sourceSignal.LNClass;
                    extRefNode.Attributes.Append(lnClassAttribute);

                    lnInstAttribute = xDoc.CreateAttribute("lnInst");
                    // LNInst is converted to text with ToString before it is stored as the
                    // attribute value.
                    lnInstAttribute.Value = _sourceSignal.LNInst.ToString();
                    extRefNode.Attributes.Append(lnInstAttribute);

                    doNameAttribute = xDoc.CreateAttribute("doName");
                    doNameAttribute.Value = _sourceSignal.DOName;
                    extRefNode.Attributes.Append(doNameAttribute);

                    daNameAttribute = xDoc.CreateAttribute("daName");
                    daNameAttribute.Value = _sourceSignal.DAName;
                    extRefNode.Attributes.Append(daNameAttribute);

                    intAddrAttribute = xDoc.CreateAttribute("intAddr");
                    intAddrAttribute.Value = _targetSignal.IntAddr;
                    extRefNode.Attributes.Append(intAddrAttribute);
                }
                catch
                {
                    return null;
                }

                return extRefNode;
        }
    }
}
