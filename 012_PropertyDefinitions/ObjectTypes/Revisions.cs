/*
 * Describes three device products, each through a descriptor class that reports its type and
 * revision enums, default serial settings, order code and version strings. Each descriptor
 * constructor fills a dictionary that maps revision enum values to ProductRevisonInformation
 * records, then takes each default as the highest-valued member of the matching enum. The version
 * lookups turn an object revision into the enum through its text and then read that revision's
 * record from the dictionary. So every revision a caller can pass, and the default revision, needs
 * a dictionary entry. The two ProductRevisonInformation subclasses differ only in how they build
 * the order code version text.
 */
using System;
using System.Collections.Generic;

namespace DRAVEVIO.PCM.COUGAR.ObjectTypes
{
    /// <summary>
    /// Marker attribute with no members; the three descriptor classes below carry it by its full
    /// name.
    /// </summary>
    class PropertyDescriptorAttribute : Attribute
    { }

    /// <summary>
    /// Immutable record of one product revision: the revision value plus two version strings, all
    /// fixed by the constructor and only read through the getters.
    /// </summary>
    abstract class ProductRevisonInformation<T>
    {
        private T _revision;
        private string _iedVersion;
        private string _connPackVersion;
        /// <summary>
        /// Each subclass decides how the revision turns into order code text; the descriptors
        /// return it unchanged from GetOrderCodeVersion.
        /// </summary>
        public abstract string OrderCodeVersion { get; }

        public ProductRevisonInformation(T revision, string iedVersion, string connPackVersion)
        {
            _revision = revision;
            _iedVersion = iedVersion;
            _connPackVersion = connPackVersion;
        }
        
        public T Revision { get { return _revision; } }
        public string IedVersion { get { return _iedVersion; } }
        public string ConnPackVersion { get { return _connPackVersion; } }
    }

    /// <summary>
    /// Order code variant that puts a letter before the revision; it is the one the descriptor
    /// constructors register.
    /// </summary>
    class IecProductRevisonInformation<T> : ProductRevisonInformation<T>
    {
        public IecProductRevisonInformation(T revision, string iedVersion, string connPackVersion)
            : base(revision, iedVersion, connPackVersion) { }

        /// <summary>
        /// Uses the enum member name, not its number: revision A gives "XA". A null reference-type
        /// T would throw here.
        /// </summary>
        public override string OrderCodeVersion { get { return "X" + Revision.ToString(); } }
    }

    /// <summary>
    /// Variant that returns the revision text with no prefix, so revision A gives "A".
    /// </summary>
    class AnsiProductRevisonInformation<T> : ProductRevisonInformation<T>
    {
        public AnsiProductRevisonInformation(T revision, string iedVersion, string connPackVersion)
            : base(revision, iedVersion, connPackVersion) { }

        public override string OrderCodeVersion { get { return Revision.ToString(); } }
    }
       

    /// <summary>
    /// Descriptor for REF601. REJ601 and REM601 below follow the same layout and logic, differing
    /// only in product name, order code and enum type names.
    /// </summary>
    [DRAVEVIO.PCM.COUGAR.ObjectTypes.PropertyDescriptor]
    public class PropertyDescriptorsREF601 : IPropertyDescriptor
    {
        /// <summary>
        /// Const, so IsAnsi returns a value fixed at compile time; it does not decide which record
        /// subclass the constructor registers.
        /// </summary>
        public const bool ANSI = false; //change to acivate ANSI support
        private const string _productName = "REF601";
        private const string _defaultOrderCode = "REF601BAA46AA1XE";
        /// <summary>
        /// Reported as the IEC 101/104 instance count; zero here.
        /// </summary>
        public const int IEC101_104_MAX_INSTANCES = 0;

        #region Add Additional Revisions here

        /// <summary>
        /// Keyed by revision; indexer lookups throw KeyNotFoundException for any revision without
        /// an entry, including the default one.
        /// </summary>
        private Dictionary<REF601Revision, ProductRevisonInformation<REF601Revision>> _revisions = new Dictionary<REF601Revision, ProductRevisonInformation<REF601Revision>>();

        /// <summary>
        /// Enum.GetValues sorts members by numeric value, so "last" below means the largest number,
        /// not the member written last.
        /// </summary>
        public enum REF601Revision
        {
            A = 1,  // NOTE: The last revision in this list shall always be the highest
        }

        public enum REF601Type
        {
            REF601 = 1,
        }

        #endregion

        #region Add Additional ComPort/Baud Rate/Parity changes here

        private REF601Type _defaultType;
        private REF601Revision _defaultRevision;
        private REF601ComPort _defaultComPort;
        private string _defaultBaudRate;
        private REF601Parity _defaultParity;
        private string _defaultStationAddress;

        public enum REF601ComPort
        {
            COM1 = 1,
        }
        /// <summary>
        /// The member's numeric value is the baud rate itself; the constructor turns A into the
        /// string "19200".
        /// </summary>
        public enum REF601BaudRate
        {
            A = 19200,
        }

        /// <summary>
        /// With these numbers the default picked by GetDefaultValue is Odd (3), the highest value.
        /// </summary>
        public enum REF601Parity
        {
            None = 1,
            Even = 2,
            Odd = 3
        }

        #endregion


        /// <summary>
        /// The entries must be added before anything reads CurrentVersion, GetIedVersion,
        /// GetConnPackVersion or GetOrderCodeVersion, since all of them index _revisions.
        /// </summary>
        public PropertyDescriptorsREF601()
        {
            #region Add initialization for new versions here

            // The indexer assigns, so registering a revision twice replaces its record instead of
            // throwing.
            _revisions[REF601Revision.A] = new IecProductRevisonInformation<REF601Revision>(REF601Revision.A, "1.0", "1.0");    // last=newest ver.of product definition
            // Resolves to A, the only and highest member, which matches the entry just added.
            _defaultRevision = GetDefaultValue<REF601Revision>();

            _defaultType = GetDefaultValue<REF601Type>();
            // The type member name becomes the IED type name, here "REF601".
            _iedName = _defaultType.ToString();
            _defaultComPort = GetDefaultValue<REF601ComPort>();
            // Cast to int before ToString so the text is the number, "19200", rather than the
            // member name "A".
            _defaultBaudRate = ((int)GetDefaultValue<REF601BaudRate>()).ToString();
            _defaultParity = GetDefaultValue<REF601Parity>();

            #endregion

        }

        public Type GetTypeEnum()
        {
            return typeof(REF601Type);
        }

        public Type GetRevisionEnum()
        {
            return typeof(REF601Revision);
        }

        public object GetDefaultComPort()
        {
            return _defaultComPort;
        }

        public object GetDefaultBaudRate()
        {
            return _defaultBaudRate;
        }

        public object GetDefaultParity()
        {
            return _defaultParity;
        }

        public object GetDefaultStationAddress()
        {
            return _defaultStationAddress;
        }

        public object GetDefaultType()
        {
            return _defaultType;
        }

        public object GetDefaultRevision()
        {
            return _defaultRevision;
        }

        public bool IsAnsi()
        {
            return ANSI;
        }

        public string IedTypeName
        {
            get { return _iedName; }
        }

        public string DefaultOrderCode
        {
            get { return _defaultOrderCode; }
        }

        /// <summary>
        /// With revision A registered with "1.0", this yields "1.0".
        /// </summary>
        public string CurrentVersion
        {
            get { return _revisions[_defaultRevision].ConnPackVersion; }
        }

        /// <summary>
        /// Maps a configuration version string to a data version: "2.1" and "2.5" both become "2.0"
        /// and any other text, "1.0" included, comes back unchanged. string.Compare is case- and
        /// culture-sensitive and does not throw on null, so a null input is returned as null.
        /// </summary>
        public string GetDataVersion(string version)
        {
            string cfgVersion = version;
            if (string.Compare(cfgVersion, "1.0") == 0 || string.Compare(cfgVersion, "1.0") == 0)
            {
                cfgVersion = "1.0";
            }

            if (string.Compare(cfgVersion, "2.1") == 0 || string.Compare(cfgVersion, "2.5") == 0)
            {
                cfgVersion = "2.0";
            }
            return cfgVersion;
        }

        /// <summary>
        /// Accepts the enum value itself, its name such as "A", or its number text such as "1",
        /// because GetIedRevision parses revision.ToString().
        /// </summary>
        public string GetIedVersion(object revision)
        {
            return _revisions[GetIedRevision(revision)].IedVersion;
        }

        public string GetConnPackVersion(object revision)
        {
            return _revisions[GetIedRevision(revision)].ConnPackVersion;
        }

        /// <summary>
        /// Returns "XA" for revision A, because the registered record is the IEC variant.
        /// </summary>
        public string GetOrderCodeVersion(object revision)
        {
            return _revisions[GetIedRevision(revision)].OrderCodeVersion;
        }

        /// <summary>
        /// Builds a single entry of product name and current connection pack version, for example
        /// "REF601_1.0", and a new array each call.
        /// </summary>
        public string[] ProductTypes
        { 
            get 
            {
                string[] pt = 
                { 
                    string.Format( "{0}_{1}", _productName, CurrentVersion) 
                };

                return pt;
            } 
        }

        public int Iec101_104InstanceCount
        {
            get { return IEC101_104_MAX_INSTANCES; }
        }


        /// <summary>
        /// Used for every default, not only revisions: it returns the enum member with the largest
        /// numeric value. An enum with no members would give index -1 and throw.
        /// </summary>
        private T GetDefaultValue<T>()
        {
            // For checking revision list we will use the last one - it is the latest one...
            Array values = Enum.GetValues(typeof(T));
            return (T)values.GetValue(values.Length - 1);
        }

        /// <summary>
        /// A null revision throws NullReferenceException and an unknown name throws
        /// ArgumentException. Enum.Parse is case-sensitive here and accepts an undefined number
        /// such as "5", which then fails the dictionary lookup.
        /// </summary>
        private REF601Revision GetIedRevision(object revision)
        {
            return (REF601Revision)Enum.Parse(typeof(REF601Revision), revision.ToString());
        }

        #region Implementation of IPropertyDescriptor.

        /// <summary>
        /// Set only in the constructor and exposed through IedTypeName.
        /// </summary>
        private string _iedName;
        #endregion
    }
    
    /// <summary>
    /// Descriptor for REJ601, built the same way as the REF601 one. Its IED type name comes out as
    /// "REJ601" and its product type as "REJ601_1.0".
    /// </summary>
    [DRAVEVIO.PCM.COUGAR.ObjectTypes.PropertyDescriptor]
    public class PropertyDescriptorsREJ601 : IPropertyDescriptor
    {
        public const bool ANSI = false; //change to acivate ANSI support
        private const string _productName = "REJ601";
        private const string _defaultOrderCode = "REJ601BAA46AA1XE";
        public const int IEC101_104_MAX_INSTANCES = 0;

        #region Add Additional Revisions here

        private Dictionary<REJ601Revision, ProductRevisonInformation<REJ601Revision>> _revisions = new Dictionary<REJ601Revision, ProductRevisonInformation<REJ601Revision>>();

        public enum REJ601Revision
        {
            /// <summary>
            /// As with REF601, GetValues orders by number, so the highest value is taken as the
            /// default revision.
            /// </summary>
            A = 1,  // NOTE: The last revision in this list shall always be the highest
        }

        public enum REJ601Type
        {
            REJ601 = 1,
        }

        #endregion

        #region Add Additional ComPort/Baud Rate/Parity changes here

        private REJ601Type _defaultType;
        private REJ601Revision _defaultRevision;
        private REJ601ComPort _defaultComPort;
        private string _defaultBaudRate;
        private REJ601Parity _defaultParity;
        private string _defaultStationAddress;

        public enum REJ601ComPort
        {
            COM1 = 1,
        }
        /// <summary>
        /// The value 19200 is the default baud rate, returned as the string "19200".
        /// </summary>
        public enum REJ601BaudRate
        {
            A = 19200,
        }

        public enum REJ601Parity
        {
            None = 1,
            Even = 2,
            Odd = 3
        }

        #endregion


        /// <summary>
        /// Registers revision A before resolving defaults; the default revision must have an entry
        /// or CurrentVersion throws.
        /// </summary>
        public PropertyDescriptorsREJ601()
        {
            #region Add initialization for new versions here

            _revisions[REJ601Revision.A] = new IecProductRevisonInformation<REJ601Revision>(REJ601Revision.A, "1.0", "1.0");    // last=newest ver.of product definition
            _defaultRevision = GetDefaultValue<REJ601Revision>();

            _defaultType = GetDefaultValue<REJ601Type>();
            _iedName = _defaultType.ToString();
            _defaultComPort = GetDefaultValue<REJ601ComPort>();
            // The int cast yields "19200", not "A".
            _defaultBaudRate = ((int)GetDefaultValue<REJ601BaudRate>()).ToString();
            _defaultParity = GetDefaultValue<REJ601Parity>();

            #endregion

        }

        public Type GetTypeEnum()
        {
            return typeof(REJ601Type);
        }

        public Type GetRevisionEnum()
        {
            return typeof(REJ601Revision);
        }

        public object GetDefaultComPort()
        {
            return _defaultComPort;
        }

        public object GetDefaultBaudRate()
        {
            return _defaultBaudRate;
        }

        public object GetDefaultParity()
        {
            return _defaultParity;
        }

        public object GetDefaultStationAddress()
        {
            return _defaultStationAddress;
        }

        public object GetDefaultType()
        {
            return _defaultType;
        }

        public object GetDefaultRevision()
        {
            return _defaultRevision;
        }

        public bool IsAnsi()
        {
            return ANSI;
        }

        public string IedTypeName
        {
            get { return _iedName; }
        }

        public string DefaultOrderCode
        {
            get { return _defaultOrderCode; }
        }

        /// <summary>
        /// Reads the connection pack version of the default revision, "1.0" with the entry
        /// registered above.
        /// </summary>
        public string CurrentVersion
        {
            get { return _revisions[_defaultRevision].ConnPackVersion; }
        }

        /// <summary>
        /// "2.1" and "2.5" collapse to "2.0"; every other string, null included, is returned as
        /// given.
        /// </summary>
        public string GetDataVersion(string version)
        {
            string cfgVersion = version;
            if (string.Compare(cfgVersion, "1.0") == 0 || string.Compare(cfgVersion, "1.0") == 0)
            {
                cfgVersion = "1.0";
            }

            if (string.Compare(cfgVersion, "2.1") == 0 || string.Compare(cfgVersion, "2.5") == 0)
            {
                cfgVersion = "2.0";
            }
            return cfgVersion;
        }

        /// <summary>
        /// The revision may be the enum value, its name or its number text; anything else throws
        /// during parsing or lookup.
        /// </summary>
        public string GetIedVersion(object revision)
        {
            return _revisions[GetIedRevision(revision)].IedVersion;
        }

        public string GetConnPackVersion(object revision)
        {
            return _revisions[GetIedRevision(revision)].ConnPackVersion;
        }

        public string GetOrderCodeVersion(object revision)
        {
            return _revisions[GetIedRevision(revision)].OrderCodeVersion;
        }

        /// <summary>
        /// Yields a new one-element array, here "REJ601_1.0".
        /// </summary>
        public string[] ProductTypes
        { 
            get 
            {
                string[] pt = 
                { 
                    string.Format( "{0}_{1}", _productName, CurrentVersion) 
                };

                return pt;
            } 
        }

        public int Iec101_104InstanceCount
        {
            get { return IEC101_104_MAX_INSTANCES; }
        }


        /// <summary>
        /// Returns the member with the highest numeric value; for the parity enum that is Odd.
        /// </summary>
        private T GetDefaultValue<T>()
        {
            // For checking revision list we will use the last one - it is the latest one...
            Array values = Enum.GetValues(typeof(T));
            return (T)values.GetValue(values.Length - 1);
        }

        /// <summary>
        /// Parses the text form of revision, so the enum value, "A" and "1" all resolve to
        /// REJ601Revision.A.
        /// </summary>
        private REJ601Revision GetIedRevision(object revision)
        {
            return (REJ601Revision)Enum.Parse(typeof(REJ601Revision), revision.ToString());
        }

        #region Implementation of IPropertyDescriptor.

        private string _iedName;
        #endregion
    }
    
    /// <summary>
    /// Descriptor for REM601, built the same way as the other two. It differs in its order code and
    /// in the names "REM601" and "REM601_1.0".
    /// </summary>
    [DRAVEVIO.PCM.COUGAR.ObjectTypes.PropertyDescriptor]
    public class PropertyDescriptorsREM601 : IPropertyDescriptor
    {
        public const bool ANSI = false; //change to acivate ANSI support
        private const string _productName = "REM601";
        /// <summary>
        /// Returned unchanged by DefaultOrderCode.
        /// </summary>
        private const string _defaultOrderCode = "REM601BAA46AA1XH";
        public const int IEC101_104_MAX_INSTANCES = 0;

        #region Add Additional Revisions here

        private Dictionary<REM601Revision, ProductRevisonInformation<REM601Revision>> _revisions = new Dictionary<REM601Revision, ProductRevisonInformation<REM601Revision>>();

        public enum REM601Revision
        {
            /// <summary>
            /// GetDefaultValue picks the member with the largest value as the default revision, so
            /// a newer revision needs a larger number.
            /// </summary>
            A = 1,  // NOTE: The last revision in this list shall always be the highest
        }

        public enum REM601Type
        {
            REM601 = 1,
        }

        #endregion

        #region Add Additional ComPort/Baud Rate/Parity changes here

        private REM601Type _defaultType;
        private REM601Revision _defaultRevision;
        private REM601ComPort _defaultComPort;
        private string _defaultBaudRate;
        private REM601Parity _defaultParity;
        private string _defaultStationAddress;

        public enum REM601ComPort
        {
            COM1 = 1,
        }
        /// <summary>
        /// The value doubles as the baud rate, giving the default "19200".
        /// </summary>
        public enum REM601BaudRate
        {
            A = 19200,
        }

        public enum REM601Parity
        {
            None = 1,
            Even = 2,
            Odd = 3
        }

        #endregion


        /// <summary>
        /// Adds the revision entry first so that the default revision taken from the enum has a
        /// record to look up.
        /// </summary>
        public PropertyDescriptorsREM601()
        {
            #region Add initialization for new versions here

            _revisions[REM601Revision.A] = new IecProductRevisonInformation<REM601Revision>(REM601Revision.A, "1.0", "1.0");    // last=newest ver.of product definition
            _defaultRevision = GetDefaultValue<REM601Revision>();

            _defaultType = GetDefaultValue<REM601Type>();
            _iedName = _defaultType.ToString();
            _defaultComPort = GetDefaultValue<REM601ComPort>();
            _defaultBaudRate = ((int)GetDefaultValue<REM601BaudRate>()).ToString();
            // Picks Odd, since GetValues lists None, Even, Odd by value and the last one is taken.
            _defaultParity = GetDefaultValue<REM601Parity>();

            #endregion

        }

        public Type GetTypeEnum()
        {
            return typeof(REM601Type);
        }

        public Type GetRevisionEnum()
        {
            return typeof(REM601Revision);
        }

        public object GetDefaultComPort()
        {
            return _defaultComPort;
        }

        public object GetDefaultBaudRate()
        {
            return _defaultBaudRate;
        }

        public object GetDefaultParity()
        {
            return _defaultParity;
        }

        public object GetDefaultStationAddress()
        {
            return _defaultStationAddress;
        }

        public object GetDefaultType()
        {
            return _defaultType;
        }

        public object GetDefaultRevision()
        {
            return _defaultRevision;
        }

        public bool IsAnsi()
        {
            return ANSI;
        }

        public string IedTypeName
        {
            get { return _iedName; }
        }

        public string DefaultOrderCode
        {
            get { return _defaultOrderCode; }
        }

        /// <summary>
        /// Equals the connection pack version of the highest revision, "1.0" here.
        /// </summary>
        public string CurrentVersion
        {
            get { return _revisions[_defaultRevision].ConnPackVersion; }
        }

        /// <summary>
        /// Only the exact strings "2.1" and "2.5" are rewritten, both to "2.0"; other versions pass
        /// through unchanged.
        /// </summary>
        public string GetDataVersion(string version)
        {
            string cfgVersion = version;
            if (string.Compare(cfgVersion, "1.0") == 0 || string.Compare(cfgVersion, "1.0") == 0)
            {
                cfgVersion = "1.0";
            }

            if (string.Compare(cfgVersion, "2.1") == 0 || string.Compare(cfgVersion, "2.5") == 0)
            {
                cfgVersion = "2.0";
            }
            return cfgVersion;
        }

        public string GetIedVersion(object revision)
        {
            return _revisions[GetIedRevision(revision)].IedVersion;
        }

        public string GetConnPackVersion(object revision)
        {
            return _revisions[GetIedRevision(revision)].ConnPackVersion;
        }

        /// <summary>
        /// For revision A this returns "XA", from the IEC record registered in the constructor.
        /// </summary>
        public string GetOrderCodeVersion(object revision)
        {
            return _revisions[GetIedRevision(revision)].OrderCodeVersion;
        }

        /// <summary>
        /// The single entry pairs product name and current version, for example "REM601_1.0".
        /// </summary>
        public string[] ProductTypes
        { 
            get 
            {
                string[] pt = 
                { 
                    string.Format( "{0}_{1}", _productName, CurrentVersion) 
                };

                return pt;
            } 
        }

        /// <summary>
        /// Always 0 for this product, from the constant above.
        /// </summary>
        public int Iec101_104InstanceCount
        {
            get { return IEC101_104_MAX_INSTANCES; }
        }


        /// <summary>
        /// Returns the enum member with the highest numeric value, used for every default in the
        /// constructor.
        /// </summary>
        private T GetDefaultValue<T>()
        {
            // For checking revision list we will use the last one - it is the latest one...
            Array values = Enum.GetValues(typeof(T));
            return (T)values.GetValue(values.Length - 1);
        }

        /// <summary>
        /// Text-based parse: an unknown name throws ArgumentException, while an undefined number
        /// parses but then fails the dictionary lookup.
        /// </summary>
        private REM601Revision GetIedRevision(object revision)
        {
            return (REM601Revision)Enum.Parse(typeof(REM601Revision), revision.ToString());
        }

        #region Implementation of IPropertyDescriptor.

        /// <summary>
        /// Assigned once from the default type name in the constructor.
        /// </summary>
        private string _iedName;
        #endregion
    }
    


}
