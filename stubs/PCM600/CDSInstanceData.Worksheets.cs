// Stand-in for PCM600's placing of function blocks on worksheets (DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData):
// worksheets and function blocks are connectable objects; connecting a worksheet to a function block places the
// block on that worksheet (as the package does when it creates an application), disconnecting takes it off.
namespace DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.InstanceData
{
    public partial class CDSWorksheet : IConnectableObject
    {
        public bool Connect(IConnectableObject target)
        {
            CDSFunctionBlock fb = target as CDSFunctionBlock;
            if (fb == null) return false;
            application.Place(fb, this);
            fb.worksheet = this;
            return true;
        }

        public void Disconnect(IConnectableObject target)
        {
            CDSFunctionBlock fb = target as CDSFunctionBlock;
            if (fb == null || fb.worksheet != this) return;
            application.Place(fb, null);
            fb.worksheet = null;
        }

        public void DisconnectAll()
        {
            foreach (IFunctionBlock fb in FunctionBlocks) Disconnect((IConnectableObject)fb);
        }

        public bool IsConnected() { return FunctionBlocks.Length > 0; }
        public IConnectableObject[] GetSourceObjects() { return new IConnectableObject[0]; }

        public IConnectableObject[] GetTargetObjects()
        {
            IFunctionBlock[] fbs = FunctionBlocks;
            IConnectableObject[] result = new IConnectableObject[fbs.Length];
            for (int i = 0; i < fbs.Length; i++) result[i] = (IConnectableObject)fbs[i];
            return result;
        }
    }

    public partial class CDSFunctionBlock : IConnectableObject
    {
        internal CDSWorksheet worksheet;

        public bool Connect(IConnectableObject target)
        {
            CDSWorksheet w = target as CDSWorksheet;
            return w != null && w.Connect(this);
        }

        public void Disconnect(IConnectableObject target)
        {
            if (target == worksheet && worksheet != null) worksheet.Disconnect(this);
        }

        public void DisconnectAll() { if (worksheet != null) worksheet.Disconnect(this); }
        public bool IsConnected() { return worksheet != null; }
        public IConnectableObject[] GetSourceObjects() { return worksheet != null ? new IConnectableObject[] { worksheet } : new IConnectableObject[0]; }
        public IConnectableObject[] GetTargetObjects() { return new IConnectableObject[0]; }
    }
}
