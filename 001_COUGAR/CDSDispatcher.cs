/*
 * Reads and writes a device's application configuration through an application-design file whose
 * path comes from ConPackUtilities.GetADFilePath for a navigator object (NSO). The read overloads
 * parse that file into the configuration data server (CDS) objects of an empty application and
 * record the file as both device and configuration path on the NSO. The write overload serialises
 * the CDS data back to the same path. Private helpers derive directories from assembly locations
 * and climb the NSO tree to the device type descriptor. GetLocation also fills the four path
 * fields as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using System.Reflection;
using System.Resources;
using System.IO;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using System.Xml.Serialization;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Utility.Exceptions;


namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    /// <summary>
    /// CDSDispatcher
    /// </summary>
    public class CDSDispatcher : IPCMConfigurationDispatcher
    {  
        #region Class constants
        /// <summary>
        /// Subfolder under the connection pack root directory where GetLocation looks for the type
        /// description and default files.
        /// </summary>
        private const string ACT_DESC_PATH = "ACT";													// file path
        /// <summary>
        /// Appended to a prefix of the object type name, so a type named "Abc615" gives
        /// "AbcACTTypes.xml".
        /// </summary>
        private const string ACT_FILE_NAME = "ACTTypes.xml";										// file name for application layer
        /// <summary>
        /// Built like ACT_FILE_NAME; for "Abc615" the basic configuration file is "AbcDefault.xml".
        /// </summary>
        private const string ACT_DEFAULT_NAME = "Default.xml";										// file name for application layer
        /// <summary>
        /// GetDescriptionFileDirectory appends this to the directory it derives from the descriptor
        /// assembly location.
        /// </summary>
        public const string APPLICATION_DESIGNS_PATH = @"Application Designs";						// ====> Application designs
        #endregion

        #region Class variables
        /// <summary>
        /// These four fields are set only inside GetLocation and stay null until it has run for
        /// some NSO.
        /// </summary>
        private string _typeDefPath;
        private string _basicConfFilePath;
        private string _deviceConfFilePath;
        private string _deviceSpecConfFilePath;

        /// <summary>
        /// Created once when the type is initialised; ResourceManager loads the resource set only
        /// when a string is first requested, so a missing resource shows up at lookup time.
        /// </summary>
        private static ResourceManager localizationResourceManager = new ResourceManager("DRAVEVIO.PCM.REF601.CDSDispatcher.Dyn_CSDDispatcher", Assembly.GetExecutingAssembly());
        #endregion


        #region IPCMConfigurationDispatcher Members
        public bool CompileApplication(IApplication appl, IIED currentIED)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns true without reading anything and leaves both ref arguments as passed.
        /// </summary>
        public bool ReadApplicationFromIED(ref IApplication emptyApp, ref IIED currentIED)
        {
            bool result = true;

            return result;
        }

        public bool ReadDisplayConfigurationFromIED(ref IDisplay display, ref IIED currentIED)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool ReadHWModuleConfigurationFromIED(ref IIED currentIED)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool WriteApplicationToIED(IApplication appl, IIED currentIED)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool WriteDisplayConfigurationToIED(IDisplay display, IIED currentIED)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Result stays false when the file is missing or an exception occurs inside the outer try.
        /// An exception's message goes into a trace-category PCMToolMessage instead of reaching the
        /// caller.
        /// </summary>
        public bool ReadApplicationFromIED(IPCMNavigatorStructureObject IEDnso, IApplication emptyApp)
        {
            bool result = false;

            CommunicationHelper comHelper = new CommunicationHelper();
            bool online = false;
            string configurationFile = "";
            ConPackUtilities.ConPackUtilities cPackUtils = new ConPackUtilities.ConPackUtilities();

             

            // These lines are outside the try, so a null IEDnso or a service of another type
            // throws to the caller.
            IPCMConfigurationDataServer cds = (IPCMConfigurationDataServer)IEDnso.Kernel.GetServiceTool("ConfigurationDataServer");
            cds.GetRootIEDObject(IEDnso);
            

            configurationFile = ConPackUtilities.ConPackUtilities.GetADFilePath(IEDnso);

            try
            {
                // A failing online check, including Value on an empty result, is swallowed and
                // leaves online false.
                try
                {
                    online = comHelper.IsDeviceOnline(IEDnso, ConPackUtilities.ConPackUtilities.ConnPackDispatcher.SMT).Value;
                }
                catch
                { }

                // When the file is missing, nothing is parsed and the NSO paths stay unchanged.
                if (File.Exists(configurationFile))                                     // File exists
                {
                    List<string> moduleLicenses = new List<string>();
                    // Kept as the fallback if the object type name cannot be read; only
                    // PopulateCDSWithPreConfiguration receives it.
                    string deviceType = "REF601";
                    try
                    {
                        deviceType = IEDnso.PCMObjectType.Name;
                    }
                    catch
                    { }
                    int vgbxfFiles = moduleLicenses.Count;
                    // True when IsACTAvailable reports false for this NSO.
                    bool tempActIncluded = !ConPackUtilities.ConPackUtilities.IsACTAvailable(IEDnso);
                    // At this point result is still false and moduleLicenses is a new empty list,
                    // so Count == 0 holds and the file is parsed by ReadApplicationFromIEDToCDS.
                    if (moduleLicenses == null || moduleLicenses.Count == 0 || result)                               // sub-application or supplier variant
                    {
                        List<string> alarmLedInformation = new List<string>();
                        // Fills emptyApp from the file, using emptyApp.IED as the target device
                        // object.
                        result = cPackUtils.ReadApplicationFromIEDToCDS(configurationFile, emptyApp.IED, emptyApp, false, true, IEDnso, alarmLedInformation);
                    }
                    else
                    {
                        result = cPackUtils.PopulateCDSWithPreConfiguration(IEDnso, moduleLicenses, deviceType, configurationFile,
                                                                            emptyApp, false, tempActIncluded, false);
                    }

                    // Both paths are recorded whatever the read returned, so a failed parse still
                    // points the NSO at this file.
                    ConPackUtilities.ConPackUtilities.SetDeviceFilePath(IEDnso, configurationFile);
                    ConPackUtilities.ConPackUtilities.SetConfigurationFilePath(IEDnso, configurationFile);

                    // TIME CONSUMPTION - Label these for SMT IED Parser
                    PCMToolMessage msg = new PCMToolMessage("TIME CONSUMPTION: SMT will now store CDS data. Next job ready message signals when store is ready.", DRAVEVIO.PCM.Utility.Logging.Category.Trace);
                }
            }
            catch (Exception ex)
            {
                // result keeps whatever value it had when the exception was thrown, so a failure
                // after a successful read still returns true.
                PCMToolMessage errMsg = new PCMToolMessage("ReadApplicationFromIED failed: " + ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Trace);
            }

            return result;
        }

        /// <summary>
        /// Returns false and leaves display untouched; the write counterpart below does the same.
        /// </summary>
        public bool ReadDisplayConfigurationFromIED(IPCMNavigatorStructureObject IEDnso, IDisplay display, IIED currentIED)
        {
            bool result = false;

            return result;
        }

        public bool WriteDisplayConfigurationToIED(IPCMNavigatorStructureObject IEDnso, IDisplay display, IIED currentIED)
        {
            bool result = false;

            return result;
        }

        public bool ReadHWModuleConfigurationFromIED(IPCMNavigatorStructureObject IEDnso, IIED currentIED)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Writes the CDS data of currentIED to the application-design file, then records that file
        /// as the configuration path.
        /// </summary>
        public bool WriteApplicationToIED(IPCMNavigatorStructureObject IEDnso, IApplication appl, IIED currentIED)
        {
            List<string> loadedFblds = new List<string>();                                      // not used anymore (?)
            Dictionary<string, IFunctionBlock> loadedFbldsDict = new Dictionary<string, IFunctionBlock>();
            bool result = false;



            string location = "";
            location = ConPackUtilities.ConPackUtilities.GetADFilePath(IEDnso);

            ConPackUtilities.ConPackUtilities cPackUtils = new ConPackUtilities.ConPackUtilities();
            CommunicationHelper comHelper = new CommunicationHelper();

            // Both path arguments come from GetADFilePath on the same NSO.
            result = cPackUtils.WriteApplicationFromCDSToFile(currentIED, ConPackUtilities.ConPackUtilities.GetADFilePath(IEDnso),
                                                                location, IEDnso);
            // Recorded even when the write returns false.
            ConPackUtilities.ConPackUtilities.SetConfigurationFilePath(IEDnso, location);
            return result;
        }

        /// <summary>
        /// Is used to find the location of the Type Descriptions    
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        private string GetLocation(IPCMNavigatorStructureObject nso)
        {
            string location = "";
            string subDir = "";
            try
            {
                subDir = nso.PCMObjectType.Name.Substring(0, 3);
                
                if (nso.PCMObjectType.Name.StartsWith("Tig"))
                {
                    subDir = nso.PCMObjectType.Name;
                }
                
            }
            catch
            { }
            try
            {
                if (nso != null)
                {
                    #region Initialize variables
                    // GetConPackRootDirectory is evaluated separately for each of the three
                    // combined paths.
                    this._typeDefPath = Path.Combine(GetConPackRootDirectory(nso), ACT_DESC_PATH);

                    this._basicConfFilePath = Path.Combine(Path.Combine(GetConPackRootDirectory(nso), ACT_DESC_PATH), subDir + ACT_DEFAULT_NAME);

                    location = Path.Combine(Path.Combine(GetConPackRootDirectory(nso), ACT_DESC_PATH), subDir + ACT_FILE_NAME);

                    this._deviceConfFilePath = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
                    this._deviceSpecConfFilePath = ConPackUtilities.ConPackUtilities.GetDeviceFilePath(nso);
                    #endregion
                }
            }
            catch
            { }

            return location;
        }

        /// <summary>
        /// Gets the directory of the description files
        /// </summary>
        /// <param name="nso">The IED NSO</param>
        /// <returns>the directory of the description files</returns>
        private string GetDescriptionFileDirectory(IPCMNavigatorStructureObject nso)
        {
            string location = "";
            string devicedscr = "";
            try
            {
                location = nso.Kernel.GetObjectTypeDescriptorInstance(GetParentIEDNso(nso).PCMObjectType.Name).GetType().Assembly.Location.ToString();
                location = Directory.GetParent(location).Parent.Parent.FullName;

                devicedscr = Path.Combine(location, APPLICATION_DESIGNS_PATH);
                
            }
            catch
            { }

            return devicedscr;
        }      

        /// <summary>
        /// Is used to search for the active Device Type Descriptor from the active NSO.
        /// The active NSO passed to method represents anonther extension (winged) nso of the DTD.
        /// </summary>
        /// <param name="selectedNso">The active IED NSO</param>
        /// <returns>The active IED NSO</returns>
        private IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
        {
            IPCMNavigatorStructureObject tempNso = selectedNso;
            
            try
            {
                while ((int)tempNso.Dso.DataStructureObjectType != (int)DataStructureObjectType.DeviceTypeDescriptor)
                {
                    tempNso = tempNso.GetParent();
                    // Root is checked only after moving up, so a starting NSO of type Root is
                    // stepped past before the check.
                    if (tempNso == null || tempNso.Dso.DataStructureObjectType == DataStructureObjectType.Root)
                    {
                        tempNso = null;
                        break;
                    }
                }
            }
            catch
            {
                tempNso = null;
            }

            return tempNso;
        }        

        /// <summary>
        /// Returns the root directory of the ConnectionPackModule. Starts at the location of
        /// ConnectivtyServer dll and goes one step back.
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        private string GetConPackRootDirectory(IPCMNavigatorStructureObject nso)
        {
            string location = "";
            location = Path.GetDirectoryName(Assembly.GetAssembly(nso.PCMObjectType.GetType()).Location);

            // If we are in debug:
            if (string.Compare(Directory.GetParent(location).Name, "PCMFrame", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                location = Directory.GetParent(location).Parent.FullName;
            }

            return location;
        }


        #endregion

        public bool ActivateHWModuleConfigurationInIED(IPCMNavigatorStructureObject IEDnso, IHousing hwConfig)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public IHousing ReadHWModuleConfigurationFromIED(IPCMNavigatorStructureObject IEDnso)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Differs from the two-argument overload in two ways. When the device reports online, SMT
        /// parameters are read into emptyApp and currentIED before the file is parsed. The file
        /// handling below is not in a try, so its exceptions reach the caller.
        /// </summary>
        public bool ReadApplicationFromIED(IPCMNavigatorStructureObject IEDnso, IApplication emptyApp, IIED currentIED)
        {           
            
            bool result = false;

            CommunicationHelper comHelper = new CommunicationHelper();
            bool online = false;
            string configurationFile = "";
            ConPackUtilities.ConPackUtilities cPackUtils = new ConPackUtilities.ConPackUtilities();

            

            configurationFile = ConPackUtilities.ConPackUtilities.GetADFilePath(IEDnso);

            try
            {
                // Errors from the online check or the parameter read are swallowed and the file is
                // still processed.
                online = comHelper.IsDeviceOnline(IEDnso, ConPackUtilities.ConPackUtilities.ConnPackDispatcher.SMT).Value;
                if (online)
                {
                    // reads the SMT parameters from the IED
                    cPackUtils.ReadSMTParameters(IEDnso,emptyApp,currentIED);

                }
            }
            catch
            { }



            if (File.Exists(configurationFile))                                     // File exists
            {
                List<string> moduleLicenses = new List<string>();
                string deviceType = "REF601";
                try
                {
                    deviceType = IEDnso.PCMObjectType.Name;
                }
                catch
                { }
                int vgbxfFiles = moduleLicenses.Count;
                bool tempActIncluded = !ConPackUtilities.ConPackUtilities.IsACTAvailable(IEDnso);
                // The same empty moduleLicenses list makes this choose
                // ReadApplicationFromIEDToCDS.
                if (moduleLicenses == null || moduleLicenses.Count == 0 || result)                               // sub-application or supplier variant
                {
                    List<string> alarmLedInformation = new List<string>();
                    result = cPackUtils.ReadApplicationFromIEDToCDS(configurationFile, emptyApp.IED, emptyApp, false, true, IEDnso, alarmLedInformation);
                }
                else
                {
                    result = cPackUtils.PopulateCDSWithPreConfiguration(IEDnso, moduleLicenses, deviceType, configurationFile,
                                                                        emptyApp, false, tempActIncluded, false);
                }

                // Paths are recorded regardless of the read result.
                ConPackUtilities.ConPackUtilities.SetDeviceFilePath(IEDnso, configurationFile);
                ConPackUtilities.ConPackUtilities.SetConfigurationFilePath(IEDnso, configurationFile);

                // TIME CONSUMPTION - Label these for SMT IED Parser
                PCMToolMessage msg = new PCMToolMessage("TIME CONSUMPTION: SMT will now store CDS data. Next job ready message signals when store is ready.", DRAVEVIO.PCM.Utility.Logging.Category.Trace);
            }
            return result;
        }

        /// <summary>
        /// Reports no change for any arguments.
        /// </summary>
        public bool HasIEDConfigurationChanged(IPCMNavigatorStructureObject IEDnso, IIED currentIED)
        {
            return false;
        }
    }
}
