/*
 * Builds small standalone SCL XML files and in-memory access point, logical node and dataset
 * definitions from a shared SCL document. Every file-producing method first gets a cache path from
 * CreateTempDirectory, which also adds the per-IED folder to the shared erase list. If the file
 * already exists it is returned untouched; otherwise the method rebuilds the element's ancestor
 * chain as empty shells, deep-copies the chosen subtrees into it and writes the result as UTF-8.
 * GetLNTypeSCL walks GetLNodeType, GetDOs, GetDAs and GetBDAs to copy an LNodeType and every
 * DOType, DAType and EnumType it references, each only once. Function block internal type names
 * are split on '_' or '.' to get the LDevice instance and LN name, and GetXPathQueryForFB turns
 * these, or PDS mappings, into a union XPath. The constructor sets the static document and folder
 * list that every instance reads, so it must run before any query.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using System.Xml;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.PCMInterfaces;
using System.Windows.Forms;
using DRAVEVIO.PCM.Utility.Logging;
using System.IO;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using System.Resources;
using System.Reflection;
using System.Data;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
namespace DRAVEVIO.PCM.COUGAR.SCLDispatcher
{
	public class SCLTypeData : DRAVEVIO.PCM.PCMInterfaces.Connectivity.ISCLTypeData, IDisposable
	{
		/// <summary>
		/// GetSignal skips any POU whose Name equals this string when it searches for signals.
		/// </summary>
		protected const string POU_MAGIC_NUMBER = "{21aa82fc-e737-4e55-9221-b3abbd8f3659}"; //an ugly coding to check POU created by dispatcher
		
		#region Fields

		/// <summary>
		/// Kept only so Dispose can hand it to Unload_ad_docs; every query method takes its own nso
		/// argument instead.
		/// </summary>
		protected IPCMNavigatorStructureObject Nso;//Nso of selected IED
		
		/// <summary>
		/// Static, so all instances share one document: each constructor call replaces it for every
		/// instance, and Dispose on any instance clears it for all.
		/// </summary>
		protected static XmlDocument ad_doc_type_data;
		/// <summary>
		/// Static and set to the caller's list object, so each folder added by AddFolderToEraseList
		/// appears in the caller's list.
		/// </summary>
		protected static List<String> l_SclDispTempFolders;
		/// <summary>
		/// Filled once in the constructor from the document passed to it.
		/// </summary>
		protected List<string> conversionFunctions;
		private DRAVEVIO.PCM.COUGAR.ConPackUtilities.ConPackUtilities conpackUtils;
		/// <summary>
		/// Supplies the localized error texts looked up by key, such as cantCreateDirectory,
		/// invalidFunctionName, missingLDevice and dateTypeTemplatesMissing.
		/// </summary>
		protected static ResourceManager resourceManager = new ResourceManager("DRAVEVIO.PCM.COUGAR.SCLDispatcher.Dyn_FIObjectTypeCommon", Assembly.GetExecutingAssembly());
		#endregion


        #region ISCLTypeData Members
        #region IdisposeMembers
        /// <summary>
        /// Clears the shared static document for every instance, then unloads the documents held by
        /// the helper for Nso, but only if conpackUtils is still set.
        /// </summary>
        public virtual void Dispose()
        {
            ad_doc_type_data=null;
            if ( conpackUtils != null)
             {  
                conpackUtils.Unload_ad_docs(Nso);
             }
             conpackUtils = null;
        }
        
        #endregion
        /// <summary>
        /// The ref list is only stored, so later additions go into the caller's list; the document
        /// overwrites the static field that every existing instance also reads.
        /// </summary>
        public SCLTypeData(IPCMNavigatorStructureObject nso, ref List<String> l_SclDispTempFolders, XmlDocument ad_doc_type_data)
        {
            Nso = nso;
            SCLTypeData.l_SclDispTempFolders = l_SclDispTempFolders;
            SCLTypeData.ad_doc_type_data = ad_doc_type_data;


            conpackUtils = new DRAVEVIO.PCM.COUGAR.ConPackUtilities.ConPackUtilities();

            // The parameter is passed by ref here, not the static field; both refer to the same
            // document at this point.
            conversionFunctions = conpackUtils.GetConversionFunctions(ref ad_doc_type_data);

            // The helper is only needed to read the conversion functions and is released at once.
            conpackUtils = null;
        }
		#region CreateTempDirectory
		/// <summary>
		/// Builds &lt;PCMDataLocation&gt;\FIConPackImportedCID\SclTemp\&lt;nso Guid&gt; and creates
		/// any missing part. It returns "" when creation fails, and callers then Path.Combine ""
		/// with a file name, which gives a bare relative file name.
		/// </summary>
		private string CreateTempDirectory(IPCMNavigatorStructureObject nso)
		{
			string TempFolder = Path.Combine(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), "SclTemp");
			if (!Directory.Exists(TempFolder))
			{
				try
				{
					Directory.CreateDirectory(TempFolder);
				}
				catch (Exception e)
				{
					// The message text joins the resource string, the fixed relative path and the
					// exception text; the method then gives up with "".
					IPCMMessage message = new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("cantCreateDirectory") + @" FIConPackImportedCID\SclTemp" + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.ERROR);
					return "";
				}
			}
			// Each navigator object gets its own subfolder named after its Guid, so the fixed file
			// names used by callers do not clash between IEDs.
			TempFolder = Path.Combine(TempFolder, nso.GuidValue.ToString());	// Should be made for every SCL Browser
			// Registered before it is created, so the path is in the erase list even when creation
			// then fails.
			AddFolderToEraseList(TempFolder);
			if (!Directory.Exists(TempFolder))
			{
				try
				{
					Directory.CreateDirectory(TempFolder);
				}
				catch (Exception e)
				{
					IPCMMessage message = new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("cantCreateDirectory") + @" FIConPackImportedCID\SclTemp\" + nso.GuidValue.ToString() + ". " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.ERROR);
                    return "";
				}               
			}    
            return TempFolder;
		}
		/// <summary>
		/// The Contains check keeps each folder in the list once, however often a file is requested
		/// for the same IED.
		/// </summary>
		private void AddFolderToEraseList(string tempFolder)
		{
			if (!l_SclDispTempFolders.Contains(tempFolder))
			{
				l_SclDispTempFolders.Add(tempFolder);
			}
		}
		#endregion
		/// <summary>
		/// Walks GetParent upward until it reaches a node whose Dso type is CAESARIIIIED; a
		/// selected node of that type is returned as it is. It returns null when the walk reaches
		/// ROOT, runs out of parents or throws. Callers pass the null on to CreateTempDirectory,
		/// where dereferencing it throws and their own catch takes over.
		/// </summary>
		private IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
		{
			IPCMNavigatorStructureObject ParentIEDnso = selectedNso;
            try
            {
                while (ParentIEDnso.Dso.DataStructureObjectType != DataStructureObjectType.CAESARIIIIED)
                {
                    ParentIEDnso = ParentIEDnso.GetParent();
                    // Reaching ROOT ends the search without a result instead of climbing past the
                    // top of the tree.
                    if (ParentIEDnso == null || (ParentIEDnso.Dso.DataStructureObjectType == DataStructureObjectType.ROOT))
                    {
                        ParentIEDnso = null;
                        break;
                    }
                }
            }
            catch
            {
                ParentIEDnso = null;
            }
			return ParentIEDnso;
		}

        #region Recursive creation of node paths
        private void GetLNodeType(string LNType, string xp_root, ref XmlDocument ad_doc, ref XmlDocument res_doc, ref XmlNode xn_DataTypeTemplates, ref List<string> l_doTypes, ref List<string> l_daTypes, ref List<string> l_enumTypes)
        {
            string xPath = xp_root + @"/LNodeType[@id='" + LNType + @"']";
            XmlNodeList fileList = XMLHandler.GetXPathNodes(ad_doc, xPath);
            foreach (XmlNode node in fileList)
            {
                xn_DataTypeTemplates.AppendChild(res_doc.ImportNode(node, true));
            }
            fileList = null;

            xPath = xp_root + @"/LNodeType[@id='" + LNType + @"']/*";
            GetDOs(ref ad_doc, xp_root, xPath, ref res_doc, ref xn_DataTypeTemplates, ref l_doTypes, ref l_daTypes, ref l_enumTypes);		
        }
        /// <summary>
        /// For each child that has a type attribute, copies the DOType with that id unless
        /// l_doTypes already holds it, then walks that DOType's children with GetDAs. Children
        /// without a type attribute are skipped.
        /// </summary>
        private void GetDOs(ref XmlDocument ad_doc, string xp_root, string xPath, ref XmlDocument res_doc, ref XmlNode xn_DataTypeTemplates, ref List<string> l_doTypes, ref List<string> l_daTypes, ref List<string> l_enumTypes)
        {
            XmlNodeList fileList = XMLHandler.GetXPathNodes(ad_doc, xPath);
            string id;
            XmlNodeList xFileList;
            foreach (XmlNode fileNode in fileList)
            {
                if (fileNode.Attributes["type"] != null)
                {
                    id = fileNode.Attributes["type"].Value.ToString();
                    xPath = xp_root + @"/DOType[@id='" + id + @"']";
                    xFileList = XMLHandler.GetXPathNodes(ad_doc, xPath);
                    foreach (XmlNode xNode in xFileList)
                    {
                        if (!l_doTypes.Contains(id))
                        {
                            xn_DataTypeTemplates.AppendChild(res_doc.ImportNode(xNode, true));                            
                        }
                    }
                    // Added even when already present, so the list can hold duplicates; only
                    // Contains is ever asked of it. An already-seen DOType is still walked again,
                    // but the three lists stop its templates from being copied twice.
                    l_doTypes.Add(id);
                    xPath = xp_root + @"/DOType[@id='" + id + @"']/*";
                    GetDAs(ref ad_doc, xp_root, ref res_doc, ref xn_DataTypeTemplates, xPath, ref l_doTypes, ref l_daTypes, ref l_enumTypes);
                }
            }
            fileList = null;
        }
        /// <summary>
        /// Handles the children of a DOType. An element with both bType and type references an
        /// EnumType when bType is "Enum" and a DAType otherwise. An element with only type
        /// references another DOType, which is copied once and walked again through this same
        /// method. Elements with neither are basic attributes and need no template.
        /// </summary>
        private void GetDAs(ref XmlDocument ad_doc, string xp_root, ref XmlDocument res_doc, ref XmlNode xn_DataTypeTemplates, string xPath, ref List<string> l_doTypes, ref List<string> l_daTypes, ref List<string> l_enumTypes)
        {
            XmlNodeList xFileList = XMLHandler.GetXPathNodes(ad_doc, xPath);
            XmlNodeList nodeList;
        
           
            string bType;
            string id;
            foreach (XmlNode fileNode in xFileList)
            {
                if (fileNode.Attributes["bType"] != null && fileNode.Attributes["type"] != null)
                {
                    bType = fileNode.Attributes["bType"].Value.ToString();
                    id = fileNode.Attributes["type"].Value.ToString();
                    // The comparison is case-sensitive, so only the exact text "Enum" selects the
                    // EnumType section.
                    if (bType.Equals("Enum", StringComparison.InvariantCulture))
                    {
                        xPath = xp_root + @"/EnumType[@id='" + id + @"']";
                    }
                    else
                    {
                        xPath = xp_root + @"/DAType[@id='" + id + @"']";
                    }

                    nodeList = XMLHandler.GetXPathNodes(ad_doc, xPath);
                    foreach (XmlNode node in nodeList)
                    {
                        // Copies only on first sight, checked against the list that matches the
                        // element kind, because the same type id can be reached from many
                        // attributes.
                        if ((bType.Equals("Enum", StringComparison.InvariantCulture) && !l_enumTypes.Contains(id)) ||
                            (!bType.Equals("Enum", StringComparison.InvariantCulture) && !l_daTypes.Contains(id)))
                        {
                            xn_DataTypeTemplates.AppendChild(res_doc.ImportNode(node, true));
                        }
                    }

                    if (bType.Equals("Enum", StringComparison.InvariantCulture))
                    {
                        if (!l_enumTypes.Contains(id))
                        {
                            l_enumTypes.Add(id);
                        }
                    }
                    else
                    {
                        if (!l_daTypes.Contains(id))
                        {
                            l_daTypes.Add(id);
                        }
                    }

                    // Runs for enum ids as well; it then looks for a DAType with that id, which
                    // normally finds nothing.
                    GetBDAs(ref ad_doc, xp_root, ref res_doc, ref xn_DataTypeTemplates, id, ref l_daTypes, ref l_enumTypes);
                }
                else if (fileNode.Attributes["type"] != null)
                {
                    id = fileNode.Attributes["type"].Value.ToString();
                    xPath = xp_root + @"/DOType[@id='" + id + @"']";
                    xFileList = XMLHandler.GetXPathNodes(ad_doc, xPath);
                    foreach (XmlNode node in xFileList)//should only be 1
                    {
                        if (!l_doTypes.Contains(id))
                        {
                            xn_DataTypeTemplates.AppendChild(res_doc.ImportNode(node, true));
                            // Unlike GetDOs, the id is recorded only when the DOType is actually
                            // copied.
                            l_doTypes.Add(id);
                        }
                    }
                    xPath = xp_root + @"/DOType[@id='" + id + @"']/*";
                    GetDAs(ref ad_doc, xp_root, ref res_doc, ref xn_DataTypeTemplates, xPath, ref l_doTypes, ref l_daTypes, ref l_enumTypes);
                }
            }
            xFileList = null;
        }
        /// <summary>
        /// Copies the types referenced by the BDA children of DAType t_type, each once. It descends
        /// only into DATypes seen for the first time, so repeated structures are walked once.
        /// t_type is reused as the loop variable after the first XPath has been built.
        /// </summary>
        private void GetBDAs(ref XmlDocument ad_doc, string xp_root, ref XmlDocument res_doc, ref XmlNode xn_DataTypeTemplates, string t_type, ref List<string> l_daTypes, ref List<string> l_enumTypes)
        {
            
            string xPath = xp_root + @"/DAType[@id='" + t_type + @"']/*";
            XmlNodeList fileList = XMLHandler.GetXPathNodes(ad_doc, xPath);
            XmlNodeList xFileList;
            string bType;
            
            foreach (XmlNode fileNode in fileList)
            {
                if (fileNode.Attributes["bType"] != null && fileNode.Attributes["type"] != null)
                {
                    bType = fileNode.Attributes["bType"].Value.ToString();
                    t_type = fileNode.Attributes["type"].Value.ToString();
                    if (bType.Equals("Enum", StringComparison.InvariantCulture))
                    {
                        xPath = xp_root + @"/EnumType[@id='" + t_type + @"']";
                    }
                    else
                    {
                        xPath = xp_root + @"/DAType[@id='" + t_type + @"']";
                    }
                    xFileList = XMLHandler.GetXPathNodes(ad_doc, xPath);
                    foreach (XmlNode node in xFileList)//should only be 1
                    {
                        if ((bType.Equals("Enum", StringComparison.InvariantCulture) && !l_enumTypes.Contains(t_type)) ||
                            (!bType.Equals("Enum", StringComparison.InvariantCulture) && !l_daTypes.Contains(t_type)))
                        {
                            xn_DataTypeTemplates.AppendChild(res_doc.ImportNode(node, true));
                        }
                    }
                    xFileList = null;

                    if (bType.Equals("Enum", StringComparison.InvariantCulture))
                    {
                        if (!l_enumTypes.Contains(t_type))
                        {
                            l_enumTypes.Add(t_type);
                        }
                    }
                    else
                    {
                        if (!l_daTypes.Contains(t_type))
                        {
                            l_daTypes.Add(t_type);
                            // The recursion happens only inside the first-seen branch, so a DAType
                            // that refers back to one already visited ends the descent.
                            GetBDAs(ref ad_doc, xp_root, ref res_doc, ref xn_DataTypeTemplates, t_type, ref l_daTypes, ref l_enumTypes);
                        }
                    }
                }
            }
            fileList = null;
        }
        #endregion

		#region Querry FB definitions

		/// <summary>
		/// xPath must end with an open "= '" comparison. Each LN name is appended with "']" and
		/// joined with " | ". Names come from the keys of PDS mappings whose value equals
		/// FBInternalName (the part after the first '.'). Without such mappings the name is the
		/// part after the first '.' of FBInternalName, or the whole name. For example, keys
		/// "LD1.PTOC1" and "LD1.PTOC2" give "...='PTOC1'] | ...='PTOC2'] ".
		/// </summary>
		private string GetXPathQueryForFB(IPCMNavigatorStructureObject nso, string FBInternalName, string xPath)
		{
            List<string> LNFDMapping = new List<string>();
            Dictionary<string, string> d_lnfdMapping = new Dictionary<string, string>();
			string xPathPart = "']";
			string or = " | ";
			string xPathQ = string.Empty;
            //Create a list containing connection definition to match function.functionname agains the GOParCB.intAddr
            d_lnfdMapping = ConPackUtilities.ConPackUtilities.GetLNFDMappingsFromPDS(nso);
            if (d_lnfdMapping.Count > 0)
            {                
                foreach (KeyValuePair<string, string> kvPair in d_lnfdMapping)
                {
                    if (kvPair.Value.Equals(FBInternalName))
                    {
                        LNFDMapping.Add(kvPair.Key);
                    }
                }
            }
            if (LNFDMapping.Count > 0)
            {
                for (int i = 0; i < LNFDMapping.Count; i++)
                {
                    // A mapping key without a '.' makes index [1] throw IndexOutOfRangeException.
                    xPathQ += xPath + LNFDMapping[i].Split(new char[] { '.' })[1] + xPathPart + or;
                }
            }
            else if (FBInternalName.Split(new char[] { '.' }).Length > 1)
            {
                xPathQ += xPath + FBInternalName.Split(new char[] { '.' })[1] + xPathPart + or;
            }
            else
            {
                xPathQ = xPath + FBInternalName + xPathPart + or;
            }
            // Cuts the last two characters, "| ", of the trailing " | ", which leaves one trailing
            // space that XPath ignores.
            return (xPathQ.Substring  (0,xPathQ.ToString().Length - 2));
		}
		#endregion

		/// <summary>
		/// Returns one definition per Server or Client child of every AccessPoint in the shared
		/// document. For a server, the FB's LDevice (plus LD0 when it differs) and the matched LNs
		/// are added, along with datasets taken from LD0's LLN0. Returns an empty list when the FB
		/// name has no separator.
		/// </summary>
		public List<IAccessPointDefinition> GetDataSetLNDefinitions(IPCMNavigatorStructureObject nso, IFunctionBlock Function)
		{
			string xPath;
			string RootDevice = "LD0";
			string RootLN = "LLN0";
			ILDeviceDefinition dLDevice = null;
			ILNDefinition dLNode = null;
			List<IFCDAEntryDefinition> lFCDAEntryDefinition = null;

			List<IAccessPointDefinition> AccessPointDefinitionList = new List<IAccessPointDefinition>();
			string[] FBNames = null;

			#region Split naming
			// "LD1_PTOC1_x" splits on '_' into three parts. "LD1.PTOC1" gives one part on '_',
			// fails the three-part check and is split on '.' into ["LD1","PTOC1"]. FBNames[0] is
			// then the LDevice inst and FBNames[1] the LN name.
			FBNames = Function.GetTypeDescriptor().InternalTypeName.Split(new char[] { '_' });	// Special split
			if (FBNames.Length < 3)
			{
				FBNames = Function.GetTypeDescriptor().InternalTypeName.Split(new char[] { '.' });	// If Seeconfig / script development was used
			}
			#endregion

			if (FBNames.Length > 1)
			{
				// Selects the children of each AccessPoint, so node.ParentNode is the AccessPoint
				// whose name, router and clock attributes are read below.
				xPath = @"/SCL/IED/AccessPoint" + @"/*";
				XmlNodeList xml_nl_first_level = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);
				foreach (XmlNode node in xml_nl_first_level)
				{
					string apName = "";
					bool routed = false;
					bool clock = false;
					if (node.ParentNode.Attributes["name"] != null)
						apName = node.ParentNode.Attributes["name"].Value.ToString();
					// Convert.ToBoolean accepts only "true" or "false" in any case and throws
					// FormatException on other text such as "1".
					if (node.ParentNode.Attributes["router"] != null)
						routed = Convert.ToBoolean(node.ParentNode.Attributes["router"].Value.ToString());
					if (node.ParentNode.Attributes["clock"] != null)
						clock = Convert.ToBoolean(node.ParentNode.Attributes["clock"].Value.ToString());

					// Only Server and Client children produce definitions; any other child is
					// skipped by the continue in the default branch.
					switch (node.Name)
					{
						case "Server":
							AccessPointServerDefinition dAccessPointServer = new AccessPointServerDefinition(null, "", routed, clock, apName);

							// Reads the lnType of LLN0 in the FB's LDevice; LNType stays "" when
							// the device or attribute is missing.
							xPath = @"/SCL/IED/AccessPoint/Server/LDevice[@inst = '" + FBNames[0] + @"']/LN0[@lnClass = 'LLN0']";
							XmlNodeList xLN0node = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);

							string LNType = "";
							if (xLN0node.Count > 0)
							{
								if (xLN0node[0].Attributes["lnType"] != null)
								{
									LNType = xLN0node[0].Attributes["lnType"].Value.ToString();
								}
								if (xLN0node[0].Attributes["desc"] != null)
								{
									string LNDesc = xLN0node[0].Attributes["desc"].Value.ToString();
								}
							}

							// Check on LLN0
							xPath = GetXPathQueryForFB(nso, Function.GetTypeDescriptor().InternalTypeName, @"/SCL/IED/AccessPoint/Server/LDevice[@inst = '" + FBNames[0] + @"']/LN[concat(@prefix, @lnClass, @inst) = '");
							// LN0 elements are not matched by the LN path, so an FB named LLN0
							// needs its own union branch.
							if (FBNames[1].Equals(RootLN, StringComparison.InvariantCultureIgnoreCase))
							{
								xPath = xPath + @"|" + @"/SCL/IED/AccessPoint/Server/LDevice[@inst = '" + FBNames[0] + @"']/LN0[@lnClass = 'LLN0']";
							}
							xLN0node = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);

							List<ILNDefinition> xLNodeList = new List<ILNDefinition>();
							ILNDefinition tLNode = null;
							int tInst = -1;
							ILDeviceDefinition tLDeviceDefinition = null;
							List<ILDeviceDefinition> tLDList = new List<ILDeviceDefinition>();
							string desc = "";
							string inst = "";

							// FBNames[0] names the LDevice; its desc and inst are taken from the
							// parent of the first matched LN or LN0.
							if (xLN0node.Count > 0)
							{
								// Instantiating LDevice
								// FBNames[0] is the instance name
								if (xLN0node[0].ParentNode.Attributes["desc"] != null)
									desc = xLN0node[0].ParentNode.Attributes["desc"].Value.ToString();
								if (xLN0node[0].ParentNode.Attributes["inst"] != null)
									inst = xLN0node[0].ParentNode.Attributes["inst"].Value.ToString();
								tLDeviceDefinition = new LDeviceDefinition(dAccessPointServer, desc, inst, LNType, xLNodeList);
								tLDList.Add(tLDeviceDefinition);

								// When the FB lives outside LD0, LD0 becomes a second LDevice in
								// tLDList and gets its own LLN0 definition. That LLN0 is held in
								// dLNode, which later owns the datasets.
								if (string.Compare(FBNames[0], RootDevice, StringComparison.InvariantCultureIgnoreCase) != 0)
								{
									// Instantiate LD0 as well
									xPath = @"/SCL/IED/AccessPoint/Server/LDevice[@inst = '" + RootDevice + @"']/LN0[@lnClass = 'LLN0']";
									XmlNodeList xLN0nodelist = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);
									if (xLN0nodelist[0].ParentNode.Attributes["desc"] != null)
										desc = xLN0nodelist[0].ParentNode.Attributes["desc"].Value.ToString();
									if (xLN0nodelist[0].ParentNode.Attributes["inst"] != null)
										inst = xLN0nodelist[0].ParentNode.Attributes["inst"].Value.ToString();
									if (xLN0nodelist[0].Attributes["lnType"] != null)
									{
										LNType = xLN0nodelist[0].Attributes["lnType"].Value.ToString();
									}
									// Instatiate LDevice LD0
									if (string.Compare(FBNames[0], RootDevice, StringComparison.InvariantCultureIgnoreCase) != 0)
									{
										dLDevice = new LDeviceDefinition(dAccessPointServer, desc, inst, LNType, new List<ILNDefinition>());
									}
									else
									{
										// The same LDevice
										dLDevice = tLDeviceDefinition;
									}

									// instantiate LLN0 for LD0
									string desclNode = "";
									string prefix = "";

									tInst = -1;
									if (xLN0nodelist[0].Attributes["desc"] != null)
										desclNode = xLN0nodelist[0].Attributes["desc"].Value.ToString();
									if (xLN0nodelist[0].Attributes["prefix"] != null)
										prefix = xLN0nodelist[0].Attributes["prefix"].Value.ToString();

									// Built with instance -1 and no prefix, which is also how the
									// LLN0 of the FB's own device is recognized further down.
									dLNode = new LNDefinition(desclNode, tInst, dLDevice, "", LNType, dAccessPointServer);

									dLDevice.LogicalNodes.Add(dLNode);
									tLDList.Add(dLDevice);
								}
								else if (string.Compare(FBNames[0], RootDevice, StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									dLDevice = tLDeviceDefinition;

									// Also add the LLN0 node
									if (!FBNames[1].Equals(RootLN))
									{
										xPath = @"/SCL/IED/AccessPoint/Server/LDevice[@inst = '" + RootDevice + @"']/LN0[@lnClass = 'LLN0']";
										XmlNodeList xLN0nodelist = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);
										if (xLN0nodelist[0].Attributes["lnType"] != null)
										{
											LNType = xLN0nodelist[0].Attributes["lnType"].Value.ToString();
										}
										string desclNode = "";
										string prefix = "";

										tInst = -1;
										if (xLN0nodelist[0].Attributes["desc"] != null)
											desclNode = xLN0nodelist[0].Attributes["desc"].Value.ToString();
										if (xLN0nodelist[0].Attributes["prefix"] != null)
											prefix = xLN0nodelist[0].Attributes["prefix"].Value.ToString();

										dLNode = new LNDefinition(desclNode, tInst, dLDevice, "", LNType, dAccessPointServer);

										dLDevice.LogicalNodes.Add(dLNode);
									}
								}

								string decl = ""; 
								string pref = "";
								string ln_class = "";
								int ln_inst = -1;

								// Each matched LN or LN0 becomes an LNDefinition under the FB's
								// LDevice with an empty dataset list. ln_class receives the lnType
								// attribute, which is passed in the same position as LNType
								// elsewhere.
								foreach (XmlNode ln0node in xLN0node)
								{
									if (ln0node.Attributes["prefix"] != null)
										pref = ln0node.Attributes["prefix"].Value;
									else
										pref = string.Empty;
									if (ln0node.Attributes["desc"] != null)
										decl = ln0node.Attributes["desc"].Value;
									else
										decl = string.Empty;
									// A missing or blank inst gives -1, as for LN0. Int32.Parse
									// throws on text that is not a number.
									if (ln0node.Attributes["inst"] != null && ln0node.Attributes["inst"].Value.Trim() != string.Empty)
										ln_inst = Int32.Parse(ln0node.Attributes["inst"].Value);
									else
										ln_inst = -1;
									if (ln0node.Attributes["lnType"] != null)
										ln_class = ln0node.Attributes["lnType"].Value;
									else
										ln_class = string.Empty;

									tLNode = new LNDefinition(decl, ln_inst, tLDeviceDefinition, pref, ln_class, dAccessPointServer);
									tLDeviceDefinition.LogicalNodes.Add(tLNode);
									((LNDefinition)tLNode).Assign(new List<IDataSetDefinition>()); // A logicalnode has no datasets

									// Covers the FB that is LLN0 of LD0. No LLN0 definition was
									// built above, and LN0 carries no inst, so the first node with
									// instance -1 in the same device becomes dLNode.
									if (ln_inst == -1 && dLNode == null && dLDevice.Inst.Equals(tLDeviceDefinition.Inst))
									{
											dLNode = tLNode; // Default way of locating the LLN0
									}
								}
							}

							// All datasets found below attach to dLNode; when it stays null the
							// list is not assigned to any LN here.
							List<IDataSetDefinition> dataSetList = new List<IDataSetDefinition>();
							if (dLNode != null)
								((LNDefinition)dLNode).Assign(dataSetList);

							//Check Datasets in either LD0 or the ldInst of FB
							xPath = @"/SCL/IED/AccessPoint/Server/LDevice[@inst = '" + RootDevice + @"']/LN0[@lnClass = 'LLN0']/DataSet/FCDA[@ldInst='" + FBNames[0] + @"' and concat(@prefix,@lnClass,@lnInst) = '";
                            xPath = GetXPathQueryForFB(nso, Function.GetTypeDescriptor().InternalTypeName, xPath);
							if (FBNames[1].Equals(RootLN, StringComparison.InvariantCultureIgnoreCase))
							{
								// For LLN0 FBs the FCDAs are matched on lnClass alone, taken from
								// the first node of the earlier LN/LN0 result.
								xPath = xPath + @"|" + @"/SCL/IED/AccessPoint/Server/LDevice[@inst = '" + RootDevice + @"']/LN0[@lnClass = 'LLN0']/DataSet/FCDA[@ldInst='" + FBNames[0] + @"' and @lnClass='" + xLN0node[0].Attributes["lnClass"].Value + @"']";
							}
							XmlNodeList xnl_FCDA = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);

							#region Reading attributes in FCDA tag
							// XPath returns FCDAs in document order, so FCDAs of one DataSet are
							// adjacent. A new DataSetDefinition starts whenever the parent DataSet
							// name changes, and two adjacent DataSets with the same name end up
							// merged.
							String xPrevDasetName = "";
							IDataSetDefinition lastNewDatSet = null;

							foreach (XmlNode xFCDA in xnl_FCDA)
							{
								String daName = "";
								String doName = "";
								String fc = "";
								int lnInst = -1;

								String l_lnName = "";
								String l_prefix = "";
								String l_lnClass = "";
								String l_lnInst = "";
								String dName = "";
								String dDesc = "";

                                if (xFCDA.ParentNode.Attributes["name"] != null)
                                    dName = xFCDA.ParentNode.Attributes["name"].Value.ToString();
                                if (xFCDA.ParentNode.Attributes["desc"] != null)
                                    dDesc = xFCDA.ParentNode.Attributes["desc"].Value.ToString();

								if (xFCDA.Attributes["daName"] != null)
										daName = xFCDA.Attributes["daName"].Value.ToString();
								if (xFCDA.Attributes["doName"] != null)
										doName = xFCDA.Attributes["doName"].Value.ToString();
								if (xFCDA.Attributes["fc"] != null)
										fc = xFCDA.Attributes["fc"].Value.ToString();
                                
								// The LN name is prefix+lnClass+lnInst; for example "" + "PTOC" +
								// "1" gives "PTOC1", and "LLN0" without lnInst selects the LN0
								// path.
								l_lnName = "";
								if (xFCDA.Attributes["prefix"] != null)
								{
									l_lnName = xFCDA.Attributes["prefix"].Value.ToString();
									l_prefix = l_lnName;
								}
								if (xFCDA.Attributes["lnClass"] != null)
								{
									l_lnClass = xFCDA.Attributes["lnClass"].Value.ToString();
									l_lnName += l_lnClass;
								}
								if (xFCDA.Attributes["lnInst"] != null)
								{
									l_lnInst = xFCDA.Attributes["lnInst"].Value.ToString();
									// TryParse sets lnInst to 0 on non-numeric text; without an
									// lnInst attribute it stays -1, matching the -1 given to LN0
									// definitions.
									int.TryParse(l_lnInst, out lnInst);
									l_lnName += l_lnInst;
								}

								if (l_lnName.Equals(RootLN, StringComparison.InvariantCultureIgnoreCase))
								{
									xPath = @"/SCL/IED/AccessPoint/Server/LDevice[@inst = '" + tLDeviceDefinition.Inst + @"']/LN0[@lnClass = '" + l_lnName + @"']"; //Root LN0
								}
								else
								{
									xPath = @"/SCL/IED/AccessPoint/Server/LDevice[@inst = '" + tLDeviceDefinition.Inst + @"']/LN[concat(@prefix, @lnClass, @inst) = '" + l_lnName + @"']"; // Look for data, LN may not exist
								}

								XmlNodeList xLNlist = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);
								if (xLNlist.Count > 0)
								{
									tLNode = null; // A Logical Node with right inst info is not mandatory, look in LDevice if necessary
									string lNType = xLNlist[0].Attributes["lnType"].Value;

									// Finds the definition with the same type id (ignoring case)
									// and the same instance number, so each FCDA is linked to the
									// LN it refers to, or to null.
									for (int i = 0; i < tLDeviceDefinition.LogicalNodes.Count; i++)
									{
										if (string.Compare(tLDeviceDefinition.LogicalNodes[i].TypeID, lNType, StringComparison.InvariantCultureIgnoreCase) == 0)
										{
											if (tLDeviceDefinition.LogicalNodes[i].Instance == lnInst)
											{
												tLNode = tLDeviceDefinition.LogicalNodes[i];
												break;
											}
										}
									}
								}


								// Check if create a new Dataset
								if (dName != xPrevDasetName)
								{
									lFCDAEntryDefinition = new List<IFCDAEntryDefinition>();

									lastNewDatSet = new DataSetDefinition(dName, dDesc, lFCDAEntryDefinition, tLNode);
										dataSetList.Add(lastNewDatSet);
									xPrevDasetName = dName;
								}
								lFCDAEntryDefinition.Add(new FCDAEntryDefinition(daName, doName, lastNewDatSet, fc, -1, tLNode));
							}
							#endregion

							// The server holds the FB's LDevice first and, when it differs, LD0
							// second.
							dAccessPointServer.Assign(tLDList);
							AccessPointDefinitionList.Add(dAccessPointServer);

							tLDList = null;
							xLNodeList = null;
							xLN0node = null;
							break;
						case "Client":
							AccessPointClientDefinition dAccessPointClient = new AccessPointClientDefinition(null, "", false, false, apName);

                            // Client LNs are looked up with the same mapped names but under
                            // Client/LDevice, and are created without an owning LDevice.
                            xPath = GetXPathQueryForFB(nso, Function.GetTypeDescriptor().InternalTypeName, @"/SCL/IED/AccessPoint/Client/LDevice[@inst = '" + FBNames[0] + @"']/LN[concat(@prefix, @lnClass, @inst) = '");

							XmlNodeList xLNList = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);
							xLNodeList = new List<ILNDefinition>();

							foreach (XmlNode lnnode in xLNList)
							{
								string lnDesc = "";
								string lnClass = "";
								string prefix = "";
								// Defaults to 1 here, unlike -1 for server LNs; Convert.ToInt32
								// throws on non-numeric inst text.
								int lnInstance = 1;

								if (lnnode.Attributes["desc"] != null)
									lnDesc = lnnode.Attributes["desc"].Value.ToString();
								if (lnnode.Attributes["inst"] != null)
									lnInstance = Convert.ToInt32(lnnode.Attributes["inst"].Value.ToString());
								if (lnnode.Attributes["prefix"] != null)
									prefix = lnnode.Attributes["prefix"].Value.ToString();
								if (lnnode.Attributes["lnType"] != null)
									lnClass = lnnode.Attributes["lnType"].Value.ToString();
								ILNDefinition tNode = new LNDefinition(lnDesc, lnInstance, null, prefix, lnClass, dAccessPointClient);
								xLNodeList.Add(tNode);
							}
							dAccessPointClient.Assign(xLNodeList);
							AccessPointDefinitionList.Add(dAccessPointClient);
							xLNodeList = null;
							xLN0node = null;
							break;
						default:
							continue;
					}
				}
			}
			return AccessPointDefinitionList;
		}

		/// <summary>
		/// Writes SCL &gt; IED as attribute-only shells with every IED Services element deep-copied
		/// under the IED, cached as GetIEDServicesSCL.xml. The folder comes from nso itself rather
		/// than its parent IED. Returns null when the path step throws.
		/// </summary>
		public System.IO.FileInfo GetIEDServicesSCL(IPCMNavigatorStructureObject nso)
		{
			string TempFile;
			try
			{
				TempFile = Path.Combine(CreateTempDirectory(nso), @"GetIEDServicesSCL.xml");
				if (File.Exists(TempFile))
				{
					return new System.IO.FileInfo(TempFile);
				}
			}
			catch
			{
				return null;
			}

			string xPath = @"/SCL/IED";
			XmlDocument res_doc = new XmlDocument();
			res_doc.PreserveWhitespace = true;
			XmlNodeList xnl_SCL = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);
			if (xnl_SCL.Count > 0)
			{
				XmlElement xe_SCL = (XmlElement)xnl_SCL[0];
				// ancestor-or-self yields SCL then IED in document order, so each shell is nested
				// under the previous one.
				xnl_SCL = xe_SCL.SelectNodes(@"ancestor-or-self::*");
				XmlNode xn_currentNode = null;
				foreach (XmlNode node in xnl_SCL)
				{
					if (xn_currentNode == null)
					{
						// The XML declaration is added once, before the root shell.
						res_doc.AppendChild(res_doc.CreateNode(XmlNodeType.XmlDeclaration, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>", ""));
						// ImportNode with deep=false copies the element and its attributes but no
						// children.
						res_doc.AppendChild(res_doc.ImportNode(node, false));
						xn_currentNode = res_doc.LastChild;
					}
					else
					{
						xn_currentNode.AppendChild(res_doc.ImportNode(node, false));
						xn_currentNode = xn_currentNode.LastChild;
					}
				}
				// Services elements are all placed under the shell of the first IED. If no IED
				// exists, xn_currentNode is never set and an empty document is written.
				xPath = @"/SCL/IED/Services";
				xnl_SCL = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);
				foreach (XmlNode node in xnl_SCL)
				{
					xn_currentNode.AppendChild(res_doc.ImportNode(node, true));
				}
			}
			xnl_SCL = null;

			XmlTextWriter wrtResult = new XmlTextWriter(TempFile, Encoding.UTF8);
			res_doc.WriteContentTo(wrtResult);
			wrtResult.Flush();
			wrtResult.Close();
			res_doc = null;
			wrtResult = null;

			return new System.IO.FileInfo(TempFile);
		}

		#region Not Used
		public string GetInternalAddress(IPCMNavigatorStructureObject nso, ISignal signal, string gooseInfo)
		{
            string internalAddress = string.Empty;
			return internalAddress;
		}
		public List<IAccessPointDefinition> GetLNDefinitions(IPCMNavigatorStructureObject nso, IFunctionBlock Function)
		{
			List<IAccessPointDefinition> AccessPointDefinitionList = new List<IAccessPointDefinition>();
			return AccessPointDefinitionList;
		}
		#endregion

		/// <summary>
		/// Combines the FB's structure from the FunctionSCL file with instance values (DOI,
		/// SettingControl) from the shared document, and caches the result per internal type name
		/// in the parent IED's folder. On a bad name, a failing path or a missing LDevice it
		/// returns FunctionSCL unchanged.
		/// </summary>
		public System.IO.FileInfo GetLNInstanceValSCL(IPCMNavigatorStructureObject nso, IFunctionBlock Function, System.IO.FileInfo FunctionSCL)
		{
			bool isRootLN = true;
			string RootDevice = "LD0";
			#region SplitFBName
			string[] IntAdrSplit = Function.GetTypeDescriptor().InternalTypeName.Split(new char[] { '_' }); // Special split
			// Lets the Windows Forms message loop process pending events before the work starts.
			System.Windows.Forms.Application.DoEvents();
			if (IntAdrSplit.Length < 3)
			{
				IntAdrSplit = Function.GetTypeDescriptor().InternalTypeName.Split(new char[] { '.' }); // If fresh seeconfig
			}
			// A name with fewer than two parts has no LN part after the LDevice inst.
			if (IntAdrSplit.Length < 2)
			{
				IPCMMessage message = new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("invalidFunctionName"), DRAVEVIO.PCM.Utility.Logging.Category.ERROR);
				return FunctionSCL;
			}
			#endregion
			string TempFile;
			try
			{
				TempFile = Path.Combine(CreateTempDirectory(GetParentIEDNso(nso)), @"GetLNInstanceValSCL." + Function.GetTypeDescriptor().InternalTypeName + ".xml");
				if (File.Exists(TempFile))
				{
					return new System.IO.FileInfo(TempFile);
				}
			}
			catch
			{
				return FunctionSCL;
			}
			

			// isRootLN is false when the FB's LDevice is not LD0, which later adds LD0's LN0
			// values too.
			if (!IntAdrSplit[0].Equals(RootDevice, StringComparison.InvariantCultureIgnoreCase))
			{
				isRootLN = false;
			}
			XmlDocument ad_doc = new XmlDocument();
			ad_doc.PreserveWhitespace = false; // Otherwise some extra attributes will come
			// With no resolver, Load fetches no external DTDs or entities.
			ad_doc.XmlResolver = null;
			ad_doc.Load(FunctionSCL.FullName);

			XmlDocument res_doc = new XmlDocument();
			res_doc.PreserveWhitespace = true;
			XmlNodeList xnl_SCL;
			XmlNode xn_first_device = null;
			string xPath = string.Empty;
			string xPathFB = string.Empty;
            xPath = @"/SCL/IED/AccessPoint/Server";
            // Locates LN0 of the FB's LDevice in the function file. Its ancestors (SCL down to
            // LDevice) are rebuilt as shells, and the LDevice shell is kept as the parent for LN
            // copies.
            xPathFB = xPath + @"/LDevice[@inst = '" + IntAdrSplit[0] + @"']/LN0";
            xnl_SCL = XMLHandler.GetXPathNodes(ad_doc, xPathFB);
            if (xnl_SCL.Count > 0)
            {
                XmlElement xe_SCL = (XmlElement)xnl_SCL[0];
                xnl_SCL = xe_SCL.SelectNodes(@"ancestor::*");
                XmlNode xn_currentNode = null;
                XmlNode xn_currentParentNode = null;
                XmlNode xn_currenDOINode = null;
                foreach (XmlNode node in xnl_SCL)
                {
                    if (xn_currentNode == null)
                    {
                        res_doc.AppendChild(res_doc.CreateNode(XmlNodeType.XmlDeclaration, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>", ""));
                        res_doc.AppendChild(res_doc.ImportNode(node, false));
                        xn_currentNode = res_doc.LastChild;
                        xn_first_device = xn_currentNode;

                    }
                    else if (!node.Name.Equals("SCL", StringComparison.InvariantCulture))
                    {
                        xn_currentNode.AppendChild(res_doc.ImportNode(node, false));
                        xn_currentNode = xn_currentNode.LastChild;
                        if (xn_currentNode.Name.Equals("LDevice", StringComparison.InvariantCulture))
                            xn_currentParentNode = xn_currentNode;
                    }
                }
                #region Common for all LNs
                // Instance values come from the shared document. The first child seen creates an
                // LN0 shell under the LDevice, and only DOI and SettingControl children are copied
                // into it; if LN0 has no children, no LN0 shell is added.
                xPath = @"/SCL/IED/AccessPoint/Server" + @"/LDevice[@inst = '" + IntAdrSplit[0] + @"']/LN0/*"; // Get DOI
                xnl_SCL = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);
                foreach (XmlNode node in xnl_SCL)
                {
                    if (xn_currenDOINode == null)
                    {
                        xn_currentParentNode.AppendChild(res_doc.ImportNode(node.ParentNode, false));
                        xn_currenDOINode = xn_currentParentNode.LastChild;
                    }
                    if (node.LocalName.Equals("DOI", StringComparison.InvariantCultureIgnoreCase) ||
                        node.LocalName.Equals("SettingControl", StringComparison.InvariantCultureIgnoreCase))
                    {
                        xn_currenDOINode.AppendChild(res_doc.ImportNode(node, true));
                    }
                }
                #endregion
                #region Setting up the FB LN0 or LN node if no mapping was done
                // The LN elements come from the function file, and their contents from the shared
                // document's matching LN.
                xPath = GetXPathQueryForFB(nso, Function.GetTypeDescriptor().InternalTypeName, @"/SCL/IED/AccessPoint/Server" + @"/LDevice[@inst = '" + IntAdrSplit[0] + @"']/LN[concat(@prefix, @lnClass, @inst) = '");
                xnl_SCL = XMLHandler.GetXPathNodes(ad_doc, xPath);
                xn_currentNode = xn_currentParentNode;
                // xnl_SCL is reassigned inside the loop, but foreach keeps the enumerator it
                // started with, so iteration continues over the LN list found above.
                foreach (XmlNode node in xnl_SCL)
                {
                    xn_currentNode.AppendChild(res_doc.ImportNode(node, false));
                    xn_currentNode = xn_currentNode.LastChild;
                    if (xn_currentNode.Attributes["prefix"] != null)
                    {
                        // The LN is found again by prefix+lnClass+inst, or by lnClass+inst when it
                        // has no prefix, so that its full instance content is copied.
                        xPath = xPath = @"/SCL/IED/AccessPoint/Server" + @"/LDevice[@inst = '" + IntAdrSplit[0] + @"']/LN[concat(@prefix, @lnClass, @inst) ='" +
                        xn_currentNode.Attributes["prefix"].Value + xn_currentNode.Attributes["lnClass"].Value + xn_currentNode.Attributes["inst"].Value + @"']";
                    }
                    else
                    {
                        xPath = xPath = @"/SCL/IED/AccessPoint/Server" + @"/LDevice[@inst = '" + IntAdrSplit[0] + @"']/LN[concat(@lnClass, @inst) ='" +
                        xn_currentNode.Attributes["lnClass"].Value + xn_currentNode.Attributes["inst"].Value + @"']";
                    }
                    xnl_SCL = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath + @"/*"); // Get every thing...
                    foreach (XmlNode node2 in xnl_SCL)
                    {
                        xn_currentNode.AppendChild(res_doc.ImportNode(node2, true));
                    }
                    // Returns to the LDevice shell so the next LN becomes its sibling.
                    xn_currentNode = xn_currentNode.ParentNode; // Get back to device
                }
                if (!isRootLN)
                {
                    xPath = @"/SCL/IED/AccessPoint/Server";
                    xPathFB = xPath + @"/LDevice[@inst = '" + RootDevice + @"']/LN0";
                    xnl_SCL = XMLHandler.GetXPathNodes(ad_doc, xPathFB);

                    if (xnl_SCL.Count > 0)
                    {
                        // Selects the Server shell in the result so that LD0 and its LN0 are added
                        // beside the FB's LDevice.
                        xn_currentNode = XMLHandler.GetXPathNodes(res_doc, xPath)[0];
                        xn_currentParentNode = null;
                        xn_currenDOINode = null;
                        foreach (XmlNode node in xnl_SCL)
                        {
                            xn_currentNode.AppendChild(res_doc.ImportNode(node.ParentNode, false));
                            xn_currentParentNode = xn_currentNode.LastChild;
                            xn_currentParentNode.AppendChild(res_doc.ImportNode(node, false));
                            xn_currenDOINode = xn_currentParentNode.LastChild;
                        }
                        #region Common for all LNs
                        // Only DOI children are selected here, and they are copied deep into the
                        // LD0 LN0 shell.
                        xPath = xPath + @"/LDevice[@inst = '" + RootDevice + @"']/LN0/DOI";
                        xnl_SCL = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);
                        foreach (XmlNode node in xnl_SCL)
                        {
                            if (xn_currenDOINode == null)
                            {
                                xn_currentParentNode.AppendChild(res_doc.ImportNode(node.ParentNode, false));
                                xn_currenDOINode = xn_currentParentNode.LastChild;
                            }
                            if (node.LocalName.Equals("DOI", StringComparison.InvariantCultureIgnoreCase) ||
                                node.LocalName.Equals("SettingControl", StringComparison.InvariantCultureIgnoreCase))
                            {
                                xn_currenDOINode.AppendChild(res_doc.ImportNode(node, true));
                            }
                        }
                        #endregion
                    }
                }

                #endregion
                #region Lookup DataType Template
                // The type templates come from the function file and are appended to the root
                // shell, so the written file holds its own type definitions.
                xPath = @"/SCL/DataTypeTemplates";
                xnl_SCL = XMLHandler.GetXPathNodes(ad_doc, xPath);
                if (xnl_SCL.Count > 0)
                {
                    xn_currentNode = xn_first_device;
                    foreach (XmlNode node in xnl_SCL)
                    {
                        xn_currentNode.AppendChild(res_doc.ImportNode(node, true));
                    }
                }
                #endregion
                xnl_SCL = null;
                xn_currenDOINode = null;
                xe_SCL = null;
                xn_currentNode = null;
                xPath = null;
                xn_currentParentNode = null;
                xn_first_device = null;
            }
            else
            {
                TempFile = FunctionSCL.FullName;
                IPCMMessage message = new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("missingLDevice"), DRAVEVIO.PCM.Utility.Logging.Category.ERROR);
                return FunctionSCL;
            }

            xnl_SCL = null;
            XmlTextWriter wrtResult = new XmlTextWriter(TempFile, Encoding.UTF8);
            res_doc.WriteContentTo(wrtResult);
            wrtResult.Flush();
            wrtResult.Close();
            ad_doc = null;
            res_doc = null;
            wrtResult = null;
            xPath = null;
            IntAdrSplit = null;
            xPathFB = null;
            return new System.IO.FileInfo(TempFile);
        }

        #region Get Specific LNType based on string and IPCMNavigatorStructureObject
        /// <summary>
        /// Writes SCL &gt; DataTypeTemplates with the requested LNodeType and every type it depends
        /// on, cached as GetLNTypeSCL.&lt;LNType&gt;.xml in the parent IED's folder. For example,
        /// "PTOC_1" gives GetLNTypeSCL.PTOC_1.xml. Returns null when the path step throws or the
        /// LNodeType is missing.
        /// </summary>
        public System.IO.FileInfo GetLNTypeSCL(IPCMNavigatorStructureObject nso, string LNType)
        {
            string TempFile;
            try
            {
                TempFile = Path.Combine(CreateTempDirectory(GetParentIEDNso(nso)), @"GetLNTypeSCL." + LNType + @".xml");
                if (File.Exists(TempFile))
                {
                    return new System.IO.FileInfo(TempFile);
                }
            }
            catch
            {
                return null;
            }

            string xPath = @"/SCL/DataTypeTemplates";
            XmlDocument res_doc = new XmlDocument();
            res_doc.PreserveWhitespace = true;

            xPath = xPath + @"/LNodeType[@id='" + LNType + @"']";
            XmlNodeList xnl_SCL = XMLHandler.GetXPathNodes(ad_doc_type_data, xPath);
            XmlNode xn_datatemp = null;
            if (xnl_SCL.Count > 0)
            {
                XmlElement xe_SCL = (XmlElement)xnl_SCL[0];
                // ancestor::* excludes the LNodeType itself, which GetLNodeType copies later along
                // with its dependencies.
                xnl_SCL = xe_SCL.SelectNodes(@"ancestor::*");
                XmlNode xn_currentNode = null;

                foreach (XmlNode node in xnl_SCL)
                {
                    if (xn_currentNode == null)
                    {
                        res_doc.AppendChild(res_doc.CreateNode(XmlNodeType.XmlDeclaration, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>", ""));
                        res_doc.AppendChild(res_doc.ImportNode(node, false));
                        xn_currentNode = res_doc.LastChild;
                    }
                    else
                    {
                        xn_currentNode.AppendChild(res_doc.ImportNode(node, false));
                        xn_currentNode = xn_currentNode.LastChild;
                        if (xn_currentNode.Name.Equals("DataTypeTemplates", StringComparison.InvariantCulture))
                        {
                            xn_datatemp = xn_currentNode;
                        }
                    }
                }
            }
            // Got belonging DataTypeTemplates

            List<string> l_doTypes = new List<string>();
            // The three lists keep GetLNodeType and its helpers from copying a DOType, DAType or
            // EnumType more than once.
            List<string> l_daTypes = new List<string>();
            List<string> l_enumTypes = new List<string>();

            // xn_datatemp stays null when no LNodeType has the requested id, so nothing is
            // written.
            if (xn_datatemp == null)
            {
                IPCMMessage message = new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("dateTypeTemplatesMissing"), DRAVEVIO.PCM.Utility.Logging.Category.ERROR);
                return null;
            }

            // The static document is passed by ref; the helpers only read from it.
            GetLNodeType(LNType, @"/SCL/DataTypeTemplates", ref ad_doc_type_data, ref res_doc, ref xn_datatemp, ref l_doTypes, ref l_daTypes, ref l_enumTypes);


            XmlTextWriter wrtResult = new XmlTextWriter(TempFile, Encoding.UTF8);
            res_doc.WriteContentTo(wrtResult);
            wrtResult.Flush();
            wrtResult.Close();
            xPath = null;
            res_doc = null;
            wrtResult = null;
            xn_datatemp = null;
            l_doTypes = null;
            l_daTypes = null;
            l_enumTypes = null;

            return new System.IO.FileInfo(TempFile);
        }

        #endregion

        /// <summary>
        /// IntAddr must be eight comma-separated fields. The fourth one, index 3, is matched
        /// against the internal type name of each INOUT signal in every non-skipped POU of every
        /// task. The first match wins, for example "a,b,c,X.Y,e,f,g,h" finds the signal named
        /// "X.Y".
        /// </summary>
        public ISignal GetSignal(IPCMNavigatorStructureObject nso, string IntAddr, IApplication application)
        {
            string[] intAdrSplit = IntAddr.Split(new char[] { ',' });

            // GetUpperBound(0) is the last index, so 7 means exactly eight parts; any other count
            // is reported and gives null.
            if (intAdrSplit.GetUpperBound(0) != 7)
            {
                IPCMMessage temp = new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Invalid intAddr parameter (" + IntAddr + ") to GetSignal", DRAVEVIO.PCM.Utility.Logging.Category.ERROR);
                return null;
            }
            string interfaceName = intAdrSplit[3];
            foreach (ITask task in application.Tasks)
            {
                foreach (IProgramOrganizationalUnit pou in task.POUs)
                {
                    if (pou.Name == POU_MAGIC_NUMBER)
                    {
                        continue;
                    }
                    foreach (IFunctionBlock function in pou.FunctionBlocks)
                    {
                        foreach (ISignal signal in function.GetSignals(DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.INOUT))
                        {
                            if (interfaceName == signal.GetTypeDescriptor().InternalTypeName)
                            {
                                return signal;
                            }
                        }
                    }
                }
            }
            // A name without '.' is reported as ambiguous when nothing matched; null is returned
            // in either case.
            if (!interfaceName.Contains("."))
            {
                IPCMMessage temp = new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Signal " + interfaceName + " in intAddr parameter ambiguous", DRAVEVIO.PCM.Utility.Logging.Category.ERROR);
            }
            return null;
        }
			

        #endregion
 
    }
}
