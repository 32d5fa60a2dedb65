// Stand-in for PCM600's file description (DRAVEVIO.PCM.PCMInterfaces.Communication.PCMFileDescription): a file that
// a tool builds in memory, as text appended piece by piece or as bytes, and saves where the host asks.
using System.IO;
using System.Text;

namespace DRAVEVIO.PCM.PCMInterfaces.Communication
{
    public enum FileType
    {
        ConifgFile,
        IndexFile
    }

    public partial class PCMFileDescription
    {
        private readonly FileType fileType;
        private readonly StringBuilder text;
        private byte[] bytes;

        public PCMFileDescription(FileType fileType) : this(fileType, 16) { }

        /// <summary>capacity: the number of pieces the caller expects to append.</summary>
        public PCMFileDescription(FileType fileType, int capacity)
        {
            this.fileType = fileType;
            this.text = new StringBuilder(capacity < 1 ? 16 : capacity * 64);
        }

        public FileType FileType { get { return fileType; } }

        public void Append(string piece) { text.Append(piece); }

        /// <summary>The content as bytes: what was set, else the appended text in ASCII.</summary>
        public byte[] Bytes
        {
            get { return bytes ?? Encoding.ASCII.GetBytes(text.ToString()); }
            set { bytes = value; }
        }

        public void Save(string path) { File.WriteAllBytes(path, Bytes); }
    }
}
