// Stand-in for PCM600's SCL import tool (tool descriptor "SCLImport", DRAVEVIO.PCM.PCMInterfaces.ISCLImport): imports
// the IED section of an SCL file (.cid/.xml) into an IED object of the system structure. It reads the named IED from the
// file and keeps its SCL type and the file on the object (properties SCLIedType, SclFilePath).
using System;
using System.Xml;
using DRAVEVIO.PCM.Data;

namespace DRAVEVIO.PCM.PCMInterfaces
{
    public partial class SCLImport : ISCLImport
    {
        public void Import(string fileName, string iedName, IPCMNavigatorStructureObject nso)
        {
            XmlDocument scl = new XmlDocument();
            scl.Load(fileName);
            XmlNamespaceManager ns = new XmlNamespaceManager(scl.NameTable);
            ns.AddNamespace("scl", "http://www.iec.ch/61850/2003/SCL");
            XmlElement ied = (XmlElement)scl.SelectSingleNode("/scl:SCL/scl:IED[@name='" + iedName + "']", ns);
            if (ied == null)
                throw new ArgumentException("The file " + fileName + " holds no IED " + iedName + ".");
            Set(nso, "SCLIedType", ied.GetAttribute("type"));
            Set(nso, "SclFilePath", fileName);
        }

        private static void Set(IPCMNavigatorStructureObject nso, string name, string value)
        {
            if (!nso.Dso.HasProperty(name)) nso.Dso.CreatePropertySpec(new PropertySpec(name, typeof(string)));
            nso.Dso.SetPropertyValue(name, value);
        }
    }
}
