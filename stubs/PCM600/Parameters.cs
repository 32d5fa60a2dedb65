// Stand-in for PCM600's parameter API (DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer): the parameter
// type data that the package's PST reader implements, the menus it builds, the enums they use, and the
// parameter data server that holds an object's parameters and their edited values. The data server is a
// plain in-memory class: it keeps the parameters added to it and returns what is set.
using System;
using System.Collections.Generic;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.PCMInterfaces.Data.ParameterDataServer
{
    public enum ParameterType
    {
        String,
        Numerical,
        SingleChoiced,
        MultiChoiced,
        DateTime,
        Enumeration,
        Boolean
    }

    public enum ParameterCategory
    {
        Basic,
        Advanced,
        Expert
    }

    public enum IEDAccess
    {
        None,
        Read,
        Write,
        ReadWrite
    }

    public enum PresentationFormat
    {
        Device,
        Primary,
        Secondary,
        Percentage
    }

    public enum UnitConversionType
    {
        None,
        MeterToFeet,
        KilometerToFeet,
        KelvinToFahrenheit,
        CentigradeToFahrenheit
    }

    public enum ParameterFunction
    {
        Setting,
        SettingGroup,
        SettingGroupSettings = SettingGroup,
        IOData,
        Recorded,
        Disturbance_Recorder
    }

    public enum ParameterMultiplier
    {
        None,
        Milli
    }

    /// <summary>Access of a parameter for one user category.</summary>
    public partial class ParameterAccess
    {
        private ParameterCategory category;
        private IEDAccess access;
        private bool visible;

        public ParameterAccess(ParameterCategory category, IEDAccess access, bool visible)
        {
            this.category = category;
            this.access = access;
            this.visible = visible;
        }

        public ParameterCategory Category { get { return category; } }
        public IEDAccess Access { get { return access; } }
        public bool Visible { get { return visible; } }
    }

    /// <summary>One choice of a choice parameter: its text and value.</summary>
    public partial class ListElement
    {
        private string description;
        private long value;

        public ListElement(string description, long value)
        {
            this.description = description;
            this.value = value;
        }

        public string Description { get { return description; } }
        public long Value { get { return value; } }
    }

    public delegate void TypeDataEventHandler(IParameterTypeData typeData, string changeCausedBy);
    public delegate void ParameterEventHandler(string nativeName, IPCMNavigatorStructureObject nso, object oldValue, object newValue, string userName, string machineName);
    public delegate void EditedParameterEventHandler(string nativeName, IPCMNavigatorStructureObject nso, object oldValue, object newValue, string userName, string machineName);

    /// <summary>Type data of a parameter (the package's PST.ParameterData implements it).</summary>
    public partial interface IParameterTypeData
    {
        event TypeDataEventHandler typeDataChanged;
        string NativeName { get; }
        string Caption { get; }
        string Description { get; }
        object DefaultValue { get; }
        ParameterType Type { get; }
        string Unit { get; }
        ParameterAccess[] Access { get; }
        string Format { get; set; }
        double MinimumValue { get; }
        double MaximumValue { get; }
        double Step { get; }
        ListElement[] ValueChoice { get; }
    }

    public partial interface IParameterTypeData_v11 : IParameterTypeData
    {
        ParameterFunction Category { get; }
    }

    public partial interface IParameterTypeData_v13 : IParameterTypeData_v11
    {
        string IEC61850Name { get; set; }
        IParameter Parameter { get; set; }
    }

    /// <summary>A menu of the parameter tool (the package's PST.ParameterMenu implements it).</summary>
    public partial interface IParameterMenu
    {
        string Name { get; }
        string Caption { get; }
        string LinkedParameter { get; }
        IParameterMenu Parent { get; }
        IParameterMenu[] Menus { get; }
    }

    /// <summary>A parameter of an object: its type data and stored value.</summary>
    public partial interface IParameter
    {
        event ParameterEventHandler parameterChanged;
        IPCMNavigatorStructureObject Owner { get; }
        IParameterDataServer ParameterDataServer { get; }
        IParameterTypeData TypeData { get; }
        object GetValue();
    }

    /// <summary>A parameter as edited in the parameter tool: set, then saved into the parameter.</summary>
    public partial interface IEditedParameter : IParameter
    {
        event EditedParameterEventHandler editedParameterChanged;
        void SetValue(object value);
        void Save();
    }

    /// <summary>The host's parameter data server (a service tool).</summary>
    public partial interface IParameterDataServer
    {
        IParameter GetParameter(IPCMNavigatorStructureObject nso, string name);
        IEditedParameter GetEditedParameter(IPCMNavigatorStructureObject nso, string name);
        IEditedParameter GetEditedParameter(IPCMNavigatorStructureObject nso, string name, bool searchSubObjects);
    }

    /// <summary>In-memory parameter data server: the parameters of each object, by name, with their edited values.</summary>
    public partial class ParameterDataServer : IParameterDataServer, IPCMTool
    {
        private readonly Dictionary<IPCMNavigatorStructureObject, Dictionary<string, EditedParameter>> parameters =
            new Dictionary<IPCMNavigatorStructureObject, Dictionary<string, EditedParameter>>();

        public string Name { get { return "ParameterDataServer"; } }

        /// <summary>Gives an object a parameter of the given type data and stored value.</summary>
        public IEditedParameter AddParameter(IPCMNavigatorStructureObject owner, IParameterTypeData typeData, object value)
        {
            Dictionary<string, EditedParameter> ofOwner;
            if (!parameters.TryGetValue(owner, out ofOwner))
                parameters[owner] = ofOwner = new Dictionary<string, EditedParameter>();
            EditedParameter p = new EditedParameter(new Parameter(this, owner, typeData, value));
            ofOwner[typeData.NativeName] = p;
            return p;
        }

        public IParameter GetParameter(IPCMNavigatorStructureObject nso, string name)
        {
            return ((EditedParameter)GetEditedParameter(nso, name, false)).Stored;
        }

        public IEditedParameter GetEditedParameter(IPCMNavigatorStructureObject nso, string name)
        {
            return GetEditedParameter(nso, name, false);
        }

        public IEditedParameter GetEditedParameter(IPCMNavigatorStructureObject nso, string name, bool searchSubObjects)
        {
            EditedParameter p = Find(nso, name, searchSubObjects);
            if (p == null)
                throw new ArgumentException("Parameter '" + name + "' not found on '" + (nso == null ? "" : nso.Caption) + "'.");
            return p;
        }

        private EditedParameter Find(IPCMNavigatorStructureObject nso, string name, bool searchSubObjects)
        {
            Dictionary<string, EditedParameter> ofOwner;
            EditedParameter p;
            if (nso != null && parameters.TryGetValue(nso, out ofOwner) && ofOwner.TryGetValue(name, out p))
                return p;
            if (nso != null && searchSubObjects)
                foreach (IPCMNavigatorStructureObject child in nso.GetAllNodesOnObject())
                {
                    p = Find(child, name, true);
                    if (p != null) return p;
                }
            return null;
        }
    }

    /// <summary>A stored parameter.</summary>
    public partial class Parameter : IParameter
    {
        private readonly IParameterDataServer server;
        private readonly IPCMNavigatorStructureObject owner;
        private readonly IParameterTypeData typeData;
        private object value;

        public event ParameterEventHandler parameterChanged;

        public Parameter(IParameterDataServer server, IPCMNavigatorStructureObject owner, IParameterTypeData typeData, object value)
        {
            this.server = server;
            this.owner = owner;
            this.typeData = typeData;
            this.value = value;
        }

        public IPCMNavigatorStructureObject Owner { get { return owner; } }
        public IParameterDataServer ParameterDataServer { get { return server; } }
        public IParameterTypeData TypeData { get { return typeData; } }
        public object GetValue() { return value; }

        internal void Store(object newValue)
        {
            object old = value;
            value = newValue;
            if (parameterChanged != null)
                parameterChanged(typeData.NativeName, owner, old, newValue, Environment.UserName, Environment.MachineName);
        }
    }

    /// <summary>The edited value of a stored parameter; Save stores it.</summary>
    public partial class EditedParameter : IEditedParameter
    {
        private readonly Parameter stored;
        private object editedValue;

        public event EditedParameterEventHandler editedParameterChanged;
        public event ParameterEventHandler parameterChanged
        {
            add { stored.parameterChanged += value; }
            remove { stored.parameterChanged -= value; }
        }

        public EditedParameter(Parameter stored)
        {
            this.stored = stored;
            this.editedValue = stored.GetValue();
        }

        public Parameter Stored { get { return stored; } }
        public IPCMNavigatorStructureObject Owner { get { return stored.Owner; } }
        public IParameterDataServer ParameterDataServer { get { return stored.ParameterDataServer; } }
        public IParameterTypeData TypeData { get { return stored.TypeData; } }
        public object GetValue() { return editedValue; }

        public void SetValue(object newValue)
        {
            object old = editedValue;
            editedValue = newValue;
            if (editedParameterChanged != null)
                editedParameterChanged(TypeData.NativeName, Owner, old, newValue, Environment.UserName, Environment.MachineName);
        }

        public void Save()
        {
            stored.Store(editedValue);
        }
    }
}
