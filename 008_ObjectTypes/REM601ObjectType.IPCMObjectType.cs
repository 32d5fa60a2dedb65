/*
 * Provides the core behaviour of the REM601 object type in this partial class: setup, tree and
 * project event wiring, property and menu contributions, a PC-to-device time synchronization,
 * configuration wizard handling, and localized string lookup. Initialize must run first, because
 * it stores the kernel, builds the property handler and loads the object type settings that
 * ObjectTools and the other properties return later. Project open and close events attach and
 * detach a resync handler, which refreshes a device's functions when another tool changes the
 * tree. The time synchronization runs entirely through the commhelper field and discards it when
 * done. Wizard state lives in activeWizNso and _isFinishClick, and the wizard's close handler
 * resets both.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.ComponentModel;
using System.Xml;
using Microsoft.Win32;
using Crownwood.DotNetMagic.Controls;
using System.ComponentModel.Design;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.PCMInterfaces.CMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.COUGAR.ConfigurationWizard;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces.Tools.CRW;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Data.Events;
using DRAVEVIO.PCM.ObjectTypes;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
    /// <summary>
    /// ConnPAck object type for REM601 Ied
    /// </summary>
    
    internal partial class REM601ObjectType : IPCMCDSDispatcherBroker, IPCMCDSTypeDataBroker,
                                             IPCMParameterDispatcherBrokerWithIedNso,
                                             IPCMParameterTypeDataBroker, IPCMParameterTypeDataInterfaceVersionBroker,
                                             IPCMParameterDispatcherInterfaceVersionBroker, IPCMParameterForCommunicationBroker,
                                             IPCMGetLanguageMappedParameterDataBroker,
                                             IPCMSCLHandler, ISCLTypeDataBroker,
                                             ISCLDispatcherBroker, IPCMMenuForCommunicationBroker,
                                             IPCMStructureHooks, IPCMDocumentViewer, IPropertyDescriptorBroker,IPCMObjectType_v4,IPCMObjectType_v3, IPCMObjectType_v2,
                                             IPCMProjectExplorerControl_v2, IPCMProjectExplorerControl, IPCMObjectType,
                                             IPCMConfigurationWizardBroker, IPCMCommunicationMode_v2, IPCMIedOnlineHelp,
                                             IPCMLocalization_v3, IPCMLocalization_v2, IPCMLocalization,IDisposable,
                                             IPCMIEDConnectionStatus, IPCMTemplateBroker, IPCMEventListDispatcherBroker,
                                             IPCMEVTCapabilityBroker, IPCMTransactionDispatcherBroker, IPCMSignalMonitoringDispatcherBroker,
                                             IPCMSMTCapabilityBroker,IPCMDRDispatcherBroker_V2,
                                             IPCMDRDispatcherBroker,IPCMProjectHooks
    {

        #region IPCMControl Members

        /// <summary>
        /// The initializer for the object type.  This will subscribe to events in navigator, data server, command manager etc.
        /// </summary>
        public void Initialize(IPCMKernel kernel)
        {
            // Stored before anything else, because the project event handlers, the resync handler
            // and the ObjectTools getter all read the kernel through this field.
            _kernel = kernel;
            
            // Each handler field is filled from this object type's fields, so later changes to
            // those fields do not reach the handler. For example, setting IEDType after this point
            // leaves propertyHandler.IEDType unchanged.
            propertyHandler = new PropertyHandler(kernel);
            // Both the application designs path and the package version come from the embedded
            // resources, and the designs path is combined under the object type's install
            // location.
            propertyHandler.ADFileLocation = Path.Combine(_REM601Location, resourceManager.GetString("APPLICATION_DESIGNS_PATH").ToString());
            propertyHandler.ProductTypeCode = productTypeCodeREM601;
            propertyHandler.IEDType = REM601Type;
            propertyHandler.Revision = revisionREM601;
            propertyHandler.Communication_Port = comPortREM601;
            propertyHandler.Baud_Rate = baudRateREM601;
            propertyHandler.Parity_ = parityREM601;
            propertyHandler.Station_Address = stationAddressREM601;
            propertyHandler.ConPackRevision = resourceManager.GetString("connpackVersion").ToString();
            propertyHandler.Location = Location;

            // Loads the data servers, object tools, accepted parent names and visibility flags
            // from the configuration XML in the install folder. A missing file or a missing
            // attribute throws here and stops initialization.
            GetObjectDetails(Path.Combine(Location, "ConnPackConfigV01.xml"));

            // The resync subscription cannot be made here. It is attached only after a project
            // opens and detached after it closes, through these two handlers.
            Data.ProjectDataServer ps = kernel.ProjectDataServer as Data.ProjectDataServer;
            ps.OpenProjectPostEvent += new Data.Events.ProjectOpenedPostEventHandler(pds_OpenProjectPostEvent);
            ps.CloseProjectPostEvent += new Data.Events.ProjectClosedPostEventHandler(pds_CloseProjectPostEvent);
           
        }

        // Removes the resync handler on project close. A new delegate built over the same target
        // and method compares equal to the one added on open, so this unsubscribe removes that
        // earlier subscription.
        void pds_CloseProjectPostEvent(object sender, ProjectClosedPostEventArgs e)
        {
                IPCMConfigurationDataServer cds = _kernel.GetServiceTool("ConfigurationDataServer") as IPCMConfigurationDataServer;

                if (cds != null)
                {
                    cds.CDSResyncControlsEvent -= new CDSResyncControlsEventHandler(REF601_CDSResyncControlsEvent);

                }
        }

        // Looks up the configuration data server after each project opens and subscribes to its
        // resync event. If the service is not available, the subscription is skipped.
        void pds_OpenProjectPostEvent(ProjectOpenedPostEventArgs e)
        {
            IPCMConfigurationDataServer cds = _kernel.GetServiceTool("ConfigurationDataServer") as IPCMConfigurationDataServer;

            if (cds != null)
            {
                 cds.CDSResyncControlsEvent += new CDSResyncControlsEventHandler(REF601_CDSResyncControlsEvent);
                
               
            }
        }
      
        // Refreshes a device's functions after a tree resync, but only when the change comes from
        // a tool whose name contains the fixed text checked below. The root id is looked up in the
        // navigator tree, and the work is done only for a node whose IEDType equals the type name
        // stored in the resources.
        void REF601_CDSResyncControlsEvent(IPCMTool originatorTool, Guid rootObjectId)
        {
            IPCMNavigatorStructureObject ieNso = null;
            bool isRefObject = false;
            try
            {
                if ((originatorTool != null) && originatorTool.Name.Contains("ACT"))
                {
                    IPCMNavigatorStructure pnStructure = _kernel.Navigator.GetStructure(DataStructureType.PwstNavigatorTree);
                    if (pnStructure != null)
                    {
                        // The root id may not exist in this tree. In that case ieNso stays null
                        // and nothing happens.
                        ieNso = pnStructure.GetObject(rootObjectId);
                    }
                    if (ieNso != null && ieNso.Dso != null)
                    {
                        if (ieNso.Dso.HasProperty("IEDType"))
                        {
                            String iedType = ieNso.Dso.GetPropertyValue("IEDType").ToString();
                            if (iedType == resourceManager.GetString("IedType").ToString())
                                isRefObject = true;
                            if (isRefObject)
                            {
                                // A new utilities instance is created for each qualifying resync,
                                // and it synchronizes the functions under the device node.
                                ConPackUtilities.ConPackUtilities conPackUtilities = new ConPackUtilities.ConPackUtilities();
                                conPackUtilities.SynchronizeFunctions(ieNso);
                            }                           
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure produces two messages: a localized error for the user and the raw
                // exception text at debug level.
                new PCMToolMessage(resourceManager.GetString("Err_UpdPlantStr").ToString(), Category.Error);
                new PCMToolMessage(ex.Message, Category.DebugError);
            }
        }
#endregion

        #region IPCMObjectType Members

        /// <summary>
        /// caption for the object type defined above
        /// </summary>
        [LocalizableCategory("CaLbl_Appearance")]
        [DRAVEVIO.PCM.PCMInterfaces.GlobalizedProperty("PrLbl_Caption", Table = "REM601ObjectTypeResources.resx")]
        public string Caption
        {
            // Caption and Name both return the same _name field.
            get { return _name; }
        }

        /// <summary>
        /// This property is obsolete, since ObjectType can be used with any IED description file using the 103 protocol.
        /// </summary>
        [Browsable(false)]
        [Obsolete("This property is no more used.It cannot be removed due to backward compatibility requirement.",true)]
        public string[] DataServers
        {
            // With the error flag set on Obsolete, any compiled reference to this property is a
            // build error, although the interface still exposes it.
            get { return _dataServers; }
        }

        /// <summary>
        /// description given to this particular object type
        /// </summary>
        [LocalizableCategory("CaLbl_Appearance")]
        [DRAVEVIO.PCM.PCMInterfaces.GlobalizedProperty("PrLbl_Description", Table = "REM601ObjectTypeResources.resx")]
        public string Description
        {
            // Read from the embedded resources on every access.
            get { return resourceManager.GetString("description"); }
        }

        /// <summary>
        /// Property to specify the xml file location associated with the object type derived
        /// </summary>
        [Browsable(false)]
        public string Location
        {
            get { return _REM601Location; }
        }

        /// <summary>
        /// Reference to the pic file associated with the IED
        /// </summary>
        [Browsable(false)]
        public string Group
        {
            get { return _iedfamily; }
        }

        /// <summary>
        /// An image for the object type in the form.MICore handles
        /// exceptions associated with this property
        /// </summary>
        [Browsable(false)]
        public System.Drawing.Image Icon
        {
            get
            {
                try
                {

                    // If the icon file exists it is loaded from disk. Otherwise a blank 16 by 16
                    // bitmap is returned, so callers always get an image.
                    if (File.Exists(_icon))
                    {
                        Image img = Image.FromFile(_icon);
                        return img;
                    }
                    else
                    {
                        Bitmap bmp = new Bitmap(16, 16);
                        IntPtr hBmp = bmp.GetHbitmap();
                        Image img = Image.FromHbitmap(hBmp);
                        return img;
                    }
                }
                catch
                {
                    // Any load failure, such as an unreadable or invalid image file, also falls
                    // back to the blank 16 by 16 bitmap instead of throwing.
                    Bitmap bmp = new Bitmap(16, 16);
                    IntPtr hBmp = bmp.GetHbitmap();
                    Image img = Image.FromHbitmap(hBmp);
                    return img;
                }

            }
        }

        /// <summary>
        /// The name of the XML file to set,better if the iedtype come to be the file name.
        /// </summary>
        [Browsable(false)]
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// returns the object tools
        /// </summary>
        [PCMPropertyAppendContent(true), Browsable(false)]
        public string[] ObjectTools
        {
            get
            {
                // Reading this property has side effects: it clears appdata_version and may
                // rewrite the Location and SclFilePath properties of the selected device before
                // returning the tool list from the configuration file.
                appdata_version = "";

                //Added for EHV-Variant : Start
                IPCMNavigatorStructureObject pcmStructureObject = null;

               
                // The properties are corrected only while the navigator tree is the active
                // structure. Other structures skip straight to returning the tools.
                if (_kernel.Navigator.ActiveStructure.StructureType == DRAVEVIO.PCM.Data.EnumTypes.DataStructureType.PwstNavigatorTree)
                {

                    pcmStructureObject = _kernel.Navigator.ActiveStructure.SelectedObject;

                    if (pcmStructureObject != null)
                    {
                        // Walks up from the selected node, which may be a child of the device, to
                        // the nearest SubSystemFolder ancestor or to the node itself if it is one.
                        // If no such ancestor exists, the walk ends at null and nothing is
                        // changed.
                        while (pcmStructureObject != null && pcmStructureObject.Dso.DataStructureObjectType != DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.SubSystemFolder)
                            pcmStructureObject = pcmStructureObject.GetParent();
                        if (pcmStructureObject != null && pcmStructureObject.Dso.DataStructureObjectType == DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.SubSystemFolder)
                        {

                            /*Added to handle a scenario, where the device was copied from one location and pasted on another location and plant structure is synchronized.
                             *Here the value of Location property of the device is updated with current path and same is used to refresh the object tool.
                             */
                            if (pcmStructureObject.Dso.HasProperty("Location"))
                            {
                                // The Location property is rewritten when it is empty or differs
                                // from this object type's install path, for example after a device
                                // has been copied and pasted elsewhere.
                                if (String.IsNullOrEmpty(pcmStructureObject.Dso.GetPropertyValue("Location").ToString()) || !pcmStructureObject.Dso.GetPropertyValue("Location").ToString().Equals(Location))
                                {
                                    if (!(pcmStructureObject.Dso.GetPropertyValue("Location").ToString().Equals(Location)))
                                        pcmStructureObject.Dso.SetPropertyValue("Location", Location);
                                }
                            }
                            if (pcmStructureObject.Dso.HasProperty("SclFilePath"))
                            {
                                // SclFilePath is expected to be the node's temporary directory
                                // plus the node GUID with an .xml extension. The comparison
                                // ignores case, so a path that differs only in letter case is left
                                // as it is.
                                if (!pcmStructureObject.Dso.GetPropertyValue("SclFilePath").ToString().Equals(System.IO.Path.Combine(ConPackUtilities.ConPackUtilities.GetTempDirPath(pcmStructureObject), pcmStructureObject.GuidValue.ToString() + ".xml"), StringComparison.InvariantCultureIgnoreCase))
                                    pcmStructureObject.Dso.SetPropertyValue("SclFilePath", (Path.Combine(ConPackUtilities.ConPackUtilities.GetTempDirPath(pcmStructureObject), pcmStructureObject.GuidValue.ToString() + ".xml")));
                            }

                        }


                    }


                }

                // This second walk up to the device folder runs whatever structure is active, but
                // its result does not change the returned value.
                pcmStructureObject = _kernel.Navigator.ActiveStructure.SelectedObject;
                if (pcmStructureObject != null)
                {
                    while (pcmStructureObject != null && pcmStructureObject.Dso.DataStructureObjectType != DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.SubSystemFolder)
                        pcmStructureObject = pcmStructureObject.GetParent();
                }
                //Added for EHV-Variant: End

                return _objectTools;
            
                
            }
        }

        /// <summary>
        /// Check for parents
        /// </summary>
        [Browsable(false)]
        public bool ParentControlByNameEnabled
        {
            get { return true; }
        }
        /// <summary>
        /// Does this object type has control over what nodes it can be a parent to.
        /// </summary>
        [Browsable(true)]
        public bool ParentControlByTypeEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// The type of this object type
        /// </summary>
        [Browsable(false)]
        public DataStructureObjectType Type
        {
            // Device nodes of this type are created as SubSystemFolder objects, which is the node
            // type the other handlers here check for.
            get { return DataStructureObjectType.SubSystemFolder; }
        }

        /// <summary>
        /// specifies whether the object type node (in Project tree) is hidden or not.
        /// </summary>
        [Browsable(false)]
        public bool Visible
        {
            get { return true; }
        }

        [LocalizableCategory("CaLbl_Hardware")]
        [DRAVEVIO.PCM.PCMInterfaces.GlobalizedProperty("PrLbl_IEDType", Table = "REM601ObjectTypeResources.resx"), Browsable(false)]
        public string IEDType
        {
            // The value is copied into the property handler only during Initialize, so a later set
            // changes what this property returns but not the handler.
            get { return REM601Type; }
            set { REM601Type = value; }
        }

        /// <summary>
        /// /// <summary>
        /// returns the contributed verb for this object type
        /// </summary>
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        public PCMVerbCollection GetVerbs(IPCMNavigatorStructureObject nso)
        {
            // Returns exactly one verb. When the kernel's product ID matches the fixed identifier,
            // ignoring case, that verb opens the configuration wizard. Otherwise it is the
            // PC-to-device time synchronization.
            PCMVerbCollection verbs = new PCMVerbCollection();

            if (string.Compare(nso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                PCMVerb verb = new PCMVerb(resourceManager.GetString("wizardname"));
                verb.Click += new PCMVerbEventHandler(objectTypeCommunicationWizard_Click);
                verbs.Add(verb);
            }
            else
            {
                //NOTE: Project explorer will display the verb in the menu as the same order as in the list.
                PCMVerb verbTimeSynch_PCIED = new PCMVerb(resourceManager.GetString("synchTimePCIED"));
                verbTimeSynch_PCIED.Click += new PCMVerbEventHandler(synchTimePC_IED_Click);
                verbs.Add(verbTimeSynch_PCIED);
            }
            return verbs;
        }
    
        /// <summary>
        /// Verb event handler for synchronizing the time of PC into IED.
        /// One-way-Time-Synchronization: Time synch from PC into IED.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void synchTimePC_IED_Click(object sender, PCMVerbEventArgs e)
        {
            bool load = false;
            bool valData = false;
            // Holds one entry per clock field, keyed by the register address string read from the
            // resources.
            Hashtable sysDateTime = new Hashtable(7);
            ArrayList sortedDateTimeKeys = new ArrayList(7);
            try
            {
                // A fresh helper is created here if needed and set back to null in the finally
                // block, so each click uses its own connection helper.
                if (commhelper == null)
                {
                    commhelper = new CommunicationHelper();
                }

                if (e.Nso.Dso.DataStructureObjectType == DataStructureObjectType.SubSystemFolder)
                {

                    // Only SubSystemFolder nodes are handled. The online check sets the helper's
                    // session state, which the next line reads.
                    load = commhelper.IsDeviceOnline(e.Nso, ConPackUtilities.ConPackUtilities.ConnPackDispatcher.ObjectType).Value;
                    // Time synchronization works only over a Modbus session. An online device
                    // reached through another session is reported as unsupported, and the method
                    // returns before any form is shown.
                    if (load && !commhelper.ModbusSession)
                    {
                        new PCMToolMessage(resourceManager.GetString("iec103NotSupported"), Category.Error, "", e.Nso.Caption);
                        return;
                    }
                    if (load)
                    {
                        // The status form is run on a separate thread, and Join blocks this
                        // handler until that thread finishes. Only then does writing begin.
                        Thread showForm = new Thread(new ThreadStart(formStatusTimeSynch));
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                        showForm.Start();
                        showForm.Join();

                        if (e.Nso.Dso.HasProperty("Station_Address"))
                        {
                            // Only devices that have a Station_Address property are synchronized.
                            // That address is converted to a byte, so a value above 255 throws and
                            // is reported by the catch below.
                            sysDateTime = getSystemDateTime();
                            sortedDateTimeKeys.AddRange(sysDateTime.Keys);
                            // The address keys are strings, so they are sorted as text and then
                            // reversed. The clock fields are written in descending text order of
                            // their addresses.
                            sortedDateTimeKeys.Sort();
                            sortedDateTimeKeys.Reverse();

                            foreach (Object dateTimeKey in sortedDateTimeKeys)
                            {
                                // Each field is tried up to three times. After a successful write
                                // the loop pauses 200 ms and moves on to the next field.
                                for (int count = 0; count < 3; count++)//To write the parameter 3 times incase of any communication failures.
                                {
                                    load = commhelper.WriteParameter(Convert.ToByte(e.Nso.Dso.GetPropertyValue("Station_Address")), Convert.ToUInt16(dateTimeKey), Convert.ToInt16(sysDateTime[dateTimeKey]));
                                    
                                    if (load)
                                    {
                                        System.Threading.Thread.Sleep(200);
                                        break;
                                    }
                                }
                                // If all three attempts for a field fail, no further fields are
                                // written and validation is skipped, so the failure message is
                                // shown.
                                if (!load)
                                    break;
                            }
                            if (load)
                            {
                                valData = validateIEDDateTime(sysDateTime, (e.Nso.Dso.GetPropertyValue("Station_Address").ToString()));                               
                            }
                            // The success message needs both a complete write and a read-back that
                            // matches.
                            if (valData)
                            {
                                MessageBox.Show(resourceManager.GetString("messTimeSynchSucces"), e.Nso.Caption, MessageBoxButtons.OK, MessageBoxIcon.None);
                            }
                            else
                            {
                                MessageBox.Show(resourceManager.GetString("messTimeSynchFail"), e.Nso.Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }

                        }
                    }
                    else
                    {
                        // An offline device is reported as an information-level exception, and no
                        // write is attempted.
                        new PCMToolException(resourceManager.GetString("messOfflineIED"), Category.Information);
                    }

                }

            }
            catch (Exception ex)
            {
                // On any exception the status form is hidden and disposed before the error is
                // reported.
                frmTimeSyncStatus.Visible = false;
                frmTimeSyncStatus.Dispose();
                new PCMToolMessage(ex.Message, Category.Error);
            }
            finally
            {
                // Clearing the helper here makes the next click create a new one, even after an
                // exception or an early return.
                commhelper = null;
            }
        }

        /// <summary>
        /// To get the System date and time values in the hash table
        /// </summary>
        /// <returns></returns>
        Hashtable getSystemDateTime()
        {

            // Six entries are added: day, month, two-digit year, hour, minute and second. Each is
            // keyed by its register address string from the resources and stored as a 16-bit
            // value.
            Hashtable sysDateTimeTable = new Hashtable(7);
            try
            {

                sysDateTimeTable.Add(resourceManager.GetString("RTCDayAddr"), Convert.ToInt16(DateTime.Now.Day));
                sysDateTimeTable.Add(resourceManager.GetString("RTCMonthAddr"), Convert.ToInt16(DateTime.Now.Month));
                // Only the last two digits of the four-digit year are kept, so a year ending in 09
                // is stored as 9.
                sysDateTimeTable.Add(resourceManager.GetString("RTCYearAddr"), Convert.ToInt16(DateTime.Now.Year.ToString().Substring(2, 2)));
                sysDateTimeTable.Add(resourceManager.GetString("RTCHourAddr"), Convert.ToInt16(DateTime.Now.Hour));
                sysDateTimeTable.Add(resourceManager.GetString("RTCMinAddr"), Convert.ToInt16(DateTime.Now.Minute));
                sysDateTimeTable.Add(resourceManager.GetString("RTCSecAddr"), Convert.ToInt16(DateTime.Now.Second));
            }
            catch (System.Exception ex)
            {
                // Rethrows with the message only, so the original exception type and stack trace
                // are lost to the caller.
                throw new System.Exception(ex.Message);
            }

            return sysDateTimeTable;
        }

        /// <summary>
        /// To validate the date and time values written into the IED. 
        /// This validation is done by reading around 3 values. Ex: Day, Month, Year and Hour.
        /// </summary>
        /// <param name="sysDateTime"></param>
        /// <returns></returns>
        bool validateIEDDateTime(Hashtable sysDateTime, string stationAddr)
        {
            // Reads back a block of seven registers starting at the day address. The device is
            // treated as synchronized only if day, month, year and hour, in register order, match
            // the values that were written.
            bool load = false;
            int[] reg = new int[7];
            try
            {

                for (int count = 0; count < 3; count++)//To read the parameter 3 times incase of any communication failures.
                {
                    // Up to three read attempts are made. A successful read leaves the values in
                    // reg and stops the retries.
                    load = commhelper.ReadParameter(Convert.ToByte(stationAddr), (int)DataServerType.WSDataServer, Convert.ToUInt16(resourceManager.GetString("RTCDayAddr")), Convert.ToUInt16(reg.Length), ref reg);
                    if (load)
                    {
                        // The read flag is cleared so the result depends only on the comparison
                        // below, not on whether the read succeeded.
                        load = false;
                        break;
                    }
                }
                // If every read failed, reg stays all zeros. The day value written is always at
                // least 1, so the comparison fails and false is returned.
                string iedDay = Convert.ToString(reg.GetValue(0));
                string iedMonth = Convert.ToString(reg.GetValue(1));
                string iedYear = Convert.ToString(reg.GetValue(2));
                string iedHour = Convert.ToString(reg.GetValue(3));

                // Minutes and seconds are not checked, so a read-back that happens a few seconds
                // or minutes after the write still matches.
                string sysDay = sysDateTime[resourceManager.GetString("RTCDayAddr")].ToString();
                string sysMonth = sysDateTime[resourceManager.GetString("RTCMonthAddr")].ToString();
                string sysYear = sysDateTime[resourceManager.GetString("RTCYearAddr")].ToString();
                string sysHour = sysDateTime[resourceManager.GetString("RTCHourAddr")].ToString();

                if (string.Equals(iedDay, sysDay, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(iedMonth, sysMonth, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(iedYear, sysYear, StringComparison.InvariantCultureIgnoreCase) &&
                    string.Equals(iedHour, sysHour, StringComparison.InvariantCultureIgnoreCase))
                {
                    load = true;
                    // The status form is disposed only on a match. On a mismatch it is left for
                    // the caller to handle.
                    frmTimeSyncStatus.Dispose();
                }
                
            }
            catch (System.Exception ex)
            {
                load = false;
                throw new System.Exception(ex.Message);
            }
            return load;
        }


        /// <summary>
        /// Event handler for the PCM wizard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void objectTypeCommunicationWizard_Click(object sender, PCMVerbEventArgs e)
        {
            PCMConfigurationWizard.PCMConfigurationWizard wiz = new PCMConfigurationWizard.PCMConfigurationWizard((IPCMNavigatorStructureObject)e.Nso);
            wiz.EnableNextButton = Status.Default;
            wiz.MinimizeBox = false;
            wiz.MaximizeBox = false;
            // Places the wizard centred horizontally, with its top at a quarter of the
            // working-area height minus a quarter of its own height.
            wiz.Location = new Point((Screen.PrimaryScreen.WorkingArea.Width / 2) - (wiz.Size.Width / 2), (Screen.PrimaryScreen.WorkingArea.Height / 4) - (wiz.Size.Height / 4));
            wiz.StartPosition = FormStartPosition.Manual;
            wiz.FormBorderStyle = FormBorderStyle.FixedToolWindow;

            //For Performance Issue
            IntPtr ptr = wiz.Handle;
            // Reading Handle on the line above creates the window handle. BeginInvoke below needs
            // that handle, or it throws.
            new PCMToolMessage("Got wizard window handle: " + wiz.Handle.ToString(), Category.DebugError);
            // The node is stored so the close handler can delete it if the wizard is cancelled.
            activeWizNso = e.Nso;
            wiz.FinishClick += new EventHandler(configWizard_FinishClick);
            wiz.FormClosed += new FormClosedEventHandler(configWizard_FormClosed);
            // ShowDialog is queued through the wizard's message loop, so this click handler
            // returns at once and does not block the caller.
            wiz.BeginInvoke(new InvokeDelegate(wiz.ShowDialog));
        }

        /// <summary>
        /// Event handler for cleanup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void configWizard_FormClosed(object sender, FormClosedEventArgs e)
        {

            IPCMNavigatorStructure obStructure = null;
            bool isCOMRef = false;

            try
            {
                // Cleanup runs only when the wizard closes without Finish having been clicked
                // first, a node was stored, and the kernel is not in debug mode.
                if (!_isFinishClick && activeWizNso != null && !activeWizNso.Kernel.DebugModeEnabled)
                {
                    if (_iedNso != null && _iedNso.Dso.DataStructureObjectType == DataStructureObjectType.SubSystemFolder)
                    {
                        // isCOMRef is set only when the cached _iedNso is a device folder and its
                        // kernel's product ID matches the fixed identifier, ignoring case.
                        if (string.Compare(_iedNso.Kernel.ProductID, "COM600", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            isCOMRef = true;
                        }
                    }

                    // Removes the node's entry from the transaction structure first, if one exists
                    // for its data object.
                    obStructure = _kernel.Navigator.GetStructure(DataStructureType.TransactionDataStructure);
                    if (obStructure.GetObject(activeWizNso.Dso) != null)
                    {
                        obStructure.DeleteObject(obStructure.GetObject(activeWizNso.Dso));
                    }
                    // The node itself is deleted from the active structure only when isCOMRef is
                    // false.
                    if (!isCOMRef)
                    {
                        activeWizNso.Kernel.Navigator.ActiveStructure.DeleteObject(activeWizNso);
                    }
                }
            }
            catch
            {
                // Any failure during deletion is reported as a localized error, and the finally
                // block still resets the wizard state.
                new PCMToolMessage(resourceManager.GetString("canNotDeleteObject"), Category.Error);
            }
            finally
            {
                // Always resets the wizard state so the next wizard starts clean, whether the
                // close was a cancel, a finish or a failed deletion.
                DisposeConfigWizardObject();
                activeWizNso = null;
                _isFinishClick = false;
            }
        }

        #region DisposeConfigWizardObject
        ///<summary>
        ///This method handles all the disposing functions related to the _configWizard
        ///</summary>
        private void DisposeConfigWizardObject()
        {
            // Unhooks both wizard events before disposing the wizard control, so a wizard that is
            // still alive cannot call back into this object type.
            if (_configWizard != null)
            {
                _configWizard.FinishClick -= new EventHandler(configWizard_FinishClick);
                _configWizard.FormClosed -= new FormClosedEventHandler(configWizard_FormClosed);

                if (_configWizard.GetWizardControl() != null)
                {
                    _configWizard.GetWizardControl().Dispose();
                }
                _configWizard = null;
            }
        }
        #endregion DisposeConfigWizardObject

        /// <summary>
        /// Event handler for finish click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void configWizard_FinishClick(object sender, EventArgs e)
        {
            // Marks the close that follows as a completed run. Clearing activeWizNso also stops
            // the close handler from deleting the node.
            _isFinishClick = true;
            activeWizNso = null;
        }
        #endregion
        #region GetConfigurationWizard
        /// <summary>
        /// Returns COUGAR single Ied configuration Wizard
        /// </summary>
        /// <returns></returns>
        public IPCMConfigurationWizard GetConfigurationWizard()
        {
            // Each call creates and caches a new wizard instance, replacing the one cached before.
            _objWizard = new DRAVEVIO.PCM.COUGAR.ConfigurationWizard.ConfigurationWizard();
            return _objWizard;
        }
        #endregion GetConfigurationWizard
        #region Hide properties
        private static void SetBrowsableAttribute(PropertySpec ps, bool yes)
        {
            // Only the first BrowsableAttribute in the array is replaced. A property without one
            // is left unchanged.
            for (int i = 0; i < ps.Attributes.Length; i++)
            {
                if (ps.Attributes[i].GetType() == typeof(System.ComponentModel.BrowsableAttribute))
                {
                    ps.Attributes[i] = yes ? BrowsableAttribute.Yes : BrowsableAttribute.No;
                    break;
                }
            }
        }
        #endregion Hide properties
#region Private methods

        private void GetObjectDetails(String IEDDescFileName)
        {
            XmlDocument xDoc = new XmlDocument();
            // The XPath returns only the first ObjectType element under ObjectTypes. Load and
            // attribute access throw if the file or a required attribute is missing.
            xDoc.Load(IEDDescFileName);
            XmlNode objectTypeNode = xDoc.SelectSingleNode("//ConnPackConfig//ObjectTypes//ObjectType");

            // DataServers and ParentsByName are split on commas, while ObjectTools is split on
            // semicolons.
            this._dataServers = Convert.ToString(objectTypeNode.Attributes["DataServers"].Value).Split(',');
            this._objectTools = Convert.ToString(objectTypeNode.Attributes["ObjectTools"].Value).Split(';');
            this._getAcceptedParentsByName = Convert.ToString(objectTypeNode.Attributes["ParentsByName"].Value).Split(',');
            // An empty flag attribute defaults to true. Any other value must parse as a boolean,
            // or Convert throws.
            if (objectTypeNode.Attributes["Visible"].Value != "")
                _visible = Convert.ToBoolean(objectTypeNode.Attributes["Visible"].Value);
            else
                _visible = true;
            if (objectTypeNode.Attributes["ParentControlByTypeEnabled"].Value != "")
                _parentControlByTypeEnabled = Convert.ToBoolean(objectTypeNode.Attributes["ParentControlByTypeEnabled"].Value);
            else
                _parentControlByTypeEnabled = true;
            if (objectTypeNode.Attributes["ParentControlByNameEnabled"].Value != "")
                _parentControlByNameEnabled = Convert.ToBoolean(objectTypeNode.Attributes["ParentControlByNameEnabled"].Value);
            else
                _parentControlByNameEnabled = true;
          
        }
#endregion
        #region IPCMObjectType_v2 Members
        /// <summary>
        /// This method initializes the properties of the iedtype dso with the reference revision dso values
        /// </summary>
        /// <param name="dso"></param>
        /// <param name="objectType"></param>
        public void InitializePropertyAttributes(IDataStructureObject dso, IPCMObjectType objectType)
        {
            if (dso.HasProperty("IEDType"))
            {
                // Each property named REVISION followed by a suffix is shown only when the suffix
                // matches the IEDType value, ignoring case. For example, with IEDType "abc",
                // REVISIONABC becomes browsable and REVISIONXYZ is hidden.
                String IEDTypeName = dso.GetPropertyValue("IEDType").ToString().ToUpperInvariant();

                foreach (PropertySpec ps in dso.GetPropertyTable().Properties)
                {
                    // Names shorter than eight characters are skipped, so the eight-character
                    // Substring below cannot fail. A property named exactly Revision has an empty
                    // suffix and is shown only when IEDType is empty.
                    if (ps.Name.Length > 7)
                        if (ps.Name.ToUpperInvariant().Substring(0, 8) == "REVISION")
                        {
                            if (IEDTypeName == ps.Name.ToUpperInvariant().Substring(8))
                            {
                                SetBrowsableAttribute(ps, true);
                            }
                            else
                                SetBrowsableAttribute(ps, false);

                        }                                    
                }
            }
        }

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            import = null;
            // Releases the references to the importer and the kernel, and nothing else.
            _kernel = null;
            
        }
        #endregion
        #region IPCMConfigurationWizardBroker Members

        /// <summary>
        /// Method to import the configuration from a specified XML file
        /// </summary>
        /// <param name="nso"></param>
        /// <param name="fileName">Serialized xml file containing the configuration</param>
        public void ImportConfigurationFromWizard(IPCMNavigatorStructureObject nso, string fileName)
        {
            import.ImportPreConfiguration(nso, false, false, fileName);
        }

        #endregion
        #region IPCMCommunicationMode Members
        /// <summary>
        /// To get list of communication protocols supported by COUGAR object type 
        /// </summary>
        [Browsable(false)]
        public PCMProtocolDefinition_v2[] SupportedProtocols
        {
            get
            {
                // A single protocol definition is built with an empty port list, and a new array
                // is returned on every access.
                List<PCMCommunicationPortDefinition_v2> commPorts = new List<PCMCommunicationPortDefinition_v2>();
                PCMProtocolDefinition_v2 supportedProtocol = new PCMProtocolDefinition_v2("IEC61850", 100, "V203", FileTransferType.EventFilesOnly, ParameterAccessType.ReadAllParameters, commPorts.ToArray(), true, 0);
                PCMProtocolDefinition_v2[] supportedProtocols ={ supportedProtocol };
                return supportedProtocols;
            }
        }
        #endregion

        #region IPCMIedOnlineHelp Members

        public string GetIedHelpFile(System.Globalization.CultureInfo currentCulture, DRAVEVIO.PCM.PCMInterfaces.Terminology symbolStandard)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion
        #region IPCMLocalization_v3 Members
        /// <summary>
        /// This method returns the string in the appropriate culture, if passed as arguments, else defaults to english.
        /// </summary>
        /// <param name="name">resourceKey</param>
        /// <param name="currentCulture">language to be passed</param>
        /// <param name="symbolStandard">symbol standard to be passed</param>
        /// <returns></returns>
        public string GetString(string name, System.Globalization.CultureInfo currentCulture, DRAVEVIO.PCM.PCMInterfaces.Terminology symbolStandard)
        {

            string dirwithculture = "";
            string resfilepath = "";
            System.Resources.ResourceManager allResMng;
            string versionsubdir = "";

            // The culture's full name is tried first, for example en-US.
            versionsubdir = currentCulture.Name; // for eg./ en-US, es-ES


            // navigate to the folder structure to find the correct resource file.
            if (!System.IO.Directory.Exists(Path.Combine(Path.Combine(GetThisDescriptionFileDirectory(), resourceManager.GetString("str_LngSuprt").ToString()), versionsubdir)))
            {
                // If the full-name folder is missing, only the two-letter language part is used.
                // For example, es-ES falls back to es.
                versionsubdir = currentCulture.Name.Substring(0, 2);//handling similar cultures//defaults to first two characters if the dlls of specific culture is not available
            }
            if (currentCulture != null && currentCulture.Name != null && versionsubdir.Length > 1)
            {
         
                dirwithculture = Path.Combine(Path.Combine(GetThisDescriptionFileDirectory(), resourceManager.GetString("str_LngSuprt").ToString()), versionsubdir);
            }
            else
            {
                new PCMToolMessage(resourceManager.GetString("msg_CurCulNullrEmpty").ToString(), Category.DebugError);
                return name;
            }

            // If the language folder is also missing, EN is used instead.
            if (!System.IO.Directory.Exists(dirwithculture))
            {
             
                new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": " + currentCulture.Name + ". " + resourceManager.GetString("defaulting"), Category.DebugError);
                dirwithculture = System.IO.Path.Combine(System.IO.Path.Combine(GetThisDescriptionFileDirectory(), resourceManager.GetString("str_LngSuprt").ToString()), "EN");
            }
            // The symbol standard's name picks a subfolder. If that subfolder is missing, an IEC
            // sibling folder under the same language is used.
            dirwithculture = System.IO.Path.Combine(dirwithculture, symbolStandard.ToString());//symbol standard directory
            if (!System.IO.Directory.Exists(dirwithculture))
            {
               
                
                new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": " + symbolStandard.ToString() + ". " + resourceManager.GetString("defaulting"), Category.DebugError);
                dirwithculture = System.IO.Path.Combine(System.IO.Directory.GetParent(dirwithculture).FullName, "IEC");
            }
            // The lookup goes ahead only if the expected resource file exists in the chosen
            // folder. Otherwise the key itself is returned.
            resfilepath = System.IO.Path.Combine(dirwithculture, AD_RES_PATH + resourceManager.GetString("str_rsce").ToString());

            if (System.IO.File.Exists(resfilepath))
            {
                try
                {
                    // Creating the file-based resource manager can fail on an unreadable resource
                    // set. In that case the key is returned unchanged.
                    allResMng = System.Resources.ResourceManager.CreateFileBasedResourceManager(AD_RES_PATH, dirwithculture, null);
                }
                catch (Exception ex)
                {
                    new PCMToolException(resourceManager.GetString("invalidResourceFile") + ex.Message);
                    return name;
                }
                try
                {
                    string localname = name;
                    if (allResMng != null)
                    {
                        // A missing or empty translation falls back to returning the key.
                        // Exceptions thrown during the lookup are swallowed and reach the final
                        // return.
                        localname = allResMng.GetString(name);
                        if (string.IsNullOrEmpty(localname))
                        {
                            return name;
                        }
                        return localname;
                    }
                    else // if translated string is empty then return the english version.
                    {
                        return name;
                    }
                }
                catch
                {
                }
            }
            // Every fallback path ends by returning the key passed in, so callers always get a
            // string.
            return name;//always return english which is default since resource strings are not available for current language.

        }
        #endregion

        private string GetThisDescriptionFileDirectory()
        {
            // The install path is read from a machine-wide registry value, and the application
            // designs folder is appended to it. If the value is missing, GetValue returns null and
            // ToString throws.
            string objectTypePath = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\DRAVEVIO\Products\SA Connectivity Packages\REx601\1.1", "Path", null).ToString();
            return System.IO.Path.Combine(objectTypePath, ApplicationDesignsPath);

        }

    }
}
