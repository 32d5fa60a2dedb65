/*
 * Prepares IED AD files, which are SCL XML documents, and answers lookups about function blocks
 * and languages for a navigator structure object. PruneADFile loads an AD file and removes logical
 * nodes, tACT function entries and dataset members whose "LD.prefix+lnClass+inst" key is not among
 * the chosen block names. It then writes IP and Modbus settings from the object's properties into
 * the document and saves the result to a new file in the object's temp directory. ImportToPCM
 * rewrites SCL 2006 version attributes through ChangeSCLVersion and passes the file to the object
 * type's import method by reflection. The static helpers read a GUID storage XML to turn GUIDs
 * into type names, find instantiated LED blocks through the configuration data server, and choose
 * a language folder, falling back to "EN".
 */
using Localizer = DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Data.EnumTypes;
using PCMNavigatorStructureObject = DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject;
using PCMKernel = DRAVEVIO.PCM.PCMInterfaces.IPCMKernel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Globalization;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.XPath;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public partial class ConPackUtilities : System.IDisposable
    {

        /// <summary>
        /// Works on an in-memory copy of the file at fileLocation and saves it to newFileLocation,
        /// so the input file is left unchanged. Each pruning or writing step has its own try/catch
        /// that only creates a warning message, so later steps still run after one fails.
        /// Exceptions from loading, from building the output path or from saving are not caught
        /// here and reach the caller. Every path that completes returns true.
        /// </summary>
        private bool PruneADFile(PCMNavigatorStructureObject nso, string fileLocation, List<string> blockNames, out string newFileLocation)
        {
            // intCapacity and pos are declared outside the block loop, so they keep their values
            // from one block name to the next.
            int intCapacity = -1;
            string stringPrefix = "";
            string stringLNClass = "";
            int pos = -1;
            string stringLDName = string.Empty;
            string stringLN = "";
            string comPort = string.Empty;
            string baudRate = string.Empty;
            string parity = string.Empty;
            string stationAddress = string.Empty;

            System.Xml.XmlDocument doc = new XmlDocument();
            // Loading is outside any try block, so a missing file or malformed XML ends the method
            // with an exception.
            doc.Load(fileLocation);
            List<ExtRefSignal> extRefs = new List<ExtRefSignal>();

            foreach (var blockName in blockNames)
            {
                //deternime signals' prefix and max capacity
                try
                {
                    // Walks backwards from the end of the name and stops at the first suffix that
                    // no longer parses as an integer. pos then holds the number of trailing
                    // digits. For "LD0.ABCDEF12" (length 12), "2" and "12" parse but "F12" fails
                    // at i = 10, so pos = 12 - 10 = 2.
                    for (int i = blockName.Length; i > 0; i--)
                    {
                        // A failed TryParse sets intCapacity to 0, so its value is recomputed from
                        // the substring further down.
                        if (int.TryParse(blockName.Substring(i - 1), out intCapacity) == false)
                        {
                            pos = blockName.Length - i;
                            break;
                        }
                    }
                }
                catch { };

               
                // Only the first dot splits the name: the text before it is the logical device
                // name and the rest is the logical node text. A name without a dot has an empty
                // device name.
                if (blockName.Contains("."))
                {
                    stringLN = blockName.Substring(blockName.IndexOf(".") + 1);
                    stringLDName = blockName.Substring(0, blockName.IndexOf("."));
                }
                else
                {
                    stringLN = blockName;
                    stringLDName = "";
                }
                // Requires at least one trailing digit and at least four characters before the
                // digits. Names that fail this test produce no ExtRefSignal.
                if (stringLN.Length > 3 + pos && pos > 0)
                {
                    // Continuing "LD0.ABCDEF12": the LN text "ABCDEF12" has length 8 and pos is 2.
                    // This gives capacity "12", the four characters before the digits "CDEF" as
                    // the prefix (Substring(2, 4)), and "AB" as the class (Substring(0, 2)).
                    intCapacity = Convert.ToInt32(stringLN.Substring(stringLN.Length - pos));
                    stringPrefix = stringLN.Substring(stringLN.Length - pos - 4, 4);
                    stringLNClass = stringLN.Substring(0, stringLN.Length - pos - 4);
                    extRefs.Add(new ExtRefSignal("", stringLDName, stringLNClass, stringPrefix, intCapacity.ToString(), "", ""));
                }
            }

            XmlNodeList nodeList;
            // nodesToRemove is reused by each later pruning pass and cleared before each one.
            List<XmlNode> nodesToRemove = new List<XmlNode>();
            List<XmlNode> nodesToPreserve = new List<XmlNode>();
            try
            {
                foreach (ExtRefSignal extRef in extRefs)
                {
                    nodeList = null;
                    // Matches LNode elements directly under a Bay or under a Bay's
                    // ConductingEquipment that have the same class, prefix and instance as the
                    // signal. The values are placed inside single-quoted XPath literals.
                    nodeList = XMLHandler.GetXPathNodes(doc, "/SCL/Substation/VoltageLevel/Bay/LNode[@lnClass = '" + extRef.LNClass + "' and @prefix = '" + extRef.Prefix + "' and @lnInst = '" + extRef.LNInst.ToString() + "'] | /SCL/Substation/VoltageLevel/Bay/ConductingEquipment/LNode[@lnClass = '" + extRef.LNClass + "' and @prefix = '" + extRef.Prefix + "' and @lnInst = '" + extRef.LNInst.ToString() + "']");
                    if (nodeList != null && nodeList.Count > 0)
                    {
                        foreach (System.Xml.XmlNode node in nodeList)
                        {
                            // Several signals can match the same LNode, so the check keeps each
                            // node in the list only once.
                            if (!nodesToPreserve.Contains(node))
                            {
                                nodesToPreserve.Add(node);
                            }
                        }
                    }
                }
                // LLN0 nodes are added without the duplicate check used above.
                foreach (System.Xml.XmlNode node in XMLHandler.GetXPathNodes(doc, "/SCL/Substation/VoltageLevel/Bay/LNode[@lnClass = 'LLN0']"))
                {
                    nodesToPreserve.Add(node);
                }
            }
            catch (Exception ex)
            {
              new PCMToolMessage("Invalid XML. " + ex.Message, Category.Warning);
            }
            #region prunning for compare
            // Removes every FBDescription Private section under an IED element.
            string path = "/SCL/IED/Private[@type = 'DRAVEVIO_CommonSA_FBDescription']";
            try
            {
                foreach (System.Xml.XmlNode node1 in XMLHandler.GetXPathNodes(doc, path))
                {
                    node1.ParentNode.RemoveChild(node1);
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Could not remove DRAVEVIO_CommonSA_FBDescription section from XML. " + ex.Message, Category.Warning);
            }
            try
            {
                // The same XPath query is run three times. Only the first match has "XXX" appended
                // to its type attribute, which stops it from matching that type name in later
                // queries.
                if (XMLHandler.GetXPathNodes(doc, "/SCL/IED/Private[@type = 'DRAVEVIO_CommonSA_FunctionListDescriptions']") != null && XMLHandler.GetXPathNodes(doc, "/SCL/IED/Private[@type = 'DRAVEVIO_CommonSA_FunctionListDescriptions']").Count > 0)
                {
                    XMLHandler.GetXPathNodes(doc, "/SCL/IED/Private[@type = 'DRAVEVIO_CommonSA_FunctionListDescriptions']")[0].Attributes["type"].Value = "DRAVEVIO_CommonSA_FunctionListDescriptionsXXX";
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Could not remove FunctionListDescriptions. " + ex.Message, Category.Warning);
            }
            //remove tACT functions
            path = "/local:SCL/local:IED/local:Private[@type = 'tACT']";
            nodesToRemove.Clear();
            // str is reused by the three passes below as the key that is compared against
            // blockNames.
            string str = "";
            try
            {
                // Removal is deferred to the next loop, so the child collection is not changed
                // while it is being enumerated.
                foreach (System.Xml.XmlNode node1 in XMLHandler.GetXPathNodes(doc, path))
                {
                    foreach (System.Xml.XmlNode childNode in node1.ChildNodes)
                    {
                        if (childNode.Attributes["FD"] != null)
                        {
                            // Only the part after the first dot of the FD value is compared. For
                            // example, "IED1.LD0.ABCDEF12" becomes "LD0.ABCDEF12", which has the
                            // same form as a block name. FD values without a dot are kept.
                            str = childNode.Attributes["FD"].Value;
                            if (str.Contains("."))
                            {
                                str = str.Substring(str.IndexOf(".") + 1);
                                if (!blockNames.Contains(str))
                                {
                                    nodesToRemove.Add(childNode);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               new PCMToolMessage("Invalid XML. " + ex.Message, Category.Warning);
            }
            try
            {
                foreach (System.Xml.XmlNode node1 in nodesToRemove)
                {
                    // Every collected child is removed from the first tACT Private element that
                    // the XPath returns.
                    XMLHandler.GetXPathNodes(doc, path)[0].RemoveChild(node1);
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Could not remove tACT functions. " + ex.Message, Category.Warning);
            }
            //remove logical nodes
            path = "/SCL/IED/AccessPoint/Server/LDevice/*";
            nodesToRemove.Clear();
            try
            {
                foreach (System.Xml.XmlNode node1 in XMLHandler.GetXPathNodes(doc, path))
                {
                    str = "";
                    if (node1.Attributes != null && node1.Attributes["prefix"] != null)
                    {
                        // Builds the same key form as the block names from the parent LDevice inst
                        // and the node's prefix, lnClass and inst. For example, inst "LD0", prefix
                        // "AB", class "CDEF" and inst "12" give "LD0.AB" + "CDEF" + "12" =
                        // "LD0.ABCDEF12".
                        str = node1.ParentNode.Attributes["inst"].Value + "." + node1.Attributes["prefix"].Value + node1.Attributes["lnClass"].Value + node1.Attributes["inst"].Value;
                        if (!blockNames.Contains(str))
                        {
                            nodesToRemove.Add(node1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
              new PCMToolMessage("Invalid XML. " + ex.Message, Category.Warning);
            }
            try
            {
                foreach (System.Xml.XmlNode node1 in nodesToRemove)
                {
                    node1.ParentNode.RemoveChild(node1);
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Could not remove LNs from SCL model. " + ex.Message, Category.Warning);
            }
            //remove DataSets
            path = "/SCL/IED/AccessPoint/Server/LDevice/*/DataSet/*";
            nodesToRemove.Clear();
            try
            {
                foreach (System.Xml.XmlNode node1 in XMLHandler.GetXPathNodes(doc, path))
                {
                    str = "";
                    if (node1.Attributes != null && node1.Attributes["prefix"] != null && node1.Attributes["lnInst"] != null)
                    {
                        // The key uses the member's own ldInst attribute rather than the parent
                        // LDevice, because a dataset member can refer to another logical device.
                        str = node1.Attributes["ldInst"].Value + "." + node1.Attributes["prefix"].Value + node1.Attributes["lnClass"].Value + node1.Attributes["lnInst"].Value;
                        if (!blockNames.Contains(str))
                        {
                            nodesToRemove.Add(node1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
             new PCMToolMessage("Invalid XML 3. " + ex.Message, Category.Warning);
            }
            try
            {
                foreach (System.Xml.XmlNode node1 in nodesToRemove)
                {
                    node1.ParentNode.RemoveChild(node1);
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Could not remove DataSets from SCL model. " + ex.Message, Category.Warning);
            }
            //remove datasets without lns
            path = "/SCL/IED/AccessPoint/Server/LDevice/*/DataSet";
            nodesToRemove.Clear();
            try
            {
                foreach (System.Xml.XmlNode node1 in XMLHandler.GetXPathNodes(doc, path))
                {
                    // A DataSet is removed when it has exactly one child and that child has empty
                    // inner XML. Unlike the earlier passes, removal happens inside the
                    // enumeration, and nodesToRemove is not used.
                    if (node1.ChildNodes.Count == 1 && string.IsNullOrEmpty(node1.ChildNodes[0].InnerXml))
                    {
                        node1.ParentNode.RemoveChild(node1);
                    }
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Could not remove DataSets from SCL model. " + ex.Message, Category.Warning);
            }
            #endregion
            //Set the IP adress, if it is available
            string IPAddress = "";
            try
            {
                // IPAddress is empty at this point, so the device property is always read. A
                // missing "IP" property only produces a warning.
                if (string.IsNullOrEmpty(IPAddress))
                    if (nso.Dso.HasProperty("IP"))
                        IPAddress = (string)nso.Dso.GetPropertyValue("IP");
                    else
                        new PCMToolMessage("Can't find IEDs IP address.", Category.Warning);
            }
            catch { }
            // The address is written only when it is non-empty and differs from both listed
            // addresses. In every other case the file keeps the address it already has.
            if (!string.IsNullOrEmpty(IPAddress) && string.Compare(IPAddress, "127.0.0.1", StringComparison.InvariantCultureIgnoreCase) != 0 && string.Compare(IPAddress, "192.168.0.254", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                path = "/SCL/Communication/SubNetwork/ConnectedAP/Address/P[@type = 'IP']";
                try
                {
                    // Only the first IP P element is written. If no such element exists, the
                    // indexer throws and a warning is created.
                    XMLHandler.GetXPathNodes(doc, path)[0].InnerText = IPAddress;
                }
                catch (Exception ex)
                {
                   new PCMToolMessage("Could not set the IP number to device AD file. " + ex.Message, Category.Warning);
                }
            }
            // All four Modbus settings are in one try block, so an exception while writing one
            // setting skips the ones after it. Each setting is written only when the property
            // exists and its text is non-empty.
            try
            {
                if (nso.Dso.HasProperty("Communication_Port"))
                {
                    comPort = nso.Dso.GetPropertyValue("Communication_Port").ToString();
                    if (!string.IsNullOrEmpty(comPort))
                    {
                        path = "/SCL/Communication/SubNetwork/ConnectedAP/Address/P[@type = 'COM-PORT']";
                        XMLHandler.GetXPathNodes(doc, path)[0].InnerText = comPort;
                    }
                }
                if (nso.Dso.HasProperty("Baud_Rate"))
                {
                    baudRate = nso.Dso.GetPropertyValue("Baud_Rate").ToString();
                    if (!string.IsNullOrEmpty(baudRate))
                    {
                        path = "/SCL/Communication/SubNetwork/ConnectedAP/Address/P[@type = 'BAUD-RATE']";
                        XMLHandler.GetXPathNodes(doc, path)[0].InnerText = baudRate;
                    }
                }
                if (nso.Dso.HasProperty("Parity_"))
                {
                    parity = nso.Dso.GetPropertyValue("Parity_").ToString();
                    if (!string.IsNullOrEmpty(parity))
                    {
                        path = "/SCL/Communication/SubNetwork/ConnectedAP/Address/P[@type = 'PARITY']";
                        XMLHandler.GetXPathNodes(doc, path)[0].InnerText = parity;
                    }
                }
                if (nso.Dso.HasProperty("Station_Address"))
                {
                    stationAddress = nso.Dso.GetPropertyValue("Station_Address").ToString();
                    if (!string.IsNullOrEmpty(stationAddress))
                    {
                        path = "/SCL/Communication/SubNetwork/ConnectedAP/Address/P[@type = 'SA']";
                        XMLHandler.GetXPathNodes(doc, path)[0].InnerText = stationAddress;
                    }
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Could not set the MODBUS Communication parameters to device AD file. " + ex.Message, Category.Warning);
            }
            // The file name combines the object's GUID with the caption of its parent IED, which
            // keeps files from different objects apart in the temp directory.
            newFileLocation = System.IO.Path.Combine(GetTempDirPath(nso), nso.GuidValue.ToString() + "_" + GetParentNso(nso, DataStructureObjectType.IED).Caption + ".xml");
            // Client references are added before saving, so they are included in the pruned file.
            AddClientReferencesToFile(ref doc, nso);
            doc.Save(newFileLocation);

            return true;
        }


        /// <summary>
        /// Makes sure the import folders exist, makes the file writable, rewrites the SCL version,
        /// and then runs the object type's ImportConfigurationFromWizard method. Any exception is
        /// reported as an error message, and the method then returns without importing.
        /// </summary>
        private void ImportToPCM(PCMNavigatorStructureObject nso, string fileLocation)
        {
            PCMVerbCollection iedVerbCollection = new PCMVerbCollection();

            try
            {
                //Create Directory, if it's missing
                if (!System.IO.Directory.Exists(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID")))
                {
                    // Creates the FIConPackImportedCID folder under the PCM data location. The
                    // TigerConfFiles subfolder is created inside it next, which is why this folder
                    // comes first.
                    System.IO.Directory.CreateDirectory(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"));
                }
                if (!System.IO.Directory.Exists(Path.Combine(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), "TigerConfFiles")))
                {
                    System.IO.Directory.CreateDirectory(Path.Combine(Path.Combine(nso.Kernel.PCMDataLocation, "FIConPackImportedCID"), "TigerConfFiles"));
                }
                // clear the attribute if it's read only.
                System.IO.FileAttributes att = System.IO.File.GetAttributes(fileLocation);
                // Clears only the ReadOnly flag and keeps the other attributes. This must happen
                // before ChangeSCLVersion, which may save over the file.
                if ((att & System.IO.FileAttributes.ReadOnly) != 0)
                {
                    att = att & ~System.IO.FileAttributes.ReadOnly;
                    System.IO.File.SetAttributes(fileLocation, att);
                }
                // Besides this message, ChangeSCLVersion creates its own message for each
                // attribute it changes.
                if (ChangeSCLVersion(fileLocation))
                {
                    new PCMToolMessage("Changed the SCL version from 2006 to 2003.\nPCM 600 doesn't support SCL 2006.", Category.Warning);
                }
                if (nso != null)
                {
                    // The SCLTechnicalKey value is saved before the import and written back
                    // afterwards, so the import cannot leave a different key behind. This only
                    // happens when the property exists.
                    string sclTechnicalKey = "";
                    if (nso.Dso.HasProperty("SCLTechnicalKey"))
                        sclTechnicalKey = nso.Dso.GetPropertyValue("SCLTechnicalKey").ToString();

                    // InvokeMember calls the public instance method by name on the object type. If
                    // the method does not exist, the resulting exception is caught below and
                    // reported as an error.
                    Type type = nso.PCMObjectType.GetType();
                    if (type != null)
                        type.InvokeMember("ImportConfigurationFromWizard", BindingFlags.InvokeMethod, null, nso.PCMObjectType, new object[] { nso, fileLocation });


                    if (nso.Dso.HasProperty("SCLTechnicalKey"))
                        nso.Dso.SetPropertyValue("SCLTechnicalKey", sclTechnicalKey);
                }

            }
            catch (Exception ex) { new PCMToolMessage("Importing chosen file failed. " + ex.Message, Category.Error); return; }
        }

        /// <summary>
        /// If ad file is in SCL2006 format (wrong), it is changed to SCL2003 format.
        /// </summary>
        /// <param name="fileLocation">Location of the file</param>
        /// <returns>true if file was in SCL2006 format, false otherwise.</returns>
        private bool ChangeSCLVersion(string fileLocation)
        {
            // Any attribute value on the root element that contains "2006" has every occurrence
            // replaced with "2003". For example, "SCL2006" becomes "SCL2003".
            System.Xml.XmlDocument doc = new XmlDocument();
            System.Xml.XmlElement docClone = null;
            string newValue = "";
            System.Xml.XmlAttribute newAttribute;
            bool changedSCLVersion = false;

            //Load the xml file
            doc.Load(fileLocation);
            // A clone of the root keeps the original attributes, because the root's own attribute
            // collection is emptied before they are added back.
            docClone = (System.Xml.XmlElement)doc.DocumentElement.Clone();
            
            //Remove all attributes from the document node and update the SCL version.
            doc.DocumentElement.RemoveAllAttributes();
            // Attributes are added back in their original order, whether or not they changed, so
            // only the changed values differ from the input.
            foreach (XmlAttribute original in docClone.Attributes)
            {
                if (original.Value.Contains("2006"))
                {
                    newAttribute = (System.Xml.XmlAttribute)original.Clone();
                    newValue = original.Value;
                    newAttribute.Value = newValue.Replace("2006", "2003");;
                    doc.DocumentElement.Attributes.Append(newAttribute);
                    changedSCLVersion = true;
                    new PCMToolMessage("Changed SCL version.", Category.Warning);
                }
                else
                {
                    newAttribute = (System.Xml.XmlAttribute)original.Clone();
                    doc.DocumentElement.Attributes.Append(newAttribute);
                }
            }
            // The file is saved only when something changed. Otherwise the file on disk is not
            // touched, even though the in-memory document was rebuilt.
            if (changedSCLVersion)
            {
                doc.Save(fileLocation);
            }
            return changedSCLVersion;
        }


        /// <summary>
        /// Finds the entries under Functions or Signals in the GUID storage file whose text equals
        /// the GUID. The GUID is formatted by Guid.ToString() as lowercase hex with hyphens, so
        /// stored values must use that exact form to match. Returns the name with its revision
        /// suffix removed when possible, otherwise the first entry's name or element name, or an
        /// empty string when nothing matches.
        /// </summary>
        public static string GetTypeNameWithGuid(System.Guid guid, PCMNavigatorStructureObject IEDnso, bool isFunction)
        {
            string typeName = "";
            string typeRevision = "";
            // The storage file is looked for under the parent of the description file directory,
            // joined with GUID_STORAGE_PATH, and not inside the description directory itself.
            string descriptionFileDir = Path.Combine(System.IO.Directory.GetParent(GetDescriptionFileDirectory(IEDnso)).FullName, GUID_STORAGE_PATH);
            XmlDocument doc = new XmlDocument();
            XmlNodeList nodelist;
            doc.Load(descriptionFileDir);
            if (isFunction)
            {
                nodelist = XMLHandler.GetXPathNodes(doc, "/Tempo/Functions/*[. = '" + guid + "']");
            }
            else
            {
                nodelist = XMLHandler.GetXPathNodes(doc, "/Tempo/Signals/*[. = '" + guid + "']");
            }
            if (nodelist.Count > 0)
            {
                foreach (XmlNode node in nodelist)
                {
                    if (node.Attributes != null && node.Attributes["name"] != null)
                    {
                        if (string.IsNullOrEmpty(typeName))
                            typeName = node.Attributes["name"].Value;
                        // typeRevision is overwritten by each later matching node that has a
                        // revision, so the last such node decides the result. Its suffix is cut at
                        // the last "_" + revision. For example, name "PTOC_B" with revision "B"
                        // gives "PTOC".
                        if (node.Attributes["revision"] != null)
                            if (node.Attributes["name"].Value.Contains("_" + node.Attributes["revision"].Value))
                                typeRevision = node.Attributes["name"].Value.Substring(0, node.Attributes["name"].Value.LastIndexOf("_" + node.Attributes["revision"].Value));
                    }
                    else
                        if (string.IsNullOrEmpty(typeName))
                            typeName = node.LocalName;
                }
            }
            if (!string.IsNullOrEmpty(typeRevision))
            {
                return typeRevision;
            }
            return typeName;
        }

        /// <summary>
        /// Works like the overload above but looks for the entry for a given revision. When
        /// fbRevision is not "A", entries with a different revision are skipped entirely. When
        /// fbRevision is "A", an entry without a revision or with revision "A" counts as found. The
        /// loop stops at the first found entry. Entries that are not skipped but not found still
        /// set typeName and typeRevision, and later entries may overwrite these.
        /// </summary>
        public static string GetTypeNameWithGuid(System.Guid guid, PCMNavigatorStructureObject IEDnso, bool isFunction, string fbRevision)
        {
            string typeName = "";
            string typeRevision = "";
            bool foundFunction = false;
            string descriptionFileDir = Path.Combine(System.IO.Directory.GetParent(GetDescriptionFileDirectory(IEDnso)).FullName, GUID_STORAGE_PATH);
            XmlDocument doc = new XmlDocument();
            XmlNodeList nodelist;
            doc.Load(descriptionFileDir);
            if (isFunction)
            {
                nodelist = XMLHandler.GetXPathNodes(doc, "/Tempo/Functions/*[. = '" + guid + "']");
            }
            else
            {
                nodelist = XMLHandler.GetXPathNodes(doc, "/Tempo/Signals/*[. = '" + guid + "']");
            }
            if (nodelist.Count > 0)
            {
                foreach (XmlNode node in nodelist)
                {
                    if (node.Attributes != null && node.Attributes["name"] != null)
                    {
                        // Example with fbRevision "B": an entry "X" without a revision is not
                        // found but sets typeName to "X". A later entry "X_B" with revision "B" is
                        // found, sets typeRevision to "X", and stops the loop, so the method
                        // returns "X".
                        if (node.Attributes["revision"] != null && !fbRevision.Equals("A"))
                        {
                            if (!node.Attributes["revision"].Value.Equals(fbRevision))
                            {
                                continue;
                            }
                            foundFunction = true;
                        }
                        else if (node.Attributes["revision"] == null && fbRevision.Equals("A"))
                        {
                            foundFunction = true;
                        }
                        else if (node.Attributes["revision"] != null && node.Attributes["revision"].Value.Equals(fbRevision))
                        {
                            foundFunction = true;
                        }

                        if (string.IsNullOrEmpty(typeName))
                            typeName = node.Attributes["name"].Value;
                        if (node.Attributes["revision"] != null)
                            if (node.Attributes["name"].Value.Contains("_" + node.Attributes["revision"].Value))
                                typeRevision = node.Attributes["name"].Value.Substring(0, node.Attributes["name"].Value.LastIndexOf("_" + node.Attributes["revision"].Value));

                        if (!foundFunction)
                            continue;

                        break;
                    }
                    else
                        if (string.IsNullOrEmpty(typeName))
                            typeName = node.LocalName;
                }
            }
            // Reads characters 17 and 2 of the OrderCode property. An order code shorter than 18
            // characters throws here, and the exception is not caught.
            string orderCode = ((string)IEDnso.Dso.GetPropertyValue("OrderCode")).Substring(17, 1);
            string communicationProtocolCode = ((string)IEDnso.Dso.GetPropertyValue("OrderCode")).Substring(2, 1);
            if ((communicationProtocolCode.Equals("F") && (orderCode.Equals("A") || orderCode.Equals("B"))) || (communicationProtocolCode.Equals("D") && orderCode.Equals("A")))
            {
                // For the listed code combinations, a trailing "_" followed by at most one
                // character is removed. "PTOC_2" (length 6, last "_" at 4, 6 - 4 = 2) becomes
                // "PTOC", while "PTOC_12" (7 - 4 = 3) is kept.
                if (!string.IsNullOrEmpty(typeRevision) && typeRevision.Contains("_") && typeRevision.Length - typeRevision.Substring(0, typeRevision.LastIndexOf("_")).Length < 3)
                {
                    typeRevision = typeRevision.Substring(0, typeRevision.LastIndexOf("_"));
                }
                if (!string.IsNullOrEmpty(typeName) && typeName.Contains("_") && typeName.Length - typeName.Substring(0, typeName.LastIndexOf("_")).Length < 3)
                {
                    typeName = typeName.Substring(0, typeName.LastIndexOf("_"));
                }
            }
            if (!string.IsNullOrEmpty(typeRevision))
            {
                return typeRevision;
            }
            return typeName;
        }


        /// <summary>
        /// Despite the method name, the map's keys are the entries' name attributes and its values
        /// are GUIDs parsed from the entries' text. When names repeat, the first entry wins. Every
        /// entry needs a name attribute and GUID text, otherwise the exception ends the method.
        /// </summary>
        public static Dictionary<string, System.Guid> GetFunctionGuidToTypeNameMapping(PCMNavigatorStructureObject IEDnso)
        {
            Dictionary<string, System.Guid> map = new Dictionary<string, Guid>();
            string descriptionFileDir = Path.Combine(System.IO.Directory.GetParent(GetDescriptionFileDirectory(IEDnso)).FullName, GUID_STORAGE_PATH);
            XmlDocument doc = new XmlDocument();
            XmlNodeList nodelist;
            doc.Load(descriptionFileDir);
            nodelist = XMLHandler.GetXPathNodes(doc, "/Tempo/Functions/*");
            if (nodelist.Count > 0)
            {
                foreach (XmlNode node in nodelist)
                {
                    if (!map.ContainsKey(node.Attributes["name"].Value))
                        map.Add(node.Attributes["name"].Value, new System.Guid(node.InnerXml));
                }
            }
            return map;
        }


        /// <summary>
        /// Does nothing when nso is null or the object type has no public method with this name.
        /// Exceptions thrown while invoking the method are swallowed.
        /// </summary>
        public void Unload_ad_docs(PCMNavigatorStructureObject nso)
        {
            if (nso != null)
            {
                Type type = nso.PCMObjectType.GetType();
                if (type != null && type.GetMethod("Unload_ad_documents") != null)
                    try
                    {
                        object[] parameters = new object[] { nso };
                        type.InvokeMember("Unload_ad_documents", BindingFlags.InvokeMethod, null, nso.PCMObjectType, parameters);
                    }
                    catch (Exception ex)
                    {
                    }
            }
        }

        /// <summary>
        /// Uses the guid of the first tACT FB named "LED" in the AD file, so a file without such an
        /// entry throws at the indexer. Compares that GUID with the type of each function block in
        /// the IED's first application and collects the instance number of every match, narrowed to
        /// a byte.
        /// </summary>
        public static List<byte> GetInstantiatedLEDs(PCMNavigatorStructureObject nso)
        {
            string xpath = "/local:SCL/local:IED/local:Private[@type = 'tACT']/tACT:FBList/tACT:FB[@Name='LED']";
            System.Xml.XmlNodeList xmlNodeList = XMLHandler.GetXPathNodes(GetADFilePath(nso), xpath);
            List<byte> instances = new List<byte>();
            System.Guid ledGUID = new Guid(xmlNodeList[0].Attributes["guid"].Value);
            DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.IPCMConfigurationDataServer cdsTool = nso.Kernel.GetServiceTool("ConfigurationDataServer") as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.IPCMConfigurationDataServer;
            DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.IIED iedDescriptor = cdsTool.GetRootIEDObject(GetParentIEDNso(nso));
            DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.IFunctionBlock[] FBs = iedDescriptor.GetFunctions(iedDescriptor.Applications[0]);
            foreach (DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.IFunctionBlock fb in FBs)
                if (fb.GetTypeDescriptor().TypeObjectId == ledGUID)
                    instances.Add((byte)(fb.InstanceNumber));

            return instances;
        }


        /// <summary>
        /// Looks the name up in the shared collectedLEDWithParameters map, keyed by the parent
        /// IED's GUID. Returns true only when that IED has an entry and the entry contains the
        /// name.
        /// </summary>
        public static bool CheckLEDFBWithParameters(PCMNavigatorStructureObject nso, string FBInternalTypeName)
        {
            PCMNavigatorStructureObject nsoObj = GetParentIEDNso(nso);
            if (((collectedLEDWithParameters.ContainsKey(nsoObj.GuidValue)) && (collectedLEDWithParameters[nsoObj.GuidValue].Contains(FBInternalTypeName))))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Generates the internal names of the FBs where the FB name/product type key is given
        /// </summary>
        /// <param name="adFile">AD file directory location</param>
        /// <param name="FBList">FB List to obtain internal names</param>
        /// <returns>List of FB Internal names</returns>
        public static List<string> GetFBInternalTypeNames(string adFile, List<string> FBList)
        {
            List<string> internalNames = new List<string>();
            XmlDocument doc = new XmlDocument();
            XmlNodeList nodeList=null;
            List<string> nodesToRemove = new List<string>();
            doc.Load(adFile);
            // Only the first FBList element in the tACT namespace is read. If there is none, the
            // result is an empty list.
            if (doc.GetElementsByTagName("FBList", "tACT.dravevio.com") != null && doc.GetElementsByTagName("FBList", "tACT.dravevio.com").Count > 0)
                nodeList = doc.GetElementsByTagName("FBList", "tACT.dravevio.com")[0].ChildNodes;
            if (nodeList != null)
            {
                foreach (XmlNode node in nodeList)
                {
                    // Each child's Name attribute is tested against FBList, and its Fun attribute
                    // is added when it matches. The result follows the order of the file, and a
                    // child without these attributes throws.
                    if (FBList.Contains(node.Attributes["Name"].Value.ToString()))
                        internalNames.Add(node.Attributes["Fun"].Value.ToString());
                }
            }
            return internalNames;
        }

        /// <summary>
        /// Reads the ZIPONGOING flag from the parent IED's "REF601_CONF" property table. The result
        /// is false when the table or property is missing or its value is null. Convert.ToBoolean
        /// accepts "True" or "False" in any letter case and throws on other text.
        /// </summary>
        public static bool IsZipOngoing(PCMNavigatorStructureObject nso)
        {
            string propertyTable = "REF601_CONF";
            PCMNavigatorStructureObject ied = ConPackUtilities.GetParentIEDNso(nso);
            bool isZipOnGoing = false;
            if (ied.Dso.HasPropertyTable(propertyTable) && ied.Dso.HasProperty("ZIPONGOING", propertyTable) && ied.Dso.GetPropertyValue("ZIPONGOING", propertyTable) != null)
            {
                isZipOnGoing = Convert.ToBoolean((ied.Dso.GetPropertyValue("ZIPONGOING", propertyTable)).ToString());
            }
            else
            {
                isZipOnGoing = false;
            }
            return isZipOnGoing;
        }

        /// <summary>
        /// Chooses the language folder name for the parent IED. It first tries the IED
        /// configuration culture from the Localizer tool, then the current user culture from the
        /// UMS tool. If neither full name has a folder, it uses the first two letters of the user
        /// culture name. It returns "EN" when the final name is empty or has no folder under the
        /// current data version.
        /// </summary>
        public static string GetLanguage(PCMNavigatorStructureObject nso)
        {
            PCMNavigatorStructureObject iedNSO = GetParentIEDNso(nso);
            IPropertyDescriptorBroker objectTypeImpl = (IPropertyDescriptorBroker)iedNSO.PCMObjectType;
            if (objectTypeImpl == null) throw new ApplicationException("PCMObjectType needs to implement IPropertyDescriptorBroker");

            IPropertyDescriptor descriptor = objectTypeImpl.GetDescriptor();

            string language = string.Empty;
            // The version starts as the descriptor's current version, is mapped by GetDataVersion,
            // and is replaced by the order code's ConPack version when that lookup succeeds.
            string version = descriptor.CurrentVersion;
            try
            {
                if (iedNSO.Dso.HasProperty("IEDType"))
                {
                    iedNSO.Dso.GetPropertyValue("IEDType");
                }
                else
                {
                    new PCMToolMessage("Could not find IEDType for " + iedNSO.Caption, Category.Warning);
                }
            }
            catch (Exception ex)
            {
                new PCMToolMessage("Getting IEDType for " + iedNSO.Caption + " failed. " + ex.Message, Category.Warning);
            }
           
            version = descriptor.GetDataVersion(version);

            try
            {
                OrderCodeVersionInfo conPackVersiononInfo = GetOrderCodeVersionInfo(iedNSO);
                version = conPackVersiononInfo.ConPack_Version;
            }
            catch (Exception)
            {
                
            }

            try
            {
                try
                {
                    DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer.IIEDConfigurationLocalization configLoc = (DRAVEVIO.PCM.PCMInterfaces.Tools.Localizer.IIEDConfigurationLocalization)iedNSO.Kernel.GetToolDescriptorInstance("Localizer");
                    DRAVEVIO.PCM.PCMInterfaces.PCMCultureInfo PCMCultureInfo = configLoc.GetCurrentIEDConfigurationCulture(iedNSO);
                    // Map_to_InternalLanguageName turns any English culture into "EN" and leaves
                    // other cultures as their full name, for example "de-DE".
                    language = Map_to_InternalLanguageName(PCMCultureInfo.Culture);
                }
                catch  (Exception)
                {
                    language = string.Empty;
                }
                
                DRAVEVIO.PCM.PCMInterfaces.IPCMUserManagement usermanager = (DRAVEVIO.PCM.PCMInterfaces.IPCMUserManagement)iedNSO.Kernel.GetToolDescriptorInstance("UMS");

                if (language == "")
                    language = usermanager.GetCurrentCulture().Name;
                // A folder under either the current version or "1.0" keeps the full culture name.
                // Otherwise a culture such as "de-DE" falls back to "de".
                if (!Directory.Exists(Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(iedNSO), version), "Language Support"), language)) 
                    && !Directory.Exists(Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(iedNSO),"1.0"), "Language Support"), language)))
                {
                    language = usermanager.GetCurrentCulture().Name.Substring(0, 2);
                }
            }
            catch
            {
            }
            // This final check looks only under the current version. A language whose folder
            // exists only under "1.0" therefore still results in "EN".
            if (string.IsNullOrEmpty(language)
             || !Directory.Exists(Path.Combine(Path.Combine(Path.Combine(GetDescriptionFileDirectory(iedNSO), version), "Language Support"), language))
             )
            {
                return "EN";
            }
           
            return language;
        }

        public static string Map_to_InternalLanguageName(System.Globalization.CultureInfo cultureInfo)
        {
            try
            {
                // Only the part before the first hyphen is compared, so "en-GB" and "en-US" both
                // give "EN". A null culture or name throws, and the catch returns "EN".
                string[] nameArray = cultureInfo.Name.Split(new char[] {'-'});
                string languageName = nameArray[0].ToUpper();
                switch (languageName)
                {
                    case "EN":
                        return languageName;                       
                }
                return cultureInfo.Name;
            }
            catch  
            { 
            }
            return "EN";
        }

        public static string Map_to_CultureInfoName(string internalLanguageName)
        {
            try
            {
                // Upper-cases the input so that "en" and "EN" both map to "en-US". Other names are
                // returned unchanged, and a null name also gives "en-US" through the catch.
                string languageName = internalLanguageName.ToUpper();
                switch (languageName)
                {
                    case "EN":
                        return "en-US";
                }
                return internalLanguageName;
            }
            catch
            {
            }
            return "en-US";
        }
    }
}
