// Stand-in for PCM600's object type factory API (DRAVEVIO.PCM.PCMInterfaces.IPCMObjectTypeFactory): the
// interface through which the host loads a connectivity package's object types.
namespace DRAVEVIO.PCM.PCMInterfaces
{
    /// <summary>Creates the object types of a connectivity package (the package's COUGARObjectTypeFactory implements it).</summary>
    public partial interface IPCMObjectTypeFactory
    {
        IPCMObjectType[] GetObjectTypes();
    }
}
