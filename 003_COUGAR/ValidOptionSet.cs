/*
 * Describes option data for a product. A ValidOptionSet ties a list of basic unit codes and option
 * code groups to one OptionSetConfiguration. Each OptionCodeGroup collects the OptionCode entries
 * of one type, and each OptionCode lists the Function entries it brings. All four classes only
 * store what their constructors receive and expose it through settable properties, with no
 * validation or copying.
 */
using System;
using System.Collections.Generic;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    /// <summary>
    /// Holds basic units only as code strings, not as the BasicUnitData records that
    /// ProductTypeCodeData keeps.
    /// </summary>
    public class ValidOptionSet
    {
        private List<string> _BasicUnits;
        private List <OptionCodeGroup> _OptionCodeGroups;
        private OptionSetConfiguration _Configuration;

        //************************************************
        public ValidOptionSet(List<string> l_BasicUnits, List<OptionCodeGroup> l_OptionCodeGroups,
            string t_ConfigurationName, string t_Version, string t_ConfigurationDescription, string t_ConfigurationFile, string t_ModulesFile)
        //************************************************
        {
            // Both lists are kept by reference as given, so later edits the caller makes to them
            // show through the properties.
            _BasicUnits = l_BasicUnits;
            _OptionCodeGroups = l_OptionCodeGroups;
            // The five configuration strings are passed on in order as name, version, description,
            // configuration file and modules file. The layout file is set to an empty string here,
            // not null, so LayoutFile reads as empty until it is assigned.
            _Configuration = new OptionSetConfiguration(t_ConfigurationName, t_Version, t_ConfigurationDescription, t_ConfigurationFile, t_ModulesFile, "");
        }
        //************************************************
        public List<string> BasicUnits
        //************************************************
        {
            get { return _BasicUnits; }
            set { _BasicUnits = value; }
        }
        //************************************************
        public List<OptionCodeGroup> OptionCodeGroups
        //************************************************
        {
            get { return _OptionCodeGroups; }
            set { _OptionCodeGroups = value; }
        }
        //************************************************
        public OptionSetConfiguration Configuration
        //************************************************
        {
            get { return _Configuration; }
            // Replacing Configuration swaps the whole object; the setter accepts null.
            set { _Configuration = value; }
        }
    }

    /// <summary>
    /// Names a configuration and the files it refers to, a configuration file, a modules file and a
    /// layout file, plus a version and a description, all as plain strings.
    /// </summary>
    public class OptionSetConfiguration
    {
        private string _Name;
        private string _Version;
        private string _Description;
        private string _ConfigFile;
        private string _ModulesFile;
        private string _LayoutFile;

        //************************************************
        public OptionSetConfiguration(string t_Name, string t_Version, string t_Description, string t_ConfigFile, string t_ModulesFile, string t_LayoutFile)
        //************************************************
        {
            // Unlike ValidOptionSet, this constructor takes the layout file as an argument, so
            // callers that build one directly can supply a real value.
            _Name = t_Name;
            _Version = t_Version;
            _Description = t_Description;
            _ConfigFile = t_ConfigFile;
            _ModulesFile = t_ModulesFile;
            _LayoutFile = t_LayoutFile;
        }
        //************************************************
        public string Name
        //************************************************
        {
            get { return _Name; }
            set { _Name = value; }
        }
        //************************************************
        public string Version
        //************************************************
        {
            get { return _Version; }
            set { _Version = value; }
        }
        //************************************************
        public string Description
        //************************************************
        {
            get { return _Description; }
            set { _Description = value; }
        }
        //************************************************
        public string ConfigFile
        //************************************************
        {
            get { return _ConfigFile; }
            set { _ConfigFile = value; }
        }
        //************************************************
        public string ModulesFile
        //************************************************
        {
            get { return _ModulesFile; }
            set { _ModulesFile = value; }
        }
        //************************************************
        public string LayoutFile
        //************************************************
        {
            get { return _LayoutFile; }
            set { _LayoutFile = value; }
        }

    }

    /// <summary>
    /// Gathers option codes under one type string; the list is held by reference and may be null or
    /// empty, since nothing is checked.
    /// </summary>
    public class OptionCodeGroup
    {
        private string _OptionCodeType;
        private List<OptionCode> _OptionCodes;

        //************************************************
        public OptionCodeGroup(string t_OptionCodeType, List<OptionCode> l_OptionCodes)
        //************************************************
        {
            _OptionCodeType = t_OptionCodeType;
            _OptionCodes = l_OptionCodes;
        }
        //************************************************
        public string OptionCodeType
        //************************************************
        {
            get { return _OptionCodeType; }
            set { _OptionCodeType = value; }
        }
        //************************************************
        public List<OptionCode> OptionCodes
        //************************************************
        {
            get { return _OptionCodes; }
            set { _OptionCodes = value; }
        }
    }

    /// <summary>
    /// One option code with its identifying strings and the functions it adds. It shares Name,
    /// FamilyId, Revision and Functions with BasicUnitData, but has OptionCodeName, OptionSpec and
    /// Description in place of that class's unit code, type, code and unit spec.
    /// </summary>
    public class OptionCode
    {
        private string _OptionCodeName;
        private string _Name;
        private string _FamilyId;
        private string _OptionSpec;
        private string _Revision;
        private string _Description;
        private List <Function> _Functions;

        //************************************************
        public OptionCode(string t_OptionCodeName, string t_Name, string t_FamilyId, string t_OptionSpec, string t_Revision, string t_Description, List<Function>l_Functions)
        //************************************************
        {
            // Arguments are stored in order with no null checks, and the function list is the
            // caller's own instance.
            _OptionCodeName = t_OptionCodeName;
            _Name = t_Name;
            _FamilyId = t_FamilyId;
            _OptionSpec = t_OptionSpec;
            _Revision = t_Revision;
            _Description = t_Description;
            _Functions = l_Functions;
        }
        //************************************************
        public string OptionCodeName
        //************************************************
        {
            get { return _OptionCodeName; }
            set { _OptionCodeName = value; }
        }
        //************************************************
        public string Name
        //************************************************
        {
            get { return _Name; }
            set { _Name = value; }
        }
        //************************************************
        public string FamilyId
        //************************************************
        {
            get { return _FamilyId; }
            set { _FamilyId = value; }
        }
        //************************************************
        public string OptionSpec
        //************************************************
        {
            get { return _OptionSpec; }
            set { _OptionSpec = value; }
        }
        //************************************************
        public string Revision
        //************************************************
        {
            get { return _Revision; }
            set { _Revision = value; }
        }
        //************************************************
        public string Description
        //************************************************
        {
            get { return _Description; }
            set { _Description = value; }
        }
        //************************************************
        public List<Function> Functions
        //************************************************
        {
            // Returns the stored list or null; Function entries in it may carry null LNTypes if
            // they were built with the two-argument constructor.
            get { return _Functions; }
            set { _Functions = value; }
        }
    }
}
