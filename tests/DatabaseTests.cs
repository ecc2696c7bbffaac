/*
 * Runs CommonRecords, CommonTblDef, CommonRecord and CommonFieldDef against a Clients table
 * reached through an ADO connection string from TestFiles. The tests assume the table starts with
 * Alice, Bob and Carl at Counter 1 to 3, with Counter as the auto number, so inserts expect 4 and
 * then 5. Reads come back as CommonRecord objects whose Fields map column names to values. Writes
 * go through a recordset opened with optimistic locking, and string inputs are converted to each
 * column's type on the way in. Several tests also check that nothing is left half written after a
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ADODB;
using NorlaRex.Utilities.Database;
using NorlaRex.Utilities.InterfaceDef;
using Xunit;

namespace Tests
{
    public class DatabaseTests
    {
        /// <summary>
        /// Set once per test instance, since xUnit creates a new instance for each test.
        /// </summary>
        private readonly string cnc = TestFiles.Clients();

        private CommonRecords Writable(string sql)
        {
            // Optimistic locking is what lets Add, Update and Delete write; the tests that pass
            // only the connection and false get a recordset that refuses updates.
            return new CommonRecords(sql, cnc, false, 0, true, LockTypeEnum.adLockOptimistic);
        }

        private List<CommonRecord> Read(string where = "")
        {
            // Ordering by Counter keeps list positions stable for the index-based checks; the
            // where text is pasted in as given.
            return new CommonRecords("select * from Clients " + where + " order by Counter", cnc).ToList();
        }

        /// <summary>
        /// Arguments alternate name and value. An odd count reads past the end, and a name that is
        /// not a string fails the cast.
        /// </summary>
        private static CommonRecord Record(params object[] namesAndValues)
        {
            var cr = new CommonRecord();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                cr.Add((string)namesAndValues[i], namesAndValues[i + 1]);
            return cr;
        }

        [Fact]
        public void ReadRecords()
        {
            List<CommonRecord> all = Read();
            // Values keep their column types: Counter comes back as int, Born as DateTime, and a
            // NULL Amount as DBNull.Value rather than null.
            Assert.Equal(new object[] { "Alice", "Bob", "Carl" }, all.Select(r => r.Fields["Name"]));
            Assert.Equal(1, all[0].Fields["Counter"]);
            Assert.Equal(new DateTime(1985, 12, 31), all[1].Fields["Born"]);
            Assert.Equal(DBNull.Value, all[2].Fields["Amount"]);
            // A CommonRecord enumerates its fields as name/value pairs.
            Assert.Contains(new KeyValuePair<string, object>("Active", true), all[0].Cast<KeyValuePair<string, object>>());
            // ToString writes one line per field, with the name left-aligned in 40 characters.
            Assert.Contains(string.Format("Field : {0,-40}Value : Alice\n", "Name"), all[0].ToString());

            // The trailing 1 starts reading at the second column, so Counter is skipped and Name
            // becomes the first key.
            var fromSecondField = new CommonRecords("select * from Clients", cnc, CursorTypeEnum.adOpenStatic, 1);
            Assert.Equal("Name", fromSecondField.First().Fields.Keys.First());

            // Passing false leaves the records unread until ReadAllData is called, after which the
            // two clients with Qty above 1 appear.
            var later = new CommonRecords("select Name from Clients where Qty > 1", cnc, false);
            Assert.Empty(later);
            later.ReadAllData(0, false);
            Assert.Equal(2, later.Count());
            string msg = null;
            Assert.True(later.Close(ref msg));
            // With false and a static cursor, the records are likewise not loaded.
            Assert.Empty(new CommonRecords("select * from Clients", cnc, CursorTypeEnum.adOpenStatic, false));
        }

        [Fact]
        public void ReadingBadSqlFails()
        {
            // Both the default and the static-cursor constructors put the statement after "SQL =>
            // " in the error message.
            Assert.Contains("SQL => select * from Nope", Assert.ThrowsAny<Exception>(() => new CommonRecords("select * from Nope", cnc)).Message);
            Assert.Contains("SQL => select * from Nope", Assert.ThrowsAny<Exception>(() => new CommonRecords("select * from Nope", cnc, CursorTypeEnum.adOpenStatic)).Message);
        }

        [Fact]
        public void AddRecordsGivesTheAutoNumberAsCurrentID()
        {
            CommonRecords recs = Writable("select * from Clients");
            // Conversions traced: "-1" becomes true, "2000-02-29" a date, "12.25" the decimal
            // 12.25m, and " 7 " is trimmed to 7, while the unset Note stays DBNull.
            recs.Add(Record("Name", "Dan", "Active", "-1", "Born", "2000-02-29", "Amount", "12.25", "Qty", " 7 "));
            // CurrentID holds the auto number just assigned, 4.
            Assert.Equal(4, recs.CurrentID);
            CommonRecord dan = Read("where Counter = 4").Single();
            Assert.Equal(new object[] { 4, "Dan", true, new DateTime(2000, 2, 29), 12.25m, 7, DBNull.Value }, dan.Fields.Values);

            string msg = null;
            recs = Writable("select * from Clients");
            // An empty Counter turns into DBNull, as ConvertForADO shows below, so the database
            // still assigns the next number, 5.
            Assert.True(recs.Add(Record("Counter", "", "Name", "Eve"), ref msg));
            Assert.Equal(5, recs.CurrentID);
            Assert.Equal("Eve", Read("where Counter = 5").Single().Fields["Name"]);
        }

        [Fact]
        public void AddStopsOnAnUnknownFieldOrAReadOnlyRecordset()
        {
            string msg = null;
            // Name comes before the unknown field, yet the count read afterwards is still 3, so no
            // partial row is saved.
            Assert.False(Writable("select * from Clients").Add(Record("Name", "Dan", "Nope", "x"), ref msg));
            Assert.StartsWith("Field : Nope Erreur : Item cannot be found", msg);
            // A recordset opened without the writable settings refuses the add.
            Assert.False(new CommonRecords("select * from Clients", cnc, false).Add(Record("Name", "Dan"), ref msg));
            Assert.Equal(3, Read().Count);
        }

        [Fact]
        public void ConvertForADOFollowsTheFieldType()
        {
            var rs = new Recordset();
            // A plain ADODB recordset supplies the Field objects that ConvertForADO needs, and the
            // conversion is picked from each field's type.
            rs.Open("select * from Clients", cnc, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
            var recs = new CommonRecords("select * from Clients", cnc, false);
            Func<string, object, object> convert = (field, value) =>
            {
                dynamic converted = null;
                Assert.True(recs.ConvertForADO(rs.Fields[field], value, ref converted));
                return converted;
            };
            Assert.Equal(true, convert("Active", "-1"));
            Assert.Equal(false, convert("Active", "0"));
            Assert.Equal(7, convert("Qty", " 7 "));
            Assert.Equal(7, convert("Qty", 7));
            // Amount is a currency column, yet the converted value is the double 2.5, unlike the
            // decimal read back after Add.
            Assert.Equal(2.5, convert("Amount", "2.5"));
            Assert.Equal(new DateTime(2024, 1, 31), convert("Born", "2024-01-31"));
            Assert.Equal("x", convert("Name", "x"));
            Assert.Equal("long text", convert("Note", "long text"));
            // Empty strings and null both convert to DBNull.Value.
            Assert.Equal(DBNull.Value, convert("Name", ""));
            Assert.Equal(DBNull.Value, convert("Qty", null));
            // Text that is not a number throws FormatException instead of returning false.
            Assert.Throws<FormatException>(() => convert("Qty", "seven"));
            rs.Close();

            // A second database with BIGINT and GUID columns covers the wider types: the big value
            // stays a long and the GUID keeps its text form.
            rs.Open("select * from Wide", TestFiles.Database(Guid.NewGuid().ToString("N") + ".db", "CREATE TABLE Wide (Big BIGINT, Code GUID);"),
                    CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
            Assert.Equal(3000000000L, convert("Big", "3000000000"));
            Assert.Equal("{6F9619FF-8B86-D011-B42D-00C04FC964FF}", convert("Code", "{6F9619FF-8B86-D011-B42D-00C04FC964FF}"));
            rs.Close();
        }

        [Fact]
        public void UpdateRecords()
        {
            CommonRecords recs = Writable("select * from Clients where Counter = 2");
            // Without a key, the update applies to the recordset's current row, here its only row,
            // Counter 2, and CurrentID becomes -1.
            recs.Update(Record("Name", "Bobby"));
            Assert.Equal(-1, recs.CurrentID);

            // Counter is the key, so the "9" given for it is not stored; the row is still found
            // later by Counter 3.
            Writable("select * from Clients").Update(Record("Counter", "9", "Name", "Carla", "Qty", "30"), "Counter", 3);

            string msg = null;
            recs = Writable("select * from Clients");
            // The key "alice" matches Alice despite the case difference, and CurrentID takes the
            // value passed in.
            Assert.True(recs.Update(Record("Qty", "11"), "Name", "alice", ref msg));
            Assert.Equal("alice", recs.CurrentID);
            // A DateTime key also works: Born 1985-12-31 picks Bob's row.
            Assert.True(Writable("select * from Clients").Update(Record("Note", "born then"), "Born", new DateTime(1985, 12, 31), ref msg));

            Writable("select * from Clients").UpdateOneField("Amount", "99.5", 3, "Counter");

            Assert.Equal(new object[] { "Alice", "Bobby", "Carla" }, Read().Select(r => r.Fields["Name"]));
            // Alice's Qty of 11 comes from the update by name and Carla's 30 from the update by
            // key.
            Assert.Equal(new object[] { 11, 2, 30 }, Read().Select(r => r.Fields["Qty"]));
            Assert.Equal("born then", Read("where Counter = 2").Single().Fields["Note"]);
            Assert.Equal(99.5m, Read("where Counter = 3").Single().Fields["Amount"]);
        }

        [Fact]
        public void UpdateErrors()
        {
            string msg = null;
            Assert.False(Writable("select * from Clients where Counter = 99").Update(Record("Name", "x"), "Counter", 99, ref msg));
            // A key with no match returns false with "No record".
            Assert.Equal("No record", msg);
            Assert.False(Writable("select * from Clients").Update(Record("Nope", "x"), "Counter", 1, ref msg));
            Assert.Contains("Item cannot be found", msg);
            Assert.False(new CommonRecords("select * from Clients", cnc, false).Update(Record("Name", "x"), "Counter", 1, ref msg));
            // On a read-only recordset, the error names the first field the update tried to set.
            Assert.StartsWith("Field : Name Erreur : Current Recordset does not support updating", msg);
            Assert.Equal("Alice", Read().First().Fields["Name"]);
        }

        [Fact]
        public void DeleteRecords()
        {
            string msg = null;
            // An empty record is enough, because only the key field and its value pick the row.
            Assert.True(Writable("select * from Clients").Delete(new CommonRecord(), "Counter", 2, ref msg));
#pragma warning disable 618
            Assert.True(Writable("select * from Clients").Delete(Record("Name", "Carl"), "Counter", 3));
#pragma warning restore 618
            Assert.False(Writable("select * from Clients").Delete(new CommonRecord(), "Nope", 1, ref msg));
            Assert.Contains("Item cannot be found", msg);
            Assert.Equal(new object[] { "Alice" }, Read().Select(r => r.Fields["Name"]));

            string delimitor = null, insertKeyValue = null;
            var open = new CommonRecords("select * from Clients", cnc, 0, false);
            // For the date column Born, the delimiter is # and the insert value is 1900/01/01.
            Assert.True(open.GetFieldDelimitor(new CommonRecord(), "Born", ref msg, ref delimitor, ref insertKeyValue));
            Assert.Equal("#", delimitor);
            Assert.Equal("1900/01/01", insertKeyValue);
            Assert.True(open.Close(ref msg));
            // After Close, the same call fails with "Connection closed".
            Assert.False(open.GetFieldDelimitor(new CommonRecord(), "Born", ref msg, ref delimitor, ref insertKeyValue));
            Assert.Equal("Connection closed", msg);
        }

        [Fact]
        public void TableStructure()
        {
            // Yields one CommonFieldDef per column, in table order, each with its ADO type and
            // mapped EGW type.
            List<CommonFieldDef> fields = new CommonTblDef("select * from Clients", cnc).ToList();
            Assert.Equal(new[] { "Counter", "Name", "Active", "Born", "Amount", "Qty", "Note" }, fields.Select(f => f.Name));
            Assert.Equal(new[] { DataTypeEnum.adInteger, DataTypeEnum.adVarWChar, DataTypeEnum.adBoolean, DataTypeEnum.adDate,
                                 DataTypeEnum.adCurrency, DataTypeEnum.adInteger, DataTypeEnum.adLongVarWChar }, fields.Select(f => f.ADODataType).ToArray());
            Assert.Equal(new[] { EGW_FieldtypeNew.dftInteger, EGW_FieldtypeNew.dftString, EGW_FieldtypeNew.dftBoolean, EGW_FieldtypeNew.dftDate,
                                 EGW_FieldtypeNew.dftCurrency, EGW_FieldtypeNew.dftInteger, EGW_FieldtypeNew.dftMemo }, fields.Select(f => f.EGWFieldType).ToArray());
            Assert.Equal(50, fields[1].DefinedSize);
            // FirstValue is taken from the first row read.
            Assert.Equal(new object[] { 1, "Alice" }, fields.Take(2).Select(f => f.FirstValue));
            // With a key field and value, the matching row is read first, so the Name field at
            // ElementAt(1) gives Bob.
            Assert.Equal("Bob", new CommonTblDef("select * from Clients", cnc, "Counter", "2").ElementAt(1).FirstValue);
            // When no row matches, FirstValue is null.
            Assert.Null(new CommonTblDef("select * from Clients where Counter = 99", cnc).ElementAt(1).FirstValue);
            Assert.ThrowsAny<Exception>(() => new CommonTblDef("select * from Nope", cnc));
            // TestFiles.OpenHandles must be 0 once every CommonTblDef above is done, including the
            // one that threw.
            Assert.Equal(0, TestFiles.OpenHandles(cnc));
        }

        [Fact]
        public void TransformADOTypeToEnumMappings()
        {
            string delimitor = null, insertKeyValue = null;
            var tbl = new CommonTblDef();
            // The ref strings come back as a delimiter and a key value: a quote and 99999 for
            // text, # and 1900/01/01 for a timestamp.
            Assert.Equal(EGW_FieldtypeNew.FLD_TYPE_VCHAR, tbl.TransformADOTypeToEnum(DataTypeEnum.adVarWChar, ref delimitor, ref insertKeyValue));
            Assert.Equal("'99999", delimitor + insertKeyValue);
            Assert.Equal(EGW_FieldtypeNew.FLD_TYPE_TIME, tbl.TransformADOTypeToEnum(DataTypeEnum.adDBTimeStamp, ref delimitor, ref insertKeyValue));
            Assert.Equal("#1900/01/01", delimitor + insertKeyValue);
            // CommonTblDef maps currency to FLD_TYPE_DOUBLE, while CommonRecord below maps it to
            // dftCurrency.
            Assert.Equal(EGW_FieldtypeNew.FLD_TYPE_DOUBLE, tbl.TransformADOTypeToEnum(DataTypeEnum.adCurrency, ref delimitor, ref insertKeyValue));
            Assert.Equal(EGW_FieldtypeNew.FLD_TYPE_BLOB, tbl.TransformADOTypeToEnum(DataTypeEnum.adLongVarBinary, ref delimitor, ref insertKeyValue));
            Assert.Equal("1", insertKeyValue);
            // A GUID is rejected, and an unknown type number falls back to FLD_TYPE_NUMERIC.
            Assert.Equal(EGW_FieldtypeNew.FLD_TYPE_REJECTED, tbl.TransformADOTypeToEnum(DataTypeEnum.adGUID, ref delimitor, ref insertKeyValue));
            Assert.Equal(EGW_FieldtypeNew.FLD_TYPE_NUMERIC, tbl.TransformADOTypeToEnum((DataTypeEnum)999, ref delimitor, ref insertKeyValue));

            var cr = new CommonRecord();
            Assert.Equal(EGW_FieldtypeNew.dftCurrency, cr.TransformADOTypeToEnum(DataTypeEnum.adCurrency));
            // CommonRecord maps both double and numeric to dftSingle.
            Assert.Equal(EGW_FieldtypeNew.dftSingle, cr.TransformADOTypeToEnum(DataTypeEnum.adDouble));
            Assert.Equal(EGW_FieldtypeNew.dftSmallInt, cr.TransformADOTypeToEnum(DataTypeEnum.adSmallInt));
            Assert.Equal(EGW_FieldtypeNew.dftCurrency, cr.TransformADOTypeToEnum(DataTypeEnum.adCurrency, ref delimitor, ref insertKeyValue));
            Assert.Equal(EGW_FieldtypeNew.dftSingle, cr.TransformADOTypeToEnum(DataTypeEnum.adNumeric, ref delimitor, ref insertKeyValue));
            // An unknown type gives dftNotUse from the one-argument form, while adBinary through
            // the ref form gives dftUnknown.
            Assert.Equal(EGW_FieldtypeNew.dftNotUse, cr.TransformADOTypeToEnum((DataTypeEnum)999));
            Assert.Equal(EGW_FieldtypeNew.dftMemo, cr.TransformADOTypeToEnum(DataTypeEnum.adLongVarChar, ref delimitor, ref insertKeyValue));
            // Memo columns get a quote as delimiter and MEMO as insert value.
            Assert.Equal("'MEMO", delimitor + insertKeyValue);
            Assert.Equal(EGW_FieldtypeNew.dftUnknown, cr.TransformADOTypeToEnum(DataTypeEnum.adBinary, ref delimitor, ref insertKeyValue));

            // The CommonFieldDef constructor fills EGWFieldType from the ADO type: double gives
            // dftSingle, bigint dftLargeInt and GUID dftUnknown.
            Assert.Equal(EGW_FieldtypeNew.dftSingle, new CommonFieldDef("x", DataTypeEnum.adDouble, 8, 0, 0).EGWFieldType);
            Assert.Equal(EGW_FieldtypeNew.dftLargeInt, new CommonFieldDef("x", DataTypeEnum.adBigInt, 8, 0, 0).EGWFieldType);
            Assert.Equal(EGW_FieldtypeNew.dftUnknown, new CommonFieldDef("x", DataTypeEnum.adGUID, 16, 0, 0).EGWFieldType);
        }

        [Fact]
        public void TableCommands()
        {
            Assert.True(CommonTblDef.TableExist(cnc, "Clients"));
            // TableExist is expected to leave no handle open.
            Assert.Equal(0, TestFiles.OpenHandles(cnc));
            Assert.False(CommonTblDef.TableExist(cnc, "Nope"));
            // A connection to a database file that does not exist gives false rather than an
            // exception.
            Assert.False(CommonTblDef.TableExist("Data Source=NoSuch.db", "Clients"));
            string msg = null;
            Assert.True(CommonTblDef.ExecuteCmd(cnc, "update Clients set Qty = 9 where Counter = 1", ref msg));
            Assert.Equal(9, Read().First().Fields["Qty"]);
            // A failing command returns false, with a message naming the missing table.
            Assert.False(CommonTblDef.ExecuteCmd(cnc, "update Nope set Qty = 9", ref msg));
            Assert.Contains("Nope", msg);
        }

        [Fact]
        public void RecordEdits()
        {
            var tbl = new CommonTblDef();
            // Dictionary values are converted per column, so "on" becomes true for Active.
            tbl.AddOneRecord("select * from Clients", cnc, new Dictionary<string, dynamic> { { "Name", "Dan" }, { "Active", "on" }, { "Qty", 5 } });
            dynamic added = null;
            // This overload returns the new Counter through the ref argument: 5, after Dan took 4.
            tbl.AddOneRecord("select * from Clients", cnc, new Dictionary<string, dynamic> { { "Name", "Eve" }, { "Amount", "3.5" } }, "Counter", ref added);
            Assert.Equal(5, added);
            CommonRecord dan = Read("where Counter = 4").Single();
            Assert.Equal(new object[] { "Dan", true, 5 }, new[] { dan.Fields["Name"], dan.Fields["Active"], dan.Fields["Qty"] });
            Assert.Equal(3.5m, Read("where Counter = 5").Single().Fields["Amount"]);

            // A bad value throws from either overload, for the integer column and for the currency
            // column.
            Assert.ThrowsAny<Exception>(() => tbl.AddOneRecord("select * from Clients", cnc, new Dictionary<string, dynamic> { { "Name", "Bad" }, { "Qty", "many" } }));
            Assert.ThrowsAny<Exception>(() => tbl.AddOneRecord("select * from Clients", cnc, new Dictionary<string, dynamic> { { "Name", "Bad" }, { "Amount", "12abc" } }, "Counter", ref added));

            // The key value is passed as text and still matches Counter 1.
            tbl.DelOneRecord("select * from Clients", cnc, "Counter", "1");
            Assert.Equal(new object[] { "Bob", "Carl", "Dan", "Eve" }, Read().Select(r => r.Fields["Name"]));
            string msg = null;
            // The trigger aborts every delete on Clients, so the next DelOneRecord must fail.
            Assert.True(CommonTblDef.ExecuteCmd(cnc, "create trigger Kept before delete on Clients begin select raise(abort, 'kept'); end", ref msg));
            // The database error reaches the caller as an exception carrying the trigger's text,
            // and the row count stays at 4.
            Assert.Contains("kept", Assert.ThrowsAny<Exception>(() => tbl.DelOneRecord("select * from Clients", cnc, "Counter", "2")).Message);
            Assert.Equal(4, Read().Count);
        }

        [Fact]
        public void UpdateOneRecordAddsOnlyWhenAskedAndMissing()
        {
            var tbl = new CommonTblDef();
            // The key goes in as the string "2" and comes back as the stored int 2.
            dynamic key = "2";
            tbl.UpdateOneRecord("select * from Clients where Counter = 2", cnc, new Dictionary<string, dynamic> { { "Name", "Bobby" } }, "Counter", ref key, true);
            Assert.Equal(2, key);
            key = "77";
            // With no row for 77 and the add flag true, a new row is inserted and key becomes its
            // auto number, 4, not 77.
            tbl.UpdateOneRecord("select * from Clients", cnc, new Dictionary<string, dynamic> { { "Name", "New" } }, "Counter", ref key, true);
            Assert.Equal(4, key);
            key = "88";
            // Without the flag, a missing key throws and no row is added.
            Assert.ThrowsAny<Exception>(() => tbl.UpdateOneRecord("select * from Clients", cnc, new Dictionary<string, dynamic> { { "Name", "Not added" } }, "Counter", ref key));
            Assert.Equal(new object[] { "Alice", "Bobby", "Carl", "New" }, Read().Select(r => r.Fields["Name"]));
        }
    }
}
