/*
 * Evaluates a parameter condition once, in the constructor, and keeps the boolean result, a count
 * of the conditions processed and a table of the parameters it read. A simple condition compares
 * one parameter's value with either a literal number or a reference parameter's value, minimum or
 * maximum. A complex condition is parsed from an XML fragment of commonSA:Condition elements into
 * an integer-keyed table. Leaves are evaluated while parsing, OR/AND/NOT nodes record their
 * children's keys, and ComplexConditionResolver then folds the table from the highest key down to
 * key 0. When a direct lookup of the compared parameter throws, it is searched for below the
 * nearest Protections or Controls ancestor.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Xml;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

namespace PST
{
    /// <summary>
    /// Callers read the outcome only through IsConditionTrue, ConditionsRead and
    /// DependentParameters; nothing re-evaluates after construction.
    /// </summary>
    public class ConditionResolver
    {
        /// <summary>
        /// Keys not yet given to a condition element. ComplexConstructorLogic pushes 0 and then
        /// 1..childCount, so top-level elements pop childCount, childCount-1 and so on. Each node
        /// element pushes keys for its own children before its inner XML is parsed.
        /// </summary>
        Stack childStack = new System.Collections.Stack();

        /// <summary>
        /// Maps an int key to a Hashtable with "Condition" (the operator string until resolved,
        /// then a bool) and "ChildNodes" (an ArrayList of child keys). Children always get larger
        /// keys than their parent, because keys come from the rising counter.
        /// </summary>
        Hashtable complexConditionTable = new System.Collections.Hashtable();

        /// <summary>
        /// Highest key handed out so far; the next child keys are counter+1, counter+2 and so on.
        /// </summary>
        int counter;
        bool condition;
        /// <summary>
        /// Counts simple conditions that reached evaluation without an exception, plus every node
        /// element parsed.
        /// </summary>
        int condsDone;
        /// <summary>
        /// Chooses edited values (GetEditedParameter) over stored ones (GetParameter); both
        /// constructors overwrite this default.
        /// </summary>
        bool accountEditedParameters = true;

        /// <summary>
        /// Maps a parameter name to the property read from it: "Value" for a compared parameter,
        /// the ref_attr text for a reference parameter. Only the first property seen for a name is
        /// kept.
        /// </summary>
        Hashtable dependentParameters = new Hashtable();

        IParameterDataServer parameterDataServer;

        /// <summary>
        /// Fixed separators, so numeric text parses the same under any current culture; for example
        /// "1,234.5" reads as 1234.5.
        /// </summary>
        NumberFormatInfo provider;

        /// <summary>
        /// Builds a single comparison of param against the literal val using oper, or, when val is
        /// not a number, against refParam's property named by refAttr.
        /// </summary>
        public ConditionResolver(IPCMNavigatorStructureObject nso, string param, string oper, string val, string refParam, string refAttr, IParameterDataServer parameterDataServer, bool accountEditedParameters)
        {
            provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            provider.NumberGroupSeparator = ",";
            this.parameterDataServer = parameterDataServer;
            this.accountEditedParameters = accountEditedParameters;
            SimpleConstructorLogic(nso, param, oper, val, refParam, refAttr);
        }

        /// <summary>
        /// Builds a tree condition whose root operator is oper, with childCount top-level children
        /// described by xmlFrag.
        /// </summary>
        public ConditionResolver(IPCMNavigatorStructureObject nso, int childCount, string index, string oper, string xmlFrag, IParameterDataServer parameterDataServer, bool accountEditedParameters)
        {
            provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            provider.NumberGroupSeparator = ",";
            this.parameterDataServer = parameterDataServer;
            this.accountEditedParameters = accountEditedParameters;
            ComplexConstructorLogic(nso, childCount, index, oper, xmlFrag);
        }

        void SimpleConstructorLogic(IPCMNavigatorStructureObject nso, string param, string oper, string val, string refParam, string refAttr)
        {
            condition = SimpleConditionResolver(nso, param, oper, val, refParam, refAttr);
        }

        void ComplexConstructorLogic(IPCMNavigatorStructureObject nso, int childCount, string index, string oper, string xmlFrag)
        {
            Hashtable condDetails = new Hashtable();
            condDetails.Add("Condition", oper);
            ArrayList childNodes = new ArrayList();
            // Example with childCount 2: the root at key 0 gets children [1,2], counter ends at 2
            // and the stack holds 0,1,2 with 2 on top.
            counter = 0;
            childStack.Push(0);
            for (int i = 0; i < childCount; i++)
            {
                childNodes.Add(i + 1);
                counter++;
                childStack.Push(counter);
            }
            condDetails.Add("ChildNodes", childNodes);
            // The root must be in the table before parsing. BuildComplexConditionTable fills the
            // keys from 1 upward, and the resolver then expects every key from 0 to Count-1 to
            // hold a resolvable entry.
            complexConditionTable.Add(0, condDetails);

            // Building the complex Condition Table
            BuildComplexConditionTable(nso, xmlFrag);

            // Condition Resolver
            condition = ComplexConditionResolver();

        }

        /// <summary>
        /// Any exception in lookup or conversion makes the result false and leaves condsDone
        /// unchanged. That includes a fallback search that returns null.
        /// </summary>
        bool SimpleConditionResolver(IPCMNavigatorStructureObject nso, string param, string oper, string val, string refParam, string refAttr)
        {
            try
            {
                string parameterName = param;
                // Recorded before the lookup, so the name is listed even when its lookup later
                // fails.
                AddParameterToDependencyTable(parameterName, "Value");
                string condition = oper;

                // Checking if the Parameter is present.
                double actualValueTest = 0;
                // When the direct lookup throws, the parameter is searched for below the nearest
                // Protections or Controls ancestor. The value goes through ToString and is parsed
                // with the fixed separators.
                if (accountEditedParameters)
                {
                    IEditedParameter targetParameter = null;
					try
                    {
                        targetParameter = parameterDataServer.GetEditedParameter(nso, parameterName);
                    }
                    catch
                    {
                        targetParameter = this.GetDepencyEditedParameter(GetParentIEDNso(nso), parameterName);
                    }
                    actualValueTest = Convert.ToDouble(targetParameter.GetValue().ToString(), provider);
                }
                else
                {
                    IParameter targetParameter = null;
					try
                    {
                        targetParameter = parameterDataServer.GetParameter(nso, parameterName);
                    }
                    catch
                    {
                        targetParameter = this.GetDepencyParameter(GetParentIEDNso(nso), parameterName);
                    }
                    actualValueTest = Convert.ToDouble(targetParameter.GetValue().ToString(), provider);
                }

                // Checking if the Ref-Parameter is present.
                double valueTest = 0;
                // A numeric val wins. refParam and refAttr are used and recorded only when val
                // fails to parse, and a null val also fails.
                try
                {
                    valueTest = double.Parse(val, provider);
                }
                catch
                {
                    string refParameter = refParam;
                    AddParameterToDependencyTable(refParameter, refAttr);

                    // "min" and "max" read the reference parameter's type limits; any other text,
                    // including null, compares against its current value. Reference lookups have
                    // no fallback search, so a missing reference parameter makes the whole
                    // condition false.
                    switch (refAttr)
                    {
                        case "min":
                            if (accountEditedParameters)
                            {
                                valueTest = Convert.ToDouble(this.parameterDataServer.GetEditedParameter(nso, refParameter).TypeData.MinimumValue.ToString(), provider);
                            }
                            else
                            {
                                valueTest = Convert.ToDouble(this.parameterDataServer.GetParameter(nso, refParameter).TypeData.MinimumValue.ToString(), provider);
                            }
                            break;
                        case "max":
                            if (accountEditedParameters)
                            {
                                valueTest = Convert.ToDouble(this.parameterDataServer.GetEditedParameter(nso, refParameter).TypeData.MaximumValue.ToString(), provider);
                            }
                            else
                            {
                                valueTest = Convert.ToDouble(this.parameterDataServer.GetParameter(nso, refParameter).TypeData.MaximumValue.ToString(), provider);
                            }
                            break;
                        default:
                            if (accountEditedParameters)
                            {
                                valueTest = Convert.ToDouble(this.parameterDataServer.GetEditedParameter(nso, refParameter).GetValue().ToString(), provider);
                            }
                            else
                            {
                                valueTest = Convert.ToDouble(this.parameterDataServer.GetParameter(nso, refParameter).GetValue().ToString(), provider);
                            }
                            break;
                    }

                }

                //Increase Conditions Count
                condsDone++;

                // Executing the Condition
                return ConditionExecutor(actualValueTest, condition, valueTest);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Duplicate names keep their first property. A null name makes ContainsKey throw, and the
        /// catch ignores it.
        /// </summary>
        void AddParameterToDependencyTable(string parameterName, string property)
        {
            try
            {
                if (!dependentParameters.ContainsKey(parameterName))
                {
                    dependentParameters.Add(parameterName, property);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Walks the keys from Count-1 down to 0; because children have larger keys, every child is
        /// already a bool when its parent is reached. Leaves already hold bools and are skipped,
        /// and an operator not listed leaves the result false. Example: root AND over 1 and 2,
        /// where 1 is OR over leaves 3 (false) and 4 (true) and 2 is a true leaf. Key 1 becomes
        /// true, then key 0 becomes true.
        /// </summary>
        bool ComplexConditionResolver()
        {

            for (int i = complexConditionTable.Count - 1; i > -1; i--)
            {

                Hashtable condDetails = (Hashtable)complexConditionTable[i];
                if (condDetails["Condition"].GetType() != typeof(System.Boolean))
                {
                    bool result = false;
                    switch (condDetails["Condition"].ToString())
                    {
                        // True if any child is true; with no children it stays false.
                        case "OR":
                            result = false;
                            foreach (int val in (ArrayList)condDetails["ChildNodes"])
                            {
                                Hashtable details = (Hashtable)complexConditionTable[val];
                                if ((bool)details["Condition"] == true)
                                {
                                    result = true;
                                }
                            }
                            break;
                        // True only when no child is false; with no children it is true.
                        case "AND":
                            result = true;
                            foreach (int val in (ArrayList)condDetails["ChildNodes"])
                            {
                                Hashtable details = (Hashtable)complexConditionTable[val];
                                if ((bool)details["Condition"] == false)
                                {
                                    result = false;
                                }
                            }
                            break;
                        // Negates its single child; with no children the result is false. More
                        // than one child throws, and the exception leaves the constructor.
                        case "NOT":
                            result = false;
                            if (((ArrayList)condDetails["ChildNodes"]).Count > 1)
                            {
                                throw new Exception("NOT operator can't have more than 1 child.");
                            }

                            foreach (int val in (ArrayList)condDetails["ChildNodes"])
                            {
                                Hashtable details = (Hashtable)complexConditionTable[val];
                                if ((bool)details["Condition"] == false)
                                {
                                    result = true;
                                }

                                if ((bool)details["Condition"] == true)
                                {
                                    result = false;
                                }
                            }
                            break;
                    }

                    // Replacing the operator string with the bool marks this entry resolved for
                    // its parent.
                    condDetails["Condition"] = result;
                }
            }

            return (bool)((Hashtable)complexConditionTable[0])["Condition"];
        }

        /// <summary>
        /// Reads xmlFrag as a fragment that may hold several sibling elements and handles only
        /// commonSA:Condition start tags. Each element takes its key from the top of childStack. A
        /// type="node" element allocates and pushes keys for its childCount children and is then
        /// parsed recursively from its inner XML. Any other type is a leaf, evaluated at once with
        /// SimpleConditionResolver. Example continuing stack 0,1,2: a leaf pops 2, then an OR node
        /// with childCount 2 pops 1 and pushes 3 and 4. Its two leaves then pop 4 and then 3.
        /// </summary>
        void BuildComplexConditionTable(IPCMNavigatorStructureObject nso, string xmlFrag)
        {
            XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
            XmlTextReader reader = new XmlTextReader(xmlFrag, XmlNodeType.Element, context);
            // With no resolver, external resources referenced by the fragment are not fetched.
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.Prefix.Equals("commonSA") && reader.LocalName.Equals("Condition") && reader.NodeType != XmlNodeType.EndElement)
                {
                    if (reader.GetAttribute("type") == "node")
                    {
                        Hashtable condDetails = new Hashtable();
                        // Holds -1 only when the stack was already empty.
                        int parent = -1;
                        condDetails.Add("Condition", reader.GetAttribute("operator"));

                        try
                        {
                            parent = Convert.ToInt32(childStack.Pop());
                        }
                        catch
                        {
                        }

                        ArrayList childNodes = new ArrayList();
                        // childCount is parsed again on each pass. A missing or non-numeric
                        // attribute throws out of the constructor.
                        for (int i = 0; i < int.Parse(reader.GetAttribute("childCount")); i++)
                        {
                            counter++;
                            childNodes.Add(counter);
                            childStack.Push(counter);
                        }
                        condDetails.Add("ChildNodes", childNodes);
                        complexConditionTable.Add(parent, condDetails);
                        // ReadInnerXml returns only the children and also moves this reader past
                        // the element, so the loop resumes at the next sibling.
                        BuildComplexConditionTable(nso, reader.ReadInnerXml());
                        // Node elements count toward condsDone together with evaluated leaves.
                        condsDone++;
                    }
                    else
                    {

                        Hashtable condDetails = new Hashtable();
                        // Attributes the element lacks arrive as null; a null value sends the
                        // comparison down the reference-parameter path.
                        condDetails.Add("Condition", this.SimpleConditionResolver(nso, reader.GetAttribute("parameter"), reader.GetAttribute("operator"), reader.GetAttribute("value"), reader.GetAttribute("ref_parameter"), reader.GetAttribute("ref_attr")));
                        condDetails.Add("ChildNodes", new ArrayList());
                        complexConditionTable.Add(childStack.Pop(), condDetails);
                    }
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Compares two doubles by operator text; any operator not listed gives false.
        /// </summary>
        static bool ConditionExecutor(double parameterValue1, string operatorString, double parameterValue2)
        {
            switch (operatorString)
            {
                case "==":
                    {
                        if (parameterValue1 == parameterValue2)
                        {
                            return true;
                        }
                        return false;
                    }
                case "!=":
                    {
                        if (parameterValue1 != parameterValue2)
                        {
                            return true;
                        }
                        return false;
                    }
                case "<":
                    {
                        if (parameterValue1 < parameterValue2)
                        {
                            return true;
                        }
                        return false;
                    }
                case ">":
                    {
                        if (parameterValue1 > parameterValue2)
                        {
                            return true;
                        }
                        return false;
                    }
                case "<=":
                    {
                        if (parameterValue1 <= parameterValue2)
                        {
                            return true;
                        }
                        return false;
                    }
                case ">=":
                    {
                        if (parameterValue1 >= parameterValue2)
                        {
                            return true;
                        }
                        return false;
                    }
                // Both values are rounded to a byte. Anything outside 0..255 makes Convert.ToByte
                // throw and yields false. The result is true when any bit is shared: 5 & 4 = 4
                // gives true, 2 & 4 = 0 gives false.
                case "BWAND":
                    {
                        try
                        {
                            byte value1 = Convert.ToByte(parameterValue1);
                            byte value2 = Convert.ToByte(parameterValue2);

                            if ((value1 & value2) > 0)
                            {
                                return true;
                            }
                            return false;
                        }
                        catch
                        {
                            return false;
                        }
                    }

                default:
                    {
                        return false;
                    }
            }
        }

        public int ConditionsRead()
        {
            return condsDone;
        }

        public bool IsConditionTrue()
        {
            return condition;
        }

        /// <summary>
        /// Returns the field itself, so callers see and can change the same table.
        /// </summary>
        public Hashtable DependentParameters()
        {
            return dependentParameters;
        }

        /// <summary>
        /// Starts at selectedNso itself and climbs GetParent until a Protections or Controls object
        /// is found. Returns null when a parent is missing, when a FUNCTIONGROUP is reached, or on
        /// any exception, such as a null start.
        /// </summary>
        IPCMNavigatorStructureObject GetParentIEDNso(IPCMNavigatorStructureObject selectedNso)
        {
            IPCMNavigatorStructureObject nso = selectedNso;
            try
            {
                while ((nso.Dso.DataStructureObjectType != DataStructureObjectType.Protections) && (nso.Dso.DataStructureObjectType != DataStructureObjectType.Controls))
                {
                    nso = nso.GetParent();
                    if (nso == null || nso.Dso.DataStructureObjectType == DataStructureObjectType.FUNCTIONGROUP)
                    {
                        nso = null;
                        break;
                    }
                }
            }
            catch
            {
                nso = null;
            }
            return nso;
        }

        /// <summary>
        /// Depth-first search. An LNCommon or SignalCfg object is asked directly and ends its
        /// branch, returning null if the lookup throws. Any other object has its nodes searched in
        /// order, and the first hit wins. A null funcNso throws, which SimpleConditionResolver
        /// turns into false.
        /// </summary>
        IEditedParameter GetDepencyEditedParameter(IPCMNavigatorStructureObject funcNso, string paramName)
        {
            IEditedParameter param = null;

            // Get Logical Node
            if (funcNso.Dso.DataStructureObjectType == DataStructureObjectType.LNCommon)
            {
                try
                {
                    param = this.parameterDataServer.GetEditedParameter(funcNso, paramName);
                    return param;
                }
                catch
                {
                    return null;
                }
            }

            // Get Signal Config
            if (funcNso.Dso.DataStructureObjectType == DataStructureObjectType.SignalCfg)
            {
                try
                {
                    param = this.parameterDataServer.GetEditedParameter(funcNso, paramName);
                    return param;
                }
                catch
                {
                    return null;
                }
            }

            IPCMNavigatorStructureObject[] childNso = funcNso.GetAllNodesOnObject();
            foreach (IPCMNavigatorStructureObject nso in childNso)
            {
                param = this.GetDepencyEditedParameter(nso, paramName);
                if (param != null)
                {
                    return param;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks at funcNso's nodes rather than funcNso itself. An LNCommon or SignalCfg node whose
        /// lookup throws is skipped, and the next node is tried.
        /// </summary>
        IParameter GetDepencyParameter(IPCMNavigatorStructureObject funcNso, string paramName)
        {
            IParameter param = null;

            if (this.parameterDataServer == null)
            {
                return null;
            }

            // Get Logical Node
            foreach (IPCMNavigatorStructureObject nso in funcNso.GetAllNodesOnObject())
            {
                if (nso.Dso.DataStructureObjectType == DataStructureObjectType.LNCommon)
                {
                    try
                    {
                        param = this.parameterDataServer.GetParameter(nso, paramName);
                        return param;
                    }
                    catch
                    {
                        continue;
                    }
                }
                    // Get Signal Config
                else if (nso.Dso.DataStructureObjectType == DataStructureObjectType.SignalCfg)
                {
                    try
                    {
                        param = this.parameterDataServer.GetParameter(nso, paramName);
                        return param;
                    }
                    catch
                    {
                        continue;
                    }
                }
                else
                {
                    IPCMNavigatorStructureObject[] childNso = nso.GetAllNodesOnObject();
                    foreach (IPCMNavigatorStructureObject cnso in childNso)
                    {
                        param = GetDepencyParameter(nso, paramName);
                        if (param != null)
                        {
                            return param;
                        }
                    }
                }
            }
            return null;
        }
    }
}
