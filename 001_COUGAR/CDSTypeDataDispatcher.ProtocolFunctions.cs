/*
 * Groups the default mapping signal names by their first two dot-separated segments, and for each
 * group builds two function block types: a visible one and a hidden twin whose name has a "CMT_"
 * prefix. Each block gets one Boolean input signal per mapped name. Category, description and
 * signal texts come from the matching logical node XML in lnHash and are translated through the
 * resource manager, trying the exact key, then a lowercase key, then the raw text. Shared instance
 * fields such as _fnBlockName, _description and _name are set just before each constructor reads
 * them, so the order of assignments matters. The _IFunctionBlockType_v2 and _ISignalType_v3 flags
 * choose which block and signal classes are built, and finished blocks go into funcBlocks keyed by
 * their TypeObjectId string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.Xml;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;

using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;


namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
	/// <summary>
	/// Dynamic dispatcher for CDS creation.
	/// </summary>
	public partial class CDSTypeDataDispatcher : IPCMCDSTypeData
	{
		/// <summary>
		/// lnHash maps a group key such as "LD0.PTOC1" to its logical node XmlNode and must hold at
		/// least one XmlNode value, because its document is dereferenced for the namespace manager.
		/// counter is increased once for each block added to funcBlocks. The only return shown is
		/// true.
		/// </summary>
		private bool AddProtocolFunctions(ref Hashtable funcBlocks, Hashtable lnHash, ref int counter, List<string> defaultMappings, ResourceManager resManager, ref List<string> gdeSignals)
		{

			// Maps each group key to its signal names, which keep the order they have in
			// defaultMappings.
			Dictionary<string, List<string>> funcBlsDictionary = new Dictionary<string, List<string>>();

			string FBlockName = string.Empty;
			List<string> lastFBList = new List<string>();
			string fbDescription = string.Empty;

			// Scratch element passed to every StoreGuid call in this method.
			XmlNode tempNode = xDoc.CreateElement("temp");
			XmlNode singleLNNode = null;

			string[] doiElements=null;
			const char separator = '.';
			string xPath = string.Empty;
			string doiDesc = string.Empty;
			string doiInst = string.Empty;
			string doiIntDescSubString = string.Empty;
			string lnInst = string.Empty;
            // Number of trailing digits in the second path segment. It is not reset between
            // signals, so an all-digit segment keeps the previous signal's value, or -1.
            int strInstLength = -1;
			int intInst = -1;
			#region Create funcBlock info
			foreach (string signalName in defaultMappings)
			{
				FBlockName = string.Empty;
				// For example, "LD0.PTOC1.Op.general" becomes "LD0.PTOC1". A name with fewer than
				// two segments makes String.Join throw ArgumentOutOfRangeException, because
				// startIndex plus count would exceed the array length.
				FBlockName = String.Join(".",signalName.Split('.'),0,2);
				
				if (funcBlsDictionary.ContainsKey(FBlockName))
				{
					funcBlsDictionary[FBlockName].Add(signalName);
				}
				else
				{
					funcBlsDictionary.Add(FBlockName,new List<string>());
					funcBlsDictionary[FBlockName].Add(signalName);
				}
			}
			#endregion

			#region Find logicalnodetype

			// Any one value will do here. It only supplies the OwnerDocument for the namespace
			// manager used by every later XPath query.
			XmlNode xNode = null;
			foreach (object node2 in lnHash.Values)
			{
				xNode = node2 as XmlNode;
				break;
			}
			
			#endregion

			XmlNamespaceManager nsMgr = GetNameSpaceMngr(xNode.OwnerDocument);

			//Create function block type for each function and fill with all default signals
			foreach (string _fnBlockName2 in funcBlsDictionary.Keys)
			{
				singleLNNode = null;
				// The Hashtable indexer yields null for a missing key, so groups with no logical
				// node keep the default category and an empty description.
				if(lnHash[_fnBlockName2]!=null)
				{
					singleLNNode = (XmlNode)lnHash[_fnBlockName2];
				}


				//Add metadata information class
				_logicType = (LogicType)(-1);
				_pcmDataVisibility = PCMDataVisibility.CbwVisible;
				_isSystemFunc = true;
				
				string parameterType = "CMT specific";
				
				

				// The trailing space becomes part of the block name and of the StoreGuid key, so
				// the generated ID depends on it.
				_fnBlockName = _fnBlockName2 + " ";
				_fnBlockCategory = "CMT specific functions";
				string lname="";
				if (singleLNNode != null)
				{
					#region Add attributes to metadata class
					// The category is taken from the parent node's desc attribute when it exists,
					// otherwise from its inst attribute. If desc is absent, inst must be present
					// or this throws.
					if (singleLNNode.ParentNode.Attributes["desc"] != null)
					{
						if (!String.IsNullOrEmpty(resManager.GetString(singleLNNode.ParentNode.Attributes["desc"].Value)))
							_fnBlockCategory = resManager.GetString(singleLNNode.ParentNode.Attributes["desc"].Value);
						else if (!String.IsNullOrEmpty(resManager.GetString(singleLNNode.ParentNode.Attributes["desc"].Value.ToLowerInvariant())))
							_fnBlockCategory = resManager.GetString(singleLNNode.ParentNode.Attributes["desc"].Value.ToLowerInvariant());
						else
							_fnBlockCategory = singleLNNode.ParentNode.Attributes["desc"].Value;
					}
					else if (!String.IsNullOrEmpty(resManager.GetString(singleLNNode.ParentNode.Attributes["inst"].Value)))
						_fnBlockCategory = resManager.GetString(singleLNNode.ParentNode.Attributes["inst"].Value);
					else if (!String.IsNullOrEmpty(resManager.GetString(singleLNNode.ParentNode.Attributes["inst"].Value.ToLowerInvariant())))
						_fnBlockCategory = resManager.GetString(singleLNNode.ParentNode.Attributes["inst"].Value.ToLowerInvariant());
					else
						_fnBlockCategory = singleLNNode.ParentNode.Attributes["inst"].Value;
					#endregion
				}
				_fnBlockDescription = string.Empty;
				if (singleLNNode != null)
				{
					try
					{
						// A missing lnType attribute throws here and the exception is swallowed,
						// so lname stays empty.
						if (!String.IsNullOrEmpty(singleLNNode.Attributes["lnType"].Value))
						{
							lname = singleLNNode.Attributes["lnType"].Value;
						}
					}
					catch { }
					#region Add attributes to metadata class
					if (singleLNNode.Attributes["desc"] != null)
					{
						if (!String.IsNullOrEmpty(resManager.GetString(singleLNNode.Attributes["desc"].Value)))
						{
							_fnBlockDescription = resManager.GetString(singleLNNode.Attributes["desc"].Value);
						}
						else if (!String.IsNullOrEmpty(resManager.GetString(singleLNNode.Attributes["desc"].Value.ToLowerInvariant())))
							_fnBlockDescription = resManager.GetString(singleLNNode.Attributes["desc"].Value.ToLowerInvariant());
						else
							_fnBlockDescription = singleLNNode.Attributes["desc"].Value;
					}
					#endregion
				}
				// Blocks call StoreGuid with true and signals call it with false. The key text is
				// the block name, or the "CMT_" name for the twin.
				_funcOID = this.StoreGuid(tempNode, _fnBlockName, true);

				_maxNoInstances = 1;
				_fbVersion = "A";
				// The version defaults to "A". It takes the Version of the first existing block
				// whose InternalTypeName matches the group key, ignoring case.
				foreach (IFunctionBlockType ifb in funcBlocks.Values)
				{
					if (string.Compare(ifb.InternalTypeName, _fnBlockName2, System.StringComparison.InvariantCultureIgnoreCase) == 0)
					{
						_fbVersion = ifb.Version;
						break;
					}
				}

				FunctionBlockType funcBlock = null;
				FunctionBlockType funcBlock2 = null;
				
				FunctionBlockType_v2 funcBlock_v2 = null;
				FunctionBlockType_v2 funcBlock2_v2 = null;

				string categoryDesc = "";
				string lnTypeInstance = _fnBlockName;

				//New condition check for version added
				//Upgrade Code start
				if (_IFunctionBlockType_v2)
				{
					funcBlock_v2 = new FunctionBlockType_v2(_funcOID, _fnBlockName, _fnBlockDescription, this as IPCMCDSTypeData, _fnBlockCategory, _maxNoInstances, counter, _fbVersion, _isSystemFunc, _logicType, parameterType, _pcmDataVisibility, _fnBlockName2,false, categoryDesc, lnTypeInstance);
					funcBlock2_v2 = new FunctionBlockType_v2(this.StoreGuid(tempNode, "CMT_" + _fnBlockName, true), "CMT_" + _fnBlockName, _fnBlockDescription, this as IPCMCDSTypeData, _fnBlockCategory, _maxNoInstances, counter, _fbVersion, _isSystemFunc, _logicType, parameterType, _pcmDataVisibility, _fnBlockName2, false, categoryDesc, lnTypeInstance);
				}
				else
				{
					funcBlock = new FunctionBlockType(_funcOID, _fnBlockName, _fnBlockDescription, this as IPCMCDSTypeData, _fnBlockCategory, _maxNoInstances, counter, _fbVersion, _isSystemFunc, _logicType, parameterType, _pcmDataVisibility, _fnBlockName2,false);
					funcBlock2 = new FunctionBlockType(this.StoreGuid(tempNode, "CMT_" + _fnBlockName, true), "CMT_" + _fnBlockName, _fnBlockDescription, this as IPCMCDSTypeData, _fnBlockCategory, _maxNoInstances, counter, _fbVersion, _isSystemFunc, _logicType, parameterType, _pcmDataVisibility, _fnBlockName2,false);
				}
				//Upgrade Code end

				_timeDriven = false;
				#region set scale time
				// The cycle time is 3, or 2.5 when IsACTAvailable reports true for iedNso.
				this._cycleTime = 3;
				if (ConPackUtilities.ConPackUtilities.IsACTAvailable(this.iedNso))
				{
					_cycleTime = 2.5;
				}
				#endregion

				List<int> instanceNos = new List<int>();

				// _maxNoInstances was set to 1 above, so the else branch runs and adds the single
				// instance number that GetFbInstNo derives from the group key.
				if (_maxNoInstances > 1)
				{
					for (int j = 0; j < _maxNoInstances; j++)
						instanceNos.Add(j);
				}
				else if (_maxNoInstances > 0)
					instanceNos.Add(ConPackUtilities.ConPackUtilities.GetFbInstNo(_fnBlockName2));

				// The string is converted to the integer 2 when the PID instance is added.
				_executionOrders = "2";
				CreationRule fbCreationRule = new CreationRule(_cycleTime, _timeDriven, _maxNoInstances);
				fbCreationRule.AddPidFNInstance(instanceNos, Convert.ToInt32(_executionOrders), false);

				//New condition check for version added
				//Upgrade Code start
				if (_IFunctionBlockType_v2)
				{
					// Both blocks receive the same CreationRule instance.
					funcBlock_v2.AddCreationRule(fbCreationRule);
					funcBlock2_v2.AddCreationRule(fbCreationRule);
				}
				else
				{
					funcBlock.AddCreationRule(fbCreationRule);
					funcBlock2.AddCreationRule(fbCreationRule);
				}
				//Upgrade Code end


				#region Create Signal
				signalTypeCounter = 0;
				foreach (string defaultSignal in funcBlsDictionary[_fnBlockName2])
				{
					{
						// The raw signal path starts out as name and description. fbDescription
						// keeps that raw path for the GUID keys and the gdeSignals lookup, even
						// after _description is replaced by text from the XML.
						fbDescription = string.Empty;
						
						_description = defaultSignal;
						fbDescription = defaultSignal;
						
						_name = defaultSignal;
                        if (singleLNNode != null)
						{
							#region Create PCM attributes
							if (singleLNNode != null)
							{
								doiDesc = string.Empty;
								doiInst = string.Empty;
							}

							// "LD0.PTOC1.Op.general" splits into four elements. The third element,
							// "Op", picks the DOI child of the logical node.
							doiElements = defaultSignal.Split(separator);
							xPath = "/";
							if (doiElements.Length > 2)
							{
								try
								{
									// Scans suffixes of the second segment from the end. For
									// "PTOC1", pos=5 gives "1", which parses. pos=4 gives "C1",
									// which fails, so strInstLength = 5 - 4 = 1.
									for (int pos = doiElements[1].Length; pos > 0; pos--)
									{
										if (!int.TryParse(doiElements[1].Substring(pos - 1), out intInst))
										{
											strInstLength = doiElements[1].Length - pos;
											break;
										}
									}
								}
								catch
								{ }
								// With "XPTOC1" and one trailing digit, 6 - 1 - 4 = 1, so lnInst
								// is "1" and doiInst is "X", the part before the last four letters
								// and the digits.
								if (doiElements[1].Length - strInstLength - 4 >= 0)
								{
									lnInst = doiElements[1].Substring(doiElements[1].Length - strInstLength);
									doiInst = doiElements[1].Substring(0, doiElements[1].Length - strInstLength - 4);
								}
								// The "local" prefix is resolved through nsMgr. With two or fewer
								// segments xPath stays "/", which selects the document node. That
								// node has no attributes, so doiDesc stays empty.
								xPath = "child::local:DOI[@name = '" + doiElements[2] + "']";
							}
							
							
							if (singleLNNode != null)
							{
								XmlNode DOINode = singleLNNode.SelectSingleNode(xPath, nsMgr);
								if (DOINode != null && DOINode.Attributes != null && DOINode.Attributes["desc"] != null)
								{
									doiDesc = DOINode.Attributes["desc"].Value;
								}
							}
								// The same exact, lowercase, raw lookup order applies as for
								// blocks. Each accepted text is also shortened into _name. When
								// nothing matches, the raw-path defaults from above remain.
								if (!String.IsNullOrEmpty(resManager.GetString(doiDesc)))
								{
									_description = resManager.GetString(doiDesc);
									_name = GetShortSignalNameFromDescription(_description);
								}
								else if (!String.IsNullOrEmpty(resManager.GetString(doiDesc.ToLowerInvariant())))
								{
									_description = resManager.GetString(doiDesc.ToLowerInvariant());
									_name = GetShortSignalNameFromDescription(_description);
								}
								else if (!String.IsNullOrEmpty(doiDesc))
								{
									_description = doiDesc;
									_name = GetShortSignalNameFromDescription(_description);
                                }
								//Add instance number to DescriptionAttribute
								try
								{
									// Runs only when lname is set, the path has more than three
									// segments and doiIntDescSubString is non-empty. Any exception
									// in this block is swallowed.
									if (!String.IsNullOrEmpty(lname) && doiElements.Length > 3 && !String.IsNullOrEmpty(doiIntDescSubString))
									{
										if (!String.IsNullOrEmpty(resManager.GetString(doiIntDescSubString)))
										{
											_description = _description + " " + resManager.GetString(doiIntDescSubString);
											_name = GetShortSignalNameFromDescription(_description);
										}
										else if (!String.IsNullOrEmpty(resManager.GetString(doiIntDescSubString.ToLowerInvariant())))
										{
											_description = _description + " " + resManager.GetString(doiDesc.ToLowerInvariant());
											_name = GetShortSignalNameFromDescription(_description);
										}
										else if (!String.IsNullOrEmpty(doiIntDescSubString))
										{
											_description = _description + " " + doiIntDescSubString;
											_name = GetShortSignalNameFromDescription(_description);
										}
									}
								}
								catch
								{ }
							
							#endregion
						}
						

						// Every signal is a constant Boolean input with default "1" and Boolean as
						// its only allowed data type. signalTypeCounter was reset per block, so
						// display order starts at 1 in each block.
						_dataType = (int)CDSDataType.Boolean;
						signalTypeCounter++;
						_displayOrder = signalTypeCounter;
						_formatCaption = "CMT signal";
						_unitType = 1;
						_visibility = 1;
						_type = 1;
						_defaultValue = "1";
						_isConnectionMandatory = false;
						this._allowedDataTypes = new int[] { (int)CDSDataType.Boolean };
						_signalQuantity = Quantity.Constant;
						_signalPcmDataVisibility = PCMDataVisibility.CbwVisible;
						
						// Membership is tested with the raw path. A match adds the
						// CBWCbwInputSignal flag on top of CbwVisible.
						if (gdeSignals.Contains(fbDescription))
						{
							_signalPcmDataVisibility = _signalPcmDataVisibility | PCMDataVisibility.CBWCbwInputSignal;
						}
						_signalDirection = Direction.Input;

						//New condition check for version added
						//Upgrade Code start
						if (_IFunctionBlockType_v2)
						{
							// The signal ID key is the block's internal type name, the raw path,
							// "--" and the direction name. The twin signal uses the same key with
							// "_CMT" appended and a name ending in "_CMT".
							_signalObjOid = StoreGuid(tempNode, funcBlock_v2.InternalTypeName + fbDescription + "--" + _signalDirection, false);
						}
						else
						{
							_signalObjOid = StoreGuid(tempNode, funcBlock.InternalTypeName + fbDescription + "--" + _signalDirection, false);
						}
						//Upgrade Code end

						//New condition check for version added
						//Upgrade Code start

						if (_IFunctionBlockType_v2)
						{
							// _ISignalType_v3 is only consulted for v2 blocks. v3 signals
							// additionally carry _udnNameRef and _gridVisibility.
							if (_ISignalType_v3)
							{
								Signal_v3 ipcmSignal3_1 = new Signal_v3(_signalObjOid, _name,
													_description,

													_dataType,
													_displayOrder,
													_formatCaption,

													_type,
													_unitType,
													_visibility,
													this,
													_defaultValue,
													_isConnectionMandatory,
													_allowedDataTypes,
													_signalDirection,
													_signalQuantity,
													_signalPcmDataVisibility,
													fbDescription,
													false,
													_udnNameRef,
													_gridVisibility);


								Signal_v3 ipcmSignal3_2 = new Signal_v3(StoreGuid(tempNode, funcBlock_v2.InternalTypeName + fbDescription + "--" + _signalDirection + "_CMT", false), _name + "_CMT",
													_description,

													_dataType,
													_displayOrder,
													_formatCaption,

													_type,
													_unitType,
													_visibility,
													this,
													_defaultValue,
													_isConnectionMandatory,
													_allowedDataTypes,
													_signalDirection,
													_signalQuantity,
													_signalPcmDataVisibility,
													fbDescription,
													false,
													_udnNameRef,
													_gridVisibility);

								
								// The first signal goes into the visible block and the "_CMT"
								// signal into the hidden twin.
								funcBlock_v2.AddSignal(ipcmSignal3_1);
								funcBlock2_v2.AddSignal(ipcmSignal3_2);
							}
							else
							{
								Signal ipcmSignal_1 = new Signal(_signalObjOid, _name,
													_description,

													_dataType,
													_displayOrder,
													_formatCaption,

													_type,
													_unitType,
													_visibility,
													this,
													_defaultValue,
													_isConnectionMandatory,
													_allowedDataTypes,
													_signalDirection,
													_signalQuantity,
													_signalPcmDataVisibility,
													fbDescription,
													false);


								Signal ipcmSignal_2 = new Signal(StoreGuid(tempNode, funcBlock_v2.InternalTypeName + fbDescription + "--" + _signalDirection + "_CMT", false), _name + "_CMT",
													_description,

													_dataType,
													_displayOrder,
													_formatCaption,

													_type,
													_unitType,
													_visibility,
													this,
													_defaultValue,
													_isConnectionMandatory,
													_allowedDataTypes,
													_signalDirection,
													_signalQuantity,
													_signalPcmDataVisibility,
													fbDescription,
													false);

								funcBlock_v2.AddSignal(ipcmSignal_1);
								funcBlock2_v2.AddSignal(ipcmSignal_2);
							}
						}
						else
						{
							Signal ipcmSignal_1 = new Signal(_signalObjOid, _name,
							_description,

							_dataType,
							_displayOrder,
							_formatCaption,

							_type,
							_unitType,
							_visibility,
							this,
							_defaultValue,
							_isConnectionMandatory,
							_allowedDataTypes,
							_signalDirection,
							_signalQuantity,
							_signalPcmDataVisibility,
							fbDescription,
							false);


							Signal ipcmSignal_2 = new Signal(StoreGuid(tempNode, funcBlock.InternalTypeName + fbDescription + "--" + _signalDirection + "_CMT", false), _name + "_CMT",
												_description,

												_dataType,
												_displayOrder,
												_formatCaption,

												_type,
												_unitType,
												_visibility,
												this,
												_defaultValue,
												_isConnectionMandatory,
												_allowedDataTypes,
												_signalDirection,
												_signalQuantity,
												_signalPcmDataVisibility,
												fbDescription,
												false);


							funcBlock.AddSignal(ipcmSignal_1);
							funcBlock2.AddSignal(ipcmSignal_2);
						}
						//Upgrade Code end
					}
				}

				#endregion

				//New condition check for version added
				//Upgrade Code start
				if (_IFunctionBlockType_v2)
				{
					// A block is added only if its ID is not yet a key in funcBlocks and its name
					// was not already added during this call.
					if (!funcBlocks.ContainsKey(funcBlock_v2.TypeObjectId.ToString()))
					{
						if (!lastFBList.Contains(_fnBlockName))
						{
							funcBlocks.Add(funcBlock_v2.TypeObjectId.ToString(), funcBlock_v2);
							lastFBList.Add(_fnBlockName);
							counter++;
						}
					}
					else
					{
						// On an ID collision the new block is not stored. Instead its signals are
						// copied into the existing entry, which is cast to FunctionBlockType, and
						// each signal's failure is caught separately so the rest still get added.
						PCMToolMessage mess = new PCMToolMessage("Two functions had the same guid: " + funcBlock_v2.Name + ". Adding protocol signals...", Category.Warning);
						foreach (ISignalType st in funcBlock_v2.GetSignalTypeDescriptors(Direction.Bidirectional))
						{
							try
							{
								((FunctionBlockType)funcBlocks[funcBlock_v2.TypeObjectId.ToString()]).AddSignal(st);
							}
							catch (Exception e)
							{
								PCMToolMessage message = new PCMToolMessage("Adding protocol signals failed. " + e.Message, Category.Warning);

							}
						}
					}

					if (!funcBlocks.ContainsKey(funcBlock2_v2.TypeObjectId.ToString()) && !lastFBList.Contains("CMT_" + _fnBlockName))
					{
						// The twin is stored with Visibility None under the same ID and name
						// checks. On a collision it is skipped, and its signals are not merged.
						funcBlock2_v2.Visibility = PCMDataVisibility.None;
						funcBlocks.Add(funcBlock2_v2.TypeObjectId.ToString(), funcBlock2_v2);
						lastFBList.Add("CMT_" + _fnBlockName);
						counter++;
					}
				}
				else
				{
					if (!funcBlocks.ContainsKey(funcBlock.TypeObjectId.ToString()))
					{
						if (!lastFBList.Contains(_fnBlockName))
						{
							funcBlocks.Add(funcBlock.TypeObjectId.ToString(), funcBlock);
							lastFBList.Add(_fnBlockName);
							counter++;
						}
					}
					else
					{
						PCMToolMessage mess = new PCMToolMessage("Two functions had the same guid: " + funcBlock.Name + ". Adding protocol signals...", Category.Warning);
						// GetSignalTypeDescriptors is called with Direction.Bidirectional to
						// collect the signals copied into the existing block.
						foreach (ISignalType st in funcBlock.GetSignalTypeDescriptors(Direction.Bidirectional))
						{
							try
							{
								((FunctionBlockType)funcBlocks[funcBlock.TypeObjectId.ToString()]).AddSignal(st);
							}
							catch (Exception e)
							{
								PCMToolMessage message = new PCMToolMessage("Adding protocol signals failed. " + e.Message, Category.Warning);

							}
						}
					}

					if (!funcBlocks.ContainsKey(funcBlock2.TypeObjectId.ToString()) && !lastFBList.Contains("CMT_" + _fnBlockName))
					{
						// Same rule as the v2 branch: the twin is added hidden and counted only
						// when both checks pass.
						funcBlock2.Visibility = PCMDataVisibility.None;
						funcBlocks.Add(funcBlock2.TypeObjectId.ToString(), funcBlock2);
						lastFBList.Add("CMT_" + _fnBlockName);
						counter++;
					}
				}
				//Upgrade Code end




			}

			// The return value is constant, so callers learn about results only through
			// funcBlocks, counter and the shared fields.
			return true;
		}

		/// <summary>
		/// Descriptions of 50 characters or fewer come back unchanged. Longer ones are rebuilt word
		/// by word, keeping each word whose addition keeps the result under 50 characters, so a
		/// later short word can still fit after a long one is skipped. The result then ends with a
		/// space. For ten five-letter words (59 characters), eight fit at 48 characters and the
		/// ninth would make 54, so both remaining words are dropped. A null description throws
		/// inside the try, and an empty string is returned.
		/// </summary>
		private string GetShortSignalNameFromDescription(string _description)
		{
			string _name = string.Empty;
			try
			{
				if (_description.Length > 50)
				{
					foreach (string names in _description.Split(' '))
					{
						if ((_name + names + " ").Length < 50)
							_name = _name + names + " ";
					}
				}
				else
				{
					_name = _description;
				}
			}
			catch { }
			return _name;
		}
	}
}
