/*
 * Handles localization, documentation lookup, dispatcher creation and project hooks for one device
 * object type. GetString and the parameterized GetSupportedCultures build folder paths from a
 * device's ConPack version, language and terminology standard, and read per-version resource files
 * from them. GetDocumentVerbs picks manual folders from the assembly location, the registry and
 * the device's language, and falls back to English IEC folders.
 * HandleTypeDataDictionaryMemoryUsage counts how often each IED's type data is used and unloads
 * the least-used IED once more than four are tracked. GetTransactionDispatcher clears SCL temp
 * folders and cached documents before handing out a new dispatcher.
 */
using DRAVEVIO.PCM;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.COUGAR.EventDispatcher;
using DRAVEVIO.PCM.COUGAR.TransactionDispatcher;
using DRAVEVIO.PCM.COUGAR.CDSDispatcher;
using DRAVEVIO.PCM.COUGAR.SCLDispatcher;
using DRAVEVIO.PCM.COUGAR.SignalMonitoringDispatcher;
using DRAVEVIO.PCM.COUGAR.DRDispatcher;
using DRAVEVIO.PCM.COUGAR.SMTCapabilityDispatcher;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Resources;
using System.Threading;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{

    internal partial class REM601ObjectType : IPCMCDSDispatcherBroker, IPCMCDSTypeDataBroker, IPCMParameterDispatcherBrokerWithIedNso, IPCMParameterTypeDataBroker,
        IPCMParameterTypeDataInterfaceVersionBroker, IPCMParameterDispatcherInterfaceVersionBroker, IPCMParameterForCommunicationBroker,
        IPCMGetLanguageMappedParameterDataBroker, IPCMSCLHandler, ISCLTypeDataBroker, ISCLDispatcherBroker, IPCMMenuForCommunicationBroker, IPCMStructureHooks, IPCMDocumentViewer, IPropertyDescriptorBroker,
        IPCMObjectType_v4, IPCMObjectType_v3, IPCMObjectType_v2,
        IPCMProjectExplorerControl_v2, IPCMProjectExplorerControl, IPCMObjectType, IPCMConfigurationWizardBroker, IPCMCommunicationMode_v2, IPCMIedOnlineHelp, IPCMLocalization_v3,
        IPCMLocalization_v2, IPCMLocalization, IDisposable, IPCMIEDConnectionStatus, IPCMTemplateBroker, IPCMEventListDispatcherBroker, IPCMEVTCapabilityBroker,
        IPCMTransactionDispatcherBroker, IPCMSignalMonitoringDispatcherBroker, IPCMSMTCapabilityBroker, IPCMDRDispatcherBroker_V2, IPCMDRDispatcherBroker, IPCMProjectHooks
    {
        #region MEMBER VARIABLES AND CONSTS ...
        /// <summary>
        /// One descriptor set shared by every instance; GetDescriptor and the static
        /// PropertyDescriptor both return this same object.
        /// </summary>
        private static REM601PropertyDescriptors _descriptors = new REM601PropertyDescriptors();
        static public Dictionary<Guid, List<Guid>> collectedLogicFBWithParameters = new Dictionary<Guid, List<Guid>>();
        static private XmlDocument ad_document = null;
        static int statusCount = 0;
        /// <summary>
        /// Temp folder paths for the SCL dispatcher; GetTransactionDispatcher replaces the list
        /// with a new empty one right after DeleteSCLDispatcherTempFiles runs.
        /// </summary>
        static private List<string> l_SclDispTempFolders = new List<string>();
        /// <summary>
        /// Reads this assembly's embedded UI strings (messages, window titles, document verb
        /// captions); the per-device translations in GetString come from file-based resources
        /// instead.
        /// </summary>
        static ResourceManager resourceManager = new ResourceManager("DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601.REM601ObjectTypeResources", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Property-grid category whose shown name is looked up by key in the embedded resources.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        internal class LocalizableCategoryAttribute : System.ComponentModel.CategoryAttribute
        {
            public LocalizableCategoryAttribute(string name) : base(name) { }

            /// <summary>
            /// CategoryAttribute calls this with the category name given to the constructor; if the
            /// key is missing, GetString returns null and CategoryAttribute keeps showing the
            /// untranslated name.
            /// </summary>
            protected override string GetLocalizedString(string val)
            {
                return resourceManager.GetString(val);
            }
        }
        #endregion MEMBER VARIABLES ...

        #region PCM LOCALIZATION ...

        /// <summary>
        /// Returns the translation of name for the IED's ConPack version, culture and terminology,
        /// or name itself when the culture is null or empty, no resource file exists, the key is
        /// missing or empty, or the resource file can't be opened.
        /// </summary>
        public string GetString(string name, CultureInfo currentCulture, Terminology symbolStandard, IPCMNavigatorStructureObject iedNso)
        {
            string currentLanguageDirectoryName = string.Empty;
            ResourceManager rm = null;
            string conpackVersion = string.Empty;
            OrderCodeVersionInfo orderCodeVersionInfo = null;
            string translatedText;
            string languageMappedFolderName;

            // Version used in the folder path when iedNso is null or has no order code info.
            conpackVersion = "1.0";
            if (iedNso != null)
            {
                orderCodeVersionInfo = DRAVEVIO.PCM.COUGAR.ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(iedNso);
            }

            if (orderCodeVersionInfo != null)
            {
                conpackVersion = orderCodeVersionInfo.ConPack_Version;
            }

            if (currentCulture != null && !string.IsNullOrEmpty(currentCulture.Name))
            {
                // Tries the internal language folder name first; if that folder is missing for
                // this version, the two-letter culture prefix is used, e.g. "de-DE" gives "de".
                languageMappedFolderName = ConPackUtilities.ConPackUtilities.Map_to_InternalLanguageName(currentCulture);
                if (!Directory.Exists(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetThisDescriptionFileDirectory(), conpackVersion), "Language Support"), languageMappedFolderName)))
                {
                    languageMappedFolderName = currentCulture.Name.Substring(0, 2);
                }
                // A one-character name leaves currentLanguageDirectoryName empty, and the
                // Directory.Exists check below then sends the lookup to the EN folder.
                if (languageMappedFolderName.Length > 1)
                {
                    currentLanguageDirectoryName = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetThisDescriptionFileDirectory(), conpackVersion), "Language Support"), languageMappedFolderName);
                }
            }
            else
            {
                new PCMToolMessage("CurrentCulture argument in IPCMLocalization.GetString() was null or empty.", Category.OperationError);

                return name;
            }

            // A missing language folder is reported, and the lookup continues in the EN folder
            // instead of failing.
            if (!Directory.Exists(currentLanguageDirectoryName))
            {
                new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + currentCulture.Name + ". " + resourceManager.GetString("defaulting"), Category.OperationError);
                currentLanguageDirectoryName = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetThisDescriptionFileDirectory(), conpackVersion), "Language Support"), "EN");
            }

            // Only ANSI gets its own subfolder; IEC, IEC61850 and any other value read from the
            // IEC folder.
            switch (symbolStandard)
            {
                case Terminology.IEC:
                    currentLanguageDirectoryName = System.IO.Path.Combine(currentLanguageDirectoryName, "IEC");
                    break;
                case Terminology.ANSI:
                    currentLanguageDirectoryName = System.IO.Path.Combine(currentLanguageDirectoryName, "ANSI");
                    break;
                case Terminology.IEC61850:
                default:
                    currentLanguageDirectoryName = System.IO.Path.Combine(currentLanguageDirectoryName, "IEC");
                    break;
            }

            // Check for a AD resource file
            if (File.Exists(System.IO.Path.Combine(currentLanguageDirectoryName, ADResPath + conpackVersion + ".resources")))
            {
                try
                {
                    // The base name passed here must match the file name checked above without its
                    // ".resources" extension, or the resource manager won't find the file.
                    rm = ResourceManager.CreateFileBasedResourceManager(ADResPath + conpackVersion, currentLanguageDirectoryName, null);

                    try
                    {
                        // A lookup failure is only reported, and the method then falls through to
                        // return name.
                        translatedText = rm.GetString(name);

                        if (!string.IsNullOrEmpty(translatedText))
                        {
                            return translatedText;
                        }

                    }
                    catch
                    {
                        new PCMToolMessage(String.Format("Could not fetch string {0} from resource file", name), Category.OperationError, "GetString", iedNso != null ? iedNso.Caption : Caption);
                    }
                }
                catch (Exception e)
                {
                    new PCMToolMessage(resourceManager.GetString("invalidResourceFile") + e.Message, Category.ConfigurationError);
                    return name;
                }
            }

            return name;
        }

        /// <summary>
        /// Lists one culture entry for each standard subfolder inside each language folder of the
        /// IED's ConPack version. The root comes from GetConPackRootDirectory plus
        /// ApplicationDesignsPath, which is not the root GetString uses.
        /// </summary>
        public List<PCMCultureInfo> GetSupportedCultures(IPCMNavigatorStructureObject iedNso)
        {
            List<PCMCultureInfo> supportedCultures = new List<PCMCultureInfo>();
            string conpackVersion = "1.0";
            OrderCodeVersionInfo ocvi = null;

            try
            {
                // If order code info can't be read, the version stays "1.0" and the error is only
                // reported.
                if (iedNso != null)
                {
                    try
                    {
                        ocvi = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(iedNso);
                        conpackVersion = ocvi.ConPack_Version;
                    }
                    catch
                    {
                        new PCMToolMessage("Order code information not initialized", Category.OperationError, "GetSupportedCultures", iedNso.Caption);
                    }
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Getting ConnPack version for " + iedNso.Caption + " failed. " + ex.Message, Category.OperationError);
            }


            // If this folder doesn't exist, Directory.GetDirectories throws, and that exception
            // reaches the caller.
            string supportFolder = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(GetConPackRootDirectory(), ApplicationDesignsPath), conpackVersion), "Language Support");

            string[] languages = Directory.GetDirectories(supportFolder, "*", SearchOption.TopDirectoryOnly);
            string[] splitDirs;

            foreach (string s in languages)
            {
                splitDirs = s.Split(Path.DirectorySeparatorChar);
                // The last path segment is the language folder name; it is lowercased before being
                // mapped to a .NET culture name.
                var lid = splitDirs[splitDirs.Length - 1].ToLowerInvariant();
                string cid = ConPackUtilities.ConPackUtilities.Map_to_CultureInfoName(lid);
                string[] standards = Directory.GetDirectories(s, "*", SearchOption.TopDirectoryOnly);
                foreach (string st in standards)
                {
                    splitDirs = st.Split(Path.DirectorySeparatorChar);
                    string std = splitDirs[splitDirs.Length - 1].ToUpperInvariant();
                    PCMCultureInfo pcmci;

                    // ANSI folders give ANSI entries, and every other folder name gives IEC. So a
                    // language folder holding both "IEC" and some other subfolder yields two IEC
                    // entries for the same culture.
                    switch (std)
                    {
                        case "ANSI":
                            pcmci = new PCMCultureInfo(Terminology.ANSI, CultureInfo.GetCultureInfo(cid));
                            break;
                        case "IEC":
                            pcmci = new PCMCultureInfo(Terminology.IEC, CultureInfo.GetCultureInfo(cid));
                            break;
                        default:
                            pcmci = new PCMCultureInfo(Terminology.IEC, CultureInfo.GetCultureInfo(cid));
                            break;
                    }

                    if (pcmci.Terminology != null)
                    {
                        supportedCultures.Add(pcmci);
                    }
                }
            }
            return supportedCultures;
        }

        /// <summary>
        /// Always returns exactly one entry, English with IEC terminology, because symbolStandard
        /// and languageCode are fixed here; the ANSI and IEC61850 cases are never reached.
        /// </summary>
        public List<PCMCultureInfo> GetSupportedCultures()
        {
            List<PCMCultureInfo> tmp = new List<PCMCultureInfo>();

            //Default to IEC
            string symbolStandard = "IEC";
            string languageCode = "EN";
            string lid = ConPackUtilities.ConPackUtilities.Map_to_CultureInfoName(languageCode);

            switch (symbolStandard)
            {
                case "ANSI":
                    tmp.Add(new PCMCultureInfo(Terminology.ANSI, CultureInfo.GetCultureInfo(lid)));
                    break;
                case "IEC":
                    tmp.Add(new PCMCultureInfo(Terminology.IEC, CultureInfo.GetCultureInfo(lid)));
                    break;
                case "IEC61850":
                    tmp.Add(new PCMCultureInfo(Terminology.IEC61850, CultureInfo.GetCultureInfo(lid)));
                    break;
                default:
                    tmp.Add(new PCMCultureInfo(Terminology.IEC, CultureInfo.GetCultureInfo(lid)));
                    break;
            }

            return tmp;
        }
        
        /// <summary>
        /// Creates the shared communication helper on first use and asks it whether the device is
        /// online for the PST dispatcher. Any exception is reported and the result stays false.
        /// </summary>
        public bool GetConnectionStatus(IPCMNavigatorStructureObject nso)
        {
            Boolean retval = false;
            try
            {
                if (commhelper == null)
                {
                    commhelper = new DRAVEVIO.PCM.COUGAR.ConPackUtilities.CommunicationHelper();
                }
                retval = commhelper.IsDeviceOnline(nso, DRAVEVIO.PCM.COUGAR.ConPackUtilities.ConPackUtilities.ConnPackDispatcher.PST).Value;
            }
            catch (NullReferenceException nre)
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(nre.Message, Category.OperationError);
            }
            catch (Exception ex)
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(ex.Message, Category.OperationError);
            }

            return retval;
        }

        /// <summary>
        /// Always reports Good; the NotSupported return is reached only if the try block throws.
        /// </summary>
        public DRAVEVIO.PCM.PCMInterfaces.Communication.IEDHealthStatus GetIEDHealth(IPCMNavigatorStructureObject nso)
        {
            try
            {
                return IEDHealthStatus.Good;
            }
            catch (Exception ex)
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage(ex.Message, Category.OperationError);
            }
            return IEDHealthStatus.NotSupported;
        }

        #endregion PCM LOCALIZATION ...

        #region IPCMPROJECTHOOKS IMPLEMENTATION ...
        /// <summary>
        /// Project lifecycle hooks for this object type; close, copy, create, delete, export,
        /// import and move do nothing.
        /// </summary>
        public void ProjectClose(string serverName, string projectName, string projectGuidValue, HookPhase phase)
        {
        }

        public void ProjectCopy(string sourceServerName, string sourceProjectName, string sourceProjectGuidValue, string targetServerName, string targetProjectName, string targetProjectGuidValue, HookPhase phase)
        {
        }

        public void ProjectCreate(string serverName, string projectName, string projectGuidValue, HookPhase phase)
        {
        }

        public void ProjectDelete(string serverName, string projectName, string projectGuidValue, HookPhase phase)
        {
        }

        public void ProjectExport(string dataLocation, string serverName, string projectName, string projectGuidValue)
        {
        }

        public void ProjectImport(string dataLocation, string serverName, string projectName, string projectGuidValue)
        {
        }

        public void ProjectMove(string sourceServerName, string targetServerName, string projectName, string projectGuidValue, HookPhase phase)
        {
        }
        #endregion  IPCMPROJECTHOOKS IMPLEMENTATION ...

        #region IPCMTEMPLATEBROKER IMPLEMENTATION ...
        /// <summary>
        /// Returns one folder, Location\Input Files\Template, for the given object type. If
        /// objectType isn't a REM601ObjectType, or reading its properties throws, the list comes
        /// back empty.
        /// </summary>
        public List<string> GetTemplateFolders(IPCMObjectType objectType)
        {
            REM601ObjectType objType = null;
            string iedType = string.Empty;
            string location = string.Empty;
            List<string> listTemplateFolders = new List<string>();
            try
            {
                objType = (REM601ObjectType)objectType;
                iedType = objType.IEDType.ToString();
                location = objType.Location.ToString();
                listTemplateFolders.Add(Path.Combine(Path.Combine(location, "Input Files"), "Template"));
            }
            catch
            {
            }
            return listTemplateFolders;
        }
        #endregion

        #region IPROPERTYDESCRIPTORBROKER IMPLEMENTATION ...

        /// <summary>
        /// Hands out the static shared instance, so any change made through it is seen by all
        /// object type instances.
        /// </summary>
        public IPropertyDescriptor GetDescriptor()
        {
            return _descriptors;
        }

        public static IPropertyDescriptor PropertyDescriptor
        {
            get
            {
                return _descriptors;
            }
        }

        #endregion IPROPERTYDESCRIPTORBROKER IMPLEMENTATION ...

        #region IPCMDOCUMENTVIEWER IMPLEMENTATION ...

        /// <summary>
        /// Builds menu entries for up to three PDF manuals. The preferred folder DocumentPathEN is
        /// chosen first, and DocumentPath (Documents\EN\IEC under the base folder) is the fallback
        /// for each file. A manual found in neither folder is left out.
        /// </summary>
        public PCMDocumentVerbCollection GetDocumentVerbs(IPCMNavigatorStructureObject nso)
        {
            PCMDocumentVerbCollection verbs = new PCMDocumentVerbCollection();
            string DocumentPathConpack1 = string.Empty;
            string DocumentPathEN = "Documents";
            string DocumentPath = "Documents";
            string tmpVer = string.Empty;
            string sep = "\\";
            char[] chSep = sep.ToCharArray();

            //Get Connpack1.1 Path
            DocumentPathConpack1 = System.IO.Path.GetDirectoryName(GetType().Assembly.Location);
            // Base folder is two levels above the assembly's folder: an assembly in C:\A\B\C gives
            // C:\A.
            DocumentPathConpack1 = System.IO.Directory.GetParent(DocumentPathConpack1).Parent.FullName;
            string[] dpThis = DocumentPathConpack1.Split(chSep);

            DocumentPath = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(DocumentPathConpack1, DocumentPathEN), "EN"), "IEC");
            // Preferred folder starts as Documents\<device language>\<device standard> under the
            // base folder.
            DocumentPathEN = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(DocumentPathConpack1, DocumentPathEN), ConPackUtilities.ConPackUtilities.GetLanguage(nso)), ConPackUtilities.ConPackUtilities.GetStandard(nso));



            tmpVer = "1.1";
            // Looks in the native registry view first, then under Wow6432Node, so the key is found
            // whichever view it was written to.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\DRAVEVIO\Products\Connpack Documentation\REx601\" + tmpVer);
            if (regKey == null)
            {
                regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\DRAVEVIO\Products\Connpack Documentation\REx601\" + tmpVer);
            }
            if (regKey != null)
            {
                string docPath = (String)regKey.GetValue("DocumentPath");
                // An existing DocumentPath replaces the preferred folder with its
                // Documents\EN\IEC, ignoring the device's language and standard.
                if (Directory.Exists(docPath))
                {
                    DocumentPathEN = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(docPath, "Documents"), "EN"), "IEC");
                }
            }

            // If the preferred folder is missing, the device language with IEC is tried next, then
            // the default English IEC folder.
            if (!Directory.Exists(DocumentPathEN))
            {
                DocumentPathEN = System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(DocumentPathConpack1, "Documents"), ConPackUtilities.ConPackUtilities.GetLanguage(nso)), "IEC");
                if (!Directory.Exists(DocumentPathEN))
                {
                    DocumentPathEN = DocumentPath;
                }
            }

            try
            {
                // Each manual is looked up in the preferred folder, then in the English IEC
                // folder, and at most one entry is added per manual.
                if (File.Exists(System.IO.Path.Combine(DocumentPathEN, "601_um_1MDU07230-YN_ENa.pdf")))
                {
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("applicationManual"), System.IO.Path.Combine(DocumentPathEN, "601_um_1MDU07230-YN_ENa.pdf")));
                }
                else if (File.Exists(System.IO.Path.Combine(DocumentPath, "601_um_1MDU07230-YN_ENa.pdf")))
                {
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("applicationManual"), System.IO.Path.Combine(DocumentPath, "601_um_1MDU07230-YN_ENa.pdf")));
                }

                if (File.Exists(System.IO.Path.Combine(DocumentPathEN, "REF601_PG_1MDB07221-YN_ENa.pdf")))
                {
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("productGuide"), System.IO.Path.Combine(DocumentPathEN, "REF601_PG_1MDB07221-YN_ENa.pdf")));
                }
                else if (File.Exists(System.IO.Path.Combine(DocumentPath, "REF601_PG_1MDB07221-YN_ENa.pdf")))
                {
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("productGuide"), System.IO.Path.Combine(DocumentPath, "REF601_PG_1MDB07221-YN_ENa.pdf")));
                }

                if (File.Exists(System.IO.Path.Combine(DocumentPathEN, "601_modbusprot_1MDU072231-YN_ENa.pdf")))
                {
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("modbusManual"), System.IO.Path.Combine(DocumentPathEN, "601_modbusprot_1MDU072231-YN_ENa.pdf")));
                }
                else if (File.Exists(System.IO.Path.Combine(DocumentPath, "601_modbusprot_1MDU072231-YN_ENa.pdf")))
                {
                    verbs.Add(new PCMDocumentVerb(resourceManager.GetString("modbusManual"), System.IO.Path.Combine(DocumentPath, "601_modbusprot_1MDU072231-YN_ENa.pdf")));
                }
            }
            catch
            {
                throw;
            }

            return verbs;
        }
        #endregion IPCMDOCUMENTVIEWER IMPLEMENTATION ...

        #region PRIVATE METHODS ...

        /// <summary>
        /// Keeps a use counter per IED GUID in ht_ad_type_data so that no more than four IEDs
        /// normally keep their type data loaded. For example, with four IEDs tracked, a fifth
        /// arriving is added with count 1. The count becomes 5, above 4, so the other IED with the
        /// lowest counter has its documents unloaded and is removed.
        /// </summary>
        private void HandleTypeDataDictionaryMemoryUsage(IPCMNavigatorStructureObject thisNso)
        {
            int currentHittingNum = 0;
            int minimumCounter = -1;
            string minimumGuid = string.Empty;
            Guid iedguid;
            IPCMNavigatorStructureObject iedNso = null;
            IDictionaryEnumerator hashEnumarator = null;

            IPCMNavigatorStructureObject thisIEDnso = GetParentIEDNso(thisNso);

            // A first-seen IED starts at 1. If the table stays at four or fewer entries, the else
            // branch below raises this straight to 2.
            if (!ht_ad_type_data.ContainsKey(thisIEDnso.GuidValue))
            {
                ht_ad_type_data.Add(thisIEDnso.GuidValue, 1);
            }

            if (ht_ad_type_data.Count > 4)
            {
                hashEnumarator = ht_ad_type_data.GetEnumerator();
                while (hashEnumarator.MoveNext())
                {
                    // Finds the smallest counter among all entries except the current IED;
                    // minimumCounter of -1 means nothing is chosen yet. On ties, the first entry
                    // in enumeration order wins. In this branch the current IED's own counter is
                    // not increased.
                    if (int.Parse(hashEnumarator.Value.ToString()) < minimumCounter || minimumCounter == -1)
                    {
                        if (hashEnumarator.Key.ToString() != thisIEDnso.GuidValue.ToString())
                        {
                            minimumCounter = int.Parse(hashEnumarator.Value.ToString());
                            minimumGuid = hashEnumarator.Key.ToString();
                        }
                    }
                }

                iedguid = new Guid(minimumGuid);
                iedNso = thisIEDnso.Kernel.Navigator.ActiveStructure.GetObject(iedguid);
                // If the least-used GUID no longer resolves in the active structure, nothing is
                // unloaded or removed, and the table keeps five or more entries.
                if (iedNso != null)
                {
                    // Unload documents in IED folder
                    this.Unload_ad_documents(iedNso);

                    ht_ad_type_data.Remove(iedNso.GuidValue);
                }
            }
            else
            {
                hashEnumarator = ht_ad_type_data.GetEnumerator();
                while (hashEnumarator.MoveNext())
                {
                    if (hashEnumarator.Key.ToString() == thisIEDnso.GuidValue.ToString())
                    {
                        currentHittingNum = int.Parse(hashEnumarator.Value.ToString());
                        break;
                    }
                }

                // Increments the current IED's counter by removing and re-adding its entry with
                // the old value plus one.
                ht_ad_type_data.Remove(thisIEDnso.GuidValue);
                ht_ad_type_data.Add(thisIEDnso.GuidValue, currentHittingNum + 1);
            }
        }

        /// <summary>
        /// With an IED object, drops only that IED's cached type data document. With null, drops
        /// the whole dictionary, so later users must handle ad_type_data_documents being null, as
        /// GetTransactionDispatcher does.
        /// </summary>
        public void Unload_ad_documents(IPCMNavigatorStructureObject nso)
        {
            if (nso != null)
            {
                ad_type_data_documents[nso.GuidValue] = null;
                ad_type_data_documents.Remove(nso.GuidValue);
            }
            else
            {
                ad_type_data_documents = null;
            }
        }
        #endregion PRIVATE METHODS ...
        #region IPCMEVENTLISTDISPATCHERBROKER IMPLEMENTATION ...
        /// <summary>
        /// Each call creates a new event list dispatcher for nso and keeps it in _objectEVT1,
        /// replacing the one from any earlier call.
        /// </summary>
        public DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMEventListDispatcher GetEventListDispatcher(IPCMNavigatorStructureObject nso)
        {
            this._objectEVT1 = new EventDispatcher.EventDispatcher(nso);
            return this._objectEVT1;
        }

        #endregion IPCMEVENTLISTDISPATCHERBROKER IMPLEMENTATION ...

        #region IPCMEVTCAPABILITYBROKER IMPLEMENTATION ...
        /// <summary>
        /// Returns a new event capability object on every call.
        /// </summary>
        public DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface.IPCMEVTCapability GetPCMEVTCapability()
        {
            DRAVEVIO.PCM.COUGAR.EventDispatcher.EventCapability PCMCapability = new DRAVEVIO.PCM.COUGAR.EventDispatcher.EventCapability();
            return PCMCapability;
        }

        #endregion IPCMEVTCAPABILITYBROKER IMPLEMENTATION ...

        #region PRIVATE METHODS ...
        /// <summary>
        /// Shows a small top-most 400×60 tool window at screen point 450,200 with a synchronizing
        /// message, and keeps it in frmTimeSyncStatus. The method doesn't close the window. Both
        /// 500 ms sleeps block the calling thread.
        /// </summary>
        private void formStatusTimeSynch()
        {
            Label lblStatus = null;
            try
            {
                frmTimeSyncStatus = new Form();
                frmTimeSyncStatus.SuspendLayout();
                frmTimeSyncStatus.Height = 60;
                frmTimeSyncStatus.Width = 400;
                frmTimeSyncStatus.ShowIcon = false;
                frmTimeSyncStatus.ShowInTaskbar = false;
                frmTimeSyncStatus.MaximizeBox = false;
                frmTimeSyncStatus.MinimizeBox = false;
                frmTimeSyncStatus.ControlBox = false;
                frmTimeSyncStatus.FormBorderStyle = FormBorderStyle.FixedToolWindow;
                frmTimeSyncStatus.Text = resourceManager.GetString("synchTime");
                frmTimeSyncStatus.TopMost = true;
                frmTimeSyncStatus.Padding = new Padding(10);
                frmTimeSyncStatus.StartPosition = FormStartPosition.Manual;
                frmTimeSyncStatus.Location = new Point(450, 200);
                lblStatus = new Label();
                lblStatus.Size = new Size(frmTimeSyncStatus.Width, 23);
                lblStatus.Dock = DockStyle.Bottom;
                lblStatus.TextAlign = ContentAlignment.BottomLeft;
                lblStatus.AutoSize = false;
                frmTimeSyncStatus.Controls.Add(lblStatus);
                Thread.Sleep(500);
                frmTimeSyncStatus.ResumeLayout();
                // The label text is set after Show. Refresh then forces a repaint, so the text
                // appears even though the thread sleeps instead of pumping messages.
                frmTimeSyncStatus.Show();
                lblStatus.Text = resourceManager.GetString("txtSynchTime");
                frmTimeSyncStatus.Refresh();
                Thread.Sleep(500);
            }
            catch (Exception ex)
            {
                // Rethrows as a plain Exception carrying only the message, so the original
                // exception type and stack trace are not passed on.
                throw new Exception(ex.Message);
            }
        }
        #endregion PRIVATE METHODS ...

        #region IPCMTRANSACTIONDISPATCHERBROKER IMPLEMENTATION ...
        /// <summary>
        /// Before creating a new transaction dispatcher, deletes the SCL dispatcher temp files and
        /// starts a fresh temp folder list. It also sets this IED's cached documents to null while
        /// keeping their keys. iedNso must not be null whenever either cache is non-null.
        /// </summary>
        public DRAVEVIO.PCM.PCMInterfaces.Tools.CRW.ITransactionDispatcher GetTransactionDispatcher(IPCMNavigatorStructureObject iedNso)
        {
            this.DeleteSCLDispatcherTempFiles();
            l_SclDispTempFolders = new List<string>();

            if (ad_documents != null && ad_documents.ContainsKey(iedNso.GuidValue))
            {
                ad_documents[iedNso.GuidValue] = null;
            }
            if (ad_type_data_documents != null && ad_type_data_documents.ContainsKey(iedNso.GuidValue))
            {
                ad_type_data_documents[iedNso.GuidValue] = null;
            }

            return new TransactionDispatcher.TransactionDispatcher();
        }

        #endregion IPCMTRANSACTIONDISPATCHERBROKER IMPLEMENTATION ...

        #region IPCMSIGNALMONITORINGDISPATCHERBROKER IMPLEMENTATION ...
        /// <summary>
        /// Each getter below returns a new dispatcher or capability instance per call; nothing is
        /// cached.
        /// </summary>
        public DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.IPCMSignalMonitoringDispatcher GetSignalMonitoringDispatcher()
        {
            return new DRAVEVIO.PCM.COUGAR.SignalMonitoringDispatcher.SignalMonitoringDispatcher();
        }

        #endregion IPCMSIGNALMONITORINGDISPATCHERBROKER IMPLEMENTATION ...

        #region IPCMSMTCAPABILITYBROKER IMPLEMENTATION ...
        public DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability.IPCMSMTCapability PCMCapability()
        {
            return new DRAVEVIO.PCM.COUGAR.SMTCapabilityDispatcher.SMTCapability();
        }

        #endregion IPCMSMTCAPABILITYBROKER IMPLEMENTATION ...

        #region IPCMDRDISPATCHERBROKER_V2 IMPLEMENTATION ...
        public DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcher GetDRDispatcher(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nsoObject)
        {
            return new DRAVEVIO.PCM.COUGAR.DRDispatcher.DRDispatcher();
        }

        #endregion IPCMDRDISPATCHERBROKER_V2 IMPLEMENTATION ...

        #region IPCMDRDISPATCHERBROKER IMPLEMENTATION ...
        /// <summary>
        /// The parameterless version also builds a DRDispatcher the same way, so both broker
        /// interfaces give the same kind of dispatcher.
        /// </summary>
        public DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces.IPCMDRDispatcher GetDRDispatcher()
        {
            return new DRAVEVIO.PCM.COUGAR.DRDispatcher.DRDispatcher();
        }

        #endregion IPCMDRDISPATCHERBROKER IMPLEMENTATION ...

        #region PRIVATE METHODS ...
        /// <summary>
        /// Reads the install path from a fixed HKLM registry value. If the key or value is missing,
        /// GetValue returns null and ToString throws. That error is reported and an empty string is
        /// returned, so callers then build paths relative to the working directory.
        /// </summary>
        private string GetConPackRootDirectory()
        {
            string thisFilePath = string.Empty;

            try
            {
                thisFilePath = Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\DRAVEVIO\\Products\\SA Connectivity Packages\\REx601\\1.1", "Path", null).ToString();
            }
            catch (Exception ex)
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Error occured while fetching *This* File Directory --" + ex.Message, Category.OperationError);
            }

            return thisFilePath;
        }
        #endregion PRIVATE METHODS ...

        #region IPCMPROJECTEXPLORERCONTROL_2 IMPLEMENTATION ...
        /// <summary>
        /// Every project explorer permission and menu visibility check returns true for any object,
        /// so rename, copy, delete, move, import, export and template creation are always offered.
        /// </summary>
        public bool IsDescriptionPropertyChangeAllowed(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            return true;
        }

        public bool IsTechnicalKeyPropertyChangeAllowed(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            return true;
        }

        public bool IsExportMenuVisible(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            return true;
        }

        public bool IsImportMenuVisible(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            return true;
        }

        public bool IsCreateTemplateMenuVisible(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            return true;
        }

        public bool IsCaptionChangeAllowed(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            return true;
        }

        public bool IsCopyAllowed(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            return true;
        }

        public bool IsDeleteAllowed(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            return true;
        }

        public bool IsMoveAllowed(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            return true;
        }
        #endregion IPCMPROJECTEXPLORERCONTROL_2 IMPLEMENTATION

        #region IPCMPROJECTHOOKS IMPLEMENTATION ...
        public delegate DialogResult InvokeDelegate();

        /// <summary>
        /// Runs only after a project has opened: it clears the CRW and PST ongoing flags on every
        /// IED of this object type, so any flag still set in the project is cleared when it is
        /// opened again. IEDs of other object types are left unchanged.
        /// </summary>
        public void ProjectOpen(string serverName, string projectName, string projectGuidValue, HookPhase phase)
        {

            if (phase == HookPhase.Post)
            {
                IPCMNavigatorStructureObject pcmToolRoot = null;
                List<IPCMNavigatorStructureObject> nsosIEDs = new List<IPCMNavigatorStructureObject>();
                pcmToolRoot = this._kernel.Navigator.GetStructure(DataStructureType.PCMTool).GetRoot();
                // Collects the IED objects found from the root of the PCMTool structure.
                nsosIEDs = ConPackUtilities.ConPackUtilities.GetChildNsos(pcmToolRoot, DataStructureObjectType.IED);
                foreach (IPCMNavigatorStructureObject iedNso in nsosIEDs)
                {
                    if (iedNso.PCMObjectType.Name == this.Name)
                    {
                        ConPackUtilities.ConPackUtilities.SetCRWOngoing(iedNso, false);
                        ConPackUtilities.ConPackUtilities.SetPSTOngoing(iedNso, false);
                    }
                }
            }

        }
        #endregion IPCMPROJECTHOOKS IMPLEMENTATION ...
    }//ENDOF REM601ObjectType class.
}//ENDOF NameSpace ...
