/*
 * Turns two XML documents into the monitoring model of modules, channels and signals: a design
 * document loaded by the constructor and a filter document loaded by XmlFiltering. GetModules and
 * GetModulesWithCases scan Function objects in the design document and keep those whose name
 * matches validNames and contains "_Monitoring". They build one Module per function, with one
 * Channel and one LocalSignal per kept parameter. Each parameter must also pass InSignalList,
 * which lazily caches the filter entries for the IED type and fills the static lookup tables.
 * State colours come from cached FilterRules via GetPredefinedState. XmlFiltering must run before
 * these builders, because the filter lookups read xFilter.
 */
using System;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using System.Collections;
using DRAVEVIO.PCM.PCMInterfaces;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Resources;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using System.Drawing;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.PCM.COUGAR.SignalMonitoringDispatcher
{
	using Module = DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces.Module;

	/// <summary>
	/// Holds the two loaded documents, per-instance caches (SignalList,
	/// PredefinedSignalStatesDictionary, forceDictionary) and static tables shared by every
	/// instance. The static lists and dictionaries keep their contents across instances unless code
	/// here clears them.
	/// </summary>
	public class XMLHandling
	{
		/// <summary>
		/// Design document; read by GetSignals, GetFirstInnerText, GetModules and
		/// GetModulesWithCases, and set to null by DestroyHandler.
		/// </summary>
		private XmlDocument xDoc = new XmlDocument();
		/// <summary>
		/// Filter document loaded by XmlFiltering. Its /Monitoring/Filter and
		/// /Monitoring/FilterRules sections are queried by InSignalList, GetNumberOfRegsToRead,
		/// GetSignalsThoseWhereSkipped and GetPredefinedStates.
		/// </summary>
		private XmlDocument xFilter = new XmlDocument();		
		/// <summary>
		/// Signal names from the filter for one IED type; null means not yet built. InSignalList
		/// builds it on demand, and both module builders set it back to null first, so every build
		/// rereads the filter for the iedType passed to it.
		/// </summary>
		private List<string> SignalList;
        /// <summary>
        /// Maps regexes built from wildcard rule names in FilterRules to the states of that rule,
        /// keyed by numeric ID. It is built once per instance, on the first GetPredefinedStates
        /// call and with that call's IED type, and is not reset afterwards.
        /// </summary>
        private Dictionary<Regex, Dictionary<int, SignalState>> PredefinedSignalStatesDictionary;
        private Dictionary<string, string> PredefinedSignalStatesCondition;

        /// <summary>
        /// Looks up localized message texts by key (initFailed, invalidXMLFile, IEDNotOnline and so
        /// on) from the named resource in the executing assembly.
        /// </summary>
        private static ResourceManager resourceManager = new ResourceManager("SignalMonitoringDispatcher.Dyn_XMLHandling", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Shared by all instances. GetGOOSEModules empties it at the start of each call and
        /// refills it with each distinct GOOSE signal name that call processes.
        /// </summary>
        public static List<string> GOOSESignalList = new List<string>();
        /// <summary>
        /// Shared by all instances. InSignalList appends each filter entry whose doRead attribute
        /// is "false" (any case) every time it rebuilds SignalList.
        /// </summary>
        public static List<string> forBinaryChannels = new List<string>();
        /// <summary>
        /// Holds the forceable flag per filter entry name, filled by InSignalList from the
        /// forceable attribute. A later entry with the same name overwrites an earlier one. Names
        /// without a parseable flag get no entry, which InSignalList reports as not forceable.
        /// </summary>
        Dictionary<string, bool> forceDictionary = new Dictionary<string, bool>();

        /// <summary>
        /// Dictionary with GOOSE Values and corresponding Object Type
        /// </summary>
        public static Dictionary<string, int> signalsWithObjectType = new Dictionary<string, int>();

		/// <summary>
		/// Dictionary with GOOSE Values and corresponding Information Number
		/// </summary>
		public static Dictionary<string, int> signalsWithInformationNumber = new Dictionary<string, int>();
		
		/// <summary>
		/// Loads the design document from a file path. On failure a critical PCMToolMessage is
		/// created with the initFailed text and the exception message, and the exception is not
		/// rethrown, so construction still completes.
		/// </summary>
		public XMLHandling(string XMLpath)
		{
			try{
				// With no resolver, external resources referenced by the file, such as a DTD or
				// external entities, are not fetched during Load.
				xDoc.XmlResolver = null;
				xDoc.Load(XMLpath);
			}
			catch(Exception e)
			{
				   new PCMToolMessage(resourceManager.GetString("initFailed") + ": " + e.Message, Category.Critical);
			}
		}
		
        /// <summary>
        /// Loads the filter document. Call it before GetModules, GetModulesWithCases or the filter
        /// queries, since all of them read xFilter. Load errors are reported the same way as in the
        /// constructor and are not rethrown.
        /// </summary>
        public void XmlFiltering(string XMLpath)
        {
            try
            {
                xFilter.XmlResolver = null;
                xFilter.Load(XMLpath);
            }
            catch (Exception e)
            {
                new PCMToolMessage(resourceManager.GetString("initFailed") + ": " + e.Message, Category.Critical);
            }
        }
		
		#region Diagnostic Parameters
		/// <summary>
		/// Gets the signals of the desired IED from the XML according to the received IED type.
		/// </summary>
		/// <param name="iedType">Received IED type.</param>
		/// <returns>An array with the desired Signal objects</returns>
		public Signal[] GetSignals(string iedType)
		{
			// GetElementsByTagName searches the whole document at any depth, so nested or repeated
			// IED elements are all candidates. The first in document order whose type attribute
			// equals iedType (ordinal, case-sensitive) is used.
			XmlNodeList signalDescriptionGroup = xDoc.GetElementsByTagName("IED");
			XmlNode iedDescriptionGroup = null;
			
			foreach(XmlNode node in signalDescriptionGroup){
				try
				{
					// An IED element without a type attribute makes Attributes["type"] null. The
					// resulting NullReferenceException is swallowed and that element is skipped.
					if(node.Attributes["type"].Value == iedType)
					{
						iedDescriptionGroup = node;
						break;
					}
				}
				catch
				{
				}
			}
			// A missing matching IED is the one case this method turns into an exception: the
			// unsupportedIEDType text followed by the requested type.
			if(iedDescriptionGroup == null){
				throw new Exception(resourceManager.GetString("unsupportedIEDType") + ": " + iedType);
			}

			// Collects Signal elements at any depth below the chosen IED. The result array gets
			// exactly one slot per element found, filled in the same order.
			XmlNodeList signals = ((XmlElement)iedDescriptionGroup).GetElementsByTagName("Signal");

			Signal[] monitoringSignals = new Signal[signals.Count];
			int i=0;
			
			foreach(XmlNode node in signals)
			{
				monitoringSignals[i] = new Signal();
				// A Signal element without a name attribute raises a NullReferenceException here,
				// outside the try, so it escapes GetSignals.
				monitoringSignals[i].Name = node.Attributes["name"].Value;
				// Each child element sets one property. The try sits inside this loop, so a bad
				// child only produces an error message, and the remaining children and signals are
				// still read.
				foreach (XmlNode item in node.ChildNodes)
				{
					try{
						switch(item.Name)
						{
							case "ConfigReference":
								monitoringSignals[i].ConfigReference = item.InnerXml;
								break;
							case "NumberOfDigits":
								// An empty NumberOfDigits element means one digit. A non-numeric
								// value makes Convert.ToInt32 throw FormatException; it is caught
								// below and leaves the property at its default.
								if(item.InnerXml == "")
								{
									monitoringSignals[i].NumberOfDigits = 1;
									break;
								}
								monitoringSignals[i].NumberOfDigits = Convert.ToInt32(item.InnerXml);
								break;
							case "NumberOfDigitsAfterComma":
								// An empty NumberOfDigitsAfterComma element means no decimals.
								// Non-numeric text is handled like the digits case above.
								if(item.InnerXml=="")
								{
									monitoringSignals[i].NumberOfDigitsAfterComma = 0;
									break;
								}
								monitoringSignals[i].NumberOfDigitsAfterComma = Convert.ToInt32(item.InnerXml);
								break;
							case "Unit":
								monitoringSignals[i].Unit = item.InnerXml;
								break;
							// A child with any other name, including a comment node whose Name is
							// "#comment", counts as invalid. The exception thrown here is caught
							// below, reported as an error, and the loop goes on with the next
							// child.
							default:
								throw new Exception(resourceManager.GetString("invalidXMLFile"));
						}
					}
					catch
					{
						new PCMToolMessage(resourceManager.GetString("invalidXMLFile"), Category.Error);
					}
				}

				// Advances only after all children are read, so slot i always belongs to the
				// current Signal element.
				i++;
			}

			return monitoringSignals;
		}
		#endregion
		
		#region Monitoring Channels

		/// <summary>
		/// Gets the Monitoring Channel Description from Application Design XML according to the input IED Type (common meaning the Product Series Version of the IED)
		/// </summary>
		/// <param name="iedType">IED Type (common meaning the Product Series Version of the IED).</param>
		/// <param name="validNames">Valid Signal Names for the selected IED.</param>
		/// <param name="forceHash">For now not in use.</param>
		/// <param name="cntSignals">total number of signals.</param>
		/// <param name="channelTypeMappings">Channel types to use for given signal names.</param>
		/// <param name="nso">Reference Object.</param>
		/// <returns>
		/// An array with Module objects
		/// </returns>
		public Module[] GetModules(string iedType, 
		                             List<string> validNames, 
		                             ref Hashtable forceHash, 
		                             out int cntSignals, 
		                             Dictionary<string, ChannelType> channelTypeMappings,
		                             IPCMNavigatorStructureObject nso)
		{
			// Every Object of type Function below an SAObjects element is a candidate. This query
			// runs before nsmgr is built below; nsmgr is used only by the relative queries that
			// follow.
			XmlNodeList signalDescriptionGroup = XMLHandler.GetXPathNodes(xDoc, "//commonSA:SAObjects/commonSA:Object[@type = 'Function']");
			bool borExit = false;
			bool forceable = false;
			// Shares the document's name table. The prefixes for commonSA and the others are added
			// by the loop below from the root's in-scope namespaces.
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);
			String uri ="";
			String defaultNamespacePrefix = "local";
			String prefixString = "";
			String sep = ":";
			List<Channel> allChannels = new List<Channel>();
			cntSignals = 0;
			
			if (xDoc != null)
			{
				// Forces InSignalList to rebuild the filter list for this call's iedType instead
				// of reusing one built during an earlier call.
				SignalList = null;
				
				XPathNavigator navDoc = xDoc.DocumentElement.CreateNavigator();
				
				//Loop over all the namespaces in the document
				if (navDoc.MoveToFirstNamespace())
				{
					do
					{
						// Skips the xml namespace, which is always in scope, and the reserved
						// xmlns prefix; XmlNamespaceManager.AddNamespace throws ArgumentException
						// for either. Any other prefix beginning with these three letters is
						// skipped as well.
						if (!navDoc.Name.StartsWith("xml"))
						{
							// The default namespace has an empty name. It is registered under the
							// prefix "local", because XPath 1.0 cannot address a default namespace
							// without a prefix.
							if (navDoc.Name == "")
							{
								uri = defaultNamespacePrefix;
								prefixString = defaultNamespacePrefix;
								prefixString += sep;
							}
							else
							{
								uri = navDoc.Name;
							}
							// Maps each prefix declared in scope at the root to its URI. A prefix
							// declared only on deeper elements is not registered, so the relative
							// commonSA queries below could not resolve it.
							nsmgr.AddNamespace(uri, navDoc.Value);
						}
					}
					while (navDoc.MoveToNextNamespace());
				}
			}
			else
			{
				throw new PCMToolException("Application Design file not loaded!", Category.Error);
			}
			
			List<String> matchNames = new List<string>();
			List<XmlNode> monitoringFunctions = new List<XmlNode>();
			Dictionary<string, List<XmlNode>> dictMonitoringFunctions = new Dictionary<string, List<XmlNode>>();
			Dictionary<string, string> functionBuildingBlockType = new Dictionary<string, string>();
			string currentMatchingBuildingBlockType =  "";
			// For each Function, only its first child whose local name is Name (any case) is
			// examined; the break after it skips the remaining children.
			foreach (XmlNode node in signalDescriptionGroup)
			{
				foreach (XmlNode subNode in node.ChildNodes)
				{
					if (string.Compare(subNode.LocalName, "Name", StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						try
						{
							// A missing commonSA:Node or id attribute throws and is ignored. The
							// variable then keeps the id from the previous Function that had one,
							// or stays empty if none did.
							currentMatchingBuildingBlockType = node.SelectSingleNode("commonSA:Node", nsmgr).Attributes["id"].Value;
						}
						catch
						{
							//Function does not have the name of the building block.
						}
						
						try
						{
							// Three candidates are tried against validNames. For
							// "AB_CD_Monitoring", monEnds is 5, which gives "AB_CD".
							// LastIndexOf("_", 4, 4) scans back from index 4, finds 2 and gives
							// "AB". The full text comes last. A name without an underscore makes
							// Substring(0, -1) throw. A name with one underscore throws when its
							// first candidate fails, because the second search returns -1. Either
							// exception is caught and the Function is skipped.
							int monEnds = subNode.InnerText.LastIndexOf("_");
							if (validNames.Contains(subNode.InnerText.Substring(0, monEnds)) || 
							    validNames.Contains(subNode.InnerText.Substring(0,subNode.InnerText.LastIndexOf("_", monEnds - 1, monEnds - 1))) ||
							    validNames.Contains(subNode.InnerText))
							{
								// String.Contains compares ordinally, so this suffix check is
								// case-sensitive, while the Name element match above is not.
								if (subNode.InnerText.Contains("_Monitoring"))
								{
									monitoringFunctions.Add(node);
									matchNames.Add(subNode.InnerText);
									
									// Only parameters with a Values child marked dataCategory
									// IOData become channels, and the Parameter (the parent of
									// Values) is stored. A function with none of them gets no
									// dictionary entry and so no module. Functions sharing a Name
									// append to the same list.
									foreach (XmlNode subSubNode in node.SelectNodes("commonSA:Parameters/commonSA:Parameter/commonSA:Values[@dataCategory = 'IOData']", nsmgr))
									{
										if (!dictMonitoringFunctions.ContainsKey(subNode.InnerText))
										{
											dictMonitoringFunctions.Add(subNode.InnerText, new List<XmlNode>());
											dictMonitoringFunctions[subNode.InnerText].Add(subSubNode.ParentNode);
										}
										else
										{
											dictMonitoringFunctions[subNode.InnerText].Add(subSubNode.ParentNode);
										}
										
										// The building block id recorded for a name is the one
										// current at its first IOData parameter; later duplicates
										// keep it.
										if (!functionBuildingBlockType.ContainsKey(subNode.InnerText))
										{
											functionBuildingBlockType.Add(subNode.InnerText, currentMatchingBuildingBlockType);
										}
									}	
								}
							}
							break;
						}
						catch
						{
							//Function does not have the monitoring word.
							break;
						}
					}
				}
			}
			
			//Instantiate Module Object
			Module[] modules = new Module[0];
			List<Module> moduleList = new List<Module>();
			List<Module> monitoringModuleList = new List<Module>();
			
			int i = 0;
			// Builds one module per monitoring function name, with its stored parameters turned
			// into channels in document order.
			foreach(string key in dictMonitoringFunctions.Keys)
			{
				Module myModule = new Module();

				i = dictMonitoringFunctions[key].Count;
				List<Channel> channelList = new List<Channel>();

                i = 0;
				foreach(XmlNode functions in dictMonitoringFunctions[key])
				{
					borExit = false;
					forceable = false;
					Channel myChannel = new Channel();
					LocalSignal mySignal = new LocalSignal();
					
					// A Parameter without a name attribute, or without a commonSA:Values child at
					// the elementType line, raises a NullReferenceException. Nothing catches it,
					// so it ends the whole GetModules call.
					mySignal.ConfigReference = functions.Attributes["name"].InnerText;
				    string maxValue = string.Empty;
				    var valuesNode = functions.SelectSingleNode("commonSA:Values", nsmgr);
                    string elementType = string.Empty;

                    elementType = valuesNode.Attributes["type"].InnerText;
					mySignal.Unit = string.Empty;
					string monitoringMaxValue = string.Empty;					

					// Parameters missing from the filter list get a type that matches no branch
					// below, so borExit is set and the channel is dropped. The same lookup also
					// supplies forceable.
					if(!InSignalList(mySignal.ConfigReference.ToString(), iedType, out forceable))
					{
						elementType = "dontAdd";
					}
					

					// A numerical parameter needs Values/Max; without it a critical message is
					// created and the channel is dropped. The optional Value child supplies the
					// current value.
					if(string.Compare(elementType, "numerical", StringComparison.InvariantCultureIgnoreCase) == 0)
					{
                        if (functions.SelectSingleNode("commonSA:Value", nsmgr) != null)
                        {
                            mySignal.Value = functions.SelectSingleNode("commonSA:Value", nsmgr).InnerText;
                        }

                        if (functions.SelectSingleNode("commonSA:Values/commonSA:Max", nsmgr) == null)
                        {
                            new PCMToolMessage("Invalid XML. Max value missing from " + mySignal.ConfigReference.ToString(), Category.Critical);
                            borExit = true;
                        }
                        else
                        {
                            maxValue = functions.SelectSingleNode("commonSA:Values/commonSA:Max", nsmgr).InnerText;
                            // Keeps the raw Max text, because maxValue may be replaced by a format
                            // pattern below and the "#" digit rule needs the original length.
                            monitoringMaxValue = maxValue;

                            myChannel.Type = ChannelType.Analog;
                            string tagFormatValueID = string.Empty;
                            try
                            {
                                // With a Formats element, its use attribute picks a Format by id,
                                // and that Format's format pattern replaces maxValue for the digit
                                // count below; an empty pattern falls back to the Max text. If no
                                // Format has that id, the attribute access on null throws. The
                                // catch then reports a missing unit, maxValue keeps the Max text
                                // and the channel is still kept.
                                if (functions.SelectSingleNode("commonSA:Values/commonSA:Formats", nsmgr) != null)
                                {
                                    tagFormatValueID = functions.SelectSingleNode("commonSA:Values/commonSA:Formats", nsmgr).Attributes["use"].InnerText;
                                    maxValue = functions.SelectSingleNode("commonSA:Values/commonSA:Formats/commonSA:Format[@id = '" + tagFormatValueID + "']", nsmgr).Attributes["format"].InnerText;
                                    if (functions.SelectSingleNode("commonSA:Values/commonSA:Formats/commonSA:Format[@id = '" + tagFormatValueID + "']", nsmgr) == null ||
										functions.SelectSingleNode("commonSA:Values/commonSA:Formats/commonSA:Format[@id = '" + tagFormatValueID + "']", nsmgr).Attributes["unit"] == null)
                                    {
                                        new PCMToolMessage("Unit value missing from " + mySignal.ConfigReference.ToString(), Category.Critical);
                                        mySignal.Unit = string.Empty;
                                    }
                                    else
                                    {
										mySignal.Unit = functions.SelectSingleNode("commonSA:Values/commonSA:Formats/commonSA:Format[@id = '" + tagFormatValueID + "']", nsmgr).Attributes["unit"].InnerText;
                                    }
                                    if (maxValue == string.Empty)
                                    {
                                        maxValue = functions.SelectSingleNode("commonSA:Values/commonSA:Max", nsmgr).InnerText;
                                    }


                                }
                            }
                            catch
                            {
                                new PCMToolMessage("Invalid XML. Unit value missing from " + mySignal.ConfigReference.ToString(), Category.Critical);
                            }
                        }
					}
					else if(string.Compare(elementType, "singleChoice", StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						// A single-choice value shows one digit. The channel type comes from an
						// explicit entry in channelTypeMappings first. Failing that, it is
						// OutputBinary when the first Access child reads ReadWrite (any case), and
						// Binary otherwise.
						maxValue = "1";
						if(channelTypeMappings.ContainsKey(mySignal.ConfigReference.ToString()))
						{
							myChannel.Type = channelTypeMappings[mySignal.ConfigReference.ToString()];
						}
						else if(functions.SelectSingleNode("commonSA:Access", nsmgr) != null &&
									string.Compare(functions.SelectSingleNode("commonSA:Access", nsmgr).InnerText, "ReadWrite", StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							myChannel.Type = ChannelType.OutputBinary;
						}
						else{
							myChannel.Type = ChannelType.Binary;
						}
					}
					else{
						borExit = true;
					}
					
				
					// Digits come from maxValue. Max "999.99" gives 2 after the comma (6 - 3 - 1)
					// and 5 digits (6 - 1). The pattern "#0.00" with Max "100" gives 2 after the
					// comma and 3 + 2 = 5 digits, the integer part taken from the Max text. "1000"
					// gives 4 digits and none after the comma.
					if(maxValue.Contains("."))
					{
						mySignal.NumberOfDigitsAfterComma = maxValue.Length - maxValue.LastIndexOf(".") - 1;
						if(maxValue.Contains("#"))
						{
							mySignal.NumberOfDigits = monitoringMaxValue.Length + mySignal.NumberOfDigitsAfterComma ;	
						}
						else{
							mySignal.NumberOfDigits = maxValue.Length - 1;
						}
					}
					else
					{
						mySignal.NumberOfDigits = maxValue.Length;
						mySignal.NumberOfDigitsAfterComma = 0;
					}

                    
					// The Access children decide whether a channel is kept, scanned in document
					// order. The first Read or ReadWrite keeps it unless a Write comes earlier.
					// With neither, borExit stays set and the channel is dropped.
					if(!borExit)
					{

						// Forcing is enabled only by the forceable flag that InSignalList read
						// from the filter.
						mySignal.IsForcingPossible = false;
						borExit = true;
						if(forceable)
						{
							mySignal.IsForcingPossible = true;
						}
                        foreach (XmlNode nodeAccess in functions.SelectNodes("commonSA:Access", nsmgr))
						{
							
							if(string.Compare(nodeAccess.InnerText, "Write", StringComparison.InvariantCultureIgnoreCase) == 0)
							{

								break;
							}
							else if(string.Compare(nodeAccess.InnerText, "ReadWrite", StringComparison.InvariantCultureIgnoreCase) == 0 ||
							        string.Compare(nodeAccess.InnerText, "Read", StringComparison.InvariantCultureIgnoreCase) == 0)
							{
								borExit = false;
								break;
							}
						}

                        List<SignalState> signalStateList = new List<SignalState>();

                        if (string.Compare(elementType, "singleChoice", StringComparison.InvariantCultureIgnoreCase) == 0)
					    {
                            // Every child of Values becomes a selectable state, keyed by its value
                            // attribute and labelled by textID. A child lacking either attribute
                            // raises an uncaught NullReferenceException. GetPredefinedState may
                            // then overwrite the LED and colour settings from FilterRules.
                            foreach (XmlNode items in valuesNode.ChildNodes)
                            {
                                SignalState signalState = new SignalState();
                                signalState.Description = items.Attributes["textID"].Value;
                                signalState.ID = items.Attributes["value"].Value;
                                signalState.ActivateLED = false;
                                signalState.HasPredefinedColor = false;
                                GetPredefinedState(nso, ref signalState, mySignal.ConfigReference.ToString());
                                // The state whose ID text equals the current Value (any case)
                                // becomes the current state. Without a match, CurrentSignalState
                                // is left unset.
                                if (mySignal.Value != null && string.Compare(signalState.ID.ToString(), mySignal.Value.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    mySignal.CurrentSignalState = signalState;
                                }
                                signalStateList.Add(signalState);
                            }
                            mySignal.SignalPredefinedStates = signalStateList.ToArray();

					    }
						try
						{
							// DescID names the signal and CaptionID names the channel. When either
							// is missing, an error message is created and that name stays unset,
							// but the channel is still added.
							mySignal.Name = functions.SelectSingleNode("commonSA:DescID", nsmgr).InnerText;
						}
						catch
						{
							new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("signalValueNotDefined"), Category.Error);							
						}
						mySignal.Parent = myChannel;
						
						try{
							myChannel.Name = functions.SelectSingleNode("commonSA:CaptionID", nsmgr).InnerText;
						}
						catch
						{
							new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("channelAttributeMissing"), Category.Error);							
						}
												
					}
					
					// A kept channel carries exactly one signal, and cntSignals counts kept
					// channels across all modules of this call.
					if(!borExit){
						myChannel.Signals = new Signal[1]{mySignal};
						myChannel.Parent = myModule;
						channelList.Add(myChannel);

						i++;
						cntSignals = cntSignals + 1;
					}		
				}
				
				// Names the module after the building block id recorded for this function; that id
				// is empty when no commonSA:Node id had been seen yet.
				try{
					if(functionBuildingBlockType.ContainsKey(key))
					{
						myModule.Name = functionBuildingBlockType[key];
					}
					else
					{
						myModule.Name = key;
					}
					
					myModule.Type = ".";
					myModule.Slot = ".";
				}
				catch{
					new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("moduleAttributesNotDefined"), Category.Error);
				}

				// Functions whose parameters were all dropped produce no module.
				if(channelList.Count > 0)
				{
					myModule.Channels = channelList.ToArray();
					moduleList.Add(myModule);

				}
		}

			monitoringFunctions = null;
	
			modules = moduleList.ToArray();

			return modules;	
		}
		#endregion

        #region GOOSE Signals

        /// <summary>
		/// Creates Module Array from Array of GOOSE Signals.
		/// </summary>
		/// <param name="iedType">IED Type (common meaning the Product Series Version of the IED).</param>
		/// <param name="validNames">Valid Signal Names for the selected IED.</param>
		/// <param name="forceHash">For now not in use.</param>
		/// <param name="cntSignals">total number of signals.</param>
		/// <param name="channelTypeMappings">For now not in use.</param>
		/// <param name="nso">Reference Object.</param>
		/// <returns>
		/// Array of Modules.
		/// </returns>
		public Module[] GetGOOSEModules(string iedType, 
		                                  List<string> validNames, 
		                                  ref Hashtable forceHash, 
		                                  out int cntSignals, 
		                                  Dictionary<string, ChannelType> channelTypeMappings,
		                                  IPCMNavigatorStructureObject nso)
		{
			ConPackUtilities.ConPackUtilities conPackageUtility = new ConPackUtilities.ConPackUtilities();
			List<Module> moduleList = new List<Module>();

			bool borExit = false;
			string maxValue = string.Empty;
			
			Dictionary<string, List<string>> goosedataset = null;
			
			cntSignals = 0;
			
			// GOOSESignalList is shared by all instances, so each call starts it empty; afterwards
			// it holds only the names this call processed.
			if(GOOSESignalList == null)
			{
				GOOSESignalList = new List<string>();
			}
			else if(GOOSESignalList.Count > 0)
			{
				GOOSESignalList.Clear();
			}
			
			if(goosedataset != null)
			{
				// Each key becomes one module, and each string in its list describes one signal as
				// "name,type" separated by commas. Extra fields are ignored and entries with fewer
				// than two fields are skipped.
				foreach(KeyValuePair<string, List<string>> keyValue in goosedataset)
				{
					Module myModule = new Module();
					List<Channel> channelList = new List<Channel>();

					foreach(string gooseSignals in keyValue.Value)
					{
						borExit = false;
						
						string[] allSplitValues = gooseSignals.Split(',');
						if(allSplitValues.Length >= 2)
						{
							string gooseSignalName = allSplitValues[0];
							string gooseSignalType = allSplitValues[1];
	
							Channel myChannel = new Channel();
							LocalSignal mySignal = new LocalSignal();
							mySignal.ConfigReference = gooseSignalName;
							mySignal.Name = gooseSignalName;
							mySignal.Unit = string.Empty;
							mySignal.Type = gooseSignalType;

							// ENUM is handled with the INT32 range from here on, while
							// mySignal.Type keeps the text as read.
							if(gooseSignalType.Equals("ENUM", StringComparison.InvariantCultureIgnoreCase))
							{
								gooseSignalType = "INT32";
							}
							
							if(!GOOSESignalList.Contains(gooseSignalName))
							{
								GOOSESignalList.Add(gooseSignalName);
							}
	
							// GOOSE signals are forceable unless a branch below turns it off; only
							// the float branch does.
							mySignal.IsForcingPossible = true;
							// Types whose first three letters are not "int" (any case) go through
							// the boolean, dbpos and float checks. Int types and type names
							// shorter than three characters fall to the int32, int64 and int8
							// checks. Anything else sets borExit and is dropped.
							if(gooseSignalType.Length >= 3 && string.Compare(gooseSignalType.Substring(0,3), "int", StringComparison.InvariantCultureIgnoreCase) != 0)
							{
								List<SignalState> signalStateList = new List<SignalState>();

								if(string.Compare(gooseSignalType, "boolean", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									// A boolean gets two states, IDs "0" and "1", both with LED
									// and predefined colour enabled, and a range maximum of 1.
									for(int i = 0; i < 2; ++i)
									{
										SignalState signalState = new SignalState();
										signalState.Description = "STD_BOOL_" + i;
										signalState.ID = i.ToString();
										signalState.ActivateLED = true;
										signalState.HasPredefinedColor = true;
										signalStateList.Add(signalState);
									}
									mySignal.RangeMax = "1";
									maxValue = "1";
								}
								else if(string.Compare(gooseSignalType, "dbpos", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									// A dbpos gets four states with IDs 0 to 3: 1 is green, 2 red
									// and 3 yellow, while 0 gets no colour assignment here. The
									// range is 0 to 3.
									for(int i = 0; i < 4; ++i)
									{
										SignalState signalState = new SignalState();
										signalState.Description = "STD_Dbpos_" + i;
										signalState.ID = i.ToString();
										if(string.Compare(signalState.ID.ToString(), "1", StringComparison.InvariantCultureIgnoreCase) == 0)
										{
											signalState.StateColor = Color.Green;
										}
										else if(string.Compare(signalState.ID.ToString(), "2", StringComparison.InvariantCultureIgnoreCase) == 0)
										{
											signalState.StateColor = Color.Red;
										}
										else if(string.Compare(signalState.ID.ToString(), "3", StringComparison.InvariantCultureIgnoreCase) == 0)
										{
											signalState.StateColor = Color.Yellow;
										}
										signalState.ActivateLED = true;
										signalState.HasPredefinedColor = true;
										signalStateList.Add(signalState);
									}
									mySignal.RangeMin = "0";
									mySignal.RangeMax = "3";
									maxValue = "3";
								}
								else if(gooseSignalType.Length >= 5 && string.Compare(gooseSignalType.Substring(0, 5), "float", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									// Float types (any name starting with "float") span 0 to
									// float.MaxValue and cannot be forced.
									mySignal.RangeMin = 0;
									mySignal.RangeMax = float.MaxValue;
									maxValue = float.MaxValue.ToString();
									mySignal.IsForcingPossible = false;
								}
								else{
									borExit = true;
								}


                                if (signalStateList.Count > 0)
                                {
                                    mySignal.SignalPredefinedStates = signalStateList.ToArray();
                                }
						}
						else if(string.Compare(gooseSignalType, "int32", StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							// Int32 gives maxValue "2147483647", which later becomes 10 digits.
							// Int64 gives 19 digits and int8 gives "255", or 3 digits.
							mySignal.RangeMin = 0;
                            mySignal.RangeMax = int.MaxValue;
                            maxValue = int.MaxValue.ToString();
						}
						else if(string.Compare(gooseSignalType, "int64", StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							mySignal.RangeMin = 0;
                            mySignal.RangeMax = long.MaxValue;
                            maxValue = long.MaxValue.ToString();
						}
						else if(string.Compare(gooseSignalType, "int8", StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							mySignal.RangeMin = 0;
							mySignal.RangeMax = 255;
                            byte maxLength = 255;
                            maxValue = maxLength.ToString();
						}
						else{
							borExit = true;
						}
						
						// maxValue is declared outside both loops, so a branch that sets none
						// keeps the previous signal's text; every such branch also sets borExit.
						// Text containing a dot, as a float maximum formatted with a dot decimal
						// separator does, gets a fixed 8 digits with 3 after the comma. Otherwise
						// the digit count is the text length, for example 10 for int32.
						if (!string.IsNullOrEmpty(maxValue))
						{
						    if (maxValue.Contains("."))
						    {
						        mySignal.NumberOfDigits = 8;
						        mySignal.NumberOfDigitsAfterComma = 3;
						    }
						    else
						    {
						        mySignal.NumberOfDigits = maxValue.Length;
						        mySignal.NumberOfDigitsAfterComma = 0;
						    }
						}
						else
						{
						    new PCMToolMessage("Max value missing from " + mySignal.ConfigReference.ToString(), Category.Critical);
						    borExit = true;
						}



							if(!borExit)
							{
								myChannel.Name = mySignal.Name;

								// Uses the type after the ENUM rewrite, so ENUM channels become
								// Analog; only boolean and dbpos are Binary.
								if(string.Compare(gooseSignalType, "boolean", StringComparison.InvariantCultureIgnoreCase) == 0 ||
								   string.Compare(gooseSignalType, "dbpos", StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									myChannel.Type = ChannelType.Binary;
								}
								else{
									myChannel.Type = ChannelType.Analog;
								}

								mySignal.Parent = myChannel;

								//Extending Module attributes
	    						myChannel.Signals = new Signal[1] {mySignal};
								myChannel.Parent = myModule;
								
								channelList.Add(myChannel);
								cntSignals = cntSignals + 1;
							}
						}
						
					}
					// The module is added even when it has no channels; its Name, Type, Slot,
					// Channels and ConfigReference are then left unset.
					if(channelList.Count > 0)
					{
						myModule.Name = keyValue.Key;
						myModule.Type = ".";
						myModule.Slot = ".";
						myModule.Channels = channelList.ToArray();
						myModule.ConfigReference = "GOOSE";
					}
					moduleList.Add(myModule);
				}
			}	
			return moduleList.ToArray();
		}
        #endregion

        #region Module Case
        /// <summary>
        /// Gets the Monitoring Channel Cases Description from Application Design XML according to the input IED Type (common meaning the Product Series Version of the IED)
        /// </summary>
        /// <param name="iedType">IED Type (common meaning the Product Series Version of the IED).</param>
        /// <param name="validNames">Valid Signal Names for the selected IED.</param>
        /// <param name="forceHash">For now not in use.</param>
        /// <param name="cntSignals">Output varible containing total number of signals.</param>
        /// <param name="channelTypeMappings">Channel types to use for given signal names.</param>
        /// <param name="nso">Reference Object.</param>
        /// <returns>
        /// An array with Module objects
        /// </returns>
        public Module[] GetModulesWithCases(string iedType, List<string> validNames, ref Hashtable forceHash, out int cntSignals, Dictionary<string, ChannelType> channelTypeMappings, IPCMNavigatorStructureObject nso)
        {
            // Works like GetModules, but each parameter carrying a cases attribute has several
            // Case definitions. The Case to use is chosen by reading the parameters its conditions
            // depend on from the device and evaluating each condition.
            XmlNodeList signalDescriptionGroup = XMLHandler.GetXPathNodes(xDoc, "//commonSA:SAObjects/commonSA:Object[@type = 'Function']");
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);
            bool borExit = false;
            bool forceable = false;
            bool channelToBeRead = false;
            string uri = null;
            string defaultNamespacePrefix = "local";
            string prefixString = string.Empty;
            int countNoOfModulesAdded = 0;
            int countNoOfExceptionsThrown = 0;
            CommunicationHelper conPackUtility = new CommunicationHelper();
            bool? bIsDeviceOnline = null;
            string caseID = string.Empty;
            List<Channel> allChannels = new List<Channel>();
            // Online state is queried once per call. When it is not true, every parameter that
            // passes the filter is skipped and counted, and the close-and-reopen prompt appears at
            // the end.
            bIsDeviceOnline = conPackUtility.IsDeviceOnline(nso, ConPackUtilities.ConPackUtilities.ConnPackDispatcher.MON);
            cntSignals = 0;
            if (xDoc != null)
            {
                // Same filter-list reset and root namespace registration as in GetModules.
                SignalList = null;
                XPathNavigator navDoc = xDoc.DocumentElement.CreateNavigator();
                //Loop over all the namespaces in the document
                if (navDoc.MoveToFirstNamespace())
                {
                    do
                    {
                        if (!navDoc.Name.StartsWith("xml"))
                        {
                            if (navDoc.Name == "")
                            {
                                uri = defaultNamespacePrefix;
                                prefixString = defaultNamespacePrefix;
                                prefixString += ":";
                            }
                            else
                            {
                                uri = navDoc.Name;
                            }
                            nsmgr.AddNamespace(uri, navDoc.Value);
                        }
                    }
                    while (navDoc.MoveToNextNamespace());
                }
            }
            else
            {
                throw new PCMToolException("Application Design file not loaded!", Category.Error);
            }
            List<String> matchNames = new List<string>();
            List<XmlNode> monitoringFunctions = new List<XmlNode>();
            Dictionary<string, List<XmlNode>> dictMonitoringFunctions = new Dictionary<string, List<XmlNode>>();
            Dictionary<string, string> functionBuildingBlockType = new Dictionary<string, string>();
            string currentMatchingBuildingBlockType = string.Empty;
            foreach (XmlNode node in signalDescriptionGroup)
            {
                foreach (XmlNode subNode in node.ChildNodes)
                {
                    if (string.Compare(subNode.LocalName, "Name", StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        try
                        {
                            currentMatchingBuildingBlockType = node.SelectSingleNode("commonSA:Node", nsmgr).Attributes["id"].Value;
                        }
                        catch
                        {
                            //Function does not have the name of the building block.
                        }
                        try
                        {
                            int monEnds = subNode.InnerText.LastIndexOf("_");
                            if (validNames.Contains(subNode.InnerText.Substring(0, monEnds)) ||
                                validNames.Contains(subNode.InnerText.Substring(0, subNode.InnerText.LastIndexOf("_", monEnds - 1, monEnds - 1))) ||
                                validNames.Contains(subNode.InnerText))
                            {
                                if (subNode.InnerText.Contains("_Monitoring"))
                                {
                                    monitoringFunctions.Add(node);
                                    matchNames.Add(subNode.InnerText);
                                    // Only Parameter elements with an attribute named cases (any
                                    // case) are collected; there is no dataCategory check here.
                                    foreach (XmlNode parametersNode in node.SelectNodes("commonSA:Parameters/commonSA:Parameter", nsmgr))
                                    {
                                        foreach (XmlAttribute item in parametersNode.Attributes)
                                        {
                                            if (string.Compare(item.Name, "cases", StringComparison.InvariantCultureIgnoreCase) == 0)
                                            {
                                                channelToBeRead = true;
                                                break;
                                            }
                                            else
                                            {
                                                channelToBeRead = false;
                                            }
                                        }
                                        if(channelToBeRead)
                                        {
                                            if (!dictMonitoringFunctions.ContainsKey(subNode.InnerText))
                                            {
                                                dictMonitoringFunctions.Add(subNode.InnerText, new List<XmlNode>());
                                                dictMonitoringFunctions[subNode.InnerText].Add(parametersNode);
                                            }
                                            else
                                            {
                                                dictMonitoringFunctions[subNode.InnerText].Add(parametersNode);
                                            }

                                            if (!functionBuildingBlockType.ContainsKey(subNode.InnerText))
                                            {
                                                functionBuildingBlockType.Add(subNode.InnerText, currentMatchingBuildingBlockType);
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        }
                        catch
                        {
                            //Function does not have the monitoring word.
                            break;
                        }
                    }
                }
            }

            //Instantiate Module Object
            List<Module> moduleList = new List<Module>();

            int i = 0;
            foreach (string key in dictMonitoringFunctions.Keys)
            {
                Module myModule = new Module();
                List<Channel> channelList = new List<Channel>();

                i = 0;

                foreach (XmlNode functions in dictMonitoringFunctions[key])
                {
                    borExit = false;
                    forceable = false;
                    Channel myChannel = new Channel();
                    LocalSignal mySignal = new LocalSignal();

                    mySignal.ConfigReference = functions.Attributes["name"].InnerText;
                    mySignal.Unit = string.Empty;
                    string maxValue = string.Empty;
                    string elementType = string.Empty;
                    int noOfCases = 0;
                    Dictionary<int, string> conditionCases = new Dictionary<int, string>();
                    Dictionary<int, string> operatorCases = new Dictionary<int, string>();
                    Dictionary<int, string> valueCases = new Dictionary<int, string>();
                    List<string> depenendABTParams = new List<string>();
                    List<PCMParameterDescription> parameterDescription = new List<PCMParameterDescription>();
                    XmlNode conditionNode = null;
                    if (InSignalList(mySignal.ConfigReference.ToString(), iedType, out forceable))
                    {
                        // A non-numeric cases value yields 0, so no case is evaluated and caseID
                        // stays empty.
                        int.TryParse(functions.Attributes["cases"].Value.ToString(), out noOfCases);
                        // Each Case's Condition gives a parameter name, an operator and a
                        // comparison value, all stored under the Case id. The first Case seen for
                        // an id wins. The condition parameter names form the list that is read
                        // from the device.
                        foreach (XmlNode item in functions.SelectNodes("commonSA:Case", nsmgr))
                        {
                            int strIndex = 0;
                            // A non-numeric id parses as 0 and so competes with a Case whose id is
                            // 0.
                            int.TryParse(item.Attributes["id"].Value, out strIndex);
                            if (item != null || item.ChildNodes.Count > 0)
                            {
                                conditionNode = item.SelectSingleNode("commonSA:Condition", nsmgr);
                                if (conditionNode != null)
                                {
                                    if (!conditionCases.ContainsKey(strIndex))
                                    {
                                        conditionCases.Add(strIndex, conditionNode.Attributes["parameter"].Value);
                                        depenendABTParams.Add(conditionNode.Attributes["parameter"].Value);
                                    }
                                    if (!operatorCases.ContainsKey(strIndex))
                                    {
                                        operatorCases.Add(strIndex, conditionNode.Attributes["operator"].Value);
                                    }
                                    if (!valueCases.ContainsKey(strIndex))
                                    {
                                        valueCases.Add(strIndex, conditionNode.Attributes["value"].Value);
                                    }
                                }
                            }
                        }

                        try
                        {
                            if (bIsDeviceOnline != null && bIsDeviceOnline != false)
                            {
                                // Opens the device session and reads the dependent parameters once
                                // for each monitoring parameter that passes the filter.
                                conPackUtility.BeginSession(nso);
                                parameterDescription.AddRange(conPackUtility.ReadParameter(nso, depenendABTParams, 5));
                            }
                            else
                            {
                                // Offline, or an unknown online state, skips this parameter and
                                // counts it for the prompt at the end.
                                countNoOfExceptionsThrown++;
                                new PCMToolMessage(resourceManager.GetString("IEDNotOnline") + " ' " + functions.Attributes["name"].Value + " ' " + resourceManager.GetString("canNotMonitor"), Category.Information);
                                continue;
                            }
                        }
                        catch
                        {
                            // Any exception from opening the session or reading also skips this
                            // parameter and is counted.
                            countNoOfExceptionsThrown++;
                            new PCMToolMessage(resourceManager.GetString("canNoReadDependancyParam") + ", ' " + functions.Attributes["name"].Value + " '. " + resourceManager.GetString("SoIt") + resourceManager.GetString("canNotMonitor"), Category.Error);
                            continue;
                        }

                        caseID = string.Empty;
                        // Cases are evaluated in id order from 0 to cases - 1, skipping ids
                        // without a full condition. Each satisfied case overwrites caseID, so the
                        // highest satisfied id wins. With case 0 "Mode == 1", case 1 "Mode >= 1"
                        // and Mode read as 1, both hold and caseID becomes "1".
                        for (int cnt = 0; cnt < noOfCases; cnt++)
                        {
                            if (!conditionCases.ContainsKey(cnt) || !operatorCases.ContainsKey(cnt) || !valueCases.ContainsKey(cnt))
                            {
                                continue;
                            }
                            string value = string.Empty;
                            double convertedValue1 = 0;
                            double convertedValue2 = 0;
                            string operatorCondition = string.Empty;

                            //Multiplicity not considered at this moment
                            for (int cnt1 = 0; cnt1 < parameterDescription.Count; cnt1++)
                            {
                                // The first read parameter whose name equals the condition's
                                // parameter (any case) supplies the left value, parsed as a double
                                // with 0 on failure. If none matches, the operator stays empty and
                                // the default branch skips the case.
                                value = parameterDescription[cnt1].Name.ToString();
                                if (string.Compare(conditionCases[cnt], value, StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    operatorCondition = operatorCases[cnt];
                                    double.TryParse(parameterDescription[cnt1].Value.ToString(), out convertedValue1);
                                    break;
                                }
                            }
                            // The comparison value from the Condition is parsed the same way, so
                            // non-numeric text compares as 0.
                            double.TryParse(valueCases[cnt], out convertedValue2);
                            // Inside this switch, continue moves to the next case id and break
                            // only leaves the switch. Both reach the next iteration; the
                            // difference is whether caseID was set first.
                            switch (operatorCondition)
                            {
                                case "==":
                                    if (convertedValue1 != convertedValue2)
                                    {
                                        continue;
                                    }
                                    caseID = cnt.ToString();
                                    break;
                                case "!=":
                                    if (convertedValue1 == convertedValue2)
                                    {
                                        continue;
                                    }
                                    caseID = cnt.ToString();
                                    break;
                                case "<":
                                    if (!(convertedValue1 < convertedValue2))
                                    {
                                        continue;
                                    }
                                    caseID = cnt.ToString();
                                    break;
                                case ">":
                                    if (!(convertedValue1 > convertedValue2))
                                    {
                                        continue;
                                    }
                                    caseID = cnt.ToString();
                                    break;
                                case "<=":
                                    if (!(convertedValue1 <= convertedValue2))
                                    {
                                        continue;
                                    }
                                    caseID = cnt.ToString();
                                    break;
                                case ">=":
                                    if (!(convertedValue1 >= convertedValue2))
                                    {
                                        continue;
                                    }
                                    caseID = cnt.ToString();
                                    break;
                                // BWAND converts both sides with Convert.ToByte, which rounds and
                                // throws OverflowException outside 0 to 255; the exception is not
                                // caught in this method. The case holds when the bits overlap: 6
                                // and 4 give 4, while 6 and 1 give 0.
                                case "BWAND":
                                    {
                                        byte leftValue = Convert.ToByte(convertedValue1);
                                        byte rightValue = Convert.ToByte(convertedValue2);
                                        long result;
                                        result = leftValue & rightValue;
                                        if (result > 0)
                                        {
                                            caseID = cnt.ToString();
                                        }
                                        continue;
                                    }
                                default:
                                    continue;
                            }
                        }

                        string tagFormatValueID = string.Empty;

                        // If no case held, caseID is empty, and this query only finds a Case whose
                        // id attribute is the empty string. Without such a Case, or without a type
                        // on its Values, the parameter is skipped.
                        XmlNode values = functions.SelectSingleNode("commonSA:Case[@id = '" + caseID + "']/commonSA:Values", nsmgr);
                        if (values == null || values.Attributes["type"] == null)
                        {
                            continue;
                        }
                        elementType = values.Attributes["type"].InnerText;
                        // The current Value comes from the parameter itself, while Max, Formats
                        // and the unit come from the chosen Case. A missing Formats element makes
                        // the use lookup throw, which is reported as a missing unit while the
                        // channel is kept with an empty unit.
                        if (string.Compare(elementType, "numerical", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            if (functions.SelectSingleNode("commonSA:Value", nsmgr) != null)
                            {
                                mySignal.Value = functions.SelectSingleNode("commonSA:Value", nsmgr).InnerText;
                            }

                            if (functions.SelectSingleNode("commonSA:Case[@id = '" + caseID + "']/commonSA:Values/commonSA:Max", nsmgr) == null)
                            {
                                new PCMToolMessage("Invalid XML. Max value missing from " + mySignal.ConfigReference.ToString(), Category.Critical);
                                borExit = true;
                            }
                            else
                            {
                                maxValue = functions.SelectSingleNode("commonSA:Case[@id = '" + caseID + "']/commonSA:Values/commonSA:Max", nsmgr).InnerText;

                                myChannel.Type = ChannelType.Analog;
                                tagFormatValueID = string.Empty;
                                try
                                {
                                    tagFormatValueID = functions.SelectSingleNode("commonSA:Case[@id = '" + caseID + "']/commonSA:Values/commonSA:Formats", nsmgr).Attributes["use"].InnerText;
                                    if (functions.SelectSingleNode("commonSA:Case[@id = '" + caseID + "']/commonSA:Values/commonSA:Formats/commonSA:Format[@id = '" + tagFormatValueID + "']", nsmgr) == null ||
                                        functions.SelectSingleNode("commonSA:Case[@id = '" + caseID + "']/commonSA:Values/commonSA:Formats/commonSA:Format[@id = '" + tagFormatValueID + "']", nsmgr).Attributes["unit"] == null)
                                    {
                                        new PCMToolMessage("Unit value missing from " + mySignal.ConfigReference.ToString(), Category.Critical);
                                        mySignal.Unit = string.Empty;
                                    }
                                    else
                                    {
                                        mySignal.Unit = functions.SelectSingleNode("commonSA:Case[@id = '" + caseID + "']/commonSA:Values/commonSA:Formats/commonSA:Format[@id = '" + tagFormatValueID + "']", nsmgr).Attributes["unit"].InnerText;
                                    }

                                }
                                catch
                                {
                                    new PCMToolMessage("Invalid XML. Unit value missing from " + mySignal.ConfigReference.ToString(), Category.Critical);
                                }
                            }
                        }
                        else if (string.Compare(elementType, "singleChoice", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            // Unlike GetModules, there is no ReadWrite check here: without a
                            // mapping, a single-choice channel is Binary.
                            maxValue = "1";
                            if (channelTypeMappings.ContainsKey(mySignal.ConfigReference.ToString()))
                            {
                                myChannel.Type = channelTypeMappings[mySignal.ConfigReference.ToString()];
                            }
                            else
                            {
                                myChannel.Type = ChannelType.Binary;
                            }
                        }
                        else
                        {
                            borExit = true;
                        }

                        // There is no "#" pattern rule here. Max "12.5" gives 3 digits and 1 after
                        // the comma (4 - 2 - 1).
                        if (maxValue.Contains("."))
                        {
                            mySignal.NumberOfDigits = maxValue.Length - 1;
                            mySignal.NumberOfDigitsAfterComma = maxValue.Length - maxValue.LastIndexOf(".") - 1;
                        }
                        else
                        {
                            mySignal.NumberOfDigits = maxValue.Length;
                            mySignal.NumberOfDigitsAfterComma = 0;
                        }

                        if (!borExit)
                        {

                            mySignal.IsForcingPossible = false;
                            borExit = true;
                            if (forceable)
                            {
                                mySignal.IsForcingPossible = true;
                            }

                            // Access children come from the chosen Case, with the same
                            // keep-or-drop rule as in GetModules.
                            foreach (XmlNode nodeAccess in functions.SelectNodes("commonSA:Case[@id = '" + caseID + "']/commonSA:Access", nsmgr))
                            {

                                if (string.Compare(nodeAccess.InnerText, "Write", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {

                                    break;
                                }
                                else if (string.Compare(nodeAccess.InnerText, "ReadWrite", StringComparison.InvariantCultureIgnoreCase) == 0 ||
                                        string.Compare(nodeAccess.InnerText, "Read", StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    borExit = false;
                                    break;
                                }
                            }

                            List<SignalState> signalStateList = new List<SignalState>();

                            if (string.Compare(elementType, "singleChoice", StringComparison.InvariantCultureIgnoreCase) == 0)
                            {
                                foreach (XmlNode items in values.ChildNodes)
                                {
                                    SignalState signalState = new SignalState();
                                    signalState.Description = items.Attributes["textID"].Value;
                                    signalState.ID = items.Attributes["value"].Value;
                                    signalState.ActivateLED = false;
                                    signalState.HasPredefinedColor = false;
                                    GetPredefinedState(nso, ref signalState, mySignal.ConfigReference.ToString());
                                    if (mySignal.Value != null && string.Compare(signalState.ID.ToString(), mySignal.Value.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0)
                                    {
                                        mySignal.CurrentSignalState = signalState;
                                    }
                                    signalStateList.Add(signalState);
                                }
                                mySignal.SignalPredefinedStates = signalStateList.ToArray();

                            }
                            try
                            {
                                // The signal name comes from the chosen Case's DescID, while the
                                // channel name below comes from the parameter's own CaptionID.
                                mySignal.Name = functions.SelectSingleNode("commonSA:Case[@id = '" + caseID + "']/commonSA:DescID", nsmgr).InnerText;
                            }
                            catch
                            {
                                new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("signalValueNotDefined"), Category.Error);
                            }
                            mySignal.Parent = myChannel;

                            try
                            {
                                myChannel.Name = functions.SelectSingleNode("commonSA:CaptionID", nsmgr).InnerText;
                            }
                            catch
                            {
                                new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("channelAttributeMissing"), Category.Error);
                            }

                        }

                        if (!borExit)
                        {
                            myChannel.Signals = new Signal[1] { mySignal };
                            myChannel.Parent = myModule;
                            channelList.Add(myChannel);

                            i++;
                            cntSignals = cntSignals + 1;
                        }
                    }
                }

                try
                {
                    if (functionBuildingBlockType.ContainsKey(key))
                    {
                        myModule.Name = functionBuildingBlockType[key];
                    }
                    else
                    {
                        myModule.Name = key;
                    }
                    myModule.Type = ".";
                    myModule.Slot = ".";
                }
                catch
                {
                    new PCMToolMessage(resourceManager.GetString("invalidXMLFile") + " " + resourceManager.GetString("moduleAttributesNotDefined"), Category.Error);
                }
                if (channelList.Count > 0)
                {
                    myModule.Channels = channelList.ToArray();
                    moduleList.Add(myModule);
                    countNoOfModulesAdded++; ;
                }
            }
            // Any parameter skipped because the device was offline or its dependent parameters
            // could not be read leads to one message and one modal box asking to close and reopen.
            // MessageBox.Show blocks the calling thread until the user dismisses the box.
            if (countNoOfExceptionsThrown > 0)
            {
                new PCMToolMessage(resourceManager.GetString("plsClose&ReopenMON"), Category.Error);
                MessageBox.Show(resourceManager.GetString("plsClose&ReopenMON"));
            }
            monitoringFunctions = null;
            return moduleList.ToArray();
        }
        #endregion

        /// <summary>
        /// Gets the inner text of the first element with the given tag name.
        /// </summary>
        /// <param name="text">Tag name</param>
        /// <returns></returns>
        public string GetFirstInnerText(string text)
        {
            // Matches by qualified name at any depth and returns the first match in document
            // order; with no match the result is an empty string.
            XmlNodeList nodes = xDoc.GetElementsByTagName(text);
            if(nodes.Count > 0)
            {
                try
                {
                    return nodes[0].InnerText;
                }
                catch {}
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks if the given signal is present in the SignalFilter portion of Application Design XML.
        /// </summary>
        /// <param name="signal">Signal name</param>
        /// <param name="iedType">IED type</param>
        /// <param name="forceable">Whether the signal may be forced</param>
        /// <returns></returns>
		private bool InSignalList(string signal, string iedType, out bool forceable)
		{
            // Stays false unless the matched filter entry has a parsed forceable flag.
            forceable = false;
			// The list is built only while it is null, from the children of the filter's IED
			// element for the type passed on that call. Later calls with another iedType reuse it
			// until a module builder resets it.
			if(null == SignalList)
			{				
				bool parsedForceable = false;
				SignalList = new List<string>();
				// Any exception while building returns false. SignalList keeps whatever was added
				// before the exception and is no longer null, so it is not rebuilt on later calls.
				try
				{
                    // Every child element of the matching IED counts as one signal, named by its
                    // inner text.
                    string path = "/Monitoring/Filter/IED[@type='" + iedType + "']/*";
                    XmlNodeList nodes = XMLHandler.GetXPathNodes(xFilter, path);

                    nodes = XMLHandler.GetXPathNodes(xFilter, path);
                    if (nodes.Count > 0)
                    {
                        foreach (XmlNode node in nodes)
                        {
                            parsedForceable = false;
                            SignalList.Add(node.InnerText);
                            if (node.Attributes != null && node.Attributes["doRead"] != null && node.Attributes["doRead"].Value.Equals("false", StringComparison.InvariantCultureIgnoreCase))
                            {
                                forBinaryChannels.Add(node.InnerText);
                            }
                            if (node.Attributes != null && node.Attributes["forceable"] != null && bool.TryParse(node.Attributes["forceable"].Value, out parsedForceable))
                            {
                                forceDictionary[node.InnerText] = parsedForceable;
                            }
							// Object type and information number are recorded only when both
							// attributes exist. Int32.Parse throws on non-numeric text, which ends
							// the build. The first entry for a name wins, and these static tables
							// keep it across rebuilds and instances.
							if (node.Attributes != null && node.Attributes["objectType"] != null && node.Attributes["informationNumber"] != null)
							{
								int tempObjectType = Int32.Parse(node.Attributes["objectType"].Value);
								int tempinformationNumber = Int32.Parse(node.Attributes["informationNumber"].Value);
								
								if (!signalsWithObjectType.ContainsKey(node.InnerText))
								{
									//adding fresh information
									signalsWithObjectType.Add(node.InnerText, tempObjectType);
									signalsWithInformationNumber.Add(node.InnerText, tempinformationNumber);
								}
							}
                        }
                    }
				}
				catch
				{
					/*signal not present*/
					return false;
				}
			}
			
			// Names compare in any case. Forceability is looked up with the name as written in the
			// filter, which is how forceDictionary was filled.
			foreach (string svalue in SignalList)
			{
				if(svalue.Equals(signal, StringComparison.InvariantCultureIgnoreCase))
				{
					if(forceDictionary.ContainsKey(svalue))
					{
						forceable = forceDictionary[svalue];
					}
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Gets the no of registers which needs to be read for a given signal.
        /// </summary>
        /// <param name="nso">Reference Object.</param>
        /// <param name="paramAddrs">Dictionary containing signal name and number of registers.</param>
        /// <returns></returns>
        public Dictionary<string, ushort> GetNumberOfRegsToRead(IPCMNavigatorStructureObject nso, Dictionary<string, ushort> paramAddrs)
        {
            // Without an IEDType property the type stays empty, and then only an IED whose type
            // attribute is empty can match.
            string iedType = string.Empty;
            // A noOfRegs value that is not a number from 0 to 65535 throws. The catch keeps the
            // updates already made and leaves the remaining entries unchanged.
            try
            {
                if (nso.Dso.HasProperty("IEDType"))
                {
                    iedType = nso.Dso.GetPropertyValue("IEDType").ToString();
                }
                string path = "/Monitoring/Filter/IED[@type='" + iedType + "']/*";
                XmlNodeList nodes = XMLHandler.GetXPathNodes(xFilter, path);

                nodes = XMLHandler.GetXPathNodes(xFilter, path);
                if (nodes.Count > 0)
                {
                    string signalName;

                    foreach (XmlNode node in nodes)
                    {
                        // Only names already present as keys are updated, each with its noOfRegs
                        // value, so "2" becomes 2. The same dictionary instance is changed and
                        // returned.
                        if (paramAddrs.ContainsKey(node.InnerText))
                        {
                            signalName = node.InnerText;
                            if (node.Attributes != null && node.Attributes["noOfRegs"] != null)
                            {
                                paramAddrs[signalName] = Convert.ToUInt16(node.Attributes["noOfRegs"].Value.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return paramAddrs;
        }

        /// <summary>
        /// Gets the signals where the reading will be skipped.
        /// </summary>
        /// <param name="nso">Reference Object.</param>
        /// <param name="sigStartedSkip">Signal Name from where the reading should be skipped.</param>
        /// <param name="signals">The signal whose reading has been skipped.</param>
        public void GetSignalsThoseWhereSkipped(IPCMNavigatorStructureObject nso, string sigStartedSkip, out List<string> signals)
        {
            string iedType = string.Empty;
            // Assigned before the try, so the caller gets a list even when reading the filter
            // fails.
            signals = new List<string>();
            try
            {
                if (nso.Dso.HasProperty("IEDType"))
                {
                    iedType = nso.Dso.GetPropertyValue("IEDType").ToString();
                }
                string path = "/Monitoring/Filter/IED[@type='" + iedType + "']/*";
                XmlNodeList nodes = XMLHandler.GetXPathNodes(xFilter, path);

                nodes = XMLHandler.GetXPathNodes(xFilter, path);
                int cnt = 0;
                if (nodes.Count > 0)
                {
                    // Walks the filter entries in document order. The entry named sigStartedSkip
                    // starts the run and sets cnt to its noOfRegs minus one, and each following
                    // new name is added until cnt reaches 0. With noOfRegs 3 and entries A, B, C,
                    // D, starting at A gives A, B, C.
                    foreach (XmlNode node in nodes)
                    {
                        if (string.Equals(node.InnerText, sigStartedSkip, StringComparison.InvariantCultureIgnoreCase) && !signals.Contains(node.InnerText))
                        {
                            signals.Add(node.InnerText);
                            // A missing noOfRegs attribute throws here; the catch returns the list
                            // as it stands, holding only the start name.
                            cnt = Convert.ToInt32(node.Attributes["noOfRegs"].Value) - 1;
                        }
                        if (cnt != 0)
                        {
                            if (!signals.Contains(node.InnerText))
                            {
                                signals.Add(node.InnerText);
                                cnt--;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets Signal State Description from xml file.
        /// </summary>
        /// <param name="nso">referenc eobject instance</param>
        /// <param name="state">Signal state instance</param>
        /// <param name="signal">Signal instance</param>
        private void GetPredefinedState(IPCMNavigatorStructureObject nso, ref SignalState state, string signal)
        {
            // The IED type is passed on to GetPredefinedStates, but it only takes effect on the
            // call that first builds the rule cache.
            string productSeriesVersion = "";
            if (nso.Dso.HasProperty("IEDType"))
            {
                productSeriesVersion = nso.Dso.GetPropertyValue("IEDType").ToString();
            }
            Dictionary<int, SignalState> predefinedStates = GetPredefinedStates(nso, signal, productSeriesVersion);
            int id;

            // Applies only when a rule matches the signal and the state's ID parses as an integer.
            // The matched entry's LED, blinking and colour settings then replace the state's,
            // while its ID and Description stay as they are.
            if (predefinedStates != null && int.TryParse(state.ID.ToString(), out id))
            {
                if (predefinedStates.ContainsKey(id))
                {
                    state.ActivateLED = predefinedStates[id].ActivateLED;
                    state.BlinkingLED = predefinedStates[id].BlinkingLED;
                    state.StateColor = predefinedStates[id].StateColor;
                    state.HasPredefinedColor = predefinedStates[id].HasPredefinedColor;
                }
            }
        }

        /// <summary>
        /// Gets Predefined States for given signal of a given IED.
        /// </summary>
        /// <param name="nso">Reference Object.</param>
        /// <param name="signal">Signal for which the predefined states are fetched</param>
        /// <param name="iedType">IED type</param>
        /// <returns></returns>
        private Dictionary<int, SignalState> GetPredefinedStates(IPCMNavigatorStructureObject nso, string signal, string iedType)
        {
            Dictionary<int, SignalState> state;
            // The cache is built once, from the FilterRules children of the IED whose type was
            // passed on that first call.
            if (PredefinedSignalStatesDictionary == null)
            {
                try
                {
                    PredefinedSignalStatesDictionary = new Dictionary<Regex, Dictionary<int, SignalState>>();
                    string path = "/Monitoring/FilterRules/IED[@type='" + iedType + "']/*";
                    XmlNodeList nodes = XMLHandler.GetXPathNodes(xFilter, path);

                    nodes = XMLHandler.GetXPathNodes(xFilter, path);
                    foreach (XmlNode node in nodes)
                    {
                        // Turns the rule name into an anchored regex in which * matches any run
                        // and ? matches one optional character. "Sig*_St?" becomes "^Sig.*_St.?$",
                        // which matches "Sig12_St" and "Sig_St1"; all other characters are matched
                        // literally.
                        string regexString = "^" + Regex.Escape(node.Attributes["name"].Value).Replace("\\*", ".*").Replace("\\?", ".?") + "$";
                        state = new Dictionary<int, SignalState>();
                        foreach (XmlNode tag in node.ChildNodes)
                        {
                            SignalState currentState = new SignalState();

                            // The state ID is the tag's inner text, and non-numeric text gives 0.
                            if (tag.InnerText != null)
                            {
                                int parsedInt;
                                int.TryParse(tag.InnerText, out parsedInt);
                                currentState.ID = parsedInt;
                            }

                            // Green, Red and Yellow set a predefined colour. "None" and any other
                            // value give gray without marking the colour as predefined.
                            if (tag.Attributes["type"] != null)
                            {
                                switch (tag.Attributes["type"].Value)
                                {
                                    case "None":
                                        currentState.StateColor = System.Drawing.Color.Gray;
                                        break;
                                    case "Green":
                                        currentState.StateColor = System.Drawing.Color.Green;
                                        currentState.HasPredefinedColor = true;
                                        break;
                                    case "Red":
                                        currentState.StateColor = System.Drawing.Color.Red;
                                        currentState.HasPredefinedColor = true;
                                        break;
                                    case "Yellow":
                                        currentState.StateColor = System.Drawing.Color.Yellow;
                                        currentState.HasPredefinedColor = true;
                                        break;
                                    default:
                                        currentState.StateColor = System.Drawing.Color.Gray;
                                        break;
                                }
                            }

                            // The LED is switched on only by an active attribute that parses as
                            // true; an unparseable value leaves it off.
                            if (tag.Attributes["active"] != null)
                            {
                                bool tempActive;
                                bool.TryParse(tag.Attributes["active"].Value, out tempActive);
                                currentState.ActivateLED = tempActive;
                            }

                            // Dictionary.Add throws when a rule has a second state with the same
                            // ID, and the catch turns that into null. The cache is then left
                            // partly filled and not null, so later calls match against it without
                            // rebuilding.
                            state.Add((int)currentState.ID, currentState);
                        }
                        PredefinedSignalStatesDictionary.Add(new Regex(regexString), state);
                    }
                }
                catch
                {
                    return null;
                }
            }

            // The first regex in enumeration order that matches the whole signal name wins. With
            // no match the result is null, which GetPredefinedState treats as no rule.
            foreach (KeyValuePair<Regex, Dictionary<int, SignalState>> temppair in PredefinedSignalStatesDictionary)
            {
                if (temppair.Key.IsMatch(signal))
                {
                    return temppair.Value;
                }
            }
            return null;
        }

        private Regex Read_SignalStateSetupChoice(IPCMNavigatorStructureObject nso, string signal, string iedType)
        {
            if (PredefinedSignalStatesDictionary == null)
            {
                return null;
            }
            if (PredefinedSignalStatesCondition == null)
            {
                PredefinedSignalStatesCondition = new Dictionary<string, string>();
            }

            try
            {
                foreach (KeyValuePair<Regex, Dictionary<int, SignalState>> temppair in PredefinedSignalStatesDictionary)
                {
                    if (temppair.Key.IsMatch(signal))
                    {

                        string tzDescription = temppair.Value[0].Description;
                        if (tzDescription.Contains("="))
                        {
                            string[] tzValues = tzDescription.Split('=');
                            string content = tzValues[0].Trim();
                            content = content + "*=*" + PredefinedSignalStatesCondition[content];
                            string regexString = "^" + Regex.Escape(content).Replace("\\*", ".*").Replace("\\?", ".?") + "$";
                            return new Regex(regexString);
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return null;
        }

        /// <summary>
        /// Destroys the XML Document.
        /// </summary>
        public void DestroyHandler()
        {
            // After this call, GetSignals, GetFirstInnerText, GetModules and GetModulesWithCases
            // dereference a null document on this instance. xFilter and the cached lists are kept.
            xDoc = null;
        }
        
	}
}
