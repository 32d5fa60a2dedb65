/*
 * Turns connected output channels of hardware modules into ExtRefObject pairs, each linking a
 * source ExtRefSignal named by the channel's type to a destination named by the connected signal
 * or channel, and reads type-data XML for conversion-function and GOOSE-receive block type names.
 * GetConversionFunctions supplies the names that GetExtRefsWithLogicsFromHWs matches against a
 * target's function block name to pick that name as the logic tag. Both builders take the SCL
 * technical key from the structure object, defaulting to "Tiger", and keep a source-to-target path
 * map so each pair is added once. Resolve_ConversionFunctionTarget follows chained function blocks
 * to a dotted signal name, and AddClientReferencesToFile loads, updates and saves a file.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public partial class ConPackUtilities : IDisposable
    {
        /// <summary>
        /// Gets the ext refs from HWs.
        /// </summary>
        /// <param name="newHWs">The new HWs.</param>
        /// <param name="nso">The nso.</param>
        /// <param name="conversionFunctions">The conversion functions.</param>
        /// <returns></returns>
        private List<ExtRefObject> GetExtRefsFromHWs(Dictionary<string, IHardwareModule> newHWs, IPCMNavigatorStructureObject nso, List<string> conversionFunctions)
        {
            // Result list, holding one entry per distinct pair of channel type name and target
            // type name across all modules, in the order the pairs are first met.
            List<ExtRefObject> extRefs = new List<ExtRefObject>();

            string signalpath = "";
            List<IConnectableObject> targetSignals = new List<IConnectableObject>();
            ExtRefSignal src = null;
            ExtRefSignal dst = null;
            string logic = "OR";
            bool not = false;
            string changeType = "Dynamic";
            List<ISignal> connectedSignals = new List<ISignal>();
            // Maps each source path already emitted to the target paths it has been paired with;
            // e.g. two channels sharing the type name "X" and both wired to "Y" yield a single
            // ExtRefObject.
            Dictionary<string, List<string>> refDataNew = new Dictionary<string, List<string>>();
            Dictionary<IConnectableObject, List<string>> refTarget = new Dictionary<IConnectableObject, List<string>>();

            char[] splitter = { '.' };
            string sclTechnicalKey = "Tiger";

            // The property is optional; without it the key stays "Tiger".
            if (nso.Dso.HasProperty("SCLTechnicalKey"))
            {
                sclTechnicalKey = nso.Dso.GetPropertyValue("SCLTechnicalKey").ToString();
            }

            foreach (IHardwareModule hw in newHWs.Values)
            {
                // Only output channels that report a connection and a non-null target array are
                // used; each target object gives one candidate pair.
                foreach (IChannel ch in hw.GetChannels(Direction.Output))
                {
                    if (ch.IsConnected() && ch.GetTargetObjects() != null)
                    {
                        foreach (IConnectableObject t in ch.GetTargetObjects())
                        {
                            // Per-target state is reset here so the logic tag and negation of one
                            // target never carry into the next.
                            signalpath = "";
                            src = null;
                            targetSignals = new List<IConnectableObject> { t };
                            not = false;
                            refTarget.Clear();
                            logic = "OR";
                            // The source path is the channel's internal type name, the same for
                            // every target of this channel.
                            signalpath = ch.GetTypeDescriptor().InternalTypeName;
                            // The target kind is decided by the runtime class name compared
                            // without case; anything not named "Signal" is handled as a channel
                            // further down.
                            if (String.Compare(t.GetType().Name, "Signal", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                // The signal's function block logic type picks the tag: None keeps
                                // "OR", Not keeps "OR" but marks it negated, and any other type
                                // uses its enum name upper-cased, e.g. And gives "AND".
                                if ((((ISignal)t).FBlock.GetTypeDescriptor().LogicType != LogicType.None))
                                {
                                    if (((ISignal)t).FBlock.GetTypeDescriptor().LogicType == LogicType.Not)
                                    {
                                        not = !not;
                                    }
                                    else
                                    {
                                        logic = ((ISignal)t).FBlock.GetTypeDescriptor().LogicType.ToString().ToUpperInvariant();
                                    }
                                }
                                connectedSignals.Clear();

                                // Adds a leading "!" when negated and removes one otherwise, so a
                                // Not block yields "!OR".
                                if (not == true && !logic.StartsWith("!"))
                                    logic = "!" + logic;
                                else if (not == false && logic.StartsWith("!"))
                                    logic = logic.Substring(1);
                            }
                            string[] sigPath = signalpath.Split(splitter);


                            // targetSignals holds only the current target, so this loop runs once
                            // per target.
                            foreach (IConnectableObject target in targetSignals)
                            {
                                string toPath = "";
                                string toLogic = logic;
                                changeType = "Dynamic";
                                // Signal targets use the signal's own type name, and a hidden
                                // signal marks the pair "Static" instead of "Dynamic"; channel
                                // targets always stay "Dynamic".
                                if (String.Compare(target.GetType().Name, "Signal", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    toPath = ((ISignal)target).GetTypeDescriptor().InternalTypeName;
                                    if (((ISignal)target).GetTypeDescriptor().Visibility == PCMDataVisibility.Hidden)
                                    {
                                        changeType = "Static";
                                    }


                                }
                                else
                                {
                                    toPath = ((IChannel)target).GetTypeDescriptor().InternalTypeName;
                                }

                                if (refTarget.ContainsKey(target))
                                {
                                    toLogic = refTarget[target][0];
                                    if (refTarget[target].Count > 1)
                                        refTarget[target].Remove(toLogic);
                                }

                                // Both ends share one comma-separated layout: fixed leading
                                // fields, then the path, the upper-cased logic tag and the change
                                // type, handed to ExtRefSignal together with the technical key.
                                src = new ExtRefSignal("FF-FF-FF-FF-FF-FF,0,0," + signalpath + ",A,0," + logic.ToUpperInvariant() + "," + changeType, sclTechnicalKey);
                                dst = null;
                                dst = new ExtRefSignal("FF-FF-FF-FF-FF-FF,0,0," + toPath + ",A,0," + logic.ToUpperInvariant() + "," + changeType, sclTechnicalKey);
                                ExtRefObject extref = new ExtRefObject(src, dst);

                                // The first pair for a source path creates its entry; later pairs
                                // are added only when their target path is not yet listed under
                                // that source.
                                if (!refDataNew.ContainsKey(signalpath))
                                {
                                    extRefs.Add(extref);
                                    refDataNew.Add(signalpath, new List<string>());
                                    refDataNew[signalpath].Add(toPath);
                                }
                                else if (!refDataNew[signalpath].Contains(toPath))
                                {
                                    extRefs.Add(extref);
                                    refDataNew[signalpath].Add(toPath);
                                }
                            }
                        }
                    }
                }

            }

            // Empty when no module has a connected output channel.
            return extRefs;
        }

        /// <summary>
        /// Gets the ext refs from Hardwares and Functions which have logic.
        /// </summary>
        /// <param name="newHWs">The new hw's.</param>
        /// <param name="nso">The nso.</param>
        /// <returns></returns>
        private List<ExtRefObject> GetExtRefsWithLogicsFromHWs(Dictionary<string, IHardwareModule> newHWs, IPCMNavigatorStructureObject nso, List<string> conversionFunctions)
        {
            // Same pairing and de-duplication as GetExtRefsFromHWs, but the destination path may
            // be qualified with its function block, the tag may come from the conversion-function
            // list, and both ends carry an execution order.
            List<ExtRefObject> extRefs = new List<ExtRefObject>();

            string signalpath = string.Empty;
            string targetPath = string.Empty;
            List<string> secondPath = new List<string>();
            int instNumber = 0;
            ExtRefSignal src = null;
            ExtRefSignal dst = null;
            string logic = "OR";
            Dictionary<string, List<string>> refDataNew = new Dictionary<string, List<string>>();
            string[] iecSignalName;
            char[] splitter = { '.' };
            string sclTechnicalKey = "Tiger";

            if (nso.Dso.HasProperty("SCLTechnicalKey"))
            {
                sclTechnicalKey = nso.Dso.GetPropertyValue("SCLTechnicalKey").ToString();
            }

            foreach (IHardwareModule hw in newHWs.Values)
            {
                bool isACTAvaliabe = IsACTAvailable(nso);
                foreach (IChannel ch in hw.GetChannels(Direction.Output))
                {
                    if (ch.IsConnected() && ch.GetTargetObjects() != null)
                    {
                        // Requires the module's function type to have at least one creation rule
                        // with at least one PID instance; indexing [0] throws otherwise.
                        instNumber = hw.GetTypeDescriptor().FunctionType.GetCreationRules()[0].GetPIDInstanceList()[0].InstanceNumber;

                        foreach (IConnectableObject t in ch.GetTargetObjects())
                        {
                            // Stays 0 for channel targets, so their pairs get order 0 on both
                            // ends.
                            int executionOrder = 0;
                            signalpath = string.Empty;
                            src = null;
                            logic = "OR";
                            signalpath = ch.GetTypeDescriptor().InternalTypeName;
                            if (String.Compare(t.GetType().Name, "Signal", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                // Matches the function block's name against the type names that
                                // GetConversionFunctions returns.
                                bool isFBAvailalbe = conversionFunctions.Contains(((ISignal)t).FBlock.Name);
                                targetPath = ((ISignal)t).GetTypeDescriptor().InternalTypeName;
                                // Splitting on '.' counts the name's parts; names with fewer than
                                // four parts are candidates for a logic tag.
                                iecSignalName = targetPath.Split(splitter);
                                executionOrder = ((ISignal)t).FBlock.ExecutionOrder;
                                int cycleTimeMS = (int)((ISignal)t).FBlock.POU.Task.CycleTimeMs;
                                // A tag is taken when the name has fewer than four parts and the
                                // block has a logic type, or whenever the block is a listed
                                // conversion function, in which case the block's name replaces the
                                // logic type name.
                                if ((iecSignalName.Length < 4 && ((ISignal)t).FBlock.GetTypeDescriptor().LogicType != LogicType.None) || isFBAvailalbe)
                                {
                                    logic = ((ISignal)t).FBlock.GetTypeDescriptor().LogicType.ToString().ToUpperInvariant();
                                    if (isFBAvailalbe)
                                    {
                                        logic = ((ISignal)t).FBlock.Name;
                                    }
                                    // Rebuilds the destination as block type, block instance
                                    // number and signal type joined by dots, e.g. block type
                                    // "AND", instance 2 and signal "IN1" give "AND.2.IN1".
                                    targetPath = ((ISignal)t).FBlock.GetTypeDescriptor().InternalTypeName + "." + ((ISignal)t).FBlock.InstanceNumber + "." + ((ISignal)t).GetTypeDescriptor().InternalTypeName;

                                    // A signal whose comment is "!" negates the tag, giving e.g.
                                    // "!AND".
                                    if (String.Compare(((ISignal)t).Comment, "!", StringComparison.InvariantCultureIgnoreCase) == 0)
                                        logic = "!" + logic;
                                }
                                else if (!targetPath.Contains("."))
                                {
                                    targetPath = ((ISignal)t).FBlock.GetTypeDescriptor().InternalTypeName + "." + ((ISignal)t).FBlock.InstanceNumber + "." + ((ISignal)t).GetTypeDescriptor().InternalTypeName;
                                }

                                instNumber = ((ISignal)t).FBlock.InstanceNumber;
                            }
                            else // For Channel object
                            {
                                targetPath = ((IChannel)t).GetTypeDescriptor().InternalTypeName;
                                instNumber = ((IChannel)t).HWModule.GetTypeDescriptor().FunctionType.GetCreationRules()[0].GetPIDInstanceList()[0].InstanceNumber;
                            }
                            iecSignalName = signalpath.Split(splitter);
                            src = new ExtRefSignal("FF-FF-FF-FF-FF-FF,0,0," + signalpath + ",A,0," + logic.ToUpperInvariant() + ",Dynamic", sclTechnicalKey);
                            // The source is ordered one step before the block it feeds, clamped at
                            // zero: execution order 5 gives source 4 and destination 5, order 0
                            // gives 0 and 0.
                            src.ExecutionOrder = Math.Max(0, executionOrder - 1);

                            dst = null;
                            dst = new ExtRefSignal("FF-FF-FF-FF-FF-FF,0,0," + targetPath + ",A,0," + logic.ToUpperInvariant() + ",Dynamic", sclTechnicalKey);
                            dst.ExecutionOrder = executionOrder;
                            ExtRefObject extref = new ExtRefObject(src, dst);
                            // De-duplication uses the qualified target path, so different inputs
                            // or instances of the same block type count as different targets.
                            if (!refDataNew.ContainsKey(signalpath))
                            {
                                extRefs.Add(extref);
                                refDataNew.Add(signalpath, new List<string>());
                                refDataNew[signalpath].Add(targetPath);
                            }
                            else if (!refDataNew[signalpath].Contains(targetPath))
                            {
                                extRefs.Add(extref);
                                refDataNew[signalpath].Add(targetPath);
                            }
                        }
                    }
                }

            }

            return extRefs;
        }

        /// <summary>
        /// Gets the conversion functions.
        /// </summary>
        /// <param name="typeDataFile">The type data file.</param>
        /// <returns></returns>
        public List<string> GetConversionFunctions(string typeDataFile)
        {
            // Loads the whole file; a missing or malformed file makes Load throw, and nothing in
            // this method catches it.
            XmlDocument tdDoc = new XmlDocument();
            tdDoc.Load(typeDataFile);
            List<string> conversionFunctions = GetConversionFunctions(ref tdDoc);
            tdDoc = null;
            return conversionFunctions;
        }

        public List<string> GetConversionFunctions(ref XmlDocument xdoc)
        {
            List<string> conversionFunctions = new List<string>();

            // Each element child of a Private element whose type is "tACT" is a candidate function
            // type, named by its Name attribute.
            string xpath = "//Private[@type = 'tACT']/*";
            XmlNodeList nodelist = XMLHandler.GetXPathNodes(xdoc, xpath);
            string typeName = "";
            foreach (XmlNode vnode in nodelist)
            {
                if (vnode.Attributes["Name"] != null)
                {
                    typeName = vnode.Attributes["Name"].Value;
                    foreach (XmlNode fvnode in vnode.ChildNodes)
                    {
                        // A type is listed once, only if at least one of its element children has
                        // view="ACT", and the logic types NOT, OR, OR6, AND, AND6, DELAY and XOR
                        // are never listed.
                        if ((fvnode.NodeType == XmlNodeType.Element) && (fvnode.Attributes["view"] != null)
                                && (fvnode.Attributes["view"].Value == "ACT") && (conversionFunctions.Contains(typeName) == false) &&
                                        typeName != "NOT" && typeName != "OR" && typeName != "OR6" && typeName != "AND" && typeName != "AND6" && typeName != "DELAY" && typeName != "XOR")
                        {
                            conversionFunctions.Add(typeName);
                        }
                    }
                }
            }

            return conversionFunctions;
        }

        /// <summary>
        /// Gets the goose receive blocks.
        /// </summary>
        /// <param name="typeDataFile">The type data file.</param>
        /// <returns></returns>
        public List<string> GetGooseReceiveBlocks(string typeDataFile)
        {
            List<string> gooseFBNames = new List<string>();
            XmlDocument tdDoc = new XmlDocument();
            // If loading or reading throws, the exception is dropped and the empty list created
            // above is returned.
            try
            {
                tdDoc.Load(typeDataFile);
                gooseFBNames = GetGooseReceiveBlocks(ref tdDoc);
            }
            catch { }
            finally
            {
                tdDoc = null;
            }
            return gooseFBNames;
        }

        public List<string> GetGooseReceiveBlocks(ref XmlDocument xdoc)
        {
            List<string> gooseFBNames = new List<string>();
            try
            {
                // Same selection as GetConversionFunctions, but matching view="GOOSE" and with no
                // excluded names.
                string xpath = "//Private[@type = 'tACT']/*";
                XmlNodeList nodelist = XMLHandler.GetXPathNodes(xdoc, xpath);
                string typeName = "";
                foreach (XmlNode vnode in nodelist)
                {
                    if (vnode.Attributes["Name"] != null)
                    {
                        typeName = vnode.Attributes["Name"].Value;
                        foreach (XmlNode fvnode in vnode.ChildNodes)
                        {
                            if ((fvnode.NodeType == XmlNodeType.Element) && (fvnode.Attributes["view"] != null)
                                    && (fvnode.Attributes["view"].Value == "GOOSE"))
                            {
                                gooseFBNames.Add(typeName);
                                // Stops at the first GOOSE child, so one type node adds its name
                                // at most once.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
            }
            // After an exception partway through, the names gathered before it are returned.
            return gooseFBNames;
        }

        /// <summary>
        /// Resolves the conversion function target
        /// </summary>
        /// <param name="signal">The signal.</param>
        /// <returns></returns>
        private string Resolve_ConversionFunctionTarget(IPCMNavigatorStructureObject nso, ISignal signal)
        {
            // Stays empty when no output signal of the block has a connected target.
            string target = "";

            // Check for out signals of the signal function
            //  If only one signal is defined as out then either the out signal is connected to another function block 
            //      or to IO
            foreach (ISignal outSignal in signal.FBlock.GetSignals(Direction.Output))
            {
                // Check connectivity of the out signal
                IConnectableObject[] connectedObjects = outSignal.GetTargetObjects();
                // Only the first connected object of the first output that has any is followed,
                // since both branches return.
                foreach (IConnectableObject connObject in connectedObjects)
                {
                    ISignal connSignal = (ISignal)connObject;
                    // With no dot the search recurses into the block owning the connected signal;
                    // e.g. a chain A to B to "X.Y.Z" resolves to "X.Y.Z".
                    string targetSignal = connSignal.GetTypeDescriptor().InternalTypeName;
                    // Check whether target is an IO object by looking for a . in the string
                    if (targetSignal.Contains(".") == false)
                    {
                        // Not an IO object, so follow the connected function block
                        target = Resolve_ConversionFunctionTarget(nso, connSignal);
                        return target;
                    }
                    else
                    {
                        target = targetSignal;
                        return target;
                    }

                }
            }

            return target;
        }

        /// <summary>
        /// Adds to file.
        /// </summary>
        /// <param name="tempFileLocation">The temp file location.</param>
        /// <param name="nso">The NSO.</param>
        public bool AddClientReferencesToFile(string tempFileLocation, IPCMNavigatorStructureObject nso)
        {
            try
            {
                // Loads the file, updates it in place through the XmlDocument overload, then saves
                // over the same path; a failure before Save leaves the file as it was.
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(tempFileLocation);
                AddClientReferencesToFile(ref xdoc, nso);
                xdoc.Save(tempFileLocation);
            }
            catch (Exception Ex)
            {
                // Reports the failure as an error tool message carrying the exception text, and
                // the caller gets false instead of an exception.
                new PCMToolMessage("Attaching Client references failed. " + Ex.Message, Category.Error);
                return false;
            }
            return true;

        }
    }
}
