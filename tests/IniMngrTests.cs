/*
 * Checks IniReader on its own and the IniDataAccess singleton, which holds INI files under keys
 * such as SAMPLE and GREENCONFIG. It also checks MISConstants, which loads constants from the
 * database reached through the INI chain. Every test builds on the files that TestFiles.Green
 * writes, and several write temporary files or settings into the shared singletons. Those tests
 * restore the values in finally blocks, so later tests still see the main GreenConfig.ini and
 * CNCSmartWB.
 */
using System.IO;
using System.Linq;
using NorlaRex.Utilities.Extended;
using NorlaRex.Utilities.IniMngr;
using NorlaRex.Utilities.InterfaceDef;
using Xunit;

namespace Tests
{
    public class IniMngrTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test; Green's own
        /// flag limits the file writing to once per process.
        /// </summary>
        public IniMngrTests()
        {
            TestFiles.Green();
        }

        private static string WriteIni()
        {
            string path = Path.GetFullPath("Sample.ini");
            // The sample holds cases to check: a quoted value, a blank line, a key repeated within
            // a section, a value containing '=', and section S1 appearing twice.
            File.WriteAllText(path, "[S1]\na=\"quoted value\"\n\n[S2]\nb=1\nb=2\nx=y=z\n[S1]\nc=3\n");
            return path;
        }

        [Fact]
        public void IniReaderReadsSectionsKeysAndQuotedValues()
        {
            var reader = new IniReader(WriteIni());
            // The section order is not relied upon, so the list is sorted before comparing.
            Assert.Equal(new[] { "S1", "S2" }, reader.GetSectionList().OrderBy(s => s));
            // When a key repeats, its last value is kept.
            Assert.Equal("2", reader.GetValue("S2", "b"));
            Assert.Equal("y=z", reader.GetValue("S2", "x"));
            // a section read twice keeps only its last keys
            Assert.Equal(new[] { "c" }, reader.GetKeyList("S1"));
            // A missing key or section yields the text NOVALUE instead of an exception, whereas
            // GetKeyList on a missing section throws with the section name in the message.
            Assert.Equal("NOVALUE", reader.GetValue("S1", "a"));
            Assert.Equal("NOVALUE", reader.GetValue("S3", "a"));
            Assert.Contains("section : S3", Assert.ThrowsAny<System.Exception>(() => reader.GetKeyList("S3")).Message);
            Assert.Throws<IniDataException>(() => new IniReader().GetValue("S1", "c"));

            File.WriteAllText("Strict.ini", "[R]\nk=\"v\"\n\nnote\n");
            // RefreshData reloads the same reader from another file. In this file the quotes
            // around the value are kept, as the assertion shows.
            reader.RefreshData("Strict.ini");
            Assert.Equal("\"v\"", reader.GetValue("R", "k"));
        }

        [Fact]
        public void IniDataAccessReadsFilesUnderAKey()
        {
            IniDataAccess ini = IniDataAccess.Instance;
            // The file is registered under the key SAMPLE on the shared singleton, where it stays
            // for the later tests in this process.
            ini.RefreshData("SAMPLE", WriteIni());
            string value;
            Assert.True(ini.GetValue("SAMPLE", "S2", "x", out value));
            Assert.Equal("y=z", value);
            Assert.False(ini.GetValue("NOKEY", "S2", "x", out value));
            // On failure the out value carries an error message rather than being left empty.
            Assert.Equal("The file key NOKEY is not in dictionary", value);
            Assert.True(ini.GetValuesToString("SAMPLE", "S2", out value));
            // Each pair of the section is written as key=value followed by an underscore.
            Assert.Equal("b=2_x=y=z_", value);
            Assert.False(ini.GetValuesToString("NOKEY", "S2", out value));
            Assert.Equal("3 and 2", ini.ReplaceString("<[c]> and <[b]>", "SAMPLE"));
            // Without a file key, placeholders are filled from the loaded files, here SAMPLE for c
            // and b and GREENCONFIG for MyKey.
            Assert.Equal("3 2 hello", ini.ReplaceString("<[c]> <[b]> <[MyKey]>"));
            IniReader reader;
            Assert.True(ini.GetIniReader("SAMPLE", out reader));
            Assert.Equal("3", reader.GetValue("S1", "c"));
            Assert.False(ini.GetIniReader("NOKEY", out reader));
        }

        [Fact]
        public void GreenWebIniChainGivesGreenConfigAndCNCSmartWB()
        {
            IniDataAccess ini = IniDataAccess.Instance;
            Assert.Equal(Path.GetFullPath("GreenConfig.ini"), ini.GreenConfig);
            // The ConnectString of [SMART_WINBOOKS] comes back uppercased, with @MISDB replaced by
            // its [MAPPINGS] value.
            Assert.Equal("PROVIDER=MICROSOFT.JET.OLEDB.4.0;DATA SOURCE=MIS.DB", ini.CNCSmartWB);
            string value;
            Assert.True(ini.GetValue("GREENCONFIG", "SMART_WINBOOKS", "MyKey", out value));
            Assert.Equal("hello", value);
        }

        [Fact]
        public void GetValueOfACncSectionPassesThroughMappings()
        {
            string value;
            Assert.True(IniDataAccess.Instance.GetValue("GREENCONFIG", "CNCTEST", "Cnc", out value));
            // Values of a connection section are uppercased and mapped even when the placeholder
            // is lowercase. A value of another section such as [GREEN] keeps its placeholder
            // unexpanded.
            Assert.Equal("DATA SOURCE=MIS.DB;MODE=SHARE", value);
            Assert.True(IniDataAccess.Instance.GetValue("GREENCONFIG", "GREEN", "Title", out value));
            Assert.Equal("<[MyKey]> world", value);
            Assert.Equal("X=MIS.DB", IniDataAccess.Instance.ReplaceMapping("x=@MisDb"));

            string main = IniDataAccess.Instance.GreenConfig;
            File.WriteAllText("NoMappings.ini", "[CNCX]\nCnc=Data Source=@misdb\n");
            // Swapping GREENCONFIG to a file without [MAPPINGS] leaves @MISDB unmapped, though
            // still uppercased. The finally block puts the main file back for the other tests.
            IniDataAccess.Instance.RefreshData("GREENCONFIG", Path.GetFullPath("NoMappings.ini"));
            try
            {
                Assert.True(IniDataAccess.Instance.GetValue("GREENCONFIG", "CNCX", "Cnc", out value));
                Assert.Equal("DATA SOURCE=@MISDB", value);
            }
            finally
            {
                IniDataAccess.Instance.RefreshData("GREENCONFIG", main);
            }
        }

        [Fact]
        public void IniDrivenStrings()
        {
            Assert.Equal("hello !", "<[MyKey]> !".ReplaceWithIni("GREENCONFIG"));
            Assert.Equal("<[MyKey]> world", "<[GCINI]>GREEN,Title".Transforme_Cnc_Ini());
            // A key given without a section is found here in [SMART_WINBOOKS].
            Assert.Equal("hello", "<[GCINI]>MyKey".Transforme_Cnc_Ini());
            Assert.Equal("plain", "plain".Transforme_Cnc_Ini());
            // FK resolves to a <[GCINI]> reference to FK2, which is resolved in turn to F0049.
            Assert.Equal("F0049", "FK".Transforme_Mapping());
        }

        [Fact]
        public void MisConstantsForADossier()
        {
            MISConstants constants = MISConstants.Inst;
            Assert.True(constants.Init(IniDataAccess.Instance.CNCSmartWB));
            // A row for the dossier takes precedence over the general row. Without a dossier only
            // the general rows count, so PAYS is not found.
            Assert.Equal("6", constants.GetValue("TVA", "D1"));
            Assert.Equal("21", constants.GetValue("TVA"));
            Assert.Equal("key not found", constants.GetValue("PAYS"));
            Assert.Equal("6% BE", constants.ReplaceConstant("<[TVA]>% <[PAYS]>", "D1"));
            // An unknown placeholder is left in the text as it was.
            Assert.Equal("21% <[PAYS]>", constants.ReplaceConstant("<[TVA]>% <[PAYS]>"));
            Assert.False(constants.Init("Data Source=NoSuch.db"));
        }

        [Fact]
        public void TransformeMisConstantReadsTheTableOfCNCSmartWB()
        {
            // Init fails here, yet the placeholder is still filled, so Transforme_Mis_Constant
            // works from IniDataAccess.CNCSmartWB. The second part points that setting at a
            // missing database and then restores it.
            MISConstants.Inst.Init("Data Source=NoSuch.db");
            Assert.Equal("TVA 21%", "TVA <[TVA]>%".Transforme_Mis_Constant());

            string cnc = IniDataAccess.Instance.CNCSmartWB;
            IniDataAccess.Instance.CNCSmartWB = "Data Source=NoSuch.db";
            try
            {
                MISConstants.Inst.Init("Data Source=NoSuch.db");
                Assert.Equal("TVA <[TVA]>%", "TVA <[TVA]>%".Transforme_Mis_Constant());
            }
            finally
            {
                IniDataAccess.Instance.CNCSmartWB = cnc;
            }
        }
    }
}
