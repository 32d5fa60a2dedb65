/*
 * Extends the type-data dispatcher with newer interface members. After the base initialization it
 * builds a user-defined name table, which is always empty, and loads the hardware channel symbol
 * type list from an XML file, exposing both through properties. InitializeTypeData must run before
 * those properties are read, as they are null until then.
 */
using System;
using System.Collections;
using System.Xml;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData;
using DRAVEVIO.PCM.COUGAR.ConPackUtilities;

namespace DRAVEVIO.PCM.COUGAR.CDSDispatcher
{
    public class CDSTypeDataDispatcher_v3 : CDSTypeDataDispatcher, PCMInterfaces.Connectivity.CDS.IPCMCDSTypeData_v4
    {
        Hashtable _UserDefinedNameTypes;
        ITypeEnumList hwChannelSymbolTypeEnums;

        public override bool InitializeTypeData(DRAVEVIO.PCM.PCMInterfaces.IPCMNavigatorStructureObject nso)
        {
            bool gdeOk = false;
            try
            {
                // The base result is not used; only an exception from the base initialization or
                // from either loader stops this method, which otherwise returns true.
                base.InitializeTypeData(nso);
                _UserDefinedNameTypes = Get_UserDefinedNameTypes();
                hwChannelSymbolTypeEnums = GetHWChannelSymbolTypeEnums();
                gdeOk = true;
            }
            catch (Exception e)
            {
                // The new exception keeps the caught message and that exception's InnerException,
                // but not the caught exception itself, its type or its stack trace.
                throw new Exception(e.Message, e.InnerException); 
            }
            return gdeOk;
        }

        private Hashtable Get_UserDefinedNameTypes()
        {
            return new Hashtable();

        }

        #region CDSVersion 3 Implementation

        public Hashtable UserDefinedNameTypes
        {
            get { return _UserDefinedNameTypes; }
        }

        public int ExtendedExecutionOrderCapability
        {
            get { return 4; }
        }

        public DRAVEVIO.PCM.PCMInterfaces.CDSInterfaces.TypeData.ITypeEnumList ChannelSymbolTypeEnums
        {
            get { return hwChannelSymbolTypeEnums; }
        }

        public ITypeEnumList GetHWChannelSymbolTypeEnums()
        {
            TypeEnum symbolTypeEnum = new TypeEnum();
            EnumElement elem;

            // Each EnumNode must carry TypeId as Guid text, Index as integer text, and Value. A
            // missing attribute throws NullReferenceException and badly formed text throws
            // FormatException; elements are added in document order.
            string xFile = System.IO.Path.Combine(_typeDefPath, "HWChannelSymbolTypes.xml");
            XmlNodeList xNodeList = XMLHandler.GetXPathNodes(xFile, "/EnumDefinition/EnumNode");
            foreach (XmlNode xNode in xNodeList)
            {
                elem = new EnumElement(new Guid(xNode.Attributes["TypeId"].Value), Convert.ToInt32(xNode.Attributes["Index"].Value), xNode.Attributes["Value"].Value);
                symbolTypeEnum.AddElement(elem);
            }
            return symbolTypeEnum;
        }



        #endregion
    }
}
