/*
 * Builds signal descriptors for function block types from signal XML nodes and, when one is given,
 * the logical-node (LN) element they map to. Each CreateSignalType overload either matches the
 * signal's dotted path text against the LN's DOI/DAI children, falls back to the signal node's own
 * attributes, or treats the node as a logic signal when no LN element exists. Intermediate values
 * travel through shared instance fields such as _name, _description, _displayOrder and
 * _signalPcmDataVisibility, which are overwritten on every call and then passed to the Signal or
 * Signal_v3 constructor, so one call must finish before the next starts. The protocolSignals list
 * is shared across calls and shrinks as pins are matched, so the order in which signals are
 * processed decides which one takes the protocol flags. FetchSignalVisibility computes the flags
 * from a view attribute for the _v2 overload, and FindSignalsFromMenus flattens nested menu
 * elements into a list of signal nodes.
 */
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using System.Xml;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Utility.Exceptions;
using System.Resources;
using DRAVEVIO.PCM.COUGAR.ObjectTypes;
using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using System;
using System.Security.Cryptography;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    public partial class CDSTypeDataDispatcher : IPCMCDSTypeData
    {
        /// <summary>
        /// Computes the visibility flags used by the FunctionBlockType_v2 overload of
        /// CreateSignalType. It starts from the value 3, adjusts it by the view, then adds the bits
        /// of 412 if the signal name is listed in protocolSignals. The list is shared across calls
        /// and entries are removed as they match, so the first signal with a given name takes the
        /// protocol bits and later signals with the same name do not.
        /// </summary>
        private PCMDataVisibility FetchSignalVisibility(string signalName, string view, ref List<string> protocolSignals)
        {
            //Set the default PCM variable visibility state
            PCMDataVisibility pcmDataVisibility = (PCMDataVisibility)3;


            try
            {
                //if Hierarchy View is 'STA', then the variable is to be enabled only if the view is STA
                if (view.Equals("STA"))
                {
                    pcmDataVisibility = PCMDataVisibility.None;
                }
                //if Hierarchy View is 'GOOSE', then the variable is to be enabled if the view is either STA or GOOSE
                else if (view.Equals("GOOSE"))
                {
                    // Enum subtraction works on the underlying integer, so the starting value 3
                    // becomes 2 for the GOOSE view; the STA branch above has already replaced the
                    // value with None and never reaches here.
                    pcmDataVisibility = pcmDataVisibility - 1;
                }
                // A null list is accepted and leaves the flags as they are. Contains uses default
                // string equality, which is ordinal and case-sensitive, so the name must match the
                // list entry exactly.
                if (protocolSignals != null && protocolSignals.Contains(signalName))
                {
                    // Bitwise OR keeps whatever the view produced and adds the bits of 412;
                    // removing the name right after means this signal consumes the entry.
                    pcmDataVisibility = pcmDataVisibility | (PCMDataVisibility)412;
                    protocolSignals.Remove(signalName);
                }
                return pcmDataVisibility;
            }
            catch
            {
                // Builds a tool message that names the signal, then rethrows the original
                // exception with its stack intact; a null view reaching view.Equals is one way to
                // get here.
                PCMToolMessage pcmToolMessage = new PCMToolMessage("Error occured while fetching the visibility of signal -- " + signalName, Category.CatchBlockException);
                throw;
            }
        }



        /// <summary>
        /// Adds signals to a FunctionBlockType from one signal XML node. With lnNode, it searches
        /// the LN's DOI and DAI elements for a path equal to the node's inner text and adds a
        /// signal for each match; with no match it may still build one from the node alone. Without
        /// lnNode it builds a logic signal. The Name, Pin and Type attributes are read without null
        /// checks, and Pin must parse as an Int32, so the signal node must carry all three.
        /// </summary>
        private void CreateSignalType(String SignalTypes, int type, ref FunctionBlockType fnBlock, XmlNode signalNode, XmlNode lnNode, string actBlockName, ResourceManager resManager, ref List<string> protocolSignals, bool isStatic)
        {
            // signalFound decides which fallback blocks run after the search; every path that adds
            // a signal sets it, except the final block at the end of the method.
            bool signalFound = false;
            string ldFound = string.Empty;
            bool isLogicPin = false;
            string sourcePin = string.Empty;

            if (lnNode != null)
            {

                // Only direct DOI children of the LN are examined, and within them only direct DAI
                // children; any element nested deeper below a DOI is never visited and so never
                // matches.
                foreach (XmlNode childNode in lnNode.ChildNodes)
                {
                    if (String.Compare(childNode.Name, "DOI", StringComparison.InvariantCulture) == 0)
                    {
                        foreach (XmlNode dai in childNode.ChildNodes)
                        {
                            if (String.Compare(dai.Name, "DAI", StringComparison.InvariantCulture) == 0)
                            {
                                // Reset for each DAI so a value from an earlier iteration cannot
                                // leak in; an absent or empty prefix attribute contributes nothing
                                // to the path.
                                ldFound = string.Empty;
                                if (childNode.ParentNode.Attributes["prefix"] != null && !string.IsNullOrEmpty(childNode.ParentNode.Attributes["prefix"].Value))
                                {
                                    ldFound = childNode.ParentNode.Attributes["prefix"].Value;
                                }
                                // childNode.ParentNode is the LN element, and its parent supplies
                                // the LD inst. The path is
                                // LDinst.prefix+lnClass+LNinst.DOIname.DAIname with the prefix
                                // joined straight onto lnClass, compared case-insensitively with
                                // the signal's inner text. For example LD inst LD1, no prefix,
                                // lnClass PTOC, inst 1, DOI Op and DAI general give
                                // LD1.PTOC1.Op.general. The loops have no break, so every matching
                                // DAI adds its own signal.
                                if (String.Compare(childNode.ParentNode.ParentNode.Attributes["inst"].Value + "." + ldFound + childNode.ParentNode.Attributes["lnClass"].Value + childNode.ParentNode.Attributes["inst"].Value + "." + childNode.Attributes["name"].Value + "." + dai.Attributes["name"].Value, signalNode.InnerText, StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    string description = string.Empty;
                                    // The name is looked up as a resource key as written, then
                                    // lower-cased, and finally the raw Name attribute is used; a
                                    // null or empty resource string counts as not found.
                                    if (!string.IsNullOrEmpty(resManager.GetString(signalNode.Attributes["Name"].Value)))
                                    {
                                        _name = resManager.GetString(signalNode.Attributes["Name"].Value);
                                    }
                                    else if (!string.IsNullOrEmpty(resManager.GetString(signalNode.Attributes["Name"].Value.ToLowerInvariant())))
                                    {
                                        _name = resManager.GetString(signalNode.Attributes["Name"].Value.ToLowerInvariant());
                                    }
                                    else
                                    {
                                        _name = signalNode.Attributes["Name"].Value;
                                    }
                                    // A DOI without a desc attribute makes the .Value access
                                    // throw, and the catch then uses the signal's inner text; a
                                    // desc that has no resource entry is used exactly as written.
                                    try
                                    {
                                        if (string.IsNullOrEmpty(resManager.GetString(childNode.Attributes["desc"].Value)))
                                        {
                                            _description = childNode.Attributes["desc"].Value;
                                        }
                                        else
                                        {
                                            _description = resManager.GetString(childNode.Attributes["desc"].Value);
                                        }
                                    }
                                    catch
                                    {
                                        _description = signalNode.InnerText;
                                    }
                                    if (_description == null)
                                    {
                                        _description = string.Empty;
                                    }
                                    // The full path text becomes the source pin, which both the
                                    // StoreGuid key and the protocolSignals lookup below depend
                                    // on.
                                    sourcePin = signalNode.InnerText;
                                    _dataType = (int)CDSDataType.Boolean;
                                    // signalTypeCounter is instance state that grows by one for
                                    // each signal created, across calls and across both overloads.
                                    signalTypeCounter = signalTypeCounter + 1;
                                    // Pin sets the display order and must be an integer string,
                                    // otherwise Convert.ToInt32 throws FormatException.
                                    _displayOrder = Convert.ToInt32(signalNode.Attributes["Pin"].Value);
                                    // The caption pairs the DOI desc with the DAI name, for
                                    // example desc Operate and DAI general give "Operate,
                                    // general"; without a desc only the DAI name is used.
                                    if (childNode.Attributes["desc"] != null)
                                    {
                                        _formatCaption = childNode.Attributes["desc"].Value + ", " + dai.Attributes["name"].Value;
                                    }
                                    else
                                    {
                                        _formatCaption = dai.Attributes["name"].Value;
                                    }
                                    _unitType = (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Unit.NoUnit;
                                    _visibility = 1;

                                    _type = type;
                                    _defaultValue = signalNode.Attributes["Default"].Value;
                                    _isConnectionMandatory = false;
                                    String datatype = signalNode.Attributes["Type"].Value;


                                    // Only SignalInput maps to Input; every other type value,
                                    // including unknown ones, is treated as Output.
                                    if (_type == (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.SigType.SignalInput)
                                    {
                                        _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Input;
                                    }
                                    else
                                    {
                                        _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output;
                                    }

                                    // Fills the allowed data types, data type and signal quantity
                                    // for this signal from the signal node through out parameters.
                                    this.FetchSignalDetails(signalNode, out _allowedDataTypes, out _dataType, out _signalQuantity);


                                    // The key joins source pin and direction, for example
                                    // LD1.PTOC1.Op.general--Input, so the same pin used as input
                                    // and as output produces two different keys.
                                    _signalObjOid = StoreGuid(signalNode, sourcePin + "--" + _signalDirection.ToString(), false);

                                    // Default PCM Variable visibility
                                    if (!isStatic)
                                    {
                                        _signalPcmDataVisibility = PCMDataVisibility.All;
                                    }
                                    else
                                    {
                                        // Static signals start from the value 412 instead of All
                                        // before the protocol check below.
                                        _signalPcmDataVisibility = (PCMDataVisibility)412;
                                    }
                                    // Apostrophes are removed from both name and description
                                    // before the signal is built, so "Breaker's" becomes
                                    // "Breakers".
                                    if ((_name.Contains("'")))
                                    {
                                        _name = _name.Replace("'", string.Empty);
                                    }
                                    if ((_description.Contains("'")))
                                    {
                                        _description = _description.Replace("'", string.Empty);
                                    }
                                    // This path calls Contains without a null check, so
                                    // protocolSignals must be non-null here. A listed pin is
                                    // removed from the shared list; an unlisted pin whose flags
                                    // include Protocol has 4 subtracted from the value instead.
                                    if (protocolSignals.Contains(sourcePin))
                                    {
                                        protocolSignals.Remove(sourcePin);
                                    }
                                    else if ((_signalPcmDataVisibility & PCMDataVisibility.Protocol) != 0)
                                    {
                                        _signalPcmDataVisibility = _signalPcmDataVisibility - 4;
                                    }
                                    ISignalType sig1 = new Signal(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin,isLogicPin);
                                    fnBlock.AddSignal(sig1);
                                    signalFound = true;
                                }
                            }
                        }
                    }
                }
                // Runs when lnNode was given but no DAI path matched. It is skipped only when
                // iedName equals REF and _connpackVersion is 1.0 or 1.1 (both compared
                // case-insensitively); in every other case a signal is still built from the signal
                // node alone.
                if (!signalFound)
                {
                    if (String.Compare(iedName, "REF", StringComparison.InvariantCultureIgnoreCase) != 0 || (String.Compare(_connpackVersion, "1.1", StringComparison.InvariantCultureIgnoreCase) != 0 && String.Compare(_connpackVersion, "1.0", StringComparison.InvariantCultureIgnoreCase) != 0))
                    {
                        if (!string.IsNullOrEmpty(resManager.GetString(signalNode.Attributes["Name"].Value)))
                        {
                            _name = resManager.GetString(signalNode.Attributes["Name"].Value);
                        }
                        else if (!string.IsNullOrEmpty(resManager.GetString(signalNode.Attributes["Name"].Value.ToLowerInvariant())))
                        {
                            _name = resManager.GetString(signalNode.Attributes["Name"].Value.ToLowerInvariant());
                        }
                        else
                        {
                            _name = signalNode.Attributes["Name"].Value;
                        }
                        // With no matching DOI there is no desc to use, so the path text serves as
                        // description, as caption and as source pin.
                        _description = signalNode.InnerText;
                        if (_description == null)
                        {
                            _description = string.Empty;
                        }

                        sourcePin = signalNode.InnerText;

                        _dataType = (int)CDSDataType.Boolean;
                        signalTypeCounter = signalTypeCounter + 1;
                        _displayOrder = Convert.ToInt32(signalNode.Attributes["Pin"].Value);
                        _formatCaption = _description;
                        _unitType = (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Unit.NoUnit;
                        _visibility = 1;

                        _type = type;
                        // The default value falls back to 0 when the Default attribute is absent.
                        _defaultValue = "0";

                        if (signalNode.Attributes["Default"] != null)
                        {
                            _defaultValue = signalNode.Attributes["Default"].Value;
                        }
                        _isConnectionMandatory = false;
                        String datatype = signalNode.Attributes["Type"].Value;

                        if (_type == (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.SigType.SignalInput)
                        {
                            _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Input;
                        }
                        else
                        {
                            _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output;
                        }

                        this.FetchSignalDetails(signalNode, out _allowedDataTypes, out _dataType, out _signalQuantity);

                        _signalObjOid = StoreGuid(signalNode, sourcePin + "--" + _signalDirection.ToString(), false);

                        // Default PCM Variable visibility
                        if (!isStatic)
                        {
                            _signalPcmDataVisibility = PCMDataVisibility.All;
                        }
                        else
                        {
                            _signalPcmDataVisibility = (PCMDataVisibility)412;
                        }
                        if ((_name.Contains("'")))
                        {
                            _name = _name.Replace("'", string.Empty);
                        }
                        if ((_description.Contains("'")))
                        {
                            _description = _description.Replace("'", string.Empty);
                        }
                        if (protocolSignals.Contains(sourcePin))
                        {
                            protocolSignals.Remove(sourcePin);
                        }
                        else if ((_signalPcmDataVisibility & PCMDataVisibility.Protocol) != 0)
                        {
                            _signalPcmDataVisibility = _signalPcmDataVisibility - 4;
                        }



                        ISignalType sig1 = new Signal(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin,isLogicPin);
                        fnBlock.AddSignal(sig1);
                        signalFound = true;
                    }
                }
            }
            else
            {
                // No LN element means a logic signal. A '!' in the name becomes NOT, so !Trip
                // becomes NOTTrip; the source pin taken from the inner text further down keeps any
                // '!' it contains.
                _name = signalNode.Attributes["Name"].Value;
                if (_name.Contains("!"))
                {
                    _name = _name.Replace("!", "NOT");
                }
                // Empty inner text leaves no source path, so the description becomes
                // parentName.Pin (parent AND with Pin 2 gives AND.2) and the Pin value becomes the
                // source pin.
                if (string.IsNullOrEmpty(signalNode.InnerText))
                {
                    _description = signalNode.ParentNode.Attributes["Name"].Value + "." + signalNode.Attributes["Pin"].Value;
                }
                else
                {
                    _description = signalNode.InnerText;
                }
                if (string.IsNullOrEmpty(signalNode.InnerText))
                {
                    sourcePin = signalNode.Attributes["Pin"].Value;
                }
                else
                {
                    sourcePin = signalNode.InnerText;
                }
                if (_description.Contains("!"))
                {
                    _description = _description.Replace("!", "NOT");
                }
                _dataType = (int)CDSDataType.Boolean;
                signalTypeCounter = signalTypeCounter + 1;
                _displayOrder = Convert.ToInt32(signalNode.Attributes["Pin"].Value);
                // Every logic signal built here gets the same fixed caption.
                _formatCaption = "Logic signal";
                _unitType = (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Unit.NoUnit;
                _visibility = 1;

                _type = type;
                if (signalNode.Attributes["Default"] != null)
                {
                    _defaultValue = signalNode.Attributes["Default"].Value;
                }
                else
                {
                    // Logic signals default to 1 rather than 0 when no Default attribute is given.
                    _defaultValue = "1";
                }
                _isConnectionMandatory = false;
                String datatype = signalNode.Attributes["Type"].Value;


                if (_type == (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.SigType.SignalInput)
                {
                    _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Input;
                }
                else
                {
                    _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output;
                }

                this.FetchSignalDetails(signalNode, out _allowedDataTypes, out _dataType, out _signalQuantity);


                _signalObjOid = StoreGuid(signalNode, sourcePin + "--" + _signalDirection.ToString(), false);

                // Logic signals do not look at isStatic and always start from the value 3 before
                // the protocol check.
                _signalPcmDataVisibility = (PCMDataVisibility)3;
                if (protocolSignals.Contains(sourcePin))
                {
                    protocolSignals.Remove(sourcePin);
                }
                else if ((_signalPcmDataVisibility & PCMDataVisibility.Protocol) != 0)
                {
                    _signalPcmDataVisibility = _signalPcmDataVisibility - 4;
                }
                ISignalType sig1 = new Signal(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin,isLogicPin);
                fnBlock.AddSignal(sig1);
                signalFound = true;
            }
            // Reached only when lnNode was given, no DAI matched, and the REF with version 1.0 or
            // 1.1 condition skipped the fallback above, because every other path sets signalFound.
            // The signal is then built from the Pin attribute and the parent element's Name.
            if (!signalFound)
            {
                _name = signalNode.Attributes["Name"].Value;
                if (_name.Contains("!"))
                {
                    _name = _name.Replace("!", "NOT");
                }
                _description = signalNode.ParentNode.Attributes["Name"].Value + "." + signalNode.Attributes["Pin"].Value;
                if (_description.Contains("!"))
                {
                    _description = _description.Replace("!", "NOT");
                }
                // Here the source pin is the Pin attribute with '!' turned into NOT rather than
                // the inner text, so the StoreGuid key and the protocol lookup use the pin value.
                sourcePin = signalNode.Attributes["Pin"].Value;
                if (sourcePin.Contains("!"))
                {
                    sourcePin = sourcePin.Replace("!", "NOT");
                }

                _dataType = (int)CDSDataType.Boolean;
                signalTypeCounter = signalTypeCounter + 1;
                _displayOrder = Convert.ToInt32(signalNode.Attributes["Pin"].Value);
                // The caption is the parent's Name alone, for example AND, with no pin suffix.
                _formatCaption = signalNode.ParentNode.Attributes["Name"].Value;
                _unitType = (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Unit.NoUnit;
                _visibility = 1;

                _type = type;
                if (signalNode.Attributes["Default"] != null)
                {
                    _defaultValue = signalNode.Attributes["Default"].Value;
                }
                else
                {
                    _defaultValue = "1";
                }
                _isConnectionMandatory = false;
                String datatype = signalNode.Attributes["Type"].Value;


                if (_type == (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.SigType.SignalInput)
                {
                    _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Input;
                }
                else
                {
                    _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output;
                }

                this.FetchSignalDetails(signalNode, out _allowedDataTypes, out _dataType, out _signalQuantity);



                _signalObjOid = StoreGuid(signalNode, sourcePin + "--" + _signalDirection.ToString(), false);

                _signalPcmDataVisibility = (PCMDataVisibility)3;
                if (protocolSignals.Contains(sourcePin))
                {
                    protocolSignals.Remove(sourcePin);
                }
                else if ((_signalPcmDataVisibility & PCMDataVisibility.Protocol) != 0)
                {
                    _signalPcmDataVisibility = _signalPcmDataVisibility - 4;
                }

                ISignalType sig1 = new Signal(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin,isLogicPin);
                fnBlock.AddSignal(sig1);
            }
        }

        /// <summary>
        /// Does the same job for a FunctionBlockType_v2, adding a view attribute, per-pin overrides
        /// in detailedSignalNameMappings and detailedSignalDescMappings, a mandatory attribute and
        /// grid visibility. Visibility always comes from FetchSignalVisibility, and _ISignalType_v3
        /// picks between Signal_v3 and Signal. At most one signal is added from the LN search
        /// because it stops at the first matching DOI.
        /// </summary>
        private void CreateSignalType(String SignalTypes, int type, ref FunctionBlockType_v2 fnBlock_v2, XmlNode signalNode, XmlNode lnNode, string actBlockName, ResourceManager resManager, ref List<string> protocolSignals, bool isStatic)
        {
            bool signalFound = false;
            string ldFound = string.Empty;
            string sourcePin = string.Empty;
            string view = string.Empty;

            bool isLogicPin = false;

            StringBuilder sb;

            XmlNode dai, doi;
            // view stays empty when the attribute is absent, and FetchSignalVisibility then keeps
            // its starting value 3.
            if (signalNode.Attributes["view"] != null)
            {
                view = signalNode.Attributes["view"].Value;
            }
            if (lnNode != null)
            {
                // The path prefix LDinst.prefix+lnClass+LNinst. is built once from lnNode and its
                // parent LD, for example LD1.PTOC1., and passed to GetSignalName for each DOI.
                sb = new StringBuilder();
                sb.Append(lnNode.ParentNode.Attributes["inst"].Value);
                sb.Append(".");
                if (lnNode.Attributes["prefix"] != null && !string.IsNullOrEmpty(lnNode.Attributes["prefix"].Value))
                {
                    ldFound = lnNode.Attributes["prefix"].Value;
                }
                sb.Append(ldFound);
                sb.Append(lnNode.Attributes["lnClass"].Value);
                sb.Append(lnNode.Attributes["inst"].Value);
                sb.Append(".");
                dai = null;
                doi = null;
                // The inner text must have at least three dot-separated parts, or indexing [2]
                // throws IndexOutOfRangeException; LD1.PTOC1.Op.general splits into four tokens
                // with Op at index 2.
                string[] signalTokens = signalNode.InnerText.Split('.'); //Fetching LN.DO.DA
                string actualSignalName = signalTokens[2];

                foreach (XmlNode childNode in lnNode.ChildNodes)
                {
                    // Element names are compared case-insensitively here, while the other overload
                    // uses an exact culture-invariant match. The loop breaks at the first DOI for
                    // which GetSignalName reports a match, so doi is left holding the matched DOI.
                    if (childNode.Name.Equals("DOI", StringComparison.InvariantCultureIgnoreCase))
                    {
                        doi = childNode;
                        signalFound = GetSignalName(childNode, signalNode.InnerText, sb.ToString());
                        if (signalFound)
                        {
                            // dai is assigned the matching DOI itself, so doi and dai are the same
                            // node and the caption below uses the DOI's name attribute.
                            dai = childNode;
                            break;
                        }
                    }
                }
                if (signalFound)
                {
                    sourcePin = signalNode.InnerText;
                    string description = string.Empty;
                    // Name order: a non-empty entry in detailedSignalNameMappings for the full
                    // path wins, then the resource key as written, then lower-cased, then the raw
                    // Name attribute.
                    if (detailedSignalNameMappings.ContainsKey(sourcePin) && !string.IsNullOrEmpty(detailedSignalNameMappings[sourcePin]))
                    {
                        _name = detailedSignalNameMappings[sourcePin];
                    }
                    else if (!string.IsNullOrEmpty(resManager.GetString(signalNode.Attributes["Name"].Value)))
                    {
                        _name = resManager.GetString(signalNode.Attributes["Name"].Value);
                    }
                    else if (!string.IsNullOrEmpty(resManager.GetString(signalNode.Attributes["Name"].Value.ToLowerInvariant())))
                    {
                        _name = resManager.GetString(signalNode.Attributes["Name"].Value.ToLowerInvariant());
                    }
                    else
                    {
                        _name = signalNode.Attributes["Name"].Value;
                    }
                    // Description order follows the same pattern: the mapping first, then the DOI
                    // desc through resources, then the raw desc; a missing desc attribute throws
                    // and falls back to the inner text.
                    try
                    {
                        if (detailedSignalDescMappings.ContainsKey(sourcePin) && !string.IsNullOrEmpty(detailedSignalDescMappings[sourcePin]))
                        {
                            _description = detailedSignalDescMappings[sourcePin];
                        }
                        else if (string.IsNullOrEmpty(resManager.GetString(doi.Attributes["desc"].Value)))
                        {
                            _description = doi.Attributes["desc"].Value;
                        }
                        else
                        {
                            _description = resManager.GetString(doi.Attributes["desc"].Value);
                        }
                    }
                    catch
                    {
                        _description = signalNode.InnerText;
                    }
                    if (_description == null)
                    {
                        _description = string.Empty;
                    }

                    _dataType = (int)CDSDataType.Boolean;
                    signalTypeCounter = signalTypeCounter + 1;
                    _displayOrder = Convert.ToInt32(signalNode.Attributes["Pin"].Value);
                    // For example desc Operate on a DOI named Op gives the caption "Operate, Op".
                    if (doi.Attributes["desc"] != null)
                    {
                        _formatCaption = doi.Attributes["desc"].Value + ", " + dai.Attributes["name"].Value;
                    }
                    else
                    {
                        _formatCaption = dai.Attributes["name"].Value;
                    }
                    _unitType = (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Unit.NoUnit;
                    _visibility = 1;

                    _type = type;
                    _defaultValue = "0";

                    if (signalNode.Attributes["Default"] != null)
                    {
                        _defaultValue = signalNode.Attributes["Default"].Value;
                    }
                    _isConnectionMandatory = false;

                    // mandatory must be a Boolean string such as true or False; other text such as
                    // 1 makes Convert.ToBoolean throw FormatException.
                    if (signalNode.Attributes["mandatory"] != null)
                    {
                        _isConnectionMandatory = Convert.ToBoolean(signalNode.Attributes["mandatory"].Value);
                    }


                    string datatype = signalNode.Attributes["Type"].Value;

                    if (_type == (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.SigType.SignalInput)
                    {
                        _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Input;
                    }
                    else
                    {
                        _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output;
                    }

                    // This FetchSignalDetails overload also takes the view and returns the grid
                    // visibility, which in this file is passed only to Signal_v3.
                    FetchSignalDetails(signalNode, view, out _allowedDataTypes, out _dataType, out _gridVisibility, out _signalQuantity);

                    // Runs before StoreGuid and the constructor, and removes the pin from
                    // protocolSignals, so a later signal with the same pin gets no protocol bits.
                    _signalPcmDataVisibility = this.FetchSignalVisibility(sourcePin, view, ref protocolSignals);

                    _signalObjOid = StoreGuid(signalNode, sourcePin + "--" + _signalDirection.ToString(), false);

                    if ((_name.Contains("'")))
                    {
                        _name = _name.Replace("'", string.Empty);
                    }
                    if ((_description.Contains("'")))
                    {
                        _description = _description.Replace("'", string.Empty);
                    }

                    // _ISignalType_v3 selects Signal_v3, which also receives _udnNameRef and the
                    // grid visibility; either kind is added to fnBlock_v2.
                    if (_ISignalType_v3)
                    {
                        ISignalType_v3 sig1 = new Signal_v3(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin, isLogicPin, _udnNameRef, _gridVisibility);
                        fnBlock_v2.AddSignal(sig1);
                    }
                    else
                    {
                        ISignalType sig1 = new Signal(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin,isLogicPin);
                        fnBlock_v2.AddSignal(sig1);
                    }
                    signalFound = true;
                }
                // When no DOI matched and the REF with version 1.0 or 1.1 condition does not
                // apply, a signal is built from the node alone, with the mappings still taking
                // priority for name and description.
                if (!signalFound)
                {
                    if (String.Compare(iedName, "REF", StringComparison.InvariantCultureIgnoreCase) != 0 || (String.Compare(_connpackVersion, "1.1", StringComparison.InvariantCultureIgnoreCase) != 0 && String.Compare(_connpackVersion, "1.0", StringComparison.InvariantCultureIgnoreCase) != 0))
                    {

                        string description = string.Empty;
                        sourcePin = signalNode.InnerText;

                        if (detailedSignalNameMappings.ContainsKey(sourcePin) && !string.IsNullOrEmpty(detailedSignalNameMappings[sourcePin]))
                        {
                            _name = detailedSignalNameMappings[sourcePin];
                        }
                        else if (!string.IsNullOrEmpty(resManager.GetString(signalNode.Attributes["Name"].Value)))
                        {
                            _name = resManager.GetString(signalNode.Attributes["Name"].Value);
                        }
                        else if (!string.IsNullOrEmpty(resManager.GetString(signalNode.Attributes["Name"].Value.ToLowerInvariant())))
                        {
                            _name = resManager.GetString(signalNode.Attributes["Name"].Value.ToLowerInvariant());
                        }
                        else
                        {
                            _name = signalNode.Attributes["Name"].Value;
                        }

                        if (detailedSignalDescMappings.ContainsKey(sourcePin) && !string.IsNullOrEmpty(detailedSignalDescMappings[sourcePin]))
                        {
                            _description = detailedSignalDescMappings[sourcePin];
                        }
                        else
                        {
                            _description = signalNode.InnerText;
                        }
                        if (_description == null)
                        {
                            _description = string.Empty;
                        }


                        _dataType = (int)CDSDataType.Boolean;
                        signalTypeCounter = signalTypeCounter + 1;
                        _displayOrder = Convert.ToInt32(signalNode.Attributes["Pin"].Value);
                        // The caption equals the description, so a mapped description also becomes
                        // the caption.
                        _formatCaption = _description;
                        _unitType = (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Unit.NoUnit;
                        _visibility = 1;

                        _type = type;
                        _defaultValue = "0";

                        if (signalNode.Attributes["Default"] != null)
                        {
                            _defaultValue = signalNode.Attributes["Default"].Value;
                        }
                        _isConnectionMandatory = false;

                        if (signalNode.Attributes["mandatory"] != null)
                        {
                            _isConnectionMandatory = Convert.ToBoolean(signalNode.Attributes["mandatory"].Value);
                        }

                        String datatype = signalNode.Attributes["Type"].Value;

                        if (_type == (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.SigType.SignalInput)
                        {
                            _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Input;
                        }
                        else
                        {
                            _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output;
                        }

                        FetchSignalDetails(signalNode, view, out _allowedDataTypes, out _dataType, out _gridVisibility, out _signalQuantity);
                        _signalPcmDataVisibility = this.FetchSignalVisibility(sourcePin, view, ref protocolSignals);
                        _signalObjOid = StoreGuid(signalNode, sourcePin + "--" + _signalDirection.ToString(), false);

                        if ((_name.Contains("'")))
                        {
                            _name = _name.Replace("'", string.Empty);
                        }
                        if ((_description.Contains("'")))
                        {
                            _description = _description.Replace("'", string.Empty);
                        }
                        if (_ISignalType_v3)
                        {
                            ISignalType_v3 sig1 = new Signal_v3(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin, isLogicPin, _udnNameRef, _gridVisibility);
                            fnBlock_v2.AddSignal(sig1);
                        }
                        else
                        {
                            ISignalType sig1 = new Signal(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin, isLogicPin);
                            fnBlock_v2.AddSignal(sig1);
                        }

                        signalFound = true;
                    }
                }
            }
            else
            {
                // Logic signal path for this overload: unlike the other overload, the name goes
                // through the resource lookups before '!' is replaced by NOT.
                if (!string.IsNullOrEmpty(resManager.GetString(signalNode.Attributes["Name"].Value)))
                {
                    _name = resManager.GetString(signalNode.Attributes["Name"].Value);
                }
                else if (!string.IsNullOrEmpty(resManager.GetString(signalNode.Attributes["Name"].Value.ToLowerInvariant())))
                {
                    _name = resManager.GetString(signalNode.Attributes["Name"].Value.ToLowerInvariant());
                }
                else
                {
                    _name = signalNode.Attributes["Name"].Value;
                }
                if (_name.Contains("!"))
                {
                    _name = _name.Replace("!", "NOT");
                }
                if (string.IsNullOrEmpty(signalNode.InnerText))
                {
                    _description = signalNode.ParentNode.Attributes["Name"].Value + "." + signalNode.Attributes["Pin"].Value;
                }
                else
                {
                    _description = signalNode.InnerText;
                }
                if (string.IsNullOrEmpty(signalNode.InnerText))
                {
                    sourcePin = signalNode.Attributes["Pin"].Value;
                }
                else
                {
                    sourcePin = signalNode.InnerText;
                }
                if (_description.Contains("!"))
                {
                    _description = _description.Replace("!", "NOT");
                }
                _dataType = (int)CDSDataType.Boolean;
                signalTypeCounter = signalTypeCounter + 1;
                _displayOrder = Convert.ToInt32(signalNode.Attributes["Pin"].Value);
                _formatCaption = "Logic signal";
                _unitType = (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Unit.NoUnit;
                _visibility = 1;

                _type = type;
                if (signalNode.Attributes["Default"] != null)
                {
                    _defaultValue = signalNode.Attributes["Default"].Value;
                }
                else
                {
                    // Logic signals default to 1 when the Default attribute is absent.
                    _defaultValue = "1";
                }
                _isConnectionMandatory = false;

                if (signalNode.Attributes["mandatory"] != null)
                {
                    _isConnectionMandatory = Convert.ToBoolean(signalNode.Attributes["mandatory"].Value);
                }

                String datatype = signalNode.Attributes["Type"].Value;

                if (_type == (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.SigType.SignalInput)
                {
                    _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Input;
                }
                else
                {
                    _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output;
                }
                FetchSignalDetails(signalNode, view, out _allowedDataTypes, out _dataType, out _gridVisibility, out _signalQuantity);

                // Even without an LN, visibility still depends on the view and on the shared
                // protocol list.
                _signalPcmDataVisibility = this.FetchSignalVisibility(sourcePin, view, ref protocolSignals);

                _signalObjOid = StoreGuid(signalNode, sourcePin + "--" + _signalDirection.ToString(), false);
                if (_ISignalType_v3)
                {
                    ISignalType_v3 sig1 = new Signal_v3(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin,isLogicPin, _udnNameRef, _gridVisibility);
                    fnBlock_v2.AddSignal(sig1);
                }
                else
                {
                    ISignalType sig1 = new Signal(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin,isLogicPin);
                    fnBlock_v2.AddSignal(sig1);
                }
                signalFound = true;
            }
            // Reached only when lnNode was given, no DOI matched, and iedName is REF with version
            // 1.0 or 1.1; the name is the raw Name attribute and skips both the resources and the
            // mappings.
            if (!signalFound)
            {
                _name = signalNode.Attributes["Name"].Value;
                if (_name.Contains("!"))
                {
                    _name = _name.Replace("!", "NOT");
                }
                _description = signalNode.ParentNode.Attributes["Name"].Value + "." + signalNode.Attributes["Pin"].Value;
                if (_description.Contains("!"))
                {
                    _description = _description.Replace("!", "NOT");
                }
                // The Pin value with '!' replaced by NOT becomes the source pin used for the
                // visibility lookup and the StoreGuid key.
                sourcePin = signalNode.Attributes["Pin"].Value;
                if (sourcePin.Contains("!"))
                {
                    sourcePin = sourcePin.Replace("!", "NOT");
                }
                _dataType = (int)CDSDataType.Boolean;
                signalTypeCounter = signalTypeCounter + 1;
                _displayOrder = Convert.ToInt32(signalNode.Attributes["Pin"].Value);
                // The caption is the parent element's Name with no pin suffix.
                _formatCaption = signalNode.ParentNode.Attributes["Name"].Value;
                _unitType = (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Unit.NoUnit;
                _visibility = 1;

                _type = type;
                if (signalNode.Attributes["Default"] != null)
                {
                    _defaultValue = signalNode.Attributes["Default"].Value;
                }
                else
                {
                    _defaultValue = "1";
                }
                _isConnectionMandatory = false;

                if (signalNode.Attributes["mandatory"] != null)
                {
                    _isConnectionMandatory = Convert.ToBoolean(signalNode.Attributes["mandatory"].Value);
                }
                String datatype = signalNode.Attributes["Type"].Value;


                if (_type == (int)DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.SigType.SignalInput)
                {
                    _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Input;
                }
                else
                {
                    _signalDirection = DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.Direction.Output;
                }

                FetchSignalDetails(signalNode, view, out _allowedDataTypes, out _dataType, out _gridVisibility, out _signalQuantity);


                _signalPcmDataVisibility = this.FetchSignalVisibility(sourcePin, view, ref protocolSignals);

                _signalObjOid = StoreGuid(signalNode, sourcePin + "--" + _signalDirection.ToString(), false);
                if (_ISignalType_v3)
                {
                    ISignalType_v3 sig1 = new Signal_v3(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin,isLogicPin, _udnNameRef, _gridVisibility);
                    fnBlock_v2.AddSignal(sig1);
                }
                else
                {
                    ISignalType sig1 = new Signal(_signalObjOid, _name, _description, _dataType, _displayOrder, _formatCaption, _type, _unitType, _visibility, this, _defaultValue, _isConnectionMandatory, _allowedDataTypes, _signalDirection, _signalQuantity, _signalPcmDataVisibility, sourcePin,isLogicPin);
                    fnBlock_v2.AddSignal(sig1);
                }
            }
        }

        //Recursive call for fetching signal inside nested menu tags
        private void FindSignalsFromMenus(XmlNode parentNode, ref List<XmlNode> tempSignals)
        {
            // Walks the children depth-first in document order, appending to the list passed by
            // ref, so signals appear in the same order as in the XML.
            foreach (XmlNode signalInsideMenu in parentNode.ChildNodes)
            {
                // A child counts as a container only if it has at least one element child. A node
                // whose only children are text, such as a signal with inner text, is added as a
                // leaf, and so are non-element nodes such as comments that sit directly under a
                // container.
                if (signalInsideMenu.HasChildNodes && signalInsideMenu.SelectSingleNode("*") != null)
                {
                    FindSignalsFromMenus(signalInsideMenu, ref tempSignals);
                }
                else
                {
                    //Add all signal nodes to list
                    tempSignals.Add(signalInsideMenu);
                }
            }
        }
    }
}
