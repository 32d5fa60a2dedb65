/*
 * Converts between a binary file and an XML database in both directions, driven by a creation-rule
 * XML whose tables list Column elements with a Name, a Type (uint8, uint16, uint32 or string) and,
 * for writing, a NotUsedValue. ConvertBinaryToXml reads the tables in a fixed sequence: page
 * header, then for each container its row plus its symbol, line and measurand rows, then attribute
 * groups, char codes, scale-factor strings and strings. It skips alignment padding between tables
 * and saves a .xml file beside the input. ConvertXmlToBinary first reshapes the XML in memory: it
 * fills empty values, turns attribute ids into positions, gives each container its own tables,
 * adds Dummy padding fields and computes the page-header counts and offsets, then writes every
 * DATA field in document order. Multi-byte integers are byte-swapped on both paths, so the file
 * holds them big-endian while BinaryReader and BinaryWriter work little-endian.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace DRAVEVIO.PCM.COUGAR.Utilities
{
    /// <summary>
    /// Has no instance fields: every method works only on the readers, writers and XmlDocuments it
    /// creates or is given, so one instance can run several conversions in turn.
    /// </summary>
    public class BinaryConverter
    {
        #region Constants

        private const string SuccessMsg = "Success";
        /// <summary>
        /// Written as the last four bytes of each binary that ConvertXmlToBinary produces, after
        /// the string hashes; BinaryWriter.Write(uint) stores it little-endian, without the byte
        /// swap applied to the other fields. ConvertBinaryToXml stops before it and does not read
        /// it.
        /// </summary>
        private const uint EndOfFile = 2774162085;
        private const int DataTagIndex = 3;
        /// <summary>
        /// Offsets are summed in doubles; this half unit is added wherever the reader skips a
        /// 2-byte UInt16 pad, and the total is rounded with Convert.ToInt32.
        /// </summary>
        private const double HALF_WORD_SIZE = 0.5;

        /// <summary>
        /// Fractional sizes added per container and per symbol when computing offsets;
        /// Convert.ToInt32 rounds a half to the even integer, so an empty container gives 3.5 → 4,
        /// and a container with one symbol gives 3.5 + 4.5 = 8.
        /// </summary>
        private static double SIZE_CONTAINER = 3.5;
        private static double SIZE_SYMBOLS = 4.5;
        private const string TABLE_PAGEHEADER = "PageTab";
        private const string TABLE_CONTAINER = "ContTab";
        private const string TABLE_SYMBOLS = "SymTab";
        private const string TABLE_LINES = "SymLineTab";
        private const string TABLE_MEASURANDS = "MeasurandTab";
        private const string TABLE_ATTRIBUTEGROUPS = "AttrGrpTab";
        private const string TABLE_SCALEFACTOR = "ScaleFactorStrTab";
        private const string TABLE_STATETOCHARCODE = "StateToCharCodeTab";
        private const string TABLE_STRINGS = "SldStringTab";

        #endregion Constants

        #region Getters

        /// <summary>
        /// Counts DATA rows across every TABLE with this name, so after ReOrderContainerTable
        /// splits ContTab into one table per container, this still returns the total number of
        /// container rows.
        /// </summary>
        private static int GetChildNodesCount(ref XmlDocument xDoc, string tableName)
        {
            return xDoc.SelectNodes("//DATABASE/TABLE[@Name='" + tableName + "']/DATA").Count;
        }

        #endregion Getters

        #region Binary House To XML

        /// <summary>
        /// Reads the stream strictly in sequence, and each row's layout is the rule table's column
        /// list, so the rule must list columns in file order. Row counts come from fields already
        /// parsed (page header, container rows), which is why the tables must be read in this
        /// order. On any exception the reader and stream are closed and nothing is saved.
        /// </summary>
        public void ConvertBinaryToXml(string binFilePath, string creationRulePath)
        {
            FileStream fileStream = null;
            BinaryReader binaryReader = null;
            XmlDocument sldWriter = new XmlDocument();
            XmlDocument xReader = new XmlDocument();

            try
            {
                // The stream is opened read-only; the UTF8 encoding would only affect char reads,
                // and this class reads bytes and integers only.
                fileStream = new FileStream(binFilePath, FileMode.Open, FileAccess.Read);
                binaryReader = new BinaryReader(fileStream, Encoding.UTF8);
                binaryReader.BaseStream.Seek(0, SeekOrigin.Begin);

                //load the creation-rule xml
                xReader.Load(creationRulePath);

                //decarations
                XmlNode xDec = sldWriter.CreateXmlDeclaration("1.0", null, null);
                // The MEMDB root and the DATABASE element named slddb are the structure that
                // ConvertXmlToBinary later queries through //DATABASE.
                XmlElement xMemDB = sldWriter.CreateElement("MEMDB");

                XmlElement xDB = sldWriter.CreateElement("DATABASE");
                XmlAttribute xAtrName = sldWriter.CreateAttribute("Name");
                xAtrName.Value = "slddb";
                xDB.Attributes.Append(xAtrName);
                XmlAttribute xAtrMode = sldWriter.CreateAttribute("Mode");
                xAtrMode.Value = "X";
                xDB.Attributes.Append(xAtrMode);

                //page header
                XmlElement xEleTable = CreateTablesWithTuples(ref sldWriter, TABLE_PAGEHEADER, ref xReader);
                // The rule table's child nodes serve as the column list, and ReadBinaryData reads
                // one value per child, so that rule TABLE must contain only Column elements.
                XmlNodeList colNodes = xReader.SelectSingleNode("//RULE/DATABASE/TABLE[@Name='" + TABLE_PAGEHEADER + "']").ChildNodes;
                XmlElement xEleData = ReadBinaryData(ref binaryReader, ref sldWriter, colNodes); //read binary data
                xEleTable.AppendChild(xEleData);
                xDB.AppendChild(xEleTable);

                //container table and its corresponding symband symlines table
                int nofContainers = int.Parse(xEleTable.SelectSingleNode("//nofContainers").Attributes["Value"].Value);
                // This sums nofMeasurands over all containers; the scale-factor table holds
                // exactly one row per measurand and is read with this total.
                int totNofMeasurands = 0;

                // All output tables are created up front, each with its TUPLE and CLEAR elements,
                // so the rows of every container can be appended to a single table per name.
                XmlElement xEleContTable = CreateTablesWithTuples(ref sldWriter, TABLE_CONTAINER, ref xReader);
                XmlElement xEleSymTable = CreateTablesWithTuples(ref sldWriter, TABLE_SYMBOLS, ref xReader);
                XmlElement xEleLinesTable = CreateTablesWithTuples(ref sldWriter, TABLE_LINES, ref xReader);
                XmlElement xEleMeasurandsTable = CreateTablesWithTuples(ref sldWriter, TABLE_MEASURANDS, ref xReader);

                XmlElement xEleAttGrpsTable = CreateTablesWithTuples(ref sldWriter, TABLE_ATTRIBUTEGROUPS, ref xReader);
                XmlElement xEleCharCodeTable = CreateTablesWithTuples(ref sldWriter, TABLE_STATETOCHARCODE, ref xReader);
                XmlElement xEleScaleFactorTable = CreateTablesWithTuples(ref sldWriter, TABLE_SCALEFACTOR, ref xReader);
                XmlElement xEleStringsTable = CreateTablesWithTuples(ref sldWriter, TABLE_STRINGS, ref xReader);

                // For each container the file holds its ContTab row, followed directly by its
                // symbol, line and measurand rows; the three counts read from that row drive the
                // inner loops.
                for (int contNum = 0; contNum < nofContainers; contNum++)
                {
                    colNodes = xReader.SelectSingleNode("//RULE/DATABASE/TABLE[@Name='" + TABLE_CONTAINER + "']").ChildNodes;
                    XmlElement xEleContDaa = ReadBinaryData(ref binaryReader, ref sldWriter, colNodes); //read binary data
                    xEleContTable.AppendChild(xEleContDaa);

                    // Each container row must provide nofSymbols, nofLines and nofMeasurands; they
                    // are read back from the parsed element rather than from the stream.
                    int nofSymbols = int.Parse(xEleContDaa.SelectSingleNode("nofSymbols").Attributes["Value"].Value);
                    int nofLines = int.Parse(xEleContDaa.SelectSingleNode("nofLines").Attributes["Value"].Value);
                    int nofMeasurands = int.Parse(xEleContDaa.SelectSingleNode("nofMeasurands").Attributes["Value"].Value);

                    //sym table
                    colNodes = xReader.SelectSingleNode("//RULE/DATABASE/TABLE[@Name='" + TABLE_SYMBOLS + "']").ChildNodes;
                    for (int symNum = 0; symNum < nofSymbols; symNum++)
                    {
                        XmlElement xEleSymData = ReadBinaryData(ref binaryReader, ref sldWriter, colNodes); //read binary data
                        xEleSymTable.AppendChild(xEleSymData);
                    }

                    //sym line table
                    colNodes = xReader.SelectSingleNode("//RULE/DATABASE/TABLE[@Name='" + TABLE_LINES + "']").ChildNodes;
                    for (int lineNum = 0; lineNum < nofLines; lineNum++)
                    {
                        XmlElement xEleLinesData = ReadBinaryData(ref binaryReader, ref sldWriter, colNodes); //read binary data
                        xEleLinesTable.AppendChild(xEleLinesData);
                    }

                    //measurand table
                    colNodes = xReader.SelectSingleNode("//RULE/DATABASE/TABLE[@Name='" + TABLE_MEASURANDS + "']").ChildNodes;
                    for (int measNum = 0; measNum < nofMeasurands; measNum++)
                    {
                        XmlElement xEleMesData = ReadBinaryData(ref binaryReader, ref sldWriter, colNodes); //read binary data
                        xEleMeasurandsTable.AppendChild(xEleMesData);
                        totNofMeasurands++; //total measurands
                    }

                    //Increment by 1
                    nofSymbols += 1;

                    // nofSymbols was raised by one, so a 2-byte pad follows the container block
                    // when the original symbol count is even: 2 symbols → 3 → skip, 0 symbols → 1
                    // → skip, 3 symbols → 4 → no skip. InsertDummyFieldsInMeasurandTable writes
                    // the matching Uint16 on the way out.
                    if (nofSymbols % 2 != 0)
                    {
                        //read 2bytes from the memory
                        binaryReader.ReadUInt16();
                    }
                }

                //attrgroup table
                int nofAttributes = int.Parse(xEleTable.SelectSingleNode("//nofAttributes").Attributes["Value"].Value);
                colNodes = xReader.SelectSingleNode("//RULE/DATABASE/TABLE[@Name='" + TABLE_ATTRIBUTEGROUPS + "']").ChildNodes;
                for (int attrNum = 0; attrNum < nofAttributes; attrNum++)
                {
                    XmlElement xEleScalefactordata = ReadBinaryData(ref binaryReader, ref sldWriter, colNodes); //read binary data
                    xEleAttGrpsTable.AppendChild(xEleScalefactordata);
                }

                // An odd number of attribute-group rows is followed by a 2-byte pad; this matches
                // the Uint16 Dummy that InsertDummyFieldsIfNeeded appends when writing. The
                // char-code table below follows the same rule.
                if (nofAttributes % 2 != 0)
                {
                    binaryReader.ReadUInt16(); //read 2bytes from the memory
                }

                // The stored attributeIndex is a position in the attribute-group table and is
                // turned back into the attrGrpId found at that position; 65535 marks no group and
                // becomes 0. This reverses CalculateAttributeGrpOffset: with ids 10, 20, 30, an
                // index of 1 becomes 20. The index must be smaller than the number of group rows.
                foreach (XmlNode node in xEleMeasurandsTable.SelectNodes("//attributeIndex"))
                {
                    int index = int.Parse(node.Attributes["Value"].Value);
                    if (index == 65535)
                    {
                        node.Attributes["Value"].Value = 0.ToString();
                    }
                    else
                    {
                        node.Attributes["Value"].Value = xEleAttGrpsTable.SelectNodes("//attrGrpId")[index].Attributes["Value"].Value;
                    }
                }

                // Symbols get the same remapping; it can only run now, because the attribute
                // groups follow the containers in the file.
                foreach (XmlNode node in xEleSymTable.SelectNodes("//attributeIndex"))
                {
                    int index = int.Parse(node.Attributes["Value"].Value);
                    if (index == 65535)
                    {
                        node.Attributes["Value"].Value = 0.ToString();
                    }
                    else
                    {
                        node.Attributes["Value"].Value = xEleAttGrpsTable.SelectNodes("//attrGrpId")[index].Attributes["Value"].Value;
                    }
                }

                //chartocode table
                int nofCharcodes = int.Parse(xEleTable.SelectSingleNode("//nofCharCodes").Attributes["Value"].Value);
                colNodes = xReader.SelectSingleNode("//RULE/DATABASE/TABLE[@Name='" + TABLE_STATETOCHARCODE + "']").ChildNodes;
                for (int chCodeNum = 0; chCodeNum < nofCharcodes; chCodeNum++)
                {
                    XmlElement xEleScalefactordata = ReadBinaryData(ref binaryReader, ref sldWriter, colNodes); //read binary data
                    xEleCharCodeTable.AppendChild(xEleScalefactordata);
                }

                if (nofCharcodes % 2 != 0)
                {
                    binaryReader.ReadUInt16(); //read 2bytes from the memory
                }

                //scalefactorstr table
                colNodes = xReader.SelectSingleNode("//RULE/DATABASE/TABLE[@Name='" + TABLE_SCALEFACTOR + "']").ChildNodes;
                // Reads one scale-factor row per measurand across all containers, using the total
                // summed in the container loop.
                for (int scaleNum = 0; scaleNum < totNofMeasurands; scaleNum++)
                {
                    XmlElement xEleScalefactordata = ReadBinaryData(ref binaryReader, ref sldWriter, colNodes); //read binary data
                    xEleScaleFactorTable.AppendChild(xEleScalefactordata);
                }

                IgnoreScalefactorPadding(xEleScaleFactorTable, TABLE_SCALEFACTOR, ref binaryReader); //read padding if there

                //string table
                uint stringHash;
                int nofStrings = int.Parse(xEleTable.SelectSingleNode("//nofSldStrings").Attributes["Value"].Value);
                colNodes = xReader.SelectSingleNode("//RULE/DATABASE/TABLE[@Name='" + TABLE_STRINGS + "']").ChildNodes;
                // String rows carry no key in the file, so each row gets a generated stringHash
                // starting at 0xFFFF0000 and counting up; ConvertXmlToBinary writes the same
                // sequence after its tables. The loop bound is uint plus int, which C# computes as
                // long, so it does not wrap.
                for (stringHash = 0xFFFF0000; stringHash < 0xFFFF0000 + nofStrings; stringHash++)
                {
                    XmlElement xEleScalefactordata = ReadBinaryData(ref binaryReader, ref sldWriter, colNodes); //read binary data
                    XmlElement xDummyData = sldWriter.CreateElement("stringHash");

                    XmlAttribute xAtrColIndex = sldWriter.CreateAttribute("cInx");
                    XmlAttribute xAtrValue = sldWriter.CreateAttribute("Value");
                    xAtrColIndex.Value = 1.ToString();
                    xAtrValue.Value = stringHash.ToString();
                    xDummyData.Attributes.Append(xAtrColIndex);
                    xDummyData.Attributes.Append(xAtrValue);
                    xEleScalefactordata.AppendChild(xDummyData);

                    xEleStringsTable.AppendChild(xEleScalefactordata);
                }

                // ChildNodes[0] is the TUPLE created by CreateTablesWithTuples; its column list is
                // replaced so that it names fontId and the stringHash field appended above.
                xEleStringsTable.ChildNodes[0].Attributes["Columns"].Value = "fontId,stringHash";

                // Tables are appended in the order they were filled; the page header was appended
                // earlier, so it comes first.
                xDB.AppendChild(xEleContTable);
                xDB.AppendChild(xEleSymTable);
                xDB.AppendChild(xEleLinesTable);
                xDB.AppendChild(xEleMeasurandsTable);
                xDB.AppendChild(xEleAttGrpsTable);
                xDB.AppendChild(xEleCharCodeTable);
                xDB.AppendChild(xEleScaleFactorTable);
                xDB.AppendChild(xEleStringsTable);

                xMemDB.AppendChild(xDB);
                sldWriter.AppendChild(xDec);
                sldWriter.AppendChild(xMemDB);
                // The output path is the input path with every ".bin" replaced by ".xml", e.g.
                // house.bin → house.xml.
                sldWriter.Save(binFilePath.Replace(".bin", ".xml"));
            }
            catch
            {
                throw;
            }
            finally
            {
                // BinaryReader.Close also closes the stream it wraps; closing the FileStream a
                // second time has no further effect.
                if (binaryReader != null)
                {
                    binaryReader.Close(); //close control binary reader
                }

                if (fileStream != null)
                {
                    fileStream.Close(); //close filestream
                }
            }
        }

        /// <summary>
        /// Skips the zero to three bytes that pad the scale-factor table to a multiple of four.
        /// Each row counts as one byte plus strLen bytes of text. E.g. three rows with strLen 4, 5
        /// and 1 take 3 + 10 = 13 bytes, so (4 − 13 % 4) % 4 = 3 bytes are skipped; 12 bytes gives
        /// (4 − 0) % 4 = 0.
        /// </summary>
        private void IgnoreScalefactorPadding(XmlElement xEle, string tableName, ref BinaryReader binaryReader)
        {
            int totNeedToBytes = 0;
            int paddingBytes = 0;

            // Only DATA children are counted; the TUPLE and CLEAR elements of the same table are
            // excluded.
            XmlNodeList xSlfStrtable = xEle.SelectNodes("DATA");
            foreach (XmlNode node in xSlfStrtable)
            {
                totNeedToBytes += int.Parse(node.SelectSingleNode("strLen").Attributes["Value"].Value);
            }
            paddingBytes = (4 - ((xSlfStrtable.Count + totNeedToBytes) % 4)) % 4;

            for (int dummy = 0; dummy < paddingBytes; dummy++)
            {
                binaryReader.ReadByte();
            }
        }

        /// <summary>
        /// Builds an empty TABLE with the given Name, a TUPLE whose Columns attribute joins the
        /// Name of each rule Column with commas (e.g. "a,b,c"), and a CLEAR element; callers append
        /// DATA rows after CLEAR. A table absent from the rule gets an empty Columns value.
        /// </summary>
        private XmlElement CreateTablesWithTuples(ref XmlDocument sldWriter, string tableName, ref XmlDocument ruleDoc)
        {
            //table
            XmlElement xCtableEle = sldWriter.CreateElement("TABLE");
            XmlAttribute xCNameAtr = sldWriter.CreateAttribute("Name");
            xCNameAtr.Value = tableName;
            xCtableEle.Attributes.Append(xCNameAtr);

            //tuple
            XmlElement xCTupleEle = sldWriter.CreateElement("TUPLE");
            StringBuilder sbColsVal = new StringBuilder();
            foreach (XmlNode item in ruleDoc.SelectNodes("//RULE/DATABASE/TABLE[@Name='" + tableName + "']/Column"))
            {
                sbColsVal.Append(item.Attributes["Name"].Value + ",");
            }
            // Removes the comma left after the last name; with no columns the builder is empty and
            // nothing is removed.
            if (sbColsVal.ToString().EndsWith(","))
            {
                sbColsVal = sbColsVal.Remove(sbColsVal.ToString().LastIndexOf(','), 1);
            }
            XmlAttribute xCTupleColsAtr = sldWriter.CreateAttribute("Columns");
            xCTupleColsAtr.Value = sbColsVal.ToString();
            xCTupleEle.Attributes.Append(xCTupleColsAtr);

            xCtableEle.AppendChild(xCTupleEle);

            //clear
            xCtableEle.AppendChild(sldWriter.CreateElement("CLEAR"));

            return xCtableEle;
        }

        /// <summary>
        /// Reads one row: for each rule column in order, it reads a value of that column's Type and
        /// stores it as an element named after the column, with cInx (the column position) and
        /// Value. Integers are converted from file byte order. A type not handled by the switch
        /// reads nothing and leaves Value empty, which keeps later columns aligned with the stream
        /// only if no bytes belong to it.
        /// </summary>
        private XmlElement ReadBinaryData(ref BinaryReader binReader, ref XmlDocument sldWriter, XmlNodeList colNodes)
        {
            XmlElement xData = sldWriter.CreateElement("DATA");
            long prevPos = 0;
            int strLen = 0;

            for (int i = 0; i < colNodes.Count; i++)
            {
                // The element name is the rule column's Name, so it must be a valid XML name.
                XmlElement xDummyData = sldWriter.CreateElement(colNodes[i].Attributes["Name"].Value);

                XmlAttribute xAtrColIndex = sldWriter.CreateAttribute("cInx");
                xAtrColIndex.Value = i.ToString();
                XmlAttribute xAtrValue = sldWriter.CreateAttribute("Value");

                switch (colNodes[i].Attributes["Type"].Value.ToLower())
                {
                    case "uint8":
                        // Records where this byte begins, so that a later string column can read
                        // it again as its length.
                        prevPos = binReader.BaseStream.Position;
                        xAtrValue.Value = binReader.ReadByte().ToString();
                        break;

                    case "uint16":
                        xAtrValue.Value = BigEndian_little_To_Short(binReader.ReadUInt16()).ToString();
                        break;

                    case "uint32":
                        xAtrValue.Value = BigEndian_little_To_Int(binReader.ReadUInt32()).ToString();
                        break;

                    // A string column relies on the most recent uint8 column holding its length:
                    // the stream is moved back to that byte, which is read again as the length,
                    // and that many text bytes follow. E.g. bytes 03 'a' 'b' 'c' give the length
                    // column Value 3 and the string "abc".
                    case "string":
                        binReader.BaseStream.Position = prevPos;
                        strLen = int.Parse((binReader.ReadByte().ToString()));
                        xAtrValue.Value = ReadStringData(ref binReader, strLen);
                        break;

                    default:
                        break;
                }

                xDummyData.Attributes.Append(xAtrColIndex);
                xDummyData.Attributes.Append(xAtrValue);
                xData.AppendChild(xDummyData);
            }

            return xData;
        }

        /// <summary>
        /// Each byte becomes the char with the same code (0 to 255), so no multi-byte decoding
        /// takes place; WriteStringData reverses this when writing.
        /// </summary>
        private string ReadStringData(ref BinaryReader binReader, int strLen)
        {
            StringBuilder strBuild = new StringBuilder();

            for (int strIndex = 0; strIndex < strLen; strIndex++)
            {
                strBuild.Append((char)binReader.ReadByte());
            }

            return strBuild.ToString();
        }

        /// <summary>
        /// Swaps the two low bytes of a value read little-endian, so the big-endian value in the
        /// file is recovered: 0x3412 → 0x1234. The masks drop all higher bits.
        /// </summary>
        private static int BigEndian_little_To_Short(int i)
        {
            return (((i << 8) & 65280) + ((i >> 8) & 255));
        }

        /// <summary>
        /// Reverses the byte order of 32 bits: 0x44332211 → 0x11223344. The result is an int, so a
        /// value with the top bit set is stored in the XML as a negative number; in the writer,
        /// int.Parse and the unchecked uint cast restore the same bits.
        /// </summary>
        private static int BigEndian_little_To_Int(uint i)
        {
            return ((((int)i >> 24) & 255) + ((((int)i) & 16711680) >> 8) + ((((int)i) & 65280) << 8) + ((((int)i) & 255) << 24));
        }

        /// <summary>
        /// For each rule table, this takes the first DATA of the same-named SLD table. An empty
        /// DATA is removed; a DATA with more children than the rule table is cut into consecutive
        /// DATA elements of that width, using cloned children, and the original is removed. E.g. 3
        /// columns and 9 children → three rows; children beyond the last full group are not copied.
        /// The file is saved in place.
        /// </summary>
        private static void ReformatTheXml(string sldXmlFilePath, string creationRuleXmlFilePath)
        {
            XmlDocument sldWriter = new XmlDocument();
            sldWriter.Load(sldXmlFilePath);

            XmlDocument creattionRuleXML = new XmlDocument();
            creattionRuleXML.Load(creationRuleXmlFilePath);

            foreach (XmlNode xDatabaseNode in creattionRuleXML.SelectNodes("//DATABASE"))
            {
                foreach (XmlNode xTableNode in xDatabaseNode.SelectNodes("TABLE"))
                {
                    XmlNode xEleFromXml = sldWriter.SelectSingleNode("//DATABASE/TABLE[@Name='" + xTableNode.Attributes["Name"].Value + "']/DATA");
                    XmlNode xParentOfEleFromXml = xEleFromXml.ParentNode;

                    if (xEleFromXml.ChildNodes.Count == 0)
                    {
                        //delete
                        xParentOfEleFromXml.RemoveChild(xEleFromXml);
                    }

                    if (xEleFromXml.ChildNodes.Count > xTableNode.ChildNodes.Count)
                    {
                        for (int totCol = 0; totCol < (xEleFromXml.ChildNodes.Count / xTableNode.ChildNodes.Count); totCol++)
                        {
                            XmlElement wEleData = sldWriter.CreateElement("DATA");

                            for (int childInex = totCol * xTableNode.ChildNodes.Count; childInex < (totCol * xTableNode.ChildNodes.Count) + xTableNode.ChildNodes.Count; childInex++)
                            {
                                wEleData.AppendChild(xEleFromXml.ChildNodes[childInex].Clone());
                            }

                            xParentOfEleFromXml.AppendChild(wEleData);
                        }

                        xParentOfEleFromXml.RemoveChild(xEleFromXml);
                    }
                }
            }

            //save back
            sldWriter.Save(sldXmlFilePath);
        }

        #endregion Binary House To XML

        #region XML To Binary House

        /// <summary>
        /// Prepares the SLD XML in memory in a fixed order, then streams it out.
        /// WriteDummyValueAttributes must run first so that every field has a Value.
        /// ReOrderContainerTable must come before the measurand padding and CalculatePageTabValues,
        /// both of which treat each ContTab table as one container. The prepared document is saved
        /// as an _inter.xml copy (e.g. house.xml → house_inter.xml) before any binary is written.
        /// </summary>
        public void ConvertXmlToBinary(string sldFilePath, string creationRulePath, string binFilePath)
        {
            XmlDocument creattionRuleXML = new XmlDocument();
            XmlDocument sldXML = new XmlDocument();
            XmlNodeList xNDataRowGroup = null;
            XmlNode xNDataRow = null;
            XmlNode xNColNode = null;
            XmlNode xContTable = null;
            XmlNode xMearTable = null;
            XmlNode xRuleNode = null;

            int nofStrings = 0;
            FileStream binWriterSfile = null;
            BinaryWriter binWriter = null; //binary writer

            try
            {
                sldXML.Load(sldFilePath);

                WriteDummyValueAttributes(ref sldXML);

                //calculate offset of atttribuet group table
                CalculateAttributeGrpOffset(ref sldXML);

                //Modify container table in order to write binary house
                ReOrderContainerTable(ref sldXML);

                int contCount = 0;
                contCount = GetChildNodesCount(ref sldXML, TABLE_CONTAINER);

                // After reordering, the i-th ContTab and the i-th MeasurandTab in document order
                // belong to the same container, because each container's new tables are inserted
                // directly after its ContTab and before the next one.
                for (int containerIndex = 0; containerIndex < contCount; containerIndex++)
                {
                    xContTable = sldXML.SelectNodes("//DATABASE/TABLE[@Name='ContTab']")[containerIndex];
                    xMearTable = sldXML.SelectNodes("//DATABASE/TABLE[@Name='MeasurandTab']")[containerIndex];
                    InsertDummyFieldsInMeasurandTable(ref sldXML, xContTable, xMearTable);
                }

                //create dummy fields
                InsertDummyFieldsIfNeeded(ref sldXML, TABLE_ATTRIBUTEGROUPS, 16);
                InsertDummyFieldsIfNeeded(ref sldXML, TABLE_STATETOCHARCODE, 16);

                //get sizes of the files for setting the pageheader values
                CalculatePageTabValues(ref sldXML, TABLE_PAGEHEADER);

                // stringHash fields are generated by the reader and are written after all tables
                // as a sequence, so they are removed from the string rows before the table loop.
                xNDataRowGroup = sldXML.SelectNodes("//DATABASE/TABLE[@Name='SldStringTab']/DATA/stringHash");

                foreach (XmlNode xNDataRowNode in xNDataRowGroup)
                {
                    xNDataRow = xNDataRowNode.ParentNode;
                    xNDataRow.RemoveChild(xNDataRowNode);
                }

                // This runs after the stringHash removal, so the padding bytes go at the end of
                // the last string row.
                InsertDummyValuesIfNeededInStringsTable(ref sldXML, TABLE_STRINGS);

                sldXML.Save(sldFilePath.Replace(".xml", "_inter.xml"));

                creattionRuleXML.Load(creationRulePath);
                // FileMode.Create truncates any existing file. The Unicode encoding plays no part
                // in the byte, ushort and uint writes used below.
                binWriterSfile = new FileStream(binFilePath, FileMode.Create, FileAccess.ReadWrite);
                binWriter = new BinaryWriter(binWriterSfile, Encoding.Unicode);

                // Every field of every DATA row is written in document order, so the document
                // order produced by the preparation steps is the file layout. TUPLE and CLEAR
                // elements are not DATA rows and are not written.
                foreach (XmlNode xTableNode in sldXML.SelectNodes("//DATABASE/TABLE"))
                {
                    // The rule table is found by the SLD table's name; every per-container copy
                    // made by ReOrderContainerTable has the same name and so uses the same rule.
                    xRuleNode = creattionRuleXML.SelectSingleNode("//DATABASE/TABLE[@Name='" + xTableNode.Attributes["Name"].Value + "']");

                    foreach (XmlNode dataNodes in xTableNode.SelectNodes("DATA"))
                    {
                        foreach (XmlNode xDatatNodeItem in dataNodes.ChildNodes)
                        {
                            // Dummy padding fields carry their own Type; every other field takes
                            // its Type and NotUsedValue from the same-named Column of the rule
                            // table.
                            if (xDatatNodeItem.Name == "Dummy")
                            {
                                xNColNode = xDatatNodeItem;
                            }
                            else
                            {
                                xNColNode = xRuleNode.SelectSingleNode("Column[@Name='" + xDatatNodeItem.Name.Trim() + "']");
                            }

                            try
                            {
                                switch (xNColNode.Attributes["Type"].Value.ToLower())
                                {
                                    // An empty Value, including one added by
                                    // WriteDummyValueAttributes, is replaced by the column's
                                    // NotUsedValue.
                                    case "uint8":
                                        if (string.IsNullOrEmpty(xDatatNodeItem.Attributes["Value"].Value))
                                        {
                                            binWriter.Write(Convert.ToByte(xNColNode.Attributes["NotUsedValue"].Value));
                                        }
                                        else
                                        {
                                            binWriter.Write(Convert.ToByte(xDatatNodeItem.Attributes["Value"].Value));
                                        }

                                        break;

                                    case "uint16":
                                        if (string.IsNullOrEmpty(xDatatNodeItem.Attributes["Value"].Value))
                                        {
                                            // The value is byte-swapped before BinaryWriter writes
                                            // it little-endian, so the file holds it big-endian:
                                            // 0x1234 becomes bytes 12 34.
                                            binWriter.Write(Convert.ToUInt16(Short_little_To_BigEndian(int.Parse(xNColNode.Attributes["NotUsedValue"].Value))));
                                        }
                                        else
                                        {
                                            binWriter.Write(Convert.ToUInt16(Short_little_To_BigEndian(int.Parse(xDatatNodeItem.Attributes["Value"].Value))));
                                        }

                                        break;

                                    case "uint32":
                                        if (string.IsNullOrEmpty(xDatatNodeItem.Attributes["Value"].Value))
                                        {
                                            // The value is parsed as int so that negative text
                                            // written by the reader round-trips; unchecked
                                            // reinterprets the swapped bits as uint without an
                                            // overflow check.
                                            binWriter.Write(unchecked((uint)Int_little_To_BigEndian(int.Parse(xNColNode.Attributes["NotUsedValue"].Value))));
                                        }
                                        else
                                        {
                                            binWriter.Write(unchecked((uint)Int_little_To_BigEndian(int.Parse(xDatatNodeItem.Attributes["Value"].Value))));
                                        }

                                        break;

                                    case "string":
                                        // Only the characters are written; the length comes from
                                        // the uint8 column that precedes the string.
                                        WriteStringData(ref binWriter, xDatatNodeItem.Attributes["Value"].Value);
                                        
                                        break;
                                }
                            }
                            catch (OverflowException ex)
                            {
                                // Adds the field name to overflow errors, e.g. "300" in a uint8
                                // column raised by Convert.ToByte, or uint32 text above
                                // int.MaxValue raised by int.Parse.
                                throw new Exception(ex.Message + "\nValue of the field '" + xDatatNodeItem.Name + "' exceeds the datatype's limit.");
                            }
                        }
                    }
                }

                //string table
                nofStrings = int.Parse(sldXML.SelectSingleNode("//DATABASE/TABLE[@Name='PageTab']/DATA/nofSldStrings").Attributes["Value"].Value);
                // Writes one hash per string, from 0xFFFF0000 upwards, each swapped to big-endian
                // (0xFFFF0000 becomes bytes FF FF 00 00), followed by EndOfFile. nofSldStrings was
                // set from the row count by CalculatePageTabValues.
                for (uint stringHash = 0xFFFF0000; stringHash < 0xFFFF0000 + nofStrings; stringHash++)
                {
                    binWriter.Write(Convert.ToUInt32(UInt_little_To_BigEndian(stringHash)));
                }

                //write end of file
                binWriter.Write(EndOfFile);
            }
            catch
            {
                throw;
            }
            finally
            {
                if (binWriter != null)
                {
                    binWriter.Close(); //close binary writer
                }

                if (binWriterSfile != null)
                {
                    binWriterSfile.Close(); //close binary file
                }
            }
        }

        /// <summary>
        /// Replaces each symbol's and measurand's attributeIndex, which holds an attrGrpId, with
        /// the number of attribute groups whose attrGrpId is smaller; XPath converts both sides of
        /// &lt; to numbers. E.g. ids 10, 20, 30 and attributeIndex 20 give 1, matching the reader's
        /// lookup by position when groups are in ascending id order. Zero or negative values mean
        /// no group and become 65535, which ConvertBinaryToXml maps back to 0.
        /// </summary>
        private void CalculateAttributeGrpOffset(ref XmlDocument xDoc)
        {
            XmlNodeList xNTableGroup = null;
            foreach (XmlNode dataRow in xDoc.SelectNodes("//DATABASE/TABLE[@Name='SymTab']/DATA"))
            {
                int attrGrpPrevTotFileVal = int.Parse(dataRow.SelectSingleNode("attributeIndex").Attributes["Value"].Value);

                if (attrGrpPrevTotFileVal > 0)
                {
                    xNTableGroup = xDoc.SelectNodes("//DATABASE/TABLE[@Name='AttrGrpTab']/DATA/attrGrpId[@Value <'" + Convert.ToString(attrGrpPrevTotFileVal) + "']");

                    dataRow.SelectSingleNode("attributeIndex").Attributes["Value"].Value = (xNTableGroup.Count).ToString();
                }
                else
                {
                    dataRow.SelectSingleNode("attributeIndex").Attributes["Value"].Value = (65535).ToString();
                }
            }

            foreach (XmlNode dataRow in xDoc.SelectNodes("//DATABASE/TABLE[@Name='MeasurandTab']/DATA"))
            {
                //find out how many attrgrp attribute group value is less than the current attribute group id
                int attrGrpPrevTotFileVal = int.Parse(dataRow.SelectSingleNode("attributeIndex").Attributes["Value"].Value);

                if (attrGrpPrevTotFileVal > 0)
                {
                    xNTableGroup = xDoc.SelectNodes("//DATABASE/TABLE[@Name='AttrGrpTab']/DATA/attrGrpId[@Value <'" + Convert.ToString(attrGrpPrevTotFileVal) + "']");

                    dataRow.SelectSingleNode("attributeIndex").Attributes["Value"].Value = (xNTableGroup.Count).ToString();
                }
                else
                {
                    dataRow.SelectSingleNode("attributeIndex").Attributes["Value"].Value = (65535).ToString();
                }
            }
        }

        /// <summary>
        /// Appends zero Uint8 Dummies to the last string row so that the row count is brought to a
        /// multiple of four: 5 rows → 3 bytes, 1 row → 3 bytes, 0 or 8 rows → none. For 1 to 3 rows
        /// the first branch gives the same result as the second.
        /// </summary>
        private void InsertDummyValuesIfNeededInStringsTable(ref XmlDocument xDoc, string tableName)
        {
            int extraStrings = 0;
            XmlNodeList xNNode = xDoc.SelectNodes("//DATABASE/TABLE[@Name='" + tableName + "']/DATA");

            if (xNNode.Count > 0 && xNNode.Count < 4)
            {
                extraStrings = 4 - xNNode.Count;
            }
            else if (xNNode.Count % 4 != 0)
            {
                extraStrings = 4 - (xNNode.Count % 4);
            }

            for (int cnt = 0; cnt < extraStrings; cnt++)
            {
                XmlElement xNXmldata = xDoc.CreateElement("Dummy");
                XmlAttribute xAtrType = xDoc.CreateAttribute("Type");
                xAtrType.Value = "Uint8";
                xNXmldata.Attributes.Append(xAtrType);

                XmlAttribute xAtrValue = xDoc.CreateAttribute("Value");
                xAtrValue.Value = "0";
                xNXmldata.Attributes.Append(xAtrValue);

                xNNode[xNNode.Count - 1].AppendChild(xNXmldata);
            }
        }

        /// <summary>
        /// When a table has an odd number of rows, appends one zero Dummy of type "Uint" plus
        /// nofBits (Uint16 from the callers) to the last row; ConvertBinaryToXml skips it with
        /// ReadUInt16. No rows are added, so row counts are unchanged.
        /// </summary>
        private void InsertDummyFieldsIfNeeded(ref XmlDocument xDoc, string tableName, int nofBits)
        {
            XmlNodeList xNNode = xDoc.SelectNodes("//DATABASE/TABLE[@Name='" + tableName + "']/DATA");
            if (xNNode.Count % 2 != 0)
            {
                XmlElement xNXmldata = xDoc.CreateElement("Dummy");
                XmlAttribute xAtrType = xDoc.CreateAttribute("Type");
                xAtrType.Value = "Uint" + nofBits.ToString();
                xNXmldata.Attributes.Append(xAtrType);

                XmlAttribute xAtrValue = xDoc.CreateAttribute("Value");
                xAtrValue.Value = "0";
                xNXmldata.Attributes.Append(xAtrValue);

                xNNode[xNNode.Count - 1].AppendChild(xNXmldata);
            }
        }

        /// <summary>
        /// Pads one container block: when nofSymbols + 1 is odd (an even symbol count), a zero
        /// Uint16 Dummy goes at the end of that container's MeasurandTab, which is the last table
        /// of the block. A MeasurandTab with only TUPLE and CLEAR (fewer than three children) first
        /// gets an empty DATA to hold the Dummy.
        /// </summary>
        private void InsertDummyFieldsInMeasurandTable(ref XmlDocument xDoc, XmlNode contNode, XmlNode measurandNode)
        {
            int nofSymbols = int.Parse(contNode.SelectSingleNode("DATA/nofSymbols").Attributes["Value"].Value);

            nofSymbols += 1; //increment by 1

            if (nofSymbols % 2 != 0)
            {
                XmlElement xNXmldata = xDoc.CreateElement("Dummy");
                XmlAttribute xAtrType = xDoc.CreateAttribute("Type");
                xAtrType.Value = "Uint16";
                xNXmldata.Attributes.Append(xAtrType);

                XmlAttribute xAtrValue = xDoc.CreateAttribute("Value");
                xAtrValue.Value = "0";
                xNXmldata.Attributes.Append(xAtrValue);

                if (measurandNode.ChildNodes.Count < 3)
                {
                    XmlElement xEleData = xDoc.CreateElement("DATA");
                    measurandNode.AppendChild(xEleData);
                }

                measurandNode.ChildNodes[measurandNode.ChildNodes.Count - 1].AppendChild(xNXmldata);
            }
        }

        /// <summary>
        /// Sizes the scale-factor table as one length byte per row plus strLen text bytes and pads
        /// it with zero Dummies on the last row up to a multiple of four. It returns the padded
        /// byte total divided by four: two rows with strLen 3 and 2 give 2 + 5 = 7, one pad byte,
        /// and 8 / 4 = 2. An empty table gets no padding and returns 0.
        /// </summary>
        private static int GetScaleFactorTableSizeAndInsertPadding(ref XmlDocument xDoc, string tableName, int nofBits)
        {
            int sizeOfScaleFactorTable = 0;
            int extraPadding = 0;

            XmlNodeList xNNode = xDoc.SelectNodes("//DATABASE/TABLE[@Name='" + tableName + "']/DATA");
            if (xNNode.Count > 0)
            {
                //calculate padding
                foreach (XmlNode node in xNNode)
                {
                    sizeOfScaleFactorTable += int.Parse(node.SelectSingleNode("strLen").Attributes["Value"].Value);
                }

                if ((xNNode.Count + sizeOfScaleFactorTable) < 4)
                {
                    extraPadding = 4 - (xNNode.Count + sizeOfScaleFactorTable);
                }
                else if ((xNNode.Count + sizeOfScaleFactorTable) % 4 != 0)
                {
                    extraPadding = 4 - ((xNNode.Count + sizeOfScaleFactorTable) % 4);
                }
            }

            //Add dummy fileds with padding bits size
            for (int xCnt = 0; xCnt < extraPadding; xCnt++)
            {
                XmlElement xNXmldata = xDoc.CreateElement("Dummy");
                XmlAttribute xAtrType = xDoc.CreateAttribute("Type");
                xAtrType.Value = "Uint" + nofBits.ToString();
                xNXmldata.Attributes.Append(xAtrType);

                XmlAttribute xAtrValue = xDoc.CreateAttribute("Value");
                xAtrValue.Value = "0";
                xNXmldata.Attributes.Append(xAtrValue);

                xNNode[xNNode.Count - 1].AppendChild(xNXmldata);
            }

            //return size of the table
            return (xNNode.Count + sizeOfScaleFactorTable + extraPadding) / 4;
        }

        /// <summary>
        /// Writes each char as a single byte, keeping only its low 8 bits; no length prefix or
        /// terminator is written.
        /// </summary>
        internal static void WriteStringData(ref BinaryWriter binWriter, string str)
        {
            for (int i = 0; i < str.Length; i++)
            {
                binWriter.Write((byte)str[i]);
            }
        }

        /// <summary>
        /// Gives each container its own block of tables. Rows with contId 2, 3, … are each moved
        /// into a new ContTab inserted after the previous one, so containers follow in ascending
        /// contId order. A missing id raises the loop bound, e.g. contIds 1, 3, 4: 2 is missing,
        /// the bound grows from 3 to 4, and 3 and 4 each get a table. Rows that are not moved stay
        /// in the original ContTab. Each ContTab then gets its own SymTab, SymLineTab and
        /// MeasurandTab, placed directly after it.
        /// </summary>
        private void ReOrderContainerTable(ref XmlDocument xDoc)
        {
            //container table data
            XmlNode xDataBaseNode = xDoc.SelectSingleNode("//DATABASE");
            XmlNode xContTableNode = xDoc.SelectSingleNode("//DATABASE/TABLE[@Name='ContTab']");
            int nofContainers = GetChildNodesCount(ref xDoc, TABLE_CONTAINER);

            //begins from 2 as container names starts with 2
            for (int i = 2; i <= nofContainers; i++)
            {
                XmlNode temp = null;
                XmlNode cont = xDoc.SelectSingleNode("//DATABASE/TABLE[@Name='ContTab']/DATA/contId[@Value='" + i.ToString() + "']");

                if (cont != null)
                {
                    temp = CreateEmptyTableLike(ref xDoc, TABLE_CONTAINER, null);
                    // AppendChild moves the DATA row out of the original ContTab, because a node
                    // can have only one parent.
                    temp.AppendChild(cont.ParentNode);
                    xDataBaseNode.InsertAfter(temp, xContTableNode);
                    xContTableNode = temp;
                }
                else
                {
                    nofContainers++;
                }
            }

            foreach (XmlNode node in xDoc.SelectNodes("//DATABASE/TABLE[@Name='ContTab']"))
            {
                XmlNode t1 = CreateEmptyTableLike(ref xDoc, TABLE_SYMBOLS, node);
                xDataBaseNode.InsertAfter(t1, node);
                XmlNode t2 = CreateEmptyTableLike(ref xDoc, TABLE_LINES, node);
                xDataBaseNode.InsertAfter(t2, t1);
                XmlNode t3 = CreateEmptyTableLike(ref xDoc, TABLE_MEASURANDS, node);
                xDataBaseNode.InsertAfter(t3, t2);
            }
        }

        /// <summary>
        /// Creates a TABLE with this name, holding a copy of the named table's first TUPLE and a
        /// CLEAR element, so that table must already exist with a TUPLE. Given a container node, it
        /// also moves in every DATA row of that table whose contId, or failing that mcontId, equals
        /// the contId in the container's first DATA row.
        /// </summary>
        private static XmlNode CreateEmptyTableLike(ref XmlDocument xDoc, string table, XmlNode contNode)
        {
            XmlElement xSymTable = xDoc.CreateElement("TABLE");
            XmlAttribute xSymTableAtr = xDoc.CreateAttribute("Name");
            xSymTableAtr.Value = table;
            xSymTable.Attributes.Append(xSymTableAtr);
            xSymTable.AppendChild(xDoc.ImportNode(xDoc.SelectSingleNode("//DATABASE/TABLE[@Name='" + table + "']/TUPLE"), true));
            xSymTable.AppendChild(xDoc.CreateElement("CLEAR"));

            //if container is passed return the whole element by appending all the data element
            if (contNode == null)
            {
                return xSymTable;
            }

            XmlNode xContData = null;
            foreach (XmlNode xnode in xDoc.SelectNodes("//DATABASE/TABLE[@Name='" + table + "']/DATA"))
            {
                xContData = xnode.SelectSingleNode("contId[@Value='" + contNode.SelectSingleNode("DATA/contId").Attributes["Value"].Value + "']");
                if (xContData == null)
                {
                    xContData = xnode.SelectSingleNode("mcontId[@Value='" + contNode.SelectSingleNode("DATA/contId").Attributes["Value"].Value + "']");
                }

                if (xContData != null)
                {
                    xSymTable.AppendChild(xContData.ParentNode);
                }
            }

            return xSymTable;
        }

        /// <summary>
        /// Adds Value="" to each field of each DATA row that has no Value attribute, so later code
        /// can read Attributes["Value"].Value directly; the writer then uses the column's
        /// NotUsedValue for these empty values.
        /// </summary>
        private static void WriteDummyValueAttributes(ref XmlDocument xDoc)
        {
            XmlNode xDataNode;
            XmlAttribute xAtrValue;
            foreach (XmlNode xNTableDataNode in xDoc.SelectNodes("//DATABASE/TABLE/DATA"))
            {
                xDataNode = xNTableDataNode;
                if (xDataNode.HasChildNodes)
                {
                    foreach (XmlNode xNTableNode in xDataNode.ChildNodes)
                    {
                        if (xNTableNode.Attributes["Value"] == null)
                        {
                            xAtrValue = xDoc.CreateAttribute("Value");
                            xAtrValue.Value = "";
                            xNTableNode.Attributes.Append(xAtrValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Convert little endian to big endian
        /// totally differenet from BinaryConverter.BigEndian_little_To_Short(). This converts from little to big
        /// </summary>
        /// <param name="i">integer to convert to big endian</param>
        /// <returns>big endian value</returns>
        internal static int Short_little_To_BigEndian(int i)
        {
            // Swaps the two low bytes, e.g. 0x1234 → 0x3412; bits above 16 are dropped, so the
            // result always fits Convert.ToUInt16.
            return ((i >> 8) & 255) + ((i << 8) & 65280);
        }

        /// <summary>
        /// Convert little endian to big endian
        /// totally differenet from BinaryConverter.BigEndian_little_To_Int(). This converts from little to big
        /// </summary>
        /// <param name="i">integer to convert to big endian</param>
        /// <returns>big endian value</returns>
        internal static int Int_little_To_BigEndian(int i)
        {
            // Reverses the four bytes, 0x11223344 → 0x44332211; moving the low byte up by 24 can
            // produce a negative int, which the caller reinterprets with an unchecked uint cast.
            return (((i) & 255) << 24) + (((i) & 65280) << 8) + (((i) & 16711680) >> 8) + (((i) >> 24) & 255);
        }

        /// <summary>
        /// Performs the same four-byte reversal on uint and is used for the generated string
        /// hashes, so no sign is involved: 0xFFFF0000 → 0x0000FFFF.
        /// </summary>
        internal static uint UInt_little_To_BigEndian(uint i)
        {
            return (((i) & 255) << 24) + (((i) & 65280) << 8) + (((i) & 16711680) >> 8) + (((i) >> 24) & 255);
        }

        /// <summary>
        /// Fills in the page header for writing. containerOffsets0 is the TableSize.PageTab size,
        /// and each later containerOffsets{i} is the previous offset plus the size of container
        /// i−1's block. The tables after the containers are chained: attribute groups after the
        /// last container, then char codes, scale-factor strings and strings. The page header must
        /// already contain a containerOffsets element for each container index.
        /// </summary>
        private static void CalculatePageTabValues(ref XmlDocument xDoc, string tableName)
        {
            int attrGrpTableOffset;
            int charCodeTableOffset;
            int scaleFactorStrTableOffset;
            int stringsTableOffset = 0;

            //Add the container and symbol and scalefactor and attribute group offset values.
            int containerOffsetPrevVal = Convert.ToInt32(TableSize.PageTab);

            xDoc.SelectSingleNode("//DATABASE/TABLE[@Name='PageTab']/DATA/containerOffsets0").Attributes["Value"].Value = containerOffsetPrevVal.ToString();

            int containerTemp = 0;
            XmlNodeList xDataRowGroup = xDoc.SelectNodes("//DATABASE/TABLE[@Name='ContTab']");

            // The loop starts at 1 because the block of container i−1 determines where container i
            // begins.
            for (int containerIndex = 1; containerIndex < xDataRowGroup.Count; containerIndex++)
            {
                int nofSymbols = int.Parse(xDataRowGroup[containerIndex - 1].SelectSingleNode("DATA/nofSymbols").Attributes["Value"].Value);
                double symLinePadding = 0;
                if (nofSymbols > 1)
                {
                    if (nofSymbols % 2 == 0)
                    {
                        symLinePadding = HALF_WORD_SIZE;
                    }
                }

                // The block size is SIZE_CONTAINER, plus SIZE_SYMBOLS per symbol, nofLines times
                // TableSize.ContTab, nofMeasurands times TableSize.SymTab, and the half unit. E.g.
                // 2 symbols, no lines and no measurands: 3.5 + 9 + 0.5 = 13.
                containerTemp = containerOffsetPrevVal + Convert.ToInt32(SIZE_CONTAINER +
                           (nofSymbols * SIZE_SYMBOLS) +
                           (int.Parse(xDataRowGroup[containerIndex - 1].SelectSingleNode("DATA/nofLines").Attributes["Value"].Value)
                                  * Convert.ToInt32(TableSize.ContTab)) +
                           (int.Parse(xDataRowGroup[containerIndex - 1].SelectSingleNode("DATA/nofMeasurands").Attributes["Value"].Value)
                                  * Convert.ToInt32(TableSize.SymTab)) +
                           symLinePadding);
                xDoc.SelectSingleNode("//DATABASE/TABLE[@Name='PageTab']/DATA/containerOffsets" + containerIndex.ToString()).Attributes["Value"].Value = containerTemp.ToString();

                containerOffsetPrevVal = containerTemp;
            }

            // The last container's block is sized separately by GetAttrGroupTableOffset, which
            // yields the start of the attribute-group table.
            attrGrpTableOffset = GetAttrGroupTableOffset(ref xDataRowGroup, containerOffsetPrevVal);
            charCodeTableOffset = GetCharCodeTableOffset(ref xDoc, attrGrpTableOffset);
            scaleFactorStrTableOffset = GetScaleFactorTableOffset(ref xDoc, TABLE_STATETOCHARCODE, Convert.ToInt32(TableSize.StateToCharCodeTab), charCodeTableOffset);

            // This call also appends the scale-factor padding Dummies, so it must run only once
            // per document; its result is the padded table size, added to the scale-factor offset.
            stringsTableOffset = GetScaleFactorTableSizeAndInsertPadding(ref xDoc, TABLE_SCALEFACTOR, 8) + scaleFactorStrTableOffset;

            // Only the listed header fields are set. The counts are taken after padding Dummies
            // were placed inside existing rows, so they are still real row counts. An offset is
            // written as 0 when its table has no rows.
            foreach (XmlNode node in xDoc.SelectSingleNode("//DATABASE/TABLE[@Name='" + tableName + "']/DATA").ChildNodes)
            {
                switch (node.Name.ToLower())
                {
                    case "sldfileversion":
                        node.Attributes["Value"].Value = "1";
                        break;

                    case "nofcharcodes":
                        node.Attributes["Value"].Value = GetChildNodesCount(ref xDoc, TABLE_STATETOCHARCODE).ToString();
                        break;

                    case "nofattributes":
                        node.Attributes["Value"].Value = GetChildNodesCount(ref xDoc, TABLE_ATTRIBUTEGROUPS).ToString();
                        break;

                    case "attrgroupstableoffset":
                        if (GetChildNodesCount(ref xDoc, TABLE_ATTRIBUTEGROUPS) > 0)
                        {
                            node.Attributes["Value"].Value = attrGrpTableOffset.ToString();
                        }
                        else
                        {
                            node.Attributes["Value"].Value = "0";
                        }

                        break;

                    case "nofsldstrings":
                        node.Attributes["Value"].Value = GetChildNodesCount(ref xDoc, TABLE_STRINGS).ToString();
                        break;

                    case "charcodestableoffset":
                        if (GetChildNodesCount(ref xDoc, TABLE_STATETOCHARCODE) > 0)
                        {
                            node.Attributes["Value"].Value = charCodeTableOffset.ToString();
                        }
                        else
                        {
                            node.Attributes["Value"].Value = "0";
                        }

                        break;

                    case "scalefactorstrtableoffset":
                        if (GetChildNodesCount(ref xDoc, TABLE_SCALEFACTOR) > 0)
                        {
                            node.Attributes["Value"].Value = scaleFactorStrTableOffset.ToString();
                        }
                        else
                        {
                            node.Attributes["Value"].Value = "0";
                        }

                        break;

                    case "stringstableoffset":
                        if (GetChildNodesCount(ref xDoc, TABLE_STRINGS) > 0)
                        {
                            node.Attributes["Value"].Value = stringsTableOffset.ToString();
                        }
                        else
                        {
                            node.Attributes["Value"].Value = "0";
                        }

                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Adds 1.5 units per attribute group, plus a half unit when the count is odd for the
        /// 2-byte pad: 3 groups → 3 + 1.5 + 0.5 = 5, 2 groups → 3. Both branches give whole
        /// numbers, so Convert.ToInt32 does not round.
        /// </summary>
        private static int GetCharCodeTableOffset(ref XmlDocument xDoc, int attrTabOffset)
        {
            int attrGrpTabCount = GetChildNodesCount(ref xDoc, TABLE_ATTRIBUTEGROUPS);
            return attrGrpTabCount % 2 != 0 ? Convert.ToInt32(attrTabOffset + ((attrGrpTabCount) + (attrGrpTabCount * HALF_WORD_SIZE) + HALF_WORD_SIZE)) : Convert.ToInt32(attrTabOffset + ((attrGrpTabCount) + (attrGrpTabCount * HALF_WORD_SIZE)));
        }

        /// <summary>
        /// Returns the start of the attribute-group table: intialOffset plus the size of the last
        /// ContTab's block, computed the same way as the per-container step in
        /// CalculatePageTabValues. containers must hold at least one table.
        /// </summary>
        private static int GetAttrGroupTableOffset(ref XmlNodeList containers, int intialOffset)
        {
            int nofSymbols = int.Parse(containers[containers.Count - 1].SelectSingleNode("DATA/nofSymbols").Attributes["Value"].Value);
            double symLinePadding = 0;
            if (nofSymbols > 1)
            {
                if (nofSymbols % 2 == 0)
                {
                    symLinePadding = HALF_WORD_SIZE;
                }
            }

            return intialOffset + Convert.ToInt32(
                       SIZE_CONTAINER + (nofSymbols * SIZE_SYMBOLS) +
                       (int.Parse(containers[containers.Count - 1].SelectSingleNode("DATA/nofLines").Attributes["Value"].Value)
                              * Convert.ToInt32(TableSize.ContTab)) + (int.Parse(containers[containers.Count - 1].SelectSingleNode("DATA/nofMeasurands").Attributes["Value"].Value)
                                     * Convert.ToInt32(TableSize.SymTab)) + symLinePadding);
        }

        /// <summary>
        /// Adds the size of tableName's rows counted in pairs, with an odd row rounded up to a full
        /// pair: 3 rows with tableSize s → 2s, and 4 rows → 2s.
        /// </summary>
        private static int GetScaleFactorTableOffset(ref XmlDocument xDoc, string tableName, int tableSize, int prevTableOffset)
        {
            int attrGrpTabCount = xDoc.SelectNodes("//DATABASE/TABLE[@Name='" + tableName + "']/DATA").Count;
            return attrGrpTabCount % 2 != 0 ? (((attrGrpTabCount + 1) / 2) * tableSize) + prevTableOffset : ((attrGrpTabCount / 2) * tableSize) + prevTableOffset;
        }

        #endregion XML To Binary House
    }
}
