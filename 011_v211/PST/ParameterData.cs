using System;
using System.Collections;
using System.Resources;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;
using DRAVEVIO.PCM.PCMInterfaces.Data;
using DRAVEVIO.PCM.Utility.Exceptions;
using System.Globalization;

using DRAVEVIO.PCM.Data.EnumTypes;

namespace PST
{
	/// <summary>
	/// Summary description for ParameterData
	/// </summary>
	public class ParameterData : DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IParameterTypeData_v13
	{
		/// <summary>
		/// All type data is read through parameterReader, which is rebuilt whenever Parameter is
		/// assigned or a dependency changes.
		/// </summary>
		private ParameterReader parameterReader;
        private IParameter parameter = null;
		private ResourceManager resourceManager;
		private DateTime defaultDate = new DateTime(1990,1,1);
        IParameterDataServer iParameterDataServer = null;
        bool isEditedParameter = false;
		/// <summary>
		/// Raised after the reader is rebuilt for a dependency change; the string is the native
		/// name of the item that changed.
		/// </summary>
		public event TypeDataEventHandler typeDataChanged;

		string paramData = "";
        string cases = "";
        private string _format;
        private IPCMNavigatorStructureObject funcNso = null;
        
        private string _iec61850Name = "";
        NumberFormatInfo provider;

		/// <summary>
		/// Here the reader sees only the XML fragment. Owner, data server and multiplier come in
		/// when Parameter is assigned, and funcNso stays null.
		/// </summary>
		public ParameterData(string caseCount, string xmlFrag, ResourceManager resouceManager)
		{
			this.paramData = xmlFrag;
            this.cases = caseCount;
			this.parameterReader = new ParameterReader(xmlFrag);
			this.resourceManager = resouceManager;
		}


		/// <summary>
		/// Calls the ParameterReader to find the right parameter and get it's values. Also detects the case for case-dependant parameters.
		/// </summary>
		/// <param name="caseCount"></param>
		/// <param name="nso">The Nso that the parameter is found on</param>
		/// <param name="xmlFrag">The XML structure</param>
		public ParameterData(string caseCount, string xmlFrag, ResourceManager resouceManager, IPCMNavigatorStructureObject nso)
		{
            this.paramData = xmlFrag;
            this.cases = caseCount;
            this.resourceManager = resouceManager;
            this.funcNso = nso;
            // No data server, and not treated as an edited parameter, until Parameter is assigned.
            this.parameterReader = new ParameterReader(caseCount, paramData, nso, (IParameterDataServer)null, false, resourceManager);
        }

        /// <summary>
        /// Calls the ParameterReader to find the right parameter and get it's values. Also detects the case for case-dependant parameters. THird param added to customer specific parameters
        /// </summary>
        /// <param name="caseCount"></param>
        /// <param name="nso">The Nso that the parameter is found on</param>
        /// <param name="xmlFrag">The XML structure</param>
        public ParameterData(string caseCount, string xmlFrag, ResourceManager resouceManager, IPCMNavigatorStructureObject nso, decimal multiplier)
        {
            this.paramData = xmlFrag;
            this.cases = caseCount;
            this.resourceManager = resouceManager;
            this.funcNso = nso;
            this.mutiplierValue = multiplier;
            this.parameterReader = new ParameterReader(caseCount, paramData, nso, (IParameterDataServer)null, false, resourceManager, multiplier);
        }
        /// <summary>
        /// Field initializers run before any constructor body whatever their position, so this 1m
        /// applies to every constructor except the one taking a multiplier.
        /// </summary>
        private decimal mutiplierValue = 1m;
		/// <summary>
		/// Calls the ParameterReader to find the right parameter and get it's values. Also detects the case for case-dependant parameters. Fourth parameter 
        /// added for Edited parameters and case dependent parameters.
		/// </summary>
		/// <param name="caseCount"></param>
		/// <param name="nso">The Nso that the parameter is found on</param>
		/// <param name="xmlFrag">The XML structure</param>
		public ParameterData(string caseCount, string xmlFrag, ResourceManager resouceManager, IPCMNavigatorStructureObject nso, IParameterDataServer parameterDataServer)
		{
            this.paramData = xmlFrag;
            this.cases = caseCount;
            this.resourceManager = resouceManager;
            this.funcNso = nso;
            this.parameterReader = new ParameterReader(caseCount, paramData, nso, parameterDataServer, false, resourceManager);
        }

        public IParameter Parameter
        {
            get
            {
                return this.parameter;
            }
            // value must not be null, because GetType below throws on it.
            set
            {
                this.parameter = value;
                this.isEditedParameter = false;

                // Matches the interface by name through reflection. The flag tells the reader
                // whether to read edited values or setting values.
                if (this.Parameter.GetType().GetInterface("IEditedParameter") != null)
                {
                    this.isEditedParameter = true;
                }
                else
                {
                    this.isEditedParameter = false;
                }

                // ...and parameter data server to fetch dependency items
                this.iParameterDataServer = this.parameter.ParameterDataServer;
                // Replaces the reader built by the constructor, now with the owner NSO, the data
                // server, the edited flag and mutiplierValue, which is 1 unless the multiplier
                // constructor ran.
                this.parameterReader = new ParameterReader(cases, paramData, parameter.Owner, iParameterDataServer, isEditedParameter, resourceManager,mutiplierValue);
                // Check the expression's Dependency (if any) and subscribe for dependency parameters..
                if (this.parameterReader.DependentParameters().Count != 0)
                {
                    // For dependency handling we need all IEdited parameters for Edit case and IParameters for settig case
                    // from parameter data server of respective NSO instances. Initially we need to intialize them from 
                    // parameter data server with parameter data servr interface functions.
                    // It also implies, we need to get a new parameter edit reader due to atleast one dependency value 
                    // change in the expression tree we have..

                    // Collect keys one by one of the dependent param hash table.
                    foreach (object keys in this.parameterReader.DependentParameters().Keys)
                    {
                        string tool = "";

                        tool = this.parameterReader.DependentParameters()[keys].ToString();

                        // for the key as caseName , get the particular IEditedParameter or IParameter instance if it exists..
                        // we know unique parameter names...

                        // Am I a edited parameter or normal IParameter instance..
                        // Initially we need to intialize them from parameter data server of respective NSO instances.
                        // Initially we need to intialize them from parameter data server with parameter data servr
                        // interface functions.
                        // It also implies, we need to get a new parameter edit reader due to atleast one dependency value
                        // change in the expression tree we have..
                        if (this.isEditedParameter)
                        {
                            IEditedParameter editParam = null;

                            // since user can potentially create parameters with same name (any residents?), we cant derive 
                            // these non unique names at PST side and can not construct the full path names. We will use
                            // dependency NSO and get parent IED and search whether dependency parameter is diferent or 
                            // the same as out(owner) NSO is.
                            // searching only two levels works always as function <-> parameterlocation is one to one relationship

                            try
                            {
                                // The owner is searched first. If that throws, the nearest IED
                                // above the owner is searched. A dependency found in neither place
                                // is skipped without a subscription.
                                editParam = this.iParameterDataServer.GetEditedParameter(parameter.Owner, (string)keys);
                            }
                            catch
                            {
                                // lets find the first IED upper in the hierarchy than the out parameter owner and then 
                                // start looking that IED for the parametre..
                                IPCMNavigatorStructureObject iedNso = this.GetParentIEDNso(parameter.Owner);
                                editParam = iedNso != null ? this.GetDepencyEditedParameter(iedNso, (string)keys) : null;
                            }

                            if (editParam == null)
                            {
                                continue;
                            }

                            // subscribe to dependency change for value and typedata ...
                            if (string.Compare(tool, "VALUE", true) == 0)
                            {
                                // we need value..
                                editParam.editedParameterChanged += new EditedParameterEventHandler(this.DependentParameterValueChanged);

                            }
                            else
                            {
                                // we need typedataa..
                                editParam.TypeData.typeDataChanged += new TypeDataEventHandler(this.DependentParameterTypeDataChanged);

                            }


                        }
                        else
                        {
                            IParameter valueParam = null;

                            // since user can potentially create parameters with same name (any residents?), we cant derive 
                            // these non unique names at PST side and can not construct the full path names. We will use
                            // dependency NSO and get parent IED and search whether dependency parameter is diferent or 
                            // the same as out(owner) NSO is.
                            // searching only two levels works always as function <-> parameterlocation is one to one relationship

                            try
                            {

                                valueParam = this.iParameterDataServer.GetParameter(this.parameter.Owner, (string)keys);
                            }
                            catch
                            {
                                // lets find the first IED upper in the hierarchy than the out parameter owner and then 
                                // start looking that IED for the parametre..
                                IPCMNavigatorStructureObject iedNso = this.GetParentIEDNso(this.parameter.Owner);
                                valueParam = iedNso != null ? this.GetDepencyParameter(iedNso, (string)keys) : null;

                            }

                            if (valueParam == null)
                            {
                                continue;
                            }

                            // subscribe to dependency change for value and typedata ...
                            if (string.Compare(tool, "VALUE", true) == 0)
                            {
                                // we need value..
                                valueParam.parameterChanged += new ParameterEventHandler(this.DependentParameterValueChanged);
                            }
                            else
                            {
                                // we need typedataa..
                                valueParam.TypeData.typeDataChanged += new TypeDataEventHandler(this.DependentParameterTypeDataChanged);
                            }
                        }
                    }// for all caRegion of dependency hastable keys
                }
            }
        }
        /// <summary>
        ///  This is the Edited IParameter value changed handler, which will be called internally on a dependent parameter's
        ///  value changed and nedds PST parameter reader to be re initialized...
        /// </summary>
        /// <param name="nativeName">The name of the changed parameter</param>
        private void DependentParameterValueChanged(string nativeName, IPCMNavigatorStructureObject nso, object oldValue, object newValue, string userName, string machineName)
        {
            // re-initialize the parameter reader and return the new typedata to tool
            this.parameterReader = new ParameterReader(cases, paramData, parameter.Owner, iParameterDataServer, isEditedParameter, resourceManager,mutiplierValue);
            // The reader is rebuilt before the event is raised, so listeners read the new type
            // data. The name passed on belongs to the dependency, not to this parameter.
            if (typeDataChanged != null)
            {
                // report the edited parameter name beging called for change...
                typeDataChanged(this, nativeName);
            }
           
        }


        /// <summary>
        /// This is the dependent parameter type data changed handler, which will be called internally on a dependent parameter's
        /// type data changed and nedds PST parameter reader to be re initialized...
        /// </summary>
        /// <param name="typeData">The param type changed typedta instance</param>
        /// <param name="changeCausedBy">The name that caused the change</param>
        private void DependentParameterTypeDataChanged(IParameterTypeData typeData, string changeCausedBy)
        {
            // re-initialize the parameter reader and return the new typedata to tool
            this.parameterReader = new ParameterReader(cases, paramData, parameter.Owner, iParameterDataServer, isEditedParameter, resourceManager,mutiplierValue);
            if (typeDataChanged != null)
            {
                // report the edited parameter name beging called for change...
                typeDataChanged(this, typeData.NativeName);
            }
        }

		/// <summary>
		/// Returns the parameter name unique within a function block.
		/// </summary>
		public string NativeName
		{
			get { return parameterReader.AttributeName(); }
		}

        /// <summary>
        /// Only stored here; it is not read from the XML.
        /// </summary>
        public string IEC61850Name
        {
            get { return this._iec61850Name; }
            set { this._iec61850Name = value; }
        }

		/// <summary>
		/// Returns the caption showed to the user.
		/// </summary>
		public string Caption
		{
			get { return parameterReader.Caption(); }
		}

		/// <summary>
		/// Returns the description that the targeted IED uses.
		/// </summary>
		public string Description
		{
			get { return parameterReader.Description(); }
		}
		
		 /// <summary>
		/// Returns the multiplier value.
		/// </summary>
		public decimal MultiplierValue
		{
			// Read from the reader, not from the mutiplierValue field.
			get { return parameterReader.MultiplerValue(); }
		}

		/// <summary>
		/// Returns the parameter default value.
		/// </summary>
		public object DefaultValue
		{
            get
            {

                // The XML default is returned when present. When it is absent, STRING gives "",
                // DATETIME gives defaultDate in the reader's format, and any other type gives
                // null.
                object ret = parameterReader.DefaultValue();

                //somtimes default value are not defined in the xml file
                if (ret == null)
                {
                    switch (parameterReader.Type().ToUpperInvariant())
                    {
                        case "STRING":
                            // null doesn't work for strings, tool will show null
                            ret = "";
                            break;
                        case "DATETIME":
                            ret = defaultDate.ToString(parameterReader.Format());
                            break;
                        default:
                            ret = null;
                            break;
                    }
                }

                // For NUMERICAL, the default is parsed with '.' as the decimal and ',' as the
                // group separator, then formatted back with the reader's format. If the text
                // differs, the formatted text is returned. Example: "5" with format "0.00" becomes
                // "5.00". A parse failure leads to the same conversion, which then returns the
                // value unchanged.
                if (ret != null && parameterReader.Type() != null && string.Compare(parameterReader.Type().ToUpperInvariant(), "NUMERICAL", true) == 0)
                {
                    try
                    {

                        this.provider = new NumberFormatInfo();
                        this.provider.NumberDecimalSeparator = ".";
                        this.provider.NumberGroupSeparator = ",";

                        // perform the minimum and maximum get on both before an explicit typecast as converting
                        // bigger numericals on different types may fail on edit time..

                        string def = Convert.ToDouble(ret.ToString(), this.provider).ToString(parameterReader.Format(), this.provider);
                        string defol = ret.ToString();

                        if (!def.Equals(defol))
                        {
                            PCMToolMessage msg = new PCMToolMessage("Default value is not in correct format [" + this.NativeName + "] defined format: '" + parameterReader.Format() + "' default value : " + ret.ToString() + ". Correcting format!", DRAVEVIO.PCM.Utility.Logging.Category.Exception);
                            ret = ConvertNumericalFormat(ret);
                        }
                    }
                    catch
                    {
                        PCMToolMessage msg = new PCMToolMessage("Default value is not in correct format [" + this.NativeName + "] defined format: '" + parameterReader.Format() + "' default value : " + ret.ToString() + ". Correcting format!", DRAVEVIO.PCM.Utility.Logging.Category.Exception);
                        ret = ConvertNumericalFormat(ret);
                    }
                }

                return ret;
            }
		}

        /// <summary>
        /// Convert the passed numarical value to the proper format... This is needed cause an DRAVEVIO.PCM property maneger can not 
        /// determine double number and bring native values like 65536.1234567 as such onto the tool. DRAVEVIO.PCM can take small
        /// values of <10000 and the convert to double max 17 digits precision and no worry. for bigger values, it brings to the
        /// tool not respecting the format defined in the parameter being copyed from (projecrt with hardware.xml's)
        /// The correct format is supplied by this function.
        /// </summary>
        /// <param name="valueToConvert">Numerical value to be converted</param>
        /// <returns>Converted string (if it was numereical type) of the numerical json value</returns>
        public object ConvertNumericalFormat(object valueToConvert)
        {

            // Null, empty text and non-NUMERICAL types are returned as given, and so is any text
            // that fails to parse. The fixed separators make the result independent of the current
            // culture. Example: "65536.1234567" with format "0.000" gives "65536.123".
            object retObj = valueToConvert;

            // nothing to do if it is null value
            if (retObj == null)
                return valueToConvert;

            // we will convert as needed only if parameter is numeric of type, careful about the inner casting for DDD
            if (!String.Equals(valueToConvert.ToString(),"") && String.Compare(parameterReader.Type().ToUpperInvariant(), "NUMERICAL", true) == 0)
            {
                // prepare for correct dot and ',' usage to double number conversion
                this.provider = new NumberFormatInfo();
                this.provider.NumberDecimalSeparator = ".";
                this.provider.NumberGroupSeparator = ",";

                try
                {
                    // convert to the defined format the builtinproperty gave as default...
                    retObj = Convert.ToDouble(retObj.ToString(), this.provider).ToString(parameterReader.Format(), this.provider);
                }
                catch (Exception exc)
                {
                    PCMToolMessage msg = new PCMToolMessage(exc.Message, DRAVEVIO.PCM.Utility.Logging.Category.Exception);
                }
            }

            return retObj;

        }

		/// <summary>
		/// Returns the paramater type as an enumeration.
		/// </summary>
		public ParameterType Type
		{
			get 
			{
				// Compared without regard to case; an unknown type name throws with that name in
				// the message.
				ParameterType retType = ParameterType.String;
				switch (parameterReader.Type().ToUpperInvariant())
				{
					case "NUMERICAL":
						retType = ParameterType.Numerical;
						break;
					case "STRING":
						retType =  ParameterType.String;
						break;
					case "SINGLECHOICE":
						retType =  ParameterType.SingleChoiced;
						break;
					case "MULTICHOICE":
						retType =  ParameterType.MultiChoiced;
						break;
					case "DATETIME":
						retType =  ParameterType.DateTime;
						break;
					default:
						throw new Exception("Unknown parameter type! [" + parameterReader.Type() + "]");
					}
				return retType;
				}
		}

		/// <summary>
		/// Returns the parameter's unit.
		/// </summary>
		public string Unit 
		{
			get { return parameterReader.Unit(); }
		}

		/// <summary>
		/// Returns the parameters accesses.
		/// </summary>
		public ParameterAccess[] Access
		{
			get
			{
                // Access() rows 0 to 2 hold access, category and visibility in columns 0, 1 and 2.
                // The result has one slot per category: 0 Basic, 1 Advanced, 2 Expert.
                ParameterAccess[] retArray = new ParameterAccess[3];
                ParameterCategory cat;
                DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer.IEDAccess access;
                bool visible = false;
                ArrayList visArray = new ArrayList();
                visArray.Add(ParameterCategory.Basic);
                visArray.Add(ParameterCategory.Advanced);
                visArray.Add(ParameterCategory.Expert);
				// First pass: every category that some row names is removed, so only unclaimed
				// categories are left for rows whose category is missing or unknown. Example:
				// categories null, "BASIC", null leave Advanced and Expert, so row 0 gets Advanced
				// and row 2 gets Expert. Each such row leaves one category unclaimed, so
				// visArray[0] always exists when it is read below.
				for (int i = 0; i <3; i++)
				{
					if (parameterReader.Access()[i,1] != null)
					{
						switch (parameterReader.Access()[i,1].ToUpperInvariant())
						{
							case "BASIC":
                                visArray.Remove(ParameterCategory.Basic);
                                break;
                            case "ADVANCED":
                                visArray.Remove(ParameterCategory.Advanced);
                                break;
                            case "EXPERT":
                                visArray.Remove(ParameterCategory.Expert);
								break;
						}
					}
				}

                // Sorted by enum value, so the unclaimed categories are handed out in that order.
                visArray.Sort();
                for (int i = 0; i < 3; i++)
                {
                    #region Access
                    if (parameterReader.Access()[i, 0] != null)
                    {
                        switch (parameterReader.Access()[i, 0].ToUpperInvariant())
                        {
                            // Protocol variants map to their base access; HMI-only variants and
                            // unknown text map to None.
                            case "WRITE":
                                access = IEDAccess.Write;
                                break;
                            case "READ":
                                access = IEDAccess.Read;
                                break;
                            case "READWRITE":
                                access = IEDAccess.ReadWrite;
                                break;
                            case "READWRITEPROTOCOL":
                                access = IEDAccess.ReadWrite;
                                break;
                            case "READWRITEHMI":
                                access = IEDAccess.None;
                                break;
                            case "READPROTOCOL":
                                access = IEDAccess.Read;
                                break;
                            case "READHMI":
                                access = IEDAccess.None;
                                break;
                            case "WRITEPROTOCOL":
                                access = IEDAccess.Write;
                                break;
                            case "WRITEHMI":
                                access = IEDAccess.None;
                                break;
                            default:
                                access = IEDAccess.None;
                                break;
                        }
                    }
                    else
                    {
                        // Default value in case the XML file doesn't contain prober metadata
                        access = IEDAccess.None;
                    }
                    #endregion

                    #region Visibility
                    if (parameterReader.Access()[i, 1] != null)
                    {
                        switch (parameterReader.Access()[i, 1].ToUpperInvariant())
                        {
                            case "BASIC":
                                cat = ParameterCategory.Basic;
                                break;
                            case "ADVANCED":
                                cat = ParameterCategory.Advanced;
                                break;
                            case "EXPERT":
                                cat = ParameterCategory.Expert;
                                break;
                            default:
                                cat = (ParameterCategory) visArray[0];
                                visArray.RemoveAt(0);
                                visArray.Sort();
                                break;
                        }
                    }
                    else
                    {
                        // Default value in case the XML file doesn't contain prober metadata
                        cat = (ParameterCategory)visArray[0];
                        visArray.RemoveAt(0);
                        visArray.Sort();
                    }
                    #endregion

                    #region Visibility
                    if (parameterReader.Access()[i, 2] != null)
                    {
                        switch (parameterReader.Access()[i, 2].ToUpperInvariant())
                        {
                            // Only "FALSE" (any case) hides; missing or other text shows the
                            // parameter.
                            case "TRUE":
                                visible = true;
                                break;
                            case "FALSE":
                                visible = false;
                                break;
                            default:
                                visible = true;
                                break;
                        }
                    }
                    else
                    {
                        // Default value in case the XML file doesn't contain prober metadata
                        visible = true;
                    }
                    #endregion

                    // Rows are handled in order, and a slot is written by whichever row carries
                    // its category. If two rows name the same category, the later one wins and
                    // another slot stays null.
                    switch (cat)
                    {
                        case ParameterCategory.Basic:
                            #region Basic
                            try
                            {
                                // A Basic entry with None access is always hidden.
                                if (access == IEDAccess.None)
                                {
                                    visible = false;
                                }
                            }
                            catch
                            {
                                // Default, don't do anything
                            }
                            retArray[0] = new ParameterAccess(cat, access, visible);
                            break;
                        #endregion
                        case ParameterCategory.Advanced:
                            #region Advanced
                            try
                            {
                                // Advanced with None access takes both access and visibility from
                                // Basic, but only when the Basic row came earlier in Access().
                                if (access == IEDAccess.None && retArray.Length > 0 && retArray[0] != null)
                                {
                                    access = retArray[0].Access;
                                    visible = retArray[0].Visible;
                                }
                            }
                            catch
                            {
                                // Default, don't do anything
                            }
                            retArray[1] = new ParameterAccess(cat, access, visible);
                            break;
                        #endregion
                        case ParameterCategory.Expert:
                            #region Expert
                            try
                            {
                                // Expert with None access takes Advanced's access, but not its
                                // visibility, and is hidden if the access is still None. If the
                                // Advanced slot is still empty, the lookup throws and the catch
                                // ignores it, so Expert keeps None access with its own visibility.
                                if (access == IEDAccess.None)
                                {
                                    access = retArray[1].Access;
                                }
                                if (access == IEDAccess.None)
                                {
                                    visible = false;
                                }

                            }
                            catch
                            {
                                // Default, don't do anything
                            }
                            retArray[2] = new ParameterAccess(cat, access, visible);
                            break;
                        #endregion
                        default:
                            break;
                    }
				}
 
				return retArray;
			}
		}

		/// <summary>
		/// Returns the parameter's displayformat
		/// </summary>
        public string Format
		{
            get 
            {
                // A format set through this property wins; null or "" falls back to the reader's
                // format.
                if (String.IsNullOrEmpty(this._format))
                {
                    return parameterReader.Format();
                }
                else
                {
                    return this._format;
                }
            }
            set
            {
                // The value is also pushed into the reader. A reader rebuilt by Parameter or by a
                // dependency change no longer holds it: Format still returns _format, but
                // DefaultValue and ConvertNumericalFormat read the reader's own format.
                parameterReader.SetFormat(value);
                this._format = value;
            }
		}

		/// <summary>
		/// Returns an double with default mainimum value.
		/// </summary>
		public double MinimumValue
		{
			get
			{
				return parameterReader.MinValue();
			}

		}

		/// <summary>
		/// Returns an double with default maximum value.
		/// </summary>
		public double MaximumValue
		{
			get
			{
				return parameterReader.MaxValue();
			}
		}

       
		/// <summary>
		/// Returns the parameter's native representation
		/// </summary>
		public PresentationFormat NativeReperesentation
		{
			get 
			{
 
				// Compared without regard to case; any other text, including none, gives Device.
				if (string.Compare(parameterReader.Use(), "PRIMARY", true) == 0)
				{
                    return PresentationFormat.Primary;
                }
				else if (string.Compare(parameterReader.Use(), "SECONDARY", true) == 0)
                {
                    return PresentationFormat.Secondary;
				}
				else if (string.Compare(parameterReader.Use(), "PERCENT", true) == 0)
				{
					return PresentationFormat.Percentage;
				}
				else
				{
					return PresentationFormat.Device;
				}
				
			}

		}


		/// <summary>
		/// Returns the online help reference.
		/// </summary>
		public string OnlineHelpReference
		{
			get 
			{ 
                return parameterReader.OnlineHelpRef();
			}
		}


		/// <summary>
		/// Returns the paramater step size.
		/// </summary>
		public double Step
		{
			get 
			{
				return parameterReader.Step();
			}
		}

        public bool PassWordProtected
        {
            get 
            {
                return false;
            }
        }

        /// <summary>
		/// Returns the paramater choices.
		/// </summary>
		public ListElement[] ValueChoice
		{
			get
			{
				ListElement[] list;

				// Descriptions and Values are parallel lists. Values needs at least as many
				// entries as Descriptions, and each must parse as an Int64 in the current culture,
				// or this getter throws.
				list = new ListElement[parameterReader.Descriptions().Count];
				for (int i=0; i < parameterReader.Descriptions().Count; i++)
				{
					string desc = parameterReader.Descriptions()[i].ToString();
					long val = Int64.Parse(parameterReader.Values()[i].ToString());
					list[i] = new ListElement(desc, val);
				}
				
				return list;
			}
		}

        public string OwnerSettingGroup
        {
            get
            {
                // Order is important. OwnerSetgingGroup shoud be the first instance to derive (in a functions life cycle order)
                // otherwise during editing GS operations it fails other wise

                return parameterReader.OwnerSettingGroup();
            }
        }

        public UnitConversionType UnitConversion
        {
            get
            {
                UnitConversionType retType = UnitConversionType.None;
                // Compared without regard to case; any other text means no conversion.
                if (string.Compare(parameterReader.UnitConversion(), "METER", true) == 0)
                {
                    retType = UnitConversionType.MeterToFeet;
                }
                else if (string.Compare(parameterReader.UnitConversion(), "KILOMETER", true) == 0)
                {
                    retType = UnitConversionType.KilometerToFeet;
                }
                else if (string.Compare(parameterReader.UnitConversion(), "ABSOLUTETEMPERATURE", true) == 0)
                {
                    retType = UnitConversionType.KelvinToFahrenheit;
                }
                else if (string.Compare(parameterReader.UnitConversion(), "RELATIVETEMPERATURE", true) == 0)
                {
                    retType = UnitConversionType.CentigradeToFahrenheit;
                }

                return retType;
                   
            }
        }

        public string SpaAddress
        {
            // The native name also serves as the address.
            get { return NativeName; }
        }

        public ParameterFunction Category
        {
            get { return this.parameterReader.Category(); }
        }

        /// <summary>
        /// Walks up from selectedNso to the nearest IEDBasic or INFRASTRUCTURE_PARENT node, and
        /// returns selectedNso itself when it already is one. Returns null on reaching the function
        /// system or the top of the tree, and on any exception, including a null selectedNso.
        /// </summary>
        private IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
        {
            IPCMNavigatorStructureObject ret = selectedNso;

            // firstly let's find the bottom most IED in the hierarchy to start looking for the parameters in it..
            // while are currently NOT in a BASIC IED no matter its parentowner = Control or Chopper and NOT in a INFRASTRUCTURE_PARENT (ied)
            // we are trying to find the last IED parent in the hierarchy. If all items IED that the we found is not base IED or IED
            // ret (below) will be set to null
            try
            {
                while ((ret.Dso.DataStructureObjectType != DataStructureObjectType.IEDBasic) && // IED
                   (ret.Dso.DataStructureObjectType != DataStructureObjectType.INFRASTRUCTURE_PARENT))// inf parent
                {
                    // get parent of the currently examined selected nso (for the first time it will be the owner
                    // of the dependent builtinproperty or the passed nso by this function
                    ret = ret.GetParent();

                    // if there is no parent to the currently examined nso or we have reached the function sytem
                    // then let the ret be null as we couldnt find an IED Basic / INFRASORUCTURE_PARENT one
                    if ((ret == null) || (ret.Dso.DataStructureObjectType == DataStructureObjectType.FunctionSystem))
                    {
                        ret = null;
                        break;
                    }
                }
            
            }
            catch
            {
                // keep ret null if any error has occured.
                ret = null;
            }

            return ret;
        }

        /// <summary>
        /// The parameter funcNso hides the field of the same name. A Function or
        /// NestedSgcmFunctionNso node is queried and not descended into, and a failed query gives
        /// null for that branch. Other nodes are searched depth-first through GetAllNodesOnObject,
        /// and the first non-null result wins.
        /// </summary>
        private IEditedParameter GetDepencyEditedParameter(IPCMNavigatorStructureObject funcNso, string paramName)
        {
            IEditedParameter diffParam = null;

            //If it is FUNCTION object select it and skip task group object!!
            if (funcNso.Dso.DataStructureObjectType == DataStructureObjectType.Function)
            {
                try
                {
                    diffParam = this.iParameterDataServer.GetEditedParameter(funcNso, paramName);
                    return diffParam;
                }
                catch
                {
                    // Cannot be found in function nso
                    return null;
                }
            }
            else if (funcNso.Dso.DataStructureObjectType == DataStructureObjectType.NestedSgcmFunctionNso)
            {
                try
                {
                    diffParam = this.iParameterDataServer.GetEditedParameter(funcNso, paramName);
                    return diffParam;
                }
                catch
                {
                    // Cannot be found in nested sgcm function nso
                    return null;
                }
            }
            foreach (IPCMNavigatorStructureObject data in funcNso.GetAllNodesOnObject())
            {
                
                diffParam = GetDepencyEditedParameter(data, paramName);
                if (diffParam != null)
                {
                    return diffParam;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the edited variant, the starting node itself is never queried, only the nodes
        /// under it. A Function or NestedSgcmFunctionNso child whose query throws is skipped. A
        /// child whose query returns null ends this level's search with null.
        /// </summary>
        private IParameter GetDepencyParameter(IPCMNavigatorStructureObject funcNso, string paramName)
        {
            IParameter diffParam = null;

            foreach (IPCMNavigatorStructureObject data in funcNso.GetAllNodesOnObject())
            {
                //If it is FUNCTION object select it and skip task group object!!
                if (data.Dso.DataStructureObjectType == DataStructureObjectType.Function)
                {
                    try
                    {
                        diffParam = this.iParameterDataServer.GetParameter(data, paramName);
                        return diffParam;
                    }
                    catch
                    {
                        continue;
                    }
                }
                else if (data.Dso.DataStructureObjectType == DataStructureObjectType.NestedSgcmFunctionNso)
                {
                    try
                    {
                        diffParam = this.iParameterDataServer.GetParameter(data, paramName);
                        return diffParam;
                    }
                    catch
                    {
                        // Cannot be found in nested sgcm function nso
                        continue;
                    }
                }
                diffParam = GetDepencyParameter(data, paramName);
                if (diffParam != null)
                {
                    return diffParam;
                }
            }
            return null;
        }

        public Boolean Lockable
        {
            get
            {
                return parameterReader.Lockable();
            }
        }
        public ParameterMultiplier ParameterMultiplier
        {
            get
            {
                return parameterReader.Multiplier();
            }
        }
	}
}
