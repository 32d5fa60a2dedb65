/*
 * Supplies part of the REM601 object type: factories for configuration dispatchers, cleanup of
 * menu XML, and regrouping of parameter menus into setting-group folders. FixMultipleMenus merges
 * sibling Menu elements that have equal id and name three levels below the document, and
 * RecursiveMenuFixer repeats the merge deeper down. FixMultipleMenus then wraps the multi-child
 * Menu of each FUNCTION object in an extra Menu carrying the function Node's id and name. For
 * setting groups, AddSettingGroupParameterMenus gets the native names of the function's
 * setting-group parameters from GetSettingGroupParameterNames, which reads and fills the per-IED
 * caches, and then has AddChildSGMenus rebuild the menu tree around those names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Resources;
using System.Globalization;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.COUGAR.CommonFunctions;
using DRAVEVIO.PCM.ObjectTypes;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.COUGAR.ConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.COUGAR.EventDispatcher;
using CD = DRAVEVIO.PCM.COUGAR.CDSDispatcher;
using PC = DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using SCLB = DRAVEVIO.PCM.COUGAR.SCLDispatcher;
using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using System.ComponentModel;
using DRAVEVIO.PCM.PCMInterfaces.Data;
using Path=System.IO.Path;
using System.Drawing.Printing;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
    /// <summary>
    /// Summary description for REM601.
    /// </summary>
    internal partial class REM601ObjectType : IPCMCDSDispatcherBroker, IPCMCDSTypeDataBroker, IPCMParameterDispatcherBrokerWithIedNso, IPCMParameterTypeDataBroker, IPCMParameterTypeDataInterfaceVersionBroker, IPCMParameterDispatcherInterfaceVersionBroker, IPCMParameterForCommunicationBroker, IPCMGetLanguageMappedParameterDataBroker, IPCMSCLHandler, ISCLTypeDataBroker, ISCLDispatcherBroker, IPCMMenuForCommunicationBroker, IPCMStructureHooks, IPCMDocumentViewer, IPropertyDescriptorBroker, IPCMObjectType_v4, IPCMObjectType_v3, IPCMObjectType_v2, IPCMProjectExplorerControl_v2, IPCMProjectExplorerControl, IPCMObjectType, IPCMConfigurationWizardBroker, IPCMCommunicationMode_v2, IPCMIedOnlineHelp, IPCMLocalization_v3, IPCMLocalization_v2, IPCMLocalization, IDisposable, IPCMIEDConnectionStatus, IPCMTemplateBroker, IPCMEventListDispatcherBroker, IPCMEVTCapabilityBroker, IPCMTransactionDispatcherBroker, IPCMSignalMonitoringDispatcherBroker, DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability.IPCMSMTCapabilityBroker, DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker_V2, DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcherBroker, IPCMProjectHooks
    {
        #region Members
        /// <summary>
        /// Number of setting groups the menu rebuild creates for each setting-group parameter.
        /// AddChildSGMenus links group 1 to the listed name and every later group to the next name
        /// in the list, so any value above 2 would give the extra groups the same name as group 2.
        /// </summary>
        private const int SETTINGGROUPCOUNT = 2;
        /// <summary>
        /// Counters named after the loading and menu-building stages, all starting at zero.
        /// </summary>
        private long fileReadTime = 0;
        private long extraMenuBuilding = 0;
        private long parameterTypeDataReading = 0;
        private long menuTypeDataReading = 0;
        private long parameterReaderReading = 0;
        private long menubuilder = 0;
        private long parameterLooperCount = 0;
        private long parameterInnerLooperCount = 0;
        private long menuLooperCount = 0;
        private long menuInnerLooperCount = 0;
        /// <summary>
        /// This set is seeded with CostReductionConstants.GetCurrentCycleCount when the instance is
        /// constructed, because field initialisers run at that point; it does not start at zero.
        /// </summary>
        private long _fileReadTime = CommonFunctions.Constants.CostReductionConstants.GetCurrentCycleCount;
		private long _extraMenuBuilding = CommonFunctions.Constants.CostReductionConstants.GetCurrentCycleCount;
		private long _parameterTypeDataReading = CommonFunctions.Constants.CostReductionConstants.GetCurrentCycleCount;
		private long _menuTypeDataReading = CommonFunctions.Constants.CostReductionConstants.GetCurrentCycleCount;
		private long _parameterReaderReading = CommonFunctions.Constants.CostReductionConstants.GetCurrentCycleCount;
		private long _menubuilder = CommonFunctions.Constants.CostReductionConstants.GetCurrentCycleCount;
		private long _parameterLooperCount = CommonFunctions.Constants.CostReductionConstants.GetCurrentCycleCount;
		private long _parameterInnerLooperCount = CommonFunctions.Constants.CostReductionConstants.GetCurrentCycleCount;
		private long _menuLooperCount = CommonFunctions.Constants.CostReductionConstants.GetCurrentCycleCount;
		private long _menuInnerLooperCount = CommonFunctions.Constants.CostReductionConstants.GetCurrentCycleCount;

		private long init;
		private long fileTest;


        string xReaderLNParameters = "";
        IParameterDataServer _pds = null;
        IPCMKernel _kernel = null;
        PropertyHandler propertyHandler = null;
        /// <summary>
        /// Keys of the five data servers this object type works with.
        /// </summary>
        string[] _dataServers = new string[] { CommonFunctions.Constants.ICD_TEMPLATE_DATASERVER_KEY, CommonFunctions.Constants.HELP_DATASERVER_KEY, CommonFunctions.Constants.TOOL_DATASERVER_KEY, CommonFunctions.Constants.PARAMETER_DATASERVER_KEY, CommonFunctions.Constants.DOCUMENTREPOSITORY_DATASERVER_KEY };
        string[] _objectTools = new string[] { "" };
        /// <summary>
        /// The COUGAR folder is the only accepted parent listed by name.
        /// </summary>
        string[] _getAcceptedParentsByName = new string[] { CommonFunctions.Constants.COUGAR_FOLDER };
        IPCMNavigatorStructureObject _iedNso = null;
        bool _configuarionFinished = false;
        protected internal PCMConfigurationWizard.PCMConfigurationWizard _configWizard = null;
        protected internal ConfigurationWizard.ConfigurationWizard _objWizard = null;
        IPCMNavigatorStructureObject activeWizNso = null;
        bool _isFinishClick = false;
        CommunicationHelper commhelper = null;
        System.Windows.Forms.Form frmTimeSyncStatus = null;
        EventDispatcher.EventDispatcher _objectEVT1;
        const string ApplicationDesignsPath = "Application Designs";
        const string ADResPath = "ad";
        #endregion

		#region IPCMCDSDispatcherBroker Members

		/// <summary>
		/// Returns a new CDSDispatcher on every call and does not use the navigator object, so each
		/// caller gets its own dispatcher.
		/// </summary>
		public IPCMConfigurationDispatcher GetPCMConfigurationDispatcher(IPCMNavigatorStructureObject nso)
        {
            return new CD.CDSDispatcher();
        }

        #endregion

        #region IPCMCDSTypeDataBroker Members

        /// <summary>
        /// Like the configuration dispatcher, a new CDSTypeDataDispatcher_v3 is created on each
        /// call, whatever nso is passed.
        /// </summary>
        public IPCMCDSTypeData GetCDSTypeData(IPCMNavigatorStructureObject nso)
        {
            return new CD.CDSTypeDataDispatcher_v3();
        }

        #endregion

        #region Help methods
        /// <summary>
        /// Thin wrapper, so the rest of the class resolves description file directories through
        /// ConPackUtilities using the same navigator object.
        /// </summary>
        private string GetDescriptionFileDirectory(IPCMNavigatorStructureObject nso)
        {
            return ConPackUtilities.ConPackUtilities.GetDescriptionFileDirectory(nso);
        } 
        #endregion

        #region Menu Fixing methods
        private void FixMultipleMenus(ref System.Xml.XmlDocument xmlDocument)
        {
            // Structural edits are queued in these maps and applied only after the loops, because
            // removing or moving nodes while their ChildNodes lists are being enumerated would
            // disturb the enumeration. pointersToDelete maps a parent to the duplicate menus to
            // remove, and pointersToAdd maps a surviving menu to the children it should receive.
            Dictionary<XmlNode, List<XmlNode>> pointersToDelete = new Dictionary<XmlNode, List<XmlNode>>();
            Dictionary<XmlNode, List<XmlNode>> pointersToAdd = new Dictionary<XmlNode, List<XmlNode>>();
            // Menus already chosen for deletion; a menu in this list can neither absorb another
            // menu nor be absorbed again.
            List<XmlNode> alreadyAddedMenus = new List<XmlNode>();
            // Only the third level below the document is scanned here: a document child, one of
            // its children, then that node's children. Deeper levels are handled by
            // RecursiveMenuFixer.
            foreach (XmlNode xmlNode in xmlDocument.ChildNodes)
            {
                foreach (XmlNode subNode in xmlNode.ChildNodes)
                {
                    foreach (XmlNode secondLevelNode in subNode.ChildNodes)
                    {
                        if (string.Compare(secondLevelNode.LocalName, "Menu", true, CultureInfo.InvariantCulture) == 0)
                        {
                            foreach (XmlNode sibling in secondLevelNode.ParentNode.ChildNodes)
                            {
                                // A sibling matches when it is a different Menu element with the
                                // same id and name values, compared case-sensitively. Every Menu
                                // sibling compared must carry both attributes: a missing one makes
                                // the indexer return null, and the Value access then throws
                                // outside any catch. Example: for A(id=1,name=X) and
                                // B(id=1,name=X) under one parent, visiting A queues B's children
                                // for A and marks B, and B is then skipped as a target because it
                                // is marked.
                                if (sibling != secondLevelNode && !alreadyAddedMenus.Contains(sibling) && !alreadyAddedMenus.Contains(secondLevelNode) && string.Compare(sibling.LocalName, "Menu", true, CultureInfo.InvariantCulture) == 0 && sibling.Attributes["id"].Value == secondLevelNode.Attributes["id"].Value && sibling.Attributes["name"].Value == secondLevelNode.Attributes["name"].Value)
                                {
                                    foreach (XmlNode item in sibling.ChildNodes)
                                    {
                                        if (pointersToAdd.ContainsKey(secondLevelNode))
                                        {
                                            pointersToAdd[secondLevelNode].Add(item);
                                        }
                                        else
                                        {
                                            pointersToAdd.Add(secondLevelNode, new List<XmlNode>());
                                            pointersToAdd[secondLevelNode].Add(item);
                                        }

                                    }
                                    // A sibling that has itself become a merge target is not
                                    // deleted; any other match is marked and queued for removal
                                    // from the shared parent.
                                    if (!pointersToAdd.ContainsKey(sibling))
                                    {
                                        alreadyAddedMenus.Add(sibling);
                                        if (pointersToDelete.ContainsKey(secondLevelNode.ParentNode))
                                        {
                                            pointersToDelete[secondLevelNode.ParentNode].Add(sibling);
                                        }
                                        else
                                        {
                                            pointersToDelete.Add(secondLevelNode.ParentNode, new List<XmlNode>());
                                            pointersToDelete[secondLevelNode.ParentNode].Add(sibling);
                                        }
                                    }
                                }
                                // Nested menus are merged at once, in the current tree, before any
                                // move queued at this level is applied.
                                if (secondLevelNode.HasChildNodes)
                                {
                                    RecursiveMenuFixer(secondLevelNode);
                                }
                            }
                        }
                    }
                }
            }

            // Deletions run first and detach the duplicates; their children stay attached to the
            // detached nodes until the next loop.
            foreach (XmlNode parentobj in pointersToDelete.Keys)
            {
                foreach (XmlNode child in pointersToDelete[parentobj])
                {
                    parentobj.RemoveChild(child);
                }
            }
            // AppendChild moves each queued child out of its detached duplicate and onto the end
            // of the surviving menu. The survivor keeps its own children first, followed by those
            // of each duplicate in the order they were found.
            foreach (XmlNode parentobj in pointersToAdd.Keys)
            {
                foreach (XmlNode child in pointersToAdd[parentobj])
                {
                    parentobj.AppendChild(child);
                }
            }
            // The list is reused by the wrapping pass below to hold the children being moved.
            alreadyAddedMenus.Clear();

            // Add extra Menu layer to collected menu
            List<XmlNode> menusToMove = new List<XmlNode>();
            // menuID and menuName hold the id and name of the most recent Node element seen; they
            // are declared outside the loops and so keep their values from one object to the next.
            string menuID = "";
            string menuName = "";
            XmlNode parentMenu = null;
            // Any exception in the wrapping pass is caught below; changes made before it stay in
            // the document.
            try
            {
                foreach (XmlNode xmlNode in xmlDocument.ChildNodes)
                {
                    foreach (XmlNode subNode in xmlNode.ChildNodes)
                    {
                        // The prefix and local-name checks here are case-sensitive, unlike the
                        // LocalName comparisons elsewhere, which ignore case. Only commonSA:Object
                        // elements whose type attribute equals FUNCTION, in any case, are
                        // processed, and each of these must have a type attribute.
                        if (subNode.Prefix.Equals("commonSA") && subNode.LocalName.Equals("Object") && subNode.NodeType != XmlNodeType.EndElement)
                        {
                            if (string.Compare(subNode.Attributes["type"].Value, "FUNCTION", true, CultureInfo.InvariantCulture) == 0)
                            {
                                foreach (XmlNode functionNode in subNode.ChildNodes)
                                {
                                    if (string.Compare(functionNode.LocalName, "Node", true, CultureInfo.InvariantCulture) == 0)
                                    {
                                        menuID = functionNode.Attributes["id"].Value;
                                        menuName = functionNode.Attributes["name"].Value;
                                    }
                                    // A Menu with two or more child nodes is wrapped, and that
                                    // count includes any text or comment children. Example: Node
                                    // id="F1" name="Func" followed by a Menu holding M1 and M2
                                    // becomes Menu > Menu(id=F1, name=Func) > M1, M2.
                                    if (string.Compare(functionNode.LocalName, "Menu", true, CultureInfo.InvariantCulture) == 0 && functionNode.HasChildNodes && functionNode.ChildNodes.Count > 1)
                                    {
                                        parentMenu = functionNode;
                                        // All children are collected before any removal, so this
                                        // enumeration runs over an unchanged list.
                                        foreach (XmlNode childMenu in functionNode.ChildNodes)
                                        {
                                            menusToMove.Add(childMenu);
                                            alreadyAddedMenus.Add(childMenu);
                                        }
                                        // Unless an earlier Node supplied both an id and a name,
                                        // nothing is moved and the collected lists are only
                                        // cleared.
                                        if (parentMenu != null && !string.IsNullOrEmpty(menuID) && !string.IsNullOrEmpty(menuName))
                                        {
                                            foreach (XmlNode node in alreadyAddedMenus)
                                            {
                                                node.ParentNode.RemoveChild(node);
                                            }
                                            // The wrapper reuses the outer Menu's prefix and
                                            // namespace, so it serialises as the same kind of
                                            // element.
                                            XmlElement menuXmlElement = xmlDocument.CreateElement(parentMenu.Prefix, "Menu", parentMenu.NamespaceURI);
                                            XmlAttribute idAttribute = xmlDocument.CreateAttribute("id");
                                            idAttribute.Value = menuID;
                                            XmlAttribute nameAttribute = xmlDocument.CreateAttribute("name");
                                            nameAttribute.Value = menuName;
                                            menuXmlElement.Attributes.Append(idAttribute);
                                            menuXmlElement.Attributes.Append(nameAttribute);
                                            foreach (XmlNode childMenu in menusToMove)
                                            {
                                                menuXmlElement.AppendChild(childMenu);
                                            }
                                            parentMenu.AppendChild(menuXmlElement);
                                        }
                                        menusToMove.Clear();
                                        alreadyAddedMenus.Clear();
                                        // Leaves this FUNCTION object's children after the first
                                        // qualifying Menu, which also stops enumerating a child
                                        // list that was just changed; a later Menu in the same
                                        // object is not wrapped.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is reported by constructing a PCMToolMessage in the SystemError
                // category, and the method then returns normally.
                PCMToolMessage ptm = new PCMToolMessage("Adding extra menu layer failed! " + ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.SystemError, "");
            }
            // End add extra menu layer
        }

        /// <summary>
        /// Recursive method
        /// </summary>
        private void RecursiveMenuFixer(XmlNode newParentNode)
        {
            // Applies the same duplicate-menu merge to the children of newParentNode, then
            // recurses two levels down. Unlike the top-level pass, a menu already marked for
            // deletion can still be paired as the absorbing side; those reverse pairings are
            // dropped when the moves are applied.
            Dictionary<XmlNode, List<XmlNode>> pointersToDelete = new Dictionary<XmlNode, List<XmlNode>>();
            Dictionary<XmlNode, List<XmlNode>> pointersToAdd = new Dictionary<XmlNode, List<XmlNode>>();
            List<XmlNode> alreadyAddedMenus = new List<XmlNode>();
            foreach (XmlNode subMenu in newParentNode.ChildNodes)
            {
                if (string.Compare(subMenu.LocalName, "Menu", true, CultureInfo.InvariantCulture) == 0)
                {
                    foreach (XmlNode sibling in newParentNode.ChildNodes)
                    {
                        // Example with three equal siblings A, B and C: visiting A queues the
                        // children of B and C for A and marks B and C. Visiting B finds A unmarked
                        // and queues A's children for B, but A is already a target and so is not
                        // marked; C behaves the same way. At the end B and C are removed, and only
                        // A's queue is applied because B and C are marked.
                        if (sibling != subMenu && !alreadyAddedMenus.Contains(sibling) && string.Compare(sibling.LocalName, "Menu", true, CultureInfo.InvariantCulture) == 0 && sibling.Attributes["id"].Value == subMenu.Attributes["id"].Value && sibling.Attributes["name"].Value == subMenu.Attributes["name"].Value)
                        {
                            foreach (XmlNode item in sibling.ChildNodes)
                            {
                                if (pointersToAdd.ContainsKey(subMenu))
                                {
                                    pointersToAdd[subMenu].Add(item);
                                }
                                else
                                {
                                    pointersToAdd.Add(subMenu, new List<XmlNode>());
                                    pointersToAdd[subMenu].Add(item);
                                }

                            }
                            // A menu that has become a target is never deleted, which is what
                            // keeps A in place in the example above.
                            if (!pointersToAdd.ContainsKey(sibling))
                            {
                                alreadyAddedMenus.Add(sibling);
                                if (pointersToDelete.ContainsKey(newParentNode))
                                {
                                    pointersToDelete[newParentNode].Add(sibling);
                                }
                                else
                                {
                                    pointersToDelete.Add(newParentNode, new List<XmlNode>());
                                    pointersToDelete[newParentNode].Add(sibling);
                                }
                            }
                        }
                    }
                }
                // Recursion is skipped for menus marked for deletion. It runs on each grandchild
                // of newParentNode rather than on subMenu, so the next call merges the children of
                // those grandchildren. Any child that has children is descended into, whether or
                // not it is a Menu.
                if (subMenu.HasChildNodes && !alreadyAddedMenus.Contains(subMenu))
                {
                    // Start over Recursion
                    foreach (XmlNode childNodeExtra in subMenu.ChildNodes)
                    {
                        RecursiveMenuFixer(childNodeExtra);
                    }

                }
            }
            // Removal runs before appending, as in FixMultipleMenus, so queued children are taken
            // from detached duplicates.
            foreach (XmlNode parentobj in pointersToDelete.Keys)
            {
                foreach (XmlNode child in pointersToDelete[parentobj])
                {
                    parentobj.RemoveChild(child);
                }
            }
            foreach (XmlNode parentobj in pointersToAdd.Keys)
            {
                // Skips the queues of menus that were deleted, discarding the reverse pairings
                // described above.
                if (!alreadyAddedMenus.Contains(parentobj))
                {
                    foreach (XmlNode child in pointersToAdd[parentobj])
                    {
                        parentobj.AppendChild(child);
                    }
                }

            }
        }
        #endregion

        #region Setting Groups Helpers
        /// <summary>
        /// Rebuilds a parameter menu so the function's setting-group parameters appear in per-group
        /// folders. The names come from the parameters cached for the IED identified by IEDNsoGuid.
        /// The top menu returned is a new PST.ParameterMenu, while leaf menus that are not
        /// setting-group entries are reused as they are.
        /// </summary>
        private IParameterMenu AddSettingGroupParameterMenus(IParameterMenu menu, IPCMNavigatorStructureObject nso, string funcID, string revID, Guid IEDNsoGuid)
        {
            List<string> setDownNames = GetSettingGroupParameterNames(funcID, revID, nso, IEDNsoGuid);
            //Get default menus
            IParameterMenu parameterMenu;
            parameterMenu = AddChildSGMenus(menu, setDownNames);
            return parameterMenu;
        }

        private List<string> GetSettingGroupParameterNames(string funcID, string revID, IPCMNavigatorStructureObject nso, Guid IEDNsoGuid)
        {
            // The list is returned on every path. It is empty when no setting-group parameter is
            // found or when the lookup fails before the first match.
            List<string> result = new List<string>();

            string target = "";

            // Registers the navigator object under its IED with a false flag before the lookup, so
            // the map has an entry even when no setting-group parameter turns up; errors in this
            // step are ignored.
            try
            {
                if (!nsosWithSGs.ContainsKey(IEDNsoGuid))
                {
                    nsosWithSGs.Add(IEDNsoGuid, new Dictionary<Guid, bool>());
                }
                if (!nsosWithSGs[IEDNsoGuid].ContainsKey(nso.GuidValue))
                {
                    nsosWithSGs[IEDNsoGuid].Add(nso.GuidValue, false);
                }
            }
            catch { }

            try
            {
                // If the object has no FunctionID property, target keeps its initial value and the
                // cache lookup uses that value.
                if (nso.Dso.HasProperty("FunctionID"))
                    target = (string)nso.Dso.GetPropertyValue("FunctionID");

                // GetParameters is called only when nothing is cached yet for this IED and
                // function. The check is repeated afterwards because the call may still leave no
                // entry.
                if (!collectedParameters.ContainsKey(IEDNsoGuid) || !collectedParameters[IEDNsoGuid].ContainsKey(target))
                    GetParameters(nso);
                if (collectedParameters.ContainsKey(IEDNsoGuid) && collectedParameters[IEDNsoGuid].ContainsKey(target))
                {
                    string description = "";
                    foreach (var param in collectedParameters[IEDNsoGuid][target])
                    {
                        // The cast requires each parameter to implement IParameterTypeData_v11; a
                        // parameter that does not throws, and the outer catch returns the names
                        // collected so far. Names are added in the order of the cached collection,
                        // and AddChildSGMenus depends on that order.
                        if (((IParameterTypeData_v11)param).Category == ParameterFunction.SettingGroupSettings)
                        {
                            description = "";
                            description = param.NativeName;
                            result.Add(description);

                            try
                            {
                                if (!nsosWithSGs.ContainsKey(IEDNsoGuid))
                                {
                                    nsosWithSGs.Add(IEDNsoGuid, new Dictionary<Guid, bool>());
                                }
                                // The flag becomes true once a setting-group parameter is found
                                // for this navigator object.
                                if (!nsosWithSGs[IEDNsoGuid].ContainsKey(nso.GuidValue))
                                {
                                    nsosWithSGs[IEDNsoGuid].Add(nso.GuidValue, true);
                                }
                                else
                                {
                                    nsosWithSGs[IEDNsoGuid][nso.GuidValue] = true;
                                }
                            }
                            catch { }
                        }
                    }

                    return result;
                }
                else
                {
                    PCMToolMessage ptm = new PCMToolMessage("Could not find parameters for wanted nso: " + nso.Caption + " with FunctionID: " + target, DRAVEVIO.PCM.Utility.Logging.Category.SystemError);
                    // This throw is caught by the catch below in the same method, so it never
                    // reaches the caller. The not-found case logs this message, the
                    // invalidProperties message and a second not-found message, then returns the
                    // empty list.
                    throw new Exception("Could not find parameters for wanted nso: " + nso.Caption);
                }
            }
            catch
            {
                // The message text comes from the resource key invalidProperties.
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(resourceManager.GetString("invalidProperties"), DRAVEVIO.PCM.Utility.Logging.Category.Error);
            }
            // Reached only after the catch block has run, because the success path returns
            // earlier.
            PCMToolMessage ptmException = new PCMToolMessage("Could not find parameters for wanted nso: " + nso.Caption + " with FunctionID: " + target, DRAVEVIO.PCM.Utility.Logging.Category.SystemError);
            return result;
        }

        /// <summary>
        /// Copies menu into a new ParameterMenu. A sub-menu linked to a setting-group name is
        /// replaced by one copy per group, and each copy is placed in a "Setting group N" folder.
        /// Folders are built recursively, so group folders appear at every level that holds
        /// setting-group parameters.
        /// </summary>
        private IParameterMenu AddChildSGMenus(IParameterMenu menu, List<string> sgNames)
        {
            PST.ParameterMenu defMenu = new PST.ParameterMenu(menu.Name);
            defMenu.Caption = menu.Caption;
            defMenu.LinkedParameter = menu.LinkedParameter;
            defMenu.Parent = menu.Parent;

            //Set overview data
            PST.ParameterMenu OvMenu = new PST.ParameterMenu(menu.Name);
            // OvMenu only gathers the group folders; it is never returned, and its folders are
            // appended to defMenu after all other sub-menus.
            OvMenu.Caption = defMenu.Caption;
            OvMenu.LinkedParameter = defMenu.LinkedParameter;
            OvMenu.Parent = defMenu.Parent;

            // Each sub-menu takes one of three paths: if linked to a setting-group name, it is
            // expanded per group below; if linked to any other parameter, it is added unchanged;
            // if it has no linked parameter, it is treated as a folder and rebuilt by recursion
            // with the same names.
            foreach (IParameterMenu subMenu in menu.Menus)
            {
                if (subMenu.LinkedParameter != null && sgNames.Contains(subMenu.LinkedParameter))
                {
                    // Example: with sgNames = [P1, P2] and a sub-menu linked to P1, index is 0, so
                    // group 1 links P1 and group 2 links P2. The list must hold an entry at index
                    // + 1, otherwise the lookup throws ArgumentOutOfRangeException.
                    int index = sgNames.IndexOf(subMenu.LinkedParameter);
                    //Copy and make new menus for setting groups.
                    for (int i = 1; i <= SETTINGGROUPCOUNT; i++)
                    {
                        PST.ParameterMenu newMenu = new PST.ParameterMenu(subMenu.Name);
                        newMenu.Caption = subMenu.Caption;
                        newMenu.LinkedParameter = (i == 1) ? sgNames[index] : sgNames[index + 1];
                        newMenu.Parent = subMenu.Parent;

                        bool menuBuilt = false;

                        foreach (IParameterMenu pMenu in OvMenu.Menus)
                        {
                            // Folders are matched by caption, ignoring case; the caption is the
                            // settingGroup resource text, a space and the group number. This puts
                            // every group-i copy made at this level into the same folder.
                            if (string.Compare(pMenu.Caption, resourceManager.GetString("settingGroup") + " " + i, true, CultureInfo.InvariantCulture) == 0)
                            {
                                ((PST.ParameterMenu)pMenu).addMenu(newMenu);
                                menuBuilt = true;
                                break;
                            }
                        }
                        // The first copy for a group creates its folder, which has no linked
                        // parameter and the same parent as the copy of menu.
                        if (!menuBuilt)
                        {
                            PST.ParameterMenu sgMenu = new PST.ParameterMenu(resourceManager.GetString("settingGroup") + " " + i);
                            sgMenu.Caption = resourceManager.GetString("settingGroup") + " " + i;
                            sgMenu.LinkedParameter = null;
                            sgMenu.Parent = OvMenu.Parent;
                            sgMenu.addMenu(newMenu);
                            OvMenu.addMenu(sgMenu);
                        }
                    }
                }
                else if (subMenu.LinkedParameter != null)
                    defMenu.addMenu(subMenu);
                else if (subMenu.LinkedParameter == null)
                    defMenu.addMenu(AddChildSGMenus(subMenu, sgNames));
            }

            // Group folders go last, after all other sub-menus of this level, in the order they
            // were created, so group 1 comes before group 2.
            foreach (var menuSg in OvMenu.Menus)
            {
                defMenu.addMenu(menuSg);
            }
            return defMenu as IParameterMenu;
        }
        #endregion
    }
}
