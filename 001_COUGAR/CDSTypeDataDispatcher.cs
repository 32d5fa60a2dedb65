/*
 * Loads the type data of one IED from configuration package files and serves it through read-only
 * properties. InitializeTypeData is the entry point. It stores the navigator object, adjusts
 * interface-version flags from the frame version, resolves file locations with GetLocation, loads
 * the GUID storage XML and reads the package major revision. It then fills every enum list and
 * type table through builder methods. Its finally block clears a set of shared working caches,
 * which therefore live only for one initialization. The ANSI/IEC helpers climb the navigator tree
 * to the IED node to reach its property descriptor.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS;
using System.IO;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
  public partial class CDSTypeDataDispatcher : IPCMCDSTypeData
  {
    private const string ACT_DESC_PATH = "ACT";
    private const string ACT_FILE_NAME = "ACTTypes.xml";
    /// <summary>
    /// Built with Path.Combine, so GetLocation can split it on the platform separator into exactly
    /// two segments, path[0] and path[1].
    /// </summary>
    private static readonly string RESOURCE_FILE_PATH = Path.Combine("Application Designs", "Language Support");
    private const string IEDBITMAP_PATH = "REF601.bmp";
    private const string BIBITMAP_PATH = "BI.bmp";
    private const string BOBITMAP_PATH = "BO.bmp";
    private const string BICARDBITMAP_PATH = "BI_module.bmp";
    private const string BOCARDBITMAP_PATH = "BO.bmp";
    /// <summary>
    /// Joined to _typeDefPath in GetLocation to form _xDocLoc, the document InitializeTypeData
    /// loads.
    /// </summary>
    private const string GUID_STORAGE_PATH = "TempGuidStorage.xml";
    /// <summary>
    /// Assigned at the start of InitializeTypeData before GetLocation runs, because GetLocation
    /// reads the order code through this field rather than through its parameter.
    /// </summary>
    private IPCMNavigatorStructureObject iedNso;
    private ITypeEnumList _analogInputTypeEnums;
    private ITypeEnumList _channelTypeEnums;
    private ITypeEnumList _connectionTypeEnums;
    private ITypeEnumList _dataTypeEnums;
    private ITypeEnumList _deviceTypeEnums;
    private ITypeEnumList _colourTypeEnums;
    private ITypeEnumList _displayNodeTypeEnums;
    private ITypeEnumList _displayPageTypeEnums;
    private ITypeEnumList _fontSizeEnums;
    private ITypeEnumList _functionCatEnums;
    private ITypeEnumList _functionTypeEnums;
    private ITypeEnumList _hwModuleTypeEnums;
    private ITypeEnumList _labelPositionTypeEnums;
    private ITypeEnumList _ledModeEnums;
    private ITypeEnumList _signalTypeEnums;
    private ITypeEnumList _transformerTypeEnums;
    private ITypeEnumList _displayTypeEnums;
    private ITypeEnumList _variableTypeEnums;
    private ITypeEnumList _unitTypeEnums;
    private ITypeEnumList _housingTypeEnums;
    private ITypeEnumList _hwModuleGroupEnums;
    private ITypeEnumList _displayFontTypeEnums;
    private Hashtable _functionBlockTypes;
    private Hashtable _hardwareModuleTypes;
    private Hashtable _variableTypes;
    private Hashtable _displayTypes;
    private Hashtable _housingTypes;
    private int _executionOrderCapability;
    private IIEDType _iedTypeDescriptor;
    private Hashtable _displayNodeTypes;
    /// <summary>
    /// The ACT folder under the package root; both the GUID storage file and
    /// HWChannelSymbolHash.xml are resolved against it.
    /// </summary>
    protected string _typeDefPath;
    private string _fileName;
    private string _basicConfFilePath;
    private string _deviceConfFilePath;
    private string _resourceFilePath;
    private string _resourceFilePath_IEC;
    private string _resourceFilePath_ANSI;
    public static DataTypeTemplatesManager DataTypeTemplates { get; private set; }
    public virtual string FunctionIdentifier
    {
      get
      {
        return "FD";
      }
    }
    #region generic
    /// <summary>
    /// Returns true only when every builder call completes. Any exception is rethrown as a new
    /// Exception that carries the caught exception's message and its InnerException.
    /// </summary>
    public virtual bool InitializeTypeData(IPCMNavigatorStructureObject nso)
    {
      bool returnvalue = false;
      DateTime start = DateTime.Now;
      try
      {
        iedNso = nso;

        if (!(iedNso == null) & !(iedNso.Kernel == null))
        {
          Version pcmVer = iedNso.Kernel.PCMFrameVersion;
          // Example: frame 2.1 clears the v2 function block flag and also the v3 signal flag,
          // since 1 <= 3. Frame 2.3 clears only the signal flag. Frame 3.0 clears neither, because
          // its major exceeds 2.
          if (pcmVer.Major <= 2 && pcmVer.Minor <= 1)
          {
            _IFunctionBlockType_v2 = false;
          }

          if (pcmVer.Major <= 2 && pcmVer.Minor <= 3)
          {
            _ISignalType_v3 = false;
          }
        }

        // GetLocation must run before the load below, because it is what sets _xDocLoc and the
        // other paths. Its return value is the device configuration file path.
        _fileName = GetLocation(nso);

        xDoc.Load(_xDocLoc);

        // Get the ConPackRevision from IED connnectivity node
        if (nso.Dso.HasProperty("ConPackRevision"))
        {
          // Only the text before the first dot is used, so "4.1.2" gives 4. A non-numeric major
          // part makes int.Parse throw, which the catch rethrows.
          _connPackMajVersion = int.Parse((nso.Dso.GetPropertyValue("ConPackRevision")).ToString().Split('.')[0]);
        }

        _hwModuleTypeEnums = GetHwModuleTypeEnums();

        _functionBlockTypes = GetFunctionBlocks();
        _analogInputTypeEnums = GetAnalogInputTypeEnums();
        _channelTypeEnums = GetChannelTypeEnums();
        _connectionTypeEnums = GetConnectionTypeEnums();
        _dataTypeEnums = GetDataTypeEnums();
        _deviceTypeEnums = GetDeviceTypeEnums();
        _colourTypeEnums = GetColourTypeEnums();
        _displayNodeTypeEnums = GetDisplayNodeTypeEnums();
        _displayPageTypeEnums = GetDisplayPageTypeEnums();
        _displayTypes = GetDisplayTypes();
        _fontSizeEnums = GetFontSizeEnums();
        _functionCatEnums = GetFunctionCatEnums();
        _functionTypeEnums = GetFunctionTypeEnums();
        _labelPositionTypeEnums = GetLabelPositionTypeEnums();
        _ledModeEnums = GetLedModeEnums();
        _signalTypeEnums = GetSignalTypeEnums();
        _transformerTypeEnums = GetTransformerTypeEnums();
        _displayTypeEnums = GetDisplayTypeEnums();

        _hardwareModuleTypes = GetHardWareBlocks(nso);
        _variableTypeEnums = GetVariableTypeEnums();
        _variableTypes = GetVariableTypes();
        _unitTypeEnums = GetUnitTypeEnums();
        _iedTypeDescriptor = GetIEDTypeDescriptor(nso);
        _housingTypeEnums = GetHousingTypeEnums();
        _housingTypes = GetHousingTypes();
        _hwModuleGroupEnums = GetHWModuleGroupEnums();
        _displayFontTypeEnums = GetDisplayFontTypeEnums();
        _displayNodeTypes = GetDisplayNodeTypes();
        returnvalue = true;
      }
      catch (Exception e)
      {
        throw new Exception(e.Message, e.InnerException);
      }
      finally
      {
        // Runs on success and on failure alike, so these temporary tables never outlive a call to
        // InitializeTypeData. The built enum lists and type tables above are kept.
        xDoc = null;
        _hwModuleFunctionTypes = null;
        tempGuidDic = null;
        hwModuleTypeDic = null;
        lnHWModuleMapping = null;
        structureNumbering = null;
        funcStructureNumbering = null;
        detailedSignalNameMappings = null;
        detailedSignalDescMappings = null;
        _namesToCategories = null;
        _nameMappings = null;
        _nameMappings_ansi = null;
        _nameMappings_iec = null;
        _descMappings = null;
        _namesToStructures = null;
        missingFBDescs = null;
        _appIDCycleTimeList = null;
        _funcTaskMappings = null;
        _invalidHWList = null;
      }
      // Reached only on success, since the catch always rethrows. The elapsed TimeSpan since start
      // is appended to the text.
      PCMToolMessage message = new PCMToolMessage("Exit frm Initialize Typedate" + (DateTime.Now - start), Category.Debug);
      return returnvalue;
    }
    /// <summary>
    /// Reads the file once and then serves the cached dictionary. If the file yields no entries,
    /// the Count check fails again and it is re-read on every call. A repeated TypeId makes
    /// Dictionary.Add throw ArgumentException. A missing attribute fails on the .Value access.
    /// </summary>
    private Dictionary<System.Guid, int> GetChannelToSymbolIdMapping()
    {
      // If the symbolTypeIds is already populated -> return directly.
      if (symbolTypeIds.Count != 0)
      {
        return symbolTypeIds;
      }

      String filePath = Path.Combine(_typeDefPath, "HWChannelSymbolHash.xml");
      XmlNodeList nList = XMLHandler.GetXPathNodes(filePath, "/ChannelTypes/ChannelType");

      foreach (XmlNode current in nList)
      {
        symbolTypeIds.Add(new Guid(current.Attributes["TypeId"].Value), int.Parse(current.Attributes["SymbolId"].Value));
      }

      return symbolTypeIds;
    }

    public ITypeEnumList AnalogInputTypeEnums
    {
      get { return _analogInputTypeEnums; }
    }
    public ITypeEnumList ChannelTypeEnums
    {
      get { return _channelTypeEnums; }
    }
    public ITypeEnumList ColourTypeEnums
    {
      get { return _colourTypeEnums; }
    }
    public ITypeEnumList ConnectionTypeEnums
    {
      get { return _connectionTypeEnums; }
    }
    public ITypeEnumList DataTypeEnums
    {
      get { return _dataTypeEnums; }
    }
    public ITypeEnumList DeviceTypeEnums
    {
      get { return _deviceTypeEnums; }
    }
    public ITypeEnumList DisplayNodeTypeEnums
    {
      get { return _displayNodeTypeEnums; }
    }
    public ITypeEnumList DisplayPageTypeEnums
    {
      get { return _displayPageTypeEnums; }
    }
    public Hashtable DisplayTypes
    {
      get { return _displayTypes; }
    }
    public ITypeEnumList FontSizeEnums
    {
      get { return _fontSizeEnums; }
    }
    public Hashtable FunctionBlockTypes
    {
      get { return _functionBlockTypes; }
    }
    public Hashtable HardwareModuleTypes
    {
      get { return _hardwareModuleTypes; }
    }
    public ITypeEnumList FunctionCatEnums
    {
      get { return _functionCatEnums; }
    }
    public ITypeEnumList FunctionTypeEnums
    {
      get { return _functionTypeEnums; }
    }
    public ITypeEnumList HwModuleTypeEnums
    {
      get { return _hwModuleTypeEnums; }
    }
    public ITypeEnumList LabelPositionTypeEnums
    {
      get { return _labelPositionTypeEnums; }
    }
    public ITypeEnumList LEDModeEnums
    {
      get { return _ledModeEnums; }
    }
    public ITypeEnumList SignalTypeEnums
    {
      get { return _signalTypeEnums; }
    }
    public ITypeEnumList TransformerTypeEnums
    {
      get { return _transformerTypeEnums; }
    }
    public ITypeEnumList DisplayTypeEnums
    {
      get { return _displayTypeEnums; }
    }
    public ITypeEnumList VariableTypeEnums
    {
      get { return _variableTypeEnums; }
    }
    public ITypeEnumList UnitTypeEnums
    {
      get { return _unitTypeEnums; }
    }
    public Hashtable VariableTypes
    {
      get { return _variableTypes; }
    }
    public int ExecutionOrderCapability
    {
      get { return _executionOrderCapability; }
    }
    public IIEDType IEDTypeDescriptor
    {
      get { return _iedTypeDescriptor; }
    }
    public ITypeEnumList HousingTypeEnums
    {
      get { return _housingTypeEnums; }
    }
    public Hashtable HousingTypes
    {
      get { return _housingTypes; }
    }

    public ITypeEnumList HwModuleGroupEnums
    {
      get { return _hwModuleGroupEnums; }
    }
    public ITypeEnumList DisplayFontTypeEnums
    {
      get { return _displayFontTypeEnums; }
    }
    #endregion
    #region ANSI/IEC
    private static bool IsAnsi(IPCMNavigatorStructureObject nso)
    {
      return GetPropertyDescriptor(nso).IsAnsi();
    }

    /// <summary>
    /// Climbs parent links until it reaches the node whose type is IED, and throws
    /// ApplicationException if the chain ends first. The direct cast throws InvalidCastException
    /// when that type does not implement IPropertyDescriptorBroker.
    /// </summary>
    private static COUGAR.ObjectTypes.IPropertyDescriptor GetPropertyDescriptor(IPCMNavigatorStructureObject nso)
    {
      while (nso.PCMObjectType.Type != DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.IED)
      {
        nso = nso.GetParent();
        if (nso == null)
          throw new ApplicationException("Invalid nso");
      }
      COUGAR.ObjectTypes.IPropertyDescriptorBroker npdb = (COUGAR.ObjectTypes.IPropertyDescriptorBroker)nso.PCMObjectType;
      if (npdb == null)
        throw new ApplicationException("PCMObjectType needs to implement IPropertyDescriptorBroker");
      return npdb.GetDescriptor();
    }
    #endregion
    /// <summary>
    /// Both try blocks swallow every exception. After a failure, fields not yet assigned keep their
    /// earlier values, and the return value may be null or stale.
    /// </summary>
    private string GetLocation(IPCMNavigatorStructureObject nso)
    {
      string productrange = string.Empty;
      iedName = string.Empty;

      try
      {
        // Keeps the first three characters of the type name, so "RET620" gives "RET", while a name
        // starting with "REF" is kept whole. A name shorter than three characters throws in
        // Substring and leaves iedName empty.
        iedName = nso.PCMObjectType.Name.Substring(0, 3);
        if (nso.PCMObjectType.Name.StartsWith("REF"))
        {
          iedName = nso.PCMObjectType.Name;
        }
      }
      catch
      {
        // skip                    
      }
      try
      {
        if (!(nso == null))
        {
          _typeDefPath = Path.Combine(GetConPackRootDirectory(nso), ACT_DESC_PATH);
          _deviceConfFilePath = ConPackUtilities.ConPackUtilities.GetADFilePath(nso);
          _xDocLoc = Path.Combine(_typeDefPath, GUID_STORAGE_PATH);
          ConPackUtilities.ConPackUtilities.OrderNumber = new ConPackUtilities.OrderNumber();
          ConPackUtilities.ConPackUtilities.OrderNumber.Init_OrderCodeData(nso);
          var versionInfo = ConPackUtilities.ConPackUtilities.GetOrderCodeVersionInfo(nso);
          if (versionInfo != null)
          {
            // Yields "Application Designs" and "Language Support", which are placed around the
            // version folder in the resource paths below.
            var path = RESOURCE_FILE_PATH.Split(Path.DirectorySeparatorChar);
            _connpackVersion = versionInfo.ConPack_Version;
            var ordercode = ConPackUtilities.ConPackUtilities.GetOrderCode(iedNso);
            // The seventh character of the order code chooses the product range: 'A' means ANSI
            // and anything else means IEC. A code shorter than seven characters throws here, and
            // the catch leaves all three resource paths unset.
            if (ordercode.Substring(6, 1).Equals("A"))
            {
              productrange = "ANSI";
            }
            else
            {
              productrange = "IEC";
            }
            // Builds root/Application Designs/<version>/Language
            // Support/<language>/<range>/ad<version>.resources. The next two lines build the same
            // path with IEC and ANSI fixed, regardless of the order code.
            _resourceFilePath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(GetConPackRootDirectory(nso), path[0]), versionInfo.ConPack_Version), path[1]), ConPackUtilities.ConPackUtilities.GetLanguage(nso)), productrange), "ad" + versionInfo.ConPack_Version + ".resources");
            _resourceFilePath_IEC = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(GetConPackRootDirectory(nso), path[0]), versionInfo.ConPack_Version), path[1]), ConPackUtilities.ConPackUtilities.GetLanguage(nso)), "IEC"), "ad" + versionInfo.ConPack_Version + ".resources");
            _resourceFilePath_ANSI = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(GetConPackRootDirectory(nso), path[0]), versionInfo.ConPack_Version), path[1]), ConPackUtilities.ConPackUtilities.GetLanguage(nso)), "ANSI"), "ad" + versionInfo.ConPack_Version + ".resources");
          }

        }
      }
      catch
      {
        // skip                    
      }

      return _deviceConfFilePath;
    }
    #region function block
    private string _fnBlockName;
    private string _fnBlockCategory;
    private string _fnBlockDescription;
    private int _fnBlockType;
    private bool _timeDriven;
    private double _cycleTime;
    private int _maxNoInstances;
    private string _executionOrders;
    private string _fbVersion;
    private System.Guid _funcOID;
    private bool _isSystemFunc;
    private LogicType _logicType;
    private PCMDataVisibility _pcmDataVisibility;
    #endregion
    #region HwModule
    private string _hwModuleVersion;
    private IFunctionBlockType _hwModuleFuncType;
    private HWModuleGroup _hwModuleGroup;
    private string _hwModuleVariant;
    #endregion Hwmodule
    #region buffer
    private string _name;
    private int _dataType;
    private string _description;
    private int _displayOrder;
    private string _formatCaption;
    private int _type;
    private int _unitType;
    private int _visibility;
    private int _transformerType;
    private string _defaultValue;
    private bool _isConnectionMandatory;
    private int[] _allowedDataTypes;
    #endregion buffer
    #region signaltype

    private System.Guid _signalObjOid;
    private Direction _signalDirection;
    private Quantity _signalQuantity;
    private PCMDataVisibility _signalPcmDataVisibility;
    private int _gridVisibility;
    private int _disNoOfLEDs;
    private int _disType;
    private string _disName;
    private string _disDescription;
    private System.Guid _disTypeID;
    private int _disCharacterHeight;
    private int _disCharacterWidth;
    private int _disDisplayHeight;
    private int _disDisplayWidth;
    private int _disDisplayXOffset;
    private int _disDisplayYOffset;
    private int _disMeasCharHeight;
    private int _disMeasCharWidth;
    private int _disMeasMaxChars;
    private int _disMeasNameMaxChars;
    private int _disMeasUnitMaxChars;
    private int _disMeasValueMaxChars;
    private int _disSymbolSize;
    private int _disTextMaxChars;

    private int signalTypeCounter;
    /// <summary>
    /// Major part of the ConPackRevision property. It stays at the default 0 when the IED
    /// connectivity node has no such property.
    /// </summary>
    private int _connPackMajVersion;
    #endregion signaltype

  }
}
