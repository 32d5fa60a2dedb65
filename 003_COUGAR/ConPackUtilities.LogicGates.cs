/*
 * Helpers for the glue logic OR function blocks and the SMT register values. One part finds or
 * creates a Logic-type glue block in the magic logic POU and wires inputs into its free input
 * signals. Another part turns output connections into bit strings for the selected gate. It walks
 * hardware output channels, then function-block output signals, and keys each string by the
 * address stored in BOfuncsList. CreatePreConfigurations fills the BIfuncsList, BOfuncsList and
 * LEDfuncsList fields from the SMT XML, then rebuilds binary-input, output and LED connections
 * from the AD file. WriteSMTFunctions sends an address/value map to the device only when it
 * reports online. BuildLogicGatesForWrite replaces the shared BOfuncsList field on each call, so
 * any map loaded earlier by CreatePreConfigurations is discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DRAVEVIO.PCM.PCMInterfaces;
using CDSInterfaces = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using PCMUtilityException = DRAVEVIO.PCM.Utility.Exceptions;
using Utility = DRAVEVIO.PCM.Utility.Logging;
using System.Xml;
using System.Windows.Forms;

#region Glue Logic With Minimal Poutines

using CDS = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using IL_Build = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
#endregion

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public partial class ConPackUtilities : IDisposable
    {
        #region Glue Logic With Minimal Poutines

        /// <summary>
        /// Helper function to get Input signals of the glue logic
        /// </summary>
        /// <param name="connectObj">OR connect obj</param>
        /// <returns>Signals of glue logic</returns>
        private static IL_Build.ISignal[] GetGlueLogicInputSignals(IL_Build.IConnectableObject connectObj)
        {
            // A null source list gives null rather than an empty array, so callers must check for
            // null before indexing or looping.
            if (connectObj.GetSourceObjects() == null)
            {
                return null;
            }

            // Stays null when no source object belongs to a Logic-type block, and the null is
            // returned as is.
            IL_Build.ISignal[] sigs = null;
            var message = new PCMUtilityException.PCMToolMessage("Using the existing Glue Logic: ", Utility.Logging.Category.DebugMessage);

            // Each source object is cast to ISignal and its owning function block is inspected.
            foreach (var item in connectObj.GetSourceObjects())
            {
                var fb = (item as IL_Build.ISignal).FBlock;

                // When several sources come from Logic-type blocks, each match overwrites sigs, so
                // the input signals of the last match are returned.
                if (fb.GetTypeDescriptor().LogicType == LogicType.Logic)
                {
                    sigs = (item as IL_Build.ISignal).FBlock.GetSignals(Direction.IN);
                }
            }
            return sigs;
        }

        /// <summary>
        /// Helper function to create and get the OR function block input signals
        /// </summary>
        /// <param name="nso">current NSO</param>
        /// <param name="targetPou">target POU</param>
        /// <param name="connObj">connectable obj</param>
        /// <param name="orFbType">or obj type</param>
        /// <returns>signals of OR function block</returns>
        private static IL_Build.ISignal[] CreateAndGetGlueLogicInputSignals(IPCMNavigatorStructureObject nso,
            IL_Build.IProgramOrganizationalUnit targetPou, IL_Build.IConnectableObject connObj, DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType orFbType)
        {
            try
            {
                // The free instance number is read before the block is created, so the new block
                // gets a number not already used in the target POU.
                var nr = GetAvailableOrLogicInstanceNumber(targetPou);

                var message = new PCMUtilityException.PCMToolMessage("Creating a new Glue Logic with instance number: " + nr, Utility.Logging.Category.DebugMessage);

                var orLogic = targetPou.CreateFunctionBlock(orFbType);
                orLogic.InstanceNumber = nr;
                // Every glue block created here gets execution order 2. Its first output signal is
                // then connected to connObj. The input signals are returned so the caller can wire
                // sources into them, for example with ConnectToGlueLogicInput.
                orLogic.ExecutionOrder = 2;

                (orLogic.GetSignals(Direction.OUT)[0] as IL_Build.IConnectableObject).Connect(connObj);

                return orLogic.GetSignals(Direction.IN);
            }
            catch (Exception exp)
            {
                new PCMUtilityException.PCMToolMessage("Error in creating glue logic function." + exp, Utility.Logging.Category.ErrorMessage);
                // The error is logged with the full exception text, then rethrown unchanged, so
                // the caller still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Helper function to get the OR logic function block with input
        /// </summary>
        /// <param name="nso">current NSO</param>
        /// <param name="ied">ied object</param>
        /// <returns></returns>
        private static CDS.TypeData.IFunctionBlockType GetOrLogicFunctionBlockType(
            IPCMNavigatorStructureObject nso, IL_Build.IIED ied)
        {
            // The IED's type descriptor is cast to ICDSTypeDescriptor to reach the function block
            // type table shared by this device type.
            var allFunctionTypes = (ied.GetTypeDescriptor()
                as CDS.TypeData.ICDSTypeDescriptor).TypeData.FunctionBlockTypes.Values;
            // The first type whose LogicType is Logic is taken, in the order the dictionary
            // enumerates its values. If none matches, First throws InvalidOperationException.
            var orFbType = allFunctionTypes.Cast<CDS.TypeData.IFunctionBlockType>().
                First(ft => ft.LogicType.Equals(LogicType.Logic));
            return orFbType;
        }

        /// <summary>
        /// Helper function to get magic logic pou
        /// </summary>
        /// <param name="app">current application</param>
        /// <returns>magic logic POU</returns>
        private static IL_Build.IProgramOrganizationalUnit GetMagicLogicPou(IL_Build.IApplication app)
        {
            // Only the first task is searched. The POU name must equal MAGIC_LOGIC_POU_NUMBER
            // exactly (ordinal, case-sensitive), and First throws when no POU matches.
            var targetPou = app.Tasks[0].POUs.First(pou =>
                (pou as IL_Build.IProgramOrganizationalUnit).Name.Equals(MAGIC_LOGIC_POU_NUMBER));
            return targetPou as IL_Build.IProgramOrganizationalUnit;
        }

        /// <summary>
        /// Helper function to connect to glue logic 
        /// </summary>
        /// <param name="signals">glue logic signals</param>
        /// <param name="inputchannel">input channel</param>
        private static void ConnectToGlueLogicInput(IL_Build.ISignal[] signals, IL_Build.IConnectableObject inputchannel)
        {
            // Scans the signals in array order and wires the input channel into the first one that
            // is not yet connected.
            for (int i = 0; i < signals.Length; i++)
            {
                if (!(signals[i] as IL_Build.IConnectableObject).IsConnected())
                {
                    inputchannel.Connect(signals[i] as IL_Build.IConnectableObject);
                    // Stops after one connection, so each call uses at most one input. If every
                    // signal is already connected, nothing is wired and no error is raised.
                    break;
                }
            }
        }

        #region Write Changes Functions logics

        /// <summary>
        /// Gets the length of the register format that is required for each logic gate
        /// </summary>
        /// <param name="gate">Logic gate for which the length is required</param>
        /// <returns></returns>
        private int GetMaxLengthForGate(string gate)
        {
            // 3 is the default width, returned for a null or empty gate and for any gate name
            // missing from the table below.
            int length = 3;
            if (string.IsNullOrEmpty(gate))
            {
                return length;
            }

            // Width of the register bit string per gate. These widths also bound the position
            // numbers used by GetInternalTypeNameForGate and the channel indices set in
            // UpdateLogicGateConnectionValue.
            Dictionary<string, int> gateLengths = new Dictionary<string, int>
            {
                { "AND1", 3 },
                { "AND2", 3 },
                { "AND3", 3 },
                { "OR1", 3 },
                { "OR2", 3 },
                { "NOT", 4 },
                { "TON", 4 },
                { "TOF", 2 }
            };
            // Lookup is case-sensitive, so "and1" falls back to the default width of 3.
            if (!gateLengths.ContainsKey(gate))
            {
                return length;
            }
            length = gateLengths[gate];
            return length;
        }

        /// <summary>
        /// Helper method to get the chanel number for or or and gates
        /// </summary>
        /// <param name="gate">Gate for which the operation has to be carried out</param>
        /// <param name="internalTypeName">Name of the typr for which we want to find the channel number</param>
        /// <returns></returns>
        private int GetChannelNumberForGate(string gate, string internalTypeName)
        {
            // Splitting on dots turns "LD0.NOT2.B1" into {"LD0", "NOT2", "B1"}. Names with fewer
            // than two segments would make splitStr[1] out of range for the single-output gates.
            string[] splitStr = internalTypeName.Split(new[] { "." }, System.StringSplitOptions.RemoveEmptyEntries);
            // NOT, TON and TOF encode the instance in the middle segment ("NOT2", "TONGAPC3"). AND
            // and OR names are passed whole, for example "LD0.AND1.B2".
            bool isNotGate = gate.Equals("NOT") || gate.Equals("TON") || gate.Equals("TOF");
            int channelNumber = isNotGate == true ? GetFbInstanceNumber(splitStr[1]) : GetFbInstanceNumber(internalTypeName);
            return channelNumber;
        }

        /// <summary>
        /// Gets the internal Type Name for OR, AND and NOT gate
        /// </summary>
        /// <param name="gate">Gate for which property has to be computed</param>
        /// <param name="maxLength">Max length of the array, required for each producttype</param>           
        /// <param name="position">position in the array which is to be set to 1</param>
        /// <returns></returns>
        private string GetInternalTypeNameForGate(string gate, int maxLength, int position)
        {
            if (string.IsNullOrEmpty(gate)) 
            {
                return string.Empty;
            }

            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                { "AND1", "LD0.AND1.B" },
                { "AND2", "LD0.AND2.B" },
                { "AND3", "LD0.AND3.B" },
                { "OR1", "LD0.OR1.B" },
                { "OR2", "LD0.OR2.B" }
            };
            // The index is counted from the right, as in the register strings. For AND1 with
            // maxLength 3 and position 1, result is 2, giving "LD0.AND1.B2". For NOT with
            // maxLength 4 and position 0, the name is "LD0.NOT4.B1".
            var result = maxLength - position;
            // AND and OR gates append the number to the input bit name. The remaining gates embed
            // it in the instance segment instead.
            if (properties.ContainsKey(gate))
            {
                return properties[gate] + result.ToString();
            }

            // Gate names are matched case-sensitively. An unknown gate ends with an empty string.
            if (gate.Equals("NOT"))
            {                
                return "LD0.NOT" + result + ".B1";
            }

            if(gate.Equals("TON"))
            {
                return "LD0.TONGAPC" + result + ".Ind1.stVal";
            }

            if (gate.Equals("TOF"))
            {
                return "LD0.TOFGAPC" + result + ".Ind1.stVal";
            }

            return string.Empty;
        }

        /// <summary>
        /// Helper method to get register format for logic gates
        /// </summary>
        /// <param name="gate">Logic gate for which we want to get the registers</param>
        /// <returns></returns>
        private string[] GetRegisterFormatForGate(string gate)
        {
            // A null or empty gate yields an empty array. The callers then fall back to the
            // literal "000".
            List<string> registerFormat = new List<string>();
            if (string.IsNullOrEmpty(gate)) 
            {
                return registerFormat.ToArray();
            }

            // Because the width comes from the same table the callers use for maxLength, the array
            // length always equals maxLength for the same gate.
            int length = GetMaxLengthForGate(gate);           
            for (int i = 0; i < length; i++)
            {
                registerFormat.Add("0");
            }
            return registerFormat.ToArray();
        }        

        /// <summary>
        /// Reads the OR logic function connections
        /// </summary>
        /// <param name="nso"></param>
        /// <param name="currentIED"></param>
        private Dictionary<string, string> BuildLogicGatesForWrite(IPCMNavigatorStructureObject nso,
            IL_Build.IIED currentIED, Dictionary<string, IL_Build.IFunctionBlock> newFBs, string gateToWrite)
        {
            List<string> inputs = new List<string>();

            // The field is replaced by a fresh dictionary before SMTXmlHandling fills it by
            // reference. The later build steps read it directly rather than taking it as a
            // parameter.
            BOfuncsList = new Dictionary<string, string>();
            Dictionary<string, string> signalAddrValues = new Dictionary<string, string>();            

            var output = string.Empty;
            SMTXmlHandling(nso, ref BOfuncsList, gateToWrite);
            // With no entries, or if SMTXmlHandling set the reference to null, an empty result is
            // returned and no connections are examined.
            if (BOfuncsList == null || BOfuncsList.Count == 0)
            {
                return signalAddrValues;
            }
            int maxLength = GetMaxLengthForGate(gateToWrite);

            // Hardware channels are processed before function blocks. AddSignalAddressValue keeps
            // the first value stored for an address, so a hardware entry wins over a
            // function-block entry for the same address.
            BuildLogicGatesWithHardwareConnections(currentIED, gateToWrite, maxLength, signalAddrValues);
            BuildLogicGatesWithInternalFunctionConnections(newFBs, gateToWrite, maxLength, signalAddrValues);
            return signalAddrValues;
        }

        /// <summary>
        /// Helper method to add or update different Logic gates with internal Function connections
        /// </summary>
        /// <param name="newFBs"></param>
        /// <param name="gateToWrite"></param>
        /// <param name="maxLength"></param>
        /// <param name="signalAddrValues"></param>
        private void BuildLogicGatesWithInternalFunctionConnections(Dictionary<string, IL_Build.IFunctionBlock> newFBs, 
          string gateToWrite, int maxLength, Dictionary<string, string> signalAddrValues)
        {
            try
            {
                // Every output signal of every new function block is considered. Only those whose
                // internal type name is a key in BOfuncsList produce a value.
                foreach (var functionBlockName in newFBs.Keys)
                {
                    foreach (IL_Build.ISignal signal in newFBs[functionBlockName].GetSignals(Direction.OUT))
                    {
                        string sourceName = (signal.GetTypeDescriptor()).InternalTypeName;
                        if (BOfuncsList.ContainsKey(sourceName))
                        {
                            var tmpOutput = string.Empty;

                            // A fresh all-zero array is made per matching signal, so bits from one
                            // source never carry over to another.
                            string[] boValue = GetRegisterFormatForGate(gateToWrite);
                            // Connected signals have the bits of the gate inputs they reach set to
                            // "1". For AND1 (width 3), a target with channel number 1 sets index
                            // 2, giving "001".
                            if ((signal as IL_Build.IConnectableObject).IsConnected())
                            {
                                var targetObjs = (signal as IL_Build.IConnectableObject).GetTargetObjects();
                                foreach (IL_Build.IConnectableObject targetObj in targetObjs)
                                {
                                    if (targetObj is IL_Build.ISignal)
                                    {
                                        BuildLogicConnectionWithBinaryInput(gateToWrite, maxLength, targetObj, sourceName, boValue);
                                    }
                                }

                                // Joins exactly maxLength characters. This equals the whole array
                                // because both come from GetMaxLengthForGate for the same gate.
                                for (int j = 0; j < maxLength; j++)
                                {
                                    tmpOutput += boValue[j];
                                }

                                AddSignalAddressValue(signalAddrValues, BOfuncsList[sourceName], tmpOutput);
                                continue;
                            }
                            
                            // Unconnected signals write the all-zero string for the gate, or "000"
                            // only when the gate is empty and the array has no elements.
                            var value = boValue.Length > 0 ? string.Concat(boValue) : "000";
                            AddSignalAddressValue(signalAddrValues, BOfuncsList[sourceName], value);
                        }
                    }
                }
            }
            catch(Exception exp) 
            {
                new PCMUtilityException.PCMToolMessage("Error in writing connections between the functions. " + exp, Utility.Logging.Category.ErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Helper method to add or update different Logic gates with hardware connections
        /// </summary>
        /// <param name="currentIED"></param>
        /// <param name="gateToWrite"></param>
        /// <param name="maxLength"></param>
        /// <param name="signalAddrValues"></param>
        private void BuildLogicGatesWithHardwareConnections(IL_Build.IIED currentIED, string gateToWrite, int maxLength, Dictionary<string, string> signalAddrValues)
        {
            try 
            {
                // Walks every output channel of every hardware module in the IED housing.
                var hardware = currentIED.Housing.HardwareModules;
                foreach (var hw in hardware)
                {
                    foreach (var chan in hw.GetChannels(Direction.OUT))
                    {
                        string sourceName = (chan.GetTypeDescriptor()).InternalTypeName;
                        // The channel's internal type name is used as the BOfuncsList key. The
                        // mapped value becomes the key of the result dictionary.
                        if (BOfuncsList.ContainsKey(sourceName))
                        {
                            var signalObj = chan as IL_Build.IConnectableObject;
                            var tmpOutput = string.Empty;
                            string[] boValue = GetRegisterFormatForGate(gateToWrite);
                            // Unlike the function-block pass, connection state is judged by
                            // whether GetTargetObjects returns null, not by IsConnected. An empty
                            // collection still takes the first branch and yields all zeros.
                            var targetObjs = signalObj.GetTargetObjects();
                            var opcAddress = BOfuncsList[sourceName];

                            if (targetObjs != null)
                            {
                                foreach (IL_Build.IConnectableObject targetObj in targetObjs)
                                {
                                    if (targetObj is IL_Build.ISignal)
                                    {
                                        BuildLogicConnectionWithBinaryInput(gateToWrite, maxLength, targetObj, sourceName, boValue);
                                    }
                                }

                                for (int j = 0; j < maxLength; j++)
                                {
                                    tmpOutput += boValue[j];
                                }
                                AddSignalAddressValue(signalAddrValues, opcAddress, tmpOutput);
                                continue;
                            }
                            
                            // Reached only when the target list is null. The gate's zero string is
                            // stored, or "000" for an empty gate.
                            var value = boValue.Length > 0 ? string.Concat(boValue) : "000";
                            AddSignalAddressValue(signalAddrValues, opcAddress, value);                            
                        }
                    }
                }
            }
            catch (Exception exp) 
            {
                new PCMUtilityException.PCMToolMessage("Error in writing Binary inputs to Logic gate connection information. " + exp, Utility.Logging.Category.ErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Updates the logic gate values (OR/AND/NOT/TON/TOF) obtained from hardware channel connections
        /// </summary>
        /// <param name="gateToWrite"></param>
        /// <param name="maxLength"></param>
        /// <param name="targetObj"></param>
        /// <param name="channelInternalTypeName"></param>
        /// <param name="boValue"></param>
        private void BuildLogicConnectionWithBinaryInput(string gateToWrite, int maxLength, IL_Build.IConnectableObject targetObj,
            string channelInternalTypeName, string[] boValue)
        {
            // The output signals of the block that owns the target input are read.
            var targetSignals = (targetObj as IL_Build.ISignal).FBlock.GetSignals(Direction.OUT);
            foreach (var s in targetSignals)
            {
                // When the target belongs to a block named exactly "OR" (a glue block), the search
                // continues one step downstream to whatever each OR output feeds. This lets an OR
                // glue block pass the source's bit through to the gate behind it.
                if ((targetObj as IL_Build.ISignal).FBlock.Name.Equals("OR"))
                {
                    var orTargetObjs = (s as IL_Build.IConnectableObject).GetTargetObjects();
                    foreach (var orFirstTargetObj in orTargetObjs)
                    {
                        UpdateLogicGateConnectionValue(gateToWrite, maxLength, orFirstTargetObj, channelInternalTypeName, boValue);
                    }
                }
                else
                {
                    // For a non-OR block, the same target is updated once per output signal, which
                    // only writes the same "1" again. A block with no output signals marks
                    // nothing.
                    UpdateLogicGateConnectionValue(gateToWrite, maxLength, targetObj, channelInternalTypeName, boValue);
                }
            }
        }

        /// <summary>
        /// Helper method to add signal address value
        /// </summary>
        /// <param name="signalAddrValues"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        private void AddSignalAddressValue(Dictionary<string, string> signalAddrValues, string key, string value)
        {
            // The first value stored for an address is kept, and later values for the same address
            // are silently ignored.
            if (!signalAddrValues.ContainsKey(key))
            {
                signalAddrValues.Add(key, value);
            }
        }

        /// <summary>
        /// Helper method to update logic glue connections
        /// </summary>
        /// <param name="gateToWrite"></param>
        /// <param name="maxLength"></param>
        /// <param name="chan"></param>
        /// <param name="signalInternalTypeName"></param>
        /// <param name="boValue"></param>
        private void UpdateLogicGateConnectionValue(string gateToWrite, int maxLength, IL_Build.IConnectableObject chan, 
            string signalInternalTypeName, string[] boValue)
        {
            // Targets that are not signals, such as channels, are skipped without change.
            if (!(chan is IL_Build.ISignal))
                return;

            var targetName = ((chan as IL_Build.ISignal).GetTypeDescriptor()).InternalTypeName;
            // Names containing "LED" are excluded. The gate must appear as a case-sensitive
            // substring of the target name, so "AND1" matches "LD0.AND1.B2" but not an AND2 input.
            if (!targetName.Contains("LED") && targetName.Contains(gateToWrite))
            {
                new PCMUtilityException.PCMToolMessage(string.Format("Source: {0} connected to Target: {1}", signalInternalTypeName, targetName), Utility.Logging.Category.DebugMessage);
                int channelNumber = GetChannelNumberForGate(gateToWrite, targetName);
                // The channel number is counted from the right of the string. It must lie between
                // 1 and maxLength, or the index falls outside boValue and an exception reaches the
                // caller's catch, which logs and rethrows.
                boValue[maxLength - channelNumber] = "1";
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Method to create required connection for SMT.
        /// </summary>
        /// <param name="nso">selected station of the SMT IED</param>
        /// <param name="app">application structure of the IED</param>
        /// <param name="ied">IED structure of SMT</param>
        public void CreatePreConfigurations(IPCMNavigatorStructureObject nso, CDSInterfaces.InstanceData.IApplication app, CDSInterfaces.InstanceData.IIED ied)
        {
            string pouName = string.Empty;

            int[] address_uintArr = null;

            // instantiate all variables & objects
            string smtXMLPath = string.Empty;
            // One register per connection, so each address array below holds a single integer.
            ushort reg_len = 1;

            XmlDocument xDocument = new XmlDocument();
            // With no resolver, XmlDocument resolves no external resources such as DTDs or
            // referenced entities while loading.
            xDocument.XmlResolver = null;
            string xPath = "/SMTAddresses/BIOAddress";
            XmlNode node = null;
            XmlNodeList nodeList = null;

            // The three shared maps are reset on every call. Each maps a FunctionAddr to a
            // FunctionName from the SMT address file.
            BIfuncsList = new Dictionary<string, string>();
            BOfuncsList = new Dictionary<string, string>();
            LEDfuncsList = new Dictionary<string, string>();

            try
            {
                string stationNumber = string.Empty;
                if (nso.Dso.HasProperty("Station_Address"))
                {
                    stationNumber = nso.Dso.GetPropertyValue("Station_Address").ToString();
                }
                var ver = GetOrderCodeVersionInfo(nso);
                // Only the BIOAddress element whose Version attribute equals the IED version from
                // the order code is read.
                xPath = xPath + "[@Version='" + ver.IED_Version + "']";

                if (nso.Dso.HasProperty("Location"))
                {
                    smtXMLPath = nso.Dso.GetPropertyValue("Location").ToString();
                    // Without a Location property the path stays empty, and Load throws. The catch
                    // at the end then logs the error and the whole pre-configuration is skipped.
                    smtXMLPath = Path.Combine(smtXMLPath, SMT_FILE_PATH);
                }

                xDocument.Load(smtXMLPath);
                node = xDocument.SelectSingleNode(xPath);
                // If no element matches the version, node is null and this line throws into the
                // same catch.
                nodeList = node.ChildNodes;
                foreach (XmlNode childNode in nodeList)
                {
                    if (childNode.Attributes != null)
                    {
                        // Children without attributes, such as comments or text, are skipped.
                        // Types other than BI, BO and LED are ignored.
                        if (childNode.Attributes["Type"].Value.Equals("BI"))
                        {
                            // Dictionary.Add throws on a repeated FunctionAddr. That aborts the
                            // rest of the method through the outer catch.
                            BIfuncsList.Add(childNode.Attributes["FunctionAddr"].Value, childNode.Attributes["FunctionName"].Value);
                        }
                        else if (childNode.Attributes["Type"].Value.Equals("BO"))
                        {
                            BOfuncsList.Add(childNode.Attributes["FunctionAddr"].Value, childNode.Attributes["FunctionName"].Value);
                        }
                        else if (childNode.Attributes["Type"].Value.Equals("LED"))
                        {
                            LEDfuncsList.Add(childNode.Attributes["FunctionAddr"].Value, childNode.Attributes["FunctionName"].Value);
                        }
                    }
                }

                Dictionary<string, int[]> bioAddrValues = new Dictionary<string, int[]>();
                var message = new PCMUtilityException.PCMToolMessage("ReadSMT: IED status is false", Utility.Logging.Category.DebugMessage);

                // Second phase: the operation entries of the AD file describe which source
                // function connects to which target channel.
                var path = GetADFilePath(nso);
                xDocument = new XmlDocument();
                xDocument.XmlResolver = null;
                xDocument.Load(path);
               
                var xNodeList = XMLHandler.GetXPathNodes(xDocument, "//tACT:OP");
                // The document is dropped once the node list is obtained. The loop below only
                // reads from that list.
                xDocument = null;

                string target = string.Empty 
                 , source = string.Empty;
                string[] int_val_arr = null;
                string values = string.Empty, char_val = string.Empty, val = string.Empty;
                foreach (XmlNode opNode in xNodeList)
                {
                    if (opNode != null)
                    {
                        values = string.Empty;
                        // Each op node must carry a "t" (target) and an "s" (source) attribute. A
                        // missing one throws and ends processing of all remaining nodes.
                        target = opNode.Attributes["t"].Value;
                        source = opNode.Attributes["s"].Value;
                        // The text before the first dot selects the connection kind. For example,
                        // "BO.CH2" gives "BO".
                        string sigName = target.Split('.')[0];
                        switch (sigName)
                        {
                            case "BO":
                                int_val_arr = new string[] { "0", "0", "0", "0", "0", "0" };
                                // Only the last character of the second segment is read as the
                                // channel digit. For "BO.CH2" the index is 6 - 2 = 4, giving
                                // "000010", which parses as binary 2. Digits must be 1 to 6 to
                                // stay in range.
                                int_val_arr[int_val_arr.Length - Convert.ToInt32(target.Split('.')[1].Substring(target.Split('.')[1].Length - 1, 1))] = "1";
                                foreach (var c in int_val_arr)
                                {
                                    val = c;
                                    values = values + val;
                                }
                                // A single-register array, since reg_len is 1.
                                address_uintArr = new int[Convert.ToInt32(reg_len)];
                                address_uintArr[0] = Convert.ToInt32(values, 2);
                                // Reverse lookup: the address whose function name equals the
                                // source. If no entry matches, FirstOrDefault yields a default
                                // pair, so the address passed on is null.
                                string bo_op_addr = BOfuncsList.FirstOrDefault(x => x.Value.Equals(source)).Key;
                                CreateBOConnection(app, ied, bo_op_addr, address_uintArr);

                                break;

                            case "AIBI":
                                int_val_arr = new string[] { "0", "0", "0", "0" };
                                // Same encoding with 4 bits. "AIBI.CH3" sets index 1, giving
                                // "0100", which is 4. CreateBIConnection turns this back into
                                // "AIBI.CH3".
                                int_val_arr[int_val_arr.Length - Convert.ToInt32(target.Split('.')[1].Substring(target.Split('.')[1].Length - 1, 1))] = "1";
                                foreach (var c in int_val_arr)
                                {
                                    val = c;
                                    values = values + val;
                                }
                                address_uintArr = new int[Convert.ToInt32(reg_len)];
                                address_uintArr[0] = Convert.ToInt32(values, 2);
                                string bi_op_addr = BIfuncsList.FirstOrDefault(x => x.Value.Equals(source)).Key;
                                CreateBIConnection(app, ied, bi_op_addr, address_uintArr);
                                break;

                            case "PLED":
                                // Same encoding with 5 bits for LED targets, so digits 1 to 5 are
                                // valid.
                                int_val_arr = new string[] { "0", "0", "0", "0", "0" };
                                int_val_arr[int_val_arr.Length - Convert.ToInt32(target.Split('.')[1].Substring(target.Split('.')[1].Length - 1, 1))] = "1";
                                foreach (var c in int_val_arr)
                                {
                                    val = c;
                                    values = values + val;
                                }
                                address_uintArr = new int[Convert.ToInt32(reg_len)];
                                address_uintArr[0] = Convert.ToInt32(values, 2);
                                string led_op_addr = LEDfuncsList.FirstOrDefault(x => x.Value.Equals(source)).Key;
                                CreateLEDConnection(app, ied, led_op_addr, address_uintArr);
                                break;
                            default:
                                // Op nodes for any other target kind are skipped.
                                continue;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Errors are logged and swallowed, so callers get no signal of failure.
                // Connections made before the error remain in place.
                new PCMUtilityException.PCMToolMessage("Error in creating pre configurations for SMT. " + exp, Utility.Logging.Category.ErrorMessage);
            }
        }

        /// <summary>
        /// Helper method to write registers to SMT.
        /// </summary>
        /// <param name="nso"></param>
        /// <param name="addrList"></param>
        /// <returns></returns>
        public bool WriteSMTFunctions(IPCMNavigatorStructureObject nso, Dictionary<string, string> addrList)
        {
            bool isDeviceOnline = false;
            string address = string.Empty;
            bool isWritten = false;

            try
            {
                // Without a Station_Address property the address stays empty. Convert.ToByte then
                // fails when the device is online, and the catch returns false.
                if (nso.Dso.HasProperty("Station_Address"))
                {
                    address = nso.Dso.GetPropertyValue("Station_Address").ToString();
                }
                // The device is queried for its online state before any write is attempted.
                isDeviceOnline = commHelper.IsDeviceOnline(nso, ConnPackDispatcher.SMT).Value;

                // An offline device is not written and the method reports false.
                if (isDeviceOnline)
                {
                    Dictionary<string, string> registers = GetLedAndBoRegisters(nso);
                    // The station address must parse as a value from 0 to 255. The write sends the
                    // given address/value map together with the LED and BO registers read from the
                    // device.
                    isWritten = commHelper.WriteParameter(Convert.ToByte(address), addrList, registers);
                }
                return isWritten;
            }
            catch
            {
                // Any exception from the status check, the register read or the write is reported
                // only as false.
                return false;
            }
        }

        #region Private Methods

        /// <summary>
        /// Connects one binary-input channel to the function-block input named by
        /// BIfuncsList[startAddr]. values[0] carries the channel as a single set bit, as produced
        /// by CreatePreConfigurations. startAddr must be a key of BIfuncsList; a missing or null
        /// key throws, and the caller's catch logs it.
        /// </summary>
        private void CreateBIConnection(CDSInterfaces.InstanceData.IApplication app, CDSInterfaces.InstanceData.IIED ied,
                        string startAddr, int[] values)
        {
            // List of Modules
            CDSInterfaces.InstanceData.IHardwareModule[] AllChannels = ied.Housing.HardwareModules;
            List<IL_Build.IConnectableObject> hwModuleChannels = new List<IL_Build.IConnectableObject>();
            Dictionary<string, IL_Build.IFunctionBlock> FBs = new Dictionary<string, IL_Build.IFunctionBlock>();
            Dictionary<string, IL_Build.IConnectableObject> hwModuleChannelDicts = new Dictionary<string, IL_Build.IConnectableObject>();

            // Restores the 4-character bit string, so 4 becomes "100" and then "0100".
            string value = Convert.ToString(values[0], 2);
            while (value.Length < 4)
            {
                value = "0" + value;
            }
            // Channel names are rebuilt as this prefix plus a 1-based number.
            var searchPhrase = "AIBI.CH";

            // Fills FBs with the application's function blocks.
            GetFBsFromApplication(app, ref FBs);
            foreach (var hw in AllChannels)
            {
                foreach (var chan in hw.GetChannels(CDSInterfaces.TypeData.Direction.OUT))
                {
                    // If two channels share an internal type name, only the first one found is
                    // kept.
                    if (!hwModuleChannelDicts.ContainsKey(chan.GetTypeDescriptor().InternalTypeName))
                        hwModuleChannelDicts.Add((chan.GetTypeDescriptor()).InternalTypeName, chan as IL_Build.IConnectableObject);
                }
            }

            foreach (string POU in FBs.Keys)
            {
                foreach (CDSInterfaces.InstanceData.ISignal sig in FBs[POU].GetSignals(CDSInterfaces.TypeData.Direction.IN))
                {
                    // The comparison ignores case, so "bi1" and "BI1" both select the same input
                    // signal.
                    if (String.Compare(BIfuncsList[startAddr], (sig.GetTypeDescriptor()).InternalTypeName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Scans from the rightmost character, which is channel 1, leftward. For
                        // "0100" the first '1' is at i = 1, so the path becomes "AIBI.CH3".
                        for (int i = 3; i >= 0; i--)
                        {
                            if (String.Compare(value[i].ToString(), '1'.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                var path = searchPhrase + (4 - i);
                                if (hwModuleChannelDicts.ContainsKey(path))
                                {
                                    hwModuleChannelDicts[path].Connect(sig as IL_Build.IConnectableObject);
                                    // Only the first matching existing channel is connected per
                                    // input signal. If no channel with that name exists, the scan
                                    // continues with the remaining set bits.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
