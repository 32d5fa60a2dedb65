/*
 * Builds a binary language file from a standard text file plus user-text and menu XML, and reads
 * single strings back out of such a file by key. CreateLanguageBinaryFile writes a header from the
 * menu XML when it meets the version marker line, then a font byte and a string count at their
 * marker lines. It follows with an index of 8-byte entries (4-byte key, 4-byte absolute offset)
 * and the length-prefixed string bodies in the same order, and CreateCRC16 then appends a checksum
 * over everything before it. Multi-byte numbers are byte-swapped before BinaryWriter writes them,
 * so they land big-endian, and the read path swaps them back. GetStringFromStringHash recomputes
 * the header size from the same menu XML, scans the index for the key and jumps to the stored
 * offset. The static MenuHashCodeList decides which standard-file lines are included and is set
 * before a file is built.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Xml;

namespace DRAVEVIO.PCM.COUGAR.Utilities
{
    public class LanguageBinaryConverter
    {

        /// <summary>
        /// These are instance fields shared by CreateLanguageBinaryFile and CreateCRC16, which
        /// reassigns fs and binReader, so one instance should not run both calls at once.
        /// </summary>
        private FileStream fs = null;
        private BinaryWriter binWriter = null;
        private BinaryReader binReader = null;
        /// <summary>
        /// This map is static, so every converter shares it until MenuHashCodeList replaces it.
        /// Keys are the hash-code text before " 20 " on a standard-file line. An entry is used only
        /// when its value's text equals that line's 1-based position among quote-containing lines.
        /// </summary>
        private static Hashtable _menuHashCodeList = new Hashtable();


        /// <summary>
        /// Writes the file in four passes that must stay in step: index entries for selected
        /// standard lines, index entries for XML instance keys, then bodies for the same lines and
        /// keys in the same order, so each stored offset points at its own body. Any failure is
        /// rethrown as a plain Exception carrying the original exception text.
        /// </summary>
        public void CreateLanguageBinaryFile(string stdFilePath, string binFilePath, string userTextpath, string menuPath)
        {
            fs = new FileStream(binFilePath, FileMode.Create, FileAccess.ReadWrite);
            binWriter = new BinaryWriter(fs, Encoding.UTF8);

            StreamReader stdReader = File.OpenText(stdFilePath);
            string stdLine = string.Empty;
            string str1 = string.Empty;

            string DateTimeStr = string.Empty;
            string CustBlock = string.Empty;
            int SizeCustBlock = 0;
            string VerStr = string.Empty;
            string stdHashCode = string.Empty;
            string FontId = string.Empty;
            string binNumOfStrings = string.Empty;
            // A quote marks the lines that carry text, and that text ends just before the first #"
            // pair.
            string NA = @"#""";
            string sign = @"""";
            int count = 0;
            int binCount = 0;
            int count3 = 0;
            string stringHash = string.Empty;
            string userText = string.Empty;
            string line = null;
            uint signalHashCode = 0;
            uint stringHashValueFromInstanceData = 0;
            int binaryLen = 0;
            // This value is written as the language count in the header and stays 1.
            int lineCount = 1;
            int languageIndex = 0;
            byte[] binByteStr = null;                      
            UTF8Encoding encodeToBytes = new UTF8Encoding();


            try
            {
                //read xml                
                //get values from header
                string xmlPath = userTextpath; 
                XmlDocument xmlHeaderReader = new XmlDocument();
                // With no resolver, external entities and DTDs referenced by the XML are not
                // fetched.
                xmlHeaderReader.XmlResolver = null;
                xmlHeaderReader.Load(menuPath);

                // Header values are optional in the writer; a missing node leaves the empty
                // default, which then adds nothing to the header or to the offset sum.
                XmlNode sNode = xmlHeaderReader.SelectSingleNode("//MENU/TABLE[@name='Header']/Header/VerStr");
                if (sNode != null)
                    VerStr = sNode.Attributes["value"].Value;
                        

                sNode = xmlHeaderReader.SelectSingleNode("//MENU/TABLE[@name='Header']/Header/DateTime");
                // The terminating NUL is part of the string, so it is written to the file and its
                // length counts in the offset sum.
                if (sNode != null)
                    DateTimeStr = sNode.Attributes["value"].Value + "\0";

                sNode = xmlHeaderReader.SelectSingleNode("//MENU/TABLE[@name='Header']/Header/SizeCustBlock");
                if (sNode != null)
                    SizeCustBlock = int.Parse(sNode.Attributes["value"].Value);

                sNode = xmlHeaderReader.SelectSingleNode("//MENU/TABLE[@name='Header']/Header/CustBlock");
                if (sNode != null)
                    CustBlock = sNode.Attributes["value"].Value;


                XmlDocument xmlReader = new XmlDocument();
                xmlReader.XmlResolver = null;
                xmlReader.Load(xmlPath);

                XmlNodeList xmlLangList = xmlReader.SelectNodes("//UserText/TypeData/Key");
                // If the first TypeData key has more than one child and the standard file's name
                // after the last backslash contains ENGLISH in any case, instance text comes from
                // the second child of each key instead of the first.
                if (xmlLangList.Item(0).ChildNodes.Count > 1 && stdFilePath.Substring(stdFilePath.LastIndexOf("\\") + 1).ToUpper().Contains("ENGLISH"))
                    languageIndex = 1;

                // Counts instance keys that carry a StringHash attribute; each such key later gets
                // one index entry and one body.
                foreach (XmlNode node in xmlReader.SelectNodes("//UserText/InstanceData/Key"))
                {

                    foreach (XmlAttribute attr in node.Attributes)
                    {
                        if (attr.Name.Equals("StringHash"))
                            count++;
                    } // attribute loop

                }

                while ((line = stdReader.ReadLine()) != null)
                {
                        // The header block is VerStr plus NUL, DateTime plus NUL, the 2-byte
                        // custom block size, the custom block text and the 2-byte language count,
                        // with strings written one byte per char.
                        if (line.ToLower().Contains("<meditor version>")) {
                            //read header , the file starts with Header String.
                            VerStr += "\0";
                            // The version length is kept for the later offset sum.
                            binaryLen = VerStr.Length;
                            WriteStringData(ref binWriter, VerStr);

                            WriteStringData(ref binWriter, DateTimeStr);

                            //write SizeCustBlock to file.
                            binWriter.Write(Convert.ToUInt16(BinaryConverter.Short_little_To_BigEndian(SizeCustBlock)));
                            WriteStringData(ref binWriter, CustBlock);                            

                            //write number of languages.
                            binWriter.Write(Convert.ToUInt16(Short_little_To_BigEndian(lineCount)));

                        }

                        // The font id is the text after the last tab, written as a single byte;
                        // values above 255 make Convert.ToByte throw.
                        if (line.ToLower().Contains("<font id>"))
                        {
                            FontId = line;
                            FontId = FontId.Substring(line.LastIndexOf("\t") + 1);
                            binWriter.Write(Convert.ToByte(int.Parse(FontId)));

                        }

                        if (line.ToLower().Contains("<number of strings>"))
                        {

                            binNumOfStrings = line;

                            binNumOfStrings = binNumOfStrings.Substring(line.LastIndexOf("\t") + 1);

                            // The count written here equals the number of index entries only if
                            // each map entry matches exactly one standard line.
                            binCount = _menuHashCodeList.Count + count;
                            binWriter.Write(Convert.ToUInt16(Short_little_To_BigEndian(binCount)));
                            // This is the offset of the first string body: the header bytes, plus
                            // 5 for the language count, the font byte and this count, plus 8 per
                            // index entry. For example, a version length of 3, a date length of
                            // 20, a custom block length of 4 and 10 strings give 3 + 20 + 2 + 4 +
                            // 5 + 80 = 114.
                            signalHashCode = Convert.ToUInt32(binaryLen + DateTimeStr.Length + 2 + CustBlock.Length + 5 + binCount * 8);
                        }

                        if (line.Contains(sign))
                        {
                            count3++;

                            stdLine = line;
                            // The hash code is everything before the first " 20 "; a quote line
                            // without it makes IndexOf return -1 and Substring throw.
                            stdHashCode = stdLine.Substring(0, stdLine.IndexOf(" 20 ")).Trim();
                            // Takes the text from just after the first quote up to the #" pair,
                            // then the next line drops the last char, the closing quote. For
                            // example, 123 20 "Hi"#" gives hash 123 and text Hi.
                            stdLine = stdLine.Substring(stdLine.IndexOf(sign) + 1, stdLine.IndexOf(NA) - stdLine.IndexOf(sign) - (NA.Length - 1)).Trim();
                            stdLine = stdLine.Substring(0, stdLine.Length - 1);

                            // Only lines whose map value equals their running position are
                            // indexed, so a hash code on several lines is taken once.
                            if (_menuHashCodeList.ContainsKey(stdHashCode) && (_menuHashCodeList[stdHashCode]).ToString() == count3.ToString())
                            {
                                // The key written is the map value, which here equals count3, not
                                // the hash-code text.
                                stringHashValueFromInstanceData = Convert.ToUInt32(Int32.Parse(_menuHashCodeList[stdHashCode].ToString()));

                                binWriter.Write(Convert.ToUInt32(Int_little_To_BigEndian(stringHashValueFromInstanceData)));
                                binWriter.Write(Convert.ToUInt32(Int_little_To_BigEndian(signalHashCode)));
                                binByteStr = encodeToBytes.GetBytes(stdLine);
                                // Advances by the UTF-8 byte length plus the 2-byte length prefix
                                // that precedes each body.
                                signalHashCode += Convert.ToUInt32(binByteStr.Length + 2);
                            }
                        }

                    }

                    //iterate through the entire xml file for instance data stringhashs.

                    count3 = 0;
                    // count3 was reset just above so that the later standard-file pass counts
                    // positions from 1 again; this XML loop does not use it.
                    foreach (XmlNode node in xmlReader.SelectNodes("//UserText/InstanceData/Key"))
                    {
                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            if (attr.Name.Equals("StringHash"))
                            {
                                stringHash = node.Attributes["StringHash"].Value;
                                // The text comes from the child chosen by languageIndex.
                                userText = node.ChildNodes[languageIndex].InnerText;

                                // The StringHash value must parse as an unsigned 32-bit number, or
                                // uint.Parse throws.
                                binWriter.Write(Convert.ToUInt32(Int_little_To_BigEndian(uint.Parse(stringHash))));
                                binWriter.Write(Convert.ToUInt32(Int_little_To_BigEndian(signalHashCode)));
                                binByteStr = encodeToBytes.GetBytes(userText);
                                signalHashCode += Convert.ToUInt32(binByteStr.Length + 2);
                            }
                        }
                    }

                    // The second pass over the standard file writes bodies using the same line
                    // selection as the index pass, so the bodies appear in index order.
                    stdReader.BaseStream.Seek(0, SeekOrigin.Begin);

                    while ((line = stdReader.ReadLine()) != null) {
                        if (line.Contains(sign))  {
                            count3++;

                            str1 = line;
                            stdHashCode = str1.Substring(0, str1.IndexOf(" 20 ")).Trim();
                            str1 = str1.Substring(str1.IndexOf(sign) + 1, str1.IndexOf(NA) - str1.IndexOf(sign) - (NA.Length - 1)).Trim();
                            str1 = str1.Substring(0, str1.Length - 1);

                            if (_menuHashCodeList.ContainsKey(stdHashCode) && (_menuHashCodeList[stdHashCode]).ToString() == count3.ToString())
                            {
                                binByteStr = encodeToBytes.GetBytes(str1);

                                // The UTF-8 byte length is never below the char count, so it is
                                // larger exactly when the text has non-ASCII chars. In that case
                                // the encoded bytes are written, otherwise the chars one byte
                                // each, and either way the body size matches the offset advance in
                                // the index pass.
                                if (binByteStr.Length > str1.Length)
                                {
                                    // The length prefix is 2 bytes, so only the low 16 bits of a
                                    // longer length are kept.
                                    binWriter.Write(Convert.ToUInt16(Short_little_To_BigEndian(binByteStr.Length)));
                                    WriteByteArrayData(ref binWriter, binByteStr);
                                }
                                else
                                {
                                    binWriter.Write(Convert.ToUInt16(Short_little_To_BigEndian(str1.Length)));
                                    WriteStringData(ref binWriter, str1);
                                }
                            }
                        }
                    }

                    //iterate through the entire xml file for instance data stringhashs.
                    count3 = 0;
                    foreach (XmlNode node in xmlReader.SelectNodes("//UserText/InstanceData/Key"))
                    {
                        foreach (XmlAttribute attr in node.Attributes)
                        {
                            if (attr.Name.Equals("StringHash"))
                            {

                                userText = node.ChildNodes[languageIndex].InnerText;
                                binByteStr = encodeToBytes.GetBytes(userText);

                                // This is the same choice as for standard lines: a byte-count
                                // prefix and UTF-8 bytes when any char is non-ASCII.
                                if (binByteStr.Length > userText.Length)
                                {                                    
                                    binWriter.Write(Convert.ToUInt16(Short_little_To_BigEndian(binByteStr.Length)));
                                    WriteByteArrayData(ref binWriter, binByteStr);
                                }
                                else
                                {
                                    binWriter.Write(Convert.ToUInt16(Short_little_To_BigEndian(userText.Length)));
                                    WriteStringData(ref binWriter, userText);
                                }
                            }
                        }
                    }

                    // Everything is closed before CreateCRC16 reopens the file, so all written
                    // bytes are flushed and covered by the checksum.
                    binWriter.Close();
                    stdReader.Close();
                    fs.Close();
                    CreateCRC16(binFilePath);
                
            }
            catch (Exception ex)
            {
                // The original exception is rewrapped as a base Exception whose message is its
                // full text, including the stack trace; callers lose the original type.
                throw new Exception(ex.ToString());
            }
            finally
            {
                // Closing again after a successful run is harmless, and on failure this releases
                // the partly written file.
                if (binWriter != null)
                    binWriter.Close();
                if (stdReader != null)
                    stdReader.Close();
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Reads the whole file into memory, computes the checksum with CRC16 and appends its bytes
        /// at the end. Running it twice on one file would include the first checksum in the second.
        /// </summary>
        private void CreateCRC16(string filePath)
        {
            try
            {
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                binReader = new BinaryReader(fs);
                byte[] dataBytes = new byte[fs.Length];
                binReader.Read(dataBytes, 0, (int)(fs.Length));

                CRC16 crc16 = new CRC16();
                byte[] checkSumBytes = crc16.ComputeChecksumBytes(dataBytes);
                binReader.Close();
                fs.Close();

                fs = new FileStream(filePath, FileMode.Append, FileAccess.Write);
                // This local writer hides the field of the same name.
                BinaryWriter binWriter = new BinaryWriter(fs, Encoding.UTF8);
                binWriter.Write(checkSumBytes);
                binWriter.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            finally
            {
                if (fs != null)
                    fs.Close();

                if (binReader != null)
                    binReader.Close();

                if (binWriter != null)
                    binWriter.Close();
            }
        }

        /// <summary>
        /// Returns the text stored for a key by reading header sizes from menuPath, scanning the
        /// index and following the stored offset. The menu XML must give the same header values
        /// used to build the file, or the computed position is wrong. A missing key, a missing
        /// VerStr node or an I/O error surfaces as a plain Exception.
        /// </summary>
        public string GetStringFromStringHash(string binFilePath, string stringhash, string menuPath)
        {
            UInt32 backupHashCode = 0;
            int backUpBinStrLen = 0;
            long newLen = 0;
            bool flag = false;
            string text = string.Empty;


            string VerStr = string.Empty;
            string DateTimeStr = string.Empty;
            string CustBlock = string.Empty;
            int CustBlockLen = 0;
            int HeaderLen = 0;
            FileStream localStream = null;
            BinaryReader localReader = null;
            try
            {
                XmlDocument xmlHeaderReader = new XmlDocument();
                xmlHeaderReader.XmlResolver = null;
                xmlHeaderReader.Load(menuPath);

                XmlNode sNode = xmlHeaderReader.SelectSingleNode("//MENU/TABLE[@name='Header']/Header/VerStr");
                // Unlike the writer, this method requires VerStr, and a missing node throws.
                VerStr = sNode.Attributes["value"].Value;
                VerStr += "\0";
                HeaderLen = VerStr.Length;

                sNode = xmlHeaderReader.SelectSingleNode("//MENU/TABLE[@name='Header']/Header/DateTime");
                if (sNode != null)
                    DateTimeStr = sNode.Attributes["value"].Value + "\0";


                sNode = xmlHeaderReader.SelectSingleNode("//MENU/TABLE[@name='Header']/Header/SizeCustBlock");
                if (sNode != null)
                    CustBlockLen = int.Parse(sNode.Attributes["value"].Value);

                sNode = xmlHeaderReader.SelectSingleNode("//MENU/TABLE[@name='Header']/Header/CustBlock");
                if (sNode != null)
                    CustBlock = sNode.Attributes["value"].Value;

                // The constants 3 and 2 make up the 5 bytes for the custom block size, language
                // count and font id, giving the position of the string count. For example, lengths
                // of 3, 20 and 4 put it at byte 3 + 3 + 20 + 2 + 4 = 32.
                newLen = HeaderLen + 3 + DateTimeStr.Length + 2 + CustBlock.Length;

                localStream = new FileStream(binFilePath, FileMode.Open, FileAccess.Read);
                localReader = new BinaryReader(localStream, Encoding.UTF8);
                localReader.BaseStream.Seek(0, SeekOrigin.Begin);
                localReader.BaseStream.Position = newLen;

                // The count is swapped back to host order, and the stream then sits at the first
                // 8-byte index entry.
                int numStrings = BigEndian_little_To_Short(localReader.ReadUInt16());
                newLen = newLen + 2;

                for (int i = 0; i < numStrings; i++)
                {
                    backupHashCode = BigEndian_little_To_UInt(localReader.ReadUInt32());
                    // Keys are compared as decimal text, so the argument must have no leading
                    // zeros or sign to match.
                    if (backupHashCode.ToString() == stringhash)
                    {
                        // The offset is absolute from the file start; an entry that does not match
                        // skips its 4 offset bytes to reach the next key.
                        backUpBinStrLen = BigEndian_little_To_Int(localReader.ReadUInt32());
                        flag = true;
                        break;
                    }
                    else
                        localReader.BaseStream.Position = localReader.BaseStream.Position + 4;

                }

                // After a match, the 2-byte length at the offset is read and that many bytes are
                // decoded as UTF-8. No match throws, and the catch below wraps that again.
                if (flag)
                {
                    newLen = backUpBinStrLen;
                    localReader.BaseStream.Position = newLen;
                    int binLen = BigEndian_little_To_Short(localReader.ReadUInt16());
                    text = ReadStringData(ref localReader, binLen);
                }
                else
                    throw new Exception("The string is not present in the language.bin file");

                localReader.Close();
                localStream.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            finally
            {
                if (localReader != null)
                    localReader.Close();
                if (localStream != null)
                    localStream.Close();
            }
            return text;
        }

        /// <summary>
        /// Each char is cast to byte, keeping only its low 8 bits, so one char always makes one
        /// byte and the string's Length equals the bytes written.
        /// </summary>
        private void WriteStringData(ref BinaryWriter binWriter, string str)
        {
            for (int i = 0; i < str.Length; i++)
                binWriter.Write((byte)str[i]);
        }

        private void WriteByteArrayData(ref BinaryWriter binWriter, byte[] str)
        {
            for (int i = 0; i < str.Length; i++)
                binWriter.Write(str[i]);
        }
        
        /// <summary>
        /// Swaps the two low bytes so that BinaryWriter, which writes little-endian, puts the high
        /// byte first, and bits above 16 are dropped. For example, 0x1234 becomes 0x3412 and is
        /// stored as 12 34.
        /// </summary>
        private static Int32 Short_little_To_BigEndian(Int32 i)
        {
            return ((i >> 8) & 0x00FF) + ((i << 8) & 0xFF00);
        }

        /// <summary>
        /// Reverses all four bytes, so 0x11223344 becomes 0x44332211 and the value is stored
        /// big-endian.
        /// </summary>
        private static UInt32 Int_little_To_BigEndian(UInt32 i)
        {
            return (((i & 0x000000ff) << 24) +
                        ((i & 0x0000ff00) << 8) +
                        ((i & 0x00ff0000) >> 8) +
                        ((i & 0xff000000) >> 24));
        }

        /// <summary>
        /// Reads up to strLen bytes and decodes them as UTF-8; near the end of the stream fewer
        /// bytes may come back.
        /// </summary>
        private string ReadStringData(ref BinaryReader binReader, int strLen)
        {
            return Encoding.UTF8.GetString(binReader.ReadBytes(strLen));
        }

        /// <summary>
        /// This is the same two-byte swap as Short_little_To_BigEndian, and swapping twice restores
        /// the value.
        /// </summary>
        private static int BigEndian_little_To_Short(int i)
        {
            return (((i << 8) & 0xFF00) + ((i >> 8) & 0x00FF));
        }

        /// <summary>
        /// Reverses the four bytes into an int, which is negative when the resulting top byte is
        /// 0x80 or above.
        /// </summary>
        private static int BigEndian_little_To_Int(UInt32 i)
        {
                    return ((((int)i >> 24) & 0x000000ff) +
                            (((int)i & 0x00ff0000) >> 8) +
                            (((int)i & 0x0000ff00) << 8) +
                            (((int)i & 0x000000ff) << 24));
        }

        /// <summary>
        /// The unsigned form of the same four-byte reversal, used here for index keys.
        /// </summary>
        private static UInt32 BigEndian_little_To_UInt(UInt32 i)
        {
            return (((i >> 24) & 0x000000ff) +
                            ((i & 0x00ff0000) >> 8) +
                            ((i & 0x0000ff00) << 8) +
                            ((i & 0x000000ff) << 24));
        }

        #region Getters/Setters

        /// <summary>
        /// Write-only; replacing the map affects every converter instance, and it must be set
        /// before CreateLanguageBinaryFile for its entries to be indexed.
        /// </summary>
        public static Hashtable MenuHashCodeList
        {
            set { _menuHashCodeList = value; }
        }

        #endregion
    }
}
