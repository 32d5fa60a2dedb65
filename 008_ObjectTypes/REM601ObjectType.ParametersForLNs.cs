using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Tools;
using DRAVEVIO.PCM.PCMInterfaces.Tools.PST;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.SMTInterfaces.SMTCapability;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces.Tools.EVTCapabilityInterface;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;

using DRAVEVIO.PCM.COUGAR.DRDispatcher;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;


namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
  //
  // The object type for REM601
  //

  internal partial class REM601ObjectType :	//interfaces...
    IPCMCDSDispatcherBroker,
    IPCMCDSTypeDataBroker,
    IPCMParameterDispatcherBrokerWithIedNso,
    IPCMParameterTypeDataBroker,
		IPCMParameterTypeDataInterfaceVersionBroker,
    IPCMParameterDispatcherInterfaceVersionBroker,
    IPCMParameterForCommunicationBroker,
    IPCMGetLanguageMappedParameterDataBroker,
    IPCMSCLHandler,
    ISCLTypeDataBroker,
    ISCLDispatcherBroker,
    IPCMMenuForCommunicationBroker,
    IPCMStructureHooks,
    IPCMDocumentViewer,
    IPropertyDescriptorBroker,
    IPCMObjectType_v4,
    IPCMObjectType_v3,
    IPCMObjectType_v2,
    IPCMProjectExplorerControl_v2,
    IPCMProjectExplorerControl,
    IPCMObjectType,
    IPCMConfigurationWizardBroker,
    IPCMCommunicationMode_v2,
    IPCMIedOnlineHelp,
    IPCMLocalization_v3,
    IPCMLocalization_v2,
    IPCMLocalization,
    IDisposable,
    IPCMIEDConnectionStatus,    
    IPCMTemplateBroker,
    IPCMEventListDispatcherBroker,
    IPCMEVTCapabilityBroker,
    DRAVEVIO.PCM.PCMInterfaces.Tools.CRW.IPCMTransactionDispatcherBroker,
    IPCMSignalMonitoringDispatcherBroker,
    IPCMSMTCapabilityBroker,
    IPCMDRDispatcherBroker_V2,
    IPCMDRDispatcherBroker,
    IPCMProjectHooks
  {

    //
    // Actual implementations of part of IPCMImplementation
    // These methods/properties must use only standard PCM interfaces
    //

    #region Certain IPCMImplementation Members

    #region Methods

    public IParameterTypeData[] GetParametersForLNs(IPCMNavigatorStructureObject nso, out string resourceFileDirectory)
    {
      // Returns the parameters of a logical node. On a cache miss it reads the application design
      // file and caches every LN found in it for this IED, so later calls for other LNs of the
      // same IED are answered from the cache.
      XmlTextReader reader = null;
      String functionId = "";
      String lnName = "";
      String fbrev = "";

      // Separates several function entries within one FunctionID value. Each entry is later split
      // into a name and a revision at its last underscore.
      String[] pairSeparator = new String[] { "|PSTFilterFBRevSeparatorCOM600|" };
      String[] preFBType;// hold the FB Type
      List<String> fbNames = new List<String>();
      List<String> fbrevs = new List<String>();

      String prefix = "";

      String filename = "";
      String languageDirectory = "";

      resourceFileDirectory = "";

      // get the GUID of the IED
      Guid GuidIED = this.GetParentIEDNso(nso).GuidValue;

      //Check if the nso is a LN
      if (nso.PCMObjectType.Type == DataStructureObjectType.LogicalNode_410_410)
      {
        try
        {
          //Get the FunctionID == <parameterfilename>_<AD version>

          if (nso.Dso.HasProperty("FunctionID", "DRAVEVIOParameterDataPropertyTable"))
          {
            functionId = (String)nso.Dso.GetPropertyValue("FunctionID", "DRAVEVIOParameterDataPropertyTable");
          }

          if (nso.Dso.HasProperty("FunctionRevision", "DRAVEVIOParameterDataPropertyTable"))
          {
            fbrev = (String)nso.Dso.GetPropertyValue("FunctionRevision", "DRAVEVIOParameterDataPropertyTable");
          }

          //Split parameter file name and parameter format version
          if (functionId.Contains(pairSeparator[0]))
          {
            // RemoveEmptyEntries drops the empty piece left when the separator opens or ends the
            // value.
            preFBType = functionId.Split(pairSeparator, StringSplitOptions.RemoveEmptyEntries);
          }
          else
          {
            preFBType = new String[] { functionId }; //functionId stays as such
          }

          String FBName = "";

          foreach (String p in preFBType)
          {
            FBName = p;
            string fbrev1 = "";

            // Only the last underscore splits: "AB_CD_2" gives name "AB_CD" and revision "2".
            // Without an underscore the whole entry is the name and the revision stays empty.
            if (p.Contains("_"))
            {
              fbrev1 = p.Substring(p.LastIndexOf("_") + 1);
              FBName = p.Substring(0, p.LastIndexOf("_"));
            }

            // fbNames and fbrevs are filled in step, so the lookups below can pair them by index.
            fbNames.Add(FBName);
            fbrevs.Add(fbrev1);
          }

          bool bAutomaticSelectionOfADVersion = false;
          OrderCodeVersionInfo order_ver_info = null;

          // The order code corresponding to the requested version of the application Application Design could not be found in the product design database.
          // Either the wrong order code version is selected or the applicationDesign.xml corresponding to the selected order code does not exists.
          if (ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso) == null)
          {
            // appdata_version is a field, so the selection dialog is shown only while it is still
            // unset. The answer is reused by later calls on this object type.
            if (appdata_version == "")
            {
              // Show Selection of appdata_version window
              AppDesignSelection frm_appd_sel = new AppDesignSelection(nso);
              frm_appd_sel.ShowDialog();
              appdata_version = frm_appd_sel.GetSelectedApplicationDesign();
              frm_appd_sel = null;

              // let denotebook refresh like alt-tab changes focus
              Application.DoEvents();
            }

            // From here on the paths below are built from appdata_version instead of the
            // order-code ConPack version.
            bAutomaticSelectionOfADVersion = true;

          }

          try
          {
            filename = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
          }
          catch
          {
            // If different ADs have same interface versions of the parameter file in the sub-folder ParameterFiles
            // we cannot map the IED to the right AD since we do not know which order code the user selected.
            bAutomaticSelectionOfADVersion = true;
            // Fallback file inside the folder of the chosen application design version.
            filename = Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "pc00_complete.xml");
          }

          // construct the path to the language support files...
          if (!bAutomaticSelectionOfADVersion)
          {
            // Without order-code information the language directory is not set here.
            order_ver_info = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
            if (order_ver_info != null)
            {
              languageDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), order_ver_info.ConPack_Version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));
            }
          }
          else
          {
            languageDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), ConPackUtilities.ConPackUtilities.GetLanguage(nso));
          }

          // Falls back to the EN folder with an info message. The fallback is not checked again;
          // the standard check below runs on it.
          if (!Directory.Exists(languageDirectory))
          {
            new PCMToolMessage(resourceManager.GetString("languageNotSupported") + ": "
                                + ConPackUtilities.ConPackUtilities.GetLanguage(nso) + ". " + resourceManager.GetString("defaulting"), Category.info, "", nso.Caption);

            if (!bAutomaticSelectionOfADVersion)
            {
              if (order_ver_info != null)
              {
                languageDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), order_ver_info.ConPack_Version), "Language Support"), "EN");
              }
            }
            else
            {
              languageDirectory = Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(nso), appdata_version), "Language Support"), "EN"); //default to English
            }
            
          }

          // Adds the standard level: <description dir>/<version>/Language
          // Support/<language>/<standard>.
          languageDirectory = Path.Combine(languageDirectory, ConPackUtilities.ConPackUtilities.GetStandard(nso));

          // default to IEC if the selected standard does not exist for the language support files in the pcds_resources folder
          if (!Directory.Exists(languageDirectory))
          {

            new PCMToolMessage(resourceManager.GetString("standardNotSupported") + ": "
                                + ConPackUtilities.ConPackUtilities.GetStandard(nso) + ". " + resourceManager.GetString("defaulting"), Category.info, "", nso.Caption);

            // GetParent gives the language folder, so only the last segment is replaced by IEC.
            languageDirectory = Path.Combine(Directory.GetParent(languageDirectory).FullName, "IEC");

          }

          // Set before the cache lookup so that a cached result also hands back the resource
          // directory.
          resourceFileDirectory = languageDirectory;

          // A FunctionID without any underscore returns null here, without reading the file.
          if (functionId.Contains("_")) // Request to a specific format of a parameter file.
          {
            if (collectedParameters.ContainsKey(GuidIED))
            {
              List<IParameterTypeData> paramData = new List<IParameterTypeData>();
              int counter = -1;

              bool isPresent = true;

              foreach (String s in fbNames)
              {
                counter++; // index for fbrevs
                // Cache keys are name + "_" + revision, the same form the Name text in the file is
                // stored under.
                if (collectedParameters[GuidIED].ContainsKey(s + "_" + fbrevs[counter]))
                {
                  paramData.AddRange((List<IParameterTypeData>)collectedParameters[GuidIED][s + "_" + fbrevs[counter]]);
                }
                else
                {
                  // One missing entry clears the whole device cache, and execution falls through
                  // to reparse the file. Clearing first keeps the reparse from appending the same
                  // parameters a second time to lists that are already present.
                  collectedParameters[GuidIED].Clear();
                  isPresent = false;
                  break;
                }
              }
              if (isPresent)
              {
                return paramData.ToArray();
              }
              
            }

          }
          else
          {
            return null;
          }
        }

        catch
        {
          // Any failure above only posts a message. Execution goes on to the checks below with
          // whatever paths were set so far.
          new PCMToolMessage(resourceManager.GetString("invalidProperties"), Category.error);
        }

        if (String.IsNullOrEmpty(functionId)) //return null if there is no functionID for the LN
        {
          return null;
        }

        // Both the design file and <AD_RES_PATH>.resources in the language directory must exist.
        if (File.Exists(filename) && File.Exists(Path.Combine(languageDirectory, AD_RES_PATH + ".resources")))
        {
          try
          {
            reader = new XmlTextReader(filename);
          }
          catch (Exception e)
          {
            new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + e.Message, Category.error);
            return null;
          }

          List<IParameterTypeData> functionParameterTypeData = new List<IParameterTypeData>();

          DateTime startTime = DateTime.Now;

          // Parameter data comes before the Services element, so reading stops there (the name is
          // compared ignoring case).
          while (reader.Read())
          {
            ++this.parameterLooperCount;

            if (String.Compare(reader.LocalName, "Services", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
              break;
            }

            if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Name") && reader.NodeType != XmlNodeType.EndElement)
            {
              // Moves onto the text node of the Name element. That text is the cache key for the
              // Node elements that follow it.
              reader.Read();
              lnName = reader.Value;
            }

            fbrev = lnName.Substring(lnName.LastIndexOf("_") + 1);

            if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Node") && reader.NodeType != XmlNodeType.EndElement)
            {
              prefix = reader.GetAttribute("name");

              if (prefix.Contains(" "))
              {
                prefix = prefix.Replace(" ", "");
              }

              if (prefix.Contains("("))
              {
                prefix = prefix.Replace("(", "");
              }

              if (prefix.Contains(")"))
              {
                prefix = prefix.Replace(")", "");
              }

              if (prefix.Contains(","))
              {
                prefix = prefix.Replace(",", "");
              }

              if (prefix.Contains("/"))
              {
                prefix = prefix.Replace("/", "");
              }

              // Reused for each Node. AddRange below copies the items, so clearing does not touch
              // the cache.
              functionParameterTypeData.Clear();

              bool inNode = false;

              // Starts on the Node element itself. ReadOuterXml already leaves the reader on the
              // node after the Parameter, so Read is skipped when inNode is set; otherwise a
              // Parameter directly after another would be passed over. The loop ends at
              // </commonSA:Parameters> or at any commonSA:Object node.
              do // Loop inside the node until we are in the last parameter.
              {
                inNode = false;
                ++this.parameterInnerLooperCount;

                if ((reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameters") && reader.NodeType == XmlNodeType.EndElement) || (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Object")))
                {
                  break;
                }
                else
                {
                  if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Parameter") && reader.NodeType != XmlNodeType.EndElement)
                  {
                    String cases = reader.GetAttribute("cases");
                    String xmlRead = reader.ReadOuterXml();
                    inNode = true;
                    global::PST.ParameterData paramdta = new global::PST.ParameterData(cases, xmlRead, null, nso);

                    paramdta.IEC61850Name = paramdta.NativeName; // in new pcds, native name is same as the IEC

                    // IP address settings get a dotted four-group format.
                    if (IsIPAddress(paramdta.NativeName))
                    {
                      paramdta.Format = "##0.##0.##0.##0";
                    }

                    functionParameterTypeData.Add(paramdta);
                  }
                }
              }
              while (inNode || reader.Read()); // read until Text is not of pattern (LN_......|LN_.....|LN_.....) or until we reach the last parameter in the LN

              // Only Nodes that hold parameters are cached. All Nodes under the same Name text
              // accumulate into one list.
              if (functionParameterTypeData.Count > 0)
              {

                //if the device is not yet in the collectedParameters list, add it
                if (!collectedParameters.ContainsKey(GuidIED))
                {
                  collectedParameters.Add(GuidIED, new Dictionary<string, List<IParameterTypeData>>());
                }

                if (collectedParameters[GuidIED].ContainsKey(lnName))
                {
                  collectedParameters[GuidIED][lnName].AddRange(functionParameterTypeData);
                }
                else
                {
                  // if the LN is not yet in the device's list then create a new List of parameters and add the parameters to it
                  collectedParameters[GuidIED].Add(lnName, new List<IParameterTypeData>());
                  collectedParameters[GuidIED][lnName].AddRange(functionParameterTypeData);
                }
              }
            }
          }

          reader.Close();

          // Elapsed time in ticks (100 ns each) is added to the running total.
          long stopTime = DateTime.Now.Ticks;
          long deltaTime = stopTime;
          deltaTime -= startTime.Ticks;
          this.parameterTypeDataReading += deltaTime;

          // Results follow the order of fbNames. Entries missing from the cache are skipped, and
          // an empty result falls through to return null.
          List<IParameterTypeData> allParameters = new List<IParameterTypeData>();
          int counter_1 = -1;

          // If no parameters for a device in Collected Parameters, returned parameters is null.
          if (collectedParameters.ContainsKey(GuidIED))
          {
            foreach (String s in fbNames)
            {
              counter_1++; // index for fbrevs
              if (collectedParameters[GuidIED].ContainsKey(s + "_" + fbrevs[counter_1]))
              {
                allParameters.AddRange((List<IParameterTypeData>)collectedParameters[GuidIED][s + "_" + fbrevs[counter_1]]);
              }
            }
          }
          if (allParameters.Count > 0)
          {
            return allParameters.ToArray();
          }
        }
        else // File not found or resource file not found.
        {

          // One message covers both a missing design file and a missing resource file.
          new PCMToolMessage(resourceManager.GetString("invalidPath"), Category.error);

          return null;
        }
      }
      else //not a LN
      {
        return null;
      }

      return null;
    }
    #endregion Methods

    #endregion Certain IPCMImplementation Members
  }
}
