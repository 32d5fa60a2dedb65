    /*
     * Works out whether the order code stored on a project object still matches a code rebuilt
     * from register reads of the connected device, and holds related helpers for the same class.
     * IsOrderCodeMismatch calls GetOrderCodeFromIED up to three times. When the two codes differ,
     * it passes them to StandardOrderCodeMismatch, which reads condition nodes through
     * GetStandardVersionConditionsList. GetOrderCodeFromIED starts from a template code in an XML
     * file and overwrites single character positions after each successful read. The Set/Is method
     * pairs share one property table on the parent IED object and store their flags as
     * "True"/"False" strings. The remaining helpers read an L/R register, parse execution groups
     * from XML, check Modbus slave addresses for duplicates, build a resource path, collect child
     * objects and compare versions.
     */
    #region Assembly References

    using System;
    using System.IO;
    using System.Xml;
    using System.Linq;
    using System.Globalization;
    using System.Diagnostics;
    using System.Collections;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Microsoft.Win32;
    using DRAVEVIO.PCM.COUGAR.Utilities;
    using System.Collections.Generic;
    using DRAVEVIO.PCM.PCMInterfaces;
    using DRAVEVIO.PCM.Data.EnumTypes;
    using DRAVEVIO.PCM.Utility.Exceptions;
    #endregion Assembly References

    namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
    {
        public partial class ConPackUtilities : IDisposable
        {
            #region Public Methods...

            /// <summary>
            /// Returns true for a mismatch and also for every failure: an object without an
            /// "OrderCode" property, an empty device read, or an exception. It returns false only
            /// when the device code equals the stored code, or when StandardOrderCodeMismatch
            /// accepts the difference.
            /// </summary>
            public static bool IsOrderCodeMismatch(IPCMNavigatorStructureObject nso)
            {
                string response = string.Empty;
                try
                {
                    if (nso.Dso.HasProperty("OrderCode"))
                    {
                        // Makes up to three attempts, one second apart, and treats an empty string
                        // as a failed attempt. Any non-empty result ends the loop, including the
                        // marker strings that GetOrderCodeFromIED returns in place of a code.
                        for (int i = 0; i < 3; i++)
                        {
                            response = GetOrderCodeFromIED(nso);
                            if (!string.IsNullOrEmpty(response))
                                break;
                            System.Threading.Thread.Sleep(1000);
                        }
                        // The marker strings are checked before any comparison, because they are
                        // not order codes and would only fail the position checks further down.
                        if (response.Equals("Ied_Type_Mismatch"))
                        {
                            return true;
                        }
                        if (response.Equals("Higher_version_configured"))
                        {
                            new PCMToolMessage("IED Order Code is of higer version . Please check the connected IED Version.", DRAVEVIO.PCM.Utility.Logging.Category.Debug);
                            return true;
                        }
                        if (!string.IsNullOrEmpty(response))
                        {
                            // An exact string match means no mismatch. Any other difference goes
                            // to the position-by-position rules, which can still accept a code
                            // whose standard character differs.
                            if (!Convert.ToString(nso.Dso.GetPropertyValue("OrderCode")).Equals(response))
                            {
                                return StandardOrderCodeMismatch(response, Convert.ToString(nso.Dso.GetPropertyValue("OrderCode")));
                            }
                            return false;
                        }
                        else
                        {
                            // An empty result after all three attempts counts as a mismatch, so
                            // the caller treats an unreachable device the same as a wrong one.
                            new PCMToolMessage("Please check the Communication settings.", DRAVEVIO.PCM.Utility.Logging.Category.Debug);
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message object is only constructed here. Control falls through to the
                    // final return, so an exception is reported as a mismatch.
                    new PCMToolMessage("Error checking OrderCode mismatch. " + ex.Message);
                }
                return true;
            }
            /// <summary>
            /// Both codes must have the same length and must agree at positions 0–5, 7–13 and the
            /// last index. For 17-character codes this leaves positions 6, 14 and 15 unchecked.
            /// Position 6 is then judged against the condition XML. An exception, for example from
            /// Substring on a code shorter than 14 characters, is logged and yields false.
            /// </summary>
            private static bool StandardOrderCodeMismatch(string iedOrderCode, string pcmOrderCode)
            {
                try
                {
                    int lastindex = iedOrderCode.Length - 1;
                    if (!iedOrderCode.Length.Equals(pcmOrderCode.Length))
                        return true;
                    if (!iedOrderCode.Substring(0, 6).Equals(pcmOrderCode.Substring(0, 6)))
                        return true;
                    if (!iedOrderCode.Substring(7, 7).Equals(pcmOrderCode.Substring(7, 7)))
                        return true;
                    if (!iedOrderCode[lastindex].ToString().Equals(pcmOrderCode[lastindex].ToString()))
                        return true;

                    // Without readable condition nodes, a difference at position 6 cannot be
                    // judged, so it is reported as a mismatch.
                    XmlNodeList xmlConditionsList;
                    if (!GetStandardVersionConditionsList(out xmlConditionsList))
                        return true;
                    XmlNode requiredNode = null;
                    // Picks the first Condition whose Version attribute ends with the stored
                    // code's last character. Nodes without a Version attribute, or with an empty
                    // one, are skipped.
                    foreach (XmlNode conditionNode in xmlConditionsList)
                    {
                        XmlAttribute attrib = conditionNode.Attributes["Version"];
                        if (attrib != null && !string.IsNullOrEmpty(attrib.Value))
                            if (attrib.Value.EndsWith(pcmOrderCode[lastindex].ToString()))
                            {
                                requiredNode = conditionNode;
                                break;
                            }
                    }
                    // When no Version matches, the first Condition in document order is used. The
                    // list is known to be non-empty at this point.
                    XmlNode conditionNodeStd = requiredNode != null ? requiredNode : xmlConditionsList[0];

                    //Get the standard attribute for Condition node
                    XmlAttributeCollection attributes = conditionNodeStd.Attributes;
                    if (attributes == null)
                        return true;
                    string standard = attributes["Standard"].Value;

                    // The device's character at index 6 must equal the Standard attribute of the
                    // chosen condition. Otherwise the code counts as a mismatch.
                    if (!iedOrderCode[6].ToString().Equals(standard))
                        return true;


                    // Without ExcludedStandards, the result is a mismatch whenever the two
                    // characters at index 6 differ. With it, the result is a mismatch only when
                    // the stored character equals the excluded value. Example: Standard "B",
                    // device "B", ExcludedStandards "A": stored "A" gives true, stored "C" gives
                    // false.
                    if (attributes["ExcludedStandards"] == null)
                        return !pcmOrderCode[6].ToString().Equals(iedOrderCode[6].ToString());

                    //Get the exxcluded standard attribute for Condition node
                    string excludedStandard = attributes["ExcludedStandards"].Value;
                    return pcmOrderCode[6].ToString().Equals(excludedStandard);
                }
                catch (Exception ex)
                {
                    new PCMToolMessage("Error in Verifying Order code mismatch for Standards and Versions..." + ex.Message);
                }
                return false;
            }

            /// <summary>
            /// Fills the list only when the product-type list has entries, the XML file exists and
            /// the XPath finds at least one Condition. In every other case the out value is null
            /// and the result is false.
            /// </summary>
            public static bool GetStandardVersionConditionsList(out XmlNodeList xmlConditionsList)
            {
                xmlConditionsList = null;
                if (OrderNumber.v_ProductTypes == null || OrderNumber.v_ProductTypes.Length == 0)
                    return false;
                // The folder comes from the "Path" value of a machine-wide registry key. The file
                // name is the first product type plus ".xml".
                string filePath = Path.Combine(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\DRAVEVIO\Products\SA Connectivity Packages\REx601\1.1", "Path", null).ToString(), OrderNumber.v_ProductTypes[0] + ".xml");

                if (!File.Exists(filePath))
                    return false;

                XmlDocument doc = new XmlDocument();
                // A null XmlResolver stops the document from fetching external DTDs or entities
                // while loading.
                doc.XmlResolver = null;
                doc.Load(filePath);
                xmlConditionsList = XMLHandler.GetXPathNodes(doc, "//ProductTypeCode/OnlineEdit/Condition");
                if (xmlConditionsList == null || xmlConditionsList.Count == 0)
                    return false;
                return true;
            }
            /// <summary>
            /// Function to get the lr status from IED
            /// </summary>
            public static bool IsIedInWriteMode(IPCMNavigatorStructureObject nso)
            {
                // Returns true when the object does not support L/R at all, and also when the
                // device answers the L/R register with 1. An offline device, a failed read, any
                // other value or an exception all give false.
                string deviceStationAddress = string.Empty;
                CommunicationHelper commHelper = null;
                bool? IsDeviceOnline = false;
                bool paramResponse = false;
                int[] lrParamData = null;
                if (!IsLrSupported(nso))
                    return true;
                try
                {
                    if (nso.Dso.HasProperty("Station_Address"))
                    {
                        deviceStationAddress = nso.Dso.GetPropertyValue("Station_Address").ToString();
                    }
                    commHelper = new CommunicationHelper();
                    IsDeviceOnline = commHelper.IsDeviceOnline(nso, ConnPackDispatcher.Any);
                    // On a bool?, comparing with true already means HasValue is true, so the
                    // second test adds nothing to the condition.
                    if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                    {
                        ushort argunmentCount = Convert.ToUInt16(1);
                        lrParamData = new int[Convert.ToInt32(argunmentCount)];
                        // Up to three reads of one register, 100 ms apart. Only the first element
                        // of lrParamData is inspected afterwards.
                        for (int retryCount = 0; retryCount < 3; retryCount++)
                        {
                            // If the object has no "Station_Address", the empty string makes
                            // Convert.ToByte throw. The catch below then returns false.
                            paramResponse = commHelper.ReadParameter(Convert.ToByte(deviceStationAddress), 3, Convert.ToUInt16(LR_STATUS_PARAM_ADDRESS), argunmentCount, ref lrParamData);
                            if (paramResponse)
                                break;
                            System.Threading.Thread.Sleep(100);
                        }
                        if (paramResponse && lrParamData.Count() > 0 && lrParamData[0] == 1)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // The exception object is constructed but not thrown, so this branch ends
                        // at the final return false.
                        new PCMToolException("Error reading L/R Status Parameter from IED ", DRAVEVIO.PCM.Utility.Logging.Category.Error);
                    }

                }
                catch (Exception ex)
                {
                    new PCMToolException("Error reading L/R Status Parameter from IED " + ex.Message, DRAVEVIO.PCM.Utility.Logging.Category.Error);
                    return false;
                }
                finally
                {
                    // Only clears the local reference. The helper is not disposed here.
                    commHelper = null;
                }
                return false;
            }

            /// <summary>
            /// Rebuilds the device's order code. It loads a template from
            /// "&lt;Location&gt;/&lt;IEDType&gt;_&lt;ConPackRevision&gt;.xml", checks the
            /// product-type register against the template's first six characters, then overwrites
            /// positions 6, 7–8, 9–10, 11, 12, 14–15 according to register values and the decoded
            /// software version. Besides a code, it can return "", "IEC103_Configured",
            /// "Ied_Type_Mismatch" or "Higher_version_configured". Any exception other than a
            /// missing file clears the result. The reads run in a fixed order and the later
            /// position edits depend on earlier ones.
            /// </summary>
            public static string GetOrderCodeFromIED(IPCMNavigatorStructureObject nso)
            {
                CommunicationHelper commHelper = new CommunicationHelper();
                string deviceStationAddress = string.Empty;
                string configFilePath = string.Empty;
                string xPath = string.Empty;
                string RevisionValue = string.Empty;
                bool? IsDeviceOnline = false;

                XmlDocument xmlDocument = null;
                XmlNode xmlNodeProdCode = null;
                XmlNode xmlNodeOrderCodeVersion = null;
                XmlNode xmlNodeOrderCodeStdVer = null;
                XmlNode xmlNodeOrderCode = null;
                ushort address1, address2, address4;
                ushort lAddress6 = 40; // Software Version Address
                ushort argunmentCount = Convert.ToUInt16(1);
                int[] intArrOrderCodeValue3 = null;
                int[] intArrOrderCodeValue2 = null;
                int[] IntArrOrderCodeValue4 = null;
                int[] intArrOrderCode = null;
                string tempOrderCodeValue = string.Empty;
                object OrderCode;
                string OrderCodeValueStr = string.Empty;
                string strOrderCodeFromIED = string.Empty;
                string SoftwareVersionTemp = string.Empty;
                string tempHexValue = string.Empty;
                string REJ_Prod_Type_String = string.Empty;
                ushort IED_Regional_Encoding_Addr = 4873;

                int retryCount;
                try
                {
                    // An object without "Station_Address" skips everything, and the method returns
                    // the initial empty string.
                    if (nso.Dso.HasProperty("Station_Address"))
                    {
                        deviceStationAddress = nso.Dso.GetPropertyValue("Station_Address").ToString();
                        IsDeviceOnline = commHelper.IsDeviceOnline(nso, ConnPackDispatcher.Any);
                        if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                        {
                            // A non-Modbus session returns a marker instead of a code. No
                            // registers are read in that case.
                            if (!commHelper.ModbusSession)
                            {
                                return "IEC103_Configured";
                            }
                            if (nso.Dso.HasProperty("Location"))
                            {
                                configFilePath = nso.Dso.GetPropertyValue("Location").ToString();
                            }
                            OrderCode = nso.Dso.GetPropertyValue("ConPackRevision");
                            RevisionValue = OrderCode.ToString();
                            // The file name joins the IED type and the revision with "_". A
                            // missing file raises FileNotFoundException, which the first catch
                            // handles.
                            configFilePath = Path.Combine(configFilePath, nso.Dso.GetPropertyValue("IEDType").ToString() + "_" + RevisionValue + ".xml");
                            xmlDocument = new XmlDocument();
                            xmlDocument.XmlResolver = null;
                            xmlDocument.PreserveWhitespace = false;
                            xmlDocument.Load(configFilePath);

                            // The Default node's OrderCode attribute is the template that all
                            // later steps edit in place. A missing node or attribute throws, and
                            // the result becomes empty.
                            xPath = "/ProductTypeCode/Default";
                            xmlNodeProdCode = xmlDocument.SelectSingleNode(xPath);
                            strOrderCodeFromIED = xmlNodeProdCode.Attributes["OrderCode"].Value;

                            // Location=1 is compared as a number, while '2+3' below must match a
                            // literal string. Each Digit node supplies a register address and
                            // child nodes that map a DataValue to a replacement value.
                            xPath = "/ProductTypeCode/OrderCodes/Digit[@Location=1]";
                            xmlNodeOrderCodeVersion = xmlDocument.SelectSingleNode(xPath);
                            address1 = Convert.ToUInt16(xmlNodeOrderCodeVersion.Attributes["Address"].Value);

                            xPath = "/ProductTypeCode/OrderCodes/Digit[@Location='2+3']";
                            xmlNodeOrderCodeStdVer = xmlDocument.SelectSingleNode(xPath);
                            address2 = Convert.ToUInt16(xmlNodeOrderCodeStdVer.Attributes["Address"].Value);

                            xPath = "/ProductTypeCode/OrderCodes/Digit[@Location=7]";
                            xmlNodeOrderCode = xmlDocument.SelectSingleNode(xPath);
                            address4 = Convert.ToUInt16(xmlNodeOrderCode.Attributes["Address"].Value);
                            argunmentCount = Convert.ToUInt16(1);

                            intArrOrderCodeValue3 = new int[Convert.ToInt32(argunmentCount)];
                            intArrOrderCodeValue2 = new int[Convert.ToInt32(argunmentCount)];
                            IntArrOrderCodeValue4 = new int[Convert.ToInt32(argunmentCount)];
                            intArrOrderCode = new int[Convert.ToInt32(argunmentCount)];

                            // Consecutive groups of register reads are spaced 100 ms apart. The
                            // retry loops themselves do not wait between attempts.
                            System.Threading.Thread.Sleep(100);


                            for (retryCount = 0; retryCount < 3; retryCount++)
                            {
                                IsDeviceOnline = commHelper.ReadParameter(Convert.ToByte(deviceStationAddress), 4, Convert.ToUInt16(IED_Prod_Type_Reg_Addr), Convert.ToUInt16(1), ref intArrOrderCodeValue3);
                                if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                                    break;
                            }
                            // If all three product-type reads fail, this check is skipped and the
                            // method carries on with the other reads.
                            if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                            {
                                // Register values 0, 1 and 2 select one of three product-type
                                // strings. Any other value leaves the string empty, so the
                                // comparison below fails and the method reports a type mismatch.
                                if (string.Compare(Convert.ToString(intArrOrderCodeValue3[0]), "0", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    REJ_Prod_Type_String = "REF601";
                                }
                                else if (string.Compare(Convert.ToString(intArrOrderCodeValue3[0]), "1", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    REJ_Prod_Type_String = "REJ601";
                                }
                                else if (string.Compare(Convert.ToString(intArrOrderCodeValue3[0]), "2", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    REJ_Prod_Type_String = "REM601";
                                }
                                // Compares case-insensitively with the template's first six
                                // characters. A template shorter than six characters makes
                                // Substring throw, and the result is empty.
                                if (string.Compare(REJ_Prod_Type_String, strOrderCodeFromIED.Substring(0, 6), StringComparison.InvariantCultureIgnoreCase) != 0)
                                {
                                    return "Ied_Type_Mismatch";
                                }
                            }
                            System.Threading.Thread.Sleep(100);
                            // A new one-element buffer is created on each attempt before reading
                            // the register named by the Location=1 digit.
                            for (retryCount = 0; retryCount < 3; retryCount++)
                            {
                                intArrOrderCodeValue3 = new int[Convert.ToInt32(argunmentCount)];
                                IsDeviceOnline = commHelper.ReadParameter(Convert.ToByte(deviceStationAddress), 4, address1, argunmentCount, ref intArrOrderCodeValue3);
                                if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                                    break;
                            }
                            tempOrderCodeValue = string.Empty;
                            if (IsDeviceOnline == true && IsDeviceOnline.HasValue == true)
                            {
                                // Walks the Digit node's children and stops at the first one whose
                                // DataValue equals the register value. That child's "value"
                                // attribute becomes the replacement text.
                                foreach (XmlNode xmlNode in xmlNodeOrderCodeVersion)
                                {
                                    for (int i = 0; i < intArrOrderCodeValue3.Length; i++)
                                    {
                                        if (string.Compare(intArrOrderCodeValue3[i].ToString(), xmlNode.Attributes["DataValue"].Value, StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            tempOrderCodeValue = xmlNode.Attributes["value"].Value;
                                            break;
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(tempOrderCodeValue))
                                        break;
                                }
                            }
                            // Replaces the single character at index 6. Example: template
                            // "ABCDEFGHIJ" with mapped value "Q" gives "ABCDEFQHIJ". A failed read
                            // or no matching child empties the whole code. Later Substring calls
                            // on the empty string then throw, and the catch returns "".
                            strOrderCodeFromIED = !string.IsNullOrEmpty(tempOrderCodeValue) ? strOrderCodeFromIED.Substring(0, 6) + tempOrderCodeValue + strOrderCodeFromIED.Substring(7, strOrderCodeFromIED.Length - 7) : "";

                            System.Threading.Thread.Sleep(100);
                            // This read reuses the buffer created at the start of the method.
                            for (retryCount = 0; retryCount < 3; retryCount++)
                            {
                                IsDeviceOnline = commHelper.ReadParameter(Convert.ToByte(deviceStationAddress), 4, address2, argunmentCount, ref intArrOrderCodeValue2);
                                if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                                    break;
                            }
                            {
                                if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                                {
                                    // A register value of 0 writes "A4" at positions 7–8 directly.
                                    // Any other value is looked up in the '2+3' digit's children,
                                    // and positions 7–8 stay unchanged when nothing matches.
                                    if (intArrOrderCodeValue2[0] == 0)
                                    {
                                        strOrderCodeFromIED = strOrderCodeFromIED.Substring(0, 7) + "A4" + strOrderCodeFromIED.Substring(9, strOrderCodeFromIED.Length - 9);
                                    }
                                    else
                                    {
                                        tempOrderCodeValue = string.Empty;
                                        foreach (XmlNode xmlNode in xmlNodeOrderCodeStdVer)
                                        {
                                            for (int i = 0; i < intArrOrderCodeValue2.Length; i++)
                                            {
                                                if (string.Compare(intArrOrderCodeValue2[i].ToString(), xmlNode.Attributes["DataValue"].Value, StringComparison.InvariantCultureIgnoreCase) == 0)
                                                {
                                                    tempOrderCodeValue = xmlNode.Attributes["value"].Value;
                                                    break;
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(tempOrderCodeValue))
                                                break;
                                        }
                                        if (!string.IsNullOrEmpty(tempOrderCodeValue))
                                        {
                                            strOrderCodeFromIED = strOrderCodeFromIED.Substring(0, 7) + tempOrderCodeValue + strOrderCodeFromIED.Substring(9, strOrderCodeFromIED.Length - 9);
                                        }
                                    }
                                }
                                else if (!IsDeviceOnline == true)
                                {
                                    // ReadParameter never yields null here, so this branch runs
                                    // whenever the read failed. It writes "A4" at positions 7–8
                                    // and "26" at positions 9–10.
                                    strOrderCodeFromIED = strOrderCodeFromIED.Substring(0, 7) + "A4" + strOrderCodeFromIED.Substring(9, strOrderCodeFromIED.Length - 9);
                                    strOrderCodeFromIED = strOrderCodeFromIED.Substring(0, 9) + "26" + strOrderCodeFromIED.Substring(11, strOrderCodeFromIED.Length - 11);
                                }
                                System.Threading.Thread.Sleep(100);
                                // Reads the software version register named by lAddress6. If all
                                // attempts fail, no later edits run and the code built so far is
                                // returned.
                                for (retryCount = 0; retryCount < 3; retryCount++)
                                {
                                    IsDeviceOnline = commHelper.ReadParameter(Convert.ToByte(deviceStationAddress), 4, lAddress6, argunmentCount, ref IntArrOrderCodeValue4);
                                    if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                                        break;
                                }
                                {
                                    if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                                    {
                                        // The version word is formatted as lower-case hex and
                                        // left-padded to four digits. The high byte is kept as two
                                        // hex digits and the low byte becomes decimal. Example:
                                        // 0x020A gives "020a", which becomes "02" + "." + "10" =
                                        // "02.10". Values above 0xFFFF give more than four digits,
                                        // so tempHexValue stays empty.
                                        SoftwareVersionTemp = Convert.ToString(IntArrOrderCodeValue4[0], 16);
                                        int length = SoftwareVersionTemp.Length;
                                        for (int i = 0; i < 4 - length; i++)
                                        {
                                            SoftwareVersionTemp = "0" + SoftwareVersionTemp;
                                        }
                                        if (SoftwareVersionTemp.Length == 4)
                                        {
                                            string temp = Convert.ToString(Convert.ToInt32(SoftwareVersionTemp.Substring(2, 2), 16));
                                            tempHexValue = SoftwareVersionTemp.Substring(0, 2) + "." + temp;
                                        }
                                        // "02.0" (word 0x0200) writes "XE" at positions 14–15 and
                                        // "A" at position 12. "02.10" (0x020A) writes "XF" and
                                        // "A". Any other version leaves these positions for the
                                        // later steps.
                                        if (string.Compare(tempHexValue, "02.0", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            strOrderCodeFromIED = strOrderCodeFromIED.Substring(0, 14) + "XE" + strOrderCodeFromIED.Substring(16, strOrderCodeFromIED.Length - 16);
                                            strOrderCodeFromIED = strOrderCodeFromIED.Remove(12, 1);
                                            strOrderCodeFromIED = strOrderCodeFromIED.Insert(12, "A");
                                        }
                                        else if (string.Compare(tempHexValue, "02.10", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        {
                                            strOrderCodeFromIED = strOrderCodeFromIED.Substring(0, 14) + "XF" + strOrderCodeFromIED.Substring(16, strOrderCodeFromIED.Length - 16);
                                            strOrderCodeFromIED = strOrderCodeFromIED.Remove(12, 1);
                                            strOrderCodeFromIED = strOrderCodeFromIED.Insert(12, "A");
                                        }
                                        System.Threading.Thread.Sleep(100);

                                        // The regional-encoding read fills intArrOrderCode. Its
                                        // success decides between the two branches below.
                                        for (retryCount = 0; retryCount < 3; retryCount++)
                                        {
                                            IsDeviceOnline = commHelper.ReadParameter(Convert.ToByte(deviceStationAddress), 4, IED_Regional_Encoding_Addr, argunmentCount, ref intArrOrderCode);
                                            if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                                                break;
                                        }
                                        // When this read fails, only version "02.20" (word 0x0214)
                                        // is edited: "XG" goes to positions 14–15 and "A" to
                                        // position 12. No further registers are read in this
                                        // branch.
                                        if (!IsDeviceOnline == true)
                                        {
                                            if (string.Compare(tempHexValue, "02.20", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                strOrderCodeFromIED = strOrderCodeFromIED.Substring(0, 14) + "XG" + strOrderCodeFromIED.Substring(16, strOrderCodeFromIED.Length - 16);
                                                strOrderCodeFromIED = strOrderCodeFromIED.Remove(12, 1);
                                                strOrderCodeFromIED = strOrderCodeFromIED.Insert(12, "A");
                                            }
                                        }
                                        else
                                        {
                                            // A version of "02.20" with a regional value above 8
                                            // stops the method with a marker. For "02.20", the
                                            // value 8 gives "NI" and values 5 to 7 give "NH" at
                                            // positions 14–15. The order of these tests matters,
                                            // because 8 also satisfies the >= 5 test.
                                            if (IsHigerVersionRelay(nso, tempHexValue, intArrOrderCode[0]))
                                            {
                                                return "Higher_version_configured";
                                            }
                                            else if ((string.Compare(tempHexValue, "02.20", StringComparison.InvariantCultureIgnoreCase) == 0 && intArrOrderCode[0] == 8))
                                            {
                                                strOrderCodeFromIED = strOrderCodeFromIED.Substring(0, 14) + "NI" + strOrderCodeFromIED.Substring(16, strOrderCodeFromIED.Length - 16);
                                            }
                                            else if ((string.Compare(tempHexValue, "02.20", StringComparison.InvariantCultureIgnoreCase) == 0 && intArrOrderCode[0] >= 5))
                                            {
                                                strOrderCodeFromIED = strOrderCodeFromIED.Substring(0, 14) + "NH" + strOrderCodeFromIED.Substring(16, strOrderCodeFromIED.Length - 16);
                                            }
                                            System.Threading.Thread.Sleep(100);
                                            for (retryCount = 0; retryCount < 3; retryCount++)
                                            {
                                                // Reads the Location=7 digit's register into the
                                                // same buffer that held the version word,
                                                // overwriting that value.
                                                IsDeviceOnline = commHelper.ReadParameter(Convert.ToByte(deviceStationAddress), 4, address4, argunmentCount, ref IntArrOrderCodeValue4);
                                                if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                                                    break;
                                            }
                                            if (IsDeviceOnline == true && IsDeviceOnline.HasValue)
                                            {
                                                // Unlike the earlier lookups, children without a
                                                // DataValue attribute are skipped here instead of
                                                // throwing.
                                                foreach (XmlNode xmlNode in xmlNodeOrderCode)
                                                {
                                                    if (xmlNode.Attributes["DataValue"] != null && string.Compare(IntArrOrderCodeValue4[0].ToString(), xmlNode.Attributes["DataValue"].Value, StringComparison.InvariantCultureIgnoreCase) == 0)
                                                    {
                                                        tempOrderCodeValue = xmlNode.Attributes["value"].Value;
                                                        break;
                                                    }
                                                }
                                                // Position 12 takes the looked-up value. If no child
                                                // matched, tempOrderCodeValue still holds whatever
                                                // the earlier lookups left in it, and that text is
                                                // inserted instead.
                                                strOrderCodeFromIED = strOrderCodeFromIED.Remove(12, 1);
                                                strOrderCodeFromIED = strOrderCodeFromIED.Insert(12, tempOrderCodeValue);

                                                // An "E" at position 12 together with an "I" at
                                                // position 15 rewrites positions 7–8 to "F4".
                                                if (strOrderCodeFromIED.Substring(12, 1).Equals("E") && strOrderCodeFromIED.Substring(15, 1).Equals("I"))
                                                {
                                                    strOrderCodeFromIED = strOrderCodeFromIED.Remove(7, 2);
                                                    strOrderCodeFromIED = strOrderCodeFromIED.Insert(7, "F4");
                                                }
                                            }
                                            // This check runs even when the Location=7 read
                                            // failed. Example: version "02.20" with regional value
                                            // 6 writes "NH", so position 15 is "H" and position 11
                                            // becomes "C".
                                            if (strOrderCodeFromIED.Substring(15, 1).Equals("H"))
                                            {
                                                strOrderCodeFromIED = strOrderCodeFromIED.Remove(11, 1);
                                                strOrderCodeFromIED = strOrderCodeFromIED.Insert(11, "C");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When the device is offline, an empty code is returned.
                            // IsOrderCodeMismatch reads that as a failed attempt and retries.
                            strOrderCodeFromIED = "";
                            new PCMToolMessage("GetOrdercodeFromIED: Order code empty.");
                        }

                    }
                }

                catch (FileNotFoundException ex)
                {
                    // The missing-file case is logged only. The template has not been read at this
                    // point, so the returned code is still empty.
                    new PCMToolMessage("Exception:" + ex.Message);
                }
                catch (Exception ex)
                {
                    // Any other failure discards the partly built code so that callers never
                    // receive a half-edited string.
                    strOrderCodeFromIED = string.Empty;
                    new PCMToolMessage("Exception:" + ex.Message);
                }

                finally
                {
                    // Only local references are cleared. The communication helper is left as it
                    // is.
                    xmlDocument = null;
                    xmlNodeProdCode = null;
                    xmlNodeOrderCodeVersion = null;
                }
                return strOrderCodeFromIED;
            }

            /// <summary>
            /// Function to get the Execution group mapping for every AppIds
            /// </summary>
            /// <param name="typeDefPath">Path for typeDef folder</param>
            /// <param name="appIDParentAppIdMapping">Used to send back the AppId to parent AppId mapping</param>
            /// <returns>Dictionary containing mapping between AppId to execution group</returns>
            public static Dictionary<string, double> GetExecutionGroups(string typeDefPath, ref Dictionary<string, string> appIDParentAppIdMapping)
            {
                // Builds a TypeId → numeric Value map from "AppIdTypes.xml" in typeDefPath and
                // returns an empty map when the file is absent. Values are parsed with invariant
                // culture, so "1,000.5" becomes 1000.5. Nodes with a ParentTypeId also add a
                // TypeId → ParentTypeId entry to the caller's dictionary, which must be non-null.
                // A repeated TypeId makes Dictionary.Add throw ArgumentException, and nothing here
                // catches it.
                string appIdTypesFilePath = string.Empty;
                string typeId = "TypeId";
                string parentTypeId = "ParentTypeId";
                string value = "Value";
                XmlNodeList appIds = null;

                Dictionary<string, double> appIDExecutionGroupMapping = new Dictionary<string, double>();

                appIdTypesFilePath = System.IO.Path.Combine(typeDefPath, "AppIdTypes.xml");
                if (!File.Exists(appIdTypesFilePath))
                {
                    return appIDExecutionGroupMapping;
                }

                appIds = XMLHandler.GetXPathNodes(appIdTypesFilePath, "/EnumDefinition/EnumNode");
                foreach (XmlNode appId in appIds)
                {
                    appIDExecutionGroupMapping.Add(appId.Attributes[typeId].Value, double.Parse(appId.Attributes[value].Value, NumberStyles.Float | NumberStyles.AllowThousands, NumberFormatInfo.InvariantInfo));
                    if (appId.Attributes[parentTypeId] != null)
                    {
                        appIDParentAppIdMapping.Add(appId.Attributes[typeId].Value, appId.Attributes[parentTypeId].Value);
                    }
                }

                return appIDExecutionGroupMapping;
            }

            /// <summary>
            /// Reads a flag from a property table on the parent IED object. A missing table, a
            /// missing property or a null value gives false.
            /// </summary>
            public static bool IsRequiredToFixMonitoringMenu(IPCMNavigatorStructureObject nso)
            {
                String TABLENAME = "REF601_CONF";
                IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
                bool isRequired = false;

                if (iedNso.Dso.HasPropertyTable(TABLENAME))
                {
                    if (iedNso.Dso.HasProperty("FIXMONITORINGMENU", TABLENAME) && iedNso.Dso.GetPropertyValue("FIXMONITORINGMENU", TABLENAME) != null)
                    {
                        // The direct cast needs the stored value to be a boxed bool. A string such
                        // as "True" would throw InvalidCastException.
                        isRequired = (Boolean)iedNso.Dso.GetPropertyValue("FIXMONITORINGMENU", TABLENAME);
                    }
                    else
                    {
                        isRequired = false;
                    }
                }

                return isRequired;
            }

            /// <summary>
            /// Returns the object itself when it is an app-ID reference or a logical node.
            /// Otherwise it recurses into the children, but only when the object itself is a
            /// protection-and-control IED, so the search goes one level down from an IED. A child
            /// of any other kind contributes an empty list.
            /// </summary>
            public static ArrayList GetFunctionChilds(IPCMNavigatorStructureObject nso)
            {
                ArrayList appIdNsoList = new ArrayList();
                if (nso.Dso.DataStructureObjectType == DataStructureObjectType.AppIDReference ||
                     nso.PCMObjectType.Type == DataStructureObjectType.LogicalNode)
                {
                    appIdNsoList.Add(nso);
                }
                else if (nso.GetAllNodesOnObject().Length > 0)
                {
                    foreach (IPCMNavigatorStructureObject appId in nso.GetAllNodesOnObject())
                    {
                        if (nso.Dso.DataStructureObjectType == DataStructureObjectType.ProtectionAndControlIED)
                            appIdNsoList.AddRange(GetFunctionChilds(appId));
                    }
                }

                return appIdNsoList;
            }
            /// <summary>
            /// Function to validate whether the Modbus Slave Address is Valid or not.
            /// </summary>
            /// <param name="nso">Selected Object</param>
            /// <param name="newValue">NEW Slave Address.</param>
            /// <param name="noOfREF601IEDsInPS">No of IED available in PS</param>
            /// <returns>True if IED already exist else False</returns>
            public static bool IsSlaveIDAlreadyExist(IPCMNavigatorStructureObject nso, string newValue, ref int noOfREF601IEDsInPS, Guid currentIEDGUID)
            {
                // Counts every other IED (GUID not equal to currentIEDGUID) whose Name equals its
                // IEDType case-insensitively and that has a "Station_Address". It returns true if
                // any of their addresses equals newValue case-insensitively. The counter is reset
                // to zero first and keeps counting after a match.
                bool returnValue = false;
                ArrayList secondarySysIEDNsos = new ArrayList();
                noOfREF601IEDsInPS = 0;

                IPCMNavigatorStructureObject[] ieds = null;
                IPCMNavigatorStructureObject[] AllnsoObjects;
                IPCMNavigatorStructureObject tempNso = nso;


                // Under a compound object, only that parent's direct children are compared.
                // Otherwise the method climbs to the project and scans exactly three levels below
                // it: project, area, bay, then the IEDs in each bay.
                if (tempNso.GetParent().Dso.DataStructureObjectType != DataStructureObjectType.REx6000CompoundObject)
                {
                    // The parameter is reassigned while climbing, and tempNso keeps the original
                    // object. The loop only ends once GetParentNso yields a Project object.
                    while (nso.Dso.DataStructureObjectType != DataStructureObjectType.Project)
                    {
                        nso = GetParentNso(nso, DataStructureObjectType.Project);
                    }
                    foreach (IPCMNavigatorStructureObject NsoInArea in nso.GetAllNodesOnObject()) //Area
                    {
                        foreach (IPCMNavigatorStructureObject NsoInBay in NsoInArea.GetAllNodesOnObject()) // Bay
                        {
                            ieds = NsoInBay.GetAllNodesOnObject();
                            foreach (IPCMNavigatorStructureObject ied in ieds)
                            {
                                if (ied.Dso.DataStructureObjectType == DataStructureObjectType.ProtectionAndControlIED && currentIEDGUID != ied.GuidValue)
                                {
                                    if (ied.Dso.HasProperty("Name") && ied.Dso.HasProperty("IEDType") &&
                                        string.Equals(ied.Dso.GetPropertyValue("Name").ToString(), ied.Dso.GetPropertyValue("IEDType").ToString(), StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (ied.Dso.HasProperty("Station_Address"))
                                        {
                                            noOfREF601IEDsInPS = noOfREF601IEDsInPS + 1;
                                            if (string.Equals(ied.Dso.GetPropertyValue("Station_Address").ToString(), newValue, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                returnValue = true;
                                            }
                                        }
                                    }
                                }

                            }

                        }

                    }
                }
                else
                {
                    AllnsoObjects = tempNso.GetParent().GetAllNodesOnObject();

                    foreach (IPCMNavigatorStructureObject ied in AllnsoObjects)
                    {
                        if (ied.Dso.DataStructureObjectType == DataStructureObjectType.ProtectionAndControlIED && currentIEDGUID != ied.GuidValue)
                        {
                            if (ied.Dso.HasProperty("Name") && ied.Dso.HasProperty("IEDType") &&
                                string.Equals(ied.Dso.GetPropertyValue("Name").ToString(), ied.Dso.GetPropertyValue("IEDType").ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                if (ied.Dso.HasProperty("Station_Address"))
                                {
                                    noOfREF601IEDsInPS = noOfREF601IEDsInPS + 1;
                                    if (string.Equals(ied.Dso.GetPropertyValue("Station_Address").ToString(), newValue, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        returnValue = true;
                                    }
                                }
                            }
                        }

                    }
                }


                return returnValue;
            }
            // Function to get the resource file path of current IED.
            public static string GetResourceFilePath(IPCMNavigatorStructureObject nso)
            {
                // Splits RESOURCE_FILE_PATH on the directory separator and uses only its first two
                // segments. The result is
                // "<Location>/<seg0>/<ConPack_Version>/<seg1>/<language>/IEC/ad<ConPack_Version>.resources".
                // The method returns an empty string when the IED object has no "Location".
                string applicationLanguageAssembly = string.Empty, directoryNotAvail = string.Empty;
                string strResPath = RESOURCE_FILE_PATH;
                string subString = System.IO.Path.DirectorySeparatorChar.ToString();
                string[] str1 = strResPath.Split(subString.ToCharArray());

                IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
                OrderCodeVersionInfo versionInfo = GetOrderCodeVersionInfo(iedNso);


                if (iedNso.Dso.HasProperty("Location"))
                {
                    applicationLanguageAssembly = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(iedNso.Dso.GetPropertyValue("Location").ToString(),
                                                 str1[0]), versionInfo.ConPack_Version), str1[1]),
                                                 GetLanguage(iedNso)), "IEC"), "ad" + versionInfo.ConPack_Version + ".resources");

                }

                return applicationLanguageAssembly;
            }
            /// <summary>
            /// Function to set the property CRWONGOING.
            /// </summary>
            public static bool SetCRWOngoing(IPCMNavigatorStructureObject nso, bool isOngoing)
            {
                // Creates the table and a string-typed property on first use, then stores "True"
                // or "False". The result is true whenever the property exists after that setup, so
                // the else branch leaves isSet false only if table creation had no effect.
                String TABLENAME = "COUGER_CONF";
                IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
                bool isSet = false;

                if (!iedNso.Dso.HasPropertyTable(TABLENAME))
                {
                    iedNso.Dso.CreatePropertyTable(TABLENAME);
                }
                if (!iedNso.Dso.HasProperty("CRWONGOING", TABLENAME))
                {
                    iedNso.Dso.CreatePropertySpec(new DRAVEVIO.PCM.Data.PropertySpec("CRWONGOING", typeof(System.String)), TABLENAME);
                }

                if (iedNso.Dso.HasPropertyTable(TABLENAME))
                {
                    if (iedNso.Dso.HasProperty("CRWONGOING", TABLENAME))
                    {
                        iedNso.Dso.SetPropertyValue("CRWONGOING", TABLENAME, isOngoing.ToString());
                        isSet = true;
                    }
                }
                else
                {
                    isSet = false;
                }

                return isSet;
            }
            /// <summary>
            /// Function to get the status of CRW Ongoing
            /// </summary>
            public static bool IsCRWOngoing(IPCMNavigatorStructureObject nso)
            {
                // Parses the stored text with Convert.ToBoolean, which accepts the "True"/"False"
                // strings written by SetCRWOngoing. Any other text throws FormatException, which
                // is not caught here.
                String TABLENAME = "COUGER_CONF";
                IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
                bool isSet = false;

                if (iedNso.Dso.HasPropertyTable(TABLENAME) && iedNso.Dso.HasProperty("CRWONGOING", TABLENAME) && iedNso.Dso.GetPropertyValue("CRWONGOING", TABLENAME) != null)
                {
                    isSet = Convert.ToBoolean(iedNso.Dso.GetPropertyValue("CRWONGOING", TABLENAME).ToString());
                }
                else
                {
                    isSet = false;
                }

                return isSet;
            }

            /// <summary>
            /// Function to set the property PSTONGOING.
            /// </summary>
            public static bool SetPSTOngoing(IPCMNavigatorStructureObject nso, bool isOngoing)
            {
                // Same create-then-write steps as SetCRWOngoing, on the same table, under the
                // property "PSTONGOING".
                String TABLENAME = "COUGER_CONF";
                IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
                bool isSet = false;

                if (!iedNso.Dso.HasPropertyTable(TABLENAME))
                {
                    iedNso.Dso.CreatePropertyTable(TABLENAME);
                }
                if (!iedNso.Dso.HasProperty("PSTONGOING", TABLENAME))
                {
                    iedNso.Dso.CreatePropertySpec(new DRAVEVIO.PCM.Data.PropertySpec("PSTONGOING", typeof(System.String)), TABLENAME);
                }

                if (iedNso.Dso.HasPropertyTable(TABLENAME))
                {
                    if (iedNso.Dso.HasProperty("PSTONGOING", TABLENAME))
                    {
                        iedNso.Dso.SetPropertyValue("PSTONGOING", TABLENAME, isOngoing.ToString());
                        isSet = true;
                    }
                }
                else
                {
                    isSet = false;
                }

                return isSet;
            }

            /// <summary>
            /// Function to get the status of PST Ongoing
            /// </summary>
            public static bool IsPSTOngoing(IPCMNavigatorStructureObject nso)
            {
                // Mirrors IsCRWOngoing for "PSTONGOING". An absent table, property or value reads
                // as false.
                String TABLENAME = "COUGER_CONF";
                IPCMNavigatorStructureObject iedNso = GetParentIEDNso(nso);
                bool isSet = false;

                if (iedNso.Dso.HasPropertyTable(TABLENAME) && iedNso.Dso.HasProperty("PSTONGOING", TABLENAME) && iedNso.Dso.GetPropertyValue("PSTONGOING", TABLENAME) != null)
                {
                    isSet = Convert.ToBoolean(iedNso.Dso.GetPropertyValue("PSTONGOING", TABLENAME).ToString());
                }
                else
                {
                    isSet = false;
                }

                return isSet;

            }
            /// <summary>
            /// To Get all child Nso's including second level below rootNso
            /// </summary>
            public static List<IPCMNavigatorStructureObject> GetChildNsos(IPCMNavigatorStructureObject rootNso, DataStructureObjectType dsot)
            {
                // Collects descendants of the given type. A matching node is added without
                // searching beneath it, and a non-matching node is searched recursively. Any
                // exception makes the result null rather than partial, so callers must handle
                // null.
                List<IPCMNavigatorStructureObject> objList = new List<IPCMNavigatorStructureObject>();
                try
                {
                    foreach (IPCMNavigatorStructureObject childObj in rootNso.GetAllNodesOnObject())
                    {
                        if (childObj.Dso.DataStructureObjectType == dsot)
                        {
                            objList.Add(childObj);
                        }
                        else
                        {
                            GetRecursiveChildren(childObj, dsot, ref objList);
                        }

                    }
                }
                catch
                {
                    objList = null;
                }
                return objList;
            }
            //Recursive function to get all the child nso's
            private static void GetRecursiveChildren(IPCMNavigatorStructureObject rootNso, DataStructureObjectType dsot, ref List<IPCMNavigatorStructureObject> childList)
            {
                // A failure at one level stops that level silently. Matches already added to
                // childList are kept.
                try
                {
                    foreach (IPCMNavigatorStructureObject nso in rootNso.GetAllNodesOnObject())
                    {
                        if (nso.Dso.DataStructureObjectType == dsot)
                            childList.Add(nso);
                        else
                            GetRecursiveChildren(nso, dsot, ref childList);
                    }
                }
                catch
                {
                    return;
                }
            }
            /// <summary>
            /// Function to compare IED versions 
            /// </summary>
            /// <param name="nso">Selected Object</param>
            /// <param name="comVersion">Online Firmware Version</param>
            /// <param name="subVersion">Online Sw Variant</param>
            /// <returns>True if Online IED version is higher</returns>
            private static bool IsHigerVersionRelay(IPCMNavigatorStructureObject nso, string comVersion, int subVersion)
            {
                // True only for firmware "02.20" with a variant above 8. GetOrderCodeFromIED uses
                // this to return "Higher_version_configured".
                if (string.Compare(comVersion, "02.20", StringComparison.InvariantCultureIgnoreCase) == 0 && subVersion > 8)
                {
                    return true;
                }
                return false;
            }
            /// <summary>
            /// Function to check if Logic Gate is supported.
            /// </summary>
            public static bool IsLogicGateSupported(IPCMNavigatorStructureObject nso)
            {
                // Supported only when IED_Version is strictly greater than 2.1.1. "2.1.1" and
                // "2.1" give false because an unset build number (-1) sorts lower, while "2.1.2"
                // and "2.2" give true. Without version info the result is false, and a malformed
                // version string makes the Version constructor throw.
                OrderCodeVersionInfo versionInfo = GetOrderCodeVersionInfo(nso);
                if (versionInfo == null)
                    return false;
                Version ied_version = new Version(versionInfo.IED_Version);
                Version min_version = new Version(2, 1, 1);
                bool isSupported = ied_version > min_version;
                return isSupported;
            }

            #endregion Public Methods
        }

    }
