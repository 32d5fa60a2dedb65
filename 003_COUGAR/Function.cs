/*
 * Describes a function by an identifier and a description, with an optional list of LN type
 * strings; BasicUnitData and OptionCode each hold lists of these.
 */
using System.Collections.Generic;

namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public class Function
    {
        private string _Id;
        private string _Description;
        private List<string> _LNTypes;

        //************************************************
        public Function(string t_Id, string t_Description)
        //************************************************
        {
            _Id = t_Id;
            _Description = t_Description;
            // The two-argument form leaves the type list null rather than empty, so code that
            // reads LNTypes must handle null.
            _LNTypes = null;
        }
        //************************************************
        public Function(string t_Id, string t_Description, List<string> l_LNTypes)
        //************************************************
        {
            _Id = t_Id;
            _Description = t_Description;
            // The given list is kept by reference, so later changes to it show through LNTypes.
            _LNTypes = l_LNTypes;
        }
        //************************************************
        public string Id
        //************************************************
        {
            get { return _Id; }
            set { _Id = value; }
        }
        //************************************************
        public string Description
        //************************************************
        {
            get { return _Description; }
            set { _Description = value; }
        }
        //************************************************
        public List<string> LNTypes
        //************************************************
        {
            // Returns the stored list or null; no empty list is put in its place here.
            get { return _LNTypes; }
            set { _LNTypes = value; }
        }
    }
}
