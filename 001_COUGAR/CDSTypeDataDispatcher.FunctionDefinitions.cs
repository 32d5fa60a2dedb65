/*
 * Reads function-block descriptions from an SCL/ICD file's private section and turns them into
 * lookup tables keyed by the next sibling's name plus "+" plus a category. The tables hold display
 * names from the default, IEC and ANSI resource sets, descriptions, structure paths and
 * system-function data. GetFunctionCategories drives the work: it gets FunctionGroup ids from
 * FetchFunctionCategories, then for each Function Name element derives a category with
 * GetCategoryFromName, resolves strings through GetStringsFromResourceFiles, collects GUIDs and
 * signals through GetSystemFunctionDetails, and builds a category path with FindCategory. The
 * shared detailedSignalNameMappings and detailedSignalDescMappings are cleared by
 * GetFunctionCategories and refilled by GetSystemFunctionDetails, while FindSignalsFromMenus_M9
 * overwrites entries in the name map. Resource lookups try the exact key before its lower-case
 * form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Data;
using DRAVEVIO.PCM.Utility.Exceptions;
using System.Xml;
using DRAVEVIO.PCM.Utility.Logging;
using System.Resources;
using System.IO;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    /// <summary>
    /// Class containing functions and methods which get information
    /// from ICD files or type data files and create the PCM structures
    /// in PCM database.
    /// </summary>
    public partial class CDSTypeDataDispatcher : IPCMCDSTypeData
    {
        // Method definitions
        #region Function definitions

        /// <summary>
        /// Method to retrieve the signal names and mappings from the signal names.
        /// </summary>
        private void FindSignalsFromMenus_M9(XmlNode parentNode, ref List<XmlNode> tempSignals, ResourceManager resManager)
        {
            string detTypestr = string.Empty;
            string keyid = string.Empty;

            // The walk is depth-first. Any child that has child nodes of its own is treated as a
            // submenu and recursed into, so only leaves land in tempSignals, and they land in
            // document order.
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                // Comment nodes are skipped, so they are neither recursed into nor read as
                // signals.
                if (node.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }

                if (node.HasChildNodes)
                {
                    FindSignalsFromMenus_M9(node, ref tempSignals, resManager);
                }
                else
                {
                    tempSignals.Add(node);
                    // The link attribute is the mapping key and the id attribute supplies the
                    // name. Both are read without checks, so a leaf missing either one throws out
                    // of the whole walk.
                    keyid = node.Attributes["link"].Value;
                    // Unlike the first-entry-kept rule in GetSystemFunctionDetails, an existing
                    // entry is overwritten below, so the last leaf with a given link decides its
                    // name.
                    if (!detailedSignalNameMappings.ContainsKey(keyid))
                    {
                        detailedSignalNameMappings.Add(keyid, null);
                    }
                    // The id is used as a resource key. When the resource manager has no non-empty
                    // string for it, the raw id becomes the name.
                    if (!string.IsNullOrEmpty(resManager.GetString(node.Attributes["id"].Value)))
                    {
                        detailedSignalNameMappings[keyid] = resManager.GetString(node.Attributes["id"].Value);
                    }
                    else
                    {
                        detailedSignalNameMappings[keyid] = node.Attributes["id"].Value;
                    }
                }
            }
        }

        private XmlNode FindRightMenu(XmlNode parentNode)
        {
            // Only the first child is ever examined. If it has children, the search descends into
            // it; otherwise its parent, which is the current node, is returned. For A, whose first
            // child B has a leaf as its first child, the result is B.
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (node.HasChildNodes)
                {
                    return FindRightMenu(node);
                }
                else
                {
                    return node.ParentNode;
                }
            }
            // Reached only when the node has no children at all, in which case the node itself is
            // returned.
            return parentNode;
        }

        private void FindCategory(XmlNode parentNode, ref List<string> catList)
        {
            // Follows the first-child chain only. Each level whose first child still has children
            // contributes that level's own id, and the walk stops at the first leaf. For P -> A ->
            // B, where B is a leaf, catList gets only P's id; if P's first child is already a
            // leaf, nothing is added.
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                if (node.HasChildNodes)
                {
                    // node.ParentNode is parentNode here, so the id recorded belongs to the
                    // current level and not to the child. That node must carry an id attribute, or
                    // this line throws.
                    catList.Add(node.ParentNode.Attributes["id"].Value);
                    FindCategory(node, ref catList);
                    // Breaking after the recursion keeps later siblings out of the path, so the
                    // list stays a single chain.
                    break;
                }
                else
                {
                    break;
                }
            }
        }

        private string GetCategoryFromName(string funcName)
        {
            int testInt = 0;
            char token = '_';
            string outFuncName = funcName;
            // Starts with the text after the last underscore. With no underscore, LastIndexOf
            // gives -1 and the whole name is used; a trailing underscore gives an empty string,
            // which fails the parse below.
            string funCategory = funcName.Substring(funcName.LastIndexOf(token) + 1);
            // While the candidate, with its underscores removed, is all digits, one more
            // underscore-separated segment is pulled in from the left. For example, ABC_DEF_2
            // first gives 2, which parses, so outFuncName becomes ABC_DEF and the candidate
            // becomes DEF_2; DEF2 does not parse, so DEF_2 is returned.
            while (int.TryParse(funCategory.Replace(token.ToString(), string.Empty), out testInt))
            {
                try
                {
                    outFuncName = outFuncName.Substring(0, outFuncName.LastIndexOf(token));
                    // The cut is taken from the original funcName, so the candidate keeps every
                    // trailing numeric segment gathered so far. Once outFuncName has no underscore
                    // left, the whole name comes back: A_1_2 gives 1_2, then A_1_2, and A12 stops
                    // the loop.
                    funCategory = funcName.Substring(outFuncName.LastIndexOf(token) + 1);
                }
                catch
                {
                    // Reached when outFuncName has no underscore left while the candidate is still
                    // numeric, for example a name of only digits such as 12, where Substring
                    // receives a length of -1. The current candidate is returned.
                    new PCMToolMessage("Problematic category encountered in typedata.", Category.Error);
                    break;
                }
            }
            return funCategory;
        }

        /// <summary>
        /// Gets the Function Categories from the ICD File.
        /// </summary>
        private Dictionary<string, string> GetFunctionCategories(string fileLocation, ResourceManager resManager, string iedVersion, out Dictionary<string, string> functionNames, out Dictionary<string, string> functionDescs, out Dictionary<string, string> functionStructurePaths,
            ResourceManager resManager_IEC, ResourceManager resManager_ANSI, out Dictionary<string, string> functionNames_IEC, out Dictionary<string, string> functionNames_ANSI,
            out Dictionary<Guid, string> sysFunctionsDic, out Dictionary<string, string> sysFuncIntTypeNameDic, out Dictionary<Guid, List<XmlNode>> sysSignalsDic, out Dictionary<string, string> sysFbRevisionDic)
        {
            string funcName = string.Empty;
            string funCategory = string.Empty;
            string funCategoryId = string.Empty;
            string funCategoryName = string.Empty;
            string funCategoryPath = string.Empty;
            string funCategoryRoot = string.Empty;
            string keyString = string.Empty;
            char token = '_';
            string forwardSlash = "\\";
            string plus = "+";
            string strId = "id";
            string strName = "name";
            string strDescId = "descId";
            string sSettings = "Settings";
            XmlNodeList XPathNodeList;
            XmlNode nodeDetais = null;
            List<string> cats = new List<string>();
            string tempStrPath = string.Empty;
            string temp = string.Empty;

            // funcPathPairs is the return value: it maps each key to a segment of its category
            // path or to its category root. tempFuncNames maps a key to its function id, and
            // catPathPairs maps a key to the path built from resource texts.
            Dictionary<string, string> funcPathPairs = new Dictionary<string, string>();
            Dictionary<string, string> tempFuncNames = new Dictionary<string, string>();
            Dictionary<string, string> funcDescIds = new Dictionary<string, string>();
            Dictionary<string, string> catPathPairs = new Dictionary<string, string>();
            Dictionary<string, string> funCategories = new Dictionary<string, string>();
            // Added for system functions
            sysFunctionsDic = new Dictionary<Guid, string>();
            sysFuncIntTypeNameDic = new Dictionary<string, string>();
            sysSignalsDic = new Dictionary<Guid, List<XmlNode>>();
            sysFbRevisionDic = new Dictionary<string, string>();

            bool isIn1ClassFunc = true;
            functionNames = new Dictionary<string, string>();
            functionNames_IEC = new Dictionary<string, string>();
            functionNames_ANSI = new Dictionary<string, string>();
            functionDescs = new Dictionary<string, string>();
            functionStructurePaths = new Dictionary<string, string>();

            string tempFName = string.Empty;
            string tempDescName = string.Empty;
            string tempFuncDependentSettingName = string.Empty;
            string transFuncName = string.Empty;
            string projectEnvironment = string.Empty;

            try
            {
                // The shared signal maps are reset so each call rebuilds them from the current
                // file; GetSystemFunctionDetails refills them inside the loop below.
                detailedSignalNameMappings.Clear();
                detailedSignalDescMappings.Clear();

                // Maps each category to its FunctionGroup id, later used as the structure-path
                // root. If this throws, the outer catch swallows the error and the method returns
                // an empty result with all out tables empty.
                funCategories = FetchFunctionCategories(fileLocation);

                // Reading FunDefs from the FunBlock section of the ICD and getting dialog caption from the resource file.
                XPathNodeList = DRAVEVIO.PCM.COUGAR.ConPackUtilities.XMLHandler.GetXPathNodes(fileLocation, "/local:SCL/local:IED/local:Private[@type = 'DRAVEVIO_CommonSA_FBDescription']/*/*[@type = 'Function']/commonSA:Name");

                if (XPathNodeList.Count > 0)
                {
                    //Iterate through the nodes found
                    foreach (XmlNode node in XPathNodeList)
                    {
                        keyString = string.Empty;

                        try
                        {
                            // Because of system function names cannot be cut in this fashion, the isIn1ClassFunc is added to control this.
                            // There are functions with trailing underscores which should be kept as such, so the trailer after the underscore is checked and function names are accordingly.
                            tempFuncDependentSettingName = node.InnerXml;
                            // A name that does not end in an underscore gets its category from
                            // GetCategoryFromName. A name ending in an underscore keeps everything
                            // from the second character of its last double underscore, so ABC__
                            // yields an underscore, and a name without a double underscore is kept
                            // whole. Such names also skip the structure-path steps.
                            if (node.InnerXml.LastIndexOf(token) < (node.InnerXml.Length - 1))
                            {
                                funCategory = GetCategoryFromName(node.InnerXml);
                                isIn1ClassFunc = true;
                            }
                            else
                            {
                                isIn1ClassFunc = false;
                                funCategory = node.InnerXml.Substring(node.InnerXml.LastIndexOf("__") + 1);
                            }
                            // The key joins the next sibling's name attribute with the category:
                            // name XYZ and category DEF_2 give XYZ+DEF_2. If that sibling or its
                            // name, id or descId attributes are missing, the per-node catch drops
                            // the rest of the node.
                            keyString = node.NextSibling.Attributes[strName].Value + plus + funCategory;


                            // Get the functions as in the funtyp section and then categorize them into IEC61850 or ANSI.
                            funCategoryName = node.NextSibling.Attributes[strId].Value;

                            if (!tempFuncNames.ContainsKey(keyString))
                                tempFuncNames.Add(keyString, funCategoryName);

                            // Resolves the function id into default, IEC and ANSI strings. When
                            // the default manager has no entry, all three come back empty and are
                            // stored as empty strings.
                            GetStringsFromResourceFiles(resManager, resManager_IEC, resManager_ANSI, funCategoryName, ref tempFName, ref transFuncName, ref projectEnvironment);

                            if (!functionNames.ContainsKey(keyString))
                                functionNames.Add(keyString, tempFName);
                            // funcName keeps the default display name for the
                            // GetNumberedStructurePath call further down.
                            funcName = tempFName;

                            if (!functionNames_IEC.ContainsKey(keyString))
                                functionNames_IEC.Add(keyString, transFuncName);
                            if (!functionNames_ANSI.ContainsKey(keyString))
                                functionNames_ANSI.Add(keyString, projectEnvironment);

                            funCategoryId = node.NextSibling.Attributes[strDescId].Value;
                            if (!funcDescIds.ContainsKey(keyString))
                                funcDescIds.Add(keyString, funCategoryId);
                            // Added one more check so that a function is picked up only once though multiple BRs have the same IED
                            if (!functionDescs.ContainsKey(keyString))
                            {
                                try
                                {
                                    // Descriptions come from the default resource manager only,
                                    // trying the exact descId and then its lower-case form. An id
                                    // found in neither form is recorded once in missingFBDescs and
                                    // gets no functionDescs entry.
                                    if (resManager != null)
                                    {
                                        if (!string.IsNullOrEmpty(resManager.GetString(funCategoryId)))
                                            functionDescs.Add(keyString, resManager.GetString(funCategoryId));
                                        else if (!string.IsNullOrEmpty(resManager.GetString(funCategoryId.ToLowerInvariant())))
                                            functionDescs.Add(keyString, resManager.GetString(funCategoryId.ToLowerInvariant()));
                                        else
                                        {
                                            if (!missingFBDescs.Contains(funCategoryId))
                                                missingFBDescs.Add(funCategoryId);
                                        }
                                    }
                                }
                                catch { }
                            }

                            // Get data for system functions.
                            GetSystemFunctionDetails(node, keyString, (IsAnsi(this.iedNso) && iedVersion.Equals("E")) ? resManager_ANSI : resManager, ref sysFunctionsDic, ref sysFuncIntTypeNameDic, ref sysSignalsDic, ref sysFbRevisionDic);

                            // System-function details were gathered just above, using the ANSI
                            // manager when IsAnsi(this.iedNso) holds and iedVersion is E. Only
                            // names with a category suffix go on to the structure-path steps.
                            if (!isIn1ClassFunc)
                                continue;

                            #region Getting the structure path for each node

                            //Added one more check so that a function is picked up only once though multiple BRs have the same IED
                            try
                            {
                                // nodeDetais is the third sibling after the Name element, past the
                                // two siblings that GetSystemFunctionDetails reads. When it is
                                // missing, the path steps are skipped for this node.
                                nodeDetais = null;
                                if (node.NextSibling != null && node.NextSibling.NextSibling != null)
                                    nodeDetais = node.NextSibling.NextSibling.NextSibling;
                            }
                            catch { }
                            if (nodeDetais != null)
                            {
                                funCategoryPath = string.Empty;
                                // cats is reused across nodes, so it is cleared before
                                // FindCategory appends to it.
                                cats.Clear();

                                if (nodeDetais.HasChildNodes)
                                {
                                    FindCategory(nodeDetais, ref cats);
                                    // Each category id is turned into its resource text, exact key
                                    // first and then lower case, and the texts are joined with a
                                    // backslash. Ids with no text in either form are left out of
                                    // the path.
                                    foreach (string cat in cats)
                                    {
                                        if (!string.IsNullOrEmpty(resManager.GetString(cat)))
                                        {
                                            if (string.IsNullOrEmpty(funCategoryPath))
                                                funCategoryPath = resManager.GetString(cat);
                                            else
                                                funCategoryPath = (funCategoryPath + forwardSlash + resManager.GetString(cat));
                                        }
                                        else if (!string.IsNullOrEmpty(resManager.GetString(cat.ToLowerInvariant())))
                                        {
                                            if (string.IsNullOrEmpty(funCategoryPath))
                                                funCategoryPath = resManager.GetString(cat.ToLowerInvariant());
                                            else
                                                funCategoryPath = (funCategoryPath + forwardSlash + resManager.GetString(cat.ToLowerInvariant()));
                                        }
                                    }
                                }
                                // If no id resolved, the path falls back to nodeDetais's own id
                                // attribute.
                                if (string.IsNullOrEmpty(funCategoryPath))
                                    funCategoryPath = nodeDetais.Attributes[strId].Value;

                                if (!string.IsNullOrEmpty(nodeDetais.Attributes[strId].Value) && !catPathPairs.ContainsKey(keyString))
                                {
                                    catPathPairs.Add(keyString, funCategoryPath);
                                }

                                // The root defaults to the function id but is replaced by the
                                // FunctionGroup id when FetchFunctionCategories found the same
                                // category.
                                funCategoryRoot = tempFuncNames[keyString];
                                if (funCategories.ContainsKey(funCategory))
                                    funCategoryRoot = funCategories[funCategory];

                                // The stored path always begins with the root: a path not already
                                // starting with it is prefixed, so root R and path P\Q become
                                // R\P\Q. When there is no category path, the root alone is stored.
                                if (!functionStructurePaths.ContainsKey(keyString))
                                {
                                    if (catPathPairs.ContainsKey(keyString))
                                        tempStrPath = catPathPairs[keyString];
                                    else
                                        tempStrPath = funCategoryRoot;

                                    if (!tempStrPath.StartsWith(funCategoryRoot))
                                        tempStrPath = funCategoryRoot + forwardSlash + tempStrPath;
                                    functionStructurePaths.Add(keyString, tempStrPath);
                                }

                                // A Settings category (case ignored) is also stored under the full
                                // Name text, so it can be found without the name+category key. The
                                // same extra entry is made in funcPathPairs below.
                                if (string.Compare(funCategory, sSettings, StringComparison.InvariantCultureIgnoreCase) == 0 && !functionStructurePaths.ContainsKey(tempFuncDependentSettingName))
                                {
                                    if (catPathPairs.ContainsKey(keyString))
                                        tempStrPath = catPathPairs[keyString];
                                    else
                                        tempStrPath = funCategoryRoot;

                                    if (!tempStrPath.StartsWith(funCategoryRoot))
                                        tempStrPath = funCategoryRoot + forwardSlash + tempStrPath;
                                    functionStructurePaths.Add(tempFuncDependentSettingName, tempStrPath);
                                }

                                try
                                {
                                    // A failure here does not abort the node. An exception object
                                    // is built with the message but not thrown, and processing
                                    // carries on.
                                    GetNumberedStructurePath(tempStrPath, funcName);
                                }
                                catch (Exception exc)
                                {
                                    new PCMToolException("Initializing structure numbering failed. " + exc.Message, Category.Error);
                                }

                                // funcPathPairs takes the second segment of the category path, the
                                // text between its first and second backslash, so P\Q\S gives Q
                                // and P\Q gives Q. A one-segment path, or no path, maps to the
                                // root instead, and nothing is added when the root is empty.
                                if (!string.IsNullOrEmpty(funCategoryRoot) && !funcPathPairs.ContainsKey(keyString))
                                {
                                    if (catPathPairs.ContainsKey(keyString))
                                    {
                                        if (catPathPairs[keyString].Contains(forwardSlash))
                                        {
                                            temp = catPathPairs[keyString].Substring(catPathPairs[keyString].IndexOf(forwardSlash) + 1);
                                            if (temp.Contains(forwardSlash))
                                                temp = temp.Substring(0, temp.IndexOf(forwardSlash));
                                            funcPathPairs.Add(keyString, temp);

                                            if (string.Compare(funCategory, sSettings, StringComparison.InvariantCultureIgnoreCase) == 0 && !funcPathPairs.ContainsKey(tempFuncDependentSettingName))
                                                funcPathPairs.Add(tempFuncDependentSettingName, temp);
                                        }
                                        else
                                        {
                                            funcPathPairs.Add(keyString, funCategoryRoot);

                                            if (string.Compare(funCategory, sSettings, StringComparison.InvariantCultureIgnoreCase) == 0 && !funcPathPairs.ContainsKey(tempFuncDependentSettingName))
                                                funcPathPairs.Add(tempFuncDependentSettingName, funCategoryRoot);
                                        }
                                    }
                                    else
                                    {
                                        funcPathPairs.Add(keyString, funCategoryRoot);
                                        if (string.Compare(funCategory, sSettings, StringComparison.InvariantCultureIgnoreCase) == 0 && !funcPathPairs.ContainsKey(tempFuncDependentSettingName))
                                            funcPathPairs.Add(tempFuncDependentSettingName, funCategoryRoot);
                                    }

                                }
                            }

                            #endregion
                        }
                        catch { }
                    }
                }
            }
            catch
            {
            }
            // An error inside a node's block ends that node's processing but keeps any entries it
            // already added; whatever was collected is returned.
            return funcPathPairs;
        }

        private void GetSystemFunctionDetails(XmlNode sysFuncNode, string tempFuncName, ResourceManager resManager,
            ref Dictionary<Guid, string> sysFunctionsDic, ref Dictionary<string, string> sysFuncIntTypeNameDic, ref Dictionary<Guid, List<XmlNode>> sysSignalsDic, ref Dictionary<string, string> sysFbRevisionDic)
        {
            // typeGuid stays Guid.Empty when the sibling after Name is not a Node element, and any
            // signals are then filed under Guid.Empty.
            Guid typeGuid = Guid.Empty;
            Guid signalTypeGuid = Guid.Empty;
            XmlNode sysFuncTempNodeDetais = null;
            string attraValue = string.Empty;
            string fbRevision = string.Empty;
            string sSystemFunction = "SystemFunction";
            string strName = "name";
            string systemLogicalNodeStr = "SYS";
            string sSystemSignalOrderStr = "Parameters";
            bool captionFlag = false;
            bool descFlag = false;
            List<XmlNode> tmpSignalnodes = new List<XmlNode>();

            // The Name text is recorded as the internal type name for the key, and the first entry
            // is kept.
            if (sysFuncNode.LocalName.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
            {
                attraValue = sysFuncNode.InnerText;
                if (!sysFuncIntTypeNameDic.ContainsKey(tempFuncName))
                    sysFuncIntTypeNameDic.Add(tempFuncName, attraValue);
            }

            if (sysFuncNode.NextSibling != null)
            {
                sysFuncTempNodeDetais = sysFuncNode.NextSibling;
                if (sysFuncTempNodeDetais.LocalName.Equals("Node", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A missing fbRevision attribute counts as revision A. StoreGuid receives the
                    // plain key for revision A (case ignored) and key_revision otherwise, for
                    // example K_B for revision B.
                    fbRevision = "A";
                    if (sysFuncTempNodeDetais.Attributes["fbRevision"] != null)
                        fbRevision = sysFuncTempNodeDetais.Attributes["fbRevision"].Value;

                    if (string.Compare(fbRevision, "A", StringComparison.InvariantCultureIgnoreCase) == 0)
                        typeGuid = StoreGuid(sysFuncTempNodeDetais, tempFuncName, true);
                    else
                        typeGuid = StoreGuid(sysFuncTempNodeDetais, tempFuncName + "_" + fbRevision, true);

                    // The GUID maps back to the key and the key records its revision, keeping the
                    // first entry in both maps.
                    if (!sysFunctionsDic.ContainsKey(typeGuid))
                        sysFunctionsDic.Add(typeGuid, tempFuncName);

                    if (!sysFbRevisionDic.ContainsKey(tempFuncName))
                        sysFbRevisionDic.Add(tempFuncName, fbRevision);

                }
                // The sibling after that one, whatever it is named, is read as the signal list
                // only when its local name is Parameters.
                if (sysFuncTempNodeDetais.NextSibling != null)
                {
                    sysFuncTempNodeDetais = sysFuncTempNodeDetais.NextSibling;
                    if (sysFuncTempNodeDetais.LocalName.Equals(sSystemSignalOrderStr, StringComparison.InvariantCultureIgnoreCase))
                    {
                        foreach (XmlNode signalNode in sysFuncTempNodeDetais.ChildNodes)
                        {
                            if (signalNode.NodeType != XmlNodeType.Comment)
                                attraValue = signalNode.Attributes[strName].Value;

                            // Every child is appended to the list under typeGuid, and the list is
                            // created on first use. The comment check above guards only the name
                            // read, so comment children are appended too.
                            if (!sysSignalsDic.ContainsKey(typeGuid))
                                sysSignalsDic.Add(typeGuid, new List<XmlNode>());
                            sysSignalsDic[typeGuid].Add(signalNode);

                            // Fetch detailed signal name mapping for all the signals in the project.

                            captionFlag = false;
                            // The two flags let the scan of a signal's children stop as soon as
                            // both a CaptionID and a DescID have been handled.
                            descFlag = false;

                            foreach (XmlNode childSignalNode in signalNode.ChildNodes)
                            {
                                if (string.Compare(childSignalNode.LocalName, "CaptionID", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    try
                                    {
                                        // Name mappings keep the first entry, keyed by the
                                        // signal's name attribute. The CaptionID text is used as a
                                        // resource key and falls back to itself when no string is
                                        // found, and errors are swallowed so the flag logic still
                                        // runs.
                                        if (!detailedSignalNameMappings.ContainsKey(signalNode.Attributes[strName].Value))
                                        {
                                            if (!string.IsNullOrEmpty(resManager.GetString(childSignalNode.InnerXml)))
                                                detailedSignalNameMappings.Add(signalNode.Attributes[strName].Value, resManager.GetString(childSignalNode.InnerXml));
                                            else
                                                detailedSignalNameMappings.Add(signalNode.Attributes[strName].Value, childSignalNode.InnerXml);
                                        }
                                    }
                                    catch { }
                                    if (descFlag)
                                        break;
                                    captionFlag = true;
                                }
                                else if (string.Compare(childSignalNode.LocalName, "DescID", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    try
                                    {
                                        // Descriptions follow the same rule from the DescID text:
                                        // first entry kept, resource string or raw text.
                                        if (!detailedSignalDescMappings.ContainsKey(signalNode.Attributes[strName].Value))
                                        {
                                            if (!string.IsNullOrEmpty(resManager.GetString(childSignalNode.InnerXml)))
                                                detailedSignalDescMappings.Add(signalNode.Attributes[strName].Value, resManager.GetString(childSignalNode.InnerXml));
                                            else
                                                detailedSignalDescMappings.Add(signalNode.Attributes[strName].Value, childSignalNode.InnerXml);
                                        }
                                    }
                                    catch { };
                                    if (captionFlag)
                                        break;
                                    descFlag = true;
                                }
                            }

                        }
                    }
                }
            }
        }

        private Dictionary<string, string> FetchFunctionCategories(string fileLocation)
        {
            XmlNodeList XPathNodeList = null;
            string token = "_";
            string strId = "id";
            string funcName = string.Empty;
            string funCategory = string.Empty;
            string funCategoryId = string.Empty;

            Dictionary<string, string> tempFuncNames = new Dictionary<string, string>();

            try
            {
                // Queries the same private section as GetFunctionCategories, but selects
                // FunctionGroup entries.
                XPathNodeList = DRAVEVIO.PCM.COUGAR.ConPackUtilities.XMLHandler.GetXPathNodes(fileLocation, "/local:SCL/local:IED/local:Private[@type = 'DRAVEVIO_CommonSA_FBDescription']/*/*[@type = 'FunctionGroup']/commonSA:Name");

                if (XPathNodeList.Count > 0)
                {
                    //Iterate through the nodes found
                    foreach (XmlNode node in XPathNodeList)
                    {
                        try
                        {
                            // Because a trailing underscore would go wrong here, the function and category part are treated.
                            if (node.InnerXml.LastIndexOf(token) < (node.InnerXml.Length - 1))
                            {
                                funCategory = GetCategoryFromName(node.InnerXml);
                            }
                            else
                            {
                                funCategory = node.InnerXml.Substring(node.InnerXml.LastIndexOf(token + token) + 1);
                            }

                            // The next sibling's id is the group id. The first group found for
                            // each category is kept, and a node that throws is skipped.
                            funCategoryId = node.NextSibling.Attributes[strId].Value;
                            if (!tempFuncNames.ContainsKey(funCategory))
                                tempFuncNames.Add(funCategory, funCategoryId);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
                // A failure of the query itself builds an error message object and rethrows;
                // GetFunctionCategories catches the rethrown error and returns empty results.
                new PCMToolMessage("Error occured while fetching categories in typedata.", Category.Error);
                throw;
            }
            return tempFuncNames;
        }

        private void GetStringsFromResourceFiles(ResourceManager resManager, ResourceManager resManager_IEC, ResourceManager resManager_ANSI, string stringId, ref string defTransString, ref string iecTransString, ref string ansiTransString)
        {
            // All three outputs are reset first, so a null resManager or a missing default string
            // yields empty strings rather than values left over from an earlier call.
            defTransString = string.Empty;
            iecTransString = string.Empty;
            ansiTransString = string.Empty;

            if (resManager != null)
            {
                // The default manager decides which key form is used, and IEC and ANSI are read
                // with that same key. They can therefore be null when only the default set has the
                // entry, because ResourceManager.GetString returns null for a missing name.
                if (!string.IsNullOrEmpty(resManager.GetString(stringId)))
                {
                    defTransString = resManager.GetString(stringId);
                    iecTransString = resManager_IEC.GetString(stringId);
                    ansiTransString = resManager_ANSI.GetString(stringId);
                }
                else if (!string.IsNullOrEmpty(resManager.GetString(stringId.ToLowerInvariant())))
                {
                    defTransString = resManager.GetString(stringId.ToLowerInvariant());
                    iecTransString = resManager_IEC.GetString(stringId.ToLowerInvariant());
                    ansiTransString = resManager_ANSI.GetString(stringId.ToLowerInvariant());
                }
            }
        }
        #endregion
    }
}
