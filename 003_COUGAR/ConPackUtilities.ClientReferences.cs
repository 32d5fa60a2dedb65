using System.Collections.Generic;
using System.Runtime.InteropServices;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.Utility.Exceptions;


namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
	using System;
using System.Xml;
  using System.Windows.Forms;
  using System.Linq;

	public partial class ConPackUtilities : IDisposable
	{
    /// <summary>
    /// Add AP etc. Client references to ICDbxmk file exported from Configurator. 
    /// </summary>
    /// <param name="xDoc"></param>
    /// <param name="nso"></param>
    /// <returns></returns>
    public bool AddClientReferencesToFile(ref XmlDocument xDoc, IPCMNavigatorStructureObject nso)
    {
      // Returns true when the report scan fails (after logging a warning) and false only when a
      // later step fails. Changes already made to xDoc stay in place in both cases. When the scan
      // fails, the stub IEDs, type templates and Private element below are never added.
      XmlNodeList Nl;
      String xPath = "";
      XmlNode xNode; //Needed to append elements
      XmlNode subNetNode; //Need the subnet work to add AP:s otherwise it is not needed.
      List<String> lCreated = new List<string>();
      // This is the fallback when nso.PCMObjectType cannot be read. The value ends up as the text
      // of the Private element.
      string relayType = "REF615";
      try
      {
        relayType = nso.PCMObjectType.Name;
      }
      catch
      {
      }

      //Get reports from file
      xPath = "/SCL/IED/AccessPoint/Server/LDevice/LN0/ReportControl/RptEnabled";
      // The children of each RptEnabled are the report clients. Each distinct iedName is collected
      // once, in first-seen order, so that a stub IED can be added for it below.
      Nl = XMLHandler.GetXPathNodes(xDoc, xPath);
      try
      {
        foreach (XmlNode xReport in Nl)
        {
          foreach (XmlNode xClient in xReport.ChildNodes)
          {
            // A client without an iedName attribute throws here, which ends the whole scan through
            // the outer catch.
            if (!lCreated.Contains(xClient.Attributes["iedName"].Value))
            {
              lCreated.Add(xClient.Attributes["iedName"].Value);
            }
            //Set to NONE (constant) for template setting.
            try
            {
              // The three rewrites are independent. A missing attribute only logs a warning, and
              // the next rewrite is still tried.
              xClient.Attributes["ldInst"].Value = "none";
            }
            catch
            {
              new PCMToolMessage("Could not change ldInst!", Utility.Logging.Category.Warning);
            }
            //Set instance to 1.
            try
            {
              xClient.Attributes["lnInst"].Value = "1";
            }
            catch
            {
              new PCMToolMessage("Could not change lnInst!", Utility.Logging.Category.Warning);
            }
            //Set to matching LN class "IHMI" since reporting is used for mimic.
            try
            {
              xClient.Attributes["lnClass"].Value = "IHMI";
            }
            catch
            {
              new PCMToolMessage("Could not change lnClass!", Utility.Logging.Category.Warning);
            }
          }
        }
      }
      catch (Exception exc)
      {
        new PCMToolMessage("Could not get clients fro file. " + exc.Message, Utility.Logging.Category.Warning);
        // Returning true here reports success although none of the steps below have run.
        return true;
      }

      xPath = "/SCL/DataTypeTemplates";
      try
      {
        Nl = null;
        // Both nodes are used below: new elements take the subnetwork's namespace, and stub IEDs
        // are inserted before DataTypeTemplates.
        xNode = XMLHandler.GetXPathNodes(xDoc, xPath)[0];
        xPath = "/SCL/Communication/SubNetwork[@type = '8-MMS']";
        subNetNode = XMLHandler.GetXPathNodes(xDoc, xPath)[0];
        //Verify Nodes are added to IEDs
        foreach (string sIEDName in lCreated)
        {
          Nl = null;
          // Only clients with no IED element of that name get a stub.
          Nl = XMLHandler.GetXPathNodes(xDoc, "/SCL/IED[@name = '" + sIEDName + "']");
          if (Nl == null || Nl.Count < 1)
          {
            // The stub holds a single AccessPoint "LD0" with an IHMI LN of instance 1, typed as
            // the Tiger reporting client. This lets the rewritten client references (lnClass IHMI,
            // lnInst 1) resolve to it. Creating the elements with the subnetwork's NamespaceURI
            // keeps them in the document's SCL namespace instead of the empty namespace.
            XmlElement xIdNode = xDoc.CreateElement("IED", subNetNode.NamespaceURI);
            XmlAttribute xAttrib = xDoc.CreateAttribute("name");
            xAttrib.Value = sIEDName;
            XmlAttribute xAttribDesc = xDoc.CreateAttribute("desc");
            xAttribDesc.Value = sIEDName;
            XmlAttribute xAttribType = xDoc.CreateAttribute("type");
            xAttribType.Value = "IEC61850 IED";
            XmlElement xAPNode = xDoc.CreateElement("AccessPoint", subNetNode.NamespaceURI);
            XmlAttribute xAttribAPName = xDoc.CreateAttribute("name");
            xAttribAPName.Value = "LD0";
            xAPNode.Attributes.Append(xAttribAPName);
            XmlElement xLNNode = xDoc.CreateElement("LN", subNetNode.NamespaceURI);
            XmlAttribute xAttribLNClass = xDoc.CreateAttribute("lnClass");
            xAttribLNClass.Value = "IHMI";
            XmlAttribute xAttribLNType = xDoc.CreateAttribute("lnType");
            xAttribLNType.Value = "IEC61850_IED_Tiger_Default_Reporting_client";
            XmlAttribute xAttribInst = xDoc.CreateAttribute("inst");
            xAttribInst.Value = "1";
            xLNNode.Attributes.Append(xAttribLNClass);
            xLNNode.Attributes.Append(xAttribLNType);
            xLNNode.Attributes.Append(xAttribInst);
            xAPNode.AppendChild(xLNNode);
            xIdNode.Attributes.Append(xAttrib);
            xIdNode.Attributes.Append(xAttribDesc);
            xIdNode.Attributes.Append(xAttribType);
            xIdNode.AppendChild(xAPNode);
            // FirstChild.NextSibling is taken as the SCL root, so the document is expected to
            // start with one node before the root. xNode has to be a child of that node, or
            // InsertBefore throws and the method returns false.
            xDoc.FirstChild.NextSibling.InsertBefore(xIdNode, xNode); //Insert before the data type templates node
          }
        }

        //Verify if '/SCL/DataTypeTemplates/LNodeType[@id = 'IEC61850_IED_Tiger_Default_Reporting_client']'
        xPath = "/SCL/DataTypeTemplates/LNodeType[@id = 'IEC61850_IED_Tiger_Default_Reporting_client']";
        // The DOType and EnumType checks are nested in this block, so they run only when the
        // LNodeType is created here. An LNodeType that already exists is taken as complete.
        if (XMLHandler.GetXPathNodes(xDoc, xPath) == null || XMLHandler.GetXPathNodes(xDoc, xPath).Count < 1)
        {
          XmlElement xLNodeTypeNode = xDoc.CreateElement("LNodeType", xNode.NamespaceURI);
          XmlAttribute xAttribId = xDoc.CreateAttribute("id");
          xAttribId.Value = "IEC61850_IED_Tiger_Default_Reporting_client";
          XmlAttribute xAttribLNClass = xDoc.CreateAttribute("lnClass");
          xAttribLNClass.Value = "IHMI";
          XmlElement xDONodeMod;
          XmlElement xDONodeBeh;
          XmlElement xDONodeHealth;
          XmlElement xDONodeNamePlt;
          xLNodeTypeNode.Attributes.Append(xAttribId);
          xLNodeTypeNode.Attributes.Append(xAttribLNClass);
          string sRef = "";
          //Create Mod
          xDONodeMod = xDoc.CreateElement("DO", xNode.NamespaceURI);
          XmlAttribute xAttribNameMod = xDoc.CreateAttribute("name");
          xAttribNameMod.Value = "Mod";
          XmlAttribute xAttribTypeMod = xDoc.CreateAttribute("type");
          xAttribTypeMod.Value = sRef + "INC_Mod_On"; ;
          xDONodeMod.Attributes.Append(xAttribNameMod);
          xDONodeMod.Attributes.Append(xAttribTypeMod);
          //Create Beh
          xDONodeBeh = xDoc.CreateElement("DO", xNode.NamespaceURI);
          XmlAttribute xAttribNameBeh = xDoc.CreateAttribute("name");
          xAttribNameBeh.Value = "Beh";
          XmlAttribute xAttribTypeBeh = xDoc.CreateAttribute("type");
          xAttribTypeBeh.Value = sRef + "INS_beh";
          xDONodeBeh.Attributes.Append(xAttribNameBeh);
          xDONodeBeh.Attributes.Append(xAttribTypeBeh);
          //Create Health
          xDONodeHealth = xDoc.CreateElement("DO", xNode.NamespaceURI);
          XmlAttribute xAttribNameHealth = xDoc.CreateAttribute("name");
          xAttribNameHealth.Value = "Health";
          XmlAttribute xAttribTypeHealth = xDoc.CreateAttribute("type");
          xAttribTypeHealth.Value = sRef + "INS_health";
          xDONodeHealth.Attributes.Append(xAttribNameHealth);
          xDONodeHealth.Attributes.Append(xAttribTypeHealth);
          //Create NamPlt
          xDONodeNamePlt = xDoc.CreateElement("DO", xNode.NamespaceURI);
          XmlAttribute xAttribNameNamePlt = xDoc.CreateAttribute("name");
          xAttribNameNamePlt.Value = "NamPlt";
          XmlAttribute xAttribTypeNamePlt = xDoc.CreateAttribute("type");
          xAttribTypeNamePlt.Value = sRef + "LPL_simple";
          xDONodeNamePlt.Attributes.Append(xAttribNameNamePlt);
          xDONodeNamePlt.Attributes.Append(xAttribTypeNamePlt);
          // Prepending in reverse order yields the child order Mod, Beh, Health, NamPlt.
          xLNodeTypeNode.PrependChild(xDONodeNamePlt);
          xLNodeTypeNode.PrependChild(xDONodeHealth);
          xLNodeTypeNode.PrependChild(xDONodeBeh);
          xLNodeTypeNode.PrependChild(xDONodeMod);
          //Add LNodeType first in the data type templates
          xNode.PrependChild(xLNodeTypeNode);
          //Count the LNodeTypes, the DOType is inserted after them.
          xPath = "/SCL/DataTypeTemplates/LNodeType";
          // The count includes the LNodeType just added.
          int lnCount = XMLHandler.GetXPathNodes(xDoc, xPath).Count;

          //Verify id='INC_Mod_On'
          xPath = "/SCL/DataTypeTemplates/DOType[@id = 'INC_Mod_On']";
          if (XMLHandler.GetXPathNodes(xDoc, xPath) == null || XMLHandler.GetXPathNodes(xDoc, xPath).Count == 0)
          {
            XmlElement xDONode = xDoc.CreateElement("DOType", xNode.NamespaceURI);
            XmlAttribute xAttribIdDO = xDoc.CreateAttribute("id");
            xAttribIdDO.Value = "INC_Mod_On";
            XmlAttribute xAttribCDC = xDoc.CreateAttribute("cdc");
            xAttribCDC.Value = "INC";
            xDONode.Attributes.Append(xAttribIdDO);
            xDONode.Attributes.Append(xAttribCDC);
            //<DA name="stVal" fc="ST" dchg="true" bType="Enum" type="Mod"/>
            //<DA name="q"     fc="ST" qchg="true" bType="Quality"/>
            //<DA name="t"     fc="ST" bType="Timestamp"/>
            //<DA name="ctlModel" fc="CF" bType="Enum" type="ctlModel_Status"/>
            XmlElement xDANodeVal = xDoc.CreateElement("DA", xNode.NamespaceURI);
            XmlAttribute xAttribNameVal = xDoc.CreateAttribute("name");
            xAttribNameVal.Value = "stVal";
            XmlAttribute xAttribVal = xDoc.CreateAttribute("fc");
            xAttribVal.Value = "ST";
            XmlAttribute xAttribDchgVal = xDoc.CreateAttribute("dchg");
            xAttribDchgVal.Value = "true";
            XmlAttribute xAttribBTypeVal = xDoc.CreateAttribute("bType");
            xAttribBTypeVal.Value = "Enum";
            XmlAttribute xAttribTypeVal = xDoc.CreateAttribute("type");
            xAttribTypeVal.Value = "Mod";
            xDANodeVal.Attributes.Append(xAttribNameVal);
            xDANodeVal.Attributes.Append(xAttribVal);
            xDANodeVal.Attributes.Append(xAttribDchgVal);
            xDANodeVal.Attributes.Append(xAttribBTypeVal);
            xDANodeVal.Attributes.Append(xAttribTypeVal);

            XmlElement xDANodeQ = xDoc.CreateElement("DA", xNode.NamespaceURI);
            XmlAttribute xAttribNameQ = xDoc.CreateAttribute("name");
            xAttribNameQ.Value = "q";
            XmlAttribute xAttribQ = xDoc.CreateAttribute("fc");
            xAttribQ.Value = "ST";
            XmlAttribute xAttribQchgQ = xDoc.CreateAttribute("qchg");
            xAttribQchgQ.Value = "true";
            XmlAttribute xAttribBTypeQ = xDoc.CreateAttribute("bType");
            xAttribBTypeQ.Value = "Quality";
            xDANodeQ.Attributes.Append(xAttribNameQ);
            xDANodeQ.Attributes.Append(xAttribQ);
            xDANodeQ.Attributes.Append(xAttribQchgQ);
            xDANodeQ.Attributes.Append(xAttribBTypeQ);

            XmlElement xDANodeTime = xDoc.CreateElement("DA", xNode.NamespaceURI);
            XmlAttribute xAttribNameTime = xDoc.CreateAttribute("name");
            xAttribNameTime.Value = "t";
            XmlAttribute xAttribTime = xDoc.CreateAttribute("fc");
            xAttribTime.Value = "ST";
            XmlAttribute xAttribBTypeTime = xDoc.CreateAttribute("bType");
            xAttribBTypeTime.Value = "Timestamp";
            xDANodeTime.Attributes.Append(xAttribNameTime);
            xDANodeTime.Attributes.Append(xAttribTime);
            xDANodeTime.Attributes.Append(xAttribBTypeTime);

            XmlElement xDANodeModel = xDoc.CreateElement("DA", xNode.NamespaceURI);
            XmlAttribute xAttribNameModel = xDoc.CreateAttribute("name");
            xAttribNameModel.Value = "ctlModel";
            XmlAttribute xAttribModel = xDoc.CreateAttribute("fc");
            xAttribModel.Value = "CF";
            XmlAttribute xAttribBTypeModel = xDoc.CreateAttribute("bType");
            xAttribBTypeModel.Value = "Enum";
            XmlAttribute xAttribTypeModel = xDoc.CreateAttribute("type");
            xAttribTypeModel.Value = "ctlModel_Status";
            xDANodeModel.Attributes.Append(xAttribNameModel);
            xDANodeModel.Attributes.Append(xAttribModel);
            xDANodeModel.Attributes.Append(xAttribBTypeModel);
            xDANodeModel.Attributes.Append(xAttribTypeModel);

            xDONode.PrependChild(xDANodeModel);
            xDONode.PrependChild(xDANodeTime);
            xDONode.PrependChild(xDANodeQ);
            // Prepending in reverse order yields stVal, q, t, ctlModel, matching the listing
            // above.
            xDONode.PrependChild(xDANodeVal);
            // The position assumes the LNodeTypes are the leading children of DataTypeTemplates.
            // With 3 LNodeTypes at indexes 0 to 2, ChildNodes[3] is the first node after them, and
            // the DOType goes right after it at index 4. Comment nodes also count in ChildNodes
            // and shift this position.
            xNode.InsertAfter(xDONode, xNode.ChildNodes[lnCount]);

            //Verify that id='ctlModel_Status'
            xPath = "/SCL/DataTypeTemplates/EnumType[@id = 'ctlModel_Status']";
            // This check only runs when the DOType was just created. The EnumType is appended
            // after all existing data type templates, with a single value "status-only" at ord 0.
            if (XMLHandler.GetXPathNodes(xDoc, xPath) == null || XMLHandler.GetXPathNodes(xDoc, xPath).Count == 0)
            {
              XmlElement xEnumNode = xDoc.CreateElement("EnumType", xNode.NamespaceURI);
              XmlAttribute xAttribIdEnum = xDoc.CreateAttribute("id");
              xAttribIdEnum.Value = "ctlModel_Status";
              xEnumNode.Attributes.Append(xAttribIdEnum);
              XmlElement xEnumValNode = xDoc.CreateElement("EnumVal", xNode.NamespaceURI);
              XmlAttribute xAttribOrdEnum = xDoc.CreateAttribute("ord");
              xAttribOrdEnum.Value = "0";
              xEnumValNode.Attributes.Append(xAttribOrdEnum);
              xEnumValNode.InnerXml = "status-only";
              xEnumNode.PrependChild(xEnumValNode);
              xNode.AppendChild(xEnumNode);
            }
          }
        }

        //Append 'Private' element to IED (DRAVEVIO_PCMObjectTypeName, REF615 / REF620)
        xPath = "/SCL/Communication/SubNetwork[@type = '8-MMS']/ConnectedAP";
        XmlNode relayNode = null;
        string sIedName = "";
        List<String> ALDefIEDs = new List<string>();

        // Each ConnectedAP whose first child has a child with type "IP" (ignoring case)
        // contributes one name. The break limits this to one name per AP, and only the first child
        // is inspected.
        foreach (XmlNode relayNode3 in XMLHandler.GetXPathNodes(xDoc, xPath))
        {
          
          if (relayNode3.FirstChild != null)
          {
            foreach (XmlNode childOfFirstChild in relayNode3.FirstChild.ChildNodes)
            {
              if (childOfFirstChild.Attributes != null && childOfFirstChild.Attributes["type"] != null)
              {
                if (String.Compare(childOfFirstChild.Attributes["type"].Value, "IP", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                  // For an AP whose iedName starts with "SNTPServer", sIedName is not updated, so
                  // the name from the previous match is added again.
                  if (!relayNode3.Attributes["iedName"].Value.StartsWith("SNTPServer"))
                  {
                    sIedName = relayNode3.Attributes["iedName"].Value;
                  }
                  ALDefIEDs.Add(sIedName);
                  break;
                }
              }
            }
          }
        }

        XmlNodeList xList;

        // The first name in ConnectedAP order that has an IED element decides where the Private
        // element goes.
        foreach (string sIedName2 in ALDefIEDs)
        {
          xPath = "/SCL/IED[@name = '" + sIedName2 + "']";
          xList = XMLHandler.GetXPathNodes(xDoc, xPath);
          if (xList != null && xList.Count > 0)
          {
            relayNode = xList[0];
            break;
          }
        }

        xPath = "/SCL/IED/Private[@type = 'DRAVEVIO_PCMObjectTypeName']";
        xList = XMLHandler.GetXPathNodes(xDoc, xPath);
        // The Private element is added only when no IED in the file has one yet; if one exists
        // anywhere, nothing changes. If no IED matched above, relayNode is null here, and the
        // catch returns false.
        if (xList == null || xList.Count == 0)
        {
          XmlElement xPrivateNode = xDoc.CreateElement("Private", relayNode.NamespaceURI);
          XmlAttribute xAttribType = xDoc.CreateAttribute("type");
          xAttribType.Value = "DRAVEVIO_PCMObjectTypeName";
          xPrivateNode.Attributes.Append(xAttribType);
          // InnerXml parses relayType as markup, so a plain type name becomes text content.
          xPrivateNode.InnerXml = relayType;

          relayNode.PrependChild(xPrivateNode);
        }
      }
      catch (Exception exc)
      {
        new PCMToolMessage("Could not append client references to file. " + exc.Message, Utility.Logging.Category.Warning);
        return false;
      }

      return true;
    }
    /// <summary>
    /// Returns a list of all boolean function blocks from an applications.
    /// </summary>
    /// <param name="app">Application one wants to get the function blocks from.</param>
    /// <param name="newFBs">Dictionary currently held by caller holding all vital information (data)</param>
    private Dictionary<string, IFunctionBlock> GetFBsFromApplication(IApplication app, 
                                                                     ref Dictionary<string, IFunctionBlock> newFBs,
                                                                     List<string> conversionFunctions)
    {
      // Indexes every block of every POU of every task into newFBs, which is also returned. Type
      // is the internal type name and N the instance number. Logic and conversion blocks use
      // "Type.N". A non-logic block at the instance number from GetFbInstNo uses "Type", or
      // "Type_Category" for a system function. Other non-logic blocks use "Type.N". A block whose
      // key is already taken goes to AddMultipleFunctionInstances. For example, if GetFbInstNo
      // gives 1, two non-system ACF blocks of one type at instance 1 are stored as "Type" and then
      // "Type.1". A third one goes to AddMultipleFunctionInstances.
      foreach (ITask nextTask in app.Tasks)
      {
        foreach (IProgramOrganizationalUnit nextPou in nextTask.POUs)
        {
          foreach (IFunctionBlock fb in nextPou.FunctionBlocks)
          {
            // IEC 61131-3 FB (TypeDescriptor.LogicType != -1) or ACF FB (e.g. BITAND_ACF_001) or conversion function (e.g. WORD TO UINT conversion)
            // Times and Alarms of ACF logic are handled the same way as IEC61131-3 times and alarms.
            if (((int)fb.GetTypeDescriptor().LogicType != -1
                      || conversionFunctions.Contains(fb.GetTypeDescriptor().InternalTypeName))
                && !newFBs.ContainsKey(fb.GetTypeDescriptor().InternalTypeName + "." + fb.InstanceNumber))
            {
              // Catching all instances for IEC 61131-3 FB:s.
              // These can have same type but different instance number.
              newFBs.Add(fb.GetTypeDescriptor().InternalTypeName + "." + fb.InstanceNumber, fb);
            }
            // System function (DI_SOFT_ACF) or ACF standard function blocks (AND_ACF_001, default instance 1)
            // isNetworkFB = false for ACF FBs and System functions
            else if (fb.InstanceNumber == GetFbInstNo(fb.GetTypeDescriptor().InternalTypeName)
                      && !newFBs.ContainsKey(fb.GetTypeDescriptor().InternalTypeName)
                      && (int)fb.GetTypeDescriptor().LogicType == -1)
            {
              if (fb.GetTypeDescriptor().IsSystemFunction)
              {
                // Catching first DI_INV_1, not DI_INV_2.
                // System function info already included if type + description is included.
                if (!newFBs.ContainsKey(fb.GetTypeDescriptor().InternalTypeName + "_" + fb.GetTypeDescriptor().CategoryName))
                {
                  newFBs.Add(fb.GetTypeDescriptor().InternalTypeName + "_" + fb.GetTypeDescriptor().CategoryName, fb);
                }
                else
                {
                  // Adds the next system function instance (e.g. DI_INV_2) to a list of multiple instance.
                  // These are going to be added to application that hold all of its connections.
                  AddMultipleFunctionInstances(ref newFBs, fb);
                }
              }
              else
              {
                // Catching the ACF standard function instance 1, in the future maybe catching other instances aswell (using fb.InstanceNumber)
                newFBs.Add(fb.GetTypeDescriptor().InternalTypeName, fb);
              }
            }
            else
            {
              // Catching the ACF standard function instance with instance number different from 1.
              if (!newFBs.ContainsKey(fb.GetTypeDescriptor().InternalTypeName + "." + fb.InstanceNumber))
              {
                newFBs.Add(fb.GetTypeDescriptor().InternalTypeName + "." + fb.InstanceNumber, fb);
              }
              else
              {
                // Adds the next standard function instance to a list of multiple instance.
                // These are going to be added to application that hold all of its connections.
                AddMultipleFunctionInstances(ref newFBs, fb);
              }
            }
          }
        }
      }
      return newFBs;
    }

    /// <summary>
    /// Creates all FB:s that was not marked far data transfer.
    /// </summary>
    /// <param name="oldFBs">Dictionary holding all FB:s (logic elements) to be added to a control relay application.</param>
    /// <param name="targetApp">Application FBs should be added to, empty or not.</param>
    /// <param name="execOrder">Dictionary holding FB and order.</param>
    /// <param name="useExtRefs">Boolean value saying if external references should be used or not.</param>
    /// <returns>A dictionary of function blocks (logic elements).</returns>
    /// <remarks>Not added that are already added to the targetApp (according to name and internal number),
    /// if targetApp already has FB:s in any Worksheet (not POU, not Task).
    /// System functions can have the same name, but multiple instance should always be added.</remarks>
    private Dictionary<string, IFunctionBlock> CreateFBsToNewTargetApp(Dictionary<string, IFunctionBlock> oldFBs, IApplication targetApp, 
                                                                       List<string> conversionFunctions, 
                                                                       ref Dictionary<string, int> execOrder, bool useExtRefs)
    {
      // With useExtRefs false nothing is created: oldFBs is only reindexed, and system functions
      // are dropped with a warning. With useExtRefs true, each old block whose Name.Instance is
      // not yet in targetApp is recreated there and connected to worksheets of the same names. All
      // blocks are then indexed with the keys used by GetFBsFromApplication.
      Dictionary<string, IFunctionBlock> newFBs = new Dictionary<string, IFunctionBlock>();
      IFunctionBlock newFb = null;
      IProgramOrganizationalUnit newPou = null;
      ITask newTask = null;
      IWorksheet worksheet = null;
      //List over what is added to negotiated app
      List<string> addedFunctions = new List<string>();
      //Is used to add functions without checking, used to add functions from negotiated application (useExtRefs == false)
      if (!useExtRefs)
      {
        foreach (KeyValuePair<string, IFunctionBlock> keyFB in oldFBs)
        {
          //IEC 61131-3 FB (TypeDescriptor.LogicType != -1) or ACF FB (e.g. BITAND_ACF_001) or conversion function (e.g. WORD TO UINT conversion)
          //Times and Alarms of ACF logic are handled the same way as IEC61131-3 times and alarms.
          if ((int)keyFB.Value.GetTypeDescriptor().LogicType != -1
                      || conversionFunctions.Contains(keyFB.Value.GetTypeDescriptor().InternalTypeName))
          {
            //Catching all instances for IEC 61131-3 FB:s.
            //These can have same type but different instance number.
            if (!newFBs.ContainsKey(keyFB.Value.GetTypeDescriptor().InternalTypeName + "." + keyFB.Value.InstanceNumber))
            {
              newFBs.Add(keyFB.Value.GetTypeDescriptor().InternalTypeName + "." + keyFB.Value.InstanceNumber, keyFB.Value);
            }
          }
          //System function (DI_SOFT_ACF) or ACF standard function blocks (AND_ACF_001, default instance 1)
          //isNetworkFB = false for ACF FBs and System functions
          else if (!keyFB.Value.GetTypeDescriptor().IsSystemFunction && !newFBs.ContainsKey(keyFB.Value.GetTypeDescriptor().InternalTypeName))
          {
            //Catching the ACF standard function instance 1, in the future maybe catching other instances aswell (using keyFB.Value.InstanceNumber)
            newFBs.Add(keyFB.Value.GetTypeDescriptor().InternalTypeName, keyFB.Value);
          }
          else if (!keyFB.Value.GetTypeDescriptor().IsSystemFunction)
          {
            //Catching the ACF standard function instance with instance number different from 1.
            if (!newFBs.ContainsKey(keyFB.Value.GetTypeDescriptor().InternalTypeName + keyFB.Value.InstanceNumber))
            {
              // This key has no dot: type "X" with instance 2 gives "X2", where the other branches
              // would use "X.2".
              newFBs.Add(keyFB.Value.GetTypeDescriptor().InternalTypeName + keyFB.Value.InstanceNumber, keyFB.Value);
            }
            else
            {
              new PCMToolMessage("CreateFBsToNewTargetApp: " + keyFB.Value.GetTypeDescriptor().InternalTypeName + keyFB.Value.InstanceNumber,
                                 Utility.Logging.Category.Warning);
            }
          }
          else
          {
            new PCMToolMessage("Not adding connections to system function: " + keyFB.Value.Name + keyFB.Value.GetTypeDescriptor().CategoryName, 
                               Utility.Logging.Category.Warning);
          }
        }
      }
      else
      {
        //Add all function blocks in targetApp to addedFunctions.
        if (targetApp != null && targetApp.Tasks != null)
        {
          foreach (ITask task in targetApp.Tasks)
          {
            if (task.POUs != null)
            {
              foreach (IProgramOrganizationalUnit pou in task.POUs)
              {
                if (pou.FunctionBlocks != null)
                {
                  foreach (IFunctionBlock fb in pou.FunctionBlocks)
                  {
                    // The duplicate check uses the block Name and instance number, not the type
                    // name.
                    addedFunctions.Add(fb.Name + "." + fb.InstanceNumber);
                  }
                }
              }
            }
          }
        }
        foreach (IFunctionBlock fb in oldFBs.Values)
        {
          newPou = null;
          newFb = null;
          //Reinsert here as in public bool Execute(bool useExtRefs).
          if (!addedFunctions.Contains(fb.Name + "." + fb.InstanceNumber))
          {
            //ACF uses pou 21aa82fc-e737-4e55-9221-b3abbd8f3659 while LIB600 and IEC use something else...
            if (targetApp.Tasks.Length > 0)
            {
              // The first existing task is reused. Only an application without tasks gets a new
              // "REF601 task", using the cycle time of the block's first creation rule.
              newTask = targetApp.Tasks[0];
              newTask.CycleTimeMs = targetApp.Tasks[0].CycleTimeMs;
            }
            else
            {
              newTask = targetApp.CreateTask("REF601 task");
              newTask.CycleTimeMs = fb.GetTypeDescriptor().GetCreationRules()[0].CycleTimeMs;
            }
            // POUs are created only for an empty task and a known kernel version other than 2.0.
            // With _kernelVersion null, an empty task gets none, and the block is skipped below.
            if (newTask.POUs.Length == 0 && _kernelVersion != null)
            {
              if (_kernelVersion.Major != 2 || _kernelVersion.Minor != 0)
              {
                newTask.CreatePOU("REF601 POU");
                newTask.CreatePOU(MAGIC_LOGIC_POU_NUMBER); //This number is used for non ACF-functions.
              }
            }
            if (newTask.POUs.Length > 0)
            {
              // Logic blocks go to the MAGIC_LOGIC_POU_NUMBER POU, and other blocks to any POU
              // with a different name, compared ignoring case. The loop does not break, so the
              // last matching POU wins. On kernel 2.0 the POU has to have the same name as the
              // block's source POU.
              foreach (IProgramOrganizationalUnit pou in newTask.POUs)
              {
                if (_kernelVersion != null && (_kernelVersion.Major != 2 || _kernelVersion.Minor != 0))
                {
                  if ((int)fb.GetTypeDescriptor().LogicType != -1 && String.Compare(
                                                                                   pou.Name,
                                                                                   MAGIC_LOGIC_POU_NUMBER,
                                                                                   StringComparison.InvariantCultureIgnoreCase) == 0)
                  {
                    newPou = pou;
                  }
                  else if ((int)fb.GetTypeDescriptor().LogicType != -1 || String.Compare(pou.Name, MAGIC_LOGIC_POU_NUMBER, StringComparison.InvariantCultureIgnoreCase) == 0)
                  {
                    //Do not assign anything
                  }
                  else
                  {
                    newPou = pou;
                  }
                }
                else
                {
                  //Befor Monaco, like IEC3.0.8 and REF3.0.9 = old way
                  if (String.Compare(fb.POU.Name, pou.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                  {
                    newPou = pou;
                  }
                }
              }
            }
            // Skipped blocks are also left out of the returned dictionary.
            if (newPou == null)
            {
              //No unit available for this block.
              continue;
            }
            newFb = newPou.CreateFunctionBlock(fb.GetTypeDescriptor());
            newFb.Name = fb.Name;
            newFb.InstanceNumber = fb.InstanceNumber;
            newFb.ExecutionOrder = fb.ExecutionOrder;

            //Add connections
            //This should not be used for system functions for REF or REM relays, but for SCU.
            if (((IConnectableObject)fb).GetSourceObjects() != null)
            {
              foreach (IConnectableObject source in ((IConnectableObject)fb).GetSourceObjects())
              {
                worksheet = null;
                foreach (IWorksheet ws in targetApp.Worksheets)
                {
                  // Sources are matched to target worksheets by name, ignoring case, and the last
                  // match wins. A missing worksheet is created with the source's name and
                  // description.
                  if (String.Compare(((IWorksheet)source).Name, ws.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
                  {
                    worksheet = ws;
                  }
                }
                if (worksheet == null)
                {
                  worksheet = targetApp.CreateWorksheet(((IWorksheet)source).Name);
                  worksheet.Description = ((IWorksheet)source).Description;
                }
                // System functions still get their worksheet created but stay unconnected.
                if (!fb.GetTypeDescriptor().IsSystemFunction)
                {
                  ((IConnectableObject)worksheet).Connect((IConnectableObject)newFb);
                }
              }
            }
          }
          // A block already present in targetApp is indexed as the old instance, not as a new
          // copy.
          if (newFb == null)
          {
            newFb = fb;
          }
          if ((int)newFb.GetTypeDescriptor().LogicType != -1
                    || conversionFunctions.Contains(newFb.GetTypeDescriptor().InternalTypeName))
          {
            //Catching all instances for IEC 61131-3 FB:s.
            //These can have same type but different instance number.
            if (!newFBs.ContainsKey(newFb.GetTypeDescriptor().InternalTypeName + "." + newFb.InstanceNumber))
            {
              newFBs.Add(newFb.GetTypeDescriptor().InternalTypeName + "." + newFb.InstanceNumber, newFb);
            }
          }
          //System function (DI_SET_ACF) or ACF standard function blocks (AND_ACF_001, default instance 1)
          //isNetworkFB = false for ACF FBs and System functions
          else if (newFb.InstanceNumber == GetFbInstNo(newFb.GetTypeDescriptor().InternalTypeName)
                   && !newFBs.ContainsKey(newFb.GetTypeDescriptor().InternalTypeName)
                   && (int)newFb.GetTypeDescriptor().LogicType == -1)
          {
            if (newFb.GetTypeDescriptor().IsSystemFunction)
            {
              //Catching first DI_INV_1, not DI_INV_2.
              //System function info already included if type + description is included.
              if (!newFBs.ContainsKey(newFb.GetTypeDescriptor().InternalTypeName + "_" + newFb.GetTypeDescriptor().CategoryName))
              {
                newFBs.Add(newFb.GetTypeDescriptor().InternalTypeName + "_" + newFb.GetTypeDescriptor().CategoryName, newFb);
              }
              else
              {
                //Adds the next system function instance (e.g. DI_INV_2) to a list of multiple instance.
                //These are going to be added to application that hold all of its connections.
                AddMultipleFunctionInstances(ref newFBs, newFb);
              }
            }
            else
            {
              //Catching the ACF standard function instance 1, in the future maybe catching other instances aswell (using newFb.InstanceNumber)
              //This one will always replace the "old" one, but the new one should already be created.
              newFBs.Add(newFb.GetTypeDescriptor().InternalTypeName, newFb);
            }
          }
          else
          {
            //Catching the ACF standard function instance with instance number different from 1.
            if (!newFBs.ContainsKey(newFb.GetTypeDescriptor().InternalTypeName + "." + newFb.InstanceNumber))
            {
              newFBs.Add(newFb.GetTypeDescriptor().InternalTypeName + "." + newFb.InstanceNumber, newFb);
            }
            else
            {
              //Adds the next standard function instance to a list of multiple instance.
              //These are going to be added to application that hold all of its connections.
              AddMultipleFunctionInstances(ref newFBs, newFb);
            }
          }
        }
      }
      return newFBs;
    }

    private object d;

    public void Dispose()
    {
      try
      {
        if (d != null)
        {
          d = null;
        }
      }
      catch
      {
        //Do nothing
      }
    }
  }
}
