/*
 * Builds per-signal 0/1 strings that describe which binary output and LED channels each signal
 * drives, and runs checks on edited parameters and signal wiring. The two builders first refill
 * the shared BOfuncsList or LEDfuncsList field through SMTXmlHandling. They then key each result
 * by that list's value rather than by the signal name. The static validators take the
 * ParameterDataServer or ConfigurationDataServer from nso.Kernel and read edited values for the
 * parent IED through GetParentIEDNso. Each returns false when its rule fails and reports through
 * PCMToolMessage or a message box. The Get...AttributeName methods supply the fixed parameter id
 * pairs that ValidateTripvalue compares.
 */
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.COUGAR.Utilities;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using System.Linq;
using System.Resources;
using System.Windows.Forms;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public partial class ConPackUtilities : IDisposable
    {        
        /// <summary>
        /// Maps each BO-listed output signal of newFBs to a six-character 0/1 string of the
        /// channels it drives, either directly or through an OR block. Channels whose type name
        /// contains "LED" are ignored. Nothing here catches exceptions, so a malformed channel name
        /// or a duplicate key reaches the caller.
        /// </summary>
        private Dictionary<string, string> BuildBOForWrite(IPCMNavigatorStructureObject nso, IIED currentIED, Dictionary<string, IFunctionBlock> newFBs)
        {
            // Replaced on every call, so the field reflects only the most recent BO build.
            BOfuncsList = new Dictionary<string, string>(); //BinaryOutput Function List.
            Dictionary<string, string> uiConnList = new Dictionary<string, string>();
            string src = string.Empty;
            string[] boConnAssociated;
            string writeString;
            int channelNo = 0;
            // Must run before the loop, because the keys SMTXmlHandling adds decide which signals
            // are reported at all.
            this.SMTXmlHandling(nso, ref BOfuncsList, "BO");
            foreach (string key in newFBs.Keys)
            {
                foreach (ISignal sig in newFBs[key].GetSignals(Direction.OUT))
                {
                    // Only signals named as keys in BOfuncsList get an entry; all others are
                    // skipped.
                    if (BOfuncsList.ContainsKey(sig.GetTypeDescriptor().InternalTypeName))
                    {
                        writeString = string.Empty;
                        // Fresh for each signal. Position 0 stands for channel 6 and position 5
                        // for channel 1, following the index arithmetic below.
                        boConnAssociated = new string[] { "0", "0", "0", "0", "0", "0" };
                        if ((sig as IConnectableObject).IsConnected())
                        {
                            IConnectableObject[] connObj = (sig as IConnectableObject).GetTargetObjects();
                            foreach (IConnectableObject tgtObj in connObj)
                            {
                                ISignal tgtSig = tgtObj as ISignal;
                                if (tgtSig != null)
                                {
                                    // A signal target inside a block named "OR" is followed one
                                    // level further, to the channels driven by that OR's outputs.
                                    // Signal targets in any other block contribute nothing.
                                    if ((tgtSig.FBlock as ICDSObject).Name.Equals("OR"))
                                    {
                                        foreach (ISignal orSig in tgtSig.FBlock.GetSignals(Direction.OUT))
                                        {
                                            foreach (IConnectableObject orSigTgt in (orSig as IConnectableObject).GetTargetObjects())
                                            {
                                                if (orSigTgt is IChannel)
                                                {
                                                    src = (orSigTgt as IChannel).GetTypeDescriptor().InternalTypeName;
                                                    if (!src.Contains("LED"))
                                                    {
                                                        // The sixth character of the channel type name must
                                                        // be a digit from 1 to 6. For example, digit 3 sets
                                                        // index 6 - 3 = 3, giving "000100" when nothing else
                                                        // is set. A non-digit makes Convert.ToInt32 throw.
                                                        channelNo = Convert.ToInt32((src.Substring(5, 1)));
                                                        boConnAssociated[6 - channelNo] = "1";
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (tgtObj is IChannel)
                                {
                                    // Reached only for targets that are not signals. A channel
                                    // wired straight from the output sets its bit the same way as
                                    // one reached through an OR.
                                    src = (tgtObj as IChannel).GetTypeDescriptor().InternalTypeName;
                                    if (!src.Contains("LED"))
                                    {
                                        channelNo = Convert.ToInt32((src.Substring(5, 1)));
                                        boConnAssociated[6 - channelNo] = "1";
                                    }

                                }
                            }
                            // Concatenates in index order, so the leftmost character is the
                            // highest channel number.
                            for (int index = 0; index < 6; index++)
                            {
                                writeString += boConnAssociated[index];
                            }

                            // Dictionary.Add throws if two listed signals share the same
                            // BOfuncsList value, or if a signal type name occurs in more than one
                            // block.
                            uiConnList.Add(BOfuncsList[sig.GetTypeDescriptor().InternalTypeName], writeString);
                        }
                        else
                        {
                            // An unconnected signal still gets an entry, with every bit clear.
                            uiConnList.Add(BOfuncsList[sig.GetTypeDescriptor().InternalTypeName], "000000");

                        }
                    }
                }
            }
            return uiConnList;
        }

        /// <summary>
        /// Works in two passes. The first records, for each input channel of the LED module, the
        /// names of the signals or channels feeding it, looking through an OR block to that block's
        /// own inputs. The second marks, for every LED-listed output signal in newFBs, the LED
        /// channels that name it as a source, as a five-character 0/1 string keyed by the
        /// LEDfuncsList value.
        /// </summary>
        private Dictionary<string, string> BuildLEDforWrite(IPCMNavigatorStructureObject nso, IIED currentIED, Dictionary<string, IFunctionBlock> newFBs)
        {
            // Rebuilt on each call and filled by SMTXmlHandling below, like BOfuncsList in the BO
            // builder.
            LEDfuncsList = new Dictionary<string, string>();
            Dictionary<string, string> uiConnList = new Dictionary<string, string>();
            // Maps an LED channel type name to every source name that reaches it; a source feeding
            // several LEDs appears in several lists.
            Dictionary<string, List<string>> uiConnListDic = new Dictionary<string, List<string>>();
            string src = string.Empty;
            int channelNo = 0;
            string[] ledConnAssociated;
            string writeString;
            try
            {
                SMTXmlHandling(nso, ref LEDfuncsList, "LED");
                // Only the first hardware module with this internal type name has its input
                // channels read.
                IHardwareModule hw = currentIED.Housing.HardwareModules.FirstOrDefault(hwMod => hwMod.GetTypeDescriptor().InternalTypeName.Equals("LD0.LEDGGIO1"));
                // In case of 615 we will not have any LED, hence this check is required.
                if (hw == null)
                {
                    return uiConnList;
                }
                foreach (IChannel chn in hw.GetChannels(Direction.IN))
                {
                    IConnectableObject connObj = (chn as IConnectableObject);
                    if (connObj.IsConnected())
                    {
                        // Only the first source of a connected channel is examined; any further
                        // sources of that channel are not recorded.
                        IConnectableObject connObjSource = connObj.GetSourceObjects()[0];
                        if (connObjSource is ISignal)
                        {

                            ISignal tgtSig = connObjSource as ISignal;
                            // Unlike the BO builder, this test uses the block's type descriptor
                            // internal name rather than its Name.
                            if (tgtSig.FBlock.GetTypeDescriptor().InternalTypeName.Equals("OR"))
                            {

                                // Only connected inputs of the OR are walked. Each of their
                                // sources, whether signal or channel, is listed against this LED
                                // channel.
                                foreach (ISignal orSig in tgtSig.FBlock.GetSignals(Direction.IN))
                                {
                                    if ((orSig as IConnectableObject).IsConnected())
                                    {

                                        foreach (IConnectableObject orSigTgt in (orSig as IConnectableObject).GetSourceObjects())
                                        {
                                            if (orSigTgt is ISignal)
                                            {
                                                src = (orSigTgt as ISignal).GetTypeDescriptor().InternalTypeName;

                                                if (!uiConnListDic.ContainsKey(chn.GetTypeDescriptor().InternalTypeName))
                                                {
                                                    uiConnListDic.Add(chn.GetTypeDescriptor().InternalTypeName, new List<string>());
                                                }
                                                uiConnListDic[chn.GetTypeDescriptor().InternalTypeName].Add(src);
                                            }
                                            else if (orSigTgt is IChannel)
                                            {
                                                src = (orSigTgt as IChannel).GetTypeDescriptor().InternalTypeName;
                                                if (!uiConnListDic.ContainsKey(chn.GetTypeDescriptor().InternalTypeName))
                                                {
                                                    uiConnListDic.Add(chn.GetTypeDescriptor().InternalTypeName, new List<string>());
                                                }
                                                uiConnListDic[chn.GetTypeDescriptor().InternalTypeName].Add(src);
                                            }                                            
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A signal from any block other than an OR is listed as it stands.
                                src = (connObjSource as ISignal).GetTypeDescriptor().InternalTypeName;
                                if (!uiConnListDic.ContainsKey(chn.GetTypeDescriptor().InternalTypeName))
                                {
                                    uiConnListDic.Add(chn.GetTypeDescriptor().InternalTypeName, new List<string>());
                                }
                                uiConnListDic[chn.GetTypeDescriptor().InternalTypeName].Add(src);
                            }
                        }
                        else if (connObjSource is IChannel)
                        {
                            src = (connObjSource as IChannel).GetTypeDescriptor().InternalTypeName;
                            if (!uiConnListDic.ContainsKey(chn.GetTypeDescriptor().InternalTypeName))
                            {
                                uiConnListDic.Add(chn.GetTypeDescriptor().InternalTypeName, new List<string>());
                            }
                            uiConnListDic[chn.GetTypeDescriptor().InternalTypeName].Add(src);
                        }
                    }
                }
                // Second pass. Every signal found in LEDfuncsList gets an entry even if no LED
                // uses it, in which case its string is "00000".
                foreach (string key in newFBs.Keys)
                {
                    foreach (ISignal sig in newFBs[key].GetSignals(Direction.OUT))
                    {
                        if (LEDfuncsList.ContainsKey(sig.GetTypeDescriptor().InternalTypeName))
                        {
                            List<string> chList = new List<string>();
                            foreach (KeyValuePair<string, List<string>> kvp in uiConnListDic)
                            {
                                // Matching is by internal type name, and each LED channel is added
                                // at most once per signal however many times the name appears in
                                // its list.
                                if (kvp.Value.Contains(sig.GetTypeDescriptor().InternalTypeName))
                                {
                                    chList.Add(kvp.Key);
                                }
                            }
                            writeString = string.Empty;
                            ledConnAssociated = new string[] { "0", "0", "0", "0", "0"};
                            if (chList.Count > 0)
                            {
                                foreach (string chnIndex in chList)
                                {
                                    // The ninth character of the LED channel name must be a digit
                                    // from 1 to 5. For example, LED channels with digits 1 and 4
                                    // set indices 4 and 1, giving "01001".
                                    channelNo = Convert.ToInt32((chnIndex.Substring(8, 1)));
                                    ledConnAssociated[5 - channelNo] = "1";
                                }

                            }
                            for (int index = 0; index < 5; index++)
                            {
                                writeString += ledConnAssociated[index];
                            }

                            // A duplicate LEDfuncsList value makes Add throw, and the catch below
                            // turns that into an error message.
                            uiConnList.Add(LEDfuncsList[sig.GetTypeDescriptor().InternalTypeName], writeString);

                        }
                    }

                }
            }
            catch (Exception e)
            {
                // Any failure is reported, and the method then returns whatever entries were added
                // before it, possibly none.
                new PCMToolMessage("Could not build LED Connections " + e.ToString(), Category.Error, "CougerConnPack", nso.Caption, this);
            }

            return uiConnList;
        }

        /// <summary>
        /// Each call builds a new list, so a caller may change the result without affecting later
        /// calls.
        /// </summary>
        public static List<string> GetParametersBlockingLogic()
        {
            List<string> specificAttributeNames = new List<string>
            {
                "0,0,40044,0,0,1,40044,1,40044",
                "0,0,44888,0,0,1,44888,1,44888",
                "0,0,44889,0,0,1,44889,1,44889",
                "0,0,44890,0,0,1,44890,1,44890",
                "0,0,44891,0,0,1,44891,1,44891",
                "0,0,44892,0,0,1,44892,1,44892",
                "0,0,44893,0,0,1,44893,1,44893",
                "0,0,44894,0,0,1,44894,1,44894",
                "0,0,44895,0,0,1,44895,1,44895",
                "0,0,44896,0,0,1,44896,1,44896",
                "0,0,44897,0,0,1,44897,1,44897",
                "0,0,44898,0,0,1,44898,1,44898",
                "0,0,44899,0,0,1,44899,1,44899",
                "0,0,44900,0,0,1,44900,1,44900",
                "0,0,44901,0,0,1,44901,1,44901"
            };
            return specificAttributeNames;
        }

        /// <summary>
        /// Order matters here. ValidateTripvalue reads element 0 as the upper limit and element 1
        /// as the value that must not exceed it.
        /// </summary>
        public static List<string> GetActiveSGOneAttributeName()
        {
            List<string> specificAttributeNames = new List<string>
            {
                "0,0,44130,0,0,1,44130,1,44130",
                "0,0,44131,0,0,1,44131,1,44131"
            };
            return specificAttributeNames;
        }

        /// <summary>
        /// Same layout as the setting group one pair: element 0 is the limit and element 1 is the
        /// checked value.
        /// </summary>
        public static List<string> GetActiveSGTwoAttributeName()
        {
            List<string> specificAttributeNames = new List<string>
            {
                "0,0,47970,0,0,1,47970,1,47970",
                "0,0,47971,0,0,1,47971,1,47971"
            };
            return specificAttributeNames;
        }

        /// <summary>
        /// When an edited id belongs to one of the two setting group pairs, that pair becomes the
        /// one compared. Both of its edited values are read as integers after each id, and the
        /// method fails as soon as the checked value exceeds the limit. An empty editedValues list
        /// returns true without reading anything.
        /// </summary>
        public static bool ValidateTripvalue(IPCMNavigatorStructureObject nso, List<string> editedValues, ref string settingGropuInfo)
        {
            IParameterDataServer _parameterDataServer = null;
            string triggerParamId = string.Empty;
            string triggerValueParamId = string.Empty;
            try
            {
                IPCMTool pcmTool = nso.Kernel.GetServiceTool("ParameterDataServer");
                if (pcmTool != null)
                {
                    _parameterDataServer = (IParameterDataServer)pcmTool;
                }
                foreach (string item in editedValues)
                {
                    if (GetActiveSGOneAttributeName().Contains(item))
                    {
                        // Written only when an id matches, so a true result can leave the caller's
                        // value unchanged.
                        settingGropuInfo = "Setting Group 1";
                        triggerParamId = ConPackUtilities.GetActiveSGOneAttributeName().ElementAt(0);
                        triggerValueParamId = ConPackUtilities.GetActiveSGOneAttributeName().ElementAt(1);
                    }
                    if (GetActiveSGTwoAttributeName().Contains(item))
                    {
                        settingGropuInfo = "Setting Group 2";
                        triggerParamId = ConPackUtilities.GetActiveSGTwoAttributeName().ElementAt(0);
                        triggerValueParamId = ConPackUtilities.GetActiveSGTwoAttributeName().ElementAt(1);
                    }
                    // For example, a limit of 100 with a checked value of 150 returns false with
                    // the group label set. A limit of 100 with a checked value of 100 passes,
                    // because equality is allowed.
                    int inSit = Convert.ToInt32(_parameterDataServer.GetEditedParameter(GetParentIEDNso(nso), triggerParamId, true).GetValue());
                    int opTime = Convert.ToInt32(_parameterDataServer.GetEditedParameter(GetParentIEDNso(nso), triggerValueParamId, true).GetValue());

                    if (opTime > inSit)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception thrown in the loop ends in false, after the localized
                // "InhibitValueError" text is logged with the exception.
                new PCMToolMessage(localizationResourceManager.GetString("InhibitValueError") + e, Category.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes only when the current setting group value is not greater than the edited number
        /// of setting groups; for example, 3 against 2 fails and 2 against 2 passes. There is no
        /// try block, so lookup or conversion errors reach the caller.
        /// </summary>
        public static bool ValidateNoOfSG(IPCMNavigatorStructureObject nso, string CurrentSGvalueID)
        {
            // Fixed parameter id of the setting group count, used as the upper bound.
            string noOfSG = "0,0,44118,0,0,1,44118,1,44118";
            IParameterDataServer _parameterDataServer = null;
            IPCMTool pcmTool = nso.Kernel.GetServiceTool("ParameterDataServer");
            if (pcmTool != null)
            {
                _parameterDataServer = (IParameterDataServer)pcmTool;
            }
           
            int totalSG = Convert.ToInt32(_parameterDataServer.GetEditedParameter(GetParentIEDNso(nso), noOfSG, true).GetValue());
            int currentSG = Convert.ToInt32(_parameterDataServer.GetEditedParameter(GetParentIEDNso(nso), CurrentSGvalueID, true).GetValue());
            if (currentSG > totalSG)
            {
                return false;
            }
            return true;
        }

        /// Name = "Validate Blocking Logic",
        /// Description = "Validates wether blocking gates connected to Activesetting group",
        public static bool ValidateBlockingLogic(IPCMNavigatorStructureObject nso, out List<string> blockGate, List<string> changedParam)
        {
            // Each changed parameter's edited value is looked up among the numbers in
            // gateTechKeyVal. A selected gate whose input signals all return null from
            // GetSourceObjects is reported in blockGate without its "LD0." prefix, and any report
            // makes the result false.
            IPCMConfigurationDataServer pcmCDS = (IPCMConfigurationDataServer)nso.Kernel.GetServiceTool("ConfigurationDataServer");
            IIED currentIED = pcmCDS.GetRootIEDObject(nso);
            // GetFBsFromApplication is an instance method, so an instance is created here; the
            // method fills funcBlockList from every application of the root IED.
            ConPackUtilities PCMUtil = new ConPackUtilities();
            // To indentify the gates which blocking setting group changes ..
            string val = "";
            string gateName = "";
            Dictionary<string, IFunctionBlock> funcBlockList = new Dictionary<string, IFunctionBlock>();
            blockGate = new List<string>();
            // Technical key , Value for  ActiveSetting Group parameter
            Dictionary<string, int> gateTechKeyVal = new Dictionary<string, int>()
            { {"LD0.OR1" , 2},
              {"LD0.OR2" , 3},
              {"LD0.AND1" , 4},
              {"LD0.AND2" , 5},
              {"LD0.AND3" , 6},
              {"LD0.NOT1" , 7},
              {"LD0.NOT2" , 8},
              {"LD0.NOT3" , 9},
              {"LD0.NOT4" , 10},
              {"LD0.TON1" , 11},
              {"LD0.TON2" , 12},
              {"LD0.TON3" , 13},
              {"LD0.TON4" , 14},
              {"LD0.TOFF1" , 15},
              {"LD0.TOFF2" , 16}
            };

            IParameterDataServer _parameterDataServer = null;
            // If the tool is absent, the server stays null and the first lookup inside the try
            // throws, so the method returns false.
            IPCMTool pcmTool = nso.Kernel.GetServiceTool("ParameterDataServer");
            if (pcmTool != null)
            {
                _parameterDataServer = (IParameterDataServer)pcmTool;
            }

            // Runs outside the try, so a failure while collecting function blocks propagates to
            // the caller.
            foreach (IApplication app in currentIED.Applications)
            {
                PCMUtil.GetFBsFromApplication(app, ref funcBlockList);
            }
            try
            {
                foreach (string item in changedParam)
                {
                    IEditedParameter editedParam = _parameterDataServer.GetEditedParameter(ConPackUtilities.GetParentIEDNso(nso), item, true);

                    // The value is compared as text. An edited value of 4 selects "LD0.AND1",
                    // while a value that matches no number in the table adds nothing.
                    val = editedParam.GetValue().ToString();
                    if (val != null)
                    {
                        foreach (KeyValuePair<string, int> keyValuePair in gateTechKeyVal)
                        {
                            if (keyValuePair.Value.ToString() == val)
                            {
                                gateName = keyValuePair.Key;
                                if (funcBlockList.ContainsKey(gateName))
                                {
                                    ISignal[] lstTges = funcBlockList[gateName].GetSignals(Direction.IN);
                                    // A gate with at least one input whose source list is not null
                                    // counts as wired, and the search for this parameter stops.
                                    // Because each number maps to one gate, breaking or continuing
                                    // gives the same result.
                                    if (lstTges.Any(x => (x as IConnectableObject).GetSourceObjects() != null))
                                    {
                                        break;
                                    }
                                    // Substring(4) drops the "LD0." prefix, so "LD0.AND1" is
                                    // reported as "AND1".
                                    blockGate.Add(gateName.Substring(4));
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On error the result is false, and blockGate may still hold gates found before
                // the failure, not yet de-duplicated.
                new PCMToolMessage("Error in validating the blocking logic. " + e, Category.Error);
                return false;
            }
            if (blockGate.Count > 0)
            {
                // Two changed parameters selecting the same unwired gate would otherwise list it
                // twice.
                blockGate = blockGate.Distinct().ToList();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fails when a binary input channel of the LD0.AIBIGGIO1 module, other than those whose
        /// name contains "CH1", reaches more than one signal outside the exempt logic-gate blocks.
        /// In that case it also shows an error box; otherwise it returns true.
        /// </summary>
        public static bool ValidateBIConfiguration(IPCMNavigatorStructureObject nso)
        {

            IPCMConfigurationDataServer pcmCDS = (IPCMConfigurationDataServer)nso.Kernel.GetServiceTool("ConfigurationDataServer");
            IIED currentIED = pcmCDS.GetRootIEDObject(nso);
            IHardwareModule[] hardwareModules = currentIED.Housing.HardwareModules;

            Dictionary<string, IConnectableObject> uiConnListChannel = new Dictionary<string, IConnectableObject>();
            Dictionary<string, string> signalNameList = new Dictionary<string, string>();
            string sourceName = string.Empty;
            string sigName = string.Empty;
            // Function block names exempt from the check; signals inside these blocks may share a
            // channel with other signals.
            List<string> lstOfAttributes = new List<string>() { "AND1", "AND2", "AND3", "OR1", "OR2", "NOT1", "NOT2", "NOT3", "NOT4", "TON1", "TON2", "TON3", "TON4", "TOFF1", "TOFF2" };

            foreach (IHardwareModule hw in hardwareModules)
            {
                if (hw.GetTypeDescriptor().InternalTypeName.Equals("LD0.AIBIGGIO1"))
                {
                    foreach (IChannel iChn in hw.GetChannels(Direction.OUT))
                    {
                        // The first channel with a given type name is kept, and later ones with
                        // the same name are ignored.
                        if (!uiConnListChannel.ContainsKey(iChn.GetTypeDescriptor().InternalTypeName))
                        {
                            uiConnListChannel.Add(iChn.GetTypeDescriptor().InternalTypeName, iChn as IConnectableObject);
                        }
                    }
                }
            }

            foreach (string key in uiConnListChannel.Keys)
            {
                // Channels whose type name contains "CH1" are skipped, as are channels whose
                // target list is null.
                if (!(uiConnListChannel[key] as IChannel).GetTypeDescriptor().InternalTypeName.Contains("CH1") && uiConnListChannel[key].GetTargetObjects() != null)
                {
                    foreach (IConnectableObject targetObj in uiConnListChannel[key].GetTargetObjects())
                    {
                        ISignal targetSig = targetObj as ISignal;
                        if (targetSig == null)
                        {
                            continue;
                        }
                        // The map is keyed by target signal name, so a signal fed by several
                        // channels is recorded only against the first one processed.
                        sourceName = targetSig.GetTypeDescriptor().InternalTypeName;
                        string targetName = (targetSig.FBlock as ICDSObject).Name;
                        if (!signalNameList.ContainsKey(sourceName))
                        {
                            // For a signal inside an OR block, the check moves on to the targets
                            // of that OR signal. The channel is recorded if any of those targets
                            // belongs to a block outside the exempt list.
                            if (targetName.Equals("OR"))
                            {
                                if (targetObj.GetTargetObjects() != null)
                                {
                                    foreach (IConnectableObject targetOredObj in targetObj.GetTargetObjects())
                                    {
                                        ISignal targetSigOred = targetOredObj as ISignal;
                                        sigName = (targetSigOred.FBlock as ICDSObject).Name.ToString();
                                        if (!lstOfAttributes.Any(attribute => attribute.Equals(sigName)) && !signalNameList.ContainsKey(sourceName))
                                        {
                                            signalNameList.Add(sourceName, (uiConnListChannel[key] as IChannel).GetTypeDescriptor().Name);
                                        }
                                    }
                                }

                            }
                            else
                            {
                                sigName = targetName.ToString();

                                if (!lstOfAttributes.Any(attribute => attribute.Equals(sigName)))
                                {
                                    signalNameList.Add(sourceName, (uiConnListChannel[key] as IChannel).GetTypeDescriptor().Name);
                                }
                            }
                        }
                    }
                }
            }

            // Values are channel descriptor names, so more entries than distinct values means one
            // channel reaches two or more signals. For example, a channel feeding two non-exempt
            // signals gives two entries but only one distinct value, so the check fails.
            if (signalNameList.Count > signalNameList.Values.Distinct().Count())
            {
                // IsLogicGateSupported only chooses the wording of the message; both branches show
                // an error and return false.
                bool logicSupporting = IsLogicGateSupported(nso);
                if (logicSupporting)
                {
                    MessageBox.Show("Binary Input channels 2, 3 and 4 cannot be mapped to more than" +
                   " one signal except logic gates \n\r Please remove the multiple" +
                   " mappings in Signal Matrix Tool.", "CRW", 
                   MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Binary Input channels 2, 3 and 4 cannot be mapped to more than" +
                    " one signal \n\r Please remove the multiple" +
                    " mappings in Signal Matrix Tool.", "CRW", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
            return true;
        }

    }
}
