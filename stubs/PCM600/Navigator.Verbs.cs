// Stand-in for PCM600's verb collection (DRAVEVIO.PCM.PCMInterfaces.PCMVerbCollection): its items are verbs.
namespace DRAVEVIO.PCM.PCMInterfaces
{
    public partial class PCMVerbCollection
    {
        public new PCMVerb this[int index]
        {
            get { return (PCMVerb)base[index]; }
            set { base[index] = value; }
        }
    }
}
