using System;
using System.Windows.Forms;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Collections;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

using DRAVEVIO.PCM.COUGAR.ObjectTypes.REF601;
using System.Diagnostics;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
                
{
    /// <summary>
    /// Imports an SCL configuration (.cid or .xml) into a navigator object. The iedType and
    /// iedRevision fields are filled from the object's properties each time ImportPreConfiguration
    /// runs.
    /// </summary>
    public class Import 
    {

        public string iedType = string.Empty;
        public string iedRevision = string.Empty;

        private ResourceManager resourceManager;
        /// <summary>
        /// The same dialog is reused on every call, so its title, filter and default extension are
        /// set again before each use.
        /// </summary>
        OpenFileDialog openDlg = new OpenFileDialog();

        public Import() 
        {
            resourceManager = new ResourceManager("DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601.REM601ObjectTypeResources", Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// The protocol decides the path. A protocol starting with IEC61850 or Modbus accepts .cid
        /// and .xml, and a non-empty fileName skips the dialog. An empty protocol asks for
        /// confirmation and accepts only .cid. Any other protocol imports nothing.
        /// </summary>
        public void ImportPreConfiguration(IPCMNavigatorStructureObject nso, bool showWizard, bool importClick, string fileName)
        {
            ArrayList rowObjectsArray = new ArrayList();		    // ArrayList containing the sensor objects to process        
            ArrayList connectedRowObjectsArray = new ArrayList();	// ArrayList containing already connected sensors        
            string protocol = string.Empty;                         // COUGAR: Protocol (e.g. IEC 61850)
            string iedName = string.Empty;                           // COUGAR: IED name
            bool importResult = false;                              // COUGAR: Result of the import

            // Set common properties of the file open dialog
            this.openDlg.Title = resourceManager.GetString("import");
            this.openDlg.RestoreDirectory = true;
            this.openDlg.FilterIndex = 0;
            this.openDlg.DefaultExt = ".CID";

            //First Get the IED Type and Revision from the OD
            protocol = GetProtocol(nso);
            // A failure to read IEDType or Revision is reported but does not stop the import. The
            // fields keep whatever was assigned before the failure.
            try
            {
                iedType = (nso.Dso.GetPropertyValue("IEDType")).ToString();
                iedRevision = (nso.Dso.GetPropertyValue("Revision")).ToString();
            }
            catch (Exception theException)
            {
                MessageBox.Show
                    (resourceManager.GetString("operationWasCanceled") + "\n\n" + Helper.GetInnerErrors(theException),
                    resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // This is a case-sensitive prefix match, so any protocol name beginning with these
            // strings takes this path.
            if (protocol.StartsWith("IEC61850") || protocol.StartsWith("Modbus"))
            {
                this.openDlg.Filter = "IED Configuration files (*.cid)|*.cid|XML files (*.xml)|*.xml";

                // A supplied file name is imported directly, without the extension check the
                // dialog path applies.
                if (!string.IsNullOrEmpty(fileName))
                {
                    string iednameParameter = string.Empty;
                    iednameParameter = GetIEDNameFromSCL(fileName);
                    importResult = false;
                    importResult = ImportFile(nso, iednameParameter, fileName);
                }
                else
                {
                    // Display the dialog
                    if (this.openDlg.ShowDialog() == DialogResult.OK)
                    {
                        // The filter does not stop a typed file name with another extension, so
                        // the extension is checked again. ToUpper makes ".cid" and ".CID"
                        // equivalent.
                        if (!Path.GetExtension(openDlg.FileName).ToUpper().Equals(".CID") &&
                            !Path.GetExtension(openDlg.FileName).ToUpper().Equals(".XML"))
                        {
                            MessageBox.Show(resourceManager.GetString("selectedFileNotValid") + "\n\n" + openDlg.FileName,
                                resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        if (Path.GetExtension(openDlg.FileName).ToUpper().Equals(".CID") ||
                            Path.GetExtension(openDlg.FileName).ToUpper().Equals(".XML"))
                        {
                            iedName = string.Empty;
                            iedName = GetIEDNameFromSCL(openDlg.FileName);
                            importResult = false;
                            importResult = ImportFile(nso, iedName, openDlg.FileName);
                        }
                    }
                }
            }
            else if (string.IsNullOrEmpty(protocol))
            {
                // No protocol means no linked communication object was found. Continuing requires
                // an explicit Yes.
                DialogResult dr = MessageBox.Show(resourceManager.GetString("noLinkedCommObj") + "\n\n" + resourceManager.GetString("AreYouSure"),
                    nso.Caption + " - " + resourceManager.GetString("import"), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
                if (dr != DialogResult.Yes)
                {
                    return;
                }

                // Update common properties for cid or xml file dialog
                this.openDlg.Filter = "IED Configuration files (*.cid)|*.cid";

                // Display the dialog
                if (this.openDlg.ShowDialog() == DialogResult.OK)
                {
                    // Add checking for .cid extension.
                    if (!Path.GetExtension(openDlg.FileName).ToUpper().Equals(".CID"))
                    {
                        MessageBox.Show(resourceManager.GetString("selectedFileNotValid") + "\n\n" + openDlg.FileName,
                            resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    if (Path.GetExtension(openDlg.FileName).ToUpper().Equals(".CID"))
                    {
                        iedName = string.Empty;
                        iedName = GetIEDNameFromSCL(openDlg.FileName);
                        // The import result is not used on this path.
                        ImportFile(nso, iedName, openDlg.FileName);
                    }
                }
            }                                      
        }

        /// <summary>
        /// Method to Import information from SCL files containing
        /// the subset of IEC61850 common description language that PCM600 can manipulate.
        /// When the user chooses to import SCL files, 
        /// the information entered must be for a type of IEC 61850 Intelligent Electronic Device (IED). 
        /// This allows you to update PCM using the data defined in SCL files that has been saved 
        /// to the IED device.
        /// If the information is from an SCL file it has .cid or .xml as the extension.
        /// Following the successful import of data, the IED type of the object is set.
        /// </summary>
        /// <param name="nso">The IPCMNavigatorStructureObject to fill with data</param>
        /// <param name="iedName">The IED Name of sclFileName where the IEDStructure should be read.</param>
        /// <param name="sclFileName">The SCL File contining the IED information file full path.</param>
        /// <returns>bool where <code> TRUE </code> indicates the method succeeded.</returns>
        private bool ImportFile(IPCMNavigatorStructureObject nso, string iedName, string sclFileName)
        {
            bool importOk = true;                                                   // Import succeeded
            bool revisionSel = false;                                               // Version check successful
            bool foundType = false;                                                 // Iedtype read from file is valid
            string ipAddress = string.Empty;                                        // IP address
            Guid guid;
            IPCMKernel kernel = null;
            string iedType = string.Empty;
            object importOption = null;

            // SCL import parameters
            object objectHandling = null;
            object importType = null;
            object techKeyDesignation = null;

            #region VALIDATE INPUT
            // Check that the ied name is not empty
            if (iedName == "")
            {
                // An empty name means the file had no IED element with attributes, or it could not
                // be read.
                MessageBox.Show
                    (resourceManager.GetString("operationWasCanceled") + "\n\n" + resourceManager.GetString("iedNameEmpty"),
                    resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            #endregion

            // Remember the IP address because after import it will not be recognized            
            try
            {
                // In case there is parameters in the dataobject (i.e. import based on cid/xml from Tool32)
                if (nso.Dso.HasProperty("IEDType"))
                {
                    nso.Dso.SetPropertyValue("IEDType", nso.Dso.GetPropertyValue("IEDType"));
                }
                if (nso.Dso.HasProperty("IP"))
                {
                    ipAddress = (nso.Dso.GetPropertyValue("IP")).ToString();
                }
            }
            catch (Exception theException)
            {
                MessageBox.Show(Helper.GetInnerErrors(theException),
                    resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Read the variables for later use
            guid = nso.GuidValue;
            // These are captured before the import so the object can be looked up again by guid
            // and structure afterwards.
            kernel = nso.Kernel;                      
            DRAVEVIO.PCM.Data.EnumTypes.DataStructureType objectType = nso.StructureType;

            // Check if we are dealing with a System IED object, call the SCL Importer through the ToolDescriptor in COUGAR
            if (nso.StructureType == DRAVEVIO.PCM.Data.EnumTypes.DataStructureType.System)
            {
                // A descriptor that is non-null but not an ISCLImport makes this cast throw. That
                // exception is not caught inside this method.
                DRAVEVIO.PCM.PCMInterfaces.ISCLImport sclImport = (DRAVEVIO.PCM.PCMInterfaces.ISCLImport)nso.Kernel.GetToolDescriptorInstance("SCLImport");

                if (sclImport == null)
                {
                    MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + resourceManager.GetString("sclImportToolNotFound"),
                                resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                try
                {
                    sclImport.Import(sclFileName, iedName, nso);
                }
                catch (Exception theException)
                {
                    MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + Helper.GetInnerErrors(theException),
                                resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    importOk = false;
                }
            }
            else if (nso.StructureType == DRAVEVIO.PCM.Data.EnumTypes.DataStructureType.Device)
            {
                #region IMPORT SCL IN DEVICE
                // This path first tries the reflection-based ImportSCL with explicit options. Any
                // failure while preparing it lands in the outer catch and switches to the typed
                // IPCMSCLHandler path below. A failure of the import call itself returns false and
                // does not fall back.
                try
                {

                    // Reset import options
                    importOption = null;
                    importType = null;
                    techKeyDesignation = null;
                    objectHandling = null;

                    // Find the class for the import options
                    Assembly mainAssembly = Assembly.LoadWithPartialName("DRAVEVIO.PCM.SCLHandlerCommon");
                    Type importOptionsType = mainAssembly.GetType("DRAVEVIO.PCM.SCLHandlerCommon.enumImportType");
                    Type objectTypeHandlingType = mainAssembly.GetType("DRAVEVIO.PCM.SCLHandlerCommon.enumObjectTypeHandling");
                    Type techKeyDesignationType = mainAssembly.GetType("DRAVEVIO.PCM.SCLHandlerCommon.enumTechKeyDesignation");

                    // Find the enumerations for ImportType
                    if (importOptionsType.IsEnum) importType = importOptionsType.GetField("Update").GetValue("Update");
                    if (objectTypeHandlingType.IsEnum) objectHandling = objectTypeHandlingType.GetField("DontImportUnknown").GetValue("DontImportUnknown");
                    if (techKeyDesignationType.IsEnum) techKeyDesignation = techKeyDesignationType.GetField("UseSCLNames").GetValue("UseSCLNames");

                    // Create the import options
                    importOption = mainAssembly.CreateInstance("DRAVEVIO.PCM.SCLHandlerCommon.SCLImportOptions", true, BindingFlags.Default,
                        null, new object[] { importType, techKeyDesignation, objectHandling, null, false, false },
                        null, null);

                    // Find the SCL handler - when using a structure - toolloader is not found
                    object sclHandler = nso.Kernel.GetToolDescriptorInstance("SCLHandler");

                    if (sclHandler == null)
                    {
                        MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + resourceManager.GetString("sclHandlerNotFound"),
                                    resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    // Everything seem to be fine => Import the selected .cid OD
                    try
                    {
                        string sclPath;
                        // The handler runs with the application base directory as the current
                        // directory. The change is process-wide and is left in place.
                        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

                        // Exceptions thrown by the invoked method arrive wrapped in
                        // TargetInvocationException. GetInnerErrors shows the inner messages as
                        // well.
                        sclHandler.GetType().InvokeMember("ImportSCL", BindingFlags.Default | BindingFlags.InvokeMethod,
                                            null, sclHandler, new Object[] { nso, sclFileName, importOption });

                        //Importing SCL in a Device, set the sclPath in the OD to the original file path
                        if (nso.Dso.HasProperty("SclFilePath"))
                        {
                            sclPath = (nso.Dso.GetPropertyValue("SclFilePath")).ToString();
                            // The path is written only while it is empty, so a later import from
                            // another file keeps the first path.
                            if (sclPath == "")
                            {                                
                                //Importing SCL in OD for PCIE for the first time
                                nso.Dso.SetPropertyValue("SclFilePath", sclFileName);
                            }
                        }
                    }
                    catch (Exception theException)
                    {
                        MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + Helper.GetInnerErrors(theException),
                                resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        importOk = false;
                        return false;
                    }
                    revisionSel = true;
                }
                catch
                {
                    // Do not handle this exception here
                    revisionSel = false;
                }

                // This is reached only when preparing the reflection call failed.
                if (!revisionSel)
                {
                    DRAVEVIO.PCM.PCMInterfaces.IPCMSCLHandler sclHandler = (DRAVEVIO.PCM.PCMInterfaces.IPCMSCLHandler)nso.Kernel.GetToolDescriptorInstance("SCLHandler");

                    if (sclHandler == null)
                    {
                        MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + resourceManager.GetString("sclHandlerNotFound"),
                                    resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                    // Everything seem to be fine => Attempt with importing the OD
                    try
                    {
                        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                        sclHandler.ImportSCL(nso, sclFileName);
                    }
                    catch (Exception theException)
                    {
                        MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + Helper.GetInnerErrors(theException),
                                resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        importOk = false;
                    }
                }               
                #endregion
            }

            // This is also true when the structure is neither System nor Device, since then no
            // import ran.
            if (importOk)
            {
                #region SET IED TYPE IN OD: MOVED TO BOTH IMPLEMENTATIONS
                // As the above implementation does not allow setting of whether the IED is type REF542 Plus or not,
                // the object must be reloaded before setting this property.
                object propertyValue = null;

                // The object is fetched again because the stored data object may not reflect the
                // import.
                IPCMNavigatorStructureObject fromModelToOD = kernel.Navigator.GetStructure(objectType).GetObject(guid);
                if ((fromModelToOD == null) || (fromModelToOD.Dso == null))
                {
                    new PCMToolException(resourceManager.GetString("incompleteNso"), Category.Error);
                    return false;
                }

                if (fromModelToOD != null)
                {
                    try
                    {
                        // Try to set the previously fetched ipAddress on the nso
                        if (!string.IsNullOrEmpty(ipAddress) && (fromModelToOD.Dso.HasProperty("IP")))
                        {
                            fromModelToOD.Dso.SetPropertyValue("IP", ipAddress);
                        }
                    }
                    catch
                    {
                        // Do not handle this exception here because it will not be recognized by the user
                    }
                }

                // An SCLIedType set by the import takes precedence. Otherwise the type attribute
                // of the file's first IED element is used.
                if ((fromModelToOD.Dso != null) && fromModelToOD.Dso.HasProperty("SCLIedType"))
                {
                    propertyValue = fromModelToOD.Dso.GetPropertyValue("SCLIedType");
                }
                else
                {
                    propertyValue = GetIEDTypeFromSCL(sclFileName);
                }

                iedType = null;
                foundType = false;

                try
                {
                    // The only accepted type is the "IedType" resource, compared
                    // case-insensitively. A null propertyValue throws here and leaves foundType
                    // false.
                    if (resourceManager.GetString("IedType").ToString().ToUpper().Equals(propertyValue.ToString().ToUpper()))
                    {
                        iedType = resourceManager.GetString("IedType").ToString();
                        foundType = true;
                    }
                }
                catch (Exception theException)
                {
                    // This exception should never occur                    
                    new PCMToolException("Finding of right IEDType failed. Stack: " + theException.StackTrace, Category.Debug);
                }
                
                // Code to set IEDType in OD
                try
                {                   
                    // IEDType is overwritten only on a match. Otherwise the existing value stays
                    // and a warning is created.
                    if ((fromModelToOD.Dso != null) && foundType != false)
                    {
                        // Setting IEDType property explicit
                        fromModelToOD.Dso.SetPropertyValue("IEDType", iedType);
                    }
                    else
                    {
                        new PCMToolException(resourceManager.GetString("sclIedTypeNotValid") + ": " + propertyValue.ToString(), Category.Warning);
                    }
                }
                catch (Exception theException)
                {
                    new PCMToolException("Setting IEDType from sclIEDType failed. Stack: " + theException.StackTrace, Category.Debug);
                }
                #endregion
            }
            return importOk;
        }

        /// <summary>
        /// Get the protocol from a IPCMNavigatorStructureObject.
        /// </summary>
        /// <param name="nso"></param>
        /// <returns>Returns a string containing the protocol/></returns>
        private string GetProtocol(IPCMNavigatorStructureObject nso)
        {
            IPCMNavigatorStructureObject deviceNso = null;
            string protocol = string.Empty;

            // Outside the System structure, the object is mapped to its System counterpart. If the
            // object is not part of System, or the lookup throws (e.g. no System structure
            // exists), "IEC61850" is assumed.
            if (!nso.Kernel.Navigator.ActiveStructure.Equals(DRAVEVIO.PCM.Data.EnumTypes.DataStructureType.System))
            {
                IPCMNavigatorStructure[] structures = nso.Kernel.Navigator.GetStructures();
                IPCMNavigatorStructure structure = null;
                for (int i = 0; i < structures.Length; i++)
                {
                    if (structures[i].StructureType.Equals(DRAVEVIO.PCM.Data.EnumTypes.DataStructureType.System))
                    {
                        structure = structures[i];
                        break;
                    }
                }

                // Here we are in IED structure, attempt to get the system structure
                try
                {
                    if (((ArrayList)((DRAVEVIO.PCM.Data.DataStructureObject)nso.Dso).DataStructureTypeCollection).Contains(DRAVEVIO.PCM.Data.EnumTypes.DataStructureType.System))
                    {
                        deviceNso = structure.GetObject(nso.Dso);
                    }
                    else // No System specified - Workbenh Should be <= 3.0.0
                    {
                        return "IEC61850";
                    }
                }
                catch
                {
                    // Accept this exception here and use the protocol from IEC61850
                    return "IEC61850";
                }
            }
            else
            {
                deviceNso = nso;
            }

            // Seek up the Model to find the IEC61850 protocol
            while (!((deviceNso == null) || deviceNso.Dso.DataStructureObjectType.Equals(DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.Project)))
            {
                if (deviceNso.Dso.HasProperty("ProtocolName"))
                {
                    protocol = (string)deviceNso.Dso.GetPropertyValue("ProtocolName");
                    break;
                }
                deviceNso = deviceNso.GetParent();
            }
            return protocol;
        }
        
        /// <summary>
        /// Method for retrieving the IED Name from the SCL (1.3.1) file
        /// </summary>
        /// <param name="filePath">Filepath of SCL file</param>
        /// <returns>IEDName</returns>
        private string GetIEDNameFromSCL(string filePath)
        {
            // A null XmlResolver keeps external resources referenced by the file from being
            // resolved.
            XmlTextReader xmlReader = new XmlTextReader(filePath);
            xmlReader.XmlResolver = null;
            string iedName = string.Empty;
            try
            {
                // This takes the first element named IED that has attributes, at any depth and in
                // any namespace. A read error returns whatever was found so far, normally empty.
                while (xmlReader.Read())
                {
                    if (xmlReader.LocalName.Equals("IED") && xmlReader.HasAttributes)
                    {
                        iedName = xmlReader.GetAttribute("name");
                        break;
                    }
                }
            }
            catch
            {
                // Do nothing and return no iedname
            }
            xmlReader.Close();
            return iedName;
        }

        /// <summary>
        /// Method for retrieving the IED Type from the SCL (1.3.1) file        
        /// </summary>
        /// <param name="filePath">Filepath of SCL file</param>
        /// <returns>IEDType</returns>
        private string GetIEDTypeFromSCL(string filePath)
        {
            XmlTextReader xmlReader = new XmlTextReader(filePath);
            xmlReader.XmlResolver = null;
            string iedName = string.Empty;
            try
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.LocalName.Equals("IED") && xmlReader.HasAttributes)
                    {
                        // GetAttribute returns null when the element has no type attribute.
                        iedName = xmlReader.GetAttribute("type");
                        break;
                    }
                }
            }
            catch
            {
                // Do nothing and return no iedname
            }
            xmlReader.Close();
            return iedName;
        }

        /// <summary>
        /// Uses the information form <code>Assembly</code> to to get the ConPack Installation folder.
        /// </summary>
        /// <returns><code>string</code> containing the path to root folder of COUGAR installation.</returns> 
        private string GetConPackRootDirectory()
        {
            string runtimeAssemblyName = string.Empty;            
            // If the assembly folder sits directly under a folder named PCMFrame (any case), two
            // levels are removed. For example, C:\App\PCMFrame\Bin becomes C:\App.
            runtimeAssemblyName = Path.GetDirectoryName(this.GetType().Assembly.Location);

            if (string.Compare(Directory.GetParent(runtimeAssemblyName).Name, "PCMFrame", true) == 0)
            {
                // Strip off path 'PCMFrame' from the runtime path.
                runtimeAssemblyName = Directory.GetParent(runtimeAssemblyName).Parent.FullName;
            }
            return runtimeAssemblyName;
        }
        
        /// <summary>
        /// Get the schema version that this version of the Object type supports
        /// </summary>
        /// <returns>Schema version as a string</returns>
        private string GetSupportedSCLShemaVersion()
        {
            string runtimeAssemblyName = string.Empty;
            runtimeAssemblyName = Path.GetDirectoryName(this.GetType().Assembly.Location);
            // When running from inside PCMFrame
            if (string.Compare(Directory.GetParent(runtimeAssemblyName).Name, "PCMFrame", true) == 0)
            {
                return "2003";
            }
            // "2003" is returned whether or not the PCMFrame layout is detected.
            return "2003";
        }
    }
}
