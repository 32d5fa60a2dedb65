/*
 * Checks the package's utility converters on input files kept under Data/Utilities in the test
 * output folder, with each test writing its results to a fresh temporary folder. One test builds a
 * language binary file from a text file, a user-text XML and a menu XML, looks strings up by hash,
 * and checks the file's trailing two-byte CRC16 against one computed over the rest. The other two
 * convert a single-line-diagram XML database to binary with a rule file and back again, then
 * compare the tables row by row. The second of these first edits a measurand row to an edge case.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using DRAVEVIO.PCM.COUGAR.Utilities;
using Xunit;

namespace COUGAR.Tests
{
    /// <summary>017: language binary files and the single-line-diagram database in binary and XML.</summary>
    public class UtilitiesTests
    {
        private static string DataFile(string name)
        {
            // Resolved from the test's base directory, so the data files must be copied next to
            // the test assembly.
            return Path.Combine(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), "Utilities"), name);
        }

        private static string TempDir()
        {
            // A GUID in the name gives each call its own empty folder, so outputs from different
            // tests never collide.
            string dir = Path.Combine(Path.GetTempPath(), "cougar-util-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void LanguageBinaryFileFindsItsStringsByHashAndEndsWithItsCrc()
        {
            string bin = Path.Combine(TempDir(), "english.bin");
            Hashtable menuHashes = new Hashtable();
            // MenuHashCodeList is static and so shared by every converter in the process; it gets
            // its single entry, key "1002" with value "2", before the file is built.
            menuHashes.Add("1002", "2");
            LanguageBinaryConverter.MenuHashCodeList = menuHashes;
            LanguageBinaryConverter converter = new LanguageBinaryConverter();

            converter.CreateLanguageBinaryFile(DataFile("english.txt"), bin, DataFile("usertext.xml"), DataFile("menu.xml"));

            // A user text in the file's language (English: the second text of each key), and a menu text.
            Assert.Equal("Circuit breaker", converter.GetStringFromStringHash(bin, "2864434397", DataFile("menu.xml")));
            // Hash "2" resolves to a menu text, including the non-ASCII degree sign.
            Assert.Equal("Temperature °C", converter.GetStringFromStringHash(bin, "2", DataFile("menu.xml")));
            // Hash "1001" has no string; Assert.Throws requires exactly Exception, not a subclass.
            Assert.Throws<Exception>(delegate { converter.GetStringFromStringHash(bin, "1001", DataFile("menu.xml")); });

            // The file's last two bytes are its CRC: CRC16 recomputed over every byte before them
            // must give the same two bytes in the same order.
            byte[] file = File.ReadAllBytes(bin);
            byte[] body = new byte[file.Length - 2];
            Array.Copy(file, body, body.Length);
            byte[] crc = new CRC16().ComputeChecksumBytes(body);
            Assert.Equal(new byte[] { file[file.Length - 2], file[file.Length - 1] }, crc);
            // Checks CRC16 itself on the conventional check input "123456789", independently of
            // the file.
            Assert.Equal(0xBB3D, new CRC16().ComputeChecksum(System.Text.Encoding.ASCII.GetBytes("123456789")));
        }

        /// <summary>Each data row of the database as "table: column=value ...", in document order.</summary>
        private static List<string> Rows(XmlDocument doc, string table)
        {
            List<string> rows = new List<string>();
            // Selects the DATA rows of the named TABLE under DATABASE, in document order.
            foreach (XmlNode data in doc.SelectNodes("//DATABASE/TABLE[@Name='" + table + "']/DATA"))
            {
                string row = table + ":";
                // Dummy columns are left out, so rows compare only on their named values.
                foreach (XmlNode col in data.ChildNodes)
                    if (col.Name != "Dummy")
                        row += " " + col.Name + "=" + col.Attributes["Value"].Value;
                rows.Add(row);
            }
            return rows;
        }

        [Fact]
        public void SldDatabaseConvertedToBinaryAndBackKeepsItsValues()
        {
            string dir = TempDir();
            string sld = Path.Combine(dir, "sld.xml");
            // The source is copied into the temp folder, which is also where both conversions'
            // outputs are read from.
            File.Copy(DataFile("sld.xml"), sld);
            string bin = Path.Combine(dir, "page.bin");
            BinaryConverter converter = new BinaryConverter();

            converter.ConvertXmlToBinary(sld, DataFile("sld_rule.xml"), bin);
            // Together the two conversions leave sld_inter.xml and page.xml in that folder.
            converter.ConvertBinaryToXml(bin, DataFile("sld_rule.xml"));

            XmlDocument original = new XmlDocument();
            original.Load(DataFile("sld.xml"));
            XmlDocument written = new XmlDocument();
            written.Load(Path.Combine(dir, "sld_inter.xml"));
            XmlDocument back = new XmlDocument();
            back.Load(Path.Combine(dir, "page.xml"));

            // The page header as the writer computed it (counts, offsets), the other tables as given.
            Assert.Equal(Rows(written, "PageTab"), Rows(back, "PageTab"));
            // The header read back counts three attributes for this database.
            Assert.Contains("nofAttributes=3", Rows(back, "PageTab")[0]);
            // Every other table must come back from the round trip exactly as in the source XML.
            foreach (string table in new string[] { "ContTab", "SymTab", "SymLineTab", "MeasurandTab", "AttrGrpTab", "StateToCharCodeTab", "ScaleFactorStrTab", "SldStringTab" })
                Assert.Equal(Rows(original, table), Rows(back, table));

            byte[] file = File.ReadAllBytes(bin);
            // The binary ends with this fixed 32-bit value, read in the machine's byte order.
            Assert.Equal(0xA55A5AA5u, BitConverter.ToUInt32(file, file.Length - 4));
        }

        [Fact]
        public void SldMeasurandWithoutAttributeGroupAndWithAReferenceOf200KeepsItsValues()
        {
            string dir = TempDir();
            string sld = Path.Combine(dir, "sld.xml");
            XmlDocument page = new XmlDocument();
            page.Load(DataFile("sld.xml"));
            // Only the first measurand row is edited: attributeIndex 0 for no attribute group, and
            // measRef 200.
            XmlNode measurand = page.SelectSingleNode("//DATABASE/TABLE[@Name='MeasurandTab']/DATA");
            measurand.SelectSingleNode("attributeIndex").Attributes["Value"].Value = "0";
            measurand.SelectSingleNode("measRef").Attributes["Value"].Value = "200";
            // Saved into the temp folder, so the converter reads the edited copy.
            page.Save(sld);
            string bin = Path.Combine(dir, "page.bin");
            BinaryConverter converter = new BinaryConverter();

            converter.ConvertXmlToBinary(sld, DataFile("sld_rule.xml"), bin);
            converter.ConvertBinaryToXml(bin, DataFile("sld_rule.xml"));

            XmlDocument back = new XmlDocument();
            back.Load(Path.Combine(dir, "page.xml"));
            // Compared with the edited document rather than the data file, so the edited values
            // must survive the round trip.
            Assert.Equal(Rows(page, "MeasurandTab"), Rows(back, "MeasurandTab"));
        }
    }
}
