/*
 * Pairs a product type string with a non-generic Hashtable of resources; both are stored as given
 * and can be replaced through properties.
 */
namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public class ResourceData
    {
        private string _ProductType;
        private System.Collections.Hashtable _Resources;

        //************************************************
        public ResourceData(string t_productType, System.Collections.Hashtable h_resources)
        //************************************************
        {
            _ProductType = t_productType;
            // The table is kept by reference, and its keys and values are untyped objects, so
            // readers must cast each entry and handle a null table.
            _Resources = h_resources;
        }
        //************************************************
        public string ProductType
        //************************************************
        {
            get { return _ProductType; }
            set { _ProductType = value; }
        }
        //************************************************
        public System.Collections.Hashtable Resources
        //************************************************
        {
            get { return _Resources; }
            set { _Resources = value; }
        }
    }
}
