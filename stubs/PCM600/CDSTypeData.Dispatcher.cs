// Stand-in for PCM600's CDS type data API as a connectivity package implements it
// (DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData, DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS): the members of the
// type descriptors (function block, signal, channel, hardware module, housing, slot, IED, display types) and of the
// type data dispatcher that the host reads, the configuration dispatcher through which the host reads and writes an
// IED's application, the brokers through which an object type hands both out, and the enums they use.
using System;
using System.Collections;
using System.Drawing;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData;
using DRAVEVIO.PCM.PCMInterfaces.IEC61850Interfaces;

namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData
{
    /// <summary>How many connections a signal or channel takes. Spellings that the parts use for the same quantity share a value.</summary>
    [Flags]
    public enum Quantity
    {
        Undefined = 0,
        UNSPECIFIED = Undefined,
        NoQuantity = Undefined,
        Single = 1,
        Constant = Single,
        Multiple = 2
    }

    /// <summary>Kind of a signal type: input or output of its function block.</summary>
    public enum SigType
    {
        SignalInput = 0,
        SignalOutput = 1
    }

    /// <summary>Unit of a signal type.</summary>
    public enum Unit
    {
        NoUnit = 1
    }

    /// <summary>Group of a hardware module type.</summary>
    public enum HWModuleGroup
    {
        NONE = 0
    }

    /// <summary>Kind of a local HMI display font.</summary>
    public enum LHMIFontType
    {
        Undefined = 0
    }

    /// <summary>Data types of signals and channels, numbered as the AFL data types of the type data
    /// (1 BOOL, 4 INT, 6 REAL; see TranslateAFLDatatypeTo61850 and ACT\DataTypes.xml).</summary>
    public enum CDSDataType
    {
        Boolean = 1,
        Integer = 4,
        Float = 6,
        FloatQualityTimestamp = 13,
        MvSimple = 20,
        CmvSimple = 21,
        CtSimple = 22,
        VtSimple = 23,
        MultiEnum = 24
    }

    /// <summary>Data types that mark a channel as binary; a binary channel carries the boolean data type of its pin.</summary>
    public enum ChannelDataTypes
    {
        BinaryInput = CDSDataType.Boolean,
        BinaryOuput = CDSDataType.Boolean,
        BinaryInDI = 30,
        BinaryOutDO = 31
    }

    public partial interface ITypeEnumList
    {
        Guid GetObjectId(int enumIndex);
        string GetTextValue(int enumIndex);
        string GetTextValue(Guid objectId);
    }

    public partial interface IFunctionBlockType
    {
        int Type { get; }
        string Version { get; }
        int MaxNumberOfInstances { get; }
        string StructurePath { get; }
        PCMDataVisibility Visibility { get; }
        bool HasParameters { get; }
        double ExecTimeAvgMs { get; }
        double ExecTimeMaxMs { get; }
        double ExecTimeMinMs { get; }
        ISignalType[] SignalTypeDescriptors { get; }
        ISignalType[] GetInputSignalTypeDescriptors();
        ISignalType[] GetOutputSignalTypeDescriptors();
        ISignalType[] GetSignalTypeDescriptors(Direction direction);
    }

    public partial interface IFunctionBlockType_v2 : IFunctionBlockType
    {
        string ANSIName { get; }
        string IECName { get; }
    }

    public partial interface ISignalType
    {
        int Type { get; }
        int DataType { get; }
        int[] AllowedInputDataTypes { get; }
        IEC61850DataType[] Allowed61850InputDataTypes { get; }
        string DefaultValue { get; }
        int DisplayOrder { get; }
        string FormatCaption { get; }
        bool IsConnectionMandatory { get; }
        int UnitType { get; }
        bool IsForceable { get; }
        Quantity Quantity { get; }
        bool IsNameEditable { get; }
    }

    public partial interface ISignalType_v3 : ISignalType
    {
        Guid UserDefinedNameRef { get; }
        int GridVisibility { get; }
    }

    public partial interface IChannelType
    {
        int Type { get; }
        int DataType { get; }
        int[] AllowedInputDataTypes { get; }
        int ConnectionType { get; }
        int HwChannelNr { get; }
        int TransformerType { get; }
        Quantity Quantity { get; }
        bool IsNameEditable { get; }
    }

    public partial interface IChannelType_v2 : IChannelType
    {
        bool IsForceable { get; }
        int SymbolType { get; }
    }

    public partial interface IHardwareModuleType
    {
        string Version { get; }
        string VariantName { get; }
        HWModuleGroup Group { get; }
        int SlotsRequired { get; }
        int RearPanelNumber { get; set; }
        bool IsNameEditable { get; }
        IChannelType[] ChannelTypeDescriptors { get; }
        IChannelType[] AnalogInputChannelTypeDescriptors { get; }
        IChannelType[] AnalogOutputChannelTypeDescriptors { get; }
        IChannelType[] BinaryInputChannelTypeDescriptors { get; }
        IChannelType[] BinaryOutputChannelTypeDescriptors { get; }
        Bitmap HwModuleBitmapAnalogInputs { get; }
        Bitmap HwModuleBitmapAnalogOutputs { get; }
        Bitmap HwModuleBitmapBinaryInputs { get; }
        Bitmap HwModuleBitmapBinaryOutputs { get; }
        Bitmap HwModuleBitmapGoose { get; }
    }

    public partial interface IHousingType
    {
        int Type { get; }
        int NumberOfSlots { get; }
        bool IsContiguous { get; }
        bool IsNameEditable { get; }
        Bitmap FrontBitmap { get; }
        Bitmap RearBitmap { get; }
        IHardwareModuleType[] ModuleTypes { get; }
        /// <summary>The ISlotConfigurationDescriptor objects: the slot rules of the housing.</summary>
        ArrayList ValidHousingConfigurations { get; }
    }

    /// <summary>One slot rule of a housing type.</summary>
    public partial interface ISlotConfigurationDescriptor : ICDSTypeDescriptor
    {
        bool HasFixedPosition { get; }
        int HwModuleGroup { get; }
        int HwModuleType { get; }
        bool IsOptional { get; }
        int Position { get; }
        bool IsNameEditable { get; }
    }

    /// <summary>The type of an IED.</summary>
    public partial interface IIEDType : ICDSTypeDescriptor
    {
        int Type { get; }
        Bitmap IedBitmap { get; }
        bool IsNameEditable { get; }
    }

    public partial interface IDisplayType
    {
        int Type { get; }
        int CharacterHeight { get; }
        int CharacterWidth { get; }
        int DisplayHeight { get; }
        int DisplayWidth { get; }
        int DisplayXOffset { get; }
        int DisplayYOffset { get; }
        int MeasCharHeight { get; }
        int MeasCharWidth { get; }
        int MeasMaxChars { get; }
        int MeasNameMaxChars { get; }
        int MeasUnitMaxChars { get; }
        int MeasValueMaxChars { get; }
        int NoOfLEDs { get; }
        int SymbolSize { get; }
        int TextMaxChars { get; }
        IDisplayFontType[] DisplayFontTypes { get; }
        string LHMIFontsPath { get; }
        bool IsNameEditable { get; }
    }

    /// <summary>A font of a local HMI display type.</summary>
    public partial interface IDisplayFontType : ICDSTypeDescriptor
    {
        string FileName { get; }
        int FontID { get; }
        LHMIFontType Type { get; }
        bool IsNameEditable { get; }
    }
}

namespace DRAVEVIO.PCM.PCMInterfaces.Connectivity.CDS
{
    using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;

    /// <summary>Symbol standard of function block symbols.</summary>
    public enum ACTSymbolStandard
    {
        IEC = 0,
        ANSI = 1
    }

    public partial interface IPCMCDSTypeData
    {
        bool InitializeTypeData(IPCMNavigatorStructureObject nso);
        Hashtable HardwareModuleTypes { get; }
        Hashtable HousingTypes { get; }
        Hashtable VariableTypes { get; }
        Hashtable DisplayTypes { get; }
        Hashtable DisplayNodeTypes { get; }
        IIEDType IEDTypeDescriptor { get; }
        int ExecutionOrderCapability { get; }
        ITypeEnumList AnalogInputTypeEnums { get; }
        ITypeEnumList ChannelTypeEnums { get; }
        ITypeEnumList ColourTypeEnums { get; }
        ITypeEnumList ConnectionTypeEnums { get; }
        ITypeEnumList DataTypeEnums { get; }
        ITypeEnumList DeviceTypeEnums { get; }
        ITypeEnumList DisplayNodeTypeEnums { get; }
        ITypeEnumList DisplayPageTypeEnums { get; }
        ITypeEnumList DisplayFontTypeEnums { get; }
        ITypeEnumList FontSizeEnums { get; }
        ITypeEnumList FunctionCatEnums { get; }
        ITypeEnumList HwModuleGroupEnums { get; }
        ITypeEnumList LabelPositionTypeEnums { get; }
        ITypeEnumList LEDModeEnums { get; }
        ITypeEnumList SignalTypeEnums { get; }
        ITypeEnumList TransformerTypeEnums { get; }
        ITypeEnumList UnitTypeEnums { get; }
        ITypeEnumList VariableTypeEnums { get; }
        Guid GetSymbolGuid(IFunctionBlockType fbt, ACTSymbolStandard s);
        IEC61850DataType[] TranslateAFLDatatypeTo61850(int AFLDatatype);
    }

    /// <summary>Version 4 of the CDS type data: user defined names, extended execution order, channel symbols.</summary>
    public partial interface IPCMCDSTypeData_v4 : IPCMCDSTypeData
    {
        Hashtable UserDefinedNameTypes { get; }
        int ExtendedExecutionOrderCapability { get; }
        ITypeEnumList ChannelSymbolTypeEnums { get; }
    }

    /// <summary>Reads and writes an IED's application, display and hardware configuration between the CDS and the IED.</summary>
    public partial interface IPCMConfigurationDispatcher
    {
        bool CompileApplication(IApplication appl, IIED currentIED);
        bool ReadApplicationFromIED(ref IApplication emptyApp, ref IIED currentIED);
        bool ReadApplicationFromIED(IPCMNavigatorStructureObject IEDnso, IApplication emptyApp);
        bool ReadApplicationFromIED(IPCMNavigatorStructureObject IEDnso, IApplication emptyApp, IIED currentIED);
        bool WriteApplicationToIED(IApplication appl, IIED currentIED);
        bool WriteApplicationToIED(IPCMNavigatorStructureObject IEDnso, IApplication appl, IIED currentIED);
        bool ReadDisplayConfigurationFromIED(ref IDisplay display, ref IIED currentIED);
        bool ReadDisplayConfigurationFromIED(IPCMNavigatorStructureObject IEDnso, IDisplay display, IIED currentIED);
        bool WriteDisplayConfigurationToIED(IDisplay display, IIED currentIED);
        bool WriteDisplayConfigurationToIED(IPCMNavigatorStructureObject IEDnso, IDisplay display, IIED currentIED);
        bool ReadHWModuleConfigurationFromIED(ref IIED currentIED);
        bool ReadHWModuleConfigurationFromIED(IPCMNavigatorStructureObject IEDnso, IIED currentIED);
        IHousing ReadHWModuleConfigurationFromIED(IPCMNavigatorStructureObject IEDnso);
        bool ActivateHWModuleConfigurationInIED(IPCMNavigatorStructureObject IEDnso, IHousing hwConfig);
        bool HasIEDConfigurationChanged(IPCMNavigatorStructureObject IEDnso, IIED currentIED);
    }

    /// <summary>Hands out the configuration dispatcher of an object type.</summary>
    public partial interface IPCMCDSDispatcherBroker
    {
        IPCMConfigurationDispatcher GetPCMConfigurationDispatcher(IPCMNavigatorStructureObject nso);
    }

    /// <summary>Hands out the CDS type data of an object type.</summary>
    public partial interface IPCMCDSTypeDataBroker
    {
        IPCMCDSTypeData GetCDSTypeData(IPCMNavigatorStructureObject nso);
    }
}
