/*
 * Groups everything held for one product type: its basic units, its option code groups and, when
 * given, the sets of options that are valid together. The lists are held by reference as given and
 * exposed through settable properties. Nothing checks that the option sets refer to units or
 * groups that are in the other lists.
 */
using System.Collections.Generic;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public class ProductTypeCodeData
    {
        private string _ProductType;
        private List<BasicUnitData> _BasicUnits;
        private List<OptionCodeGroup> _OptionCodeGroups;
        /// <summary>
        /// Stays null when the three-argument constructor is used, so code that reads
        /// ValidOptionSets must expect null as well as an empty list.
        /// </summary>
        private List<ValidOptionSet> _ValidOptionSets;

        //************************************************
        public ProductTypeCodeData(string t_productType, List <BasicUnitData> l_basicUnits, List<OptionCodeGroup> l_optionCodeGroups)
        //************************************************
        {
            // No list is copied or checked for null; later edits to the caller's lists show
            // through the properties.
            _ProductType = t_productType;
            _BasicUnits = l_basicUnits;
            _OptionCodeGroups = l_optionCodeGroups;
        }
        //************************************************
        public ProductTypeCodeData(string t_productType, List<BasicUnitData> l_basicUnits, List<OptionCodeGroup> l_optionCodeGroups, List<ValidOptionSet> l_validOptionSets)
        //************************************************
        {
            // Works like the shorter constructor but also keeps the valid option sets.
            _ProductType = t_productType;
            _BasicUnits = l_basicUnits;
            _OptionCodeGroups = l_optionCodeGroups;
            _ValidOptionSets = l_validOptionSets;
        }
        //************************************************
        public string ProductType
        //************************************************
        {
            get { return _ProductType; }
            set { _ProductType = value; }
        }
        //************************************************
        public List<BasicUnitData> BasicUnits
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
        public List<ValidOptionSet> ValidOptionSets
        //************************************************
        {
            get { return _ValidOptionSets; }
            set { _ValidOptionSets = value; }
        }
    }
}
