/*
 * Maps SCL internal-address strings to signal and channel objects in an application's
 * configuration, and builds those strings back from the objects. SCLTypeData_2 loads a list of
 * conversion-function type names from the type-data XML when constructed, and uses it to decide
 * whether a signal takes an address. SCLTypeData_4 adds lookup of an object from an eight-field
 * comma-separated address. It also adds building that address from a four-field gooseInfo string.
 * Field 3 of the address carries the signal name written as "FBType.Instance.ISignalType", the
 * same form that lookup matches.
 */
using DRAVEVIO.PCM.PCMInterfaces.Connectivity;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.TSetup;
using System.Collections.Generic;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.COUGAR.SCLDispatcher
{
	public class SCLTypeData_2 : SCLTypeData, ISCLTypeData_v2
	{
		public SCLTypeData_2(IPCMNavigatorStructureObject nso, ref List<string> l_SclDispTempFolders, XmlDocument ad_doc_type_data)
			: 
			base(nso, ref l_SclDispTempFolders, ad_doc_type_data)
		{
			// Fills conversionFunctions from the type-data document; HasInternalAddress below
			// depends on this list being set.
			ConPackUtilities.ConPackUtilities util = new ConPackUtilities.ConPackUtilities();
			this.conversionFunctions = util.GetConversionFunctions(ref ad_doc_type_data);
			util = null;
		}

		/// <summary>
		/// Gives true only for a signal whose function block has logic type LogicTypeFB and whose
		/// own type name is not in conversionFunctions; a null signal, block or block descriptor
		/// gives false.
		/// </summary>
		public bool HasInternalAddress(ISignal signal)
		{
            if (signal == null || signal.FBlock == null || signal.FBlock.GetTypeDescriptor() == null)
                return false;

		    bool isConversionFunction = conversionFunctions.Contains(signal.GetTypeDescriptor().InternalTypeName);
		    if (signal.FBlock.GetTypeDescriptor().LogicType != DataTypes.LogicTypeFB || isConversionFunction)
					return false;

		    return true;
		}
	}

	public class SCLTypeData_4 : SCLTypeData_2, ISCLTypeData_v4
	{
		public SCLTypeData_4(IPCMNavigatorStructureObject nso, ref List<string> l_SclDispTempFolders, XmlDocument ad_doc_type_data) 
			: base(nso, ref l_SclDispTempFolders, ad_doc_type_data)
		{
		}

		/// <summary>
		/// Returns the first input signal or input channel whose name matches field 3 of IntAddr,
		/// or null when the field count is wrong or nothing matches.
		/// </summary>
		public IConnectableObject GetConnectableObject(IPCMNavigatorStructureObject nso, string IntAddr, IApplication application)
		{
			string[] numArray = IntAddr.Split(new char[] { ',' });
            
			string treeviewLName = string.Empty;
			string str3 = ".";
			
			// An upper bound of 7 means exactly eight comma-separated fields, the count
			// FetchInternalAddress produces.
			if (numArray.GetUpperBound(0) != 7)
			{
				DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage message = new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Invalid intAddr parameter (" + IntAddr + ") to GetSignal", Category.Exception);
				return null;
			}
			string signalName = numArray[3];
			string[] strArray2 = signalName.Split(str3.ToCharArray());
			// comparand keeps the first dot part, plus the second when there are at least three
			// parts: "AB.3.Ix" gives "AB.3", while "AB.Ix" gives "AB".
			string comparand = strArray2[0];
			if (strArray2.GetUpperBound(0) > 1)
			{
				comparand = comparand + str3 + strArray2[1];
			}

            foreach (ITask tasks in application.Tasks)
			{
			    foreach (IProgramOrganizationalUnit unit in tasks.POUs)
				{
                    // Units whose name equals POU_MAGIC_NUMBER are skipped, along with the
                    // hardware-module search nested in this loop.
                    if (unit.Name == POU_MAGIC_NUMBER)
                        continue;

                    foreach (IFunctionBlock block in unit.FunctionBlocks)
					{
					    // For block types without a dot, the expected name is built as type,
					    // instance number and "I"+signal type, and compared ignoring case; for
					    // example type "X", instance 2, signal "Y" matches "x.2.IY".
					    if (!block.GetTypeDescriptor().InternalTypeName.Contains("."))
						{
								treeviewLName = block.GetTypeDescriptor().InternalTypeName + str3 + block.InstanceNumber;
                            foreach (ISignal signal in block.GetSignals(Direction.SIGNAL_INPUT))
							{
								if (signalName.Equals(treeviewLName + str3 + "I" + signal.GetTypeDescriptor().InternalTypeName, System.StringComparison.InvariantCultureIgnoreCase))
								{
									return signal;
								}
							}
						}
						else
						{
						    // Block types containing a dot are matched by exact, case-sensitive
						    // equality of the signal type name alone.
						    foreach (ISignal signal2 in block.GetSignals(Direction.SIGNAL_INPUT))
						    {
						        if (signalName == signal2.GetTypeDescriptor().InternalTypeName)
						        {
						            return signal2;
						        }
						    }
						}
					}
				    
                    // Hardware modules are searched once per visited unit; a module qualifies when
                    // its type name equals comparand ignoring case, and then its input channels
                    // are matched exactly against signalName.
                    foreach (DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.IHardwareModule module in application.IED.Housing.HardwareModules)
					{
						if (string.Compare(module.GetTypeDescriptor().InternalTypeName, comparand, System.StringComparison.InvariantCultureIgnoreCase) == 0)
						{
                            foreach (IChannel channel in module.GetChannels(Direction.SIGNAL_INPUT))
								{
							    if (signalName == channel.GetTypeDescriptor().InternalTypeName)
								    {
									return channel;
								    }
							}
						}
					}
				}
			}
			// A dotless name that found nothing constructs an "ambiguous" message; null is
			// returned either way.
			if (!signalName.Contains(str3))
			{
				DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage message2 = new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Signal " + signalName + " in intAddr parameter ambiguous", Category.Exception);
			}
			return null;
        }

        /// <summary>
        /// Routes by object kind: SCL input-only signals and channels are formatted here, other
        /// objects whose runtime class is named "Signal" go to the base class, and anything else
        /// yields an empty string.
        /// </summary>
        public string GetInternalAddress(IPCMNavigatorStructureObject nso, IConnectableObject conn, string gooseInfo)
        {
            if (conn == null)
            {
                DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage message = new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Null IConnectableObject parameter to GetInternalAddress", Category.Exception);
                return "";
            }
            if (conn is DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal &&
                (conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal).GetTypeDescriptor() is DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.ISignalType_v3 &&
                ((conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal).GetTypeDescriptor() as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.ISignalType_v3).GridVisibility == (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.ISignalType_v3.E_GridVisibility.SCL_OnlyInput)
            {
                string signalName;
                // Builds "FBType.Instance.ISignalType", the same pattern GetConnectableObject
                // matches for dotless block types.
                signalName =  (conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal).FBlock.GetTypeDescriptor().InternalTypeName +
                    "." + (conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal).FBlock.InstanceNumber + ".I" +
                    (conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal).GetTypeDescriptor().InternalTypeName;

                return FetchInternalAddress(signalName, (conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal).FBlock.GetTypeDescriptor().InternalTypeName, gooseInfo);
            }
            // Matching is on the runtime class name, not the interface, so a different
            // implementing class falls through to the warning branch.
            if (string.Compare(conn.GetType().Name, "Signal", System.StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return base.GetInternalAddress(nso, conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal, gooseInfo);
            }
            else if (string.Compare(conn.GetType().Name, "Channel", System.StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Channels use the channel type name as the signal field and "OR" as the type
                // field.
                return FetchInternalAddress((conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.IChannel).GetTypeDescriptor().InternalTypeName, "OR", gooseInfo);
            }
            else
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Unknown type " + conn.GetType().Name + " with int.addr: " + gooseInfo, DRAVEVIO.PCM.Utility.Logging.Category.Warning);
                return "";
            }
        }

        /// <summary>
        /// Turns a four-field gooseInfo (prefix, GOOSE id, app id, data attribute) into an
        /// eight-field address; for example "LD1,G1,10,A" with signal "X.2.IY" and type "X" gives
        /// "LD1,G1,10,X.2.IY,A,0,X,Dynamic".
        /// </summary>
        private string FetchInternalAddress(string signalName, string signalType, string gooseInfo)
        {
            string[] elements = gooseInfo.Split(new char[] { ',' });
            string ldPrefix = string.Empty;
            string gooseID = string.Empty;
            string appID = string.Empty;
            string intAddrDataAttr = "A";
            string index = "0";
            string type = "OR";
            string pers = "Dynamic";
            string finalIntAddr = string.Empty;
            // Any field count other than four returns an empty string.
            if (elements.GetUpperBound(0) == 3)
            {
                ldPrefix = elements[0];
                gooseID = elements[1];
                appID = elements[2];
                intAddrDataAttr = elements[3];
            }
            else
            {
                new DRAVEVIO.PCM.Utility.Exceptions.PCMToolMessage("Invalid gooseInfo parameter to GetInternalAddress", Category.Exception);
                return "";
            }
            // type starts as "OR", so this test always passes and the caller's signalType is what
            // gets written.
            if (!type.Equals(string.Empty))
            {
                type = signalType;
            }
            finalIntAddr = ldPrefix + ","
                      + gooseID + ","
                      + appID + ","
                      + signalName + ","
                      + intAddrDataAttr + ","
                      + index + ","
                      + type + ","
                      + pers;
            return finalIntAddr;
        }
        /// <summary>
        /// Decides by runtime class name: signals need a block and descriptor, input-only signals
        /// always qualify, other signals defer to the SCLTypeData_2 rule; channels need a module
        /// and descriptor; any other non-null object returns true.
        /// </summary>
        public bool HasInternalAddress(IConnectableObject conn)
        {
            if (conn == null)
                return false;

            if (conn.GetType().Name.Equals("Signal", System.StringComparison.InvariantCultureIgnoreCase))
                if ((conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal).FBlock == null || (conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal).GetTypeDescriptor() == null)
                    return false;
                else if ((conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal).GetTypeDescriptor() is DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.ISignalType_v3 &&
                ((conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal).GetTypeDescriptor() as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.ISignalType_v3).GridVisibility == (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.ISignalType_v3.E_GridVisibility.SCL_OnlyInput)
                    return true;
                else
                    return base.HasInternalAddress(conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.ISignal);
            else if (conn.GetType().Name.Equals("Channel", System.StringComparison.InvariantCultureIgnoreCase))
                if ((conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.IChannel).HWModule == null || (conn as DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData.IChannel).GetTypeDescriptor() == null)
                    return false;

            return true;
        }

        /// <summary>
        /// Returns null for every input.
        /// </summary>
        public PCMInterfaces.IEC61850Interfaces.IEC61850DataType[] GetAutoConnectTypes(IPCMNavigatorStructureObject nso, string daName, string cdc)
		{
			return null;
		}

		/// <summary>
		/// Returns null whatever the arguments, unlike the gooseInfo overload above.
		/// </summary>
		public string GetInternalAddress(IPCMNavigatorStructureObject nso, ISignal signal, PCMInterfaces.IEC61850Interfaces.IEC61850DataType basicType, string cdc)
		{
			return null;
		}
	}
}
