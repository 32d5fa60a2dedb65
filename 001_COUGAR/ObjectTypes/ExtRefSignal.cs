/*
 * Represents a reference to a data attribute of another IED, named by logical device, logical node
 * parts, data object and data attribute. One constructor builds it from those parts and composes a
 * comma-separated address; the other parses such an address back into its parts. FBName is the
 * only value that can change after construction.
 */
using System;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes
{
	public class ExtRefSignal
	{
        bool _isDynamic = false;
        string _iedName = "";
        string _ldInst = "";
        string _prefix = "";
        string _lnClass = "";
        int _lnInst = -1;
        string _lnType = "";
        string _doName = "";
        string _daName = "";
        /// <summary>
        /// Defaults to OR; only the parsing constructor replaces it, taking the value from field 6
        /// of the address.
        /// </summary>
        string _logicalCondition = "OR";
        string _intAddr = "";
        string _fbName = "";

        /// <summary>
        /// Convert.ToInt32 throws FormatException when lnInst is not numeric. The address has eight
        /// comma-separated fields, the first three empty; for example, LD0, empty prefix, GGIO, 1,
        /// Ind1, stVal gives ",,,LD0.GGIO1.Ind1.stVal,CONFREV,0,OR,Dynamic".
        /// </summary>
        public ExtRefSignal(string iedName, string ldInst, string prefix, string lnClass, string lnInst, string doName, string daName)
        {
            _iedName = iedName;
            _ldInst = ldInst;
            _prefix = prefix;
            _lnClass = lnClass;
            _lnInst = Convert.ToInt32(lnInst);
            _lnType = prefix + lnClass + lnInst;
            _doName = doName;
            _daName = daName;
            _intAddr = (",,," + ldInst + "." + prefix + lnClass + lnInst + "." + doName + "." + daName + ",CONFREV,0," + _logicalCondition + ",Dynamic");
        }

        /// <summary>
        /// Needs at least eight comma-separated fields, and field 3 needs at least four
        /// dot-separated parts; with fewer, an IndexOutOfRangeException is thrown. Field 7 equal to
        /// Dynamic in any letter case sets IsDynamic.
        /// </summary>
        public ExtRefSignal(string intAddr, string iedName)
        {
            string[] parts;
            char[] splitter = {','};
            string temp = "";
            int lnTypeLen = -1;
            
            parts = intAddr.Split(splitter);
            temp = parts[3];
            _logicalCondition = parts[6];
            if (String.Compare(parts[7], "Dynamic", StringComparison.InvariantCultureIgnoreCase)==0)
                _isDynamic = true;
            else
                _isDynamic = false;
            
            parts = null;
            splitter[0] = '.';
            parts = temp.Split(splitter);
            _iedName = iedName;
            _ldInst = parts[0];
            _lnType = parts[1];
            _doName = parts[2];
            _daName = parts[3];
            try
            {
                // Walks back from the end, parsing ever longer suffixes until one fails, so
                // lnTypeLen becomes the count of trailing digits. For GGIO12 (length 6), "2" and
                // "12" parse and "O12" fails at i=4, so lnTypeLen is 2.
                for (int i = _lnType.Length; i > 0; i--)
                {
                    if (!Int32.TryParse(_lnType.Substring(i - 1),out _lnInst))
                    {
                        lnTypeLen = _lnType.Length - i;
                        break;
                    }
                }

            }
            catch{}
            // With no trailing digits, lnTypeLen is 0, and Convert.ToInt32 of the empty suffix
            // throws FormatException.
            _lnInst = Convert.ToInt32(_lnType.Substring(_lnType.Length - lnTypeLen));
            // The LN class is taken as exactly the four characters before the digits, and anything
            // in front of them is the prefix: PREGGIO12 gives prefix PRE, class GGIO and instance
            // 12. Fewer than four characters before the digits makes Substring throw.
            _lnClass = _lnType.Substring((_lnType.Length - lnTypeLen) - 4, 4);
            _prefix = _lnType.Substring(0, (_lnType.Length - lnTypeLen) - 4);
            _intAddr = intAddr;

        }

        public string IEDName
        {
            get
            {
                return _iedName;
            }
        }

        public string LDInst
        {
            get
            {
                return _ldInst;
            }
        }

        public string Prefix
        {
            get
            {
                return _prefix;
            }
        }

        public string LNClass
        {
            get
            {
                return _lnClass;
            }
        }

        public int LNInst
        {
            get
            {
                return _lnInst;
            }
        }

        public string LNType
        {
            get
            {
                return _lnType;
            }
        }

        public string DOName
        {
            get
            {
                return _doName;
            }
        }

        public string DAName
        {
            get
            {
                return _daName;
            }
        }

        public bool IsDynamic
        {
            get
            {
                return _isDynamic;
            }
        }

        public string LogicalCondition
        {
            get
            {
                return _logicalCondition;
            }
        }

        public string IntAddr
        {
            get
            {
                return _intAddr;
            }
        }

        /// <summary>
        /// Rebuilds the path from the parsed parts, so leading zeros are lost: an LNType of GGIO01
        /// gives LNInst 1 and a name containing GGIO1.
        /// </summary>
        public string GetSignalName()
        {
            return (_ldInst + "." + _prefix + _lnClass + _lnInst + "." + _doName + "." + _daName);
        }

        public string FBName
        {
            get
            {
                return _fbName;
            }
            set
            {
                _fbName = value;
            }
        }

	}
}
