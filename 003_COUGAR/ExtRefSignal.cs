/*
 * Represents one external reference to a data attribute as a dotted
 * ldInst.prefix+lnClass+lnInst.do.da path, built either from its separate parts or by parsing a
 * comma-separated address string. The parts-based constructor composes that address string, and
 * the parsing constructor reads the dotted name back out of its fourth field and splits the
 * logical-node segment into prefix, class and instance. Callers set Function, FunType and
 * ExecutionOrder afterwards, and ExecutionOrder alone drives the IComparable ordering used when
 * signals are sorted.
 */
using System;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public class ExtRefSignal : IComparable
    {
        private bool _isDynamic;
        private int _executionOrder;
        private string _iedName = string.Empty;
        private string _ldInst = string.Empty;
        private string _prefix = string.Empty;
        private string _lnClass = string.Empty;
        private string _lnInst = string.Empty;
        private string _lnType = string.Empty;
        private string _doName = string.Empty;
        private string _daName = string.Empty;
        private string _logicalCondition = "OR";
        private string _intAddr = string.Empty;
        private string _fun = string.Empty;
        private string _funType = string.Empty;

        public ExtRefSignal(string iedName, string ldInst, string prefix, string lnClass, string lnInst, string doName, string daName)
        {
            _iedName = iedName;
            _ldInst = ldInst;
            _prefix = prefix;
            _lnClass = lnClass;
            _lnInst = lnInst;
            // LNType is the joined node name, so prefix "X", class "PTOC" and instance "1" give
            // "XPTOC1".
            _lnType = prefix + lnClass + lnInst;
            _doName = doName;
            _daName = daName;
            // The fields are comma-separated so the parsing constructor can read them back: index
            // 3 holds the dotted name, index 6 the logical condition and index 7 the dynamic flag.
            _intAddr = "FF-FF-FF-FF-FF-FF,0,0," + ldInst + "." + prefix + lnClass + lnInst + "." + doName + "." + daName + ",CONFREV,0," + _logicalCondition + ",Dynamic";
        }

        public ExtRefSignal(string intAddr, string iedName)
        {
            string[] items;
            char[] seperator = new char[] { ',' };
            string name = "";
            int start = -1;
            int end = -1;

            // The address needs at least eight comma fields, or the indexing below throws.
            items = intAddr.Split(seperator);
            name = items[3];
            _logicalCondition = items[6];
            if (string.Compare(items[7], "Dynamic", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                _isDynamic = true;
            }
            else
            {
                _isDynamic = false;
            }

            items = null;
            seperator[0] = '.';
            // The dotted parts map in order to LD instance, LN type, DO name and DA name, and any
            // missing trailing parts keep their empty defaults.
            items = name.Split(seperator);
            _iedName = iedName;
            if (items.Length > 0)
            {
                _ldInst = items[0];
            }
            if (items.Length > 1)
            {
                _lnType = items[1];
            }
            if (items.Length > 2)
            {
                _doName = items[2];
            }
            if (items.Length > 3)
            {
                _daName = items[3];
            }

            try
            {
                // Grows a suffix of the LN type leftward from its last character until it no
                // longer parses as an integer, and start then holds the count of trailing digits.
                // For "PTOC12", "2" and "12" parse and "C12" fails, so start is 2. A failed
                // TryParse sets end to 0.
                for (int i = _lnType.Length; i > 0; i--)
                {
                    if (!Int32.TryParse(_lnType.Substring(i - 1), out end))
                    {
                        start = _lnType.Length - i;
                        break;
                    }
                }
            }
            catch
            {
            }

            // end stays -1 only when the LN type is empty, and this provisional instance is
            // replaced below when trailing digits were found.
            if (end > -1)
            {
                _lnInst = end.ToString();
            }
            if (start > 0)
            {
                // LLN0 ends in a digit but is a class name on its own, so it gets no instance, and
                // its length of 4 fails the prefix check below.
                if (string.Compare(_lnType, "LLN0", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    _lnInst = string.Empty;
                    _lnClass = _lnType;
                }
                else
                {
                    // The class is the four characters before the trailing digits and anything
                    // before it is the prefix, so "XPTOC1" gives instance "1", class "PTOC" and
                    // prefix "X".
                    _lnInst = _lnType.Substring(_lnType.Length - start);
                    _lnClass = _lnType.Substring(_lnType.Length - start - 4, 4);
                }

                if (_lnType.Length >= start + 4)
                {
                    _prefix = _lnType.Substring(0, _lnType.Length - start - 4);
                }
            }
            else if (items.Length > 1)
            {
                // With no trailing digits, the second-to-last dotted part becomes the instance.
                _lnInst = items[items.Length - 2];
            }
            _intAddr = intAddr;
        }

        #region Properties

        public string IEDName
        {
            get { return _iedName; }
        }

        public string LDInst
        {
            get { return _ldInst; }
        }

        public string Prefix
        {
            get { return _prefix; }
        }

        public string LNClass
        {
            get { return _lnClass; }
        }

        public string LNInst
        {
            get { return _lnInst; }
        }

        public string LNType
        {
            get { return _lnType; }
        }

        public string DOName
        {
            get { return _doName; }
        }

        public string DAName
        {
            get { return _daName; }
        }

        public bool IsDynamic
        {
            get { return _isDynamic; }
        }

        public string LogicalCondition
        {
            get { return _logicalCondition; }
        }

        public string IntAddr
        {
            get { return _intAddr; }
        }

        /// <summary>
        /// Rebuilds the dotted path from the stored parts and leaves out the DA segment when it is
        /// empty, giving for example "LD0.PTOC1.Op".
        /// </summary>
        public string GetSignalName()
        {
            if (string.IsNullOrEmpty(_daName))
            {
                return _ldInst + "." + _prefix + _lnClass + _lnInst + "." + _doName;
            }
            else
            {
                return _ldInst + "." + _prefix + _lnClass + _lnInst + "." + _doName + "." + _daName;
            }
        }

        public string Function
        {
            get { return _fun; }
            set { _fun = value; }
        }

        public string FunType
        {
            get { return _funType; }
            set { _funType = value; }
        }

        public int ExecutionOrder
        {
            get { return _executionOrder; }
            set { _executionOrder = value; }
        }

        #endregion

        /// <summary>
        /// Compares only ExecutionOrder, so sorting signals puts them in ascending execution order
        /// and treats signals with equal order as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            ExtRefSignal b = obj as ExtRefSignal;
            if (_executionOrder == b.ExecutionOrder)
                return 0;
            else if (_executionOrder > b.ExecutionOrder)
                return 1;
            else
                return -1;
        }
    }
}
