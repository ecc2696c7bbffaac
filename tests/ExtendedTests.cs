/*
 * Checks the string, path, file, encoding, placeholder, connection-string, SQL and rounding
 * extension methods by asserting their results for fixed inputs in xUnit facts and theories. Most
 * tests are self-contained. One test replaces HttpContext.Current and ConfigurationManager's
 * internal config system for a while, and the INI tests change shared singletons. For that reason
 * parallel test runs are turned off for the whole assembly, so one test cannot see another's
 * temporary values.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using NorlaRex.Utilities.Database;
using NorlaRex.Utilities.Extended;
using NorlaRex.Utilities.InterfaceDef;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ExtendedTests
    {
        [Fact]
        public void PathAndFileNames()
        {
            Assert.Equal("c:\\a\\", "c:\\a\\b.txt".GetDirectory());
            Assert.Equal("b", "c:\\a\\b".GetChildDirectory());
            Assert.Equal("txt", "a.b.txt".ExtractFileExt());
            Assert.Equal("a.b", "a.b.txt".ExtractFileName());
            Assert.Equal("c:\\a\\", "c:\\a".Check_End_Directory());
            Assert.Equal("c:\\a", "c:\\a\\".Check_End_Directory(false));
            // Only the start and the end of the temp name are asserted, so whatever GetTempFile
            // puts between the prefix and the extension is not checked.
            string temp = "".GetTempFile("c:\\tmp", "log", "x");
            Assert.StartsWith("c:\\tmp\\x", temp);
            Assert.EndsWith(".log", temp);
        }

        /// <summary>
        /// The cases show the rules. Empty input gives the filter *.*. A trailing wildcard segment
        /// becomes the filter. A last segment without a wildcard after a backslash is taken as a
        /// directory and gains a backslash. A drive with no backslash gains one. A bare name with
        /// no separator stays as it is.
        /// </summary>
        [Theory]
        [InlineData("", "", "*.*")]
        [InlineData("c:\\dir\\*.txt", "c:\\dir\\", "*.txt")]
        [InlineData("c:\\dir\\", "c:\\dir\\", "*.*")]
        [InlineData("c:\\dir\\sub", "c:\\dir\\sub\\", "*.*")]
        [InlineData("c:*.txt", "c:\\", "*.txt")]
        [InlineData("name", "name", "*.*")]
        public void DecompPathFilterSplitsPathAndFilter(string input, string path, string filter)
        {
            // Both outputs start as null and are passed by ref, so the asserts prove that
            // DecompPathFilter fills each of them.
            string p = null, f = null;
            input.DecompPathFilter(ref p, ref f);
            Assert.Equal(path, p);
            Assert.Equal(filter, f);
        }

        [Fact]
        public void RenameFileNumbersTheTargetWhenItExists()
        {
            // A fresh GUID-named directory keeps numbered files left by earlier runs from shifting
            // the numbers this test expects.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string target = Path.Combine(dir, "target.txt");
            // Trace: i=0 finds no target and renames src0 to target.txt. i=1 and i=2 ask for
            // numbering, find target.txt (then target(1).txt) taken, and write target(1) and
            // target(2). i=3 passes false and replaces target.txt, so v0 is lost and v3 is left.
            for (int i = 0; i < 4; i++)
            {
                string src = Path.Combine(dir, "src" + i + ".tmp");
                File.WriteAllText(src, "v" + i);
                src.RenameFile(target, i < 3);
            }
            Assert.Equal("v1", File.ReadAllText(Path.Combine(dir, "target(1).txt")));
            Assert.Equal("v2", File.ReadAllText(Path.Combine(dir, "target(2).txt")));
            Assert.Equal("v3", File.ReadAllText(target));
        }

        [Fact]
        public void TextCleaningAndTests()
        {
            Assert.Equal("ab", "abc".Left(2));
            Assert.Equal("bc", "abc".Right(2));
            Assert.Equal("", "abc".Left(0));
            Assert.Equal("abc", "[abc]".SuppressExternString("[", "]"));
            // With EFirstLast.First only the leading delimiter is removed; by default both ends
            // are.
            Assert.Equal("abc]", "[abc]".SuppressExternString("[", "]", EFirstLast.First));
            Assert.Equal(new[] { "a", "b", "c" }, "a<>b<>c".SplitMultiToTable("<>"));
            Assert.Equal("a b c", "  a   b  c ".RestrictOneBlank());
            Assert.Equal("a_b_c", " a b c ".ReplaceBlank("_"));
            // Besides stripping accents from both cases, the apostrophe is dropped rather than
            // replaced.
            Assert.Equal("elevea Ecole", "élève'a École".ReplaceAccent());
            // The two flag sets keep different punctuation. The first keeps '@' and '.'. The
            // second keeps only '-'. Both drop '!'.
            Assert.Equal("ab@c.d", "a-b!@c.d".RemoveNoAlphaNumeric(false, true, false));
            Assert.Equal("a-bcd", "a-b!@c.d".RemoveNoAlphaNumeric(true, false, true));
            // The apostrophe is escaped as the numeric entity &#039;, and the ampersand is escaped
            // without double-escaping the entities produced for the other characters.
            Assert.Equal("&lt;a href=&quot;x&quot;&gt;&amp;&#039;", "<a href=\"x\">&'".Replace_Illegal_CarHtml());
            // Spaces and commas count as alphanumeric here, but a hyphen does not.
            Assert.True("ab 12,c".isAlphaNumeric());
            Assert.False("ab-12".isAlphaNumeric());
            Assert.True("12a".isOneLetter());
            Assert.False("12".isOneLetter());
            Assert.True("-12".isInteger());
            Assert.False("1.2".isInteger());
            Assert.True("2024-01-31".IsDate());
            // February 31 is rejected, so IsDate checks that the date exists on the calendar and
            // not only its shape.
            Assert.False("2024-02-31".IsDate());
            Assert.True("jean@example.com".IsMail());
            Assert.False("jean.example.com".IsMail());
            // Growing the array keeps the existing items and leaves the new slot null.
            Assert.Equal(new[] { "a", "b", null }, new[] { "a", "b" }.ReDimPreserve(3));
        }

        /// <summary>
        /// With extractNull true, empty items between, before and after separators are kept. With
        /// false they are removed. An empty input yields no items at all, not one empty string.
        /// </summary>
        [Theory]
        [InlineData("a,,b", true, new[] { "a", "", "b" })]
        [InlineData("a,,b", false, new[] { "a", "b" })]
        [InlineData(",a,", true, new[] { "", "a", "" })]
        [InlineData("a", true, new[] { "a" })]
        [InlineData("", true, new string[0])]
        public void SplitMultiKeepsOrDropsEmptyItems(string input, bool extractNull, string[] expected)
        {
            Assert.Equal(expected, input.SplitMulti(",", extractNull));
        }

        [Fact]
        public void Encodings()
        {
            Assert.Equal("w6l0w6k=", "été".ToBase64());
            Assert.Equal("été", "w6l0w6k=".FromBase64());
            // Each character becomes two lowercase hex digits; HexToString reverses this exactly,
            // newline included.
            Assert.Equal("41620a", "Ab\n".StringToHex());
            Assert.Equal("Ab\n", "41620a".HexToString());
        }

        [Fact]
        public void Placeholders()
        {
            Assert.Equal("NAME", "<[NAME]>".ConstanteName());
            // GetConstanteName also trims blanks around the placeholder, which ConstanteName is
            // not given.
            Assert.Equal("NAME", " <[NAME]> ".GetConstanteName());
            // Both the HTML-escaped form &lt;[Var]&gt; and the raw <[Var]> are replaced.
            Assert.Equal("SELECT 4, 4", "SELECT &lt;[Var]&gt;, <[Var]>".Remplace("Var", "4"));
            // NOWYEAR is padded to four digits, and an offset such as -1 after the name is
            // subtracted from the current year.
            Assert.Equal(DateTime.Now.Year.ToString("0000") + "/" + (DateTime.Now.Year - 1), "<[NOWYEAR]>/<[NOWYEAR-1]>".ReplaceSpecialConstant());
            Assert.Equal(DateTime.Now.ToShortDateString(), "<[NOWDATE]>".ReplaceSpecialConstant());
            var values = new Dictionary<string, object> { { "D", new DateTime(2024, 1, 31) }, { "T", "a" + Environment.NewLine + "b" }, { "N", null } };
            // Traced case: a DateTime is written as a short date, a newline in text becomes <br/>
            // with the flag set, and a null value leaves nothing between the brackets.
            Assert.Equal(new DateTime(2024, 1, 31).ToShortDateString() + " a<br/>b []", "<[D]> <[T]> [<[N]>]".ReplaceConstantInModel(values, true));
        }

        [Fact]
        public void ApplicationSettings()
        {
            Assert.Equal(ETypeOfApplication.web, "x".GetTypeOfApplication());
            // With no arguments the default list is searched. Passing a separator and a settings
            // key searches that list instead, and an absent key yields false rather than an
            // exception.
            Assert.True("beta".IsInAbrakadabra());
            Assert.False("gamma".IsInAbrakadabra());
            Assert.True("two".IsInAbrakadabra(";", "Magic"));
            Assert.False("two".IsInAbrakadabra("|", "NoSuchKey"));
        }

        [Fact]
        public void ReplaceASPConstanteReadsTheWebSession()
        {
            // Mono's System.Web puts its own configuration system in place outside a web host: the test keeps App.config's
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            // The config system is read before the HttpContext is built and written back right
            // after. This lets ConfigurationManager go on reading the test's App.config for this
            // and later tests.
            object appConfig = configSystem.GetValue(null);
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            configSystem.SetValue(null, appConfig);
            var session = new HttpSessionStateContainer("id", new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
                                                        10, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            // Attaching the session to the context is what makes context.Session usable for the
            // four assignments below.
            SessionStateUtility.AddHttpSessionStateToContext(context, session);
            context.Session["Login"] = "jdupont";
            context.Session["Dossier"] = "SOC1";
            context.Session["TypeFocus"] = "CLI";
            context.Session["CodeFocus"] = "C042";
            // ReplaceASPConstante reads the session through HttpContext.Current, so the context
            // must be current before the call. The finally block clears it so no other test
            // inherits it.
            HttpContext.Current = context;
            try
            {
                // The placeholders map to session keys: GSUSER to Login, CODESOC to Dossier,
                // TYPEFOCUS to TypeFocus, and both CODEFOCUS and CODE_TIERS to CodeFocus.
                Assert.Equal("jdupont/SOC1/CLI/C042/C042", "<[GSUSER]>/<[CODESOC]>/<[TYPEFOCUS]>/<[CODEFOCUS]>/<[CODE_TIERS]>".ReplaceASPConstante());
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void ConnectionStrings()
        {
            // The value after Data Source has its leading blank and quotes removed and ends at the
            // next semicolon. A string with no Data Source gives "".
            Assert.Equal("c:\\db\\a.mdb", "Provider=Microsoft.Jet.OLEDB.4.0;Data Source= \"c:\\db\\a.mdb\";Mode=Share".ExtractDataSource());
            Assert.Equal("", "Provider=x".ExtractDataSource());
            CncSourceType found;
            // Pairs split on ';' and only on the first '=', so the password keeps its inner '='.
            // The source is stored under the key theSource whatever its original key was.
            Dictionary<string, string> parts = "Provider=x; Data Source=a.mdb;Password=a=b".DecoupeCnc(out found);
            Assert.Equal("a.mdb", parts["theSource"]);
            Assert.Equal("a=b", parts["Password"]);
            Assert.Equal("", "Provider=x".DecoupeCnc(out found)["theSource"]);
        }

        /// <summary>
        /// Each of the four source keywords is recognised, and its value is what lands under
        /// theSource.
        /// </summary>
        [Theory]
        [InlineData("Provider=x;Data Source=a.mdb", CncSourceType.DataSource, "a.mdb")]
        [InlineData("SourceDb=b.dbc;SourceType=DBC", CncSourceType.SourceDb, "b.dbc")]
        [InlineData("DataDirectory=c:\\data", CncSourceType.DataDirectory, "c:\\data")]
        [InlineData("Driver=x;DBQ=d.mdb", CncSourceType.DBQ, "d.mdb")]
        public void DecoupeCncFindsTheKindOfSource(string cnc, CncSourceType kind, string source)
        {
            CncSourceType found;
            Dictionary<string, string> parts = cnc.DecoupeCnc(out found);
            Assert.Equal(kind, found);
            Assert.Equal(source, parts["theSource"]);
        }

        /// <summary>
        /// The trailing number keeps its zero-padded width. Input with no trailing digits comes
        /// back unchanged, and an empty input yields NA.
        /// </summary>
        [Theory]
        [InlineData("ABC001", "ABC002")]
        [InlineData("A-01", "A-02")]
        [InlineData("ABC", "ABC")]
        [InlineData("", "NA")]
        public void NextAutoNumIncrementsTheTrailingNumber(string input, string expected)
        {
            Assert.Equal(expected, input.NextAutoNum());
        }

        [Fact]
        public void LoginConstructAvoidsExistingLogins()
        {
            Assert.Equal("dupontj", "Dupont".LoginConstruct("Jean", new List<string>()));
            // Existing logins are compared without regard to case. DUPONTJ blocks the bare login,
            // and the suffix moves past dupontj1 to 2.
            Assert.Equal("dupontj2", "Dupont".LoginConstruct("Jean", new List<string> { "DUPONTJ", "dupontj1" }));
            Assert.Equal("vdbergp", "Van den Berg".LoginConstruct("Paul", new List<string>()));
            Assert.Equal("dlacroixmal", "Delacroixmartin".LoginConstruct("Luc", new List<string>()));
        }

        [Fact]
        public void YVDAChecksum()
        {
            // A=65%27=11, B=12, C=13: 11^12^13; Q=81%27=0 takes 11, 13 and 17
            Assert.Equal(11 ^ 12 ^ 13, "a".YVDA_Checksum("b", "c"));
            // Equal letters in different positions give different values, so XOR of the three does
            // not cancel to zero.
            Assert.Equal(11 ^ 13 ^ 17, "Q".YVDA_Checksum("Q", "Q"));
        }

        [Fact]
        public void SqlText()
        {
            // The alias clause is removed in both its bracketed and bare forms, and the doubled
            // blanks around it collapse to one.
            Assert.Equal("SELECT A.X, Y FROM T", "SELECT  A.X as [X1],  Y FROM T".ReplaceFieldAlias("A.X", "X1"));
            Assert.Equal("SELECT A.X FROM T", "SELECT A.X as X1 FROM T".ReplaceFieldAlias("A.X", "X1"));
            // The field name is matched without regard to case, the query's own casing is kept,
            // and a quoted literal after the field is left untouched.
            Assert.Equal("select a.X, 'Liège' from t", "select a.X as [X1], 'Liège' from t".ReplaceFieldAlias("A.x", "X1"));
            // GetTableName keeps brackets around a quoted name. It drops a trailing semicolon and
            // matches FROM in any case. It returns "" for a statement that is not a select. It
            // does not mistake a word such as fromage for FROM. It stops the name at a newline or
            // a comma.
            Assert.Equal("[My Table]", new SQLBuilder("select * from [My Table] where a = 1").GetTableName());
            Assert.Equal("T", new SQLBuilder("select a FROM T;").GetTableName());
            Assert.Equal("T", new SQLBuilder("select a from T").GetTableName());
            Assert.Equal("", new SQLBuilder("update T set a = 1").GetTableName());
            Assert.Equal("T", new SQLBuilder("select fromage from T").GetTableName());
            Assert.Equal("T", new SQLBuilder("select a from T\nwhere a = 1").GetTableName());
            Assert.Equal("T", new SQLBuilder("select a from T, U").GetTableName());
        }

        [Fact]
        public void DatabaseValues()
        {
            // Empty strings and null nullable dates become DBNull.Value; every other value, bool
            // included, is returned unchanged.
            Assert.Equal(DBNull.Value, "".AssignCheckDBNull());
            Assert.Equal("a", "a".AssignCheckDBNull());
            Assert.Equal(true, true.AssignCheckDBNull());
            Assert.Equal(DBNull.Value, ((DateTime?)null).AssignCheckDBNull());
            Assert.Equal(new DateTime(2024, 1, 31), ((DateTime?)new DateTime(2024, 1, 31)).AssignCheckDBNull());
            // The o converters turn DBNull into "", false or null according to the target type.
            Assert.Equal("", StringEx.o(DBNull.Value));
            Assert.Equal("12", StringEx.o(12));
            Assert.False(BoolEx.o(DBNull.Value));
            Assert.True(BoolEx.o(true));
            Assert.Null(DateTimeEx.o(DBNull.Value));
            Assert.Equal(new DateTime(2024, 1, 31), DateTimeEx.o(new DateTime(2024, 1, 31)));
        }

        /// <summary>
        /// Halves go to the even neighbour (2.5 gives 2, 3.5 gives 4, -3.5 gives -4), while other
        /// fractions round to the nearest integer.
        /// </summary>
        [Theory]
        [InlineData(2.5, 2)]
        [InlineData(3.5, 4)]
        [InlineData(2.6, 3)]
        [InlineData(3.4, 3)]
        [InlineData(-2.6, -3)]
        [InlineData(-3.5, -4)]
        public void ArrondiRoundsHalfToEven(double value, int expected)
        {
            Assert.Equal(expected, value.Arrondi());
        }
    }
}
