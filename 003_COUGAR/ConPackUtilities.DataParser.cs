/*
 * Helpers shared by the partial ConPackUtilities class that read and reconcile an IED's
 * configuration data. They pick the display terminology, resolve a functional constraint for a
 * parameter name, and synchronise the function blocks held in the configuration data server with
 * the function types the IED can host. SynchronizeFunctions relies on an LN-to-function mapping
 * kept as a delimited string in a DSO property, which GetLNFDMappingsFromPDS seeds from the AD
 * file on first use. The AD file's folder is derived from DSO properties, the descriptor version
 * and an order-code version table. That table and the last order-code version are static members
 * shared by every call, so each rebuild replaces the list for all callers.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Reflection;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.COUGAR.Utilities;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Utility;
using Category = DRAVEVIO.PCM.Utility.Logging.Category;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public partial class ConPackUtilities : IDisposable
    {
        #region Utility functions

        /// <summary>
        /// Method to get Symbol used in the Tool (IEC or ANSI).
        /// UMS.GetSymbolStandard() is used to determine in which standard 
        /// the function names and symbols should be displayed in
        /// </summary>
        /// <param name="nso">Selected IED NSO </param>
        /// <returns>IEC or ANSI</returns>
        public static string GetStandard(IPCMNavigatorStructureObject nso)
        {
            // Result when neither lookup yields a value: it stays "IEC" if the localizer path
            // fails and the UMS tool lacks both reflective methods.
            string standard = "IEC";
            bool isIED_IEC = true;
            // Set when GetSymbolStandard cannot be used; it switches on the second fallback below.
            bool usingDefaultValues = false;
            
            IIEDConfigurationLocalization localizer;
            PCMCultureInfo userLocalization;
            IPCMUserManagement pCMUserManagement;
            Type UMSType;
            
            // In ACT2016 - Localizer V2 returns the culture specific to the IED Configuration rather than the current user.  We must use the IEDConfiguration culture ! 
            // the languages ANSI or IEC are in fact cultures which define the terminology used in the Function list etc 

            // Test for the new Localizer  - assume the older one if the new one fails 
            try
            {
                // Any exception here, including a failed cast to the localizer interface, drops
                // silently to the UMS-based lookup; a successful lookup returns directly and skips
                // both fallbacks.
                localizer = (IIEDConfigurationLocalization)nso.Kernel.GetToolDescriptorInstance("Localizer");
                userLocalization = localizer.GetCurrentIEDConfigurationCulture((IPCMNavigatorStructureObject)GetParentIEDNso(nso));
                // Only this path can yield "IEC61850"; unknown terminology values map to "IEC".
                switch (userLocalization.Terminology)
                {
                    case Terminology.ANSI:
                        return "ANSI";
                    
                    case Terminology.IEC:
                        return "IEC";
                        
                    case Terminology.IEC61850:
                        return "IEC61850";
                        
                    default:
                        return "IEC";
                }
            }
            catch
            {
            	// old localizer::
            }
        	
            // The UMS tool is queried by reflection, so the code still runs against interface
            // assemblies that lack the newer methods.
            pCMUserManagement = (IPCMUserManagement)nso.Kernel.GetToolDescriptorInstance("UMS");
            UMSType = pCMUserManagement.GetType();

            // GetSymbolStandard preferes to be called without passing any 
            // parameteres as the currently selected nso if required can be obtained
            // from the kernel by the UMS tool. This way we ensure that tools behaviour
            // does not get compromised by the dependency to nso parameter.
            try
            {
                    // GetSymbolStandard wasno available before IT1516 V2.1 in DRAVEVIO.PCM.PCMInterfaces
                    if (null != UMSType.GetMethod("GetSymbolStandard"))
                    {
                        BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;
                        // The invoked method's result is converted with ToString; a null result
                        // throws here and is handled like a missing method.
                        standard = UMSType.InvokeMember("GetSymbolStandard", flags, null, pCMUserManagement, null).ToString();
                    }
                    else
                    {
                        usingDefaultValues = true;
                        // The message object is only constructed; control continues to the UseIEC
                        // fallback.
                        new PCMToolMessage("GetSymbolStandard() missing in DRAVEVIO.PCM.PCMInterfaces", Category.Error);
                    }
                 
            }
            catch
            {
                usingDefaultValues = true;
            }

            try
            {
                // Second fallback: a boolean from UseIEC maps false to "ANSI" and true to "IEC".
                if (usingDefaultValues)
                {
                    // UseIEC was added from project1516_V2.3
                    if (null != UMSType.GetMethod("UseIEC"))
                    {
                        BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance |
                                             BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod;
                        isIED_IEC = (bool)UMSType.InvokeMember("UseIEC", flags, null, pCMUserManagement, null);
                        if (!isIED_IEC)
                        {
                            standard = "ANSI";
                        }
                        else
                        {
                            standard = "IEC";
                        }
                    }
                    else
                    {
                        // Without UseIEC the default "IEC" is kept; the debug-category exception
                        // object is created only when the kernel's debug mode is on.
                        if (nso.Kernel.DebugModeEnabled)
                        {
                            new PCMToolException("UseIEC() missing in DRAVEVIO.PCM.PCMInterfaces\n", Category.Debug);
                        }
                    }
                }
            }
            catch
            {
 
            }
            
            return standard;
        }

        /// <summary>
        /// Overload for callers that pass a read/write flag; isWrite is ignored and the result
        /// depends only on the parameter name and the IED.
        /// </summary>
        public static string GetFunctionalConstraint(string parameterName, bool isWrite, IPCMNavigatorStructureObject nso)
        {
            return GetFunctionalConstraint(parameterName, nso);
        }


        /// <summary>
        /// Rules are checked in order and the first match wins, so a settings-group name returns
        /// "SE" even if it also has an entry in the override table.
        /// </summary>
        public static string GetFunctionalConstraint(string parameterName, IPCMNavigatorStructureObject nso)
        {
            // see ED2 part 4/1157 which define the functions to be used for parameters with blockingdays as per Table 15
            if (parameterName.Length > 5 && string.Compare((parameterName.Substring(parameterName.Length - 5, 4)), "_SG_", StringComparison.InvariantCultureIgnoreCase) == 0) 
            {
                // Reached when the four characters before the last one are "_SG_" in any case; for
                // "PTOC_SG_1" the substring starting at index 4 is "_SG_", giving "SE". Names of
                // five characters or fewer skip this test.
                return "SE";
            }

            string[] bits = parameterName.Split('.');

            // Always EX
            if (bits.Length == 4 && string.Compare(bits[3], "efd", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // For example "A.B.C.efd" returns "EX" before the override table or the templates
                // are consulted.
                return "EX";
            }

            // Check if we have overwritten FC
            if (_specialParameterFunctionalConstraints.ContainsKey(parameterName))
            {
                // Override entries are matched on the full parameter name, using the dictionary's
                // own key comparison.
                return _specialParameterFunctionalConstraints[parameterName];
            }

            // A Modbus register name ("0,0,44140,0,0,1,44140,1,44140") names no data attribute of the templates: a setting
            if (bits.Length == 1)
            {
                // A name without dots never reaches the template lookup, so the AD file is not
                // loaded for it.
                return "SP";
            }

            // Load is called with the IED's AD file path before GetFC resolves the dotted name
            // against the templates.
            DataTypeTemplates.Load(GetADFilePath(nso), nso);

            return DataTypeTemplates.GetFC(parameterName, nso);
        }


        #endregion
        #region Data parser functions
        /// <summary>
        /// functions to synchronize cds and scd data
        /// </summary>
        /// <param name="NavigatorStructureObject">Device nso</param>
        /// <returns>boolean value indicating whether the function is successful or not</returns>
        public bool SynchronizeFunctions(IPCMNavigatorStructureObject nso)
        {
            // Type names of instanced system functions; after reconciliation it holds the types
            // whose blocks are deleted.
            List<string> realFunctionTypes = new List<string>();
            // Type names of non-system function blocks plus related LNs; after reconciliation it
            // holds the types still to be instanced.
            List<string> unInstancedSystemRealFunctions = new List<string>();
            IFunctionBlock[] funcBlocks = null;
            IPCMConfigurationDataServer cds = null;
            IApplication[] apps = null;
            IApplication parentApp = null;
            IFunctionBlock addedFirstFunc = null;
            ICDSTypeSystem cdsSys = null;
            ITask parentTask = null;
            IProgramOrganizationalUnit parentProgramUnit = null;
            IFunctionBlockType uninstanceFs = null;
            string funcInstTypeName = string.Empty;
            // Fixed names used to find or create the task and POU that receive newly instanced
            // functions; the POU match ignores case.
            string tigerPOUName = "Tiger POU";
            string tigerTaskName = "Tiger task";
            bool funcSyncSuccess = false;

            try
            {
                // get device cds tool
                cds = nso.Kernel.GetServiceTool("ConfigurationDataServer") as IPCMConfigurationDataServer;
                // Applications are read once here; the function lists are re-read from the root
                // IED object per application.
                apps = cds.GetRootIEDObject(nso).Applications;

                // fill up lists with block names
                foreach (IApplication application in apps)
                {
                    funcBlocks = cds.GetRootIEDObject(nso).GetFunctions(application);
                    foreach (IFunctionBlock funcBlock in funcBlocks)
                    {
                        // Each type name is listed once: non-system blocks go to
                        // unInstancedSystemRealFunctions and system blocks to realFunctionTypes.
                        if (!funcBlock.GetTypeDescriptor().IsSystemFunction)
                        {
                            if (!unInstancedSystemRealFunctions.Contains(funcBlock.GetTypeDescriptor().InternalTypeName))
                            {
                                unInstancedSystemRealFunctions.Add(funcBlock.GetTypeDescriptor().InternalTypeName);
                            }
                        }
                        else
                        {
                            if (!realFunctionTypes.Contains(funcBlock.GetTypeDescriptor().InternalTypeName))
                            {
                                realFunctionTypes.Add(funcBlock.GetTypeDescriptor().InternalTypeName);
                            }
                        }
                    }
                }

                // Adds each LN whose mapped function is already listed, so an LN counts as present
                // when its function is.
                AddRelatedLNsToFBList(nso, ref unInstancedSystemRealFunctions);


                // remove the types that are present in both lists

                // compare function block instance nodes and hardware nodes delete function block nodes that conflicts with hardware nodes
                for (int i = realFunctionTypes.Count - 1; i >= 0; i-- )
                {
                    // Iterating backwards keeps the index valid while entries are removed; since
                    // each list holds a name once, a name found in both is dropped from both.
                    // Example: realFunctionTypes {A, B} and unInstanced {B, C} leave {A} and {C}.
                    funcInstTypeName = realFunctionTypes[i];
                    if (unInstancedSystemRealFunctions.Contains(funcInstTypeName))
                    {
                        unInstancedSystemRealFunctions.Remove(funcInstTypeName);
                        realFunctionTypes.Remove(funcInstTypeName);
                    }
                }
                // Hardware module types that share a name with a system function are kept off the
                // delete list.
                foreach (IHardwareModule hardware in cds.GetRootIEDObject(nso).Housing.HardwareModules)
                {
                    if(realFunctionTypes.Contains(hardware.GetTypeDescriptor().InternalTypeName))
                    {
                        realFunctionTypes.Remove(hardware.GetTypeDescriptor().InternalTypeName);
                    }
                }
                
				// instance "missing functions" that can be instanced 
                addedFirstFunc = null;
                // The type system supplies both the enum of function types and each type's
                // descriptor.
                cdsSys = cds.GetCDSTypeSystem(nso);
                // New functions always go into the first application; an empty application array
                // throws here and the method returns false.
                parentApp = apps[0];
                // A type from the enum is instanced only if it is still pending, is marked as a
                // system function and has at least one creation rule.
                foreach (EnumElement enumItem in cdsSys.TypeData.FunctionTypeEnums.Enums)
                {
                    uninstanceFs = cdsSys.LookupFBTypeDescriptor(enumItem.Id);
                    if (unInstancedSystemRealFunctions.Contains(uninstanceFs.InternalTypeName)
                        && uninstanceFs.IsSystemFunction && uninstanceFs.GetCreationRules().Length > 0)
                    {
                        parentTask = null;
                        parentProgramUnit = null;
                        foreach (ITask task in parentApp.Tasks)
                        {
                            // Only the first creation rule is used: the first task with an equal
                            // cycle time is reused, otherwise a new task with that cycle time is
                            // created.
                            if (task.CycleTimeMs.Equals(uninstanceFs.GetCreationRules()[0].CycleTimeMs))
                            {
                                parentTask = task;
                                break;
                            }
                        }
                        if (parentTask == null)
                        {
                            parentTask = parentApp.CreateTask(tigerTaskName);
                            parentTask.CycleTimeMs = uninstanceFs.GetCreationRules()[0].CycleTimeMs;
                        }

                        foreach (IProgramOrganizationalUnit pou in parentTask.POUs)
                        {
                            if (pou.Name.Equals(tigerPOUName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                parentProgramUnit = pou;
                                break;
                            }
                        }
                        if (parentProgramUnit == null)
                        {
                            parentProgramUnit = parentTask.CreatePOU(tigerPOUName);
                        }
                        // One block per matching type is created in the POU found or created
                        // above.
                        addedFirstFunc = parentProgramUnit.CreateFunctionBlock(uninstanceFs);
                        // The instance number comes from the first PID instance of the first
                        // creation rule.
                        addedFirstFunc.InstanceNumber = uninstanceFs.GetCreationRules()[0].GetPIDInstanceList()[0].InstanceNumber;
                    }
                }

                // delete "incompatible systemfunctions" from the device
                foreach (IApplication application in apps)
                {
                    // Function lists are fetched again so the scan sees the state after the
                    // additions.
                    funcBlocks = cds.GetRootIEDObject(nso).GetFunctions(application);
                    foreach (IFunctionBlock funcBlock in funcBlocks)
                    {
                        // Only system functions whose type remains in realFunctionTypes are
                        // removed from their POU.
                        if (funcBlock.GetTypeDescriptor().IsSystemFunction && realFunctionTypes.Contains(funcBlock.GetTypeDescriptor().InternalTypeName))
                        {
							// IT616 - remove the function from its parent POU
                            funcBlock.POU.RemoveFunctionBlock(funcBlock);
                        }
                    }
                    
                }
                
                // Needs to save the CDS if the functions are synchronized.
                // It is impossible to synchronize the functions and the project data add 
                // the fucntions but forgot to save the CDS. In these case, the function changes 
                // definitely will lost. Maybe, some crash happens while changing the project
                // data and current CDS data in memory are purged.
                if ((realFunctionTypes.Count > 0) || (unInstancedSystemRealFunctions.Count > 0))
                {
                    // The CDS is stored only when either list still has entries; the counts
                    // reflect leftover names, not whether a block was actually created or removed.
                    cds.Store(nso, null);
                }

                funcSyncSuccess = true;

            }
            catch (Exception)
            {
                // Any exception reports false; changes made before it are not stored by this
                // method.
                funcSyncSuccess = false;
            }

            // The modification time is recorded on both success and failure.
            RecordModificationTime(nso);

            return funcSyncSuccess;            
        }



        /// <summary>
        ///  Function to save the LN FD mappings into pds
        /// </summary>
        /// <param name="nso"></param>
        /// <param name="l_ln_fd_mappings"></param>
        public static void SaveLNFDMappingsToPDS(IPCMNavigatorStructureObject nso, Dictionary<string, string> l_ln_fd_mappings)
        {
            // Same table and property names as GetLNFDMappingsFromPDS reads; changing one side
            // breaks the round trip.
            const string propertyTable = "REF601OrderOptions";
            const string property = "LDFDMappings";

            const string delimiter = "~";
            const string delimiter2 = "@";

            // Serialised form is key@value~ per pair: {LN1: FD1, LN2: FD2} becomes
            // "LN1@FD1~LN2@FD2~". Keys and values must not contain '@' or '~' to read back intact.
            StringBuilder value = new StringBuilder();
            PropertySpec propertySpec = null;

            try
            {
                // Table and property are created on demand so the value can be set on the first
                // save.
                if (!nso.Dso.HasPropertyTable(propertyTable))
                {
                    nso.Dso.CreatePropertyTable(propertyTable);
                }

                if (!nso.Dso.HasProperty(property, propertyTable))
                {
                    propertySpec = new PropertySpec(property, typeof(String));
                    nso.Dso.GetPropertyTable(propertyTable).Properties.Add(propertySpec);
                }

                // A null dictionary writes an empty string, which later reads back as an empty
                // mapping without a new import from the file.
                if (l_ln_fd_mappings != null)
                {
                    foreach (KeyValuePair<string, string> pair in l_ln_fd_mappings)
                    {
                        value.Append(pair.Key);
                        value.Append(delimiter2);
                        value.Append(pair.Value);
                        value.Append(delimiter);
                    }
                }

                nso.Dso.SetPropertyValue(property, propertyTable, value.ToString());
            }
            catch
            {
                // Failures are reported as a warning and not rethrown, so callers cannot tell a
                // failed save from a successful one.
                new PCMToolMessage("Error occured while creating the LN FD Mapping property", Category.Warning);
            }
        }



        /// <summary>
        /// Function to fetch LN FD mappings from property stored in devcom
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetLNFDMappingsFromPDS(IPCMNavigatorStructureObject nso)
        {
            Dictionary<string, string> l_ln_fd_mappings = new Dictionary<string, string>();
            const string propertyTable = "REF601OrderOptions";
            const string property = "LDFDMappings";
            const string delimiter = "~";
            const string delimiter2 = "@";
            string[] concatenatedString = null;
            string[] keyValue = null;
                        
            try
            {
                // concatenatedString stays null only when the table or property is missing, and
                // that case triggers the file import below.
                if (nso.Dso.HasPropertyTable(propertyTable) && nso.Dso.HasProperty(property, propertyTable))
                {
                    // Splitting "LN1@FD1~" yields a trailing empty entry, which the blank check
                    // skips.
                    concatenatedString = nso.Dso.GetPropertyValue(property, propertyTable).ToString().Split(delimiter.ToCharArray());
                }

                if (concatenatedString != null)
                {
                    foreach (string pair in concatenatedString)
                    {
                        if (!(pair.Trim().Equals(String.Empty)))
                        {
                            // Only the first two '@'-separated parts are used; entries without '@'
                            // are ignored, and for a repeated key the first value wins.
                            keyValue = pair.Split(delimiter2.ToCharArray());
                            if (keyValue != null && keyValue.Length > 1)
                            {
                                if (!l_ln_fd_mappings.ContainsKey(keyValue[0]))
                                {
                                    l_ln_fd_mappings.Add(keyValue[0], keyValue[1]);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Pick the mappings from File and refresh the propertyvalue
                    FetchLNFDMappingsFromFile(nso);
                    // After the import writes the property, the recursive call reads it through
                    // the branch above; this existence check stops further recursion if the save
                    // did not create it.
                    if (nso.Dso.HasPropertyTable(propertyTable) && nso.Dso.HasProperty(property, propertyTable))
                    {
                        l_ln_fd_mappings = GetLNFDMappingsFromPDS(nso);
                    }
                }
            }
            catch
            {
                // Errors, including those rethrown by the file import, are reported as a warning
                // and the mappings read so far are returned.
                new PCMToolMessage("Error occured while fetching the LN FD Mappings from property", Category.Warning);
            }

            return l_ln_fd_mappings;
        }

        /// <summary>
        /// Function to get the LN and FD mappings based on Order options selection
        /// </summary>
        /// <param name="nso"></param>
        private static void FetchLNFDMappingsFromFile(IPCMNavigatorStructureObject nso)
        {
            XmlDocument xmlDoc = new XmlDocument();

            //xPath to fetch FD nodes from file
            string xPath = "/local:SCL/local:IED/local:Private[@type = 'tACT']/tACT:FBList/tACT:FB/tACT:LN";
            // Each selected LN element maps its Name attribute to the Fun attribute of its parent
            // FB element.
            string attrLNName = "Name";
            string attrFDName = "Fun";

            XmlNodeList xmlSelectedNodes = null;

            Dictionary<string, string> l_ln_fd_mappings = new Dictionary<string, string>();

            try
            {
                xmlDoc.Load(GetADFilePath(nso));
                xmlSelectedNodes = XMLHandler.GetXPathNodes(xmlDoc, xPath);
                if (xmlSelectedNodes != null)
                {
                    foreach (XmlNode node in xmlSelectedNodes)
                    {
                        // LNs with a missing or empty Name, a parent without Fun, or a Name
                        // already seen are skipped, so the first FB listing an LN decides its
                        // function.
                        if (node.Attributes[attrLNName] != null
                            && !node.Attributes[attrLNName].Value.Equals(String.Empty, StringComparison.InvariantCulture)
                            && node.ParentNode.Attributes[attrFDName] != null
                            && !l_ln_fd_mappings.ContainsKey(node.Attributes[attrLNName].Value))
                        {
                            l_ln_fd_mappings.Add(node.Attributes[attrLNName].Value, node.ParentNode.Attributes[attrFDName].Value);
                        }
                    }
                }
                // The property is written even when no nodes match, storing an empty string so
                // later reads use the stored value.
                SaveLNFDMappingsToPDS(nso, l_ln_fd_mappings);
            }
            catch
            {
                 new PCMToolMessage("Error occured while fetching the LN FD Mappings from file", Category.Error);
                // Unlike the other helpers this one rethrows after reporting, leaving the caller
                // to decide how to continue.
                throw;
            }
        }


        /// <summary>
        /// Method to add the related LN to the list of unsintanced nodes based on the FD - LN mapping retrieved from file
        /// </summary>
        /// <param name="nso"></param>
        public void AddRelatedLNsToFBList(IPCMNavigatorStructureObject nso, ref List<string> blockNames)
        {
            Dictionary<string, string> l_ln_fd_mappings = new Dictionary<string, string>();

            try
            {
                // Reads the stored mapping, importing it from the AD file on first use.
                l_ln_fd_mappings = GetLNFDMappingsFromPDS(nso);
                if (l_ln_fd_mappings == null || l_ln_fd_mappings.Count == 0)
                {
                    return;
                }

                foreach (KeyValuePair<string, string> pair in l_ln_fd_mappings)
                {
                    // Keys are LN names and values function names, as stored by
                    // FetchLNFDMappingsFromFile; a mapping LN1 to FD1 with FD1 in blockNames adds
                    // LN1 once.
                    if (!blockNames.Contains(pair.Key) && blockNames.Contains(pair.Value))
                    {
                        blockNames.Add(pair.Key);
                    }
                }
            }
            catch
            {
                // Errors are reported and swallowed; blockNames keeps any entries added before the
                // failure.
                new PCMToolMessage("Error occured when adding the related LNs to FB List", Category.Error);
            }
        }

        /// <summary>
        /// Gets the instance number of a function block
        /// </summary>
        /// <param name="fbName">FB name</param>
        /// <returns>returns instance number</returns>
        public static int GetFbInstNo(string fbName)
        {
            // Returns 1 for any name; fbName is not read.
            int instanceNo = 1;
            return instanceNo;
        }

        /// <summary>
        /// internal method to deduce instance number from fb names
        /// </summary>
        /// <param name="fbName">FB name</param>
        /// <returns>returns instance number</returns>
        private int GetFbInstanceNumber(string fbName)
        {
            int instanceNo = 1;

            try
            {
                int tempInt = 0;
                // Tests ever longer suffixes, starting with the last character, and stops at the
                // first that does not parse; the last positive value seen wins. Example "ABC12":
                // "2" gives 2, "12" gives 12, "C12" fails, result 12.
                for (int i = fbName.Length; i > 0; i--)
                {
                    // int.TryParse also fails on overflow, so a very long digit run stops the scan
                    // at the longest suffix that fits in an int.
                    if (false == int.TryParse(fbName.Substring(i - 1), out tempInt))
                    {
                        break;
                    }

                    // A zero suffix leaves the previous value, so "X0" returns 1; an empty name
                    // skips the loop and returns 1.
                    if (tempInt > 0)
                    {
                        instanceNo = tempInt;
                    }
                }
            }
            catch
            {
                // retrieve instance number fail, return default value
            }
            return instanceNo;
        }

        /// <summary>
        /// Record the modification time when function and signal is synchronized
        /// </summary>
        /// <param name="NavigatorStructureObject">IED NSO Object</param>
        /// <returns>true / false</returns>
        public static bool RecordModificationTime(object NavigatorStructureObject)
        {
            // The cast happens before the culture switch, so an invalid argument throws without
            // altering the thread culture.
            IPCMNavigatorStructureObject nso = (IPCMNavigatorStructureObject)NavigatorStructureObject;
            bool recordSuccess = false;
            IIED iedObject = null;
            IPCMConfigurationDataServer cdsTool = null;
            string currentPCMTime;
            CultureInfo curr = Thread.CurrentThread.CurrentCulture;
            // The timestamp text is produced under the invariant culture so the stored string has
            // the same form whatever the machine locale; the previous culture is restored after
            // the try/catch.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Record CDS object modification time for data synchronization
            try
            {
                cdsTool = (IPCMConfigurationDataServer)nso.Kernel.GetServiceTool("ConfigurationDataServer");
                iedObject = cdsTool.GetRootIEDObject(nso);
                currentPCMTime = iedObject.LastModification.ToString();

                // The property spec is created on first use before its value is set.
                if (!nso.Dso.HasProperty("LastModification"))
                {
                    nso.Dso.CreatePropertySpec(new PropertySpec("LastModification", typeof(string)));
                }

                nso.Dso.SetPropertyValue("LastModification", currentPCMTime);
                recordSuccess = true;
            }
            catch (Exception)
            {
                new PCMToolMessage(localizationResourceManager.GetString("canNotRetrieveLastModificationInfo"), Category.Error);
                recordSuccess = false;
            }

            // Restored on both paths, since the catch handles every Exception.
            Thread.CurrentThread.CurrentCulture = curr;

            return recordSuccess;
        }

        /// <summary>
        /// Get the list of mandatory FBs based on Composition code selected and Hardware
        /// </summary>
        /// <param name="nso"></param>
        /// <param name="fileLocation"></param>
        /// <returns></returns>
        public static string GetMandatoryFBNames(IPCMNavigatorStructureObject nso, string fileLocation)
        {
            string xpathFB = string.Empty;
            string mandatoryFBs = string.Empty;
            string fbName = string.Empty;
            List<string> moduleNames = new List<string>();
            List<string> fbNames = new List<string>();

            XmlNodeList moduleNodes = null;
            XmlDocument xmlDoc = new XmlDocument();
            // The file is loaded outside any try, so a missing or malformed file throws to the
            // caller.
            xmlDoc.Load(fileLocation);

            // Only MODULE elements whose name is in this composition-code-specific list contribute
            // blocks.
            moduleNames = GetCompositionCodeSpecificModules(nso, fileLocation);
            xpathFB = "//xml/MODULE";
            moduleNodes = xmlDoc.SelectNodes(xpathFB);
            foreach (XmlNode moduleNode in moduleNodes)
            {
                if (moduleNode.NodeType != XmlNodeType.Comment)
                {
                    if ((!string.IsNullOrEmpty(moduleNode.Attributes["name"].Value.ToString()))
                            && (moduleNames.Contains(moduleNode.Attributes["name"].Value.ToString())))
                    {
                        foreach (XmlNode childNode in moduleNode.ChildNodes)
                        {
							//Ignore comments in XML
                            if (childNode.NodeType != XmlNodeType.Comment)
                            {
                                if (string.Compare(childNode.Name, "fb", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // check for attributes
                                    if (childNode.Attributes["name"] != null && childNode.Attributes["mandatory"] != null)
                                    {
                                        // An fb child counts when it has both name and mandatory
                                        // attributes and mandatory equals "true" in any case;
                                        // names are collected once each in document order.
                                        if (string.Compare(childNode.Attributes["mandatory"].Value.ToString(), "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            fbName = childNode.Attributes["name"].Value.ToString();
                                            if (!string.IsNullOrEmpty(fbName) && !fbNames.Contains(fbName))
                                            {
                                                fbNames.Add(fbName);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                
            }

            foreach (string fbTypeName in fbNames)
            {
                // Names are joined with a leading comma that is then stripped: [A, B] gives ",A,B"
                // and then "A,B"; no mandatory blocks gives an empty string.
                mandatoryFBs = mandatoryFBs + "," + fbTypeName;
            }

            if (mandatoryFBs.StartsWith(","))
            {
                mandatoryFBs = mandatoryFBs.Remove(0, 1);
            }
            
            return mandatoryFBs;
        }

        /// <summary>
        /// Method to get the folder where AD file is present for IED
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        public static string GetADFileDirectory(IPCMNavigatorStructureObject nso)
        {
            // String to find pds property file and table
            string PROPERTY_TABLE = "REF601_CONF";

            
            string fileLocation = "";

            // All DSO properties below are read from the parent IED NSO.
            IPCMNavigatorStructureObject IEDNso = GetParentIEDNso(nso); // IT615 - embedded _SW now has an IED - at the moment
            IPropertyDescriptorBroker descriptorBroker = (IPropertyDescriptorBroker)IEDNso.PCMObjectType;
            if (descriptorBroker == null)
            {
                throw new ApplicationException("PCMObjectType needs to implement IPropertyDescriptorBroker");
            }

            IPropertyDescriptor descriptor = descriptorBroker.GetDescriptor();


            object IEDType;
            try
            {
                IEDType = null;
                if (IEDNso.Dso.HasProperty("IEDType"))
                {
                    IEDType = IEDNso.Dso.GetPropertyValue("IEDType");
                    string tigerType = IEDType.ToString();
                }
                else
                {
                    new PCMToolMessage("Could not find IEDType for " + IEDNso.Caption, Category.Error);
                }
            }
            catch (System.Exception e)
            {
                new PCMToolMessage("Getting IEDType for " + IEDNso.Caption + " failed. " + e.Message,  Category.Error);
            }


            // The revision starts as the descriptor's current version and is overridden in turn by
            // the ConPackRevision property and then by the order-code table.
            string ConnPackRevision = descriptor.CurrentVersion;
            object ConnPackRevisionObj;
            try
            {
                ConnPackRevisionObj = null;
                if (IEDNso.Dso.HasProperty("ConPackRevision"))
                {
                    ConnPackRevisionObj = IEDNso.Dso.GetPropertyValue("ConPackRevision");
                    ConnPackRevision = ConnPackRevisionObj.ToString();
                }
                else
                {
                    new PCMToolMessage("Could not find ConnPack version for " + IEDNso.Caption,  Category.Error);
                }
            }
            catch (System.Exception e)
            {
                new PCMToolMessage("Getting ConnPack version for " + IEDNso.Caption + " failed. " + e.Message, Category.Error);
            }

            // The build number of the version should be stripped off
            ConnPackRevision = descriptor.GetDataVersion(ConnPackRevision);

            OrderCodeVersionInfo orderCodeInfo;
            try
            {
                // If no table entry matches, GetOrderCodeVersionInfo returns null and reading
                // ConPack_Version throws, so the descriptor-derived revision is kept.
                orderCodeInfo = GetOrderCodeVersionInfo(IEDNso);
                ConnPackRevision = orderCodeInfo.ConPack_Version;
            }
            catch
            {
                // If no ordercode information exist use the descriptor information
            }



            char[] curDir = { Path.DirectorySeparatorChar };

            // Fetch the AD File Location from the PDS
            if (IEDNso.Dso.HasPropertyTable(PROPERTY_TABLE) &&
                IEDNso.Dso.HasProperty("ADFileLocation", PROPERTY_TABLE) &&
                IEDNso.Dso.GetPropertyValue("ADFileLocation", PROPERTY_TABLE) != null) 
            {
                // The stored path is kept only if its parent folder equals the revision: with
                // revision 2.2.1, a stored path ending in 2.2/x.xml is redirected to x.xml in the
                // current description directory.
                fileLocation = IEDNso.Dso.GetPropertyValue("ADFileLocation", PROPERTY_TABLE).ToString();
                // UpgradesControl Start
                // During "Upgrade All" the AD file will be copied to the new software_revision folder location.
                // This is not impacted during "Upgrade" or "Revert" and hence we need to recheck the file path before reassigning back the value

                string[] curDirArray = fileLocation.Split(curDir);

                // Length - 1 is the file name, length - 2 is the revision folder
                if (string.Compare(curDirArray[curDirArray.Length-2], ConnPackRevision, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    // Attempt to determine the new location where the AD file would have been copied to
                    fileLocation = Path.Combine(GetDescriptionFileDirectory(nso), Path.GetFileName(fileLocation));
                }
                
                // UpgradesControl End
            }
            else
            {
                // Without a stored path, the default AD file name is placed in the description
                // directory.
                fileLocation = Path.Combine(GetDescriptionFileDirectory(nso), AD_FILE_PATH);   
            }

            string dirName = Path.GetDirectoryName(fileLocation);

            //IT606 - ConnPack modified for revision control - OrderCode - revision

            OrderCodeVersionInfo orderCodeVersionInfo = GetOrderCodeVersionInfo(nso);
            // When the order code resolves to a table entry, the folder returned comes from one of
            // the two branches below.
            if (orderCodeVersionInfo != null)
            {

                dirName = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), orderCodeVersionInfo.ConPack_Version), Path.GetFileName(fileLocation));

                // If the AD file is absent, the folder for imported files is built from
                // PCMDataLocation, "FIConPackImportedCID", the IED type (defaulting to the literal
                // below), "Application Designs" and the table's ConPack_Version.
                if (!File.Exists(fileLocation))
                {
                    string tigerType = "RE_601";
                    if (IEDNso.Dso.HasProperty("IEDType"))
                    {
                        tigerType = IEDNso.Dso.GetPropertyValue("IEDType").ToString();
                    }
                    dirName = Path.Combine(Path.Combine(Path.Combine(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), tigerType), "Application Designs"), orderCodeVersionInfo.ConPack_Version);

                } 
                else 
                {
                    dirName = Path.GetDirectoryName(fileLocation);
                }
            }

            // Returns a directory path, not the AD file path itself.
            return dirName;
        }

        /// <summary>
        /// Derives the order-code version from the parent IED's OrderCode property and caches it in
        /// the static OrderCodeVersion for later calls.
        /// </summary>
        public static string GetOrderCodeVersion(IPCMNavigatorStructureObject nso)
        {
            IPCMNavigatorStructureObject IEDNso = GetParentIEDNso(nso);

            string orderCodeVersion = "";
            //The IED SW NSO has the Property bag and the the "OrderCode" property. The "OrderCode" has the info "RE_610-20F33..." from the CCD file.
            try
            {
                object orderCodeObj = null;
                if (IEDNso.Dso.HasProperty("OrderCode"))
                {
                    orderCodeObj = IEDNso.Dso.GetPropertyValue("OrderCode");
                    orderCodeVersion = orderCodeObj.ToString();

                    // Only a 16-character code is trimmed, keeping the characters at indexes 14
                    // and 15; a code of any other length is returned whole and not cached.
                    if (orderCodeVersion.Length == 16)
                    {
                        char front = orderCodeVersion[14];
                        orderCodeVersion = front + orderCodeVersion[15].ToString(); // "2" + "0"
                        OrderCodeVersion = orderCodeVersion;
                    }
                }

                // When the property is missing or empty, the last cached version is used; this
                // cache is shared across all IEDs.
                if (orderCodeVersion == "")
                {
                    orderCodeVersion = OrderCodeVersion; 
                }
                
            }
            catch (System.Exception)
            {
                new PCMToolMessage("Getting OrderCode for " + IEDNso.Caption + " failed. ", Category.Error);
            }

            return orderCodeVersion;
        }

        /// <summary>
        /// a function to fetch order code version info 
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        public static OrderCodeVersionInfo GetOrderCodeVersionInfo(IPCMNavigatorStructureObject nso, string t_orderCodeVersion)
        {
            // The static table is built here only if it is null or empty, so a table built earlier
            // for another IED type is reused.
            if (OrderCodeVersions == null || OrderCodeVersions.Count == 0) 
            {
                OrderCodeVersions = GetOrderCodeVersionsInfoTable(nso);
            }

            foreach (OrderCodeVersionInfo ocvi in OrderCodeVersions)
            {
                // The first entry with an equal OrderCode_Version is returned; later entries with
                // the same code, such as the second "NH" row, are never reached.
                if (ocvi.OrderCode_Version == t_orderCodeVersion)
                {
                    return ocvi;
                }
            }

            return null;
        }
        /// <summary>
        /// a function to fetch order code version info 
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        public static OrderCodeVersionInfo GetOrderCodeVersionInfo(IPCMNavigatorStructureObject nso)
        {
            string orderCode = GetOrderCodeVersion(nso);

            // Unlike the overload above, this rebuilds the static table on every call, so it
            // reflects the current IED's type.
            OrderCodeVersions = GetOrderCodeVersionsInfoTable(nso);

            foreach (OrderCodeVersionInfo ocvi in OrderCodeVersions)
            {
                if (ocvi.OrderCode_Version == orderCode)
                {
                    return ocvi;
                }
            }

            return null;
        }
        /// <summary>
        /// Function to read the Ordering code version info table
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        private static List<OrderCodeVersionInfo> GetOrderCodeVersionsInfoTable(IPCMNavigatorStructureObject nso)
        {
            // The list is built from the parent IED's IEDType; an unrecognised or missing IEDType
            // yields an empty list, so lookups return null.
            IPCMNavigatorStructureObject IEDNso = GetParentIEDNso(nso);

            object tableName = null;
            try
            {
                // A fresh list replaces the shared static table before it is filled.
                OrderCodeVersions = new List<OrderCodeVersionInfo>();

                if (OrderCodeVersions.Count == 0)
                {
                    if (IEDNso.Dso.HasProperty("IEDType"))
                    {
                        if (IEDNso.Dso.GetPropertyValue("IEDType").ToString() == "REF601")
                        {
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("XF", "2.1", "1.0", "IEC"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("XG", "2.2", "1.0", "IEC"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("XG", "2.2", "1.0", "CEI"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("NH", "2.2.1", "1.0", "IEC"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("NH", "2.2.1", "1.0", "CEI"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("BH", "2.2.1", "1.0", "ANSI"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("NH", "2.2.1", "1.0", "CN"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("NI", "2.2.2", "1.0", "IEC"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("BI", "2.2.2", "1.0", "IEC"));
                        }
                        else if (IEDNso.Dso.GetPropertyValue("IEDType").ToString() == "REJ601")
                        {
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("XF", "2.1", "1.0", "IEC"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("XG", "2.2", "1.0", "IEC"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("NH", "2.2.1", "1.0", "IEC"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("NH", "2.2.1", "1.0", "CEI"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("BH", "2.2.1", "1.0", "IEC"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("NI", "2.2.2", "1.0", "IEC"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("BI", "2.2.2", "1.0", "IEC"));
                        }
                        else if (IEDNso.Dso.GetPropertyValue("IEDType").ToString() == "REM601")
                        {
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("NH", "2.2.1", "1.0", "IEC"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("NH", "2.2.1", "1.0", "CEI"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("BH", "2.2.1", "1.0", "ANSI"));
                            OrderCodeVersions.Add(new OrderCodeVersionInfo("NH", "2.2.1", "1.0", "CN"));
                        }
                    }
                }
                

                tableName = OrderCodeVersions;
                
            }
            catch (System.Exception e)
            {
                new PCMToolMessage("Getting OrderCodeVersionInfo for " + IEDNso.Caption + " failed. " + e.Message, Category.Error);
            }

            // If an exception occurs, tableName stays null and null is returned after the error
            // message, while OrderCodeVersions keeps the partly filled list.
            return (List<OrderCodeVersionInfo>)tableName;
        }
        #endregion Data parser functions
    }
}
