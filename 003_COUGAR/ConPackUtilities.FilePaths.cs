/*
 * Resolves and stores the locations of the files tied to a device node in the navigator tree:
 * application design, device, configuration, SCL and module files. Getters first climb to the IED
 * ancestor with GetParentIEDNso and prefer a path held in that node's REF601_CONF property table.
 * Otherwise they build one from the installed description directory (GetDescriptionFileDirectory)
 * or from a per-type folder under the kernel's data location, in several cases moving the file
 * name into a ConPack version subfolder. Setters store a path on the IED only when the file
 * exists, and otherwise null the property on the given node. GetADFilePath can replace the shared
 * static OrderNumber and generate a file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Utility.Exceptions;

using Microsoft.Win32;
using DRAVEVIO.PCM.Data.EnumTypes;
using System.Resources;
using DRAVEVIO.PCM.COUGAR.Utilities;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public partial class ConPackUtilities : IDisposable
    {
        /// <summary>
        /// GetADFilePath
        /// This method requsts a File Path of a file with AD description and returns a path string.
        /// If File Path does not find correctly, method search Default file path in defined folder path
        /// </summary>
        /// <param name = "nso">IPCMNavigatorStructureObject based on a current device</param>
        /// <returns>Method returns a full path to conpack file</returns>        
        public static string GetADFilePath(IPCMNavigatorStructureObject nso, bool CreateSubTypeFile)
        {
            // REF601_CONF is the property table on the IED node where the Set*FilePath methods
            // persist their paths; every getter in this class reads the same table name.
            string REX601Table = "REF601_CONF";
            string ADFileLocation = "";
            // GetParentIEDNso returns null when no IED lies between this node and a folder or the
            // root, and the member accesses below would then throw, so callers must pass a node
            // that sits inside an IED.
            IPCMNavigatorStructureObject IED_nso = GetParentIEDNso(nso);
            // The descriptor broker supplies the version data used to normalise the ConPack
            // revision below; a null PCMObjectType stops the method with an ApplicationException.
            ObjectTypes.IPropertyDescriptorBroker ptdb = (ObjectTypes.IPropertyDescriptorBroker)IED_nso.PCMObjectType;
            if (ptdb == null)
                throw new ApplicationException("PCMObjectType needs to implement IPropertyDescriptorBroker");

            ObjectTypes.IPropertyDescriptor pd = ptdb.GetDescriptor();

            #region get REX type and ConPack version
            object rexTypeO;
            string REXType = "REX520";
            // A missing or failing IEDType lookup is only reported through PCMToolMessage; the
            // method carries on with the default type.
            try
            {
                rexTypeO = null;
                if (IED_nso.Dso.HasProperty("IEDType"))
                {
                    rexTypeO = IED_nso.Dso.GetPropertyValue("IEDType");
                    REXType = rexTypeO.ToString();
                }
                else
                {
                    new PCMToolMessage("Could not find IEDType for " + IED_nso.Caption, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Getting IEDType for " + IED_nso.Caption + " failed. " + ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
            }

            // DataVersion starts from the descriptor's current version and is overridden by the
            // IED's ConPackRevision property when that property exists.
            string DataVersion = pd.CurrentVersion;
            object ConpackVersionO;
            try
            {
                ConpackVersionO = null;
                if (IED_nso.Dso.HasProperty("ConPackRevision"))
                {
                    ConpackVersionO = IED_nso.Dso.GetPropertyValue("ConPackRevision");
                    DataVersion = ConpackVersionO.ToString();
                }
                else
                {
                    new PCMToolMessage("Could not find ConnPack version for " + IED_nso.Caption, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Getting ConnPack version for " + IED_nso.Caption + " failed. " + ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
            }
            // The descriptor's GetDataVersion receives whichever value survived the lookups above,
            // the raw revision or the current version.
            DataVersion = pd.GetDataVersion(DataVersion);
            #endregion

            #region get order code versions
            OrderCodeVersionInfo allVersions;
            // If GetOrderCodeVersionInfo on the IED succeeds, its ConPack_Version takes precedence
            // over the revision read above; any exception, including from a null result, is
            // swallowed and the earlier value stays.
            try
            {
                allVersions = GetOrderCodeVersionInfo(IED_nso);
                DataVersion = allVersions.ConPack_Version;
            }
            catch
            {
            }
            #endregion

            //AD property and the new AE FB_AA select to IED folders
            if (IED_nso.Dso.HasPropertyTable(REX601Table) && IED_nso.Dso.HasProperty("ADFileLocation", REX601Table) && !((IED_nso.Dso.GetPropertyValue("ADFileLocation", REX601Table) == null) ))
            {
                // A stored ADFileLocation on the IED wins; all three checks in the condition are
                // needed so that a missing table, a missing property or a null value each fall
                // through to the default.
                ADFileLocation = IED_nso.Dso.GetPropertyValue("ADFileLocation", REX601Table).ToString();
            }
            else
            {
                // Default: the shared AD_FILE_PATH name under the installed Application Designs
                // directory.
                ADFileLocation = Path.Combine(GetDescriptionFileDirectory(nso), AD_FILE_PATH);
            }

            // Version info is fetched again, this time for the node passed in rather than its IED;
            // a null result leaves the path chosen above untouched.
            allVersions = GetOrderCodeVersionInfo(nso);
            if (allVersions != null)
            {
                // Only the file name of the chosen path is kept and it is placed in a subfolder
                // named after ConPack_Version. Example: stored X:\old\ad.xml with version 2.1
                // becomes <description dir>\2.1\ad.xml.
                ADFileLocation = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), allVersions.ConPack_Version), Path.GetFileName(ADFileLocation));
                if (CreateSubTypeFile == true)
                {
                    // When sub-type files are requested and the versioned installed file is
                    // missing, the lookup moves to the imported-designs tree under the kernel's
                    // data location, keyed by IED type and ConPack version.
                    if (!File.Exists(ADFileLocation))
                    {
                        // REF601 is used as the type folder when the IED has no IEDType property.
                        string iedType = "REF601";
                        if (IED_nso.Dso.HasProperty("IEDType"))
                        {
                            iedType = IED_nso.Dso.GetPropertyValue("IEDType").ToString();
                        }
                        ADFileLocation = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), iedType), "Application Designs"), allVersions.ConPack_Version), Path.GetFileName(ADFileLocation));
                    }
                }
            }

            if (CreateSubTypeFile == true)
            {
                // Last resort when the file is still missing: a fresh OrderNumber replaces the
                // shared static ConPackUtilities.OrderNumber and must be initialised from the node
                // before CreateSubTypeConfFile_FromAd runs; the path that call returns becomes the
                // result. The replacement is visible to all other code that reads that static
                // field.
                if (!File.Exists(ADFileLocation))
                {
                    ConPackUtilities.OrderNumber = new OrderNumber();
                    ConPackUtilities.OrderNumber.Init_OrderCodeData(nso);
                    ADFileLocation = ConPackUtilities.OrderNumber.CreateSubTypeConfFile_FromAd(nso);
                }
            }

            // Without CreateSubTypeFile the returned path is not checked for existence.
            return ADFileLocation;
        }
        /// <summary>
        /// GetDeviceFilePath
        /// This method requsts a File Path of a file with Device and returns a path string.
        /// If file path does not find correctly, method search Default file path in defined folder path
        /// </summary>
        /// <param name = "nso">IPCMNavigatorStructureObject based on a current device</param>
        /// <returns>Method returns a full path to conpack file</returns>
        public static string GetDeviceFilePath(IPCMNavigatorStructureObject nso)
        {
            string[] s;
            string DeviceFileLocation = "";

            GetParentIEDNso(nso);
            // Takes the last backslash-separated segment of the node's SclFilePath property as the
            // file name, e.g. C:\proj\dev.cid gives dev.cid.
            s = ((object)nso.Dso.GetPropertyValue("SclFilePath")).ToString().Split('\\');
            if (s.Length > 0)
            {
                // The file name is placed in the per-type directory from GetTempDirPath, which
                // that method creates when absent.
                DeviceFileLocation = Path.Combine(GetTempDirPath(nso), s[s.Length - 1]);
            }
            
            return DeviceFileLocation;
        }
        /// <summary>
        /// Resolves the device file path stored as DeviceFileLocation on the IED, checking that its
        /// parent folder matches the current ConPack version and otherwise falling back to the
        /// description directory or the imported-designs tree. The first part repeats the type and
        /// version lookup of GetADFilePath, so DataVersion ends as the IED's order-code
        /// ConPack_Version when that lookup succeeds.
        /// </summary>
        public static string GetPCMDataBaseFilePath(IPCMNavigatorStructureObject nso)
        {
            string REX601Table = "REF601_CONF";
            string DeviceFileLocation = "";
            IPCMNavigatorStructureObject IED_nso = GetParentIEDNso(nso);
            ObjectTypes.IPropertyDescriptorBroker ptdb = (ObjectTypes.IPropertyDescriptorBroker)IED_nso.PCMObjectType;
            if (ptdb == null)
                throw new ApplicationException("PCMObjectType needs to implement IPropertyDescriptorBroker");

            ObjectTypes.IPropertyDescriptor pd = ptdb.GetDescriptor();

            #region get REX type and ConPack version
            object rexTypeO;
            string REXType = "REX520";
            try
            {
                rexTypeO = null;
                if (IED_nso.Dso.HasProperty("IEDType"))
                {
                    rexTypeO = IED_nso.Dso.GetPropertyValue("IEDType");
                    REXType = rexTypeO.ToString();
                }
                else
                {
                    new PCMToolMessage("Could not find IEDType for " + IED_nso.Caption, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Getting IEDType for " + IED_nso.Caption + " failed. " + ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
            }

            string DataVersion = pd.CurrentVersion;
            try
            {
                object ConpackVersionO = null;
                if (IED_nso.Dso.HasProperty("ConPackRevision"))
                {
                    ConpackVersionO = IED_nso.Dso.GetPropertyValue("ConPackRevision");
                    DataVersion = ConpackVersionO.ToString();
                }
                else
                {
                    new PCMToolMessage("Could not find ConnPack version for " + IED_nso.Caption, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Getting ConnPack version for " + IED_nso.Caption + " failed. " + ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
            }
            DataVersion = pd.GetDataVersion(DataVersion);
            #endregion

            #region get order code versions
            OrderCodeVersionInfo allVersions;
            try
            {
                allVersions = GetOrderCodeVersionInfo(IED_nso);
                // A successful order-code lookup overrides the normalised revision; on any
                // exception the GetDataVersion result is kept.
                DataVersion = allVersions.ConPack_Version;
            }
            catch
            {
            }
            #endregion
            // AD property and the new AE FB_AA select to IED folders
            if (IED_nso.Dso.HasPropertyTable(REX601Table) && IED_nso.Dso.HasProperty("DeviceFileLocation", REX601Table) && !(((IED_nso.Dso.GetPropertyValue("DeviceFileLocation", REX601Table) == null))))
            {
                DeviceFileLocation = IED_nso.Dso.GetPropertyValue("DeviceFileLocation", REX601Table).ToString();
                string[] strArray;
                char[] chrArray = new char[] {Path.DirectorySeparatorChar};
                // The path is split on the platform separator so that the second-to-last segment
                // is the version folder. Example: ...\Application Designs\1.0\dev.xml gives 1.0;
                // compared case-insensitively with DataVersion 2.1 it differs, so the path is
                // rebuilt.
                strArray = DeviceFileLocation.Split(chrArray);
                // it's different conpack version
                if (String.Compare(strArray[strArray.Length - 2], DataVersion, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    // Only the file name survives, and the rebuilt path sits directly in the
                    // description directory, with no version folder.
                    DeviceFileLocation = Path.Combine(GetDescriptionFileDirectory(nso), Path.GetFileName(DeviceFileLocation));
                }
            }
            else
            {
                // Without a stored value the default AD_FILE_PATH name is used, the same default
                // as for the AD file.
                DeviceFileLocation = Path.Combine(GetDescriptionFileDirectory(nso), AD_FILE_PATH);
            }

            // If the chosen file does not exist, its file name is moved into the imported-designs
            // tree under the kernel's data location.
            if (!File.Exists(DeviceFileLocation))
            {
                // Here the type folder defaults to an empty string rather than REF601, so a
                // missing IEDType drops that folder level from the path.
                string iedType = "";
                if (IED_nso.Dso.HasProperty("IEDType"))
                {
                    iedType = IED_nso.Dso.GetPropertyValue("IEDType").ToString();
                }
                // The version is recomputed: the descriptor's current version without
                // GetDataVersion, replaced by the passed node's order-code ConPack_Version when
                // that info is not null.
                DataVersion = pd.CurrentVersion;
                allVersions = GetOrderCodeVersionInfo(nso);
                if (allVersions != null)
                {
                    DataVersion = allVersions.ConPack_Version;
                }
                DeviceFileLocation = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), iedType), "Application Designs"), DataVersion), Path.GetFileName(DeviceFileLocation));
            }
            // The result is returned without a second existence check.
            return DeviceFileLocation;
        }
        /// <summary>
        /// GetConfigurationFilePath
        /// This method requsts a File Path of a file with Configuration description Path String.
        /// If File Path does not find correctly, method search Default file path in defined folder path
        /// </summary>
        /// <param name = "nso">IPCMNavigatorStructureObject based on a current device</param>
        /// <returns>Method returns a full path to conpack file</returns>
        public static string GetConfigurationFilePath(IPCMNavigatorStructureObject nso)
        {
            string REX601Table = "REF601_CONF";
            string ConfigurationFileLocation = "";
            IPCMNavigatorStructureObject IED_nso = GetParentIEDNso(nso);
            // Reads the stored ConfigurationFileLocation from the IED, or falls back to
            // AD_FILE_PATH under the description directory; no version folder and no existence
            // check are applied.
            if (IED_nso.Dso.HasPropertyTable(REX601Table) && IED_nso.Dso.HasProperty("ConfigurationFileLocation", REX601Table) && !((IED_nso.Dso.GetPropertyValue("ConfigurationFileLocation", REX601Table) == null) ))
            {
                ConfigurationFileLocation = IED_nso.Dso.GetPropertyValue("ConfigurationFileLocation", REX601Table).ToString();
            }
            else
            {
                ConfigurationFileLocation = Path.Combine(GetDescriptionFileDirectory(nso), AD_FILE_PATH);
            }
            return ConfigurationFileLocation;
        }
        /// <summary>
        /// GetSCLFilePath
        /// This method requsts a File Path of a file with SCL file Path String.
        /// </summary>
        /// <param name = "nso">IPCMNavigatorStructureObject based on a current device</param>
        /// <returns>Method returns a full path to file.</returns>
        public static string GetSCLFilePath(IPCMNavigatorStructureObject nso)
        {
            string SCLFileLocation = "";
            
            string REX601Table = "REF601_CONF";
            IPCMNavigatorStructureObject IED_nso = GetParentIEDNso(nso);
            // Unlike the other getters, a missing IED is tolerated: the null check sends such
            // nodes, like nodes without a stored SCLFileLocation, to the node's own SclFilePath
            // property.
            if (IED_nso != null && IED_nso.Dso.HasPropertyTable(REX601Table) && IED_nso.Dso.HasProperty("SCLFileLocation", REX601Table) && !(IED_nso.Dso.GetPropertyValue("SCLFileLocation", REX601Table) == null))
            {
                SCLFileLocation = IED_nso.Dso.GetPropertyValue("SCLFileLocation", REX601Table).ToString();
            }
            else
            {
                SCLFileLocation = ((object)nso.Dso.GetPropertyValue("SclFilePath")).ToString();
            }

            return SCLFileLocation;
        }
        /// <summary>
        /// GetTempDirPath
        /// This method requests a path of a Temp folder and returns a full path string
        /// </summary>
        /// <param name = "nso">IPCMNavigatorStructureObject based on a current device</param>
        /// <returns>Method returns a full path to Temp folder.</returns>
        public static string GetTempDirPath(IPCMNavigatorStructureObject nso)
        {
            // Defaults apply when the node lacks IEDVersion or its object type has no name, giving
            // <data location>\FIConPackImportedCID\REF601\Application Designs\1.0.
            string defaultValue = "REF601";
            string REXVersion = "1.0";
            string rexType = defaultValue;
            string REXTempDir = string.Empty;

            try
            {
                if( ( nso != null ) )
                {
                    //get REXVersion   
                    if( nso.Dso.HasProperty( "IEDVersion" ) && ( !( nso.Dso.GetPropertyValue( "IEDVersion" ) == null ) ) )
                    {
                        // IEDVersion is read from the node passed in, not from its IED ancestor,
                        // and is used only when the property exists and is non-null.
                        REXVersion = nso.Dso.GetPropertyValue( "IEDVersion" ).ToString();
                    }


                    //get REX Type
                    if( !string.IsNullOrEmpty( nso.PCMObjectType.Name ) )
                    {
                        // The type folder comes from the object type's Name, not from the IEDType
                        // property the other methods read.
                        rexType = nso.PCMObjectType.Name;
                    }

                }

                // Same tree as the imported-designs fallbacks in GetADFilePath and
                // GetPCMDataBaseFilePath, but keyed by IEDVersion instead of ConPack version.
                REXTempDir = Path.Combine( Path.Combine( Path.Combine( Path.Combine( nso.Kernel.PCMDataLocation, "FIConPackImportedCID" ), rexType ), "Application Designs" ), REXVersion );

                // The directory is created when absent, so callers such as GetDeviceFilePath can
                // write into the returned folder directly.
                if( !Directory.Exists( REXTempDir ) )
                {
                    Directory.CreateDirectory( REXTempDir );
                }
            }        
            catch
            {
                // Any failure, including directory creation, is reported with the localized
                // TempDirPathNotFound text and then rethrown, so callers still receive the
                // original exception.
                new PCMToolException(localizationResourceManager.GetString("TempDirPathNotFound"), DRAVEVIO.PCM.Utility.Logging.Category.Error);
                throw;
            }

            return REXTempDir;
         
        }
        /// <summary>
        /// Sets the file path String of AD file. Method is used for defining AD file path .
        /// Path String is saved in PCM database.
        /// </summary>
        /// <param name = "nso">Navigator Structure object equivalent for REx670.</param>
        /// <param name = "newFileLocation">Path String for AD file field in PCM database.</param>
        /// <returns>True if operation is succeeded; False if operation is failed.</returns>
        public static bool SetADFilePath(IPCMNavigatorStructureObject nso, string newFileLocation)
        {
            string REX601Table = "REF601_CONF";
            IPCMNavigatorStructureObject IED_nso = GetParentIEDNso(nso);
            try
            {
                // An existing file is stored on the IED, creating the REF601_CONF table and a
                // string property spec on first use, so later reads by GetADFilePath find it.
                if (File.Exists(newFileLocation))
                {
                    if (!IED_nso.Dso.HasPropertyTable(REX601Table))
                    {
                        IED_nso.Dso.CreatePropertyTable(REX601Table);
                    }
                    if (!IED_nso.Dso.HasProperty("ADFileLocation", REX601Table))
                    {
                        IED_nso.Dso.CreatePropertySpec(new PropertySpec("ADFileLocation", typeof(string)), REX601Table);
                    }
                    IED_nso.Dso.SetPropertyValue("ADFileLocation", REX601Table, newFileLocation);
                }
                else
                {
                    // For a missing file the property is set to null on the node passed in, not on
                    // its IED, and false is returned; when nso is itself the IED this clears the
                    // stored path so the getters fall back to their defaults.
                    if (!nso.Dso.HasPropertyTable(REX601Table))
                    {
                        nso.Dso.CreatePropertyTable(REX601Table);
                    }
                    if (!nso.Dso.HasProperty("ADFileLocation", REX601Table))
                    {
                        nso.Dso.CreatePropertySpec(new PropertySpec("ADFileLocation", typeof(string)), REX601Table);
                    }
                    nso.Dso.SetPropertyValue("ADFileLocation", REX601Table, null);
                    new PCMToolMessage("Setting new AD file path failed. Given path did not exist.", DRAVEVIO.PCM.Utility.Logging.Category.Error);
                    return false;
                }
            }
            catch (Exception Ex)
            {
                // Exceptions, for example a null IED when the file exists, are logged and turned
                // into false rather than rethrown.
                new PCMToolMessage("Setting new AD file path failed. " + Ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sets the file path String of IED-file. Method is used for defining IED-file path.
        /// Path String is saved in PCM database.
        /// </summary>
        /// <param name = "nso">Navigator Structure object equivalent for REx670.</param>
        /// <param name = "newFileLocation">Path String for IED-file field in PCM database.</param>
        /// <returns>True if operation is succeeded; False if operation is failed.</returns>
        public static bool SetDeviceFilePath(IPCMNavigatorStructureObject nso, string newFileLocation)
        {
            string REX601Table = "REF601_CONF";
            IPCMNavigatorStructureObject IED_nso = GetParentIEDNso(nso);
            try
            {
                // Same store-or-clear pattern as SetADFilePath, for the DeviceFileLocation that
                // GetPCMDataBaseFilePath reads and checks against the ConPack version.
                if (File.Exists(newFileLocation))
                {
                    if (!IED_nso.Dso.HasPropertyTable(REX601Table))
                    {
                        IED_nso.Dso.CreatePropertyTable(REX601Table);
                    }
                    if (!IED_nso.Dso.HasProperty("DeviceFileLocation", REX601Table))
                    {
                        IED_nso.Dso.CreatePropertySpec(new PropertySpec("DeviceFileLocation", typeof(string)), REX601Table);
                    }
                    IED_nso.Dso.SetPropertyValue("DeviceFileLocation", REX601Table, newFileLocation);
                }
                else
                {
                    if (!nso.Dso.HasPropertyTable(REX601Table))
                    {
                        nso.Dso.CreatePropertyTable(REX601Table);
                    }
                    if (!nso.Dso.HasProperty("DeviceFileLocation", REX601Table))
                    {
                        nso.Dso.CreatePropertySpec(new PropertySpec("DeviceFileLocation", typeof(string)), REX601Table);
                    }
                    // Clearing happens on the given node, and the method reports failure with
                    // false.
                    nso.Dso.SetPropertyValue("DeviceFileLocation", REX601Table, null);
                    new PCMToolMessage("Setting new device AD file path failed. Given path did not exist.", DRAVEVIO.PCM.Utility.Logging.Category.Error);
                    return false;
                }
            }
            catch (Exception Ex)
            {
                new PCMToolMessage("Setting new device AD file path failed. " + Ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sets the file path String of Configuration file. Method is used for defining Configuration file path.
        /// Path String is saved in PCM database.
        /// </summary>
        /// <param name = "nso">Navigator Structure object equivalent for REx670.</param>
        /// <param name = "newFileLocation">Path String for Configuration file field in PCM database.</param>
        /// <returns>True if operation is succeeded; False if operation is failed.</returns>
        public static bool SetConfigurationFilePath(IPCMNavigatorStructureObject nso, string newFileLocation)
        {
            string REX601Table = "REF601_CONF";
            IPCMNavigatorStructureObject IED_nso = GetParentIEDNso(nso);
            try
            {
                // Same store-or-clear pattern, for the ConfigurationFileLocation that
                // GetConfigurationFilePath reads.
                if (File.Exists(newFileLocation))
                {
                    if (!IED_nso.Dso.HasPropertyTable(REX601Table))
                    {
                        IED_nso.Dso.CreatePropertyTable(REX601Table);
                    }
                    if (!IED_nso.Dso.HasProperty("ConfigurationFileLocation", REX601Table))
                    {
                        IED_nso.Dso.CreatePropertySpec(new PropertySpec("ConfigurationFileLocation", typeof(string)), REX601Table);
                    }
                    IED_nso.Dso.SetPropertyValue("ConfigurationFileLocation", REX601Table, newFileLocation);
                }
                else
                {
                    if (!nso.Dso.HasPropertyTable(REX601Table))
                    {
                        nso.Dso.CreatePropertyTable(REX601Table);
                    }
                    if (!nso.Dso.HasProperty("ConfigurationFileLocation", REX601Table))
                    {
                        nso.Dso.CreatePropertySpec(new PropertySpec("ConfigurationFileLocation", typeof(string)), REX601Table);
                    }
                    nso.Dso.SetPropertyValue("ConfigurationFileLocation", REX601Table, null);
                    new PCMToolMessage("Setting new device ConfigurationFileLocation file path failed. Given path did not exist.", DRAVEVIO.PCM.Utility.Logging.Category.Error);
                    return false;
                }
            }
            catch (Exception Ex)
            {
                new PCMToolMessage("Setting new device ConfigurationFileLocation file path failed. " + Ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the file path String of SCL file. Method is used for defining SCL file path.
        /// Path String is saved in PCM database.
        /// </summary>
        /// <param name = "nso">Navigator Structure object equivalent for REx670.</param>
        /// <param name = "newFileLocation">Path String for SCL file field in PCM database.</param>
        /// <returns>True if operation is succeeded; False if operation is failed.</returns>
        public static bool SetSCLFilePath(IPCMNavigatorStructureObject nso, string newFileLocation)
        {
            string REX601Table = "REF601_CONF";
            IPCMNavigatorStructureObject IED_nso = GetParentIEDNso(nso);
            try
            {
                // Same store-or-clear pattern for SCLFileLocation; clearing it makes
                // GetSCLFilePath fall back to the node's SclFilePath property.
                if (File.Exists(newFileLocation))
                {
                    if (!IED_nso.Dso.HasPropertyTable(REX601Table))
                    {
                        IED_nso.Dso.CreatePropertyTable(REX601Table);
                    }
                    if (!IED_nso.Dso.HasProperty("SCLFileLocation", REX601Table))
                    {
                        IED_nso.Dso.CreatePropertySpec(new PropertySpec("SCLFileLocation", typeof(string)), REX601Table);
                    }
                    IED_nso.Dso.SetPropertyValue("SCLFileLocation", REX601Table, newFileLocation);
                }
                else
                {
                    if (!nso.Dso.HasPropertyTable(REX601Table))
                    {
                        nso.Dso.CreatePropertyTable(REX601Table);
                    }
                    if (!nso.Dso.HasProperty("SCLFileLocation", REX601Table))
                    {
                        nso.Dso.CreatePropertySpec(new PropertySpec("SCLFileLocation", typeof(string)), REX601Table);
                    }
                    nso.Dso.SetPropertyValue("SCLFileLocation", REX601Table, null);
                    new PCMToolMessage("Setting new device SCLFileLocation file path failed. Given path did not exist.", DRAVEVIO.PCM.Utility.Logging.Category.Error);
                    return false;
                }
            }
            catch (Exception Ex)
            {
                new PCMToolMessage("Setting new device SCLFileLocation file path failed. " + Ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                return false;
            }
            return true;
        }
        //GetADModulesFilePath
        public static string GetADModulesFilePath(IPCMNavigatorStructureObject nso)
        {
            string REX601Table = "REF601_CONF";
            string ADModulesFileLocation = "";
            IPCMNavigatorStructureObject IED_nso = GetParentIEDNso(nso);

            #region get REX type and ConPack version
            object rexTypeO;
            string REXType = "REX520";
            try
            {
                rexTypeO = null;
                if (IED_nso.Dso.HasProperty("IEDType"))
                {
                    rexTypeO = IED_nso.Dso.GetPropertyValue("IEDType");
                    REXType = rexTypeO.ToString();
                }
                else
                {
                    // Only the log entry results from a missing IEDType here; the value does not
                    // take part in building the path.
                    new PCMToolMessage("Could not find IEDType for " + IED_nso.Caption, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Getting IEDType for " + IED_nso.Caption + " failed. " + ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
            }

            #endregion

            #region get order code versions
            OrderCodeVersionInfo allVersions;
            try
            {
                // Version info comes from the passed node; it is needed both to relocate a missing
                // stored file and to build the default path.
                allVersions = GetOrderCodeVersionInfo(nso);

                
                // AD property and the new AE FB_AA select to IED folders
                if (IED_nso.Dso.HasPropertyTable(REX601Table) && IED_nso.Dso.HasProperty("ADModulesFileLocation", REX601Table) && !(((IED_nso.Dso.GetPropertyValue("ADModulesFileLocation", REX601Table) == null))))
                {
                    ADModulesFileLocation = IED_nso.Dso.GetPropertyValue("ADModulesFileLocation", REX601Table).ToString();
                    // A stored path that no longer exists is retried in the ConPack version
                    // subfolder of the description directory. Example: stored D:\old\mods.xml with
                    // version 2.1 becomes <description dir>\2.1\mods.xml.
                    if (!File.Exists(ADModulesFileLocation) && (allVersions != null))
                    {
                        ADModulesFileLocation = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), allVersions.ConPack_Version), Path.GetFileName(ADModulesFileLocation));
                        if (File.Exists(ADModulesFileLocation))
                        {
                            // When found there, the new path is written back through
                            // SetADModulesFilePath, so later calls read it directly without the
                            // retry.
                            SetADModulesFilePath(nso, ADModulesFileLocation);
                        }
                        else
                        {
                            // Otherwise the stored path is restored and returned unchanged, and
                            // the miss is logged.
                            ADModulesFileLocation = IED_nso.Dso.GetPropertyValue("ADModulesFileLocation", REX601Table).ToString();
                            new PCMToolMessage("GetADModulesFilePath: " + ADModulesFileLocation + " not found", DRAVEVIO.PCM.Utility.Logging.Category.Error);
                        }
                    }
                }
                else
                {
                    // With no stored property the default is the fixed REF601_products1.0.xml
                    // inside the version subfolder, and the absence is logged.
                    ADModulesFileLocation = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), allVersions.ConPack_Version), "REF601_products1.0.xml");
                    new PCMToolMessage("No ADModulesFileLocation property", DRAVEVIO.PCM.Utility.Logging.Category.Error);
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are logged and the method returns whatever path had been assigned so
                // far, possibly the empty initial string.
                new PCMToolMessage("GetADModulesFilePath: " + Ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
            }
            #endregion

            return ADModulesFileLocation;
        }
        /// <summary>
        /// Sets the file path String of AD modules file. Method is used for defining AD modules file path.
        /// Path String is saved in PCM database.
        /// </summary>
        /// <param name = "nso">Navigator Structure object equivalent for REx670.</param>
        /// <param name = "newFileLocation">Path String for AD modules file field in PCM database.</param>
        /// <returns>True if operation is succeeded; False if operation is failed.</returns>
        public static bool SetADModulesFilePath(IPCMNavigatorStructureObject nso, string newFileLocation)
        {
            string REX601Table = "REF601_CONF";
            IPCMNavigatorStructureObject IED_nso = GetParentIEDNso(nso);
            try
            {
                // Same store-or-clear pattern as the other setters; GetADModulesFilePath also
                // calls this to persist a relocated path.
                if (File.Exists(newFileLocation))
                {
                    if (!IED_nso.Dso.HasPropertyTable(REX601Table))
                    {
                        IED_nso.Dso.CreatePropertyTable(REX601Table);
                    }
                    if (!IED_nso.Dso.HasProperty("ADModulesFileLocation", REX601Table))
                    {
                        IED_nso.Dso.CreatePropertySpec(new PropertySpec("ADModulesFileLocation", typeof(string)), REX601Table);
                    }
                    IED_nso.Dso.SetPropertyValue("ADModulesFileLocation", REX601Table, newFileLocation);
                }
                else
                {
                    if (!nso.Dso.HasPropertyTable(REX601Table))
                    {
                        nso.Dso.CreatePropertyTable(REX601Table);
                    }
                    if (!nso.Dso.HasProperty("ADModulesFileLocation", REX601Table))
                    {
                        nso.Dso.CreatePropertySpec(new PropertySpec("ADModulesFileLocation", typeof(string)), REX601Table);
                    }
                    nso.Dso.SetPropertyValue("ADModulesFileLocation", REX601Table, null);
                    new PCMToolMessage("Setting new AD modules file path failed. Given path did not exist.", DRAVEVIO.PCM.Utility.Logging.Category.Error);
                    return false;
                }
            }
            catch (Exception Ex)
            {
                new PCMToolMessage("Setting new AD modules file path failed. " + Ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Stores a list of names as one delimited string in the MandatoryFDs property of the
        /// REF601OrderOptions table on the given node itself, not on its IED.
        /// </summary>
        public static void SaveMandatoryFunctionsToPDS(IPCMNavigatorStructureObject nso, List<string> l_mandatory_fds)
        {
            // REF601OrderOptions

            string rexOrderOptionsTable = "REF601OrderOptions";
            string mandatoryFDsProperty = "MandatoryFDs";
            string mandatoryFDsDelimeter = "~";
            StringBuilder sb = new StringBuilder();
            PropertySpec propSpec = null;

            try
            {
                if (!nso.Dso.HasPropertyTable(rexOrderOptionsTable))
                {
                    nso.Dso.CreatePropertyTable(rexOrderOptionsTable);
                }
                // The spec is added straight to the table's property bag, which requires the table
                // object to be a PropertyBag; a failed cast ends in the catch below.
                if (!nso.Dso.HasProperty(mandatoryFDsProperty, rexOrderOptionsTable))
                {
                    propSpec = new PropertySpec(mandatoryFDsProperty, typeof(string));
                    ((PropertyBag)nso.Dso.GetPropertyTable(rexOrderOptionsTable)).Properties.Add(propSpec);
                }
                // Each entry is followed by the delimiter, so [A, B] becomes A~B~ with a trailing
                // tilde; a null or empty list stores an empty string, which overwrites any earlier
                // list.
                if (l_mandatory_fds != null)
                {
                    foreach (string s in l_mandatory_fds)
                    {
                        sb.Append(s);
                        sb.Append(mandatoryFDsDelimeter);
                    }
                }
                nso.Dso.SetPropertyValue(mandatoryFDsProperty, rexOrderOptionsTable, sb.ToString());

            }
            catch
            {
                // Failures are logged at Information level and not rethrown, so callers get no
                // signal that the value was not saved.
                new PCMToolMessage("Error occured while creating the Mandatory FDs property", DRAVEVIO.PCM.Utility.Logging.Category.Information);
            }

        }

        /// <summary>
        /// search for Application Designs folder
        /// </summary>
        /// <param name="nso"></param>
        /// <returns></returns>
        public static string GetDescriptionFileDirectory(IPCMNavigatorStructureObject nso)
        {
            // Reads the Path value of the connectivity package's install key under
            // HKEY_LOCAL_MACHINE and appends Application Designs. If the key or value is missing,
            // GetValue returns null and ToString throws, so every fallback that reaches this
            // method needs that registry value present.
            return Path.Combine(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\DRAVEVIO\Products\SA Connectivity Packages\REx601\1.1",
                                     "Path",
                                     null).ToString(), "Application Designs");
        }

        /// <summary>
        /// Walks up from the given node until it reaches an IED, returning the node itself when it
        /// already is one. The walk stops with null at the tree root or at the first Folder
        /// ancestor, so IEDs are never searched across folders; any exception, for example a null
        /// starting node, also yields null.
        /// </summary>
        public static IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
        {
            IPCMNavigatorStructureObject nso = selectedNso;
            try
            {
                while (nso.Dso.DataStructureObjectType != DataStructureObjectType.IED)
                {
                    nso = nso.GetParent();
                    if (nso == null || nso.Dso.DataStructureObjectType == DataStructureObjectType.Folder)
                    {
                        nso = null;
                        break;
                    }
                }
            }
            catch
            {
                nso = null;
            }
            return nso;
        }

        /// <summary>
        /// Generalises GetParentIEDNso to any object type: returns the node itself or its nearest
        /// ancestor of type dsot, or null at the root or on an exception.
        /// </summary>
        public static IPCMNavigatorStructureObject GetParentNso(IPCMNavigatorStructureObject selectedNso, DataStructureObjectType dsot)
        {
            IPCMNavigatorStructureObject nso = selectedNso;
            try
            {
                while (nso.Dso.DataStructureObjectType != dsot)
                {
                    nso = nso.GetParent();
                    if (nso == null) // default if parameter not found
                    {
                        nso = null;
                        break;
                    }
                    // When a Folder is requested, the first Folder ancestor is returned; this
                    // break exits the same way the loop condition would.
                    if (nso.Dso.DataStructureObjectType == DataStructureObjectType.Folder && dsot == DataStructureObjectType.Folder) // return top folder only if uppermost folder is wanted
                    {
                        break;
                    }
                    // For any other type, reaching a Folder ends the search with null, so the
                    // result never lies beyond the nearest Folder. Example: for a node inside an
                    // IED inside a Folder, asking for the IED type returns the IED, while asking
                    // for a type that only exists above the Folder returns null.
                    if (nso.Dso.DataStructureObjectType == DataStructureObjectType.Folder && dsot != DataStructureObjectType.Folder) // return top folder only if uppermost folder is wanted
                    {
                        nso = null;
                        break;
                    }
                }
            }
            catch
            {
                nso = null;
            }
            return nso;
        }
    }
}
