/*
 * Keeps a device order code as a set of per-field indexes into text lists, and reads the
 * connectivity-package XML into those lists and into plus codes, rules and option sets.
 * Init_OrderCodeData drives the load in a fixed order: product types, XML document, identity
 * lists, versions, plus codes, the stored 16-character code through Set, rules, and finally
 * Xml_Dispose. Most readers reach the document through ConPackUtilities.OrderNumber, so the XML,
 * resources and product-type data are state shared on that instance. CreateSubTypeConfFile_FromAd
 * then picks a configuration, gathers function blocks from a modules file and writes a trimmed
 * copy of the SCL template.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Linq;
using System.Resources;
using System.Xml;
using System.IO;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    /// <summary>
    /// Class <b>OrderNumber</b>.
    /// Used for managing order codes for devices.<br/>
    /// </summary>
    public class OrderNumber
    {
        public const string BASIC_UNIT = "REF601";

        #region public member
        /// <summary>
        /// Auto-property with its own backing storage. It is separate from the private
        /// _functionalApp index that FormProductTypeCode reads, so setting it does not change the
        /// plus-code text.
        /// </summary>
        public int FunctionalApp { get; set;}
        /// <summary>
        /// Returns the order-code text. When any of the seven indexes tested here is negative, the
        /// stored text is returned as it is; otherwise the text is rebuilt by parse. Set leaves an
        /// index at -1 when it cannot find a field's text in its list. Example: the standard
        /// character passed to Set is missing from _asStandard, so _standard is -1 and Get returns
        /// the 16 characters given to Set. _ied is not part of this test.
        /// </summary>
        public string Get()
        {
            //	Create Order Code Header
            if (_standard < 0 || _analogInputsOutputs < 0 || _binaryInputsOutputs < 0 || _serialComm < 0 || _commProtocol < 0 || _powerSupply < 0 || _version < 0)
                return _OrderNumber;
            _OrderNumber = parse();

            return _OrderNumber;
        }

        /// <summary>
        /// Concatenates the list entry at each current index in the fixed order IED, standard,
        /// analog, binary, serial, protocol, power supply, version. With entries of the lengths Set
        /// expects this gives 6+1+2+2+1+1+1+2 = 16 characters. The ArrayList indexer throws
        /// ArgumentOutOfRangeException for an index outside its list, including -1. The lists must
        /// therefore be filled by SetIdentityStrings before parse runs with the constructor's zero
        /// indexes.
        /// </summary>
        private string parse()
        {
            String result = "";
            //	Create Order Code Header

            result += _asIED[_ied];
            result += _asStandard[_standard];
            result += _asAnalogInputsOutputs[_analogInputsOutputs];
            result += _asBinaryInputsOutputs[_binaryInputsOutputs];
            result += _asSerialComm[_serialComm];
            result += _asCommProtocol[_commProtocol];
            result += _asPowerSupply[_powerSupply];
            result += _asVersion[_version];

            return result;
        }

        /// <summary>
        /// Field selector for CheckFieldValidity. Reserved has no case there, so it falls through
        /// to the final result of true.
        /// </summary>
        public enum FieldType
        {
            IED, Standard, AnalogInputsOutputs, BinaryInputsOutputs, SerialComm, CommProtocol, PowerSupply, Reserved, Version
        }

        /// <summary>
        /// Returns false when text equals an entry already in the chosen field's list, using
        /// ordinal, case-sensitive string equality, and true otherwise. An empty list or the
        /// Reserved field always gives true. Example: with _asStandard holding "A" and "B",
        /// (Standard, "B") gives false and (Standard, "C") gives true.
        /// </summary>
        public bool CheckFieldValidity(FieldType ftype, string text)
        {
            switch (ftype)
            {
                case FieldType.IED:
                    for (int i = 0; i < _asIED.Count; i++)
                    {
                        if (text == (string)_asIED[i]) return false;
                    }
                    break;

                case FieldType.Standard:
                    for (int i = 0; i < _asStandard.Count; i++)
                    {
                        if (text == (string)_asStandard[i]) return false;
                    }
                    break;


                case FieldType.AnalogInputsOutputs:
                    for (int i = 0; i < _asAnalogInputsOutputs.Count; i++)
                    {
                        if (text == (string)_asAnalogInputsOutputs[i]) return false;
                    }
                    break;

                case FieldType.BinaryInputsOutputs:
                    for (int i = 0; i < _asBinaryInputsOutputs.Count; i++)
                    {
                        if (text == (string)_asBinaryInputsOutputs[i]) return false;
                    }
                    break;

                case FieldType.SerialComm:
                    for (int i = 0; i < _asSerialComm.Count; i++)
                    {
                        if (text == (string)_asSerialComm[i]) return false;
                    }
                    break;

                case FieldType.CommProtocol:
                    for (int i = 0; i < _asCommProtocol.Count; i++)
                    {
                        if (text == (string)_asCommProtocol[i]) return false;
                    }
                    break;

                case FieldType.PowerSupply:
                    for (int i = 0; i < _asPowerSupply.Count; i++)
                    {
                        if (text == (string)_asPowerSupply[i]) return false;
                    }
                    break;

                case FieldType.Version:
                    for (int i = 0; i < _asVersion.Count; i++)
                    {
                        if (text == (string)_asVersion[i]) return false;
                    }
                    break;
            }
            return true;
        }

        /// <summary>
        /// Gets all analog inputs and outputs.
        /// </summary>
        public string GetAnalogInputsOutputs()
        {
            // Returns the entry at the current index. A -1 left by Set, or an index past the end
            // of the list, makes the ArrayList indexer throw ArgumentOutOfRangeException instead
            // of returning an empty string. The other single-field getters below behave the same
            // way with their own list and index.
            return _asAnalogInputsOutputs[_analogInputsOutputs].ToString();
        }

        /// <summary>
        /// Gets all binary inputs and outputs.
        /// </summary>
        public string GetBinaryInputsOutputs()
        {
            return _asBinaryInputsOutputs[_binaryInputsOutputs].ToString();
        }

        /// <summary>
        /// Gets serial comples.
        /// </summary>
        public string GetSerialComm()
        {
            return _asSerialComm[_serialComm].ToString();
        }

        /// <summary>
        /// Gets all identityinformations.
        /// </summary>
        public string GetIED()
        {
            return _asIED[_ied].ToString();
        }

        /// <summary>
        /// Gets the Communication protocol.
        /// </summary>
        public string GetCommProtocol()
        {
            return _asCommProtocol[_commProtocol].ToString();
        }

        /// <summary>
        /// Gets the power supply.
        /// </summary>
        public string GetPowerSupply()
        {
            return _asPowerSupply[_powerSupply].ToString();
        }

        /// <summary>
        /// Gets the standard.
        /// </summary>
        public string GetStandard()
        {
            return _asStandard[_standard].ToString();
        }

        /// <summary>
        /// Gets the reserved codes.
        /// </summary>
        public string GetReserved()
        {
            return _asReserved[_reserved].ToString();
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        public string GetVersion()
        {
            return _asVersion[_version].ToString();
        }
        #endregion

        #region Private
        /// <summary>
        /// Cached order-code text. Set stores the caller's string here verbatim, while the property
        /// setters and Get overwrite it with parse output. Get returns it unchanged whenever one of
        /// its checked indexes is negative.
        /// </summary>
        string _OrderNumber;

        /// <summary>
        /// Indexes read by FormProductTypeCode and its helpers to pick plus codes and codes from
        /// the as... lists. As int fields they start at 0, which selects the first entry of each
        /// list when those methods read them.
        /// </summary>
        int _mounting;
        int _mainApp;
        int _iedType;
        int _functionalApp;
        int _aIO;
        int _bIO;
        int _commSerial;
        int _serialSoftware;
        int _serialEthernet;
        int _commEthernet;
        int _commSoftware;
        int _language;
        int _frontPanel;
        int _option_1;
        int _option_2;

        // Identity codes
        int _ied;
        /// <summary>
        /// Indexes into the private identity lists below, one per order-code field. Set writes -1
        /// into any of them whose text it cannot find, and Get treats a negative value as a reason
        /// to keep the stored text.
        /// </summary>
        int _standard;
        int _analogInputsOutputs;
        int _binaryInputsOutputs;
        int _serialComm;
        int _commProtocol;
        int _powerSupply;

		// Reserved;
		int _reserved;

        // Version
        int _version;

        /// <summary>
        /// Public code lists filled by callers. Several are read in step with a private plus-code
        /// list at the same position: asIedTypes[i] with _asIedTypePlusCodes[i],
        /// asSerialSoftwares[i] with _asSerialSoftwarePlusCodes[i], asCommSoftwares[i] with
        /// _asCommSoftwarePlusCodes[i], and asSerialEthernets[i] with
        /// _asSerialEthernetPlusCodes[i]. Each pair must keep the same order. The plus-code side
        /// must be at least as long, or the indexer throws on a hit past its end.
        /// </summary>
        public ArrayList asMountings = new ArrayList();
        public ArrayList asStandards = new ArrayList();
        public ArrayList asMainApps = new ArrayList();
        public ArrayList asIedTypes = new ArrayList();
        public ArrayList asFunctionalApps = new ArrayList();
        public ArrayList asAios = new ArrayList();
        public ArrayList asBios = new ArrayList();
        public ArrayList asCommSerials = new ArrayList();
        public ArrayList asSerialEthernets = new ArrayList();
        public ArrayList asSerialSoftwares = new ArrayList();
        public ArrayList asCommEthernets = new ArrayList();
        public ArrayList asCommSoftwares = new ArrayList();
        public ArrayList asCommProtocols = new ArrayList();
        public ArrayList asLanguages = new ArrayList();
        public ArrayList asFrontPanels = new ArrayList();
        public ArrayList asOptions_1 = new ArrayList();
        public ArrayList asOptions_2 = new ArrayList();
        public ArrayList asPowerSupplies = new ArrayList();
		public ArrayList asReserved = new ArrayList();
        public ArrayList asVersions = new ArrayList();

        /// <summary>
        /// Plus-code texts that InitPlusCodes loads from the Digit groups of the product-type XML,
        /// one list per group, filtered by OrderCodeVersion. FormProductTypeCode indexes them with
        /// the matching private index and skips an entry that is empty or out of range.
        /// </summary>
        ArrayList _asMountingPlusCodes = new ArrayList();
        ArrayList _asStandardPlusCodes = new ArrayList();
        ArrayList _asMainAppPlusCodes = new ArrayList();
        ArrayList _asIedTypePlusCodes = new ArrayList();
        ArrayList _asFunctionalAppPlusCodes = new ArrayList();
        ArrayList _asAioPlusCodes = new ArrayList();
        ArrayList _asBioPlusCodes = new ArrayList();
        ArrayList _asCommSerialPlusCodes = new ArrayList();
        ArrayList _asSerialEthernetPlusCodes = new ArrayList();
        ArrayList _asSerialSoftwarePlusCodes = new ArrayList();
        ArrayList _asCommEthernetPlusCodes = new ArrayList();
        ArrayList _asCommSoftwarePlusCodes = new ArrayList();
        ArrayList _asCommProtocolPlusCodes = new ArrayList();
        ArrayList _asLanguagePlusCodes = new ArrayList();
        ArrayList _asFrontPanelPlusCodes = new ArrayList();
        ArrayList _asOption_1_PlusCodes = new ArrayList();
        ArrayList _asOption_2_PlusCodes = new ArrayList();
        ArrayList _asPowerSupplyPlusCodes = new ArrayList();
        ArrayList _asReservedPlusCodes = new ArrayList();
        ArrayList _asVersionPlusCodes = new ArrayList();

        /// <summary>
        /// Identity lists indexed by parse, Set, CheckFieldValidity and the field getters.
        /// SetIdentityStrings replaces all of them except _asReserved.
        /// </summary>
        ArrayList _asIED = new ArrayList();
        ArrayList _asStandard = new ArrayList();
        ArrayList _asAnalogInputsOutputs = new ArrayList();
        ArrayList _asBinaryInputsOutputs = new ArrayList();
        ArrayList _asSerialComm = new ArrayList();
        ArrayList _asCommProtocol = new ArrayList();
        ArrayList _asPowerSupply = new ArrayList();
        ArrayList _asReserved = new ArrayList();
        ArrayList _asVersion = new ArrayList();
        #endregion

        #region Constructors

        /// <summary>
        /// The Constructor. Loads the IdentityStrings.
        /// </summary>
        public OrderNumber()
        {
            // All indexes start at 0 and every list starts empty. A property setter or Get called
            // before SetIdentityStrings therefore reaches parse with index 0 into empty lists and
            // throws.
            _OrderNumber = "";

            _ied = 0;
            _standard = 0;
            _analogInputsOutputs = 0;
            _binaryInputsOutputs = 0;
            _serialComm = 0;
            _commProtocol = 0;
            _powerSupply = 0;
            _reserved = 0;
            _version = 0;
        }
        #endregion

        /// <summary>
        /// Set codes
        /// </summary>
        public void SetIdentityStrings(String[] asIED, String[] asStandard, String[] asAnalogInputsOutputs, String[] asBinaryInputsOutputs,
            String[] asSerialComm, String[] asCommProtocol, String[] asPoweSupply, String[] asVersion)
        {
            // Every list is cleared before any list is refilled. If one array is null, AddRange
            // throws ArgumentNullException and the lists after it are left empty. Array order
            // fixes the index each text gets, which Set and the property setters then rely on.
            // _asReserved is not touched.
            _asIED.Clear();
            _asStandard.Clear();
            _asAnalogInputsOutputs.Clear();
            _asBinaryInputsOutputs.Clear();
            _asSerialComm.Clear();
            _asCommProtocol.Clear();
            _asPowerSupply.Clear();
            _asVersion.Clear();

            _asIED.AddRange(asIED);
            _asStandard.AddRange(asStandard);
            _asAnalogInputsOutputs.AddRange(asAnalogInputsOutputs);
            _asBinaryInputsOutputs.AddRange(asBinaryInputsOutputs);
            _asSerialComm.AddRange(asSerialComm);
            _asCommProtocol.AddRange(asCommProtocol);
            _asPowerSupply.AddRange(asPoweSupply);
            _asVersion.AddRange(asVersion);
        }

        #region Getting Properties

        /// <summary>
        /// Each field property stores the new index and then rebuilds _OrderNumber through parse.
        /// Because the index is stored first, an out-of-range value leaves the field changed while
        /// parse throws and _OrderNumber keeps its old text. The setters do not go through Get's
        /// negative-index check, so assigning -1 also throws from parse.
        /// </summary>
        public int Ied
        {
            get
            {
                return _ied;
            }
            set
            {
                _ied = value;
                _OrderNumber = parse();
            }
        }
        public int Standard
        {
            get
            {
                return _standard;
            }
            set
            {
                _standard = value;
                _OrderNumber = parse();
            }
        }
        public int AnalogInputsOutputs
        {
            get
            {
                return _analogInputsOutputs;
            }
            set
            {
                _analogInputsOutputs = value;
                _OrderNumber = parse();
            }
        }
        public int BinaryInputsOutputs
        {
            get
            {
                return _binaryInputsOutputs;
            }
            set
            {
                _binaryInputsOutputs = value;
                _OrderNumber = parse();
            }
        }
        public int SerialComm
        {
            get
            {
                return _serialComm;
            }
            set
            {
                _serialComm = value;
                _OrderNumber = parse();
            }
        }
        public int CommProtocol
        {
            get
            {
                return _commProtocol;
            }
            set
            {
                _commProtocol = value;
                _OrderNumber = parse();
            }
        }
        public int PowerSupply
        {
            get
            {
                return _powerSupply;
            }
            set
            {
                _powerSupply = value;
                _OrderNumber = parse();
            }
        }
        public int Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                _OrderNumber = parse();
            }
        }
        /// <summary>
        /// parse does not read _reserved, so this setter rebuilds the same text. _reserved is read
        /// only by GetReserved and FormProductTypeCode.
        /// </summary>
        public int Reserved
        {
            get
            {
                return _reserved;
            }
            set
            {
                _reserved = value;
                _OrderNumber = parse();
            }
        }

        /// <summary>
        /// Accepts only a string of exactly 16 characters; any other length, longer ones included,
        /// leaves every field unchanged, and a null string throws NullReferenceException. The text
        /// is kept verbatim, and each field is found by position: standard at 6, analog at 7-8,
        /// binary at 9-10, serial at 11, protocol at 12, power supply at 13 and version at 14-15.
        /// Characters 0-5 are not looked up, so _ied keeps its value. Example: if characters 9-10
        /// are not in _asBinaryInputsOutputs, IndexOf gives -1 and Get afterwards returns the
        /// passed string.
        /// </summary>
        public void Set(string OrderNumber)
        {
            if ( OrderNumber.Length == 16 )
            {
                _OrderNumber = OrderNumber;

                // The Digit Location values read by Xml_ReadProductTypeCodes line up with these
                // offsets as index = 5 + location. Location 1 is index 6, '2+3' is 7-8, '4+5' is
                // 9-10, and '9' starts the version at 14.
                _standard = _asStandard.IndexOf(OrderNumber.Substring(6, 1));
                _analogInputsOutputs = _asAnalogInputsOutputs.IndexOf(OrderNumber.Substring(7, 2));
                _binaryInputsOutputs = _asBinaryInputsOutputs.IndexOf(OrderNumber.Substring(9, 2));
                _serialComm = _asSerialComm.IndexOf(OrderNumber.Substring(11, 1));
                _commProtocol = _asCommProtocol.IndexOf(OrderNumber.Substring(12, 1));
                _powerSupply = _asPowerSupply.IndexOf(OrderNumber.Substring(13, 1));
                _version = _asVersion.IndexOf(OrderNumber.Substring(14, 2));
            }
        }

        #endregion

        /// <summary>
        /// Initializing structured order codes from XML files
        /// </summary>
        /// <remarks>
        /// Code structure for ordering various combinations of basic units, products types, including new Software, Option Codes. 
        /// </remarks>
        public void InitOptions()
        {
        }

        #region PlusCodes

        /// <summary>
        /// File base names of the product-type XML and resource files. The array holds a single
        /// placeholder until Init_ProductTypes copies the list from the IED's property descriptor.
        /// A loader that runs before that tries to open "Uninitialized.xml".
        /// </summary>
        public string[] v_ProductTypes = { "Uninitialized" };

        /// <summary>
        /// Reading the order codes from the XML connectivity package files
        /// </summary>
        private void Xml_ReadProductTypeCodes(string ConnectivityPackagePath)
        {
            // Fills the identity lists from "<type>.xml" in the given folder, for each name in the
            // type list copied from ConPackUtilities.OrderNumber. Each type's BasicUnits and seven
            // Digit groups are passed to SetIdentityStrings in one call, so with several types
            // only the last type read without error remains. Any exception, such as a missing file
            // or node, is swallowed. The lists then keep what the last completed
            // SetIdentityStrings call left.
            string filePath = "";
            XmlDocument xDoc_ptc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            xDoc_ptc.XmlResolver = null;
            try
            {
                // Copies the list from the shared instance; when this object is that instance, the
                // assignment changes nothing.
                v_ProductTypes = ConPackUtilities.OrderNumber.v_ProductTypes;
                foreach (string type in v_ProductTypes)
                {
                    filePath = Path.Combine(ConnectivityPackagePath, type + ".xml");
                    xDoc_ptc.Load(filePath);
                    // BasicUnitCode values become the IED list. The Name values are read as
                    // dictionary values, but only the keys are passed on.
                    Dictionary<string, string> ptcAttribs = xml_ReadOrderCodes(ref xDoc_ptc, "/ProductTypeCode/BasicUnits", new string[] { "BasicUnitCode", "Name" });
                    Dictionary<string, string> ocsAttribs1 = xml_ReadOrderCodes(ref xDoc_ptc, "/ProductTypeCode/OrderCodes/Digit[@Location = '1']", new string[] { "value", "name" });
                    Dictionary<string, string> ocsAttribs2 = xml_ReadOrderCodes(ref xDoc_ptc, "/ProductTypeCode/OrderCodes/Digit[@Location = '2+3']", new string[] { "value", "name" });
                    Dictionary<string, string> ocsAttribs3 = xml_ReadOrderCodes(ref xDoc_ptc, "/ProductTypeCode/OrderCodes/Digit[@Location = '4+5']", new string[] { "value", "name" });
                    Dictionary<string, string> ocsAttribs4 = xml_ReadOrderCodes(ref xDoc_ptc, "/ProductTypeCode/OrderCodes/Digit[@Location = '6']", new string[] { "value", "name" });
                    Dictionary<string, string> ocsAttribs5 = xml_ReadOrderCodes(ref xDoc_ptc, "/ProductTypeCode/OrderCodes/Digit[@Location = '7']", new string[] { "value", "name" });
                    Dictionary<string, string> ocsAttribs6 = xml_ReadOrderCodes(ref xDoc_ptc, "/ProductTypeCode/OrderCodes/Digit[@Location = '8']", new string[] { "value", "name" });
                    Dictionary<string, string> ocsAttribs7 = xml_ReadOrderCodes(ref xDoc_ptc, "/ProductTypeCode/OrderCodes/Digit[@Location = '9']", new string[] { "value", "name" });

                    SetIdentityStrings(ptcAttribs.Keys.ToList<string>().ToArray(),
                        ocsAttribs1.Keys.ToList<string>().ToArray(),
                        ocsAttribs2.Keys.ToList<string>().ToArray(),
                        ocsAttribs3.Keys.ToList<string>().ToArray(),
                        ocsAttribs4.Keys.ToList<string>().ToArray(),
                        ocsAttribs5.Keys.ToList<string>().ToArray(),
                        ocsAttribs6.Keys.ToList<string>().ToArray(),
                        ocsAttribs7.Keys.ToList<string>().ToArray()
                        );
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps attribute attribs[0] to attribute attribs[1] for every child of the single node at
        /// xPath, keeping the first pair when a key repeats. Example: children (A,x), (A,y), (B,z)
        /// give {A:x, B:z}. A missing node makes node null and the loop throws
        /// NullReferenceException. So does a child lacking either attribute, or one with no
        /// attribute collection such as a comment. Xml_ReadProductTypeCodes catches both.
        /// </summary>
        private Dictionary<string, string> xml_ReadOrderCodes(ref XmlDocument xDoc, string xPath, string[] attribs)
        {
            Dictionary<string, string> ptcAttribs = new Dictionary<string, string>();
            XmlNode node = xDoc.SelectSingleNode(xPath);
            foreach (XmlNode node1 in node.ChildNodes)
            {
                if (node1.Attributes[attribs[0].ToString()].Value.ToString() != null 
                    && !ptcAttribs.ContainsKey(node1.Attributes[attribs[0].ToString()].Value.ToString()))
                {
                    ptcAttribs.Add(node1.Attributes[attribs[0].ToString()].Value.ToString(), node1.Attributes[attribs[1].ToString()].Value.ToString());
                }
            }
            return ptcAttribs;
        }

        /// <summary>
        /// Initialize options
        /// </summary>
        public void InitPlusCodes()
        {
            // Does nothing until l_ProductTypeCodes holds data, as filled by the nso overload of
            // Xml_ReadProductTypeCodes. Otherwise every plus-code list is replaced with the
            // OptionCode values of its Digit Group in the shared document, filtered by the current
            // OrderCodeVersion. Both the version and the document must be set before this runs; a
            // released document makes SelectNodes throw.
            if (l_ProductTypeCodes == null || l_ProductTypeCodes.Count == 0)
            {
                return;
            }

            _asMountingPlusCodes         = Xml_ReadOrderCode_ProductTypeCodes("Mountings");
            _asStandardPlusCodes         = Xml_ReadOrderCode_ProductTypeCodes("Standards");
            _asMainAppPlusCodes          = Xml_ReadOrderCode_ProductTypeCodes("MainApps");
            _asIedTypePlusCodes          = Xml_ReadOrderCode_ProductTypeCodes("IED_type");
            _asFunctionalAppPlusCodes    = Xml_ReadOrderCode_ProductTypeCodes("FunctionalApps");
            _asAioPlusCodes              = Xml_ReadOrderCode_ProductTypeCodes("Aios");
            _asBioPlusCodes              = Xml_ReadOrderCode_ProductTypeCodes("Bios");
            _asCommSerialPlusCodes       = Xml_ReadOrderCode_ProductTypeCodes("CommSerials");
            _asSerialEthernetPlusCodes     = Xml_ReadOrderCode_ProductTypeCodes("SerialEthernets");
            _asSerialSoftwarePlusCodes   = Xml_ReadOrderCode_ProductTypeCodes("SerialSoftwares");
            _asCommEthernetPlusCodes      = Xml_ReadOrderCode_ProductTypeCodes("CommEthernets");
            _asCommSoftwarePlusCodes     = Xml_ReadOrderCode_ProductTypeCodes("CommSoftwares");
            _asCommProtocolPlusCodes     = Xml_ReadOrderCode_ProductTypeCodes("CommProtocols");
            _asLanguagePlusCodes         = Xml_ReadOrderCode_ProductTypeCodes("Languages");
            _asFrontPanelPlusCodes       = Xml_ReadOrderCode_ProductTypeCodes("FrontPanels");
            _asOption_1_PlusCodes        = Xml_ReadOrderCode_ProductTypeCodes("Options_1");
            _asOption_2_PlusCodes        = Xml_ReadOrderCode_ProductTypeCodes("Options_2");
            _asPowerSupplyPlusCodes      = Xml_ReadOrderCode_ProductTypeCodes("PowerSupplies");
            _asReservedPlusCodes         = Xml_ReadOrderCode_ProductTypeCodes("Reserved");
            _asVersionPlusCodes          = Xml_ReadOrderCode_ProductTypeCodes("Versions");
        }

        /// <summary>
        /// Get the work combination and basic unit codes from XML
        /// </summary>
        /// <returns></returns>
        public string FormProductTypeCode()
        {
            // Builds the plus-code text: the IED type plus code first, then " + code" for each
            // group in the fixed order power supply, mounting, front panel, standard, main app,
            // functional app, analog, binary, communication combinations, protocol, language,
            // option 1, option 2, reserved and version. A group is skipped when its index is
            // outside its list or its entry is empty. Example: IED plus code "P", power-supply
            // entry "Q" and every other entry empty give "P + Q".
            string osCode = "";
            osCode = GetIedTypePlusCode();

            // Without an IED type plus code the whole result is empty.
            // CreateSubTypeConfFile_FromAd then takes the mask-based modules lookup instead of the
            // name-based one.
            if (osCode == "") return "";

            if (_powerSupply > -1 && _powerSupply < _asPowerSupplyPlusCodes.Count &&
                _asPowerSupplyPlusCodes[_powerSupply].ToString() != "")
                osCode += " + " + (string)_asPowerSupplyPlusCodes[_powerSupply];
            if (_mounting > -1 && _mounting < _asMountingPlusCodes.Count &&
                _asMountingPlusCodes[_mounting].ToString() != "")
                osCode += " + " + (string)_asMountingPlusCodes[_mounting];
            if (_frontPanel > -1 && _frontPanel < _asFrontPanelPlusCodes.Count &&
                _asFrontPanelPlusCodes[_frontPanel].ToString() != "")
                osCode += " + " + (string)_asFrontPanelPlusCodes[_frontPanel];
            if (_standard > -1 && _standard < _asStandardPlusCodes.Count &&
                _asStandardPlusCodes[_standard].ToString() != "")
                osCode += " + " + (string)_asStandardPlusCodes[_standard];
            if (_mainApp > -1 && _mainApp < _asMainAppPlusCodes.Count &&
                _asMainAppPlusCodes[_mainApp].ToString() != "")
                osCode += " + " + (string)_asMainAppPlusCodes[_mainApp];
            if (_functionalApp > -1 && _functionalApp < _asFunctionalAppPlusCodes.Count &&
                _asFunctionalAppPlusCodes[_functionalApp].ToString() != "")
                osCode += " + " + (string)_asFunctionalAppPlusCodes[_functionalApp];
            if (_aIO > -1 && _aIO < _asAioPlusCodes.Count &&
                _asAioPlusCodes[_aIO].ToString() != "")
                osCode += " + " + (string)_asAioPlusCodes[_aIO];
            if (_bIO > -1 && _bIO < _asBioPlusCodes.Count &&
                _asBioPlusCodes[_bIO].ToString() != "")
                osCode += " + " + (string)_asBioPlusCodes[_bIO];
            // These helpers return text that already starts with " + ", or an empty string, so
            // they are appended without a separator. All three read _commSerial and _commEthernet,
            // so the communication settings can add up to three parts.
            osCode += GetCommSerialPlusCodes();
            osCode += GetCommEthernetPlusCodes();
            osCode += GetSerialEthernetPlusCodes();

            if (_commProtocol > -1 && _commProtocol < _asCommProtocolPlusCodes.Count &&
                _asCommProtocolPlusCodes[_commProtocol].ToString() != "")
                osCode += " + " + (string)_asCommProtocolPlusCodes[_commProtocol];
            if (_language > -1 && _language < _asLanguagePlusCodes.Count &&
                _asLanguagePlusCodes[_language].ToString() != "")
                osCode += " + " + (string)_asLanguagePlusCodes[_language];
            if (_option_1 > -1 && _option_1 < _asOption_1_PlusCodes.Count &&
                _asOption_1_PlusCodes[_option_1].ToString() != "")
                osCode += " + " + (string)_asOption_1_PlusCodes[_option_1];
            if (_option_2 > -1 && _option_2 < _asOption_2_PlusCodes.Count &&
                _asOption_2_PlusCodes[_option_2].ToString() != "")
                osCode += " + " + (string)_asOption_2_PlusCodes[_option_2];
            if (_reserved > -1 && _reserved < _asReservedPlusCodes.Count &&
                _asReservedPlusCodes[_reserved].ToString() != "")
                osCode += " + " + (string)_asReservedPlusCodes[_reserved];

            if (_version > -1 && _version < _asVersionPlusCodes.Count &&
                _asVersionPlusCodes[_version].ToString() != "") osCode += " + " + (string)_asVersionPlusCodes[_version];

            return osCode;
        }

        /// <summary>
        /// Get the look for the work codes
        /// </summary>
        /// <returns></returns>
        public string GetIedTypePlusCode()
        {
            // Joins the mounting, standard and main-app codes and returns the IED type plus code
            // at the first position where asIedTypes holds that joined text; no match returns an
            // empty string. A code whose index is out of range adds nothing to the join. Example:
            // mounting "M", standard "S" and main app "A" look for "MSA"; finding it at position 2
            // returns _asIedTypePlusCodes[2].
            string mtCode = "";
            string stCode = "";
            string itCode = "";
            
            // An empty IED type plus-code list ends the lookup here. That also makes
            // FormProductTypeCode return an empty string when InitPlusCodes has loaded nothing.
            if (_asIedTypePlusCodes.Count == 0) return "";
            
            if (_mounting > -1 && _mounting < asMountings.Count) mtCode = asMountings[_mounting].ToString();
            // _standard indexes both _asStandard in parse and asStandards here, so the two lists
            // must list the standards in the same order.
            if (_standard > -1 && _standard < asStandards.Count) stCode = asStandards[_standard].ToString();
            if (_mainApp > -1 && _mainApp < asMainApps.Count) itCode = asMainApps[_mainApp].ToString();

            for (int i = 0; i < asIedTypes.Count; i++)
            {
                if (asIedTypes[i].ToString() == (mtCode + stCode + itCode))
                    return _asIedTypePlusCodes[i].ToString();
            }
            return "";
        }

        /// <summary>
        /// Prefers a serial software plus code. The serial code is joined with the option 1 code,
        /// or used alone when option 1 is out of range, and looked up in asSerialSoftwares; the
        /// first hit returns the plus code at that position. Without a hit, the serial group's own
        /// plus code is used, and an empty or missing one gives an empty string. Example: serial
        /// "S2" with option 1 "F" searches for "S2F".
        /// </summary>
        public string GetCommSerialPlusCodes()
        {
            if (_commSerial < 0 || _commSerial >= asCommSerials.Count) return "";

            string commSerial = asCommSerials[_commSerial].ToString();
            string option1 = "";
            if (_option_1 > -1 && _option_1 < asOptions_1.Count) option1 = asOptions_1[_option_1].ToString();

            for (int i = 0; i < asSerialSoftwares.Count; i++)
            {
                if (asSerialSoftwares[i].ToString() == (commSerial + option1))
                    return " + " + _asSerialSoftwarePlusCodes[i].ToString();
            }
            
            if (_commSerial > -1 && _commSerial < _asCommSerialPlusCodes.Count &&
                _asCommSerialPlusCodes[_commSerial].ToString() != "")
                return " + " + _asCommSerialPlusCodes[_commSerial].ToString();

            return "";
        }

        /// <summary>
        /// Same precedence as GetCommSerialPlusCodes. The ethernet code is joined with the option 1
        /// code and looked up in asCommSoftwares with _asCommSoftwarePlusCodes.
        /// _asCommEthernetPlusCodes is the fallback when nothing matches.
        /// </summary>
        public string GetCommEthernetPlusCodes()
        {
            if (_commEthernet < 0 || _commEthernet >= asCommEthernets.Count) return "";

            string commEthernet = asCommEthernets[_commEthernet].ToString();
            string option1 = "";
            if (_option_1 > -1 && _option_1 < asOptions_1.Count) option1 = asOptions_1[_option_1].ToString();

            for (int i = 0; i < asCommSoftwares.Count; i++)
            {
                if (asCommSoftwares[i].ToString() == (commEthernet + option1))
                    return " + " + _asCommSoftwarePlusCodes[i].ToString();
            }
            if (_commEthernet > -1 && _commEthernet < _asCommEthernetPlusCodes.Count &&
                _asCommEthernetPlusCodes[_commEthernet].ToString() != "")
                return " + " + _asCommEthernetPlusCodes[_commEthernet].ToString();

            return "";
        }

        /// <summary>
        /// Needs both a serial and an ethernet code in range, else returns an empty string. Their
        /// joined text is looked up in asSerialEthernets, and a hit returns the plus code at the
        /// same position. Without a hit, the fallback is indexed by _serialEthernet rather than by
        /// either communication index. Example: serial "S1" and ethernet "E3" search for "S1E3".
        /// </summary>
        public string GetSerialEthernetPlusCodes()
        {
            if (_commSerial < 0 || _commSerial >= asCommSerials.Count) return "";

            string commSerial = asCommSerials[_commSerial].ToString();
            
            if (_commEthernet < 0 || _commEthernet >= asCommEthernets.Count) return "";

            string commEthernet = asCommEthernets[_commEthernet].ToString();

            for (int i = 0; i < asSerialEthernets.Count; i++)
            {
                if (asSerialEthernets[i].ToString() == (commSerial + commEthernet))
                    return " + " + _asSerialEthernetPlusCodes[i].ToString();
            }
            if (_serialEthernet > -1 && _serialEthernet < _asSerialEthernetPlusCodes.Count &&
                _asSerialEthernetPlusCodes[_serialEthernet].ToString() != "")
                return " + " + _asSerialEthernetPlusCodes[_serialEthernet].ToString();

            return "";
        }
        #endregion

        #region Rules

        /// <summary>
        /// Initialize the rule list.
        /// </summary>
        public void InitRules()
        {
            // Replaces the four rule lists with the texts of the version-matching children of
            // ValidOrderCodes/<group>. It reads the shared document, so it must run after
            // OrderCodeVersion is set and before Xml_Dispose, as Init_OrderCodeData does. A group
            // missing from the XML gives an empty list, for which every IsValid... check returns
            // false.
            SetFunctionalAppRules(Xml_ReadOrderCode_Rules("FunctionalApplication"));
            SetCommunicationRules(Xml_ReadOrderCode_Rules("Communication"));
            SetSoftwareRules(Xml_ReadOrderCode_Rules("Software"));
            SetStandardRules(Xml_ReadOrderCode_Rules("Standard"));
        }

        /// <summary>
        /// Gets the valid code rule that is most similar to the given code part
        /// </summary>
        /// <param name="lRules">Rules to be examined.</param>
        /// <param name="iLocation">The location of the character in the order code.</param>
        /// <param name="iLength">The length of the given order code.</param>
        /// <param name="tCode">Code combination or code.</param>
        /// <returns>Code if the given ordercode match the ordercode</returns>
        public string GetClosestValidRule(ref ArrayList lRules, int iLocation, int iLength, string tCode)
        {
            // Returns the rule with the most characters equal to tCode position by position. With
            // iLocation 0 or more, a rule counts only when its slice from iLocation of length
            // iLength equals the same slice of tCode; a negative iLocation lets every rule count.
            // Only a strictly higher count replaces the best, so ties keep the earlier rule, and a
            // best count of 0 returns an empty string. Example: tCode "ABCD", rules "ABXX" and
            // "ABCX", location 0, length 2: both pass the slice test with counts 2 and 3, so the
            // result is "ABCX".
            int iLargestCount = 0;
            string tClosestCode = "";

            // A tCode too short to hold the slice returns an empty string before any rule is
            // looked at.
            if (tCode.Length < (iLocation + iLength))
            {
                return "";
            }

            foreach (string t in lRules)
            {
                // A "*" rule, whitespace ignored, returns tCode itself as soon as it is reached.
                // Rules before it have been scored, but their best result is dropped.
                if (t.Trim() == "*")
                {
                    return tCode;
                }
                if (iLocation >= 0)
                {
                    // A rule shorter than iLocation + iLength makes Substring throw
                    // ArgumentOutOfRangeException, which is not caught here. The foreach also
                    // casts every entry to string, so a non-string entry throws
                    // InvalidCastException.
                    if (t.Substring(iLocation, iLength) == tCode.Substring(iLocation, iLength))
                    {
                        int cnt = 0;
                        for (int i = 0; i < System.Math.Min(t.Length, tCode.Length); i++)
                            if (t[i] == tCode[i]) cnt++;
                        if (cnt > iLargestCount)
                        {
                            tClosestCode = t;
                            iLargestCount = cnt;
                        }
                    }
                }
                else
                {
                    int cnt = 0;
                    for (int i = 0; i < System.Math.Min(t.Length, tCode.Length); i++)
                        if (t[i] == tCode[i]) cnt++;
                    if (cnt > iLargestCount)
                    {
                        tClosestCode = t;
                        iLargestCount = cnt;
                    }
                }
            }
            return tClosestCode;
        }

        /// <summary>
        /// Gets the valid rule that is most similar to the given code part
        /// </summary>
        /// <param name="iLocation">The location of the character in the order code.</param>
        /// <param name="iLenght">The length of the given order code.</param>
        /// <param name="tCode">The code which is examined.</param>
        /// <returns>Code if the activity or data structure object exists</returns>
        public string GetClosestValidFunctionalAppRule(int iLocation, int iLength, string tCode)
        {
            // The four wrappers pass their rule list by ref only to fit the signature;
            // GetClosestValidRule never reassigns it.
            return GetClosestValidRule(ref _FunctionalApplicationRules, iLocation, iLength, tCode);
        }
        public string GetClosestValidStandardRule(int iLocation, int iLength, string tCode)
        {
            return GetClosestValidRule(ref _StandardRules, iLocation, iLength, tCode);
        }
        public string GetClosestValidCommRule(int iLocation, int iLength, string tCode)
        {
            return GetClosestValidRule(ref _CommunicationRules, iLocation, iLength, tCode);
        }
        public string GetClosestValidSoftwareRule(int iLocation, int iLength, string tCode)
        {
            return GetClosestValidRule(ref _SoftwareRules, iLocation, iLength, tCode);
        }

        /// <summary>
        /// Setter method for FunctionalApplicationRules.
        /// </summary>
        /// <param name="Rules">The rules that are setted.</param>
        public void SetFunctionalAppRules(ArrayList Rules)
        {
            // The setters store the caller's ArrayList itself, not a copy. Later changes the
            // caller makes to that list are seen by the IsValid... and GetClosestValid... methods,
            // and the getters below hand out the same list.
            _FunctionalApplicationRules = Rules;
        }
        public void SetStandardRules(ArrayList Rules)
        {
            _StandardRules = Rules;
        }
        public void SetCommunicationRules(ArrayList Rules)
        {
            _CommunicationRules = Rules;
        }
        public void SetSoftwareRules(ArrayList Rules)
        {
            _SoftwareRules = Rules;
        }

        /// <summary>
        /// Getter method for FunctionalApplicationRules.
        /// </summary>
        /// <returns>Returns the rules that are getted.</returns>
        public ArrayList GetFunctionalAppRules()
        {
            return _FunctionalApplicationRules;
        }
        public ArrayList GetCommunicationRules()
        {
            return _CommunicationRules;
        }
        public ArrayList GetSoftwareRules()
        {
            return _SoftwareRules;
        }
        public ArrayList GetStandardRules()
        {
            return _StandardRules;
        }

        /// <summary>
        /// Rule texts from ValidOrderCodes, empty until InitRules or a setter runs. An entry "*"
        /// accepts every code in the IsValid... checks and in GetClosestValidRule.
        /// </summary>
        ArrayList _CommunicationRules = new ArrayList();
        ArrayList _FunctionalApplicationRules = new ArrayList();
        ArrayList _SoftwareRules = new ArrayList();
        ArrayList _StandardRules = new ArrayList();

        /// <summary>
        /// Check if a given communication code is valid
        /// </summary>
        /// <param name="code">Code to be checked for validity.</param>
        /// <returns>Boolean value of the code's validity.</returns>
        public bool IsValidCommunication(string code)
        {
            // True when the list holds code exactly, compared by string equality through
            // ArrayList.Contains, or holds "*". Example: with rules "AB" and "CD", "ab" is false;
            // adding "*" makes every code true.
            return _CommunicationRules.Contains(code) || _CommunicationRules.Contains("*");
        }
        /// <summary>
        /// Check if a given functional app code is valid
        /// </summary>
        /// <param name="code">Code to be checked for validity.</param>
        /// <returns>Boolean value of the code's validity.</returns>
        public bool IsValidFunctionalApp(string code)
        {
            // Same test as IsValidCommunication, against the functional application rules.
            return _FunctionalApplicationRules.Contains(code) || _FunctionalApplicationRules.Contains("*");
        }
        /// <summary>
        /// Check if a given software code is valid
        /// </summary>
        /// <param name="code">Code to be checked for validity.</param>
        /// <returns>Boolean value of the code's validity.</returns>
        public bool IsValidSoftware(string code)
        {
            // Same test as IsValidCommunication, against the software rules.
            return _SoftwareRules.Contains(code) || _SoftwareRules.Contains("*");
        }

        /// <summary>
        /// Check if a given standard code is valid
        /// </summary>
        /// <param name="code">Code to be checked for validity.</param>
        /// <returns>Boolean value of the code's validity.</returns>
        public bool IsValidStandard(string code)
        {
            // Same test as IsValidCommunication, against the standard rules.
            return _StandardRules.Contains(code) || _StandardRules.Contains("*");
        }
        #endregion

        #region OrderCodes_v1.04

        /// <summary>
        /// Drops the document and resource table of the shared instance; l_ProductTypeCodes is
        /// kept. Afterwards Get_ProductTypeCodePage_XmlDoc returns null, so
        /// Xml_ReadOrderCode_Versions and the Xml_ReadOrderCode_... readers throw
        /// NullReferenceException until a loader runs again. The GetConfiguration_of_OrderCode
        /// overloads reload the document themselves when they find it null.
        /// </summary>
        public void Xml_Dispose()
        {
            ConPackUtilities.OrderNumber.xDoc_ProductTypeCodePage = null;
            ConPackUtilities.OrderNumber.resources_ProductTypeCodePage = null;

        }

        /// <summary>
        /// XML document that has been read from the connection package.
        /// This document includes configured options visible to the user and rules
        /// </summary>
        private XmlDocument xDoc_ProductTypeCodePage;

        /// <summary>
        /// Resource texts for the loaded document, keyed by resource name. It is null when
        /// ReadResources could not open the file.
        /// </summary>
        private Hashtable resources_ProductTypeCodePage;

        /// <summary>
        /// Reading the order codes from the XML connectivity package files.
        /// </summary>
        public List<ProductTypeCodeData> l_ProductTypeCodes;

        /// <summary>
        /// Reading the order codes from the XML connectivity package files
        /// </summary>
        public void Xml_ReadProductTypeCodes(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            // Rebuilds l_ProductTypeCodes with one entry per product type: basic units, option
            // code groups and valid option sets from "<type>.xml", with texts from the matching
            // resource file. The list is replaced before the loop. After an exception, which is
            // logged rather than thrown, it holds only the types read before the failure. A null
            // result from GetParentIEDNso makes the path step throw into the same catch.
            string filePath = "";
            string filePath_resources = "";

            xDoc_ProductTypeCodePage = new XmlDocument();
            xDoc_ProductTypeCodePage.XmlResolver = null;
            l_ProductTypeCodes = new List<ProductTypeCodeData>();

            try
            {
                foreach (string type in v_ProductTypes)
                {
                    // The assembly is found through the descriptor instance for the parent IED's
                    // object type name.
                    string assemblyLocation = nso.Kernel.GetObjectTypeDescriptorInstance(GetParentIEDNso(nso).PCMObjectType.Name).GetType().Assembly.Location.ToString();
                    // The package folder is two levels above the folder that holds that assembly.
                    // Example: an assembly at X\a\b\c\lib.dll gives GetParent X\a\b\c, and the two
                    // Parent steps lead to X\a.
                    string actLocation = Directory.GetParent(assemblyLocation).Parent.Parent.FullName;
                    filePath = Path.Combine(actLocation, type + ".xml");
                    // The resource file is "<type>_<language>.resources", or "<type>_en.resources"
                    // when that file does not exist. If neither can be read, ReadResources returns
                    // null and the readers fall back to placeholder or empty texts.
                    filePath_resources = Path.Combine(actLocation, type + "_" + ConPackUtilities.GetLanguage(nso) + ".resources");
                    if (!File.Exists(filePath_resources)) filePath_resources = Path.Combine(actLocation, type + "_en.resources");
                    // Each Load replaces the previous content of the document, so after the loop
                    // it holds the file of the last product type.
                    xDoc_ProductTypeCodePage.Load(filePath);
                    resources_ProductTypeCodePage = ReadResources(filePath_resources);

                    //Read parameters
                    List<BasicUnitData> l_basicUnits = Xml_ReadBasicUnits(ref xDoc_ProductTypeCodePage, ref resources_ProductTypeCodePage);
                    List<OptionCodeGroup> l_optionCodesGroup = Xml_ReadOptionCodes(ref xDoc_ProductTypeCodePage, ref resources_ProductTypeCodePage);
                    List<ValidOptionSet> l_validOptions = Xml_ReadValidOptions(ref xDoc_ProductTypeCodePage, ref resources_ProductTypeCodePage);
                    //Add all read parameters
                    l_ProductTypeCodes.Add(new ProductTypeCodeData(type, l_basicUnits, l_optionCodesGroup, l_validOptions));
                }
            }
            catch (Exception x)
            {
                new PCMToolMessage("Xml_ReadProductTypeCodes: " + x.Message, Category.GeneralTraceError);
            }
        }

        /// <summary>
        /// Loading the order code XML file
        /// </summary>
        public void Xml_LoadProductTypeCodesDoc(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            // Loads only the first product type's XML and resources into this instance, using the
            // same folder and language fallback as the reading overload. Before Init_ProductTypes
            // has run, the first entry is the placeholder and the missing file is logged. Errors
            // are logged and not thrown; the document then stays empty but not null, so
            // SelectNodes on it returns no nodes.
            string filePath = "";
            string filePath_resources = "";
            xDoc_ProductTypeCodePage = new XmlDocument();
            xDoc_ProductTypeCodePage.XmlResolver = null;

            try
            {
                string type = v_ProductTypes[0];
                string assemblyLocation = nso.Kernel.GetObjectTypeDescriptorInstance(GetParentIEDNso(nso).PCMObjectType.Name).GetType().Assembly.Location.ToString();
                string actLocation = Directory.GetParent(assemblyLocation).Parent.Parent.FullName;
                filePath = Path.Combine(actLocation, type + ".xml");
                filePath_resources = Path.Combine(actLocation, type + "_" + ConPackUtilities.GetLanguage(nso) + ".resources");
                if (!File.Exists(filePath_resources)) filePath_resources = Path.Combine(actLocation, type + "_en.resources");
                xDoc_ProductTypeCodePage.Load(filePath);
                resources_ProductTypeCodePage = ReadResources(filePath_resources);
            }
            catch (Exception x)
            {
                new PCMToolMessage("Xml_LoadProductTypeCodesDoc: " + x.Message, Category.GeneralTraceError);
            }
        }

        /// <summary>
        /// Loading the order code XML file
        /// </summary>
        public void Xml_LoadProductTypeCodesDoc(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso, string ConnectivityPackagePath)
        {
            // Loads "<type>.xml" from the given folder for each product type in turn, each Load
            // replacing the content, so the last type's file remains. No resource table is read. A
            // failure is logged, and the document keeps what the last successful Load put in, or
            // stays empty.
            string filePath = "";
            xDoc_ProductTypeCodePage = new XmlDocument();
            xDoc_ProductTypeCodePage.XmlResolver = null;

            try
            {
                foreach (string type in v_ProductTypes)
                {
                    filePath = Path.Combine(ConnectivityPackagePath, type + ".xml");
                    xDoc_ProductTypeCodePage.Load(filePath);
                }
            }
            catch (Exception x)
            {
                new PCMToolMessage("Xml_LoadProductTypeCodesDoc: " + x.Message, Category.GeneralTraceError);
            }
        }

        /// <summary>
        /// Copies every key and value of a .resources file into a Hashtable. A file that cannot be
        /// opened gives null. A failure after the table exists returns the partly filled table; for
        /// example, Hashtable.Add throws on a key already added. The reader is closed in the
        /// finally block on every path.
        /// </summary>
        public Hashtable ReadResources(string path)
        {
            IResourceReader reader = null;
            Hashtable hashtable = null;
            try
            {
                reader = new ResourceReader(path);
                IDictionaryEnumerator enumerator = reader.GetEnumerator();
                hashtable = new Hashtable();
                while (enumerator.MoveNext())
                {
                    hashtable.Add(enumerator.Key, enumerator.Value);
                }
                return hashtable;
            }
            catch
            {
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return hashtable;
        }

        /// <summary>
        /// Reading the object type code.
        /// </summary>
        public List<BasicUnitData> Xml_ReadBasicUnits(ref XmlDocument xDoc, ref Hashtable h_Resources)
        {
            // Reads each BasicUnit element into a BasicUnitData with its function list. The seven
            // attributes read first must all be present; a missing one, or a Function without Id,
            // throws to the catch below, which logs the error and drops the whole unit. A
            // function's text comes from the resources by its Id. Its LN children add their Type,
            // and an LN without Type is skipped alone.
            string baseXpath = "//ProductTypeCode/BasicUnits/BasicUnit";
            XmlNodeList basicUnitNodeList = xDoc.SelectNodes(baseXpath);
            List<BasicUnitData> l_basicUnits = new List<BasicUnitData>();

            List<Function> l_functions = null;
            string f_name = "", f_type = "", f_familyID = "", f_code = "", f_unitSpec = "", f_rev = "", f_lnPrefix = "", f_id = "", f_desc = "";
            

            foreach (XmlNode basicUnitNode in basicUnitNodeList)
            {
                if (basicUnitNode.NodeType == XmlNodeType.EndElement)
                    continue;

                // Cleared for each unit, so a failing unit does not report or inherit values from
                // the one before.
                f_name = f_type = f_desc = f_familyID = f_code = f_unitSpec = f_rev = "";
                f_id = f_lnPrefix = "";
                
                try
                {
                    f_name = basicUnitNode.Attributes["BasicUnitCode"].Value;
                    f_type = basicUnitNode.Attributes["Name"].Value;
                    f_desc = basicUnitNode.Attributes["Type"].Value;
                    f_familyID = basicUnitNode.Attributes["FamilyId"].Value;
                    f_code = basicUnitNode.Attributes["Code"].Value;
                    f_unitSpec = basicUnitNode.Attributes["UnitSpec"].Value;
                    f_rev = basicUnitNode.Attributes["Revision"].Value;
                    l_functions = new List<Function>();

                    //Read functions
                    XmlNode functionNode = null;
                    if (basicUnitNode.HasChildNodes)
                    {
                        for (functionNode = basicUnitNode.FirstChild; functionNode != null; functionNode = functionNode.NextSibling)
                        {
                            if (functionNode.Name == "Function")
                            {
                                f_id = functionNode.Attributes["Id"].Value;
                                f_lnPrefix = "";
                                try
                                {
                                    // A missing resource entry and a null resource table both give
                                    // "<Id>". The first goes through the else branch; in the
                                    // second, indexing a null Hashtable throws and the catch sets
                                    // the same text. Example: Id "F7" with no entry gives "<F7>".
                                    if (h_Resources[f_id] != null)
                                        f_lnPrefix = h_Resources[f_id].ToString();
                                    else
                                        f_lnPrefix = "<" + f_id + ">";
                                }
                                catch
                                {
                                    f_lnPrefix = "<" + f_id + ">";
                                }

                                List<string> l_logicalNodes = new List<string>();

                                if (functionNode.HasChildNodes)
                                {
                                    for (XmlNode lnNode = functionNode.FirstChild; lnNode != null; lnNode = lnNode.NextSibling)
                                        switch (lnNode.Name)
                                        {
                                            case "LN":
                                                {
                                                    string type = "";
                                                    try
                                                    {
                                                        // The continue in the catch moves the enclosing for
                                                        // loop to the next sibling, so only the LN without a
                                                        // Type is dropped.
                                                        type = lnNode.Attributes["Type"].Value;
                                                        l_logicalNodes.Add(type);
                                                    }
                                                    catch { continue; }
                                                }
                                                break;
                                        }
                                }

                                l_functions.Add(new Function(f_id, f_lnPrefix, l_logicalNodes));
                            }
                        }
                    }
                }
                catch
                {
                    // f_id holds the last Function Id read before the failure, or is empty when
                    // the unit failed on its own attributes.
                    new PCMToolMessage("Incomplete basic unit: " + f_name + "Function id =" + f_id, Category.GeneralTraceError);
                    continue;
                }

                // Only units read without error reach the list, in document order.
                l_basicUnits.Add(new BasicUnitData(f_name, f_type, f_desc, f_familyID, f_code, f_unitSpec, f_rev, l_functions));
            }
            return l_basicUnits;
        }

        /// <summary>
        /// Reads each OptionCodes element into an OptionCodeGroup. The group name is the resource
        /// text for its Description key, or empty when that lookup fails. Each Option child needs
        /// OptionCode, Name, FamilyId, OptionSpec and Revision; a missing one logs "Incomplete
        /// option code" and skips that option. The help text is the resource text for the option's
        /// Description key, or the raw key, and functions are read much as for basic units.
        /// </summary>
        public List<OptionCodeGroup> Xml_ReadOptionCodes(ref XmlDocument xDoc, ref Hashtable h_Resources)
        {
            string baseXpath = "//ProductTypeCode/OptionCodes";
            XmlNodeList optionNodeList = xDoc.SelectNodes(baseXpath);
            List<OptionCodeGroup> l_optionGroups = new List<OptionCodeGroup>();
            List<OptionCode> l_optionCodes;

            string description = "", group_name = "", option_name = "", familyID = "", specification = "", rev = "", help_desc = "";
            List<Function> functions = null;

            foreach (XmlNode optionNode in optionNodeList)
            {
                if (optionNode.NodeType == XmlNodeType.EndElement)
                    continue;
                l_optionCodes = new List<OptionCode>();
                group_name = "";
                try
                {
                    // A null table, a missing Description attribute and a missing resource entry
                    // all throw here, and each leaves group_name empty.
                    group_name = h_Resources[optionNode.Attributes["Description"].Value].ToString();
                }
                catch { }
                if (optionNode.HasChildNodes)
                {
                    option_name = "";
                    help_desc = "";
                    description = "";
                    familyID = "";
                    specification = "";
                    rev = "";
                    functions = null;
                    for (XmlNode optionCodeNode = optionNode.FirstChild; optionCodeNode != null; optionCodeNode = optionCodeNode.NextSibling)
                        if (optionCodeNode.Name == "Option")
                        {
                            try
                            {
                                option_name = optionCodeNode.Attributes["OptionCode"].Value;
                                description = optionCodeNode.Attributes["Name"].Value;
                                familyID = optionCodeNode.Attributes["FamilyId"].Value;
                                specification = optionCodeNode.Attributes["OptionSpec"].Value;
                                rev = optionCodeNode.Attributes["Revision"].Value;
                                try
                                {
                                    if (h_Resources[optionCodeNode.Attributes["Description"].Value] != null)
                                        help_desc = h_Resources[optionCodeNode.Attributes["Description"].Value].ToString();
                                    else
                                        help_desc = optionCodeNode.Attributes["Description"].Value;
                                }
                                catch { }
                                functions = new List<Function>();
                            }
                            catch
                            {
                                new PCMToolMessage("Incomplete option code: " + option_name, Category.GeneralTraceError);
                                continue;
                            }

                            if (optionCodeNode.HasChildNodes)
                                for (XmlNode functionNode = optionCodeNode.FirstChild; functionNode != null; functionNode = functionNode.NextSibling)
                                    if (functionNode.Name == "Function")
                                    {
                                        string id = "", functionDescription = "";
                                        List<string> l_lnPrefix = new List<string>();
                                        try
                                        {
                                            id = functionNode.Attributes["Id"].Value;
                                            try
                                            {
                                                functionDescription = h_Resources[id].ToString();
                                            }
                                            catch { functionDescription = "<" + id + ">"; }
                                        }
                                        catch (Exception) { continue; }
                                        if (functionNode.HasChildNodes)
                                            for (XmlNode lnNode = functionNode.FirstChild; lnNode != null; lnNode = lnNode.NextSibling)
                                                switch (lnNode.Name)
                                                {
                                                    case "LN":
                                                        {
                                                            string type = "";
                                                            try
                                                            {
                                                                type = lnNode.Attributes["Type"].Value;
                                                                l_lnPrefix.Add(type);
                                                            }
                                                            catch { }
                                                        }
                                                        break;
                                                }

                                        functions.Add(new Function(id, functionDescription, l_lnPrefix));
                                    }

                            // The "Please_select" option is renamed to its resource text, or
                            // "Please select", prefixed with "@@" and inserted at position 0. It
                            // therefore leads the group wherever it stands in the file.
                            if (option_name == "Please_select")
                            {
                                try
                                {
                                    option_name = h_Resources[option_name].ToString();
                                }
                                catch
                                {
                                    option_name = "Please select";
                                }
                                l_optionCodes.Insert(0, new OptionCode("@@" + option_name, description, familyID, specification, rev, help_desc, functions));
                            }
                            else
                            {
                                // An option named "none" in any letter case, after trimming,
                                // becomes "@@NONE"; for example " None " gives "@@NONE". Other
                                // names are added unchanged in file order.
                                if (option_name.Trim().ToUpperInvariant() == "NONE")
                                    option_name = "@@" + option_name.Trim().ToUpperInvariant();
                                
                                l_optionCodes.Add(new OptionCode(option_name, description, familyID, specification, rev, help_desc, functions));

                            }
                        }
                }
                // A group is added even when none of its options could be read, as an empty group.
                l_optionGroups.Add(new OptionCodeGroup(group_name, l_optionCodes));
            }
            return l_optionGroups;
        }

        /// <summary>
        /// Reads each ValidOptions Set into a ValidOptionSet, passing the Set's Version attribute,
        /// when present, as the revision. Of its children, Configuration supplies the name, the
        /// File and ModulesFile attributes and the first child's text. BasicUnits supplies a list
        /// of BasicUnitCode values. Each OptionCodes child adds a group whose options carry only
        /// their OptionCode and an empty function list. Children with other names are ignored.
        /// </summary>
        public List<ValidOptionSet> Xml_ReadValidOptions(ref XmlDocument xDoc, ref Hashtable h_Resources)
        {
            string baseXpath = "//ProductTypeCode/ValidOptions/Set";
            XmlNodeList vOptionNodeList = xDoc.SelectNodes(baseXpath);
            List<ValidOptionSet> l_validOptionSets = new List<ValidOptionSet>();
            List<string> l_basicUnits;
            List<OptionCodeGroup> l_optionGroups;
            string name, description, group_name, option_name, familyID, specification;
            foreach (XmlNode vOptionNode in vOptionNodeList)
            {
                if (vOptionNode.NodeType == XmlNodeType.EndElement)
                    continue;
                l_basicUnits = new List<string>();
                l_optionGroups = new List<OptionCodeGroup>();
                name = "";
                description = "";
                familyID = "";
                specification = "";

                string rev1 = "";
                if (vOptionNode.Attributes["Version"] != null)
                    rev1 = vOptionNode.Attributes["Version"].Value.ToString();

                if (vOptionNode.HasChildNodes)
                {
                    for (XmlNode validOptionNode = vOptionNode.FirstChild;
                        validOptionNode != null; validOptionNode = validOptionNode.NextSibling)
                    {
                        switch (validOptionNode.Name)
                        {
                            case "Configuration":
                                try
                                {
                                    // A missing Name attribute throws before anything else is
                                    // read. A first child that is an element has a null Value, so
                                    // the description stays empty while File and ModulesFile are
                                    // already kept. A later Configuration child overwrites the
                                    // values of an earlier one.
                                    name = validOptionNode.Attributes["Name"].Value.ToString();
                                    if (validOptionNode.Attributes["File"] != null)
                                        familyID = validOptionNode.Attributes["File"].Value.ToString();
                                    if (validOptionNode.Attributes["ModulesFile"] != null)
                                        specification = validOptionNode.Attributes["ModulesFile"].Value.ToString();
                                    if (validOptionNode.HasChildNodes)
                                    {
                                        XmlNode cnode = validOptionNode.FirstChild;
                                        description = cnode.Value.ToString();
                                    }
                                }
                                catch { }
                                break;
                            case "BasicUnits":
                                if (validOptionNode.HasChildNodes)
                                {
                                    for (XmlNode optionCodeNode = validOptionNode.FirstChild;
                                        optionCodeNode != null; optionCodeNode = optionCodeNode.NextSibling)
                                    {
                                        if (optionCodeNode.Name == "BasicUnit")
                                        {
                                            try
                                            {
                                                l_basicUnits.Add(optionCodeNode.Attributes["BasicUnitCode"].Value);
                                            }
                                            catch { }
                                        }
                                    }
                                }
                                break;
                            case "OptionCodes":
                                List<OptionCode> l_optionCodes = new List<OptionCode>();
                                group_name = "";
                                try
                                {
                                    group_name = h_Resources[validOptionNode.Attributes["Description"].Value].ToString();
                                }
                                catch { }
                                if (validOptionNode.HasChildNodes)
                                {
                                    option_name = "";
                                    List<Function> functions = null;
                                    for (XmlNode optionCodeNode = validOptionNode.FirstChild; 
                                        optionCodeNode != null; optionCodeNode = optionCodeNode.NextSibling)
                                    {
                                        if (optionCodeNode.Name == "Option")
                                        {
                                            try
                                            {
                                                option_name = optionCodeNode.Attributes["OptionCode"].Value;
                                                functions = new List<Function>();
                                            }
                                            catch
                                            {
                                                new PCMToolMessage("Incomplete option code: " + option_name, Category.GeneralTraceError);
                                                continue;
                                            }
                                            l_optionCodes.Add(new OptionCode(option_name, "", "", "", "", "", functions));
                                        }
                                    }
                                }
                                l_optionGroups.Add(new OptionCodeGroup(group_name, l_optionCodes));
                                break;
                        }
                    }
                }

                // A Set with no children still yields a ValidOptionSet, with empty lists and empty
                // texts.
                l_validOptionSets.Add(new ValidOptionSet(l_basicUnits, l_optionGroups, name, rev1, description, familyID, specification));
            }
            return l_validOptionSets;
        }

        /// <summary>
        /// Reading the order code versions.
        /// </summary>
        public void Xml_ReadOrderCode_Versions()
        {
            // Replaces ConPackUtilities.OrderCodeVersions with one entry per child of
            // OrderCodeVersions, using an empty string for each missing attribute. It reads the
            // shared document, so it must run after a load and before Xml_Dispose.
            ConPackUtilities.OrderCodeVersions = new List<OrderCodeVersionInfo>();

            string sPath = "//ProductTypeCode/OrderCodeVersions/*";
            XmlNodeList nList = Get_ProductTypeCodePage_XmlDoc().SelectNodes(sPath);
            foreach (XmlNode node in nList)
            {
                string id = "", ied_version = "", conpack_version = "";
                if (node.Attributes["Id"] != null)
                {
                    id = node.Attributes["Id"].Value.ToString();
                }
                if (node.Attributes["IED_version"] != null)
                {
                    ied_version = node.Attributes["IED_version"].Value.ToString();
                }
                if (node.Attributes["Conpack_version"] != null)
                {
                    conpack_version = node.Attributes["Conpack_version"].Value.ToString();
                }
                ConPackUtilities.OrderCodeVersions.Add(new OrderCodeVersionInfo(id, ied_version, conpack_version));
            }
        }

        /// <summary>
        /// Product type codes
        /// </summary>
        public ArrayList Xml_ReadOrderCode_Options(string id)
        {
            // Selects the children of the Digit with the given Group whose Version contains the
            // current OrderCodeVersion as a substring, or equals "*". Their Id attributes are
            // returned in document order, and children without Id are left out. Example: with
            // version "XB", Version="XA,XB" and Version="*" both match, while Version="XA" does
            // not.
            string sPath = "//ProductTypeCode/OrderCodes/Digit[@Group='" + id + "']" + "/*[contains(@Version, '" + ConPackUtilities.OrderCodeVersion + "') or @Version='*']";
            ArrayList aList = new ArrayList();
            XmlNodeList nList = Get_ProductTypeCodePage_XmlDoc().SelectNodes(sPath);
            foreach (XmlNode node in nList)
            {
                if (node.Attributes["Id"] != null)
                {
                    aList.Add(node.Attributes["Id"].Value.ToString());
                }
            }
            return aList;
        }

        /// <summary>
        /// Valid product type codes.
        /// </summary>
        public ArrayList Xml_ReadOrderCode_ProductTypeCodes(string id)
        {
            // Same selection as Xml_ReadOrderCode_Options, but returns the OptionCode attributes.
            // InitPlusCodes fills each plus-code list from this, so document order becomes the
            // index order that FormProductTypeCode uses.
            string sPath = "//ProductTypeCode/OrderCodes/Digit[@Group='" + id + "']" + "/*[contains(@Version, '" + ConPackUtilities.OrderCodeVersion + "') or @Version='*']";
            ArrayList aList = new ArrayList();
            XmlNodeList nList = Get_ProductTypeCodePage_XmlDoc().SelectNodes(sPath);
            foreach (XmlNode node in nList)
            {
                if (node.Attributes["OptionCode"] != null)
                {
                    aList.Add(node.Attributes["OptionCode"].Value.ToString());
                }
            }
            return aList;
        }

        /// <summary>
        /// Get the rules describing how to order products.
        /// </summary>
        public ArrayList Xml_ReadOrderCode_Rules(string id)
        {
            // Returns the inner text of each version-matching child of ValidOrderCodes/<id> in
            // document order. These become the rule texts that the IsValid... and
            // GetClosestValid... methods test against.
            string sPath = "//ProductTypeCode/ValidOrderCodes/" + id + "/*[contains(@Version, '" + ConPackUtilities.OrderCodeVersion + "') or @Version='*']";
            ArrayList aList = new ArrayList();
            XmlNodeList nList = Get_ProductTypeCodePage_XmlDoc().SelectNodes(sPath);
            foreach (XmlNode node in nList)
            {
                if (node.InnerText != null)
                {
                    aList.Add(node.InnerText);
                }
            }
            return aList;
        }

        /// <summary>
        /// Create subtype specific cid-file from product type code.
        /// </summary>
        public string CreateSubTypeConfFile_FromAd(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            // Produces the subtype configuration file for the current order code and returns its
            // path, or an empty string when none was created. For one IED type whose order-code
            // version ends in A or B, the plus-code text from FormProductTypeCode is matched
            // against valid option sets. Otherwise the stored order code is matched against
            // configuration masks. Any exception is logged, with the inner exception's message
            // preferred, and thrown again.
            try
            {
                bool userInterfaceEnabled = false;
                string iedType = "";
                DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
                // Takes the last character of OrderCodeVersion; Math.Max keeps the start at 0 for
                // a one-character version. Example: "XB" gives "B". An empty version makes
                // Substring throw, which the catch logs and rethrows.
                string osVer = ConPackUtilities.OrderCodeVersion.Substring(Math.Max(0, ConPackUtilities.OrderCodeVersion.Length - 1), 1);
                if (iedNso.Dso.HasProperty("IEDType"))
                {
                    iedType = iedNso.Dso.GetPropertyValue("IEDType").ToString();
                }
                if (string.Compare(iedType, "REF615", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    if (osVer == "A" || osVer == "B")
                    {
                        userInterfaceEnabled = true;
                    }
                }

                OptionSetConfiguration oScfg = null;
                string t_ProductTypeCode = "";
                if (userInterfaceEnabled)
                {
                    // When the shared instance has no product-type data yet, Init_OrderCodeData
                    // runs before the plus code is formed.
                    if (ConPackUtilities.OrderNumber.l_ProductTypeCodes == null)
                    {
                        Init_OrderCodeData(nso);
                    }                   
                    t_ProductTypeCode = FormProductTypeCode();
                    oScfg = GetValidOptionsConfiguration(t_ProductTypeCode);
                }
                else
                {
                    // Get supplies the stored 16-character code. GetConfiguration_of_OrderCode
                    // uses its last two characters as the configuration version.
                    oScfg = GetConfiguration_of_OrderCode(nso, ConPackUtilities.OrderNumber.Get());
                }
                // Switches the template path to the configuration's own file when that file
                // exists. A null oScfg keeps the default path.
                string prodTypeCodeConfFile = GetProdTypeCodeConfigurationFileName(nso, ref oScfg);

                // && binds tighter than ||, so the whole test holds exactly when osVer is not
                // empty; the IED type part does not change the result.
                if (string.Compare(iedType, "REF615", StringComparison.InvariantCultureIgnoreCase) == 0 && osVer != "A" && osVer != "" || osVer != "")
                {
                    string subVariantfile = "";
                    List<Dictionary<string, string>> do_list = null;
                    List<Dictionary<string, string>> da_list = null;
                    List<string> ln_list = null;
                    List<string> l_MandatoryFDs = null;
                    Dictionary<string, string> ln_fd_map = null;
                    // When a modules path is set, oScfg must not be null, because the lookup reads
                    // its ModulesFile.
                    string modulesFileName = GetProdTypeCodeConfigurationModulesFileName(nso, ref oScfg);
                    // A non-empty plus code takes the name-based modules lookup. Otherwise the
                    // mask-based lookup runs against the shared order number and also yields
                    // mandatory function descriptions and an LN-to-FD map, which are saved to the
                    // object before the file is built.
                    if (t_ProductTypeCode != "")
                        GetFunctionListFromModulesFile(modulesFileName, t_ProductTypeCode, out do_list, out da_list, out ln_list);
                    else
                    {
                        GetFunctionListFromModulesFile(modulesFileName, ref ConPackUtilities.OrderNumber, out do_list, out da_list, out ln_list
                        , out l_MandatoryFDs, out ln_fd_map);
                        ConPackUtilities.SaveMandatoryFunctionsToPDS(nso, l_MandatoryFDs);
                        ConPackUtilities.SaveLNFDMappingsToPDS(nso, ln_fd_map);
                    }

                    // subVariantfile starts empty, so CreateSubTypeConfFile builds the file name.
                    // Only on success is that path stored as the AD file path and returned.
                    bool success = CreateSubTypeConfFile(nso, ref do_list, ref da_list, ref ln_list, prodTypeCodeConfFile, ref subVariantfile);

                    if (success)
                    {
                        ConPackUtilities.SetADFilePath(nso, subVariantfile);
                        return subVariantfile;
                    }
                }
            }
            catch (Exception x)
            {
                string message = x.Message;
                if (x.InnerException != null && x.InnerException.Message != "")
                    message = x.InnerException.Message;
                new PCMToolMessage("CreateSubTypeConfFile_FromAd: " + message, Category.GeneralTraceError);
                throw x;
            }
            // Reached when the version is empty or the file could not be written; the case is
            // logged and an empty string is returned.
            new PCMToolMessage("CreateSubTypeConfFile_FromAd: No file created!", Category.GeneralTraceError);
            return "";
        }

        public string Init_ProductTypes(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            // Takes the product type list and the IED type name from the property descriptor of
            // the parent IED's object type, and stores the list in v_ProductTypes for the XML
            // loaders. The object type must implement IPropertyDescriptorBroker, or the cast
            // throws. A null parent from GetParentIEDNso throws NullReferenceException.
            string iedType = "";
            DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
            
            DRAVEVIO.PCM.COUGAR.ObjectTypes.IPropertyDescriptorBroker FBObjType = (DRAVEVIO.PCM.COUGAR.ObjectTypes.IPropertyDescriptorBroker)iedNso.PCMObjectType;
            DRAVEVIO.PCM.COUGAR.ObjectTypes.IPropertyDescriptor propDescriptor = FBObjType.GetDescriptor();
            v_ProductTypes = propDescriptor.ProductTypes;
            iedType = propDescriptor.IedTypeName;
            
            return iedType;
        }

        /// <summary>
        /// Initializing structured order codes from XML files
        /// </summary>
        /// <remarks>
        /// Code structure for ordering various combinations of basic units, products types, including new Software, Option Codes. 
        /// </remarks>
        public void Init_OrderCodeData(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            // Loads all order-code data for the IED above nso and applies its stored order code.
            // Nothing is loaded when neither the stored code nor the descriptor's default reaches
            // 16 characters.
            string orderCode = "";
            nso = GetParentIEDNso(nso);

            DRAVEVIO.PCM.COUGAR.ObjectTypes.IPropertyDescriptorBroker FBObjType = (DRAVEVIO.PCM.COUGAR.ObjectTypes.IPropertyDescriptorBroker)nso.PCMObjectType;
            DRAVEVIO.PCM.COUGAR.ObjectTypes.IPropertyDescriptor propDescriptor = FBObjType.GetDescriptor();
            string iedType = Init_ProductTypes(nso);

            // Without an OrderCode property the code stays empty, which leads to the descriptor's
            // default below.
            if (nso.Dso.HasProperty("OrderCode"))
            {
                orderCode = nso.Dso.GetPropertyValue("OrderCode").ToString();
            }

            // A code longer than 16 passes the next test and loads everything, but Set accepts
            // exactly 16 characters only, so the field indexes then keep their earlier values.
            if (orderCode.Length < 16)
            {
                orderCode = propDescriptor.DefaultOrderCode;
                new PCMToolMessage("Init_OrderCodeData default: " + iedType, Category.GeneralTraceError);
            }
            if (orderCode.Length >= 16)
            {
                //Read product type codes, plus codes and rules
                string dirPath = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\DRAVEVIO\\Products\\SA Connectivity Packages\\REx601\\1.1", "Path", null).ToString();
                // The order of these steps matters. The document is loaded first, because the
                // identity lists, versions, plus codes and rules are all read from XML.
                // OrderCodeVersion is set before InitPlusCodes and InitRules, since their XPath
                // filters on it. Set follows the filling of the identity lists it looks up.
                // Xml_Dispose runs last, once no reader needs the document.
                Xml_LoadProductTypeCodesDoc(nso, dirPath);
                Xml_ReadProductTypeCodes(dirPath);
                ConPackUtilities.OrderNumber.Xml_ReadOrderCode_Versions();
                ConPackUtilities.OrderCodeVersion = ConPackUtilities.GetOrderCodeVersion(nso);

                ConPackUtilities.OrderNumber.InitOptions();
                ConPackUtilities.OrderNumber.InitPlusCodes();
                ConPackUtilities.OrderNumber.Set(orderCode);
                ConPackUtilities.OrderNumber.InitRules();
                ConPackUtilities.OrderNumber.Xml_Dispose();
            }
        }

        /// <summary>
        /// Returns the document of the instance reached through ConPackUtilities.OrderNumber, not
        /// this instance's own field, so every XPath reader works on that one shared document.
        /// </summary>
        public XmlDocument Get_ProductTypeCodePage_XmlDoc()
        {
            
            return ConPackUtilities.OrderNumber.xDoc_ProductTypeCodePage;
        }

        /// <summary>
        /// Search product code logical nodes list from the given files by code and the files version.
        /// </summary>
        public List<string> GetFunctionListFromModulesFile(string t_ConfModulesFileName,
           string t_ProductTypeCode, out List<Dictionary<string, string>> l_do, out List<Dictionary<string, string>> l_da,
            out List<string> l_ln_negative)
        {
            XmlDocument xdoc_modules = null;
            List<string> l_ln = new List<string>();
            l_do = new List<Dictionary<string, string>>();
            l_da = new List<Dictionary<string, string>>();
            l_ln_negative = new List<string>();

            // Example: "BU + P1 + P2" splits on '+' into "BU ", " P1 " and " P2", each trimmed
            // before use.
            string[] part_product_type_code = t_ProductTypeCode.Split(new char[] { '+' });

            if (t_ConfModulesFileName == "") return null;
            try
            {
                xdoc_modules = new XmlDocument();
                xdoc_modules.XmlResolver = null;
                xdoc_modules.PreserveWhitespace = false;
                xdoc_modules.Load(t_ConfModulesFileName);
            }
            catch
            {
                throw new Exception("Could not load " + t_ConfModulesFileName);
            }

            foreach (string t_product in part_product_type_code)
            {
                string sPath = "/xml/PRODUCT[@name='" + t_product.Trim() + "']/*";
                XmlNodeList nl_products = xdoc_modules.SelectNodes(sPath);

                foreach (XmlNode n in nl_products)
                {
                    string module = "";
                    if (n.Attributes["name"] != null)
                    {
                        module = n.Attributes["name"].Value.ToString();
                    }

                    sPath = "/xml/MODULE[@name='" + module + "']/FB";
                    XmlNodeList nl_functions = xdoc_modules.SelectNodes(sPath);
                    foreach (XmlNode ln in nl_functions)
                    {
                        // Blocks of the module named "ach_custom" are not collected, although its
                        // DO and DA limits still are.
                        if (ln.Attributes["name"] != null && module != "ach_custom")
                        {
                            l_ln.Add(ln.Attributes["name"].Value.ToString());
                        }
                    }

                    //Read do and da limits
                    sPath = "/xml/MODULE[@name='" + module + "']/DO";
                    nl_functions = xdoc_modules.SelectNodes(sPath);
                    foreach (XmlNode n_fun in nl_functions)
                    {
                        Dictionary<string, string> di = new Dictionary<string, string>();
                        // Each DO or DA element becomes a map of all its attributes. XML does not
                        // allow repeated attribute names, so Add does not meet duplicate keys.
                        foreach (XmlAttribute attrib in n_fun.Attributes)
                        {
                            di.Add(attrib.Name, attrib.Value.ToString());
                        }
                        l_do.Add(di);
                    }
                    sPath = "/xml/MODULE[@name='" + module + "']/DA";
                    nl_functions = xdoc_modules.SelectNodes(sPath);
                    foreach (XmlNode n_fun in nl_functions)
                    {
                        Dictionary<string, string> di = new Dictionary<string, string>();
                        foreach (XmlAttribute attrib in n_fun.Attributes)
                        {
                            di.Add(attrib.Name, attrib.Value.ToString());
                        }
                        l_da.Add(di);
                    }
                }
            }

            //Define prohibited functions
            XmlNodeList productNodeList = xdoc_modules.SelectNodes("/xml/PRODUCT/@name");
            List<string> part_product_type_code_list = new List<string>();
            // Clean up
            foreach (string s in part_product_type_code)
            {
                part_product_type_code_list.Add(s.Trim());
            }
            // Find products that are not in CID
            foreach (XmlNode n in productNodeList)
            {
                // Only products whose name is not one of the trimmed parts add negative blocks.
                // Example: parts BU and P1 with products BU, P1 and P2: only P2's modules are
                // checked, and a block that BU or P1 also provides stays out of the negative list.
                if (!part_product_type_code_list.Contains(n.Value))
                {
                    // For each module
                    string sPath = "/xml/PRODUCT[@name='" + n.Value + "']" + "/MODULE/@name";
                    XmlNodeList nl_modules = xdoc_modules.SelectNodes(sPath);
                    foreach (XmlNode mod in nl_modules)
                    {
                        sPath = "/xml/MODULE[@name='" + mod.Value + "']/FB";
                        XmlNodeList nl_products = xdoc_modules.SelectNodes(sPath);
                        foreach (XmlNode n_ln in nl_products)
                        {
                            if (!l_ln.Contains(n_ln.Attributes["name"].Value))
                            {
                                l_ln_negative.Add(n_ln.Attributes["name"].Value);
                            }
                        }
                    }
                }
            }
            return l_ln;
        }

        public List<string> GetFunctionListFromModulesFile(string t_ConfModulesFileName,
           ref OrderNumber order_number, out List<Dictionary<string, string>> l_do, out List<Dictionary<string, string>> l_da,
            out List<string> l_ln_negative, out List<string> l_mandatoryFDs, out Dictionary<string, string> l_ln_fd_mapping)
        {
            // Works like the other overload, but products are chosen by matching their
            // CompositionCodeMask against the full code from order_number.Get(). It also records,
            // per block name, the first FD attribute seen. It collects the distinct FD values of
            // blocks that carry a mandatory attribute, whatever that attribute's value.
            XmlDocument xdoc_modules = null;
            List<string> l_ln = new List<string>();
            l_do = new List<Dictionary<string, string>>();
            l_da = new List<Dictionary<string, string>>();
            l_ln_negative = new List<string>();
            l_mandatoryFDs = new List<string>();
            l_ln_fd_mapping = new Dictionary<string, string>();

            if (t_ConfModulesFileName == "") return null;
            try
            {
                xdoc_modules = new XmlDocument();
                xdoc_modules.XmlResolver = null;
                xdoc_modules.PreserveWhitespace = false;
                xdoc_modules.Load(t_ConfModulesFileName);
            }
            catch
            {
                throw new Exception("Could not load " + t_ConfModulesFileName);
            }
            
            string ordercode = order_number.Get();

            XmlNodeList nl_products = xdoc_modules.SelectNodes("/xml/PRODUCT");
            List<string> listProcessedProducts = new List<string>();
            foreach (XmlNode n_product in nl_products)
            {
                string t_product = "";
                if (n_product.Attributes["CompositionCodeMask"] != null)
                    t_product = n_product.Attributes["CompositionCodeMask"].Value.ToString();

                //do not process products twice - this should not happen
                if (listProcessedProducts.Contains(t_product))
                    continue;

                // Regex.Escape turns '#' into "\#", which is then replaced by ".?". Each '#' in a
                // mask therefore matches zero or one character, and the rest must match literally.
                // Example: mask "AB#D" gives "^AB.?D$", which matches "ABXD" and "ABD" but not
                // "ABXYD".
                var patternProduct = "^" + Regex.Escape(t_product).Replace(@"\#", @".?") + "$";
                Regex ourRegExProduct = new Regex(patternProduct);
                if (ourRegExProduct.IsMatch(ordercode))
                {
                    foreach (XmlNode n in n_product.ChildNodes)
                    {
                        if (n.Attributes != null && n.Attributes["name"] != null)
                        {
                            string module = n.Attributes["name"].Value.ToString();
                            string sPath = "/xml/MODULE[@name='" + module + "']/FB";
                            XmlNodeList nl_functions = xdoc_modules.SelectNodes(sPath);
                            foreach (XmlNode ln in nl_functions)
                            {
                                if (ln.Attributes["name"] != null && module != "ach_custom")
                                {
                                    l_ln.Add(ln.Attributes["name"].Value.ToString());
                                    // The first FD found for a block name is kept; later FDs for
                                    // the same name are ignored.
                                    if (ln.Attributes["FD"] != null && !l_ln_fd_mapping.ContainsKey(ln.Attributes["name"].Value))
                                        l_ln_fd_mapping.Add(ln.Attributes["name"].Value, ln.Attributes["FD"].Value);
                                    // Here we need to get the mandatory attribute for the FD of the Logical node.
                                    if (ln.Attributes["FD"] != null && ln.Attributes["mandatory"] != null && !l_mandatoryFDs.Contains(ln.Attributes["FD"].Value))
                                        l_mandatoryFDs.Add(ln.Attributes["FD"].Value);
                                }
                            }

                            //Read do and da limits
                            sPath = "/xml/MODULE[@name='" + module + "']/DO";
                            nl_functions = xdoc_modules.SelectNodes(sPath);
                            foreach (XmlNode n_fun in nl_functions)
                            {
                                Dictionary<string, string> di = new Dictionary<string, string>();
                                foreach (XmlAttribute attrib in n_fun.Attributes)
                                {
                                    di.Add(attrib.Name, attrib.Value.ToString());
                                }
                                l_do.Add(di);
                            }
                            sPath = "/xml/MODULE[@name='" + module + "']/DA";
                            nl_functions = xdoc_modules.SelectNodes(sPath);
                            foreach (XmlNode n_fun in nl_functions)
                            {
                                Dictionary<string, string> di = new Dictionary<string, string>();
                                foreach (XmlAttribute attrib in n_fun.Attributes)
                                {
                                    di.Add(attrib.Name, attrib.Value.ToString());
                                }
                                l_da.Add(di);
                            }
                        }
                    }
                }
            }

            //Define prohibited functions

            foreach (XmlNode n_product in nl_products)
            {
                string t_product = "";
                if (n_product.Attributes["CompositionCodeMask"] != null)
                    t_product = n_product.Attributes["CompositionCodeMask"].Value.ToString();

                //do not process products twice - this should not happen
                if (listProcessedProducts.Contains(t_product))
                    continue;

                var patternProduct = "^" + Regex.Escape(t_product).Replace(@"\#", @".?") + "$";
                Regex ourRegExProduct = new Regex(patternProduct);
                // Each product that does not match adds the blocks of its MODULE children to the
                // negative list. Names already positive or already listed are skipped, so each
                // name appears at most once.
                if (!ourRegExProduct.IsMatch(ordercode))
                {
                    string sPath = "/xml/PRODUCT[@CompositionCodeMask='" + t_product + "']" + "/MODULE";
                    XmlNodeList nl_modules = xdoc_modules.SelectNodes(sPath);
                    foreach (XmlNode mod in nl_modules)
                    {
                        sPath = "/xml/MODULE[@name='" + mod.Attributes["name"].Value + "']/FB";
                        XmlNodeList nl_functions = xdoc_modules.SelectNodes(sPath);
                        foreach (XmlNode n_ln in nl_functions)
                        {
                            string ln_name = n_ln.Attributes["name"].Value.ToString();
                            if (!l_ln.Contains(ln_name) && !l_ln_negative.Contains(ln_name))
                            {
                                l_ln_negative.Add(ln_name);
                            }
                        }
                    }
                }
            }
            return l_ln;
        }

        /// <summary>
        /// Create subtype specific cid-file from product type code.
        /// </summary>
        public bool CreateSubTypeConfFile( DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso, ref List<Dictionary<string, string>> l_do, ref List<Dictionary<string, string>> l_da,
            ref List<string> l_ln_negative,
            string t_ConfDataTypeFileName, ref string t_ConfDataSubTypeFileName)
        {
            // Writes a copy of the SCL template t_ConfDataTypeFileName under a generated name. In
            // the copy, DA values and value lists are narrowed, hidden DOs are marked, and
            // everything tied to each negative function is removed. If the target file already
            // exists, it is reused unchanged and true is returned, so later changes to the lists
            // or the template do not reach that file.
            String oCode = FormProductTypeCode();
            String oVer = ConPackUtilities.OrderCodeVersion;
            // Last character of the version, as in CreateSubTypeConfFile_FromAd; for example "XA"
            // gives "A".
            String osVer = oVer.Substring(Math.Max(0, oVer.Length - 1), 1);
            bool userInterfaceEnabled = false;

            string iedType = "";
            DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
            if (iedNso.Dso.HasProperty("IEDType"))
            {
                iedType = iedNso.Dso.GetPropertyValue("IEDType").ToString().ToUpperInvariant();
            }
            // OrderCodeVersion is overridden only while the configuration is picked, with one
            // value for this IED type and another for every other type. It is restored from oVer
            // right after.
            if (iedType == "RED615")
            {
                ConPackUtilities.OrderCodeVersion = "--";
                if (osVer == "A")
                {
                    userInterfaceEnabled = true;
                }
            }
            else
            {
                ConPackUtilities.OrderCodeVersion = "XA";
                if (iedType == "REF615")
                {
                    if (osVer == "A" || osVer == "B")
                    {
                        userInterfaceEnabled = true;
                    }
                }
            }

            OptionSetConfiguration oScfg = null;
            if (userInterfaceEnabled)
            {
                oScfg = GetValidOptionsConfiguration(oCode);
            }
            else
            {
                oScfg = GetConfiguration_of_OrderCode(nso, ConPackUtilities.OrderNumber.Get());
            }

            ConPackUtilities.OrderCodeVersion = oVer;

            // new naming of sub variant file name
            if (t_ConfDataSubTypeFileName == "")
            {
                // Example of the generated path: <data location>\FIConPackImportedCID\<IED
                // type>\Application Designs\<package version>\<guid>_<activity
                // caption>_<configuration name>.xml. oScfg must not be null here, because its Name
                // is part of the name.
                t_ConfDataSubTypeFileName = System.IO.Path.Combine(
                   System.IO.Path.Combine(
                   System.IO.Path.Combine(
                   System.IO.Path.Combine(
                   System.IO.Path.Combine(
                   nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), iedType), "Application Designs"),
                   ConPackUtilities.GetOrderCodeVersionInfo(nso).ConPack_Version),
                   nso.GuidValue.ToString() + "_" + 
                   ConPackUtilities.GetParentNso(nso, DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.Activity).Caption +
                    "_" + oScfg.Name + ".xml"
                   );
            }

            // An existing file is taken as already built for this object, activity and
            // configuration.
            if (File.Exists(t_ConfDataSubTypeFileName))
            {//Use already created configuration file
                return true;
            }

                XmlDocument xcomdoc = null;
                xcomdoc = new XmlDocument();
                xcomdoc.XmlResolver = null;
                xcomdoc.PreserveWhitespace = false;
                // A template that fails to load throws out of this method;
                // CreateSubTypeConfFile_FromAd logs and rethrows it.
                xcomdoc.Load(t_ConfDataTypeFileName);
            if (xcomdoc == null) return false;
			
            // Only DA entries with a non-empty name and no factoryvalue key are applied. A value
            // key replaces the text of each matching Parameter's Value element. A values key keeps
            // only the listed child values.
            foreach (Dictionary<string, string> da in l_da)
            {
                string sdaName = "";
                if (da.ContainsKey("name"))
                {
                    sdaName = da["name"].Trim();
                }

                if (!da.ContainsKey("factoryvalue") && sdaName != "")
                foreach (KeyValuePair<string, string> pair in da)
                {
                    if (pair.Key == "value")
                    {
                        try
                        {
                            string sPath = "/local:SCL/local:IED/local:Private[@type='DRAVEVIO_CommonSA_FBDescription']/commonSA:SAObjects/commonSA:Object/commonSA:Parameters/commonSA:Parameter[@name='" + sdaName +
                                    "']/commonSA:Value";
                            XmlNodeList matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                            foreach (XmlNode n in matches)
                            {
                                // FirstChild is the text node. A Value element without text has no
                                // FirstChild, and the empty catch then skips the remaining matches
                                // for this key.
                                n.FirstChild.Value = pair.Value;
                            }
                        }
                        catch { }
                    }
                    else if (pair.Key == "values")
                    {
                        try
                        {
                            // The comma list is not trimmed. "1,3" keeps the children with value 1
                            // and 3 and removes 2, while "1, 3" compares " 3" and so removes 3 as
                            // well. Children are gathered first and removed afterwards, because
                            // removing nodes from a live child list while enumerating it disturbs
                            // the enumeration.
                            List<string> valuesList = new List<string>(pair.Value.Split(new char[] { ',' }));
                            string sPath = "/local:SCL/local:IED/local:Private[@type='DRAVEVIO_CommonSA_FBDescription']/commonSA:SAObjects/commonSA:Object/commonSA:Parameters/commonSA:Parameter[@name='" + sdaName +
                                "']/commonSA:Values";
                            XmlNodeList matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                            foreach (XmlNode n in matches)
                            {
                                ArrayList aDelete = new ArrayList();
                                foreach (XmlNode child in n.ChildNodes)
                                {
                                    if (!valuesList.Contains(child.Attributes["value"].Value.ToString()))
                                    {
                                        aDelete.Add(child);
                                    }
                                }
                                foreach (XmlNode d in aDelete)
                                {
                                    if (n != null) n.RemoveChild(d);
                                }
                            }
                        }
                        catch { }
                    }
                }
            }

            // A DO with visibility "0" hides its Parameter. For each match, the last child, when
            // it is a commonSA:Access element, gets visible="false" and the content "None". When
            // the Parameter has a cases attribute, the last child of each commonSA:Case is treated
            // the same way. The Parameter nodes themselves stay in the document.
            foreach (Dictionary<string, string> do_do in l_do)
            {
                string fullname = "";
                if (do_do.ContainsKey("name"))
                {
                    fullname = do_do["name"];
                }
                    foreach (KeyValuePair<string, string> kvp in do_do)
                        if (kvp.Key == "visibility" && kvp.Value == "0")
                        {
                            try
                            {
                                string sPath = "/local:SCL/local:IED/local:Private[@type='DRAVEVIO_CommonSA_FBDescription']/commonSA:SAObjects/commonSA:Object/commonSA:Parameters/commonSA:Parameter[@name='" + fullname + "']";
                                XmlNodeList matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                                ArrayList aDelete = new ArrayList();
                                foreach (XmlNode n in matches)
                                {
                                    aDelete.Add(n);
                                }

                                if (aDelete.Count > 0)
                                {
                                    foreach (XmlNode d in aDelete)
                                    {
                                        XmlNode p = d.ParentNode;
                                        XmlNode pn = p.NextSibling;
                                        XmlAttribute attribute = xcomdoc.CreateAttribute("visible");
                                        foreach (XmlNode n in matches)
                                        {
                                            if (n.ChildNodes.Count > 0)
                                            {
                                                if (n.Attributes["cases"] != null)
                                                {
                                                    foreach (XmlNode o in n.ChildNodes)
                                                    {
                                                        if (o.Name.Equals("commonSA:Case"))
                                                        {
                                                            // Only the last child is examined; an Access element
                                                            // in any other position is left as it is.
                                                            int index = o.ChildNodes.Count - 1;
                                                            if (o.ChildNodes[index].Name.Equals("commonSA:Access"))
                                                            {
                                                                if (o.ChildNodes[index].Attributes["visible"] == null)
                                                                {
                                                                    o.ChildNodes[index].Attributes.Append(attribute);
                                                                }
                                                                o.ChildNodes[index].Attributes["visible"].Value = "false";
                                                                o.ChildNodes[index].InnerXml = "None";
                                                            }
                                                        }
                                                    }
                                                }
                                                int index1 = n.ChildNodes.Count - 1;
                                                if (n.ChildNodes[index1].Name.Equals("commonSA:Access"))
                                                {
                                                    if (n.ChildNodes[index1].Attributes["visible"] == null)
                                                    {
                                                        n.ChildNodes[index1].Attributes.Append(attribute);
                                                    }
                                                    n.ChildNodes[index1].Attributes["visible"].Value = "false";
                                                    n.ChildNodes[index1].InnerXml = "None";
                                                }
                                            }
                                        }
                                        if (p.ChildNodes.Count == 0 && pn != null)
                                        {
                                            pn.RemoveAll();
                                            XmlNode a = pn.ParentNode;
                                            if (a != null) a.RemoveChild(pn);
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
            }

            // Each negative function name mp is removed from every part of the template that
            // refers to it. All steps share one try, so an exception in any step skips the
            // remaining steps for that name and moves on to the next.
            foreach (string mp in l_ln_negative)
            {
                // remove all other mappings of function block
                try
                {
                    // contains() is a substring test, so a name also matches longer names that
                    // include it; for example "AB1" matches an FD of "AB12".
                    string sPath = "/local:SCL/local:IED/local:Private[@type='tACT']/tACT:FB[contains(@FD, '" + mp + "')]";
                    XmlNodeList matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                    ArrayList aDelete = new ArrayList();
                    foreach (XmlNode n in matches)
                    {
                        aDelete.Add(n);
                    }
                    if (aDelete.Count > 0)
                    {
                        // Every match is removed from the parent of the first match. A match under
                        // another parent makes RemoveChild throw ArgumentException, which ends
                        // this name's steps through the catch. The same pattern is used in the
                        // later steps.
                        XmlNode p = ((XmlNode)aDelete[0]).ParentNode;
                        foreach (XmlNode n in aDelete)
                            if (p != null)
                                p.RemoveChild(n);
                    }

                    // Removes the OP elements whose source s or target t mentions mp, and the CALL
                    // elements whose Name mentions it.
                    sPath = "/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:OP[contains(@s,'"
                        + mp + "')]|/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:OP[contains(@t,'"
                        + mp + "')]|/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:CALL[contains(@Name,'"
                        + mp + "')]";
                    matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                    aDelete = new ArrayList();
                    foreach (XmlNode n in matches)
                    {
                        aDelete.Add(n);
                    }
                    if (aDelete.Count > 0)
                    {
                        XmlNode p = ((XmlNode)aDelete[0]).ParentNode;
                        foreach (XmlNode n in aDelete)
                            if (p != null)
                                p.RemoveChild(n);
                    }

                    // Each pass collects the OR, AND and NOT CALLs that no OP references any more,
                    // plus the OPs that reference those calls, removes them and repeats. A pass
                    // only continues after removing at least one node, so the loop ends once no
                    // such CALL remains.
                    bool atLeastOneFound = true;
                    while (atLeastOneFound) //search and delete leaf operations as long as leaf operations exist
                    {
                        atLeastOneFound = false;
                        aDelete = new ArrayList();

                        sPath = "/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:OP[contains(@s,'OR')]" +
                            "|/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:OP[contains(@s,'AND')]" +
                           "|/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:OP[contains(@s,'NOT')]";
                        AddACTLogicsRemoveList(ref xcomdoc, sPath, "s", ref aDelete);

                        sPath = "/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:OP[contains(@t,'OR')]" +
                            "|/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:OP[contains(@t,'AND')]" +
                           "|/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:OP[contains(@t,'NOT')]";
                        AddACTLogicsRemoveList(ref xcomdoc, sPath, "t", ref aDelete);



                        if (aDelete.Count > 0) //remove neightbour calls. If OP is removed all other OPs after it are removed as well
                        {
                            List<XmlNode> callAdd = new List<XmlNode>();
                            // Finds the OPs whose s or t contains a collected CALL's name followed
                            // by a dot, so those OPs are removed together with the CALL.
                            foreach (XmlNode n in aDelete) //finds all callblocks that are after modified OR or NOT
                            {
                                if (n.Attributes["Name"] != null)
                                {
                                    sPath = "/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:OP[contains(@s,'"
                                        + n.Attributes["Name"].Value + ".')]|/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:OP[contains(@t,'"
                                        + n.Attributes["Name"].Value + ".')]";
                                    matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);

                                    foreach (XmlNode n1 in matches)
                                    {
                                        if (!aDelete.Contains(n1))
                                        {
                                            callAdd.Add(n1);
                                        }
                                    }

                                }
                            }
                            aDelete.AddRange(callAdd);
                        }
                        if (aDelete.Count > 0) //modify OR and NOT and remove calls in destination.s
                        {
                            foreach (XmlNode n in aDelete)
                            {
                                XmlNode p = n.ParentNode;
                                if (p != null)
                                    p.RemoveChild(n);
                            }
                            atLeastOneFound = true;
                        }
                    }


                    // Input ExtRefs are matched either by ldInst + "." + prefix + lnClass + lnInst
                    // equal to mp, or by an intAddr that contains mp. Example: ldInst "LD0", an
                    // empty prefix, lnClass "X" and lnInst "1" form "LD0.X1".
                    sPath = "//local:Inputs/local:ExtRef[concat(@ldInst,'.',@prefix,@lnClass,@lnInst)='" + mp + "']" +
                            "|//local:Inputs/local:ExtRef[contains(@intAddr,'" + mp + "')]";

                    matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                    aDelete = new ArrayList();
                    foreach (XmlNode n in matches)
                    {
                        aDelete.Add(n);
                    }
                    if (aDelete.Count > 0)
                    {
                        XmlNode p = ((XmlNode)aDelete[0]).ParentNode;
                        foreach (XmlNode n in aDelete)
                            if (p != null)
                                p.RemoveChild(n);
                    }

                    //Remove limiters
                    while (true)
                    {
                        // Repeats until no FB description Object has a Name containing mp. Each
                        // pass removes those Objects and the function-list Components whose FBRef
                        // contains mp. A template with no Object names at all ends the loop at
                        // once.
                        sPath = "/local:SCL/local:IED/local:Private[@type='DRAVEVIO_CommonSA_FBDescription']/commonSA:SAObjects/commonSA:Object/commonSA:Name";
                        matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                        if (matches.Count < 1) break;
                        sPath = "/local:SCL/local:IED/local:Private[@type='DRAVEVIO_CommonSA_FBDescription']/commonSA:SAObjects/commonSA:Object/commonSA:Name[contains(., '"
                        + mp + "')]/parent::*";
                        matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);

                        if (matches.Count < 1) break;

                        aDelete = new ArrayList();
                        foreach (XmlNode n in matches)
                        {
                            aDelete.Add(n);
                        }
                        if (aDelete.Count > 0)
                        {
                            XmlNode p = ((XmlNode)aDelete[0]).ParentNode;
                            foreach (XmlNode n in aDelete)
                                if (p != null)
                                    p.RemoveChild(n);
                        }

                        sPath = "/local:SCL/local:IED/local:Private[@type='DRAVEVIO_CommonSA_FunctionListDescriptions']/commonSA:SAObjects/commonSA:Object/commonSA:Application/commonSA:Components/commonSA:Component/commonSA:FBRef[contains(., '"
                            + mp + "')]/parent::*";

                        matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                        foreach (XmlNode n in matches)
                        {
                            aDelete.Add(n);
                        }
                        if (aDelete.Count > 0)
                        {
                            XmlNode p = null;
                            foreach (XmlNode n in aDelete)
                            {
                                p = n.ParentNode;
                                if (p != null)
                                    p.RemoveChild(n);
                            }
                        }
                    }

                    //remove all telegram2 white list elements, which has this negative function
                    sPath = "//FCDA[concat(@ldInst,'.',@prefix,@lnClass,@lnInst)='" + mp + "']";
                    // FCDA entries anywhere in the file whose ldInst + "." + prefix + lnClass +
                    // lnInst equals mp are removed.
                    matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                    aDelete = new ArrayList();
                    foreach (XmlNode n in matches)
                    {
                        aDelete.Add(n);
                    }
                    if (aDelete.Count > 0)
                    {
                        XmlNode p = ((XmlNode)aDelete[0]).ParentNode;
                        foreach (XmlNode n in aDelete)
                            if (p != null)
                                p.RemoveChild(n);
                    }

                    // The LN is matched on prefix + lnClass + inst, without the device part. When
                    // no LN matches, an LN0 whose lnClass + inst equals mp is tried instead.
                    string iedName = "/SCL/IED/AccessPoint/Server";
                    sPath = iedName + "/LDevice/LN[concat(@prefix, @lnClass, @inst) = '" + mp + "']";
                    matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                    if (matches.Count == 0)
                    {
                        sPath = iedName + "/LDevice/LN0[concat(@lnClass, @inst) = '" + mp + "']";
                        matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                    }
                    aDelete = new ArrayList();
                    foreach (XmlNode n in matches)
                    {
                        aDelete.Add(n);
                    }
                    if (aDelete.Count > 0)
                    {
                        XmlNode p = ((XmlNode)aDelete[0]).ParentNode;
                        foreach (XmlNode n in aDelete)
                            if (p != null)
                                p.RemoveChild(n);
                    }

                    // Substation LNode references to mp are removed last, matched on the same
                    // device-qualified name as the ExtRefs.
                    sPath = "/local:SCL/local:Substation/local:VoltageLevel/local:Bay/local:LNode[concat(@ldInst,'.',@prefix,@lnClass,@lnInst)='"
                            + mp + "']";
                    matches = XMLHandler.GetXPathNodes(xcomdoc, sPath);
                    aDelete = new ArrayList();
                    foreach (XmlNode n in matches)
                    {
                        aDelete.Add(n);
                    }
                    if (aDelete.Count > 0)
                    {
                        XmlNode p = ((XmlNode)aDelete[0]).ParentNode;
                        foreach (XmlNode n in aDelete)
                            if (p != null)
                                p.RemoveChild(n);
                    }
                }
                catch { }
            }
            // A directory that cannot be created is logged and reported as false, and no file is
            // written.
            if (!Directory.Exists(Path.GetDirectoryName(t_ConfDataSubTypeFileName)))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(t_ConfDataSubTypeFileName));
                }
                catch (Exception x)
                {
                    new PCMToolMessage("Can't create path " + Path.GetDirectoryName(t_ConfDataSubTypeFileName) + ".  " + x.Message, Category.GeneralTraceError);
                    return false;
                }
            }
			// UTF8Encoding(false) writes no byte order mark. The document is written indented and
			// the writer is closed before true is returned.
			XmlTextWriter xml_file = new XmlTextWriter(t_ConfDataSubTypeFileName, (new UTF8Encoding(false)));
            xml_file.Formatting = Formatting.Indented;
            xcomdoc.WriteContentTo(xml_file);
            xml_file.Flush();
            xml_file.Close();
            xcomdoc = null;

            return true;
        }

        /// <summary>
        /// Adds to aDelete each OR, AND or NOT CALL whose Name is not among the references found in
        /// the given connection type of the OPs at xPath. A connection starting with OR, AND or NOT
        /// contributes its first two dot-separated parts; for example "AND4.IN2.X" gives
        /// "AND4.IN2". A connection of two characters or fewer is ignored, and one without a dot
        /// throws IndexOutOfRangeException to the caller's catch.
        /// </summary>
        private void AddACTLogicsRemoveList(ref XmlDocument xdoc, string xPath, string connectionType, ref ArrayList aDelete)
        {
            //Add operations where connection can not exist after removal
            List<string> stringNot = new List<string>();
            XmlNodeList matches = XMLHandler.GetXPathNodes(xdoc, xPath);
            foreach (XmlNode n in matches)
            {
                string sconnection = "";
                if (n.Attributes[connectionType] != null)
                {
                    sconnection = n.Attributes[connectionType].Value;
                }
                if (sconnection.Length > 2)
                {
                    if (sconnection.Substring(0, 2) == "OR" || sconnection.Substring(0, 3) == "AND" || sconnection.Substring(0, 3) == "NOT")
                    {
                        string[] split = sconnection.Split(new Char[] { '.' });
                        stringNot.Add(split[0] + "." + split[1]); //leaf OP exists
                    }
                }
            }

            //find calls containing deleted OP name
            //if call is empty => delete        
            xPath = "/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:CALL[contains(@Name,'OR')]" +
            "|/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:CALL[contains(@Name,'AND')]" +
           "|/local:SCL/local:IED/local:Private[@type='tACT']/tACT:LOGIC/tACT:CALL[contains(@Name,'NOT')]";
            matches = XMLHandler.GetXPathNodes(xdoc, xPath);
            foreach (XmlNode n in matches)
            {
                if (n.Attributes["Name"] != null)
                {
                    string sName = n.Attributes["Name"].Value;
                    if (sName.Length > 2)
                    {
                        // Names of three or more characters are tested: "OR" against the first two
                        // characters, AND and NOT against the first three.
                        if (sName.Substring(0, 2) == "OR" || sName.Substring(0, 3) == "AND" || sName.Substring(0, 3) == "NOT")
                        {
                            if (!stringNot.Contains(n.Attributes["Name"].Value) && !aDelete.Contains(n))
                            {
                                aDelete.Add(n);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// GetFileName (SCL)
        /// </summary>
        public string GetProdTypeCodeConfigurationFileName(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso, ref OptionSetConfiguration osc)
        {

            // Uses the configuration's File in the folder of the current AD file when that file
            // exists, storing it as the AD file path. Otherwise the default AD path is returned
            // and stored again. A null configuration returns the default without storing it.
            // Example: default X\d\base.xml with File "sub.xml" checks X\d\sub.xml. Each outcome
            // is logged.
            string configFileName = ConPackUtilities.GetADFilePath(nso, false);

            FileInfo ff = new FileInfo(configFileName);
            if (osc == null)
            {
                new PCMToolMessage("No configuration found for the order code", Category.GeneralTraceError);
                return configFileName;
            }
            FileInfo subConfFilename = new FileInfo(Path.Combine(ff.DirectoryName, osc.ConfigFile));
            if (subConfFilename.Exists)
            {
                configFileName = subConfFilename.FullName;
                ConPackUtilities.SetADFilePath(nso, configFileName);
                new PCMToolMessage("Using file " + subConfFilename.FullName, Category.GeneralTraceError);
                new PCMToolMessage("(" + osc.Description + ")", Category.GeneralTraceError);
            }
            else
            {
                new PCMToolMessage("Missing file " + subConfFilename.FullName, Category.GeneralTraceError);
                new PCMToolMessage("(" + osc.Description + ")", Category.GeneralTraceError);
                configFileName = ConPackUtilities.GetADFilePath(nso, false);
                ConPackUtilities.SetADFilePath(nso, configFileName);
            }
            return configFileName;
        }

        public string GetProdTypeCodeConfigurationModulesFileName(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso, ref OptionSetConfiguration osc)
        {

            // An empty modules path is returned unchanged. Otherwise the configuration's
            // ModulesFile in the same folder must exist; it is stored and returned, and a missing
            // file throws. osc must not be null when a path is set.
            string modulesFileName = ConPackUtilities.GetADModulesFilePath(nso);

            if (modulesFileName.Length > 0)
            {
                FileInfo ff = new FileInfo(modulesFileName);
                FileInfo modulesFilename = new FileInfo(Path.Combine(ff.DirectoryName, osc.ModulesFile));
                if (modulesFilename.Exists)
                {
                    modulesFileName = modulesFilename.FullName;
                    ConPackUtilities.SetADModulesFilePath(nso, modulesFileName);
                    new PCMToolMessage("Using file " + modulesFilename.FullName, Category.GeneralTraceError);
                }
                else
                {
                    throw new Exception("GetModulesFileName: Missing file " + modulesFilename.FullName);
                }
            }
            return modulesFileName;
        }

        /// <summary>
        /// Search OptionSetConfiguration from given product type codes by code.
        /// </summary>
        public OptionSetConfiguration GetValidOptionsConfiguration(string t_ProductTypeCode)
        {
            // Finds the option set configuration for a plus-code text. The first part, trimmed, is
            // the basic unit, which selects the product type. For each option group of that type,
            // the first option named in the code is recorded, or "None_<group position>" when none
            // is. The first valid option set is returned whose product type matches, whose version
            // equals OrderCodeVersion and whose basic units include the code's unit, if each of
            // its groups, by position, has an option in that record. No match returns null.
            string baseUnit = "";
            List<string> l_OptionCodes = new List<string>();
            string[] partProductTypeCode = new string[0];

            if (t_ProductTypeCode != "")
            {
                partProductTypeCode = t_ProductTypeCode.Split(new char[] { '+' });
            }

            if (partProductTypeCode.Length > 0)
            {
                baseUnit = partProductTypeCode[0].Trim();
            }

            // l_ProductTypeCodes must be loaded; when it is null, GetProductType throws
            // NullReferenceException.
            string productType = GetProductType(baseUnit);
           
            string[] partss = t_ProductTypeCode.Split(new char[] { '+' });
            List<string> l_productTypeCode = new List<string>();
            for (int i = 0; i < partss.Length; i++)
            {
                l_productTypeCode.Add(partss[i].Trim());
            }

            // Example: code "BU + A2" with groups {A1, A2} and {B1} records A2 and None_1.
            foreach (ProductTypeCodeData ptcData in l_ProductTypeCodes)
            {
                if (productType == ptcData.ProductType)
                {
                    int i = 0;
                    foreach (OptionCodeGroup ocg_s in ptcData.OptionCodeGroups)
                    {
                        bool hit = false;
                        foreach (OptionCode oc_s in ocg_s.OptionCodes)
                        {
                            if (l_productTypeCode.Contains(oc_s.OptionCodeName))
                            {
                                l_OptionCodes.Add(oc_s.OptionCodeName);
                                hit = true;
                                break;
                            }
                        }
                        if (!hit)
                        {
                            l_OptionCodes.Add("None_" + i);
                        }
                        i += 1;
                    }
                }
            }

            foreach (ProductTypeCodeData ptcData in l_ProductTypeCodes)
            {
                if (productType == ptcData.ProductType)
                {
                    foreach (ValidOptionSet ops in ptcData.ValidOptionSets)
                    {
                        if (ops.Configuration.Version == ConPackUtilities.OrderCodeVersion)
                        {
                            bool hit = false;
                            foreach (string s in ops.BasicUnits)
                            {
                                if (baseUnit == s)
                                {
                                    hit = true;
                                    break;
                                }
                            }
                            // A set whose groups are {A2} and {None} matches the recorded example,
                            // since "None" at position 1 is compared as "None_1". A set with no
                            // groups matches on its basic unit alone, because hit stays true.
                            if (hit)
                            {
                                int i = 0;
                                foreach (OptionCodeGroup ocg_s in ops.OptionCodeGroups)
                                {
                                    hit = false;
                                    foreach (OptionCode oc_s in ocg_s.OptionCodes)
                                    {
                                        foreach (string s in l_OptionCodes)
                                        {
                                            string test_name = oc_s.OptionCodeName;
                                            if (test_name == "None") test_name = test_name + "_" + i;
                                            if (s == test_name)
                                            {
                                                hit = true;
                                                break;
                                            }
                                        }
                                        if (hit)
                                            break;
                                    }
                                    if (!hit)
                                        break;
                                    i += 1;
                                }
                                if (hit)
                                {
                                    return ops.Configuration;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Search file name of comgigration file from given product type codes by code.
        /// </summary>
        public OptionSetConfiguration GetConfiguration_of_OrderCode(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso, string t_OrderCode)
        {
            // Picks a configuration by matching the upper-cased order code against the Name of
            // each child of every Configuration element, each '#' matching zero or one character.
            // The first matching mask is turned back into its Name text. The first Configuration
            // with an OrderCode of that Name whose Version contains the code's last two characters
            // gives the result; otherwise the result is null.
            OptionSetConfiguration oSet = null;

            string orderCodeVersion = "XC";
            // Example: a code ending in "XB" accepts Version values that contain "XB", such as
            // "XA,XB". A code shorter than two characters makes Substring throw.
            orderCodeVersion = t_OrderCode.Substring(t_OrderCode.Length - 2, 2);

            string sPath = "//ProductTypeCode/Configurations/Configuration/*";
            string dirPath = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\DRAVEVIO\\Products\\SA Connectivity Packages\\REx601\\1.1", "Path", null).ToString();
            // A document released by Xml_Dispose is reloaded from the registry folder. That
            // overload loads every product type in turn and keeps the last one.
            if (Get_ProductTypeCodePage_XmlDoc() == null)
            {
                ConPackUtilities.OrderNumber.Xml_LoadProductTypeCodesDoc(nso, dirPath);
            }
            XmlNodeList nList = Get_ProductTypeCodePage_XmlDoc().SelectNodes(sPath);
            List<Regex> l_Regex = new List<Regex>();
            string matchedConfigurationPattern = "";
            foreach (XmlNode node in nList)
            {
                if (node.Attributes["Name"] != null)
                {
                    string orderCodePattern = node.Attributes["Name"].Value.ToString();
                    string thePattern = "^" + Regex.Escape(orderCodePattern).Replace(@"\#", @".?") + "$";
                    l_Regex.Add(new Regex(thePattern));
                }
            }

            foreach (Regex r in l_Regex)
            {
                if (r.IsMatch(t_OrderCode.ToUpperInvariant()))
                {
                    // Reverses the pattern building by removing ^ and $ and turning ".?" back into
                    // '#'. Any other character that Regex.Escape changed stays escaped, so the
                    // Name lookup below finds the mask only when '#' was its only special
                    // character.
                    matchedConfigurationPattern = r.ToString().Replace(@"^", @"").Replace(@".?", @"#").Replace(@"$","");
                    break;
                }
            }
            l_Regex = null;

            if (matchedConfigurationPattern != "")
            {
                string Name = "";
                string Version = "";
                string Description = "";
                string ConfigFile = "";
                string ModulesFile = "";
                string sLayOutFile = "";

                sPath = "//ProductTypeCode/Configurations/Configuration/OrderCode[@Name='" + matchedConfigurationPattern + "']";
                nList = Get_ProductTypeCodePage_XmlDoc().SelectNodes(sPath);
                foreach (XmlNode node in nList)
                {
                    if (node.ParentNode.Attributes["Name"] != null)
                    {
                        Name = node.ParentNode.Attributes["Name"].Value.ToString();
                    }
                    if (node.ParentNode.Attributes["Version"] != null)
                    {
                        Version = node.ParentNode.Attributes["Version"].Value.ToString();
                    }
                    if (node.ParentNode.Attributes["File"] != null)
                    {
                        ConfigFile = node.ParentNode.Attributes["File"].Value.ToString();
                    }
                    if (node.ParentNode.Attributes["ModulesFile"] != null)
                    {
                        ModulesFile = node.ParentNode.Attributes["ModulesFile"].Value.ToString();
                    }
                    if (node.ParentNode.Attributes["LayoutFile"] != null)
                    {
                        sLayOutFile = node.ParentNode.Attributes["LayoutFile"].Value.ToString();
                    }
                    if (Version.Contains(orderCodeVersion))
                    {
                        oSet = new OptionSetConfiguration(Name, orderCodeVersion, Description, ConfigFile, ModulesFile, sLayOutFile);
                        break;
                    }
                }
            }
            return oSet;
        }

        /// <summary>
        /// Search file name of comgigration file from given product type codes by code.
        /// </summary>
        public OptionSetConfiguration GetConfiguration_of_OrderCode(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso, string t_OrderCode, string ConnectivityPackagePath)
        {
            OptionSetConfiguration oSet = null;

            // Uses the same mask matching as the first overload, with three differences. The
            // version comes from the object's SCLConfVersion property. The document is reloaded
            // from the given folder when released. The first OrderCode with the matched Name is
            // used without a version check.
            string orderCodeVersion = string.Empty;
            if (nso.Dso.HasProperty("SCLConfVersion"))
            {
                orderCodeVersion = nso.Dso.GetPropertyValue("SCLConfVersion").ToString();
            }
            
            string sPath = "//ProductTypeCode/Configurations/Configuration/*";
            if (Get_ProductTypeCodePage_XmlDoc() == null)
            {
                ConPackUtilities.OrderNumber.Xml_LoadProductTypeCodesDoc(nso, ConnectivityPackagePath);
            }
            XmlNodeList nList = Get_ProductTypeCodePage_XmlDoc().SelectNodes(sPath);
            List<Regex> l_Regex = new List<Regex>();
            string matchedConfigurationPattern = "";
            foreach (XmlNode node in nList)
            {
                if (node.Attributes["Name"] != null)
                {
                    string orderCodePattern = node.Attributes["Name"].Value.ToString();
                    string thePattern = "^" + Regex.Escape(orderCodePattern).Replace(@"\#", @".?") + "$";
                    l_Regex.Add(new Regex(thePattern));
                }
            }

            foreach (Regex r in l_Regex)
            {
                if (r.IsMatch(t_OrderCode.ToUpperInvariant()))
                {
                    matchedConfigurationPattern = r.ToString().Replace(@"^", @"").Replace(@".?", @"#").Replace(@"$", "");
                    break;
                }
            }
            l_Regex = null;

            if (matchedConfigurationPattern != "")
            {
                string Name = "";
                string Description = "";
                string ConfigFile = "";
                string ModulesFile = "";
                string sLayOutFile = "";

                sPath = "//ProductTypeCode/Configurations/Configuration/OrderCode[@Name='" + matchedConfigurationPattern + "']";
                nList = Get_ProductTypeCodePage_XmlDoc().SelectNodes(sPath);
                foreach (XmlNode node in nList)
                {
                    if (node.ParentNode.Attributes["Name"] != null)
                    {
                        Name = node.ParentNode.Attributes["Name"].Value.ToString();
                    }
                    if (node.ParentNode.Attributes["File"] != null)
                    {
                        // ConfigFile depends on the kernel's product ID. For one ID the File
                        // attribute is used as given; for another, ".xml" is replaced by a
                        // suffixed name. For any other ID it stays empty.
                        if (string.Compare( nso.Kernel.ProductID, "PCM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            ConfigFile = node.ParentNode.Attributes["File"].Value.ToString();
                        }
                        else if (string.Compare(nso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            ConfigFile = node.ParentNode.Attributes["File"].Value.ToString();
                            ConfigFile = ConfigFile.Replace(".xml", "_COM600.xml");
                        }
                    }
                    if (node.ParentNode.Attributes["ModulesFile"] != null)
                    {
                        ModulesFile = node.ParentNode.Attributes["ModulesFile"].Value.ToString();
                    }
                    if (node.ParentNode.Attributes["LayoutFile"] != null)
                    {
                        sLayOutFile = node.ParentNode.Attributes["LayoutFile"].Value.ToString();
                    }
                    oSet = new OptionSetConfiguration(Name, orderCodeVersion, Description, ConfigFile, ModulesFile, sLayOutFile);
                    break;
                }
            }
            return oSet;
        }

        /// <summary>
        /// Returns the product type of the first entry whose basic units include the given code,
        /// compared exactly. An unknown code returns an empty string.
        /// </summary>
        public string GetProductType(string t_BasicUnitCode)
        {
            foreach (ProductTypeCodeData data in l_ProductTypeCodes)
            {
                foreach (BasicUnitData bu in data.BasicUnits)
                {
                    if (bu.BasicUnitCode == t_BasicUnitCode)
                        return data.ProductType;
                }
            }
            return "";
        }
        /// <summary>
        /// Returns the navigator structure object for IED.
        /// </summary>
        /// <param name="selectedNso">The navigator structure object of the selected activity.</param>
        /// <returns>The IED navigator structure object of the activity.</returns>
        private DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject GetParentIEDNso(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject selectedNso)
        {
            // Walks up from selectedNso to the first object of type Ied and returns it;
            // selectedNso itself is returned when it is one. Reaching the top, or an Activity,
            // first gives null, as does any exception, a null argument included. Example: an
            // object two levels below an IED returns that IED after two GetParent calls.
            DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso = selectedNso;
		try
		{
			while (nso.Dso.DataStructureObjectType != DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.Ied)
	        {
					nso = nso.GetParent();
	                if (nso == null || nso.Dso.DataStructureObjectType == DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.Activity)
	                {
	                    nso = null;
	                        break;
	                }
	        }
		}
		catch
		{
			nso = null;
		}
			return nso;
        }

        #endregion
    }
}
