/*
 * Wraps one SCL ExtRef element as a pair of signals. The source signal comes from the element's
 * addressing attributes, and the target signal comes from its intAddr plus a name read six
 * ancestors up. Objects are built from an XML node or from two ready signals. CompareExtrefs
 * matches them field by field, WriteExtrefNode turns them back into an ExtRef element, and sorting
 * goes through IComparable on the source signal. The two signal fields are the only state; setters
 * can replace them at any time, and the XML constructor can leave either one null.
 */
using System;
using System.Linq;
using System.Xml;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public class ExtRefObject: IComparable
    {
        /// <summary>
        /// Stays null when the XML constructor cannot read a required attribute.
        /// </summary>
        private ExtRefSignal _sourceSignal;
        private ExtRefSignal _targetSignal;

        /// <summary>
        /// Each signal is built in its own try block, so a failure on the source side does not stop
        /// the target from being read, and the reverse.
        /// </summary>
        public ExtRefObject(XmlNode extRefNode)
        {
            // The prefix attribute is optional and defaults to an empty string, unlike the other
            // source attributes, which are read directly.
            string prefix = "";
            if (extRefNode.Attributes["prefix"] != null)
            {
                prefix = extRefNode.Attributes["prefix"].Value;
            }
            try
            {
                _sourceSignal = new ExtRefSignal(extRefNode.Attributes["iedName"].Value,
                         extRefNode.Attributes["ldInst"].Value, prefix, extRefNode.Attributes["lnClass"].Value,
                         extRefNode.Attributes["lnInst"].Value, extRefNode.Attributes["doName"].Value,
                         extRefNode.Attributes["daName"].Value);
	        }
            catch
            {
                // Any missing required attribute throws inside the try. The catch then constructs
                // a PCMToolMessage in the Exception category and leaves _sourceSignal unset.
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Malformed SCL!!! Couldn't create source signal from Extref.", DRAVEVIO.PCM.Utility.Logging.Category.Exception);
            }
            try
            {
                // Six ParentNode hops go from ExtRef up through the standard SCL nesting (Inputs,
                // LN, LDevice, Server, AccessPoint) to the IED element, whose name is paired with
                // intAddr. A shallower tree, or a missing intAddr or name, lands in the catch
                // below.
                this._targetSignal = new ExtRefSignal(extRefNode.Attributes["intAddr"].Value, extRefNode.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.ParentNode.Attributes["name"].Value);
	        }
            catch
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Couldn't find target signal from ExtRef. Propably unmapped Goose.", DRAVEVIO.PCM.Utility.Logging.Category.Exception);
            }
        }

        /// <summary>
        /// Stores the given signal references as they are, without checking them.
        /// </summary>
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
        /// Returns true only when every listed field of both source and target signals match.
        /// Strings are compared ignoring case and culture, and LNInst with plain inequality. The
        /// first mismatch returns false at once. For example, two ExtRefs that differ only in
        /// source IEDName match when compareIEDName is false and fail when it is true.
        /// </summary>
        public bool CompareExtrefs(ExtRefObject compareObject, bool compareIEDName)
        {
            if (String.Compare(this._sourceSignal.DAName, compareObject.SourceSignal.DAName, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (String.Compare(this._sourceSignal.DOName, compareObject.SourceSignal.DOName, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (String.Compare(this._sourceSignal.LDInst, compareObject.SourceSignal.LDInst, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (String.Compare(this._sourceSignal.LNClass, compareObject.SourceSignal.LNClass, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (this._sourceSignal.LNInst != compareObject.SourceSignal.LNInst)
                return false;
            if (String.Compare(this._sourceSignal.LNType, compareObject.SourceSignal.LNType, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (String.Compare(this._sourceSignal.LogicalCondition, compareObject.SourceSignal.LogicalCondition, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (String.Compare(this._sourceSignal.Prefix, compareObject.SourceSignal.Prefix, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            // IEDName is the only field that can be skipped, so the same link can be matched
            // across different IEDs.
            if (compareIEDName)
            {
                if (String.Compare(this._sourceSignal.IEDName, compareObject.SourceSignal.IEDName, StringComparison.InvariantCultureIgnoreCase) != 0)
                    return false;
            }
            // Target fields are checked the same way as the source fields, after the source
            // fields.
            if (String.Compare(this._targetSignal.DAName, compareObject.TargetSignal.DAName, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (String.Compare(this._targetSignal.DOName, compareObject.TargetSignal.DOName, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (String.Compare(this._targetSignal.LDInst, compareObject.TargetSignal.LDInst, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (String.Compare(this._targetSignal.LNClass, compareObject.TargetSignal.LNClass, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (this._targetSignal.LNInst != compareObject.TargetSignal.LNInst)
                return false;
            if (String.Compare(this._targetSignal.LNType, compareObject.TargetSignal.LNType, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (String.Compare(this._targetSignal.LogicalCondition, compareObject.TargetSignal.LogicalCondition, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (String.Compare(this._targetSignal.Prefix, compareObject.TargetSignal.Prefix, StringComparison.InvariantCultureIgnoreCase) != 0)
                return false;
            if (compareIEDName)
            {
                if (String.Compare(this._targetSignal.IEDName, compareObject.TargetSignal.IEDName, StringComparison.InvariantCultureIgnoreCase) != 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a new ExtRef element in parentNode's namespace but does not attach it; the caller
        /// must append the returned element. Returns null if any step throws, for example when
        /// either signal is null.
        /// </summary>
        public XmlElement WriteExtrefNode(XmlNode parentNode, XmlDocument xDoc)
        {
            XmlElement ele;
            try
            {
                ele = xDoc.CreateElement("ExtRef", parentNode.NamespaceURI);
                XmlAttribute attr = xDoc.CreateAttribute("iedName");
                attr.Value = this._sourceSignal.IEDName;
                ele.Attributes.Append(attr);
                XmlAttribute attr1 = xDoc.CreateAttribute("ldInst");
                attr1.Value = this._sourceSignal.LDInst;
                ele.Attributes.Append(attr1);
                // Prefix is always written, even when empty, so the output always carries the same
                // fixed set of attributes in the same order.
                XmlAttribute attr2 = xDoc.CreateAttribute("prefix");
                attr2.Value = this._sourceSignal.Prefix;
                ele.Attributes.Append(attr2);
                XmlAttribute attr3 = xDoc.CreateAttribute("lnClass");
                attr3.Value = this._sourceSignal.LNClass;
                ele.Attributes.Append(attr3);
                XmlAttribute attr4 = xDoc.CreateAttribute("lnInst");
                attr4.Value = this._sourceSignal.LNInst.ToString();
                ele.Attributes.Append(attr4);
                XmlAttribute attr5 = xDoc.CreateAttribute("doName");
                attr5.Value = this._sourceSignal.DOName;
                ele.Attributes.Append(attr5);
                XmlAttribute attr6 = xDoc.CreateAttribute("daName");
                attr6.Value = this._sourceSignal.DAName;
                ele.Attributes.Append(attr6);
                // intAddr is the only attribute taken from the target signal; the target's IED
                // name is not written.
                XmlAttribute attr7 = xDoc.CreateAttribute("intAddr");
                attr7.Value = this._targetSignal.IntAddr;
                ele.Attributes.Append(attr7);
            }
            catch
            {
                return null;
            }
            return ele;
        }

        /// <summary>
        /// Orders objects by source signal alone, so sorting ignores the target signal.
        /// </summary>
        public int CompareTo(object obj)
        {
            ExtRefObject comparer = obj as ExtRefObject;
            return this.SourceSignal.CompareTo(comparer.SourceSignal);
        }
    }
}
