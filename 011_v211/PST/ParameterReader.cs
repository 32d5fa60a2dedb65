/*
 * Turns one XML fragment that describes a parameter, with elements carrying the "commonSA" prefix,
 * into plain fields that callers read back through getter methods. The full constructors set up a
 * fixed number format and an optional scale factor, then pass the fragment to readAttributes. That
 * method walks the fragment once with a forward-only reader, fills caption, description, limits,
 * access rows, enum lists, format and unit, and stops at the closing Parameter element. When a
 * case count is given, ConditionResolver evaluates each Condition against the navigator object,
 * and only the elements after the first true condition are taken. Format later climbs the
 * navigator tree through GetParentIEDNso and GetProtocol to adjust one time format for devices
 * whose type name starts with "REX".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Resources;
using System.Globalization;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

namespace PST
{
    /// <summary>
    /// Instances are filled once, inside a constructor. Afterwards only SetFormat changes state, so
    /// the getters return whatever parsing left, or the field defaults (null, 0, false, Setting)
    /// for anything the fragment lacked or failed to parse.
    /// </summary>
    public class ParameterReader
    {
        private String attributeName;
        private String description;
        private String caption;
        private String helpKey;
        private String defaultValue;
        /// <summary>
        /// Limits and step stay 0 when the fragment has no Min, Max, Step or Length element, or
        /// when the element text fails to parse, because each parse failure is swallowed.
        /// </summary>
        private double minValue = 0;
        private double maxValue = 0;
        private double step = 0;
        /// <summary>
        /// Set when any Access element that is taken has text containing "Lockable". It is never
        /// set back to false.
        /// </summary>
        private bool lockable = false;
        private String primarySettingParamName;
        private String secondarySettingParamName;
        /// <summary>
        /// Defaults to Setting. Only the four dataCategory strings matched in readAttributes change
        /// it, so an unknown or missing attribute leaves the previous value in place.
        /// </summary>
        private ParameterFunction datacategory = ParameterFunction.Setting;
        private String type;
        private String ownerGroup;
        private String unitConversion;

        /// <summary>
        /// One row per Access element that is taken. Column 0 holds the element's text cut at the
        /// first "Lockable", column 1 its category attribute and column 2 its visible attribute.
        /// Only three rows exist, and rows at or beyond accessCount stay null.
        /// </summary>
        string[,] access = new string[3, 3];
        private ArrayList category = new ArrayList();
        private ArrayList visible = new ArrayList();

        /// <summary>
        /// Filled from Enum elements in document order, together with descriptions, so index i of
        /// both lists belongs to the same enum entry.
        /// </summary>
        private ArrayList values = new ArrayList();
        private ArrayList descriptions = new ArrayList();
        /// <summary>
        /// Holds the resource string for the unit when one exists, otherwise the raw unit text. The
        /// untranslated text is kept separately in parameterMultiplier.
        /// </summary>
        private String unit;
        private String format;
        private String transducer;
        private String use;
        /// <summary>
        /// Passed unchanged to every ConditionResolver built while parsing cases; no other method
        /// uses it.
        /// </summary>
        private IParameterDataServer parameterDataServer = null;
        /// <summary>
        /// Number of access rows used. readAttributes resets it to 0 and advances it once per
        /// Access element taken, even when storing into the row fails.
        /// </summary>
        private int accessCount = 0;
        /// <summary>
        /// The constructors set it only around the call to readAttributes and then null it again,
        /// so it governs parsing and nothing else.
        /// </summary>
        private NumberFormatInfo provider = null; // to use a fixed number format, not from Cultural information of the current thread
        /// <summary>
        /// 0 means no scaling. Any other value multiplies the parsed Value, Min, Max and Step in
        /// decimal arithmetic before they are stored; Length is not scaled.
        /// </summary>
        private decimal multiplierValue = 0;
        Dictionary<PresentationFormat, String> unitList = new Dictionary<PresentationFormat, String>();
        /// <summary>
        /// Navigator object given to the full constructors and kept for the device check in Format.
        /// The name-only constructor leaves it null.
        /// </summary>
        IPCMNavigatorStructureObject funcNso = null;
        private bool accountEditedParameters = true;

        /// <summary>
        /// Replaced by the set from the most recent ConditionResolver that ran. It stays this empty
        /// table when no condition is evaluated.
        /// </summary>
        Hashtable dependentParameters = new Hashtable();

        /// <summary>
        /// Holds the raw unit attribute of the matching Format before resource lookup, so
        /// Multiplier compares the untranslated text.
        /// </summary>
        private String parameterMultiplier = ""; //  Used only for time multiplier.
        /// <summary>
        /// Reads only the parameter name. Every other field keeps its default and funcNso stays
        /// null, so Format returns the stored format, which is null here.
        /// </summary>
        public ParameterReader(string xmlFrag)
        {
            readNativeName(xmlFrag);
        }

        /// <summary>
        /// Parses without scaling, since multiplierValue stays 0. A null or non-numeric cases
        /// string selects the unconditional pass, as "0" does.
        /// </summary>
        public ParameterReader(string cases, string xmlFrag, IPCMNavigatorStructureObject nso, IParameterDataServer parameterDataServer, bool accountEditedParameters, ResourceManager resouceManager)
        {
            funcNso = nso;
            // With fixed separators, decimal text such as "0.05" parses the same under every
            // thread culture during readAttributes.
            provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            provider.NumberGroupSeparator = ",";

            this.parameterDataServer = parameterDataServer;
            this.accountEditedParameters = accountEditedParameters;
            readAttributes(cases, xmlFrag, resouceManager, nso);
            // provider is dropped once parsing is done, because no later method needs it.
            provider = null;
        }

        /// <summary>
        /// Same as the previous constructor, but Value, Min, Max and Step are scaled by multiplier;
        /// a multiplier of 0 behaves like no scaling.
        /// </summary>
        public ParameterReader(string cases, string xmlFrag, IPCMNavigatorStructureObject nso, IParameterDataServer parameterDataServer, bool accountEditedParameters, ResourceManager resouceManager, decimal multiplier)
        {
            funcNso = nso;
            provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            provider.NumberGroupSeparator = ",";

            this.parameterDataServer = parameterDataServer;
            this.accountEditedParameters = accountEditedParameters;
            // Example: with a multiplier of 1000 (no decimal places), a Min text of "0.05" is
            // stored as 50, and a Value of "0.5" becomes the string "500.0", since decimal
            // multiplication keeps the operand's scale.
            multiplierValue = multiplier;
            readAttributes(cases, xmlFrag, resouceManager, nso);

            provider = null;
        }

        /// <summary>
        /// Walks the fragment once and dispatches on prefixed element names. End elements are
        /// ignored except the closing Parameter, which ends the walk. Each element handler swallows
        /// its own exceptions, so a malformed value leaves only that field unchanged. Failures
        /// outside those try blocks still reach the caller, such as building a ConditionResolver or
        /// an XML syntax error raised by Read.
        /// </summary>
        private void readAttributes(String caseCount, string xmlFrag, ResourceManager resourceManager, IPCMNavigatorStructureObject nso)
        {
            XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
            // Elements are matched by their literal prefix text through getXMLNodeName, not by
            // namespace URI.
            XmlTextReader xReader = new XmlTextReader(xmlFrag, XmlNodeType.Element, context);

            if (xReader != null)
            {
                int cs = 0;
                // Reset so that access rows for this parse start at the first row of the array.
                accessCount = 0;
                if (caseCount != null)
                {
                    // Parse failures are swallowed, so a null, empty or non-numeric count falls
                    // back to cs = 0 and the unconditional pass. Any other number, negative
                    // included, selects the conditional pass. The count is not used beyond this
                    // test.
                    try { cs = int.Parse(caseCount); }
                    catch { }
                }
                // Unconditional pass: every recognised element is applied. A later element of the
                // same kind overwrites an earlier one, except Enum and Access, which add entries.
                if (cs == 0)
                {
                    while (xReader.Read())
                    {
                        if (xReader.NodeType != XmlNodeType.EndElement)
                        {
                            // Matching is on prefix plus local name, for example "commonSA:Min".
                            String nodeName = getXMLNodeName(xReader);
                            switch (nodeName)
                            {
                                case "commonSA:Parameter":
                                    {
                                        try
                                        {
                                            // The name attribute takes priority. A
                                            // commonSA:AttributeName element only fills
                                            // attributeName while it is still null.
                                            attributeName = getXMLAttribute(xReader, "name");
                                        }
                                        catch { }
                                    } break;

                                case "commonSA:Value":
                                    {
                                        try
                                        {
                                            // getXMLValue moves the reader onto the text node, so
                                            // the stored value is the element's text. With a
                                            // multiplier, the text must parse as a decimal using
                                            // '.' as separator; otherwise the exception is
                                            // swallowed and defaultValue keeps its earlier value.
                                            if (multiplierValue == 0)
                                                defaultValue = getXMLValue(xReader);
                                            else
                                                defaultValue = (Convert.ToDecimal(getXMLValue(xReader), provider) * multiplierValue).ToString(provider);
                                        }
                                        catch { }

                                    } break;

                                case "commonSA:Access":
                                    {
                                        // Attributes are read before getXMLValue moves the reader,
                                        // because they are reachable only while the reader sits on
                                        // the Access element itself.
                                        if (getXMLAttribute(xReader, "category") != null)
                                        {
                                            try
                                            {
                                                access[accessCount, 1] = getXMLAttribute(xReader, "category");
                                            }
                                            catch { }
                                        }

                                        if (getXMLAttribute(xReader, "visible") != null)
                                        {
                                            try
                                            {
                                                access[accessCount, 2] = getXMLAttribute(xReader, "visible");
                                            }
                                            catch { }
                                        }

                                        try
                                        {
                                            access[accessCount, 0] = getXMLValue(xReader);
                                            // Example: a text of "ReadWriteLockable" is stored as
                                            // "ReadWrite" and marks the parameter lockable. The
                                            // text is cut at the first "Lockable", so anything
                                            // after it is dropped.
                                            if (access[accessCount, 0].Contains("Lockable"))
                                            {
                                                access[accessCount, 0] = access[accessCount, 0].Substring(0, access[accessCount, 0].IndexOf("Lockable"));
                                                lockable = true;
                                            }
                                        }
                                        catch { }
                                        // Advances even when the writes above failed. With a
                                        // fourth Access element, the index points past the
                                        // three-row array, and that element's writes end in the
                                        // swallowed exceptions.
                                        accessCount++;
                                    } break;

                                case "commonSA:DescID":
                                    {
                                        try
                                        {
                                            String txt = getXMLValue(xReader);
                                            // The text is treated as a resource key. When no
                                            // resource manager is given, or the key is unknown,
                                            // the raw text becomes the description.
                                            if ((resourceManager != null) && (resourceManager.GetString(txt) != null))
                                                description = resourceManager.GetString(txt);
                                            else
                                                description = txt;

                                            // With a resource manager, the name is appended, e.g.
                                            // "Operating mode [Mode]". This uses whatever
                                            // attributeName holds at this point, so it depends on
                                            // Parameter or AttributeName coming before DescID.
                                            if((resourceManager != null) && (!string.IsNullOrEmpty(attributeName)))
                                                description = description + " [" + attributeName + "]";

                                        }
                                        catch { }
                                    } break;
                                case "commonSA:CaptionID":
                                    {
                                        try
                                        {
                                            String txt = getXMLValue(xReader);
                                            // Same resource lookup as the description, but without
                                            // the name suffix.
                                            if ((resourceManager != null) && (resourceManager.GetString(txt) != null))
                                                caption = resourceManager.GetString(txt);
                                            else
                                                caption = txt;
                                        }
                                        catch { }
                                    } break;

                                case "commonSA:AttributeName":
                                    {
                                        try
                                        {
                                            // Fills the name only when the Parameter element had
                                            // no name attribute.
                                            if (attributeName == null)
                                                attributeName = getXMLValue(xReader);
                                        }
                                        catch { }
                                    } break;

                                case "commonSA:Values":
                                    {
                                        try
                                        {
                                            // Null when the Values element has no type attribute.
                                            type = getXMLAttribute(xReader, "type");
                                        }
                                        catch { }
                                        try
                                        {
                                            // An unknown or missing dataCategory matches no case
                                            // and leaves datacategory unchanged.
                                            string cat = getXMLAttribute(xReader, "dataCategory");
                                            switch (cat)
                                            {
                                                case "settingGroup":
                                                    datacategory = ParameterFunction.SettingGroup;
                                                    break;
                                                case "setting":
                                                    datacategory = ParameterFunction.Setting;
                                                    break;
                                                case "IOData":
                                                    datacategory = ParameterFunction.IOData;
                                                    break;
                                                case "recorded":
                                                    datacategory = ParameterFunction.Recorded;
                                                    break;

                                            }
                                        }
                                        catch { }

                                        try
                                        {
                                            // groupNumber is kept as text; OwnerSettingGroup
                                            // returns it unparsed.
                                            ownerGroup = getXMLAttribute(xReader, "groupNumber");

                                        }
                                        catch { }
                                    } break;
                                case "commonSA:Min":
                                    {
                                        try
                                        {
                                            // Parsed as decimal first, so the multiplication is
                                            // exact before conversion to double. For example,
                                            // "0.1" with multiplier 1000 gives exactly 100.
                                            if (multiplierValue == 0)
                                                minValue = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider));
                                            else
                                                minValue = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider) * multiplierValue);
                                        }
                                        catch { }

                                    } break;

                                case "commonSA:Max":
                                    {
                                        try
                                        {
                                            // Max and Length both write maxValue, so whichever of
                                            // the two comes later in the fragment sets the limit.
                                            if (multiplierValue == 0)
                                                maxValue = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider));
                                            else
                                                maxValue = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider) * multiplierValue);
                                        }
                                        catch { }

                                    } break;

                                case "commonSA:Step":
                                    {
                                        try
                                        {
                                            // Scaled like Min and Max, so the step stays in the
                                            // same units as the limits.
                                            if (multiplierValue == 0)
                                                step = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider));
                                            else
                                                step = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider) * multiplierValue);
                                        }
                                        catch { }
                                    }
                                    break;

                                case "commonSA:Formats":
                                    {
                                        try
                                        {
                                            // use names the Format id that supplies format and
                                            // unit. The Formats element must precede the Format
                                            // elements, because they compare against the value
                                            // read so far.
                                            use = getXMLAttribute(xReader, "use");
                                        }
                                        catch { }
                                    } break;

                                case "commonSA:Format":
                                    {
                                        try
                                        {
                                            // The comparison ignores case, and a Format whose id
                                            // differs from use changes neither format nor unit.
                                            // When both id and use are null, String.Compare treats
                                            // them as equal, so such a Format still matches.
                                            if (String.Compare(getXMLAttribute(xReader, "id"), use, true) == 0)
                                                format = getXMLAttribute(xReader, "format");
                                        }
                                        catch { }
                                        try
                                        {
                                            if (String.Compare(getXMLAttribute(xReader, "id"), use, true) == 0)
                                            {
                                                unit = getXMLAttribute(xReader, "unit");
                                                // The raw unit is kept before translation, so
                                                // Multiplier can recognise "ms" whatever the
                                                // resource text says.
                                                parameterMultiplier = unit;
                                                // The unit is replaced by its resource string only
                                                // when a lookup exists; otherwise the raw unit text
                                                // stays.
                                                if ((resourceManager != null) && (unit != null) && (resourceManager.GetString(unit) != null))
                                                    unit = resourceManager.GetString(unit);
                                            }
                                        }
                                        catch { }
                                        try
                                        {
                                            // Unlike format and unit, transducer and
                                            // unitConversion are read from every Format element
                                            // whatever its id. The last Format in the fragment
                                            // therefore decides them, possibly as null.
                                            transducer = getXMLAttribute(xReader, "transducer");
                                            // A Format with id "primary" or "secondary" (in any
                                            // case) also records its transducer as the primary or
                                            // secondary setting parameter name.
                                            if (String.Compare(getXMLAttribute(xReader, "id"), "primary", true) == 0)
                                            {
                                                primarySettingParamName = transducer;
                                            }
                                            else if (String.Compare(getXMLAttribute(xReader, "id"), "secondary", true) == 0)
                                            {
                                                secondarySettingParamName = transducer;
                                            }
                                        }
                                        catch { }
                                        try
                                        {
                                            unitConversion = getXMLAttribute(xReader, "unitConversion");
                                        }
                                        catch { }
                                    } break;

                                case "commonSA:Enum":
                                    {
                                        try
                                        {
                                            // An empty or missing resource string falls back to
                                            // the raw textID. If the lookup throws, for example
                                            // because textID is missing, both Add calls are
                                            // skipped, so the two lists stay aligned.
                                            if ((resourceManager != null) && (!String.IsNullOrEmpty(resourceManager.GetString(getXMLAttribute(xReader, "textID")))))
                                                descriptions.Add(resourceManager.GetString(getXMLAttribute(xReader, "textID")));
                                            else
                                                descriptions.Add(getXMLAttribute(xReader, "textID"));
                                            values.Add(getXMLAttribute(xReader, "value"));
                                        }
                                        catch { }
                                    } break;

                                case "commonSA:Length":
                                    {
                                        try
                                        {
                                            // Length overwrites maxValue unscaled, parsed straight
                                            // to double with the fixed separators.
                                            maxValue = System.Convert.ToDouble(getXMLValue(xReader), provider);
                                        }
                                        catch { }
                                    }
                                    break;

                                case "commonSA:OnlineHelpRef":
                                    {
                                        try
                                        {
                                            // Stores the text as it stands, without resource
                                            // lookup.
                                            helpKey = getXMLValue(xReader);
                                        }
                                        catch { }
                                    } break;
                            }
                        }
                        else if (((xReader.Prefix.Equals("commonSA")) && (xReader.LocalName.Equals("Parameter"))))
                            break;
                    }
                    // Reached either at the closing Parameter element or at the end of the
                    // fragment.
                    xReader.Close();
                }
                else
                {
                    // True while the most recently evaluated Condition holds. Only then are most
                    // elements below applied.
                    bool valid = false;
                    // Number of following Condition elements to pass over because the last
                    // resolver already read them. Each Case resets it to 0.
                    int cond = 0;

                    while (xReader.Read())
                    {
                        if (xReader.NodeType != XmlNodeType.EndElement)
                        {
                            String nodeName = getXMLNodeName(xReader);
                            switch (nodeName)
                            {
                                // Parameter name, AttributeName, Value and dataCategory are taken
                                // in this pass whether or not any condition holds.
                                case "commonSA:Parameter":
                                    {
                                        try
                                        {
                                            attributeName = getXMLAttribute(xReader, "name");
                                        }
                                        catch { }
                                    } break;

                                case "commonSA:AttributeName":
                                    {
                                        try
                                        {
                                            if (attributeName == null)
                                                attributeName = getXMLValue(xReader);
                                        }
                                        catch { }
                                    } break;

                                // Because Value is taken unconditionally, the last Value element
                                // read before parsing stops sets defaultValue.
                                case "commonSA:Value":
                                    {
                                        try
                                        {
                                            if (multiplierValue == 0)
                                                defaultValue = getXMLValue(xReader);
                                            else
                                                defaultValue = (Convert.ToDecimal(getXMLValue(xReader), provider) * multiplierValue).ToString(provider);
                                        }
                                        catch { }

                                    } break;

                                case "commonSA:Case":
                                    {
                                        try
                                        {
                                            // Each Case starts with nothing to skip, so a count
                                            // left over from the previous Case cannot swallow this
                                            // Case's first Condition.
                                            cond = 0;
                                        }
                                        catch { }
                                    } break;

                                case "commonSA:Condition":
                                    {
                                        // Without a navigator object, every Condition only counts
                                        // cond down and valid stays false. In that case only name,
                                        // Value and dataCategory are taken.
                                        if ((nso != null) && (cond < 1))
                                        {
                                            if (valid)
                                            {
                                                // A new Condition after a true one ends the parse.
                                                // The reader is closed, the next Read returns false
                                                // and the loop exits, so the first true condition
                                                // supplies the values.
                                                xReader.Close();
                                                break;
                                            }

                                            ConditionResolver cr = null;
                                            try
                                            {
                                                // For any type but "node", the resolver gets the
                                                // parameter, operator, value, ref_parameter and
                                                // ref_attr attributes. For "node" it gets
                                                // childCount, index, operator and the element's
                                                // inner XML. Arguments are evaluated left to right,
                                                // so the attributes are read before ReadInnerXml
                                                // moves the reader off the element.
                                                if (getXMLAttribute(xReader, "type") != "node")
                                                {
                                                    cr = new ConditionResolver(nso,
                                                        getXMLAttribute(xReader, "parameter"),
                                                        getXMLAttribute(xReader, "operator"),
                                                        getXMLAttribute(xReader, "value"),
                                                        getXMLAttribute(xReader, "ref_parameter"),
                                                        getXMLAttribute(xReader, "ref_attr"),
                                                        parameterDataServer,
                                                        accountEditedParameters);
                                                }
                                                else
                                                {
                                                    cr = new ConditionResolver(nso,
                                                        Int32.Parse(getXMLAttribute(xReader, "childCount")),
                                                        getXMLAttribute(xReader, "index"),
                                                        getXMLAttribute(xReader, "operator"),
                                                        xReader.ReadInnerXml(),
                                                        parameterDataServer,
                                                        accountEditedParameters);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // The reader is closed before the exception is
                                                // passed on. A bad condition, such as a missing or
                                                // non-numeric childCount, therefore aborts the whole
                                                // constructor.
                                                xReader.Close();
                                                throw ex;
                                            }
                                            // A false result leaves the following elements ignored
                                            // until the next Condition is evaluated.
                                            valid = cr.IsConditionTrue();
                                            // Replaced, not merged, so it ends up holding the set
                                            // from the last evaluated resolver.
                                            dependentParameters = cr.DependentParameters();
                                            // Example: if the resolver reports 2, the next two
                                            // Condition elements in this Case take the else branch
                                            // and count cond down to 0. The one after that is
                                            // evaluated again.
                                            cond = cr.ConditionsRead();
                                        }
                                        else
                                            cond--;

                                    } break;

                                case "commonSA:Access":
                                    {
                                        // From here on, elements are applied only while valid is
                                        // true. Apart from that, the handlers match those of the
                                        // unconditional pass.
                                        if (valid)
                                        {
                                            if (getXMLAttribute(xReader, "category") != null)
                                            {
                                                try
                                                {
                                                    access[accessCount, 1] = getXMLAttribute(xReader, "category");
                                                }
                                                catch { }
                                            }

                                            if (getXMLAttribute(xReader, "visible") != null)
                                            {
                                                try
                                                {
                                                    access[accessCount, 2] = getXMLAttribute(xReader, "visible");
                                                }
                                                catch { }
                                            }

                                            try
                                            {
                                                access[accessCount, 0] = getXMLValue(xReader);
                                                if (access[accessCount, 0].Contains("Lockable"))
                                                {
                                                    access[accessCount, 0] = access[accessCount, 0].Substring(0, access[accessCount, 0].IndexOf("Lockable"));
                                                    lockable = true;
                                                }
                                            }
                                            catch { }
                                            accessCount++;
                                        }
                                    } break;

                                case "commonSA:DescID":
                                    {
                                        if (valid)
                                        {
                                            try
                                            {
                                                String txt = getXMLValue(xReader);
                                                if ((resourceManager != null) && (resourceManager.GetString(txt) != null))
                                                    description = resourceManager.GetString(txt);
                                                else
                                                    description = txt;

                                                if ((resourceManager != null) && (!string.IsNullOrEmpty(attributeName)))
                                                    description = description + " [" + attributeName + "]";
                                            }
                                            catch { }
                                        }
                                    } break;

                                case "commonSA:CaptionID":
                                    {
                                        if (valid)
                                        {
                                            try
                                            {
                                                String txt = getXMLValue(xReader);
                                                if ((resourceManager != null) && (resourceManager.GetString(txt) != null))
                                                    caption = resourceManager.GetString(txt);
                                                else
                                                    caption = txt;
                                            }
                                            catch { }
                                        }
                                    } break;

                                case "commonSA:Values":
                                    {
                                        if (valid)
                                        {
                                            try
                                            {
                                                type = getXMLAttribute(xReader, "type");
                                            }
                                            catch { }

                                            try
                                            {
                                                ownerGroup = getXMLAttribute(xReader, "groupNumber");

                                            }
                                            catch { }
                                        }
                                        // dataCategory is read from every Values element in this
                                        // pass, even when no condition holds, unlike type and
                                        // groupNumber.
                                        try
                                        {
                                            string cat = "";
                                            cat = getXMLAttribute(xReader, "dataCategory");
                                            switch (cat)
                                            {
                                                case "settingGroup":
                                                    datacategory = ParameterFunction.SettingGroup;
                                                    break;
                                                case "setting":
                                                    datacategory = ParameterFunction.Setting;
                                                    break;
                                                case "IOData":
                                                    datacategory = ParameterFunction.IOData;
                                                    break;
                                                case "recorded":
                                                    datacategory = ParameterFunction.Recorded;
                                                    break;

                                            }
                                        }
                                        catch { }
                                    } break;

                                case "commonSA:Min":
                                    {
                                        if (valid)
                                        {
                                            try
                                            {
                                                if (multiplierValue == 0)
                                                    minValue = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider));
                                                else
                                                    minValue = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider) * multiplierValue);
                                            }
                                            catch { }
                                        }
                                    } break;

                                case "commonSA:Max":
                                    {
                                        if (valid)
                                        {
                                            try
                                            {
                                                if (multiplierValue == 0)
                                                    maxValue = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider));
                                                else
                                                    maxValue = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider) * multiplierValue);
                                            }
                                            catch { }
                                        }
                                    } break;

                                case "commonSA:Step":
                                    {
                                        if (valid)
                                        {
                                            try
                                            {
                                                if (multiplierValue == 0)
                                                    step = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider));
                                                else
                                                    step = Convert.ToDouble(Convert.ToDecimal(getXMLValue(xReader), provider) * multiplierValue);
                                            }
                                            catch { }
                                        }
                                    } break;

                                case "commonSA:Formats":
                                    {
                                        if (valid)
                                        {
                                            try
                                            {
                                                use = getXMLAttribute(xReader, "use");
                                            }
                                            catch { }
                                        }
                                    } break;

                                // The use value compared here comes from the last Formats element
                                // taken while a condition held.
                                case "commonSA:Format":
                                    {
                                        if (valid)
                                        {
                                            try
                                            {
                                                if (String.Compare(getXMLAttribute(xReader, "id"), use, true) == 0)
                                                    format = getXMLAttribute(xReader, "format");
                                            }
                                            catch { }
                                            try
                                            {
                                                if (String.Compare(getXMLAttribute(xReader, "id"), use, true) == 0)
                                                {
                                                    unit = getXMLAttribute(xReader, "unit");
                                                    parameterMultiplier = unit;
                                                    if ((resourceManager != null) && (unit != null) && (resourceManager.GetString(unit) != null))
                                                        unit = resourceManager.GetString(unit);
                                                }
                                            }
                                            catch { }
                                            try
                                            {
                                                transducer = getXMLAttribute(xReader, "transducer");
                                                if (String.Compare(getXMLAttribute(xReader, "id"), "primary", true) == 0)
                                                {
                                                    primarySettingParamName = transducer;
                                                }
                                                else if (String.Compare(getXMLAttribute(xReader, "id"), "secondary", true) == 0)
                                                {
                                                    secondarySettingParamName = transducer;
                                                }
                                            }
                                            catch { }
                                            try
                                            {
                                                unitConversion = getXMLAttribute(xReader, "unitConversion");
                                            }
                                            catch { }
                                        }
                                    } break;

                                case "commonSA:Enum":
                                    {
                                        // Parsing ends at the Condition following the first true
                                        // one, so enum entries come only from that single section.
                                        if (valid)
                                        {
                                            try
                                            {
                                                if ((resourceManager != null) && (!String.IsNullOrEmpty(resourceManager.GetString(getXMLAttribute(xReader, "textID")))))
                                                    descriptions.Add(resourceManager.GetString(getXMLAttribute(xReader, "textID")));
                                                else
                                                    descriptions.Add(getXMLAttribute(xReader, "textID"));
                                                values.Add(getXMLAttribute(xReader, "value"));
                                            }
                                            catch { }
                                        }
                                    } break;

                                case "commonSA:Length":
                                    {
                                        if (valid)
                                        {
                                            try
                                            {
                                                maxValue = System.Convert.ToDouble(getXMLValue(xReader), provider);
                                            }
                                            catch { }
                                        }
                                    }
                                    break;

                                case "commonSA:OnlineHelpRef":
                                    {
                                        if (valid)
                                        {
                                            try
                                            {
                                                helpKey = getXMLValue(xReader);
                                            }
                                            catch { }
                                        }
                                    } break;
                            }
                        }
                        else if (((xReader.Prefix.Equals("commonSA")) && (xReader.LocalName.Equals("Parameter"))))
                            break;
                    }
                    // Also reached after a Condition has already closed the reader.
                    xReader.Close();
                }
            }
        }

        /// <summary>
        /// Name lookup for the single-argument constructor. The first pass takes the text of the
        /// first commonSA:AttributeName element. Only if that yields null does a second pass take
        /// the first Parameter element's name attribute, the reverse of the priority in
        /// readAttributes.
        /// </summary>
        private void readNativeName(string xmlFrag)
        {
            XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
            XmlTextReader xReader = new XmlTextReader(xmlFrag, XmlNodeType.Element, context);

            while (xReader.Read())
            {
                if (xReader.Prefix.Equals("commonSA") && xReader.LocalName.Equals("AttributeName"))
                {
                    try
                    {
                        attributeName = getXMLValue(xReader);
                    }
                    catch { continue; }
                    break;
                }
            }

            xReader.Close();
            if (attributeName == null)
            {
                // A fresh reader is needed because the first one is forward-only and already
                // closed.
                xReader = new XmlTextReader(xmlFrag, XmlNodeType.Element, context);
                while (xReader.Read())
                {
                    if (xReader.Prefix.Equals("commonSA") && xReader.LocalName.Equals("Parameter"))
                    {
                        try
                        {
                            attributeName = getXMLAttribute(xReader, "name");
                        }
                        catch { continue; }
                        break;
                    }
                }
                xReader.Close();
            }
        }

        /// <summary>
        /// Returns the scale factor given to the constructor, or 0 when none was given, in which
        /// case the stored values are unscaled.
        /// </summary>
        public decimal MultiplerValue()
        {
            return multiplierValue;
        }
        public String DefaultValue()
        {
            return defaultValue;
        }

        public double MinValue()
        {
            return minValue;
        }

        public String AttributeName()
        {
            return attributeName;
        }

        public double MaxValue()
        {
            return maxValue;
        }

        public double Step()
        {
            return step;
        }

        public String Type()
        {
            return type;
        }

        /// <summary>
        /// Returns the array itself, so callers see and can change the stored rows. Only the first
        /// accessCount rows were filled by parsing.
        /// </summary>
        public String[,] Access()
        {
            return access;
        }

        public ParameterFunction Category()
        {
            return datacategory;
        }

        public ArrayList Visible()
        {
            return visible;
        }

        /// <summary>
        /// Index-aligned with Values(): entry i of each list describes the same enum item.
        /// </summary>
        public ArrayList Descriptions()
        {
            return descriptions;
        }

        public ArrayList Values()
        {
            return values;
        }

        public String Unit()
        {
            return unit;
        }

        /// <summary>
        /// Under a device whose object type name starts with "REX", the format "HH.mm;ss.fff" is
        /// returned as "HH.mm.ss.fff". Every other case returns the stored format unchanged.
        /// </summary>
        public String Format()
        {
            if (funcNso != null)
            {
                try
                {
                    // The non-short-circuit & runs the device lookup even when the format differs.
                    // When GetParentIEDNso returns null, the resulting exception lands in the
                    // catch and the stored format is returned.
                    if ((GetParentIEDNso(funcNso).PCMObjectType.Name.StartsWith("REX")) & (format == "HH.mm;ss.fff"))
                        return "HH.mm.ss.fff";
                }
                catch { }
            }
            return format;
        }
        public void SetFormat(String newFormat)
        {
            // Format still applies its device check to the new value.
            format = newFormat;
        }

        public String Transducer()
        {
            return transducer;
        }

        public String Use()
        {
            return use;
        }

        public String Description()
        {
            return description;
        }

        public String Caption()
        {
            return caption;
        }

        public String OnlineHelpRef()
        {
            return helpKey;
        }

        /// <summary>
        /// Empty unless a condition was evaluated during parsing, in which case it holds the set
        /// from the last resolver.
        /// </summary>
        public Hashtable DependentParameters()
        {
            return dependentParameters;
        }

        public String OwnerSettingGroup()
        {
            return ownerGroup;
        }

        public String UnitConversion()
        {
            return unitConversion;
        }

        public bool Lockable()
        {
            return lockable;
        }

        public String PrimarySettingParamName()
        {
            return primarySettingParamName;
        }
        public String SecondarySettingParamName()
        {
            return secondarySettingParamName;
        }

        /// <summary>
        ///  Used only for time multiplier.
        /// </summary>
        /// <returns></returns>
        public ParameterMultiplier Multiplier()
        {
            // The comparison is case-sensitive. Only a raw unit of exactly "ms" yields Milli;
            // "MS", a missing unit (null) or the initial empty string give None.
            if (String.Compare(parameterMultiplier, "ms", false) == 0)
                return ParameterMultiplier.Milli;
            else
                return ParameterMultiplier.None;
        }

        /// <summary>
        /// Finds the protocol for nso by viewing it in the hardware structure and walking up to the
        /// first ancestor, or the object itself, that has a ProtocolName property. Returns an empty
        /// string when the object is not part of that structure, when the mapping throws, or when
        /// the walk reaches the System object or the top first.
        /// </summary>
        private String GetProtocol(IPCMNavigatorStructureObject nso)
        {
            IPCMNavigatorStructureObject structureNso = null;
            String protocol = "";

            // When another structure is active, the same data object is looked up in the hardware
            // structure, so the walk below runs over hardware parents.
            if (!nso.Kernel.Navigator.ActiveStructure.Equals(DataStructureType.HardwareStructure))
            {
                IPCMNavigatorStructure[] structures = nso.Kernel.Navigator.GetStructures();
                IPCMNavigatorStructure ns = null;
                foreach (IPCMNavigatorStructure s in structures)
                {
                    if (s.StructureType.Equals(DataStructureType.HardwareStructure))
                    {
                        ns = s;
                        break;
                    }
                }
                try
                {
                    // If no hardware structure was found, ns is null and the lookup throws. The
                    // catch turns that into an empty result, as it does for a Dso that is not a
                    // DataStructureObject.
                    if (((DataStructureObject)nso.Dso).DataStructureTypeCollection.Contains(DataStructureType.HardwareStructure))
                    {
                        structureNso = ns.GetObject(nso.Dso);
                    }
                    else
                        return "";
                }
                catch
                { return ""; }
            }
            else
                structureNso = nso;

            while (structureNso != null)
            {
                // The System object ends the walk before its properties are checked, so a
                // ProtocolName on it is never returned.
                if (structureNso.Dso.DataStructureObjectType.Equals(DataStructureObjectType.System))
                    break;
                if (structureNso.Dso.HasProperty("ProtocolName"))
                {
                    protocol = (String)structureNso.Dso.GetPropertyValue("ProtocolName");
                    break;
                }
                structureNso = structureNso.GetParent();
            }

            return protocol;
        }

        /// <summary>
        /// Returns the nearest object at or above selectedNso of the wanted kind. In the system
        /// structure that is an IED or ControlUnit; in the hardware structure it is a ControlUnit
        /// when the protocol starts with "IEC61850", otherwise an IED. Returns null when the walk
        /// reaches the top or the System object, for any other structure, and whenever a step
        /// throws.
        /// </summary>
        private IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
        {
            IPCMNavigatorStructureObject structureNso = selectedNso;

            try
            {
                if (selectedNso.StructureType == DataStructureType.SystemStructure)
                {
                    // The selected object is checked before any step up, so an IED or control unit
                    // passed in is returned unchanged.
                    while ((structureNso.Dso.DataStructureObjectType != DataStructureObjectType.IED) && (structureNso.Dso.DataStructureObjectType != DataStructureObjectType.ControlUnit))
                    {
                        structureNso = structureNso.GetParent();
                        if ((structureNso == null) || (structureNso.Dso.DataStructureObjectType == DataStructureObjectType.System))
                        {
                            structureNso = null;
                            break;
                        }
                    }
                    return structureNso;
                }
                else if (selectedNso.StructureType == DataStructureType.HardwareStructure)
                {
                    // On its failure paths GetProtocol returns an empty string, so this test is
                    // false there and the IED walk below runs.
                    if (GetProtocol(selectedNso).StartsWith("IEC61850"))
                    {
                        while (structureNso.Dso.DataStructureObjectType != DataStructureObjectType.ControlUnit)
                        {
                            structureNso = structureNso.GetParent();
                            if ((structureNso == null) || (structureNso.Dso.DataStructureObjectType == DataStructureObjectType.System))
                            {
                                structureNso = null;
                                break;
                            }
                        }
                        return structureNso;
                    }
                    while (structureNso.Dso.DataStructureObjectType != DataStructureObjectType.IED)
                    {
                        structureNso = structureNso.GetParent();
                        if ((structureNso == null) || (structureNso.Dso.DataStructureObjectType == DataStructureObjectType.System))
                        {
                            structureNso = null;
                            break;
                        }
                    }
                    return structureNso;
                }
                else
                    structureNso = null;
            }
            catch
            {
                structureNso = null;
            }
            return structureNso;
        }

        /// <summary>
        /// XmlReader.Prefix is an empty string, not null, for unprefixed names. Such nodes come out
        /// as ":Name" and match no case in readAttributes.
        /// </summary>
        private String getXMLNodeName(XmlReader xReader)
        {
            if (xReader.Prefix != null)
                return xReader.Prefix + ":" + xReader.LocalName;
            else
                return xReader.LocalName;
        }

        /// <summary>
        /// Moves the reader one node forward and returns that node's value, which is the element's
        /// text when the element holds plain text. After the move the reader no longer sits on the
        /// element, which is why callers read attributes first.
        /// </summary>
        private String getXMLValue(XmlReader xReader)
        {
            xReader.Read();
            return xReader.Value;
        }

        /// <summary>
        /// Returns null when the current node has no attributes or lacks the named one, so callers
        /// can test for null instead of catching.
        /// </summary>
        private String getXMLAttribute(XmlReader xReader, String attributeName)
        {
            if (xReader.HasAttributes)
                return xReader.GetAttribute(attributeName);
            else
                return null;
        }
    }
}
