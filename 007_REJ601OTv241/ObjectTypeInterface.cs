/*
 * Supplies the REJ601 property model. Static default getters read from one shared descriptor
 * instance, and a type converter limits parity to None, Even and Odd. PropertyHandler's attributes
 * decide which settings a property grid shows, which it shows read-only, and under which localized
 * category. A loader hands out new descriptors and the default revision as text. Category names
 * are looked up in the same REJ601ObjectTypeResources resources the import code uses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;
using System.Linq.Expressions;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMConfigurationWizard;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REJ601
{
    #region PropertyDescriptors class for REJ601
    /// <summary>
    /// The enums and GetDefault methods come from the PropertyDescriptorsREJ601 base; each static
    /// getter below forwards to one shared instance and casts the boxed result it returns.
    /// </summary>
    public class REJ601PropertyDescriptors : PropertyDescriptorsREJ601
    {
        public static string commPortREJ601 = string.Empty;
        public static string baudRateREJ601 = string.Empty;
        public static string parityREJ601 = string.Empty;
        public static string stationAddressREJ601 = string.Empty;



        /// <summary>
        /// Created when the class is first used; every Default getter calls into this same
        /// instance.
        /// </summary>
        private static REJ601PropertyDescriptors _desc = new REJ601PropertyDescriptors();

        public static REJ601PropertyDescriptors.REJ601Type DefaultType
		{
            get { return (REJ601PropertyDescriptors.REJ601Type)_desc.GetDefaultType(); }
		}

        public static REJ601PropertyDescriptors.REJ601ComPort DefaultComPort
        {
            get
            {
                return (REJ601PropertyDescriptors.REJ601ComPort)_desc.GetDefaultComPort();
            }
        }

        public static string DefaultBaudRate
        {
            get { return (string)_desc.GetDefaultBaudRate(); }
        }

        public static REJ601PropertyDescriptors.REJ601Parity DefaultParity
        {
            get { return (REJ601PropertyDescriptors.REJ601Parity)_desc.GetDefaultParity(); }
        }

        public static string DefaultStationAddress
        {
            get { return (string)_desc.GetDefaultStationAddress(); }
        }

        public static REJ601PropertyDescriptors.REJ601Revision DefaultRevision
        {
            get { return (REJ601PropertyDescriptors.REJ601Revision)_desc.GetDefaultRevision(); }
        }
    }
    #endregion

    #region Custom TypeConverters

    /// <summary>
    /// Offers a closed drop-down of None, Even and Odd, and parses typed text case-insensitively,
    /// e.g. "even" becomes REJ601Parity.Even.
    /// </summary>
    public class Rej601ParityTypeConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
                return true;
            }

        /// <summary>
        /// Exclusive, so the grid accepts only values from the standard list.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
                return true;
            }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
            PropertyDescriptorsREJ601.REJ601Parity[] PropertyValues = new PropertyDescriptorsREJ601.REJ601Parity[] { PropertyDescriptorsREJ601.REJ601Parity.None,
                PropertyDescriptorsREJ601.REJ601Parity.Even,
                PropertyDescriptorsREJ601.REJ601Parity.Odd};

            return new TypeConverter.StandardValuesCollection(PropertyValues);

            }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if (value is string)
                {
                // Text that names no member makes Enum.Parse throw ArgumentException; values that
                // are not strings go to the base converter.
                return (PropertyDescriptorsREJ601.REJ601Parity)Enum.Parse(typeof(PropertyDescriptorsREJ601.REJ601Parity), value.ToString(), true);
                }
                return base.ConvertFrom(context, culture, value);
            }
        }
    #endregion

    #region properties

    /// <summary>
    /// Holds the REJ601 settings as auto-properties. Browsable(false) keeps IEDType, Revision and
    /// the hidden group out of the grid, and ReadOnly(true) shows ProductTypeCode and IEDStandard
    /// without letting them be edited.
    /// </summary>
    public class PropertyHandler
    {
        /// <summary>
        /// Static, so the nested LocalizableCategoryAttribute can reach it without a
        /// PropertyHandler instance.
        /// </summary>
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DRAVEVIO.PCM.COUGAR.ObjectTypes.REJ601.REJ601ObjectTypeResources", System.Reflection.Assembly.GetExecutingAssembly());
        private IPCMKernel kernel;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DRAVEVIO.PCM.COUGAR.ObjectTypes.REJ601.PropertyHandler"/> class.
        /// </summary>
        /// <param name="_kernel">Kernel.</param>
        public PropertyHandler(IPCMKernel _kernel)
        {
            this.kernel = _kernel;
        }		



		#region visible properties	
        [LocalizableCategory("CaLbl_ProductTypeCode"), GlobalizedProperty("PrLbl_ProductTypeCode", Table = "REJ601ObjectTypeResources.resx"), ReadOnly(true)]
        public string ProductTypeCode { get; set; }

        [LocalizableCategory("CaLbl_Hardware")]
        [Browsable(false)]
        [GlobalizedProperty("PrLbl_IEDType", Table = "REJ601ObjectTypeResources.resx")]
        public string IEDType { get; set; }

        [LocalizableCategory("CaLbl_Hardware")]
        [Browsable(false)]
        [GlobalizedProperty("PrLbl_Revision", Table = "REJ601ObjectTypeResources.resx")]
        public PropertyDescriptorsREJ601.REJ601Revision Revision { get; set; }

        [Browsable(true)]
        [LocalizableCategory("CaLbl_Addresses")]
        [GlobalizedProperty("PrLbl_ComPort", Table = "REJ601ObjectTypeResources.resx")]
        public PropertyDescriptorsREJ601.REJ601ComPort Communication_Port { get; set; }

        [Browsable(true)]
        [LocalizableCategory("CaLbl_Addresses")]
        [GlobalizedProperty("PrLbl_BaudRate", Table = "REJ601ObjectTypeResources.resx")]
        public string Baud_Rate { get; set; }

        /// <summary>
        /// The custom converter limits this property's grid choices to None, Even and Odd.
        /// </summary>
        [Browsable(true)]
        [TypeConverter(typeof(Rej601ParityTypeConverter))]
        [LocalizableCategory("CaLbl_Addresses")]
        [GlobalizedProperty("PrLbl_Parity", Table = "REJ601ObjectTypeResources.resx")]
        public PropertyDescriptorsREJ601.REJ601Parity Parity_ { get; set; }

        [Browsable(true)]
        [LocalizableCategory("CaLbl_Addresses")]
        [GlobalizedProperty("PrLbl_StationAddress", Table = "REJ601ObjectTypeResources.resx")]
        public string Station_Address { get; set; }

        [Browsable(true)]
        [LocalizableCategory("CaLbl_Addresses")]
        [GlobalizedProperty("PrLbl_IEDStandard", Table = "REJ601ObjectTypeResources.resx"), ReadOnly(true)]
        public string IEDStandard { get; set; }

        #endregion

        #region hidden properties
        [Browsable(false)]
        public string ConPackRevision { get; set; }


        [Browsable(false)]
        public string IEDVariant { get; set; }


        [Browsable(false)]
        public string OrderCode { get; set; }


        [Browsable(false)]
        public string Location { get; set; }


        [Browsable(false)]
        public string ADFileLocation { get; set; }

        /// <summary>
        /// No initializer, so both dictionaries are null until assigned.
        /// </summary>
        [Browsable(false)]
        public Dictionary<int, string> SLDStrings { get; set; }

        [Browsable(false)]
        public Dictionary<Guid, string> GDEStringHash { get; set; }

        [Browsable(false)]
        public bool ConfigurationFinished { get; set; }

        #endregion

        #region Conversion Classes
        [AttributeUsage(AttributeTargets.Property)]
		internal class LocalizableCategoryAttribute : CategoryAttribute
		{
			public LocalizableCategoryAttribute(string name) : base(name)
			{}

			/// <summary>
			/// The category name is used as a resource key, e.g. CaLbl_Addresses. GetString gives
			/// null for a missing key, and CategoryAttribute then shows the key itself.
			/// </summary>
			protected override string GetLocalizedString(string val)
			{
                return PropertyHandler.resourceManager.GetString(val);
			}
		}
        #endregion
    }
    #endregion


    /// <summary>
    /// GetPropertyDescriptor returns a new descriptor on every call, unlike the single shared
    /// instance inside REJ601PropertyDescriptors.
    /// </summary>
    public class ProductPropertyDescriptorLoader
    {
        public const string Name = "REJ601";
        public const string IedType = "REJ601";
		public static IPropertyDescriptor GetPropertyDescriptor()
		{
			return new REJ601PropertyDescriptors();
		}

        public static string DefaultRevision()
        {
            REJ601PropertyDescriptors _desc = new REJ601PropertyDescriptors();
            // Builds a throwaway descriptor and returns the default revision's enum member name as
            // text.
            return ((REJ601PropertyDescriptors.REJ601Revision)_desc.GetDefaultRevision()).ToString();
        }
    }
}
