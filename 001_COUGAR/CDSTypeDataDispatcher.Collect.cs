/*
 * Builds the catalogue of function block types for one device from its SCL configuration file and
 * its resource files, and returns the types keyed by object id string. GetFunctionBlocks first
 * indexes the device's logical nodes and loads localized, IEC and ANSI resource managers. It asks
 * GetFunctionCategories for name, description, category and structure mappings, then walks each FB
 * element under the tACT private section, working out display names, category, structure path,
 * object id, creation rule and input/output signal types through CreateSignalType. Types sharing
 * an object id are merged, hardware-module types are also recorded in _hwModuleFunctionTypes, and
 * AddSystemFunctions appends system blocks last. Per-block values pass through instance fields,
 * and GetNumberedStructurePath keeps its numbering in fields across calls.
 */
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Xml;
using PCM =  DRAVEVIO.PCM;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    public partial class CDSTypeDataDispatcher : IPCMCDSTypeData
    {
        #region Collect Information

        /// <summary>
        /// Returns a Hashtable from _funcOID.ToString() to a FunctionBlockType or
        /// FunctionBlockType_v2, chosen by _IFunctionBlockType_v2. Only children named FB (compared
        /// case-insensitively) become types. Any exception not swallowed by the inner catch blocks
        /// leaves the method, so a malformed required attribute such as Max or lnClass aborts the
        /// whole collection.
        /// </summary>
        private Hashtable GetFunctionBlocks()
        {
            // Filled with application blocks in the FB loop and then with system blocks by
            // AddSystemFunctions; the same key is never added twice because every Add is guarded
            // by Contains or preceded by Remove.
            Hashtable fnBlocks = new Hashtable();

            // Start time for the elapsed-milliseconds message logged once the system functions are
            // loaded.
            DateTime startFnBlockCollect = System.DateTime.Now;
            new PCMToolMessage("Started to collect function blocks.",
                Category.PCMToolPerformance, "CDSTypeDataDispatcherREF601");

            // These four mappings are only produced by GetFunctionCategories and only consumed by
            // AddSystemFunctions.
            Dictionary<Guid, string> nameGUIDMappings_IEC;
            Dictionary<string, string> nameGUIDMappings_ANSI;
            Dictionary<Guid, List<XmlNode>> guidLinkingTable;
            Dictionary<string, string> fnBlockAdditionalDetails;

            // Attribute and element names read from the SCL file. Elements named "IN" become
            // Inputs signals and elements named "OUT" become Outputs signals.
            const string stringName = "Name";
            const string stringDATATYPECORRECT = "OUT";
            const string stringOUTPUTS = "Outputs";
            const string stringDATATYPE = "IN";
            const string stringINPUTS = "Inputs";
            const string stringOUTSIGNALPREFIX = "prefix";
            const string stringLNClass = "lnClass";
            const string stringInst = "inst";
            const string strfbRevision = "fbRevision";
            const string stringMax = "Max";
            const string strview = "view";
            const string strcat = "cat";
            const string STR_A = "A";
            // Converted to int and passed as the execution order of every creation rule built
            // below.
            const string strExecOrder = "2";
            const string strSettingFB = "FB";
            const string strDOT = ".";
            const string strUnderScore = "_";
            const string strColon = ":";
            const string strBackSlash = @"\";
            const string strComma = ",";
            const string strSTA = "STA";
            // "_Settings" completes the key used for category and structure lookups; "+Settings"
            // completes the name that non-logic blocks pass to StoreGuid.
            const string strSettingSuffix = "_Settings";
            const string strSettingSuffixBlock = "+Settings";
            const string strLogic = "Logic";
            const string strLogicDescription = "Logic function";
            // Name of a string property on iedNso.Dso that collects "identifier,guid" pairs
            // separated by colons, one per distinct block.
            const string strLocalizedNameGuidPair = "NameGuidPairs";

            try
            {
                // Declared outside all loops, so its value carries over from one signal to the
                // next and from one block to the next until it is reassigned.
                string sOutPrefix = string.Empty;
                // Counts the types added to fnBlocks. Its current value becomes the type number of
                // the next new block, and it is passed by ref to AddSystemFunctions so system
                // blocks continue the same sequence.
                int iUniqueFunctionTypeNo = 0;
                string strSCLFilePath = _deviceConfFilePath;

                XmlNodeList IED, LNClass;
                // Maps a "LDevice-inst.prefix+lnClass+inst" key to its LN or LN0 node; this key
                // format is what FunctionIdentifier attributes and signal texts are matched
                // against.
                Hashtable LNData = new Hashtable();
                // Per-block counts of handled input and output elements, reset before each block's
                // signals and read when the block is merged or registered.
                int iUniqueFuncInterface = 0;
                int iUniqueFuncInterface_out = 0;

                string fnGUID = string.Empty;
                string fnGUID_Desc = string.Empty;
                bool isHardware = false;
                bool isProcessed = true;
                bool isExistingHWFB = false;
                string funcStruct = string.Empty;
                // Passed by ref into every CreateSignalType call and into AddSystemFunctions, so
                // it is shared across all blocks in one collection.
                var prohabitedFunctions = new List<string>();
                var hardLinkedFunctions = new List<string>();

                //Get unique functions in SCL
                string orderCode = ConPackUtilities.ConPackUtilities.GetOrderCodeVersion(iedNso);
                // Selects every child element of the Private section of type tACT; each FB child
                // describes one function block.
                string xPath = "/SCL/IED/Private[@type = 'tACT']/*";

                IED = XMLHandler.GetXPathNodes(strSCLFilePath, xPath);
                System.Resources.ResourceManager localizedResMgr = null;
                System.Resources.ResourceManager englishResMgr = null;
                System.Resources.ResourceManager iecResMgr = null;
                System.Resources.ResourceManager ansiResMgr = null;
                string standard = string.Empty;

                // If any step here throws, the managers not yet created stay null and the failure
                // is ignored; later GetString calls on a null manager then throw inside their own
                // try blocks or escape the method.
                try
                {
                    resFileName = Path.GetFileName(_resourceFilePath);
                    // CreateFileBasedResourceManager expects the base name without the extension,
                    // e.g. "Names.resources" becomes "Names".
                    resFileName = resFileName.Replace(".resources", "");
                    localizedResMgr = ResourceManager.CreateFileBasedResourceManager(resFileName, Path.GetDirectoryName(_resourceFilePath), null);
                    // When the IEC or ANSI resource file is missing, its manager falls back to the
                    // main resource file's directory, so all three managers can end up reading the
                    // same file.
                    if (!File.Exists(_resourceFilePath_IEC))
                    {
                        _resourceFilePath_IEC = _resourceFilePath;
                    }
                    if (!File.Exists(_resourceFilePath_ANSI))
                    {
                        _resourceFilePath_ANSI = _resourceFilePath;
                    }
                    iecResMgr = ResourceManager.CreateFileBasedResourceManager(resFileName, Path.GetDirectoryName(_resourceFilePath_IEC), null);
                    ansiResMgr = ResourceManager.CreateFileBasedResourceManager(resFileName, Path.GetDirectoryName(_resourceFilePath_ANSI), null);
                    standard = ConPackUtilities.ConPackUtilities.GetStandard(iedNso);
                    // englishResMgr is handed to CreateSignalType; it is the ANSI manager only
                    // when the device standard is exactly "ANSI", otherwise the IEC manager.
                    englishResMgr = (standard == "ANSI" ? ansiResMgr : iecResMgr);
                }
                catch
                {
                    //do nothing
                }

                // Must run before the FB loop: it fills _nameMappings, _descMappings,
                // _namesToStructures and the IEC/ANSI name maps that the loop reads, and returns
                // the map from "_Settings" keys to category names.
                _namesToCategories = GetFunctionCategories(strSCLFilePath, localizedResMgr, orderCode, out _nameMappings, out _descMappings, out _namesToStructures, iecResMgr, ansiResMgr,
                    out _nameMappings_iec, out _nameMappings_ansi, out nameGUIDMappings_IEC, out nameGUIDMappings_ANSI, out guidLinkingTable, out fnBlockAdditionalDetails);

                string FBName = String.Empty;
                // Both LN and LN0 nodes of every LDevice are indexed in a single pass.
                LNClass = XMLHandler.GetXPathNodes(strSCLFilePath, "/SCL/IED/AccessPoint/Server/LDevice/LN | /SCL/IED/AccessPoint/Server/LDevice/LN0");
                string lnClassInstance = string.Empty;
                foreach (XmlNode LN in LNClass)
                {
                    if (LN.NodeType != XmlNodeType.Comment)
                    {
                        FBName = string.Empty;
                        if (LN.Attributes[stringOUTSIGNALPREFIX] != null)
                        {
                            FBName = LN.Attributes[stringOUTSIGNALPREFIX].Value;
                        }
                        // Example: LDevice inst "LD0", prefix "PH", lnClass "PTOC", inst "1" gives
                        // "LD0.PHPTOC1". A missing prefix contributes nothing; a missing inst or
                        // lnClass attribute throws.
                        lnClassInstance = LN.ParentNode.Attributes[stringInst].Value + strDOT + FBName +
                                          LN.Attributes[stringLNClass].Value + LN.Attributes[stringInst].Value;
                        // On a duplicate key the first node keeps its entry and later ones are
                        // ignored.
                        if (!LNData.ContainsKey(lnClassInstance))
                        {
                            LNData.Add(lnClassInstance, LN);
                        }
                    }
                }

                foreach (XmlNode xmlDevice in IED)
                {
                    // The per-block fields below are instance-wide, so each FB element first
                    // resets the ones it may not assign on every path.
                    if (string.Compare(xmlDevice.LocalName, strSettingFB, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        fnGUID = string.Empty;
                        _logicType = LogicType.None;
                        _pcmDataVisibility = PCMDataVisibility.All;
                        funcStruct = string.Empty;
                        isExistingHWFB = false;
                        isProcessed = false;

                        _fnBlockName = string.Empty;
                        string FnBlockName_iec = string.Empty;
                        string FnBlockName_ansi = string.Empty;

                        // Display names are resolved in order: _nameMappings (with its ANSI and
                        // IEC maps), the localized resource for the exact Name, then the localized
                        // resource for the lower-cased Name. Any exception is ignored and keeps
                        // whatever names were already assigned.
                        try
                        {
                            if (_nameMappings.ContainsKey(xmlDevice.Attributes[stringName].Value))
                            {
                                _fnBlockName = _nameMappings[xmlDevice.Attributes[stringName].Value];
                                FnBlockName_ansi = _nameMappings_ansi[xmlDevice.Attributes[stringName].Value];
                                FnBlockName_iec = _nameMappings_iec[xmlDevice.Attributes[stringName].Value];
                            }
                            else if (!String.IsNullOrEmpty(localizedResMgr.GetString(xmlDevice.Attributes[stringName].Value)))
                            {
                                _fnBlockName = localizedResMgr.GetString(xmlDevice.Attributes[stringName].Value);
                                FnBlockName_ansi = ansiResMgr.GetString(xmlDevice.Attributes[stringName].Value);
                                FnBlockName_iec = iecResMgr.GetString(xmlDevice.Attributes[stringName].Value);
                            }
                            else if (!String.IsNullOrEmpty(localizedResMgr.GetString(xmlDevice.Attributes[stringName].Value.ToLowerInvariant())))
                            {
                                _fnBlockName = localizedResMgr.GetString(xmlDevice.Attributes[stringName].Value.ToLowerInvariant());
                                // In the lower-case path the IEC and ANSI names are taken only
                                // when their managers have a non-empty entry, otherwise they stay
                                // empty.
                                if (!String.IsNullOrEmpty(iecResMgr.GetString(xmlDevice.Attributes[stringName].Value.ToLowerInvariant())))
                                {
                                    FnBlockName_iec = iecResMgr.GetString(xmlDevice.Attributes[stringName].Value.ToLowerInvariant());
                                }
                                if (!String.IsNullOrEmpty(ansiResMgr.GetString(xmlDevice.Attributes[stringName].Value.ToLowerInvariant())))
                                {
                                    FnBlockName_ansi = ansiResMgr.GetString(xmlDevice.Attributes[stringName].Value.ToLowerInvariant());
                                }
                            }
                        }
                        catch (Exception)
                        {
                            //do nothing
                        }

                        // Last resort for the display name: lower-case the Name and capitalize its
                        // first letter. Example: "PHPTOC" becomes "phptoc", inserting "P" at 0
                        // gives "Pphptoc", removing index 1 gives "Phptoc". An empty Name makes
                        // Substring throw, which is swallowed, and the raw Name is used.
                        if (String.IsNullOrEmpty(_fnBlockName))
                        {
                            string fnName = string.Empty;
                            try
                            {
                                fnName = xmlDevice.Attributes[stringName].Value.ToLowerInvariant();
                                fnName = fnName.Insert(0, fnName.Substring(0, 1).ToUpperInvariant());
                                fnName = fnName.Remove(1, 1);
                            }
                            catch
                            {
                                //do nothing
                            }
                            if (!String.IsNullOrEmpty(fnName) && !String.IsNullOrEmpty(localizedResMgr.GetString(fnName)))
                            {
                                _fnBlockName = localizedResMgr.GetString(fnName);
                            }
                            else
                            {
                                _fnBlockName = xmlDevice.Attributes[stringName].Value;
                            }
                        }
                        
                        // A block counts as an application function only when its
                        // FunctionIdentifier matches an indexed logical node. The key is then
                        // built by replacing the first dot with an underscore and adding
                        // "_Settings": "LD0.PHPTOC1" becomes "LD0_PHPTOC1_Settings". Keys in
                        // LNData always contain a dot, so IndexOf cannot return -1 here.
                        if (xmlDevice.Attributes[FunctionIdentifier] != null &&
                            LNData[xmlDevice.Attributes[FunctionIdentifier].Value] != null)
                        {
                            fnGUID = xmlDevice.Attributes[FunctionIdentifier].Value;
                            fnGUID = fnGUID.Substring(0, fnGUID.IndexOf(strDOT)) + strUnderScore + fnGUID.Substring(fnGUID.IndexOf(strDOT) + 1) + strSettingSuffix;

                            // A known, non-empty category is localized by its exact resource name,
                            // then by its lower-cased name, and otherwise used as stored; a block
                            // without a category stays visible only if a later step changes that.
                            if (_namesToCategories.ContainsKey(fnGUID)
                                && !String.IsNullOrEmpty(_namesToCategories[fnGUID]))
                            {
                                if (!String.IsNullOrEmpty(localizedResMgr.GetString(_namesToCategories[fnGUID])))
                                {
                                    _fnBlockCategory = localizedResMgr.GetString(_namesToCategories[fnGUID]);
                                }
                                else if (!String.IsNullOrEmpty(localizedResMgr.GetString(_namesToCategories[fnGUID].ToLowerInvariant())))
                                {
                                    _fnBlockCategory = localizedResMgr.GetString(_namesToCategories[fnGUID].ToLowerInvariant());
                                }
                                else
                                {
                                    _fnBlockCategory = _namesToCategories[fnGUID];
                                }

                                // The structure path is read with the same key as the category, so
                                // the two maps are expected to share keys.
                                funcStruct = _namesToStructures[fnGUID];

                                // Drops the first backslash-separated segment:
                                // "Root\Protection\Current" becomes "Protection\Current". A
                                // single-segment path is kept unchanged.
                                if (funcStruct.Split(strBackSlash.ToCharArray()).Length > 1)
                                {
                                    funcStruct = string.Join(strBackSlash, funcStruct.Split(strBackSlash.ToCharArray()), 1, funcStruct.Split(strBackSlash.ToCharArray()).Length - 1);
                                }
                            }
                            else
                            {
                                _pcmDataVisibility = PCMDataVisibility.Hidden;
                            }
                        }
                        else
                        {
                            // Blocks with no matching logical node are treated as logic: category
                            // "Logic", hidden, and a logic type derived from the resolved display
                            // name.
                            _fnBlockCategory = strLogic;
                            _pcmDataVisibility = PCMDataVisibility.Hidden;
                            _logicType = GetLogicType(_fnBlockName);
                        }

                        // An explicit cat attribute overrides every category chosen above,
                        // including "Logic".
                        if (xmlDevice.Attributes[strcat] != null)
                        {
                            _fnBlockCategory = xmlDevice.Attributes[strcat].Value;
                        }

                        // Description order: _descMappings by Name, localized resource by Name,
                        // _descMappings by fnGUID, then "Logic function". fnGUID is empty for
                        // logic blocks because it was reset at the start of this block.
                        _fnBlockDescription = String.Empty;
                        if (_descMappings.ContainsKey(xmlDevice.Attributes[stringName].Value))
                        {
                            _fnBlockDescription = _descMappings[xmlDevice.Attributes[stringName].Value];
                        }
                        if (String.IsNullOrEmpty(_fnBlockDescription))
                        {
                            if (!String.IsNullOrEmpty(localizedResMgr.GetString(xmlDevice.Attributes[stringName].Value)))
                            {
                                _fnBlockDescription = localizedResMgr.GetString(xmlDevice.Attributes[stringName].Value);
                            }
                        }
                        if (String.IsNullOrEmpty(_fnBlockDescription))
                        {
                            if (_descMappings.ContainsKey(fnGUID))
                            {
                                _fnBlockDescription = _descMappings[fnGUID];
                            }
                        }
                        if (String.IsNullOrEmpty(_fnBlockDescription))
                        {
                            _fnBlockDescription = strLogicDescription;
                        }

                        // fnGUID_Desc is the raw identifier, or the display name when there is
                        // none; it feeds the name/guid pairs, the instance number lookup and the
                        // constructors.
                        if (xmlDevice.Attributes[FunctionIdentifier] != null)
                        {
                            fnGUID_Desc = xmlDevice.Attributes[FunctionIdentifier].Value;
                        }
                        else
                        {
                            fnGUID_Desc = _fnBlockName;
                        }

                        // Revision defaults to "A" when fbRevision is absent.
                        _fbVersion = STR_A;
                        if (xmlDevice.Attributes[strfbRevision] != null)
                        {
                            _fbVersion = xmlDevice.Attributes[strfbRevision].Value;
                        }

                        // The key given to StoreGuid turns dots into underscores; only non-logic
                        // blocks add "+Settings". Example: "LD0.PHPTOC1" becomes
                        // "LD0_PHPTOC1+Settings", while a logic block named "AND" without an
                        // identifier uses "AND".
                        if (_logicType != LogicType.None)
                        {
                            if (xmlDevice.Attributes[FunctionIdentifier] == null)
                            {
                                _funcOID = StoreGuid(xmlDevice, xmlDevice.Attributes[stringName].Value, true);
                            }
                            else
                            {
                                _funcOID = StoreGuid(xmlDevice, xmlDevice.Attributes[FunctionIdentifier].Value.Replace(strDOT, strUnderScore), true);
                            }
                        }
                        else
                        {
                            if (xmlDevice.Attributes[FunctionIdentifier] == null)
                            {
                                _funcOID = StoreGuid(xmlDevice, xmlDevice.Attributes[stringName].Value + strSettingSuffixBlock, true);
                            }
                            else
                            {
                                _funcOID = StoreGuid(xmlDevice, xmlDevice.Attributes[FunctionIdentifier].Value.Replace(strDOT, strUnderScore) + strSettingSuffixBlock, true);
                            }
                        }
                        // When the object id is already registered, the block reuses the number of
                        // the most recently added type (counter minus one) instead of taking a new
                        // one.
                        if (fnBlocks.Contains(_funcOID.ToString()))
                        {
                            _fnBlockType = iUniqueFunctionTypeNo - 1;
                        }
                        else
                        {
                            _fnBlockType = iUniqueFunctionTypeNo;
                        }

                        // Max is required; a missing attribute or non-numeric value throws and
                        // ends the whole collection.
                        _maxNoInstances = Convert.ToInt32(xmlDevice.Attributes[stringMax].Value);

                        #region Handling of System Function
                        _isSystemFunc = false;
                        #endregion

                        // Modify the structure path with a suffix to avoid having multiple object types
                        // with identical GUIDs in structure - Shelf - Plug-in module.
                        funcStruct = GetNumberedStructurePath(funcStruct, _fnBlockName);

                        FunctionBlockType fbType = null;
                        FunctionBlockType_v2 fbType_v2 = null;
                        string nameGuidPair;
                        string storedNameGuidPairs;

                        // Example pair: identifier "LD0.PHPTOC1" and its object id give
                        // "LD0.PHPTOC1,<object id>".
                        nameGuidPair = fnGUID_Desc + strComma + _funcOID;

                        // The property is created on first use, before any value is read or
                        // written.
                        if (!iedNso.Dso.HasProperty(strLocalizedNameGuidPair))
                        {
                            iedNso.Dso.CreatePropertySpec(new PCM.Data.PropertySpec(strLocalizedNameGuidPair,
                                              typeof(String)));
                        }

                        storedNameGuidPairs = string.Empty;
                        if (iedNso.Dso.GetPropertyValue(strLocalizedNameGuidPair) != null)
                        {
                            storedNameGuidPairs = iedNso.Dso.GetPropertyValue(strLocalizedNameGuidPair).ToString();
                        }
                        // An empty store takes the pair as is; otherwise it is appended after a
                        // colon, e.g. "a,g1" then "b,g2" gives "a,g1:b,g2". Contains is a plain
                        // substring test, so a pair found anywhere inside the stored text is not
                        // added again.
                        if (string.IsNullOrEmpty(storedNameGuidPairs))
                        {
                            iedNso.Dso.SetPropertyValue(strLocalizedNameGuidPair, nameGuidPair);
                        }
                        else if (!storedNameGuidPairs.Contains(nameGuidPair))
                        {
                            iedNso.Dso.SetPropertyValue(strLocalizedNameGuidPair, storedNameGuidPairs + strColon + nameGuidPair);
                        }

                        // Only one of fbType and fbType_v2 is created; every later step branches
                        // on the same flag to use the one that exists. The v2 type also receives
                        // the ANSI and IEC names.
                        if (_IFunctionBlockType_v2)
                        {
                            fbType_v2 = new FunctionBlockType_v2(_funcOID, _fnBlockName, _fnBlockDescription,
                                      this, _fnBlockCategory, _maxNoInstances, _fnBlockType, 
                                      _fbVersion, _isSystemFunc, _logicType, funcStruct,
                                      _pcmDataVisibility, fnGUID_Desc, true, FnBlockName_ansi, FnBlockName_iec);
                        }
                        else
                        {
                            fbType = new FunctionBlockType(_funcOID, _fnBlockName, _fnBlockDescription,
                                     this, _fnBlockCategory, _maxNoInstances, _fnBlockType, _fbVersion, 
                                    _isSystemFunc, _logicType, funcStruct,
                                    _pcmDataVisibility, fnGUID_Desc, true);
                        }

                        _timeDriven = true;

                        //Add creation rule:
                        int index;
                        // A single creation cycle of 2.5, so the loop below adds exactly one
                        // creation rule to the block.
                        List<double> creationCycles = new List<double>();
                        creationCycles.Add(2.5);

                        // Max 3 gives instances 0, 1, 2. Max 1 gives the inst attribute, or the
                        // number GetFbInstNo derives from fnGUID_Desc. Max 0 or less gives an
                        // empty list.
                        List<int> instanceList = new List<int>();
                        if (_maxNoInstances > 1)
                        {
                            for (index = 0; index < _maxNoInstances; index++)
                            {
                                instanceList.Add(index);
                            }
                        }
                        else
                            if (_maxNoInstances > 0)
                            {
                                if (xmlDevice.Attributes[stringInst] != null)
                                {
                                    // int.Parse throws on a non-numeric inst attribute, which
                                    // aborts the collection.
                                    instanceList.Add(int.Parse(xmlDevice.Attributes[stringInst].Value.ToString()));
                                }
                                else
                                {
                                    instanceList.Add(ConPackUtilities.ConPackUtilities.GetFbInstNo(fnGUID_Desc));
                                }
                            }

                        _executionOrders = strExecOrder;

                        if (hardLinkedFunctions.Contains(fnGUID_Desc))
                        {
                            isHardware = true;
                        }
                        else
                        {
                            isHardware = false;
                        }

                        foreach (double creationCycle in creationCycles)
                        {
                            double cycle = (double)creationCycle;
                            // _creationRule is overwritten for each cycle and holds the last rule
                            // afterwards.
                            _creationRule = new CreationRule(cycle, _timeDriven, _maxNoInstances);

                            _creationRule.AddPidFNInstance(instanceList, Convert.ToInt32(
                                                    _executionOrders), isHardware);


                            if (_IFunctionBlockType_v2)
                            {
                                fbType_v2.AddCreationRule(_creationRule);
                            }
                            else
                            {
                                fbType.AddCreationRule(_creationRule);
                            }
                        }

                        // Counts restart for each block; they decide later whether a merged block
                        // is hidden as a hardware module.
                        iUniqueFuncInterface = 0;
                        iUniqueFuncInterface_out = 0;
                        foreach (XmlNode signal in xmlDevice.ChildNodes)
                        {
                            if (signal.NodeType != XmlNodeType.Comment)
                            {
                                isProcessed = false;

                                // This depends only on the block, so it becomes true at the first
                                // non-comment child of a block marked IsHardware="YES" and stays
                                // true. Because it is set before the input test, hardware blocks
                                // never get input signals; a block without signal children is
                                // never treated as hardware.
                                if (xmlDevice.Attributes["IsHardware"] != null)
                                {
                                    if (string.Compare(xmlDevice.Attributes["IsHardware"].Value, "YES", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        isExistingHWFB = true;
                                    }
                                }

                                // A signal with view "STA" (case-insensitive) is passed to
                                // CreateSignalType with isProcessed true; any other signal gets
                                // false.
                                if (signal.Attributes[strview] != null)
                                {
                                    if (string.Compare(signal.Attributes[strview].Value, strSTA,
                                                   StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        isProcessed= true;
                                    }
                                }

                                // Input elements: an empty text means no logical node is linked.
                                // Otherwise the first two dot-separated parts of the text form the
                                // LNData key, e.g. "LD0.PHPTOC1.Op.general" gives "LD0.PHPTOC1".
                                // Text with fewer than two parts makes string.Join throw, which is
                                // caught and leaves the prefix empty.
                                if (string.Compare(signal.LocalName, stringDATATYPE, StringComparison.InvariantCultureIgnoreCase) == 0 && !isExistingHWFB)
                                {
                                    if (_IFunctionBlockType_v2)
                                    {
                                        if (String.IsNullOrEmpty(signal.InnerText))
                                        {
                                            CreateSignalType(stringINPUTS, 0, ref fbType_v2, signal, null, xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                        }
                                        else
                                        {
                                            sOutPrefix = string.Empty;
                                            try
                                            {
                                                sOutPrefix = string.Join(strDOT, signal.InnerText.Split(strDOT.ToCharArray()), 0, 2);
                                            }
                                            catch
                                            {
                                                //do nothing
                                            }
                                            if (!String.IsNullOrEmpty(sOutPrefix) && LNData.ContainsKey(sOutPrefix))
                                            {
                                                CreateSignalType(stringINPUTS, 0, ref fbType_v2, signal, (XmlNode)LNData[sOutPrefix], xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                            }
                                            else
                                            {
                                                CreateSignalType(stringINPUTS, 0, ref fbType_v2, signal, null, xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (String.IsNullOrEmpty(signal.InnerText))
                                        {
                                            CreateSignalType(stringINPUTS, 0, ref fbType, signal, null, xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                        }
                                        else
                                        {
                                            sOutPrefix = string.Empty;
                                            try
                                            {
                                                sOutPrefix = string.Join(strDOT, signal.InnerText.Split(strDOT.ToCharArray()), 0, 2);
                                            }
                                            catch
                                            {
                                                //do nothing
                                            }
                                            if (!String.IsNullOrEmpty(sOutPrefix) && LNData.ContainsKey(sOutPrefix))
                                            {
                                                CreateSignalType(stringINPUTS, 0, ref fbType, signal, (XmlNode)LNData[sOutPrefix], xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                            }
                                            else
                                            {
                                                CreateSignalType(stringINPUTS, 0, ref fbType, signal, null, xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                            }
                                        }
                                    }

                                    // Counts only inputs actually handled, so it stays 0 for
                                    // hardware blocks.
                                    iUniqueFuncInterface++;
                                }
                                else
                                    if (string.Compare(signal.LocalName, stringDATATYPECORRECT, StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        if (_IFunctionBlockType_v2)
                                        {
                                            if (String.IsNullOrEmpty(signal.InnerText))
                                            {
                                                CreateSignalType(stringOUTPUTS, (int)Direction.Output, ref fbType_v2, signal, (XmlNode)LNData[sOutPrefix], xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                            }
                                            else
                                            {
                                                sOutPrefix = string.Empty;
                                                try
                                                {
                                                    sOutPrefix = string.Join(strDOT, signal.InnerText.Split(strDOT.ToCharArray()), 0, 2);
                                                }
                                                catch
                                                {
                                                    //do nothing
                                                }
                                                if (!String.IsNullOrEmpty(sOutPrefix) && LNData.ContainsKey(sOutPrefix))
                                                {
                                                    CreateSignalType(stringOUTPUTS, (int)Direction.Output, ref fbType_v2, signal, (XmlNode)LNData[sOutPrefix], xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                                }
                                                else
                                                {
                                                    CreateSignalType(stringOUTPUTS, (int)Direction.Output, ref fbType_v2, signal, (XmlNode)LNData[sOutPrefix], xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                                }
                                            }

                                        }
                                        else
                                        {
                                            if (String.IsNullOrEmpty(signal.InnerText))
                                            {
                                                CreateSignalType(stringOUTPUTS, (int)Direction.Output, ref fbType, signal, (XmlNode)LNData[sOutPrefix], xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                            }
                                            else
                                            {
                                                sOutPrefix = string.Empty;
                                                try
                                                {
                                                    sOutPrefix = string.Join(strDOT, signal.InnerText.Split(strDOT.ToCharArray()), 0, 2);
                                                }
                                                catch
                                                {
                                                    //do nothing
                                                }
                                                if (!String.IsNullOrEmpty(sOutPrefix) && LNData.ContainsKey(sOutPrefix))
                                                {
                                                    CreateSignalType(stringOUTPUTS, (int)Direction.Output, ref fbType, signal, (XmlNode)LNData[sOutPrefix], xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                                }
                                                else
                                                {
                                                    CreateSignalType(stringOUTPUTS, (int)Direction.Output, ref fbType, signal, (XmlNode)LNData[sOutPrefix], xmlDevice.Attributes[stringName].Value, englishResMgr, ref prohabitedFunctions, isProcessed);
                                                }
                                            }
                                        }
                                        // A hardware block is registered only if it has at least
                                        // one output element.
                                        iUniqueFuncInterface_out++;
                                    }
                            }
                        }

                        //Register the finished function on the collection list
                        if (!fnBlocks.Contains(_funcOID.ToString()))
                        {
                            // A new hardware block gets no structure path, visibility None, and an
                            // entry in _hwModuleFunctionTypes keyed by its TypeObjectId;
                            // identifiers of non-hardware blocks go to _invalidHWList.
                            if (isExistingHWFB)
                            {
                                if (_IFunctionBlockType_v2)
                                {
                                    fbType_v2.StructurePath = null;
                                    if (!_hwModuleFunctionTypes.ContainsKey(fbType_v2.TypeObjectId.ToString()))
                                    {
                                        _hwModuleFunctionTypes.Add(fbType_v2.TypeObjectId.ToString(), fbType_v2);
                                    }
                                    fbType_v2.Visibility = PCMDataVisibility.None;
                                }
                                else
                                {
                                    fbType.StructurePath = null;
                                    if (!_hwModuleFunctionTypes.ContainsKey(fbType.TypeObjectId.ToString()))
                                    {
                                        _hwModuleFunctionTypes.Add(fbType.TypeObjectId.ToString(), fbType);
                                    }
                                    fbType.Visibility = PCMDataVisibility.None;
                                }
                            }
                            else
                            {
                                _invalidHWList.Add(fnGUID_Desc);
                            }

                            // Hardware blocks without outputs are kept out of fnBlocks and do not
                            // advance the type counter.
                            if (iUniqueFuncInterface_out > 0 || !isExistingHWFB)
                            {
                                fnBlocks.Add(_funcOID.ToString(), _IFunctionBlockType_v2 ? (IFunctionBlockType)fbType_v2 : fbType);
                                iUniqueFunctionTypeNo++;
                            }
                        }
                        else
                        {
                            // Merge: the earlier type's input and output signals are copied into
                            // the newly built type, which then replaces it in fnBlocks, so signals
                            // accumulate across FB elements sharing one object id.
                            if (_IFunctionBlockType_v2)
                            {
                                foreach (ISignalType signalInfo in ((IFunctionBlockType_v2)fnBlocks[_funcOID.ToString()]).GetSignalTypeDescriptors(Direction.Input))
                                {
                                    fbType_v2.AddSignal(signalInfo);
                                }
                                foreach (ISignalType signalInfo in ((IFunctionBlockType_v2)fnBlocks[_funcOID.ToString()]).GetSignalTypeDescriptors(Direction.Output))
                                {
                                    fbType_v2.AddSignal(signalInfo);
                                }
                                // When this element had no inputs or no outputs, or is hardware,
                                // the merged type loses its structure path, is hidden, and is
                                // recorded in _hwModuleFunctionTypes under its Name rather than
                                // its TypeObjectId.
                                if (iUniqueFuncInterface == 0 || iUniqueFuncInterface_out == 0 || isExistingHWFB)
                                {
                                    fbType_v2.StructurePath = null;
                                    if (!_hwModuleFunctionTypes.ContainsKey(fbType_v2.Name))
                                    {
                                        _hwModuleFunctionTypes.Add(fbType_v2.Name, fbType_v2);
                                    }
                                    fbType_v2.Visibility = PCMDataVisibility.Hidden;
                                }
                                if (iUniqueFuncInterface_out > 0 || !isExistingHWFB)
                                {
                                    // Remove then Add replaces the stored type; the type counter
                                    // is not advanced because the id was already counted.
                                    fnBlocks.Remove(_funcOID.ToString());
                                    fnBlocks.Add(_funcOID.ToString(), fbType_v2);
                                }
                            }
                            else
                            {
                                foreach (ISignalType signalInfo in ((IFunctionBlockType)fnBlocks[_funcOID.ToString()]).GetSignalTypeDescriptors(Direction.Input))
                                {
                                    fbType.AddSignal(signalInfo);
                                }

                                foreach (ISignalType signalInfo in ((IFunctionBlockType)fnBlocks[_funcOID.ToString()]).GetSignalTypeDescriptors(Direction.Output))
                                {
                                    fbType.AddSignal(signalInfo);
                                }
                                if (iUniqueFuncInterface == 0 || iUniqueFuncInterface_out == 0 || isExistingHWFB)
                                {
                                    fbType.StructurePath = null;
                                    if (!_hwModuleFunctionTypes.ContainsKey(fbType.Name))
                                    {
                                        _hwModuleFunctionTypes.Add(fbType.Name, fbType);
                                    }
                                    fbType.Visibility = PCMDataVisibility.Hidden;
                                }
                                if (iUniqueFuncInterface_out > 0 || !isExistingHWFB)
                                {
                                    fnBlocks.Remove(_funcOID.ToString());
                                    fnBlocks.Add(_funcOID.ToString(), fbType);
                                }
                            }
                        }
                    }
                }
                // Load system functions
                try
                {
                    // System blocks go into the same table and continue the type numbering. A
                    // false result or an exception is only logged, so the application blocks
                    // collected above are still returned.
                    if (AddSystemFunctions(ref fnBlocks, ref iUniqueFunctionTypeNo, localizedResMgr, ref prohabitedFunctions, 
                        nameGUIDMappings_IEC, nameGUIDMappings_ANSI, guidLinkingTable, fnBlockAdditionalDetails))
                    {
                        new PCMToolMessage("Loaded all System Function Blocks Successfully", Category.PCMToolPerformance);
                    }
                    else
                    {
                        new PCMToolMessage("Error when loading system function block typedata", Category.PCMToolPerformance);
                    }
                }
                catch
                {
                    new PCMToolMessage("Error when loading system function block typedata", Category.PCMToolPerformance);
                }
                {
                    long tick = System.DateTime.Now.Ticks;
                    tick = System.DateTime.Now.Ticks;
                    // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds:
                    // 25,000,000 ticks is 2500 ms.
                    tick = (tick - startFnBlockCollect.Ticks) / 10000;
                    new PCMToolMessage("Finished collecting function blocks. Took time " + tick + "ms.",
                        Category.PCMToolPerformance, "CDSTypeDataDispatcherTiger");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            new PCMToolMessage("Loaded all Application Function Blocks Successfully", Category.PCMToolPerformance);

            return fnBlocks;
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Maps a block name to a logic type by case-insensitive exact match: "OR" or "OR6" gives
        /// Or, "NOT" gives Not, "AND" or "AND6" gives And, "DELAY" gives Timer, "XOR" gives Xor.
        /// Any other name, including "OR5" or null, gives None. Derived classes can override it.
        /// </summary>
        public virtual LogicType GetLogicType(string fnBlockName)
        {
            const string strOR = "OR";
            const string strNOT = "NOT";
            const string strAND = "AND";
            const string strDELAYONTIMER = "DELAY";
            const string strXOR = "XOR";
            const string strSix = "6";

            LogicType logicType = LogicType.None;
            if (String.Compare(fnBlockName, strOR, StringComparison.InvariantCultureIgnoreCase) == 0
                || String.Compare(fnBlockName, strOR + strSix, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                logicType = LogicType.Or;
            }
            else
                if (String.Compare(fnBlockName, strNOT, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    logicType = LogicType.Not;
                }
                else
                    if (String.Compare(fnBlockName, strAND, StringComparison.InvariantCultureIgnoreCase) == 0
                        || String.Compare(fnBlockName, strAND + strSix, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        logicType = LogicType.And;
                    }
                    else
                        if (String.Compare(fnBlockName, strDELAYONTIMER, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            logicType = LogicType.Timer;
                        }
                        else
                            if (String.Compare(fnBlockName, strXOR, StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                logicType = LogicType.Xor;
                            }

            return logicType;
        }

        #endregion


        /// <summary>
        /// Appends "{n}" to each path segment, where n is the order in which that segment first
        /// appeared at that depth across all calls, then appends "{m}" numbering the block name at
        /// the depth of the last segment. Example: "Protection\Current" with "PHPTOC" first gives
        /// "Protection{0}\Current{0}{0}"; a later "Protection\Voltage" with "PHPTOV" gives
        /// "Protection{0}\Voltage{1}{1}". Numbers persist in structureNumbering and
        /// funcStructureNumbering for later calls.
        /// </summary>
        private string GetNumberedStructurePath(string structurePath, string _fnBlockName)
        {
            const char slash = '\\';
            int count = 0;
            string returnStructure = "";
            // A null or empty path is returned unchanged, so blocks without a structure get no
            // numbering.
            if (String.IsNullOrEmpty(structurePath)) return structurePath;
            try
            {
                string[] structSplit = structurePath.Split(slash);
                for (int indx = 0; indx < structSplit.Length; indx++)
                {
                    // A depth seen before reuses or extends its dictionary; a new depth gets a
                    // fresh dictionary, so the first segment there is numbered {0}.
                    if (structureNumbering.Count > indx)
                    {
                        if (structureNumbering[indx].ContainsKey(structSplit[indx]))
                        {
                            returnStructure += structureNumbering[indx][structSplit[indx]];
                            if (structSplit.Length > indx + 1) returnStructure += "\\";
                        }
                        else
                        {
                            // The dictionary's Count before Add is the next free number at this
                            // depth.
                            structureNumbering[indx].Add(structSplit[indx], structSplit[indx] + "{" + structureNumbering[indx].Count + "}");
                            returnStructure += structureNumbering[indx][structSplit[indx]];
                            if (structSplit.Length > indx + 1) returnStructure += "\\";
                        }
                    }
                    else
                    {
                        structureNumbering.Add(new Dictionary<string, string>());
                        structureNumbering[indx].Add(structSplit[indx], structSplit[indx] + "{" + structureNumbering[indx].Count + "}");
                        returnStructure += structureNumbering[indx][structSplit[indx]];
                        if (structSplit.Length > indx + 1) returnStructure += "\\";
                    }
                    count = indx;
                }
                // count is the index of the last segment, so block names are numbered separately
                // for each path depth.
                if (funcStructureNumbering.Count > count)
                {
                    if (funcStructureNumbering[count].ContainsKey(_fnBlockName))
                    {
                        returnStructure += funcStructureNumbering[count][_fnBlockName];
                    }
                    else
                    {
                        funcStructureNumbering[count].Add(_fnBlockName, "{" + funcStructureNumbering[count].Count + "}");
                        returnStructure += funcStructureNumbering[count][_fnBlockName];
                    }
                }
                else
                {
                    // Adds count+1 dictionaries so that index count exists before it is used.
                    for (int funIndx = 0; funIndx <= count; funIndx++)
                    {
                        funcStructureNumbering.Add(new Dictionary<string, string>());
                    }
                    funcStructureNumbering[count].Add(_fnBlockName, "{" + funcStructureNumbering[count].Count + "}");
                    returnStructure += funcStructureNumbering[count][_fnBlockName];
                }
            }
            catch (Exception exe)
            {
                new PCMToolMessage("Getting structurepath numbering failed. " + exe.Message, Category.PCMToolPerformance);
                return structurePath;
            }
            return returnStructure;
        }

        /// <summary>
        /// DataType is required and parsed as an int. AllowedDataTypes is optional: "1,2,5" gives
        /// {1,2,5}, and an absent attribute gives an empty array. Quantity is always UNSPECIFIED.
        /// </summary>
        private void FetchSignalDetails(XmlNode signalNode, out int[] allowedDataTypes, out int dataType, out Quantity signalQuantity)
        {
            string dataTypeStr = signalNode.Attributes["DataType"].Value;
            string[] allowedDataTypesStr = signalNode.Attributes["AllowedDataTypes"] == null ?
                    new string[0] : signalNode.Attributes["AllowedDataTypes"].Value.Split(',');

            dataType = int.Parse(dataTypeStr);
            allowedDataTypes = new int[allowedDataTypesStr.Length];
            for (int i = 0; i < allowedDataTypesStr.Length; i++)
            {
                allowedDataTypes[i] = int.Parse(allowedDataTypesStr[i]);
            }
            signalQuantity = Quantity.UNSPECIFIED;
        }

        /// <summary>
        /// Adds a grid visibility value to the basic details. The Type attribute is read before the
        /// view check, so it is required even for GOOSE signals.
        /// </summary>
        private void FetchSignalDetails(XmlNode signalNode, string view, out int[] allowedDataTypes, out int dataType, out int gridVisibility, out Quantity signalQuantity)
        {
            FetchSignalDetails(signalNode, out allowedDataTypes, out dataType, out signalQuantity);

            string type = signalNode.Attributes["Type"].Value;
            gridVisibility = 0;

            // The comparison is exact and case-sensitive; a GOOSE view gives 8 whatever the Type.
            if (view.Equals("GOOSE"))
            {
                gridVisibility = 8;
                return;
            }

            // BOOLEAN gives 19; INT32, INT32U, INT8, FLOAT32 and Dbpos give 84; VisString255, Enum
            // and any other type give 0.
            switch (type)
            {
                case "BOOLEAN":
                    gridVisibility = 19;
                    break;
                case "INT32":
                    gridVisibility = 84;
                    break;
                case "INT32U":
                    gridVisibility = 84;
                    break;
                case "INT8":
                    gridVisibility = 84;
                    break;
                case "FLOAT32":
                    gridVisibility = 84;
                    break;
                case "Dbpos":
                    gridVisibility = 84;
                    break;
                case "VisString255":
                case "Enum":
                    break;
                default:
                    gridVisibility = 0;
                    break;
            }
        }
    }
}
