/*
 * Holds one basic unit record: seven strings given once to the constructor and a list of Function
 * entries, each readable and replaceable through a matching property. Nothing is checked or
 * derived, so every value, including null, comes back exactly as it was given. ProductTypeCodeData
 * groups these records for each product type.
 */
using System;
using System.Collections.Generic;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public class BasicUnitData
    {
        private string _BasicUnitCode;
        private string _Name;
        private string _Type;
        private string _FamilyId;
        private string _Code;
        private string _UnitSpec;
        private string _Revision;
        /// <summary>
        /// The list is held by reference, so items the caller later adds to or removes from its own
        /// list also appear through Functions, and the reverse.
        /// </summary>
        private List<Function> _Functions;

        //************************************************
        public BasicUnitData(string t_basicUnit, string t_name, string t_type, string t_familyId, string t_code, string t_unitSpec, string t_revision, List<Function> l_functions)
        //************************************************
        {
            // Each argument goes into its field with no copying, trimming or null check;
            // t_basicUnit feeds BasicUnitCode, while t_code feeds the separate Code property.
            _BasicUnitCode = t_basicUnit;
            _Name = t_name;
            _Type = t_type;
            _FamilyId = t_familyId;
            _Code = t_code;
            _UnitSpec = t_unitSpec;
            _Revision = t_revision;
            _Functions = l_functions;
        }
        //************************************************
        public string BasicUnitCode
        //************************************************
        {
            get { return _BasicUnitCode; }
            set { _BasicUnitCode = value; }
        }
        //************************************************
        public string Name
        //************************************************
        {
            get { return _Name; }
            set { _Name = value; }
        }
        //************************************************
        public string Type
        //************************************************
        {
            get { return _Type; }
            set { _Type = value; }
        }
        //************************************************
        public string FamilyId
        //************************************************
        {
            get { return _FamilyId; }
            set { _FamilyId = value; }
        }
        //************************************************
        public string Code
        //************************************************
        {
            get { return _Code; }
            set { _Code = value; }
        }
        //************************************************
        public string UnitSpec
        //************************************************
        {
            get { return _UnitSpec; }
            set { _UnitSpec = value; }
        }
        //************************************************
        public string Revision
        //************************************************
        {
            get { return _Revision; }
            set { _Revision = value; }
        }

        //************************************************
        public List<Function> Functions
        //************************************************
        {
            // Returns the stored list itself rather than a copy, so callers can edit the unit's
            // functions in place; a null given to the constructor or setter comes back as null.
            get { return _Functions; }
            set { _Functions = value; }
        }
    }
}
