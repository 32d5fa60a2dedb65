/*
 * Holds the shared per-instance state of the partial type-data dispatcher: an XML document, lookup
 * tables keyed by names, ids and GUIDs, name and description mappings, two version flags and a
 * creation rule, each created empty or at its default when the object is built. A separate
 * internal class supplies fixed strings used as signal type names.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    public partial class CDSTypeDataDispatcher : PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData
    {
        /// <summary>
        /// Starts as an empty document with no root element until content is loaded into it.
        /// </summary>
        private XmlDocument xDoc = new XmlDocument();
        private string _xDocLoc = "";
        private Dictionary<string,PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType> _hwModuleFunctionTypes = new Dictionary<string,PCMInterfaces.CDSInterfaces.TypeData.IFunctionBlockType>();
        private List<string> _invalidHWList = new List<string>();
        private Dictionary<string, Guid> tempGuidDic = new Dictionary<string, Guid>();
        private Dictionary<int, string> hwModuleTypeDic = new Dictionary<int, string>();
        private Dictionary<string, Guid> lnHWModuleMapping = new Dictionary<string, Guid>();
        private List<Dictionary<string, string>> structureNumbering = new List<Dictionary<string, string>>();
        private List<Dictionary<string, string>> funcStructureNumbering = new List<Dictionary<string, string>>();
        private Dictionary<string, string> detailedSignalNameMappings = new Dictionary<string, string>();
        private Dictionary<string, string> detailedSignalDescMappings = new Dictionary<string, string>(); 
        private Dictionary<string, string> _namesToCategories = new Dictionary<string, string>(); // needed to retrieve the category
                                                                                                  // of constant signals
        private Dictionary<string, string> _nameMappings = new Dictionary<string, string>();
		private Dictionary<string, string> _nameMappings_ansi = new Dictionary<string,string>();
		private Dictionary<string, string> _nameMappings_iec = new Dictionary<string,string>();
		private Dictionary<string, string> _descMappings = new Dictionary<string, string>();
        private Dictionary<string, string> _namesToStructures = new Dictionary<string, string>(); // needed to retrieve the structure names
                                                                                                    // of constant signals which are inside structures
        public List<string> missingFBDescs = new List<string>();
        /// <summary>
        /// Protected and untyped, unlike the generic maps here, so subclasses such as the v3
        /// dispatcher can reach it, and entries read from it need casts.
        /// </summary>
        protected Hashtable _udnTypes = new Hashtable();
        private Dictionary<string,double> _appIDCycleTimeList = new Dictionary<string, double>();
        /// <summary>
        /// Nested map: an outer double key selects an inner map from string to a list of strings;
        /// the outer key has the same type as the values of the cycle-time map above.
        /// </summary>
        private Dictionary<double, Dictionary<string, List<string>>> _funcTaskMappings = new Dictionary<double, Dictionary<string, List<string>>>();
        private Dictionary<Guid, int> symbolTypeIds = new Dictionary<Guid, int>();
        private string _fnBitMapFile = String.Empty;
        private string resFileName = String.Empty;
        private Guid _udnNameRef = System.Guid.Empty;
        private string iedName = String.Empty;
        private string _connpackVersion = String.Empty;
        /// <summary>
        /// Both flags start true; nothing in this declaration clears them.
        /// </summary>
        private bool _IFunctionBlockType_v2 = true;
        private bool _ISignalType_v3 = true;
        /// <summary>
        /// No initializer, so this is null until the class assigns a rule.
        /// </summary>
        private CreationRule _creationRule;
    }
    /// <summary>
    /// These are compile-time constants, so code using them holds copies of the strings; STRING's
    /// value is not the word STRING, so comparisons must use the constant and not its name.
    /// </summary>
    internal class SignalTypes
    {
        public const string BOOL = "BOOLEAN";
        public const string INT32 = "INT32";
        public const string STRING = "VisString255";
        public const string ENUM = "Enum";
        public const string INT32U = "INT32U";
        public const string INT8 = "INT8";
        public const string FLOAT32 = "FLOAT32";
        public const string Dbpos = "Dbpos";
    }
}
