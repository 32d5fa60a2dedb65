/*
 * Carries three version strings, one each for an order code, an IED and a ConPack, plus an
 * optional IED variant; each can be set after construction, with no validation or parsing.
 */
namespace DRAVEVIO.PCM.COUGAR.ConPackUtilities
{
    public class OrderCodeVersionInfo
    {
        private string _OrderCode_Version;
        private string _IED_Version;
        private string _ConPack_Version;
        private string _IED_Variant;

        public OrderCodeVersionInfo(string t_OrderCode_Version, string t_IED_Version, string t_ConPack_Version)
        {
            // The three-argument constructor leaves the variant field at its default of null, so
            // IED_Variant returns null unless it is assigned later.
            _OrderCode_Version = t_OrderCode_Version;
            _IED_Version = t_IED_Version;
            _ConPack_Version = t_ConPack_Version;
        }

        public OrderCodeVersionInfo(string t_OrderCode_Version, string t_IED_Version, string t_ConPack_Version, string t_IED_Variant)
        {
            // Works like the shorter constructor but also stores the variant; every value is kept
            // as given, including null or empty strings.
            _OrderCode_Version = t_OrderCode_Version;
            _IED_Version = t_IED_Version;
            _ConPack_Version = t_ConPack_Version;
            _IED_Variant = t_IED_Variant;
        }

        public string OrderCode_Version
        {
            get
            {
                return _OrderCode_Version;
            }
            set
            {
                _OrderCode_Version = value;
            }
        }

        public string IED_Version
        {
            get
            {
                return _IED_Version;
            }
            set
            {
                _IED_Version = value;
            }
        }

        public string ConPack_Version
        {
            get
            {
                return _ConPack_Version;
            }
            set
            {
                _ConPack_Version = value;
            }
        }

        public string IED_Variant
        {
            get 
            {
                return _IED_Variant;
            }
            set
            {
                _IED_Variant = value;
            }
        }
    }
}
