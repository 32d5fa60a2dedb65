/*
 * Supplies the REM601 property-grid support: static accessors for default values, a parity
 * converter, a property holder edited in the wizard and a loader. REM601PropertyDescriptors reads
 * every default through one shared instance of its base class and casts each result to its
 * concrete type. Rem601ParityTypeConverter limits the Parity_ property to a fixed drop-down list.
 * PropertyHandler's visible properties take localized category titles and labels from the REM601
 * resource set. ProductPropertyDescriptorLoader exposes constants and factory methods for the
 * property descriptor.
 */
using System;
using System.Globalization;
using System.CodeDom;
using System.Collections.Generic;
using System.Resources;

using DRAVEVIO.PCM.PCMInterfaces;

using System.ComponentModel;
using DRAVEVIO.PCM.COUGAR.ObjectTypes.REF601;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601
{
    #region REM601PropertyDescriptors class
    public class REM601PropertyDescriptors : PropertyDescriptorsREM601
    {
        /// <summary>
        /// These static fields hold one value shared by every instance in the process rather than a
        /// value per object.
        /// </summary>
        public static string commPortREF601 = string.Empty;
        public static string baudRateREM601 = string.Empty;
        public static string parityREM601 = string.Empty;
        public static string stationAddressREM601 = string.Empty;

        /// <summary>
        /// This instance is built once, when the type is initialized. Each Default property below
        /// asks it for the base-class default and casts the result. If a base method returns some
        /// other runtime type, reading that property throws InvalidCastException.
        /// </summary>
        static readonly REM601PropertyDescriptors _desc = new REM601PropertyDescriptors();
        public static REM601Type DefaultType
        {
            get
            {
                return (REM601Type)_desc.GetDefaultType();
            }
        }
        public static REM601ComPort DefaultComPort
        {
            get
            {
                return (REM601ComPort)_desc.GetDefaultComPort();
            }
        }
        public static string DefaultBaudRate
        {
            get
            {
                return (string)_desc.GetDefaultBaudRate();
            }
        }
        public static REM601Parity DefaultParity
        {
            get
            {
                return (REM601Parity)_desc.GetDefaultParity();
            }
        }
        public static string DefaultStationAddress
        {
            get
            {
                return (string)_desc.GetDefaultStationAddress();
            }
        }
        /// <summary>
        /// The revision enum is nested in the base class, so the cast names it through
        /// PropertyDescriptorsREM601.
        /// </summary>
        public static PropertyDescriptorsREM601.REM601Revision DefaultRevision
        {
            get
            {
                return (PropertyDescriptorsREM601.REM601Revision)_desc.GetDefaultRevision();
            }
        }
    }
    #endregion

    #region Rem601ParityTypeConverter clas
    /// <summary>
    /// This class is necessary to change the datadisplay  
    /// </summary>
    public class Rem601ParityTypeConverter : TypeConverter
    {
        /// <summary>
        /// Returning true here and from GetStandardValuesExclusive makes a property grid show a
        /// drop-down. The user can pick only the values returned by GetStandardValues and cannot
        /// type free text.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The order of this array is the order shown in the drop-down.
            PropertyDescriptorsREM601.REM601Parity[] parityvalues = {
                                                                 PropertyDescriptorsREM601.REM601Parity.None,
                                                                 PropertyDescriptorsREM601.REM601Parity.Odd, 
                                                                 PropertyDescriptorsREM601.REM601Parity.Even
                                                             };

            return new StandardValuesCollection(parityvalues);
        }
        // note: output datatype must match the property type, not using a generic "object"
        public override object ConvertFrom(ITypeDescriptorContext context,
            CultureInfo culture, object value)
        {
            if (value is string)
            {
                // The parse ignores case, so "odd" and "ODD" both give Odd. A name that is not an
                // enum member throws ArgumentException instead of falling back to a default.
                return (PropertyDescriptorsREM601.REM601Parity)Enum.Parse(typeof(PropertyDescriptorsREM601.REM601Parity), value.ToString(), true);
            }
            // Input that is not a string goes to the base converter, which throws
            // NotSupportedException for types it cannot convert.
            return base.ConvertFrom(context, culture, value);
        }
    }
    #endregion

    /// <summary>
    /// Enables Categories to be loaded with a localized string
    /// </summary>
    public class PropertyHandler
    {
        IPCMKernel kernel;

        #region Constructor
        /// <summary>
        /// Initializes property handler to be used with the wizard.
        /// </summary>
        /// <param name="_kernel"></param>
        public PropertyHandler(IPCMKernel _kernel)
        {
            kernel = _kernel;
        }
        #endregion

        #region Hidden properties - not shown in wizard either
        #region Browseable false properties
        /// <summary>
        /// Get or set the IED variant.
        /// </summary>
        [Browsable(false)]
        public string IEDVariant { get; set; }

        /// <summary>
        /// Get or set the Ordercode.
        /// </summary>
        [Browsable(false)]
        public string OrderCode { get; set; }

        /// <summary>
        /// Get or set the Location, i.e. device name of IED.
        /// </summary>
        [Browsable(false)]
        public string Location { get; set; }
        /// <summary>
        /// Get or set the Analog Digital file location.
        /// </summary>
        [Browsable(false)]
        public string ADFileLocation { get; set; }

        /// <summary>
        /// SLD Strings saving.
        /// </summary>
        [Browsable(false)]
        public Dictionary<int, string> SLDStrings { get; set; }

        /// <summary>
        /// GetDiagramElements Strings saving.
        /// </summary>
        [Browsable(false)]
        public Dictionary<Guid, string> GDEStringHash { get; set; }

        /// <summary>
        /// Browsable(false) keeps this flag out of the property grid, so only code can change it.
        /// </summary>
        [Browsable(false)]
        public bool ConfigurationFinished { get; set; }
        #endregion
        #endregion

        #region Visible properties - shown in the wizard
        #region Product Type Code
        /// <summary>
        /// LocalizableCategoryAttribute turns the category key into text from the resources.
        /// ReadOnly lets the grid show the value but not edit it.
        /// </summary>
        [LocalizableCategoryAttribute("CaLbl_ProductTypeCode")]
        [GlobalizedPropertyAttribute("PrLbl_ProductTypeCode", Table = "REM601ObjectTypeResources.resx")]
        [ReadOnly(true)]
        public string ProductTypeCode { get; set; }
        #endregion

        #region Properties visible in property browser
        #region Hardware
        /// <summary>
        /// Browsable(false) keeps this out of the grid even though it carries category and label
        /// attributes. It can still be read and set in code.
        /// </summary>
        [LocalizableCategoryAttribute("CaLbl_Hardware")]
        [GlobalizedPropertyAttribute("PrLbl_IEDType", Table = "REM601ObjectTypeResources.resx")]
        [Browsable(false)]
        public string IEDType { get; set; }

        [LocalizableCategoryAttribute("CaLbl_Hardware")]
        [GlobalizedPropertyAttribute("PrLbl_Revision", Table = "REM601ObjectTypeResources.resx")]
        [Browsable(false)]
        public PropertyDescriptorsREM601.REM601Revision Revision { get; set; }
        #endregion
        #region Addresses
        /// <summary>
        /// These Addresses properties share one localized category key, so the grid groups them
        /// together.
        /// </summary>
        [LocalizableCategoryAttribute("CaLbl_Addresses")]
        [GlobalizedPropertyAttribute("PrLbl_ComPort", Table = "REM601ObjectTypeResources.resx")]
        [Browsable(true)]
        public PropertyDescriptorsREM601.REM601ComPort Communication_Port { get; set; }

        [LocalizableCategoryAttribute("CaLbl_Addresses")]
        [GlobalizedPropertyAttribute("PrLbl_BaudRate", Table = "REM601ObjectTypeResources.resx")]
        [Browsable(true)]
        public string Baud_Rate { get; set; }

        /// <summary>
        /// The converter supplies the fixed None/Odd/Even drop-down and turns typed strings into
        /// the enum.
        /// </summary>
        [LocalizableCategoryAttribute("CaLbl_Addresses")]
        [GlobalizedPropertyAttribute("PrLbl_Parity", Table = "REM601ObjectTypeResources.resx")]
        [TypeConverter(typeof(Rem601ParityTypeConverter))]
        [Browsable(true)]
        public PropertyDescriptorsREM601.REM601Parity Parity_ { get; set; }

        [LocalizableCategoryAttribute("CaLbl_Addresses")]
        [GlobalizedPropertyAttribute("PrLbl_StationAddress", Table = "REM601ObjectTypeResources.resx")]
        [Browsable(true)]
        public string Station_Address { get; set; }

        /// <summary>
        /// This property is shown but read-only, so the grid displays the standard without allowing
        /// edits.
        /// </summary>
        [LocalizableCategoryAttribute("CaLbl_Addresses")]
        [GlobalizedPropertyAttribute("PrLbl_IEDStandard", Table = "REM601ObjectTypeResources.resx")]
        [ReadOnly(true)]
        [Browsable(true)]
        public string IEDStandard { get; set; }
        #endregion
        #region Conpack revision
        [Browsable(false)]
        public string ConPackRevision { get; set; }
        #endregion
        #endregion       
        
        /// <summary>
        /// Defines an Category tag that can be localized
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        internal class LocalizableCategoryAttribute : CategoryAttribute
        {
            public LocalizableCategoryAttribute(string name)
                : base(name)
            {
            }

            /// <summary>
            /// CategoryAttribute calls this the first time its Category is read, passing the key
            /// from the constructor. The static resourceManager maps the key to text for the
            /// current UI culture. If the key is missing, null comes back and CategoryAttribute
            /// keeps the raw key as the title.
            /// </summary>
            protected override String GetLocalizedString(String val)
            {
                return resourceManager.GetString(val);
            }
        }
        #endregion

        #region resourceManager
        /// <summary>
        /// This field is static so the nested LocalizableCategoryAttribute can use it without a
        /// PropertyHandler instance. It is created once, when PropertyHandler's static fields are
        /// first initialized.
        /// </summary>
        private static System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("DRAVEVIO.PCM.COUGAR.ObjectTypes.REM601.REM601ObjectTypeResources", System.Reflection.Assembly.GetExecutingAssembly());
        #endregion
    }


    #region ProductPropertyDescriptorLoader
    /// <summary>
    /// The Loadable object with methods that are exported through Choices file.
    /// </summary>
    public class ProductPropertyDescriptorLoader
    {
        /// <summary>
        /// Refers to the ObjectDefs schema - SystemType attribute tag.
        /// </summary>
        public const string Name = "REM601";

        /// <summary>
        /// Refers to the ObjectDefs schema - IED_TYPE attribute tag.
        /// </summary>
        public const string IedType = "REM601";

        /// <summary>
        /// Gets the PropertyDescriptor associated with the object type.
        /// </summary>
        /// <returns>Returns an object of type REM601propertyDescriptors.</returns>
        public static IPropertyDescriptor GetPropertyDescriptor()
        {
            // Each call returns a new instance rather than the shared one held inside
            // REM601PropertyDescriptors.
            return new REM601PropertyDescriptors();
        }

        public static string DefaultRevision()
        {
            REM601PropertyDescriptors temp = new REM601PropertyDescriptors();
            // The default revision is an enum value, so ToString returns the member's name.
            return temp.GetDefaultRevision().ToString();
        }
    }
    #endregion
}
