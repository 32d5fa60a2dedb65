/*
 * Imports an SCL configuration file (.cid or .xml) into a navigator structure object of the REJ601
 * object type. ImportPreConfiguration gets the protocol from GetProtocol and takes a file from the
 * caller or from a file dialog. It reads the IED name with GetIEDNameFromSCL and passes both to
 * ImportFile. ImportFile sends the file to the SCL import tool or to the SCL handler, depending on
 * the object's structure type. It then looks the object up again by its Guid and sets IEDType only
 * when the file's IED type matches the REJ601 type held in the resources. The open-file dialog and
 * the public iedType and iedRevision fields live on the instance, so they carry over between
 * calls.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REJ601
{
    /// <summary>
    /// Summary description for Import.
    /// </summary>
    public class Import
    {
        /// <summary>
        /// Provides the localized dialog captions and messages, and the expected REJ601 IED type
        /// string used to accept or reject an imported file's type.
        /// </summary>
        private System.Resources.ResourceManager resourceManager;
        /// <summary>
        /// Refreshed from the object's IEDType and Revision properties at the start of each
        /// ImportPreConfiguration call; if a read throws, the field keeps its value from the
        /// earlier call.
        /// </summary>
        public string iedType = string.Empty;
        public string iedRevision = string.Empty;
        /// <summary>
        /// One dialog per instance, so the title, filter and last chosen file carry over between
        /// imports; RestoreDirectory resets the working directory after each ShowDialog.
        /// </summary>
        OpenFileDialog openDlg = new OpenFileDialog();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DRAVEVIO.PCM.COUGAR.ObjectTypes.REJ601.Import"/> class.
        /// </summary>
        public Import() 
        {
            // The base name must match the resource name compiled into this assembly, otherwise
            // the GetString lookups fail at run time.
            resourceManager = new System.Resources.ResourceManager("DRAVEVIO.PCM.COUGAR.ObjectTypes.REJ601.REJ601ObjectTypeResources", Assembly.GetExecutingAssembly());

        }

        /// <summary>
        /// Imports the pre configuration given by nso. Shows a dialog-window for file selection if no file name is given.
        /// </summary>
        /// <param name="nso">Nso.</param>
        /// <param name="showWizard">Not used.</param>
        /// <param name="importClick">Not used.</param>
        /// <param name="fileName">File name.</param>
        public void ImportPreConfiguration(IPCMNavigatorStructureObject nso, bool showWizard, bool importClick, string fileName)
        {
            ArrayList SCLList = new ArrayList();
            ArrayList STDSCLList = new ArrayList();
            string property = string.Empty;
            string iedName = string.Empty;
            bool IEDFoundandImported = false;


            // Title and default extension are set before the protocol check so that both
            // file-picking branches below share them; each branch sets its own filter.
            openDlg.Title = resourceManager.GetString("import");
            openDlg.RestoreDirectory = true;
            openDlg.FilterIndex = 0;

            openDlg.DefaultExt = ".CID";

            //Get protocol from linked commObject
            property = GetProtocol(nso);

            // A failed read is only reported to the user; the import goes on with whatever iedType
            // and iedRevision held before.
            try
            {
                iedType = nso.Dso.GetPropertyValue("IEDType").ToString();
                iedRevision = nso.Dso.GetPropertyValue("Revision").ToString();
            }
            catch (Exception ex)
            {
                //Inform user
                MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + Helper.GetInnerErrors(ex), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            //Check protocol and make sure that it is IEC61850 or Modbus
            if (property.StartsWith("IEC61850") || property.StartsWith("Modbus"))
            {
                //Set filter for file dialog box
                openDlg.Filter = "IED Configuration files (*.cid)|*.cid|XML files (*.xml)|*.xml";


                // A caller-supplied path skips both the dialog and the extension check, so any
                // file name given here is read as XML.
                if (!string.IsNullOrEmpty(fileName))
                {
                    iedName = string.Empty;
                    // GetIEDNameFromSCL returns an empty string when no IED element is found or
                    // the file cannot be parsed, and ImportFile then stops with an error message.
                    iedName = GetIEDNameFromSCL(fileName);
                    IEDFoundandImported = false;
                    IEDFoundandImported = ImportFile(nso, iedName, fileName);
                }
                else
                {
                    //If SCL import should be done then open file dialog box
                    if (openDlg.ShowDialog() == DialogResult.OK)
                    {
                        //If selected file is not a SCL (.cid)
                        if (!Path.GetExtension(openDlg.FileName).ToUpper().Equals(".CID") && !Path.GetExtension(openDlg.FileName).ToUpper().Equals(".XML"))
                        {
                            MessageBox.Show(resourceManager.GetString("selectedFileNotValid") + "\n\n" + openDlg.FileName, resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        else if (Path.GetExtension(openDlg.FileName).ToUpper().Equals(".CID") || Path.GetExtension(openDlg.FileName).ToUpper().Equals(".XML"))
                        {
                            iedName = string.Empty;
                            // Extensions are compared upper-cased, so file.Cid and file.xml both
                            // reach this call.
                            iedName = GetIEDNameFromSCL(openDlg.FileName);
                            IEDFoundandImported = false;
                            IEDFoundandImported = ImportFile(nso, iedName, openDlg.FileName);
                        }
                    }
                }
            }
            else if (string.IsNullOrEmpty(property))
            {
                // Reached when no ProtocolName was found up the parent chain. A non-empty protocol
                // that starts with neither IEC61850 nor Modbus matches neither branch, and the
                // method returns without importing.
                DialogResult result = MessageBox.Show(resourceManager.GetString("noLinkedCommObj") + "\n\n" +
                    resourceManager.GetString("AreYouSure"), nso.Caption + " - " + resourceManager.GetString("import"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                //If user handles warning with no, return back to configuration
                if (result != DialogResult.Yes)
                {
                    // Answering No cancels before any file dialog is shown.
                    return;
                }
                else
                {
                    // Only .cid files are offered and accepted in this branch, unlike the protocol
                    // branch above, which also takes .xml.
                    openDlg.Filter = "IED Configuration files (*.cid)|*.cid";

                    //If SCL import should be done then open file dialog box
                    if (openDlg.ShowDialog() == DialogResult.OK)
                    {
                        //If selected file is not a SCL (.cid)
                        if (!Path.GetExtension(openDlg.FileName).ToUpper().Equals(".CID"))
                        {
                            MessageBox.Show(resourceManager.GetString("selectedFileNotValid") + "\n\n" + openDlg.FileName, resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                        else if (Path.GetExtension(openDlg.FileName).ToUpper().Equals(".CID"))
                        {
                            iedName = string.Empty;
                            iedName = GetIEDNameFromSCL(openDlg.FileName);
                            ImportFile(nso, iedName, openDlg.FileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports a file given by filepath with iedName; depending on the structure type the import is done with the SCL import tool
        /// or with the SCL handler using import options, falling back to a default import with the SCL handler.
        /// After that the IED is set according to the sclIEDType given in the file.
        /// </summary>
        /// <param name="nso">Nso.</param>
        /// <param name="iedName">IED name.</param>
        /// <param name="sclFileName">Filepath incl. filename</param>
        /// <returns>True if the import succeeded.</returns>
        private bool ImportFile(IPCMNavigatorStructureObject nso, string iedName, string sclFileName)
        {
            //Declare variables
            bool importIsSuccess = true;
            bool ImportSuccessful = false;
            bool continueImport = false;
            Guid nsoGuid;
            IPCMKernel kernel = null;
            object updateOption = null;
            object objectTypeHandlingOption = null;
            object techKeyDesignationOption = null;
            object sclImportOptions = null;
            string ipAddress = string.Empty;


            // An empty IED name stops the import here before any tool or handler is called.
            if (string.Compare(iedName, "") == 0)
            {
                MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + resourceManager.GetString("iedNameEmpty"), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // Writes the current IEDType back unchanged; a failure is shown to the user but does
            // not stop the import.
            try
            {
                if (nso.Dso.HasProperty("IEDType"))
                {
                    nso.Dso.SetPropertyValue("IEDType", nso.Dso.GetPropertyValue("IEDType"));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Helper.GetInnerErrors(ex), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }


            // The Guid and structure type are captured so that, after the import, the object can
            // be fetched afresh from the navigator instead of using nso.
            nsoGuid = nso.GuidValue;
            kernel = nso.Kernel;
            DataStructureType nsoFileStructureType = nso.StructureType;

            // IEC61850 structure: the file and IED name go to the tool registered as SCLImport; an
            // exception marks the import failed and skips the IEDType step.
            if (nso.StructureType == DataStructureType.ProtocolFile_IEC61850)
            {
                ISCLImport pcmiec61850Import = (ISCLImport)nso.Kernel.GetToolDescriptorInstance("SCLImport");
                if (pcmiec61850Import == null)
                {
                    MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + resourceManager.GetString("sclImportToolNotFound"), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                try
                {
                    pcmiec61850Import.Import(
                        sclFileName,
                        iedName,
                        nso
                        );
                }
                catch (Exception ex)
                {
                    MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + Helper.GetInnerErrors(ex), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    importIsSuccess = false;
                }
            }
            else
                if (nso.StructureType == DataStructureType.ProtocolFile_IEC61850_B)
                {
                    try
                    {
                        sclImportOptions = null;
                        updateOption = null;
                        objectTypeHandlingOption = null;
                        techKeyDesignationOption = null;
                        object pcmiec61850sclhandlerimport = null;

                        // If the assembly, any of the three enum types or any named field cannot
                        // be found, the resulting exception is caught by the outer catch, and the
                        // plain ImportSCL fallback below runs.
                        Assembly sclHandlerCommon = Assembly.LoadWithPartialName("DRAVEVIO.PCM.SCLHandlerCommon");
                        Type importTypeEnum = sclHandlerCommon.GetType("DRAVEVIO.PCM.SCLHandlerCommon.enumImportType");
                        Type objectTypeHandlingEnum = sclHandlerCommon.GetType("DRAVEVIO.PCM.SCLHandlerCommon.enumObjectTypeHandling");
                        Type techKeyDesignationEnum = sclHandlerCommon.GetType("DRAVEVIO.PCM.SCLHandlerCommon.enumTechKeyDesignation");
                        if (importTypeEnum.IsEnum)
                        {
                            // For a static enum field, the object passed to GetValue is ignored,
                            // so each call yields the named enum member, boxed.
                            updateOption = importTypeEnum.GetField("Update").GetValue("Update");
                        }
                        if (objectTypeHandlingEnum.IsEnum)
                        {
                            objectTypeHandlingOption = objectTypeHandlingEnum.GetField("DontImportUnknown").GetValue("DontImportUnknown");
                        }
                        if (techKeyDesignationEnum.IsEnum)
                        {
                            techKeyDesignationOption = techKeyDesignationEnum.GetField("UseSCLNames").GetValue("UseSCLNames");
                        }
                        // The argument order must match an SCLImportOptions constructor: update
                        // mode, tech-key designation and object-type handling, then a null and two
                        // false flags. If no constructor fits, CreateInstance throws and the
                        // fallback path runs.
                        object[] optionArguments = new object[] { updateOption, techKeyDesignationOption, objectTypeHandlingOption, null, false, false };
                        sclImportOptions = sclHandlerCommon.CreateInstance("DRAVEVIO.PCM.SCLHandlerCommon.SCLImportOptions", true, BindingFlags.Default, null, optionArguments, null, null);

                        // A missing handler ends the import with false; the fallback below is not
                        // tried in this case.
                        pcmiec61850sclhandlerimport = nso.Kernel.GetToolDescriptorInstance("SCLHandler");
                        if (pcmiec61850sclhandlerimport == null)
                        {
                            MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + resourceManager.GetString("sclHandlerNotFound"), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                        try
                        {
                            string value = string.Empty;


                            // Changes the process-wide current directory to the application base
                            // directory before the handler runs; it is not restored afterwards.
                            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                            // The handler receives the object, the file path and the options built
                            // above.
                            pcmiec61850sclhandlerimport.GetType().InvokeMember("ImportSCL", BindingFlags.Default | BindingFlags.InvokeMethod, null, pcmiec61850sclhandlerimport, new object[] { nso, sclFileName, sclImportOptions });

                            // SclFilePath is written only while it is still empty, so a path
                            // stored by an earlier import is kept.
                            if (nso.Dso.HasProperty("SclFilePath"))
                            {
                                value = nso.Dso.GetPropertyValue("SclFilePath").ToString();
                                if (value == "")
                                {
                                    nso.Dso.SetPropertyValue("SclFilePath", sclFileName);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure inside ImportSCL returns false at once, without trying the
                            // fallback.
                            MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + Helper.GetInnerErrors(ex), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            importIsSuccess = false;
                            return false;
                        }
                        ImportSuccessful = true;
                    }
                    catch
                    {
                        // Only exceptions raised while preparing the reflective call end up here,
                        // and they switch to the fallback without telling the user.
                        ImportSuccessful = false;
                    }

                    // Fallback: the typed IPCMSCLHandler interface imports the file without the
                    // options object.
                    if (!ImportSuccessful)
                    {
                        IPCMSCLHandler pcmiec61850sclhandlerimport = (IPCMSCLHandler)nso.Kernel.GetToolDescriptorInstance("SCLHandler");
                        if (pcmiec61850sclhandlerimport == null)
                        {
                            MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + resourceManager.GetString("sclHandlerNotFound"), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return false;
                        }
                        try
                        {
                            // Same directory change as the reflective path, made before the typed
                            // ImportSCL call.
                            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                            pcmiec61850sclhandlerimport.ImportSCL(nso, sclFileName);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + Helper.GetInnerErrors(ex), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            importIsSuccess = false;
                        }
                    }
                }

            // Runs only when the tool or handler returned without an exception.
            if (importIsSuccess)
            {
                object sclIedTypeObject = null;
                // The object is fetched again by structure type and Guid. If it is gone or has no
                // data object, the method returns false even though the import itself went
                // through.
                IPCMNavigatorStructureObject navigatorStructureObject = kernel.Navigator.GetStructure(nsoFileStructureType).GetObject(nsoGuid);
                if (navigatorStructureObject == null || navigatorStructureObject.Dso == null)
                {
                    new PCMToolException(resourceManager.GetString("incompleteNso"), Category.Error);
                    return false;
                }

                if (navigatorStructureObject != null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(ipAddress) && navigatorStructureObject.Dso.HasProperty("IP"))
                        {
                            navigatorStructureObject.Dso.SetPropertyValue("IP", ipAddress);
                        }
                    }
                    catch { } // IP property wasn't available; just skip this
                }

                // Uses the SCLIedType property when the imported object has one; otherwise it
                // reads the type attribute of the first IED element in the file.
                if (navigatorStructureObject.Dso != null && navigatorStructureObject.Dso.HasProperty("SCLIedType"))
                {
                    sclIedTypeObject = navigatorStructureObject.Dso.GetPropertyValue("SCLIedType");
                }
                else
                {
                    sclIedTypeObject = GetIEDTypeFromSCL(sclFileName);
                }

                object expectedIedType = null;
                continueImport = false;
                try
                {
                    // Case-insensitive match against the resource value, e.g. a file type "abc"
                    // matches a resource value "ABC", and IEDType is then set to the resource
                    // spelling. A null type throws here, is caught, and leaves continueImport
                    // false.
                    if (resourceManager.GetString("REJ601IedType").ToString().ToUpper().Equals(sclIedTypeObject.ToString().ToUpper()))
                    {
                        expectedIedType = resourceManager.GetString("REJ601IedType").ToString();
                        continueImport = true;
                    }
                }
                catch (Exception ex)
                {
                    new PCMToolException("Finding of right IEDType failed. Stack: " + ex.StackTrace, Category.Debug);
                }

                try
                {
                    // On a mismatch, IEDType keeps its current value.
                    if (navigatorStructureObject.Dso != null && continueImport != false)
                    {
                        navigatorStructureObject.Dso.SetPropertyValue("IEDType", expectedIedType);
                    }
                    else
                    {
                        new PCMToolException(resourceManager.GetString("sclIedTypeNotValid") + ": " + sclIedTypeObject.ToString(), Category.Warning);
                    }
                }
                catch (Exception ex)
                {
                    new PCMToolException("Setting IEDType from sclIEDType failed. Stack: " + ex.StackTrace, Category.Debug);
                }
            }

            // True means the tool or handler ran without an exception and the object could be
            // found again, whether or not the IED type matched.
            return importIsSuccess;
        }

        /// <summary>
        /// Gets the protocol from linked comm object.
        /// </summary>
        /// <returns>The protocol.</returns>
        /// <param name="nso">Nso.</param>
        private string GetProtocol(IPCMNavigatorStructureObject nso)
        {
            // Start point of the upward search for a ProtocolName property.
            IPCMNavigatorStructureObject currentStructureObject = null;
            string protocol = string.Empty;

            //Get active structure
            if (!nso.Kernel.Navigator.ActiveStructure.Equals(DataStructureType.ProtocolFile_IEC61850))
            {
                //Check all structures if there are more than one comunication protocol loaded
                IPCMNavigatorStructure[] structures = nso.Kernel.Navigator.GetStructures();
                IPCMNavigatorStructure structure = null;

                // Takes the first loaded structure of type ProtocolFile_IEC61850. If there is
                // none, structure stays null and the GetObject call below throws, which the catch
                // turns into "IEC61850".
                foreach (IPCMNavigatorStructure structureTMP in structures)
                {
                    if (structureTMP.StructureType.Equals(DataStructureType.ProtocolFile_IEC61850))
                    {
                        structure = structureTMP;
                        break;
                    }
                }
                try
                {
                    //Check does IED have the commProtocol
                    if (((DataStructureObject)nso.Dso).DataStructureTypeCollection.Contains(DataStructureType.ProtocolFile_IEC61850))
                    {
                        currentStructureObject = structure.GetObject(nso.Dso);
                    }
                    else 
                    {
                        // An object that is not part of the IEC61850 structure is treated as
                        // IEC61850. A failed cast below gives the same result, and either way
                        // ImportPreConfiguration takes the .cid/.xml branch.
                        return "IEC61850";
                    }
                }
                catch
                {
                    return "IEC61850";
                }
            }
            else 
            {
                currentStructureObject = nso;
            }

            // Walks up the parent chain and returns the first ProtocolName found. It stops with an
            // empty result at the root (null parent) or at the SubstationAutomationSystem level.
            // E.g. if the IED lacks the property and its parent holds "Modbus RTU", the second
            // pass returns that, which passes the StartsWith("Modbus") test.
            while (true) 
            {
                if (currentStructureObject == null || currentStructureObject.Dso.DataStructureObjectType.Equals(DataStructureObjectType.SubstationAutomationSystem))
                    break;
                if (currentStructureObject.Dso.HasProperty("ProtocolName"))
                {
                    protocol = (string)currentStructureObject.Dso.GetPropertyValue("ProtocolName");
                    break;
                }
                currentStructureObject = currentStructureObject.GetParent();
            }
            return protocol;
        }

        /// <summary>
        /// Gets the IED name from SCL. The file is read using an XML reader, reading every line until
        /// the first record beginning with "IED".
        /// </summary>
        /// <returns>The IED name from SCL.</returns>
        /// <param name="filePath">File path with filename given as a parameter.</param>
        private string GetIEDNameFromSCL(string filePath)
        {
            // Clearing XmlResolver keeps DTDs and external entities referenced by the file from
            // being resolved.
            XmlTextReader reader = new XmlTextReader(filePath);
            reader.XmlResolver = null;
            string IEDName = string.Empty;

            try
            {
                // Matches by local name, so a namespace prefix does not matter. End tags have no
                // attributes, so only start tags match. The name attribute is null if the matching
                // element has none.
                while (reader.Read())
                {
                    if (reader.LocalName.Equals("IED") && reader.HasAttributes)
                    {
                        IEDName = reader.GetAttribute("name");
                        break;
                    }
                }
            }
            catch
            {
            }
            // Reached after a match, at end of file, or after a swallowed parse or I/O error; in
            // the last two cases the result stays empty.
            reader.Close();
            return IEDName;
        }

        /// <summary>
        /// Gets the IED type from SCL. The file is read using an XML reader, reading every line until
        /// the first record beginning with "IED".
        /// </summary>
        /// <returns>The IED type from SCL.</returns>
        /// <param name="filePath">File path.</param>
        private string GetIEDTypeFromSCL(string filePath)
        {
            // Same scan as GetIEDNameFromSCL but reads the type attribute; ImportFile uses it only
            // when the imported object has no SCLIedType property.
            XmlTextReader reader = new XmlTextReader(filePath);
            reader.XmlResolver = null;
            string IEDName = string.Empty;

            try
            {
                while (reader.Read())
                {
                    if (reader.LocalName.Equals("IED") && reader.HasAttributes)
                    {
                        IEDName = reader.GetAttribute("type");
                        break;
                    }
                }
            }
            catch
            {
            }
            reader.Close();
            return IEDName;
        }
        #region Experinmental Stuff
        /// <summary>
        /// Returns the directory holding this assembly, or the directory two levels up when its
        /// parent is named PCMFrame (any case). E.g. for an assembly in X\PCMFrame\Bin, the parent
        /// is PCMFrame, so the result becomes X.
        /// </summary>
        private string GetConPackRootDirectory()
        {
            string result = string.Empty;

            result = Path.GetDirectoryName(this.GetType().Assembly.Location);
            if (string.Compare((Directory.GetParent(result)).Name, "PCMFrame", true) == 0)
            {
                result = Directory.GetParent(result).Parent.FullName;
            }
            return result;
        }

        /// <summary>
        /// Returns "2003" whichever way the directory check turns out.
        /// </summary>
        private string GetSupportedSCLShemaVersion()
        {
            string result = string.Empty;

            result = Path.GetDirectoryName(this.GetType().Assembly.Location);
            if (string.Compare((Directory.GetParent(result)).Name, "PCMFrame", true) == 0)
            {
                return "2003";
            }
            return "2003";
        }
        #endregion
    }
}
