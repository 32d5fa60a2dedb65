/*
 * Turns one SCL (IEC 61850 XML) file into a reduced copy for a single IED and writes it to a
 * target path. CreateTargetFile loads the source into one XmlDocument and runs a fixed series of
 * XPath passes over it. The passes stamp the Header toolID, strip private sections, templates,
 * AFL-only addresses and comments, and keep only the target IED and its ConnectedAP, moving both
 * to the front. It then calls CleanDataSets, which prunes DataSet entries and report controls
 * against the function blocks and hardware known to the configuration data server, and saves the
 * result. The target name read from SCLTechnicalKey at the start drives the later matching.
 * CleanIPAddressLeadingZeros and ChangeSCLVersion are standalone static helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.PCM.PCMInterfaces;
using System.Xml;
using System.Resources;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.Utility.Exceptions;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public partial class ConPackUtilities : IDisposable
    {
        /// <summary>
        /// Loads sourceFilePath, cuts it down to the IED that nso stands for and saves the result
        /// to targetFilePath. Most steps catch their own exceptions, create a PCMToolMessage and
        /// move on, leaving that part of the document as it was. The ConnectedAP, IED and reorder
        /// steps rethrow instead. If the target IED cannot be found, or one of those steps fails,
        /// Save is never reached and the caller gets an exception.
        /// </summary>
        public bool CreateTargetFile(string sourceFilePath, string targetFilePath, IPCMNavigatorStructureObject nso, string primSNTPAddress, string secSNTPAddress)
        {
            XmlDocument newDocument = new XmlDocument();
            // One list is reused by several passes. Each pass clears it, collects nodes while
            // walking, and detaches them only after the walk is over.
            List<XmlNode> refsToRemove = new List<XmlNode>();
            

            // Name of the target IED. Later passes compare ConnectedAP iedName and IED name
            // against it, case-insensitively, alongside the localized default name. It stays empty
            // when the Dso has no SCLTechnicalKey.
            string tmpIEDName = "";
            string plainIpAddress = "";
            
            if (nso.Dso.HasProperty("SCLTechnicalKey"))
            {
                tmpIEDName = nso.Dso.GetPropertyValue("SCLTechnicalKey").ToString();

                try
                {
                    PCMCommunicationWrapper communicationWrapper = null;

                    try
                    {

                        // The wrapper is built fresh on every call. If the constructor throws, the
                        // variable stays null, so the call below throws, lands in its catch, and
                        // the Dso fallback takes over.
                        if (communicationWrapper == null)
                        {
                            communicationWrapper = new PCMCommunicationWrapper();
                        }

                    }
                    catch { }

                    try
                    {
                        plainIpAddress = communicationWrapper.GetSelectedIPAddress(nso);

                    }
                    catch
                    {
                        PCMToolMessage tmpMessage = new PCMToolMessage("Getting active IP address from communication wrapper failed.", DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                    }

                    // A null or empty answer from the wrapper falls back to the Dso's IP property.
                    // The (string) cast throws if that property holds another type, and the empty
                    // outer catch swallows it.
                    if (string.IsNullOrEmpty(plainIpAddress))
                    {
                        if (nso.Dso.HasProperty("IP"))
                        {
                            plainIpAddress = (string)nso.Dso.GetPropertyValue("IP");
                        }
                        else
                        {
                            PCMToolMessage tmpMessage = new PCMToolMessage("Can't find IEDs IP address.", DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                        }
                    }

                }
                catch
                {

                }
                
            }

            // Whitespace-only text is not kept as nodes on load. Because of this, the later
            // ChildNodes.Count, HasChildNodes and FirstChild tests see the actual child elements
            // rather than indentation text.
            newDocument.PreserveWhitespace = false;
            // With no resolver, external DTDs or entities are not fetched while loading. The Load
            // call sits outside any try, so a missing or malformed source file throws straight to
            // the caller.
            newDocument.XmlResolver = null;
            newDocument.Load(sourceFilePath);
            string xPath = "/SCL/Header";

            XmlNode tNode = null;
            try
            {
                // If several Header nodes match, the last one becomes tNode. A Header without
                // toolID gets an empty one appended, so the read below always finds the attribute.
                foreach (XmlNode node in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    if (node.Attributes != null && node.Attributes["toolID"] != null && node.Attributes["toolID"].Value != null)
                    {
                        tNode = node;
                    }
                    else
                    {
                        tNode = node;
                        XmlAttribute att = newDocument.CreateAttribute("toolID");
                        att.Value = "";
                        tNode.Attributes.Append(att);
                    }
                }

                if (tNode != null)
                {
                    string oldToolIDValue = "";
                    string newToolIDValue = "";
                    oldToolIDValue = tNode.Attributes["toolID"].Value;
                    char[] splitChar = new char[] { ';' };

                    string pcmToolID = "";

                    // For product version 2.1 with build number 300, this gives "PCM_2_1_300".
                    pcmToolID = "PCM_" + nso.Kernel.ProductVersion.Major + "_" + nso.Kernel.ProductVersion.Minor + "_" + nso.Kernel.ProductBuildNumber;

                    string ConPackInfo = "";
                    // With ConPackRevision 3 and ConPackBuild 7 this gives "ConnPack_3_7".
                    // ConPackBuild is appended only when ConPackRevision is present.
                    if (nso.Dso.HasProperty("ConPackRevision") && nso.Dso.GetPropertyValue("ConPackRevision") != null)
                    {
                        ConPackInfo = "ConnPack_" + nso.Dso.GetPropertyValue("ConPackRevision").ToString();
                        if (nso.Dso.HasProperty("ConPackBuild") && nso.Dso.GetPropertyValue("ConPackBuild") != null)
                        {
                            ConPackInfo = ConPackInfo + "_" + nso.Dso.GetPropertyValue("ConPackBuild").ToString();
                        }

                    }
                    else
                    {
                        PCMToolMessage tmpMessage = new PCMToolMessage("Could not find ConnPack version for " + nso.Caption, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                    }

                    bool pcmToolIDFound = false;
                    bool conPackToolIDFound = false;

                    // The old toolID is split on ';'. Any part starting with PCM_ or ConnPack_ is
                    // replaced in place, so stale versions are overwritten and other tools'
                    // entries keep their position.
                    string[] splitArray = oldToolIDValue.Split(splitChar);

                    for (int i = 0; i < splitArray.Length; ++i)
                    {
                        if (splitArray[i].StartsWith("PCM_"))
                        {
                            splitArray[i] = pcmToolID;
                            pcmToolIDFound = true;
                        }
                        else if (splitArray[i].StartsWith("ConnPack_"))
                        {
                            splitArray[i] = ConPackInfo;
                            conPackToolIDFound = true;
                        }
                            
                    }

                    newToolIDValue = String.Join(";", splitArray);

                    // Missing entries are prepended, ConnPack first and PCM before it. Example:
                    // old value "X;PCM_1_0_5" with the values above becomes "X;PCM_2_1_300", then
                    // "ConnPack_3_7;X;PCM_2_1_300".
                    if (!conPackToolIDFound && !string.IsNullOrEmpty(ConPackInfo))
                    {
                        newToolIDValue = ConPackInfo + ";" + newToolIDValue;
                    }
                    if (!pcmToolIDFound && !string.IsNullOrEmpty(pcmToolID))
                    {
                        newToolIDValue = pcmToolID + ";" + newToolIDValue;
                    }

                    tNode.Attributes["toolID"].Value = newToolIDValue;

                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not change ToolID in XML. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }

            xPath = "/SCL/Substation";


            // Every Private section of this type is removed from every IED. The two passes below
            // do the same for two other type values.
            xPath = "/SCL/IED/Private[@type = 'DRAVEVIO_CommonSA_FBDescription']";
            try
            {
                foreach (XmlNode node in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    node.ParentNode.RemoveChild(node);
                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not remove DRAVEVIO_CommonSA_FBDescription section from XML. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }
            

            xPath = "/SCL/IED/Private[@type = 'DRAVEVIO_CommonSA_FunctionListDescriptions']";
            try
            {
                foreach (XmlNode node in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    node.ParentNode.RemoveChild(node);
                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not remove DRAVEVIO_CommonSA_FunctionListDescriptions section from XML. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }

            xPath = "/SCL/IED/Private[@type = 'DRAVEVIO_CommonSA_FunctionListDescriptionsXXX']";
            try
            {
                foreach (XmlNode node in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    node.ParentNode.RemoveChild(node);
                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not remove DRAVEVIO_CommonSA_FunctionListDescriptionsXXX section from XML. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }

            // RemoveAll clears the children and attributes of DataTypeTemplates but leaves the
            // empty element in place.
            xPath = "/SCL/DataTypeTemplates";
            try
            {
                foreach (XmlNode node in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    node.RemoveAll();
                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not remove DRAVEVIO_CommonSA_FunctionListDescriptionsXXX section from XML. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }



            #region Remove Mod
            // A Mod DOI is stripped when none of its direct children carries an sAddr with a
            // non-empty part that does not start with AFL. A DOI with no sAddr children at all is
            // also stripped.
            xPath = "/SCL/IED/AccessPoint/Server/LDevice/*/DOI[@name = 'Mod']";

            // foundMod is reset to true for each DOI. It becomes false as soon as one address part
            // outside AFL is seen.
            bool foundMod = true;
            try
            {
                foreach (XmlNode DOINode in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    foundMod = true;
                    foreach (XmlNode childsNode in DOINode.ChildNodes)
                    {
                        if (childsNode.Attributes != null && childsNode.Attributes.Count > 0 && childsNode.Attributes["sAddr"] != null)
                        {
                            char[] splitChat = new char[] { ';' };

                            string[] splitArray = childsNode.Attributes["sAddr"].Value.Split(splitChat);

                            if (splitArray.Length > 0)
                            {
                                foreach (string item in splitArray)
                                {
                                    // Example: sAddr "AFL12;" splits into "AFL12" and "", which
                                    // leaves foundMod true. "AFL12;X3" makes it false, and the DOI
                                    // is kept untouched.
                                    if (item.Length > 0 && !item.StartsWith("AFL"))
                                    {
                                        foundMod = false;
                                        break;
                                    }
                                }
                            }

                            if (!foundMod)
                            {
                                break;
                            }
                        }
                        
                    }
                    if (foundMod)
                    {
                        // RemoveAll also drops the DOI's attributes, so the name is cloned first
                        // and put back. The result is an empty DOI element that still has its name
                        // attribute.
                        XmlAttribute attrName = (XmlAttribute)DOINode.Attributes["name"].Clone();
                        DOINode.RemoveAll();
                        DOINode.Attributes.Append(attrName);
                    }

                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not remove Mods from XML. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }
            #endregion

            #region Remove Beh
            // Beh DOIs follow the same rule as Mod and reuse the foundMod flag.
            xPath = "/SCL/IED/AccessPoint/Server/LDevice/*/DOI[@name = 'Beh']";

            try
            {
                foreach (XmlNode DOINode in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    foundMod = true;
                    foreach (XmlNode childsNode in DOINode.ChildNodes)
                    {
                        if (childsNode.Attributes != null && childsNode.Attributes.Count > 0 && childsNode.Attributes["sAddr"] != null)
                        {
                            char[] splitChat = new char[] { ';' };

                            string[] splitArray = childsNode.Attributes["sAddr"].Value.Split(splitChat);

                            if (splitArray.Length > 0)
                            {
                                foreach (string item in splitArray)
                                {
                                    if (item.Length > 0 && !item.StartsWith("AFL"))
                                    {
                                        foundMod = false;
                                        break;
                                    }
                                }
                            }


                        }

                        if (!foundMod)
                        {
                            break;
                        }
                    }
                    if (foundMod)
                    {
                        XmlAttribute attrName = (XmlAttribute)DOINode.Attributes["name"].Clone();
                        DOINode.RemoveAll();
                        DOINode.Attributes.Append(attrName);
                    }

                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not remove Behs from XML. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }
            #endregion

            #region Remove Health
            // Health DOIs follow the same rule again.
            xPath = "/SCL/IED/AccessPoint/Server/LDevice/*/DOI[@name = 'Health']";


            try
            {
                foreach (XmlNode DOINode in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    foundMod = true;
                    foreach (XmlNode childsNode in DOINode.ChildNodes)
                    {
                        if (childsNode.Attributes != null && childsNode.Attributes.Count > 0 && childsNode.Attributes["sAddr"] != null)
                        {
                            char[] splitChat = new char[] { ';' };

                            string[] splitArray = childsNode.Attributes["sAddr"].Value.Split(splitChat);

                            if (splitArray.Length > 0)
                            {
                                foreach (string item in splitArray)
                                {
                                    if (item.Length > 0 && !item.StartsWith("AFL"))
                                    {
                                        foundMod = false;
                                        break;
                                    }
                                }
                            }
                        }
                        if (!foundMod)
                        {
                            break;
                        }
                    }
                    if (foundMod)
                    {
                        XmlAttribute attrName = (XmlAttribute)DOINode.Attributes["name"].Clone();
                        DOINode.RemoveAll();
                        DOINode.Attributes.Append(attrName);
                    }

                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not remove Healths from XML. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }
            #endregion


            #region Parse sAddrs
            // This pass visits every sAddr attribute on a DAI at any depth under a DOI in every
            // LDevice.
            xPath = "/SCL/IED/AccessPoint/Server/LDevice/*/DOI//DAI/@sAddr";

            try
            {
                char[] splitChar = new char[] { ';' };

                string newsAddrStr = "";
                refsToRemove.Clear();

                foreach (XmlNode node in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    newsAddrStr = "";
                    string[] splitArray = node.Value.Split(splitChar);

                    if (splitArray.Length > 0)
                    {
                        foreach (string item in splitArray)
                        {
                            // Only non-empty parts that do not start with AFL are kept, joined
                            // again with ';'. Example: "AFL1;X2;;Y3" becomes "X2;Y3".
                            if (item.Length > 0 && !item.StartsWith("AFL"))
                            {
                                if (string.IsNullOrEmpty(newsAddrStr))
                                {
                                    newsAddrStr = item;
                                }
                                else
                                {
                                    newsAddrStr = newsAddrStr + ";" + item;
                                }
                            }
                        }

                        node.Value = newsAddrStr;
                    }

                    // An sAddr left empty removes its whole DAI when that DAI has no children; if
                    // the DAI has children, only the attribute is removed. DAI removal is queued
                    // here and done after the walk.
                    if (string.IsNullOrEmpty(newsAddrStr) && !((XmlAttribute)node).OwnerElement.HasChildNodes)
                    {
                        refsToRemove.Add(node);
                    }
                    else if (string.IsNullOrEmpty(newsAddrStr) && ((XmlAttribute)node).OwnerElement.HasChildNodes)
                    {
                        ((XmlAttribute)node).OwnerElement.RemoveAttribute(node.Name);
                    }

                }
                // The queued attributes' owning DAI elements are detached from their parents here,
                // after the XPath walk has finished.
                foreach (XmlNode node in refsToRemove)
                {
                    ((XmlAttribute)node).OwnerElement.ParentNode.RemoveChild((XmlNode)((XmlAttribute)node).OwnerElement);
                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not prune sAddrs. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }



            #endregion

            #region Remove comments

            try
            {
                // The document is passed by ref, so newDocument can refer to a different instance
                // after this call.
                XMLHandler.RemoveComments(ref newDocument);
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not remove comments from XML. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }
            #endregion

            #region Remove empty Communication/SubNetwork:s
            // 8-MMS SubNetworks with no child nodes are removed; SubNetworks of other types are
            // left alone.
            xPath = "/SCL/Communication/SubNetwork[@type = '8-MMS']";
            try
            {
                refsToRemove.Clear();
                foreach (XmlNode node in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    if (!node.HasChildNodes)
                    {
                        refsToRemove.Add(node);
                    }
                }

                foreach (XmlNode node in refsToRemove)
                {
                    node.ParentNode.RemoveChild(node);
                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not remove useless stub IEDs from XML. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }
            #endregion

            #region Loop through Communication/SubNetwork/ConnectedAP:s


            // In this loop removeSubNetwork means keep this ConnectedAP. Every ConnectedAP left
            // with it false is queued for removal.
            xPath = "/SCL/Communication/SubNetwork[@type = '8-MMS']/ConnectedAP";
            XmlNode REF615Subnetwork = null;
            try
            {
                refsToRemove.Clear();
                bool removeSubNetwork;
                foreach (XmlNode node in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    removeSubNetwork = false;
                    if (node.FirstChild != null)
                    {

                        // Only the children of the ConnectedAP's first child node are scanned,
                        // read by their type attribute.
                        foreach (XmlNode addressNode in node.FirstChild.ChildNodes)
                        {
                            if (addressNode.Attributes != null && addressNode.Attributes["type"] != null)
                            {
                                // Address entries of type SA are queued for removal even when
                                // their ConnectedAP is kept.
                                if (string.Compare(addressNode.Attributes["type"].Value, "SA", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    refsToRemove.Add(addressNode);
                                }
                                else if (string.Compare(addressNode.Attributes["type"].Value, "IP", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // An IP entry keeps the ConnectedAP only for iedName values
                                    // starting with SNTPServer. The break then stops the scan, so
                                    // entries after the IP entry are not looked at for this
                                    // ConnectedAP.
                                    if (node.Attributes["iedName"].Value.StartsWith("SNTPServer"))
                                    {
                                        removeSubNetwork = true;
                                    }
                                    break;
                                }
                                else if (string.Compare(addressNode.Attributes["type"].Value, "IP-SUBNET", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    // An IP-SUBNET or IP-GATEWAY entry met before the IP entry
                                    // keeps the ConnectedAP whatever its iedName.
                                    removeSubNetwork = true;
                                }
                                else if (string.Compare(addressNode.Attributes["type"].Value, "IP-GATEWAY", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    removeSubNetwork = true;
                                }
                            }
                        }
                    }
                    // The ConnectedAP whose iedName equals tmpIEDName or the localized default
                    // name is the target. It is kept and remembered; if several match, the last
                    // one wins.
                    if (node.Attributes != null && node.Attributes["iedName"] != null &&
                        (string.Compare(node.Attributes["iedName"].Value, tmpIEDName, StringComparison.InvariantCultureIgnoreCase) == 0 ||
                        string.Compare(node.Attributes["iedName"].Value, localizationResourceManager.GetString("str_defIEDName").ToString(), StringComparison.InvariantCultureIgnoreCase) == 0))
                    {
                        REF615Subnetwork = node;
                        removeSubNetwork = true;
                    }
                    if (!removeSubNetwork)
                    {
                        refsToRemove.Add(node);
                    }
                }

                // This detaches both the SA address entries and the ConnectedAPs that were not
                // kept.
                foreach (XmlNode node in refsToRemove)
                {
                    node.ParentNode.RemoveChild(node);
                }

                try
                {
                    if (REF615Subnetwork != null)
                    {
                        // Only GSE children of the target ConnectedAP have their timing rewritten.
                        foreach (XmlNode gseNode in REF615Subnetwork.ChildNodes)
                        {
                            if (string.Compare(gseNode.LocalName, "GSE", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                foreach (XmlNode timeNode in gseNode.ChildNodes)
                                {
                                    if (string.Compare(timeNode.LocalName, "MinTime", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        bool multiplierFound = false;
                                        foreach (XmlAttribute timeAttribute in timeNode.Attributes)
                                        {
                                            if (string.Compare(timeAttribute.LocalName, "unit", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                // For both MinTime and MaxTime, unit becomes "s" and
                                                // multiplier becomes "m" (milli), and a missing
                                                // multiplier is appended.
                                                timeAttribute.Value = "s";
                                            }
                                            else if (string.Compare(timeAttribute.LocalName, "multiplier", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                timeAttribute.Value = "m";
                                                multiplierFound = true;
                                            }
                                        }
                                        // MinTime's value is forced to 4, so with the attributes
                                        // above it reads as 4 ms. MaxTime keeps its existing
                                        // value.
                                        timeNode.InnerXml = "4";
                                        if (!multiplierFound)
                                        {
                                            XmlAttribute multiplierAttribute = newDocument.CreateAttribute("multiplier");
                                            multiplierAttribute.Value = "m";
                                            timeNode.Attributes.Append(multiplierAttribute);
                                        }
                                    }
                                    else if (string.Compare(timeNode.LocalName, "MaxTime", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        bool multiplierFound = false;
                                        foreach (XmlAttribute timeAttribute in timeNode.Attributes)
                                        {
                                            if (string.Compare(timeAttribute.LocalName, "unit", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                timeAttribute.Value = "s";
                                            }
                                            else if (string.Compare(timeAttribute.LocalName, "multiplier", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                timeAttribute.Value = "m";
                                                multiplierFound = true;
                                            }
                                        }
                                        if (!multiplierFound)
                                        {
                                            XmlAttribute multiplierAttribute = newDocument.CreateAttribute("multiplier");
                                            multiplierAttribute.Value = "m";
                                            timeNode.Attributes.Append(multiplierAttribute);
                                        }
                                    }
                                }
                            }
                        }

                        // The target ConnectedAP is moved to the front of its SubNetwork, and then
                        // that SubNetwork to the front of its own parent. Both therefore come
                        // first in the output.
                        XmlNode workingParent = REF615Subnetwork.ParentNode;
                        REF615Subnetwork.ParentNode.RemoveChild(REF615Subnetwork);
                        workingParent.PrependChild(REF615Subnetwork);
                        workingParent = REF615Subnetwork.ParentNode.ParentNode;
                        REF615Subnetwork.ParentNode.ParentNode.RemoveChild(REF615Subnetwork.ParentNode);
                        workingParent.PrependChild(REF615Subnetwork.ParentNode);
                    }
                    else
                    {
                        // No matching ConnectedAP aborts the method. Both catches below pass the
                        // message on, and the outer one rethrows to the caller.
                        throw new Exception("Could not find the right IED from the SCL!");
                    }
                }
                catch (Exception e)
                {
                    // This rethrow keeps only the message text, so the outer catch wraps a new
                    // exception with that message.
                    throw new Exception(e.Message);
                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Removing client references failed. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                throw new Exception(e.Message, e);
            }

            #endregion

            #region Remove extra client references

            // Of all IEDs, only those named SNTP* that have an AccessPoint, and the target IED,
            // survive. All others are queued and removed after the walk.
            xPath = "/SCL/IED";
            XmlNode hmiRefNode = null;

            try
            {

                refsToRemove.Clear();
                bool removeIED = false;
                foreach (XmlNode node in XMLHandler.GetXPathNodes(newDocument, xPath))
                {
                    removeIED = false;
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (string.Compare(childNode.LocalName, "AccessPoint", true) == 0)
                        {
                            // Any IED whose name starts with SNTP is kept as soon as its first
                            // AccessPoint is seen.
                            if (node.Attributes != null && node.Attributes["name"] != null && node.Attributes["name"].Value.StartsWith("SNTP"))
                            {
                                removeIED = true;
                                break;
                            }

                            // The target is recognised only when an AccessPoint's first child has
                            // children of its own. A target IED with an empty AccessPoint is
                            // therefore removed like any other.
                            if (childNode.ChildNodes.Count > 0 && childNode.ChildNodes[0].ChildNodes.Count > 0)
                            {
                                if (node.Attributes != null && node.Attributes["name"] != null &&
                                    (string.Compare(node.Attributes["name"].Value, tmpIEDName, StringComparison.InvariantCultureIgnoreCase) == 0 ||
                                    string.Compare(node.Attributes["name"].Value, localizationResourceManager.GetString("str_defIEDName").ToString(), StringComparison.InvariantCultureIgnoreCase) == 0))
                                {
                                    // childNode.ParentNode is the IED element itself, which is
                                    // remembered for the move below.
                                    hmiRefNode = childNode.ParentNode;
                                    removeIED = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!removeIED)
                    {
                        refsToRemove.Add(node);
                    }
                }

                foreach (XmlNode node in refsToRemove)
                {
                    node.ParentNode.RemoveChild(node);
                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Removing client references failed. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                throw new Exception(e.Message, e);
            }

            #endregion

            #region Move REF615 IED first.
            try
            {
                if (hmiRefNode != null)
                {
                    xPath = "/SCL/Communication";
                    // Index 0 throws when there is no Communication element; the catch below turns
                    // that into a rethrown exception.
                    XmlNode parentNode = XMLHandler.GetXPathNodes(newDocument, xPath)[0];
                    XmlNode iedNode = hmiRefNode.ParentNode;
                    hmiRefNode.ParentNode.RemoveChild(hmiRefNode);
                    // iedNode is the SCL root, so the target IED is placed directly after the
                    // Communication element. Nothing moves when no target IED was found.
                    iedNode.InsertAfter(hmiRefNode, parentNode);
                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Moving IED as first IED node failed. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                throw new Exception(e.Message, e);
            }


            // CleanDataSets works on the in-memory document before it is saved and catches its own
            // exceptions, so it cannot abort the save.
            CleanDataSets(nso, newDocument);

            // With this flag set, Save writes the nodes as they are instead of auto-indenting.
            // Because whitespace was dropped on load, the file is written without added line
            // breaks or indentation.
            newDocument.PreserveWhitespace = true;

            newDocument.Save(targetFilePath);


            #endregion

            #region Change the IEDNames in target.
            try
            {
                string refTmpIEDName = localizationResourceManager.GetString("str_defIEDName").ToString();
                try
                {
                    // The first ConnectedAP's iedName is read back from the file just written. If
                    // that fails, only a message is created and the method still returns true.
                    string tmpIEDRefName = XMLHandler.GetXPathNodes(targetFilePath, "/SCL/Communication/SubNetwork/ConnectedAP")[0].Attributes["iedName"].Value;
                }
                catch (Exception e)
                {
                    PCMToolMessage tmpMessage = new PCMToolMessage("Could not get iedName from REF615.xml. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                }

            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Could not change the IEDNames in target file. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }
            #endregion
            // true is returned on every path that does not throw.
            return true;

        }

        /// <summary>
        /// Removes DataSet entries that point to logical nodes of class GGIO, RREC, SARC or PTRC
        /// that no configured function block or hardware module covers. It then removes DataSets
        /// left empty and ReportControls whose datSet names no remaining non-empty DataSet. All
        /// exceptions end in the outer catch, so the caller never sees one.
        /// </summary>
        public void CleanDataSets (IPCMNavigatorStructureObject nso, XmlDocument newDocument)
        {
            List<string> existingUuidsStrings = new List<string>();
            Dictionary<string, IFunctionBlock> existingUuidsInstances = new Dictionary<string, IFunctionBlock>();
            Dictionary<string, IHardwareModule> hwitems = new Dictionary<string, IHardwareModule>();
            List<XmlNode> removeNodes = new List<XmlNode>();
            List<string> removedDatasets = new List<string>();
            List<string> removedRCBs = new List<string>();
            StringBuilder sb = new StringBuilder();
            // Set when the function blocks include LD0.ARCSARC11. When set, DataSet entries with
            // prefix ARC are never removed.
            bool rrecArcsarnRemoved = false;

            try
            {
                // The cast and the root lookup sit inside the outer try, so a missing service only
                // leads to the final message and nothing is pruned.
                IPCMConfigurationDataServer cds = (IPCMConfigurationDataServer)nso.Kernel.GetServiceTool("ConfigurationDataServer");
                IIED root = cds.GetRootIEDObject(nso);

                foreach (IApplication app in root.Applications)
                {
                    GetFBsFromApplication(app, ref existingUuidsInstances);
                }
                hwitems = GetHWsFromHousing(root.Housing);

                // Keys are cut at the first underscore, and duplicates are skipped. Example:
                // "LD0.PTRC1_2" is stored as "LD0.PTRC1".
                foreach (string item in existingUuidsInstances.Keys)
                {
                    if (item.Contains("_"))
                    {
                        if (!existingUuidsStrings.Contains(item.Substring(0, item.IndexOf("_"))))
                            existingUuidsStrings.Add(item.Substring(0, item.IndexOf("_")));
                    }
                    else
                    {
                        if (!existingUuidsStrings.Contains(item))
                            existingUuidsStrings.Add(item);
                    }
                    if (string.Compare(item, "LD0.DARREC1", StringComparison.InvariantCultureIgnoreCase) != 0 && string.Compare(item, "LD0.ARCSARC11", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        rrecArcsarnRemoved = true;
                    }

                }

                // Hardware keys are appended as they are, without the underscore cut or a
                // duplicate check.
                foreach (string item in hwitems.Keys)
                {
                    existingUuidsStrings.Add(item);
                }

                // This matches every child of a DataSet, normally FCDA entries.
                string xPath = "/SCL/IED/AccessPoint/Server/LDevice/*/DataSet/*";

                removeNodes.Clear();

                string LDname = "";
                string LNname = "";
                try
                {
                    foreach (XmlNode XmlNode in XMLHandler.GetXPathNodes(newDocument, xPath))
                    {
                        LNname = "";
                        // Entries without prefix or lnClass attributes are never removed by this
                        // pass.
                        if (XmlNode.Attributes != null && XmlNode.Attributes["prefix"] != null && XmlNode.Attributes["lnClass"] != null && XmlNode.Attributes["lnClass"].Value != null)
                        {
                            LDname = "";
                            LDname = XmlNode.Attributes["lnClass"].Value;
                            if (string.Compare(LDname, "GGIO", StringComparison.InvariantCultureIgnoreCase) == 0
                                || string.Compare(LDname, "RREC", StringComparison.InvariantCultureIgnoreCase) == 0
                                || string.Compare(LDname, "SARC", StringComparison.InvariantCultureIgnoreCase) == 0
                                || string.Compare(LDname, "PTRC", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                //LN is either GGIO or SARC or PTRC or RREC

                                if (XmlNode.Attributes["prefix"] != null && XmlNode.Attributes["lnInst"] != null)
                                {
                                    //starts with prefix and has instance
                                    LNname = XmlNode.Attributes["ldInst"].Value + "." + XmlNode.Attributes["prefix"].Value + XmlNode.Attributes["lnClass"].Value + XmlNode.Attributes["lnInst"].Value;
                                }
                                else if (XmlNode.Attributes["prefix"] != null && XmlNode.Attributes["lnInst"] == null)
                                {
                                    // starts with prefix but has no instance
                                    LNname = XmlNode.Attributes["ldInst"].Value + "." + XmlNode.Attributes["prefix"].Value + XmlNode.Attributes["lnClass"].Value;
                                }
                                else if (XmlNode.Attributes["prefix"] == null && XmlNode.Attributes["lnInst"] != null)
                                {
                                    // has instance but no prefix
                                    LNname = XmlNode.Attributes["ldInst"].Value + "." + XmlNode.Attributes["lnClass"].Value + XmlNode.Attributes["lnInst"].Value;
                                }
                                else
                                {
                                    // does not have prefix or instance
                                    LNname = XmlNode.Attributes["ldInst"].Value + "." + XmlNode.Attributes["lnClass"].Value;
                                }


                                // The name is ldInst, a dot, then prefix, lnClass and lnInst run
                                // together. Example: ldInst "LD0", prefix "ARC", lnClass "SARC",
                                // lnInst "1" gives "LD0.ARCSARC1", which must appear among the
                                // collected names to survive.
                                if (!existingUuidsStrings.Contains(LNname))
                                {
                                    if (XmlNode.Attributes["prefix"] != null && string.Compare(XmlNode.Attributes["prefix"].Value, "ARC", StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        if (!rrecArcsarnRemoved)
                                            removeNodes.Add(XmlNode);
                                    }
                                    else
                                        removeNodes.Add(XmlNode);
                                    
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // An exception here ends the walk early, for example when ldInst is missing.
                    // The entries collected up to that point are still removed below.
                    PCMToolMessage tmpMessage = new PCMToolMessage("Invalid XML. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                }

                try
                {
                    foreach (XmlNode node in removeNodes)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                }
                catch (Exception e)
                {
                    PCMToolMessage tmpMessage = new PCMToolMessage("Could not remove DataSets from SCL model. " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                }
                removeNodes.Clear();

                xPath = "/SCL/IED/AccessPoint/Server/LDevice/*/DataSet";
                {
                    // DataSet names are compared as plain strings across all LDevices. A report in
                    // one LDevice stays if any LDevice has a non-empty DataSet with that name.
                    List<string> nonEmptyDatasets = new List<string>();
                    

                    foreach (XmlNode node in XMLHandler.GetXPathNodes(newDocument, xPath))
                    {
                        // This test runs after the entry removals above, so a DataSet whose
                        // entries were all pruned now counts as empty.
                        if (node.ChildNodes.Count == 0)
                        {
                            removeNodes.Add(node);
                            // A DataSet without a name attribute throws here. That exception goes
                            // straight to the outer catch, and nothing in this stage is removed.
                            removedDatasets.Add(node.Attributes["name"].Value);
                        }
                        else
                        {
                            nonEmptyDatasets.Add(node.Attributes["name"].Value);
                        }
                    }

                    xPath = "/SCL/IED/AccessPoint/Server/LDevice/*/ReportControl";
                    foreach (XmlNode node in XMLHandler.GetXPathNodes(newDocument, xPath))
                    {
                        // A ReportControl without datSet is kept. One whose datSet is missing from
                        // the non-empty list is removed, including a name that matches no DataSet
                        // at all.
                        if (node.Attributes["datSet"] != null)
                        {
                            if (!nonEmptyDatasets.Contains(node.Attributes["datSet"].Value))
                            {
                                removeNodes.Add(node);
                                removedRCBs.Add(node.Attributes["name"].Value);
                            }
                        }
                    }

                    try
                    {
                        foreach (XmlNode xmlObject in removeNodes)
                        {
                            xmlObject.ParentNode.RemoveChild(xmlObject);
                        }
                        // The lists of removed names are only built in debug mode, formatted like
                        // "DS1, DS2, ".
                        if (nso.Kernel.DebugModeEnabled)
                        {
                            foreach (string removedDataset in removedDatasets)
                            {
                                sb.Append(removedDataset);
                                sb.Append(", ");
                            }
                            PCMToolMessage tmpMessage = new PCMToolMessage("Removed following datasets -- " + sb.ToString(), DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                            sb = new StringBuilder();
                            foreach (string removedRCB in removedRCBs)
                            {
                                sb.Append(removedRCB);
                                sb.Append(", ");
                            }

                            tmpMessage = new PCMToolMessage("Removed following rcbs -- " + sb.ToString(), DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                            
                        }
                    }
                    catch
                    {
                        PCMToolMessage tmpMessage = new PCMToolMessage("Could not remove empty DataSets and corresponding rcbs from SCL model. ", DRAVEVIO.PCM.Utility.Logging.Category.Communication);
                        // The rethrow reaches the outer catch, which creates a second message and
                        // ends the method.
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                PCMToolMessage tmpMessage = new PCMToolMessage("Removing unwanted DataSets failed!! " + e.Message, DRAVEVIO.PCM.Utility.Logging.Category.Communication);
            }

        }

        public static string CleanIPAddressLeadingZeros(string ipAddress)
        {
            string returnString = ipAddress;
            const char splitChar = '.';
            bool foundNonZero = false;

            if (ipAddress.Contains("."))
            {
                returnString = "";
                string[] ipParts = ipAddress.Split(splitChar);
                string newPart = "";
                char cVar;
                foreach (string tmpStr in ipParts)
                {
                    foundNonZero = false;
                    newPart = "";
                    // Zeros are dropped until the first other character of a part; after that
                    // every character, zeros included, is kept.
                    foreach (char chr in tmpStr)
                    {
                        cVar = chr;
                        if (string.Compare(cVar.ToString(), "0", StringComparison.InvariantCultureIgnoreCase) != 0)
                        {
                            foundNonZero = true;

                            newPart += cVar.ToString();
                        }
                        else
                        {
                            if (foundNonZero)
                                newPart += cVar.ToString();
                        }

                    }
                    // A part made only of zeros, or an empty part, becomes "0".
                    if (newPart.Equals("", StringComparison.InvariantCultureIgnoreCase))
                        newPart = "0";
                    returnString += newPart;
                    returnString += ".";
                }
            }
            // This drops the dot appended after the last part.
            if (returnString.EndsWith("."))
            {
                returnString = returnString.Substring(0, returnString.Length - 1);
            }
            return returnString;
        }

        /// <summary>
        /// Rewrites a namespace by text replacement on the serialized XML and parses the result
        /// into a new document. On any failure the original document is returned.
        /// </summary>
        public static XmlDocument ChangeSCLVersion(XmlDocument sclFile, string from_ns, string to_ns)
        {
            try
            {
                XmlDocument temp = new XmlDocument();
                temp.XmlResolver = null;
                // Every occurrence of from_ns in the markup is replaced, not only in namespace
                // declarations. Without a resolver, no external DTD is fetched when the text is
                // parsed.
                temp.LoadXml(sclFile.OuterXml.Replace(from_ns, to_ns));
                sclFile = null;
                return temp;
            }
            catch
            {
                // An empty from_ns makes Replace throw, and output that no longer parses also
                // throws; both cases land here and return the input document.
                return sclFile;
            }

        }
    }
}
