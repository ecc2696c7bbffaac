// Stand-in for ADODB (Microsoft ActiveX Data Objects), a COM library that NuGet doesn't serve and that
// doesn't run here. Only the members that NorlaRex.Utilities calls, with ADO's own enum values.
// It hands on to Mono.Data.Sqlite: the connection string's "Data Source=" names an SQLite file,
// other keys (Provider=...) are ignored. The cursor is static: a recordset reads its rows at Open.
// With a lock other than read-only, AddNew, Field.Value, Update and Delete write to the table at once.
// A column "INTEGER PRIMARY KEY AUTOINCREMENT" is an AutoNumber, valued at AddNew as Jet does.
// Errors of the recordset are COMException, as ADO's are.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace ADODB
{
    public enum DataTypeEnum
    {
        adEmpty = 0, adSmallInt = 2, adInteger = 3, adSingle = 4, adDouble = 5, adCurrency = 6, adDate = 7, adBSTR = 8,
        adIDispatch = 9, adError = 10, adBoolean = 11, adVariant = 12, adIUnknown = 13, adDecimal = 14, adTinyInt = 16,
        adUnsignedTinyInt = 17, adUnsignedSmallInt = 18, adUnsignedInt = 19, adBigInt = 20, adUnsignedBigInt = 21,
        adFileTime = 64, adGUID = 72, adBinary = 128, adChar = 129, adWChar = 130, adNumeric = 131, adUserDefined = 132,
        adDBDate = 133, adDBTime = 134, adDBTimeStamp = 135, adChapter = 136, adPropVariant = 138, adVarNumeric = 139,
        adVarChar = 200, adLongVarChar = 201, adVarWChar = 202, adLongVarWChar = 203, adVarBinary = 204,
        adLongVarBinary = 205, adArray = 0x2000
    }

    public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenStatic = 3 }

    public enum LockTypeEnum { adLockUnspecified = -1, adLockReadOnly = 1, adLockPessimistic = 2, adLockOptimistic = 3 }

    public enum SchemaEnum { adSchemaColumns = 4, adSchemaTables = 20 }

    public enum CommandTypeEnum { adCmdText = 1 }

    public enum AffectEnum { adAffectCurrent = 1 }

    public enum FieldAttributeEnum
    {
        adFldMayDefer = 0x2, adFldUpdatable = 0x4, adFldUnknownUpdatable = 0x8, adFldFixed = 0x10,
        adFldIsNullable = 0x20, adFldMayBeNull = 0x40
    }

    public enum ObjectStateEnum { adStateClosed = 0, adStateOpen = 1 }

    public class Connection
    {
        internal SqliteConnection Sqlite;

        public string ConnectionString { get; set; }

        public int State
        {
            get { return Sqlite == null ? (int)ObjectStateEnum.adStateClosed : (int)ObjectStateEnum.adStateOpen; }
        }

        /// <summary>
        /// UserID, Password and Options are ignored in this stub, whereas ADO hands the user name
        /// and password on to the provider when it opens the connection.
        /// </summary>
        public void Open(string ConnectionString = "", string UserID = "", string Password = "", int Options = -1)
        {
            if (!string.IsNullOrEmpty(ConnectionString))
                this.ConnectionString = ConnectionString;
            var source = (this.ConnectionString ?? "").Split(';').Select(p => p.Split(new[] { '=' }, 2))
                .FirstOrDefault(p => p.Length == 2 && p[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase));
            if (source == null)
                throw new COMException("Data source name not found in the connection string.", unchecked((int)0x80004005));
            var sqlite = new SqliteConnection("Data Source=" + source[1].Trim().Trim('"') + ";FailIfMissing=True");
            sqlite.Open();
            Sqlite = sqlite;
        }

        public void Close()
        {
            if (Sqlite != null)
                Sqlite.Dispose();
            Sqlite = null;
        }

        public Recordset OpenSchema(SchemaEnum Schema, object Restrictions = null, object SchemaID = null)
        {
            var rs = new Recordset();
            if (Schema == SchemaEnum.adSchemaTables)
            {
                // Restrictions are ignored for tables in this stub, views are left out by the type
                // filter, and only TABLE_NAME comes back; ADO's tables schema filters by its
                // restrictions and also returns TABLE_CATALOG, TABLE_SCHEMA and TABLE_TYPE.
                rs.Load(this, "select name as TABLE_NAME from sqlite_master where type = 'table'", LockTypeEnum.adLockReadOnly);
                return rs;
            }
            // Only the third restriction, the table name, is applied here; ADO also restricts the
            // columns schema by catalog, schema and column name, and returns more columns, such as
            // ORDINAL_POSITION and IS_NULLABLE.
            object[] restrictions = Restrictions as object[];
            string table = restrictions != null && restrictions.Length > 2 ? restrictions[2] as string : null;
            // expressions: Mono's provider has no column metadata for pragma_table_info
            rs.Load(this, "select c.name || '' as COLUMN_NAME, c.type || '' as DATA_TYPE, t.name as TABLE_NAME, null as TABLE_CATALOG, " +
                          "null as TABLE_SCHEMA from sqlite_master t join pragma_table_info(t.name) c " +
                          "where t.type = 'table' and (@p0 is null or t.name = @p0)", LockTypeEnum.adLockReadOnly, table);
            foreach (object[] row in rs.Rows)
                row[1] = (int)Field.AdoType((string)row[1]);
            return rs;
        }
    }

    public class ConnectionClass : Connection
    {
    }

    public class Recordset
    {
        internal List<object[]> Rows;
        internal List<Field> Columns = new List<Field>();
        private int pos;
        private Connection cnc;
        private bool ownConnection;
        private LockTypeEnum lockType;
        private string table;
        private bool adding;
        private object[] before;
        private readonly HashSet<int> pending = new HashSet<int>();

        public Recordset()
        {
            Fields = new Fields(this);
        }

        public Fields Fields { get; private set; }

        public int State
        {
            get { return Rows == null ? (int)ObjectStateEnum.adStateClosed : (int)ObjectStateEnum.adStateOpen; }
        }

        /// <summary>
        /// On a closed recordset Rows is null, so reading EOF throws NullReferenceException in this
        /// stub, where ADO raises an error saying the operation is not allowed when the object is
        /// closed.
        /// </summary>
        public bool EOF
        {
            get { return pos >= Rows.Count; }
        }

        public int RecordCount
        {
            get { return Rows.Count(r => r != null); }
        }

        /// <summary>
        /// CursorType and Options are ignored and Source must be an SQL string in this stub; ADO
        /// also accepts a Command object or a table name as the source and honours the cursor type.
        /// </summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified,
                         LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
        {
            cnc = ActiveConnection as Connection;
            ownConnection = cnc == null;
            if (ownConnection)
            {
                cnc = new Connection();
                cnc.Open((string)ActiveConnection);
            }
            Load(cnc, (string)Source, LockType);
        }

        internal void Load(Connection connection, string sql, LockTypeEnum lockTypeEnum, params object[] parameters)
        {
            cnc = connection;
            lockType = lockTypeEnum;
            pending.Clear();
            adding = false;
            using (var cmd = Command(sql, parameters))
            using (var reader = cmd.ExecuteReader())
            {
                DataTable schema = reader.GetSchemaTable();
                Columns = new List<Field>();
                for (int i = 0; i < reader.VisibleFieldCount; i++)
                    Columns.Add(new Field(this, i, schema.Rows[i]));
                table = Columns.Select(f => f.BaseTable).FirstOrDefault(t => t != null);
                Rows = new List<object[]>();
                while (reader.Read())
                    Rows.Add(Columns.Select(f => Field.ToAdo(reader.GetValue(f.Index), f.Type)).ToArray());
            }
            pos = 0;
        }

        public void MoveFirst()
        {
            pos = -1;
            MoveNext();
        }

        /// <summary>
        /// At EOF this stub raises no error and only moves pos further past the end; ADO raises an
        /// error when MoveNext is called while EOF is already true.
        /// </summary>
        public void MoveNext()
        {
            do
                pos++;
            while (pos < Rows.Count && Rows[pos] == null);
        }

        /// <summary>Criteria "NAME = 'text'", "NAME = 5" or "NAME = #date#": moves to the first matching row from here, or to EOF</summary>
        public void Find(string Criteria)
        {
            // Only an equality with one literal is understood here; ADO's Find also takes <, >,
            // <=, >=, <> and LIKE, along with SkipRows, SearchDirection and Start arguments.
            Match m = Regex.Match(Criteria, @"^\s*\[?(.+?)\]?\s*=\s*(.*?)\s*$");
            int i = Fields[m.Groups[1].Value].Index;
            string literal = m.Groups[2].Value;
            object wanted = literal.StartsWith("'") ? literal.Substring(1, literal.Length - 2).Replace("''", "'")
                          : literal.StartsWith("#") ? DateTime.Parse(literal.Trim('#'))
                          : (object)double.Parse(literal, CultureInfo.InvariantCulture);
            while (!EOF && !Matches(Rows[pos] == null ? DBNull.Value : Rows[pos][i], wanted))
                MoveNext();
        }

        private static bool Matches(object value, object wanted)
        {
            if (value is DBNull)
                return false;
            object v = Convert.ChangeType(value, wanted.GetType(), CultureInfo.InvariantCulture);
            return wanted is string ? string.Equals((string)v, (string)wanted, StringComparison.OrdinalIgnoreCase) : v.Equals(wanted);
        }

        public void AddNew()
        {
            CheckUpdatable();
            var row = Columns.Select(f => (object)DBNull.Value).ToArray();
            foreach (Field f in Columns.Where(c => c.AutoNumber))
            {
                using (var cmd = Command($"select max(coalesce((select seq from sqlite_sequence where name = @p0), 0), " +
                                         $"coalesce(max([{f.BaseColumn}]), 0)) + 1 from [{table}]", table))
                    row[f.Index] = Field.ToAdo(cmd.ExecuteScalar(), f.Type);
                pending.Add(f.Index);
            }
            Rows.Add(row);
            pos = Rows.Count - 1;
            adding = true;
        }

        public void Update()
        {
            if (pending.Count == 0 && !adding)
                return;
            CheckUpdatable();
            List<Field> set = Columns.Where(f => pending.Contains(f.Index)).ToList();
            var values = set.Select(f => Rows[pos][f.Index]).ToList();
            string sql;
            if (adding)
                sql = $"insert into [{table}] ({string.Join(", ", set.Select(f => "[" + f.BaseColumn + "]"))}) " +
                      $"values ({string.Join(", ", set.Select((f, n) => "@p" + n))})";
            else
                sql = $"update [{table}] set {string.Join(", ", set.Select((f, n) => $"[{f.BaseColumn}] = @p{n}"))}" +
                      Where(before, values);
            using (var cmd = Command(sql, values.ToArray()))
                cmd.ExecuteNonQuery();
            pending.Clear();
            adding = false;
        }

        public void Delete(AffectEnum AffectRecords = AffectEnum.adAffectCurrent)
        {
            CheckUpdatable();
            var values = new List<object>();
            using (var cmd = Command($"delete from [{table}]" + Where(Current(), values), values.ToArray()))
                cmd.ExecuteNonQuery();
            Rows[pos] = null;
            pending.Clear();
        }

        public void Close()
        {
            Rows = null;
            if (ownConnection)
                cnc.Close();
        }

        internal object GetValue(int index)
        {
            return Current()[index];
        }

        internal void SetValue(int index, object value)
        {
            CheckUpdatable();
            if (pending.Count == 0 && !adding)
                before = (object[])Current().Clone();
            Current()[index] = Field.ToAdo(value, Columns[index].Type);
            pending.Add(index);
        }

        // the row is found by its key columns, or by all its columns when the table has no key
        private string Where(object[] row, List<object> values)
        {
            var keys = Columns.Where(f => f.BaseColumn != null && (f.IsKey || !Columns.Any(c => c.IsKey)));
            var conditions = keys.Select(f => { values.Add(row[f.Index]); return $"[{f.BaseColumn}] is @p{values.Count - 1}"; });
            return $" where rowid = (select rowid from [{table}] where {string.Join(" and ", conditions.ToList())} limit 1)";
        }

        private object[] Current()
        {
            if (Rows == null || pos < 0 || EOF || Rows[pos] == null)
                throw new COMException("Either BOF or EOF is True, or the current record has been deleted. " +
                                       "Requested operation requires a current record.", unchecked((int)0x800A0BCD));
            return Rows[pos];
        }

        private void CheckUpdatable()
        {
            if (lockType < LockTypeEnum.adLockPessimistic || table == null)
                throw new COMException("Current Recordset does not support updating. This may be a limitation of the provider, " +
                                       "or of the selected locktype.", unchecked((int)0x800A0CB3));
        }

        private SqliteCommand Command(string sql, params object[] parameters)
        {
            var cmd = new SqliteCommand(sql, cnc.Sqlite);
            for (int i = 0; i < parameters.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, parameters[i] ?? DBNull.Value);
            return cmd;
        }
    }

    public class RecordsetClass : Recordset
    {
    }

    public class Fields
    {
        private readonly Recordset rs;

        internal Fields(Recordset recordset)
        {
            rs = recordset;
        }

        public int Count
        {
            get { return rs.Columns.Count; }
        }

        public Field this[object Index]
        {
            get
            {
                Field f = Index is int ? rs.Columns.ElementAtOrDefault((int)Index)
                        : rs.Columns.FirstOrDefault(c => c.Name.Equals(Index as string, StringComparison.OrdinalIgnoreCase));
                if (f == null)
                    throw new COMException("Item cannot be found in the collection corresponding to the requested name or ordinal.",
                                           unchecked((int)0x800A0CC1));
                return f;
            }
        }
    }

    public class Field
    {
        private static readonly string[] DeclaredTypes =
            { "BIGINT", "SMALLINT", "TINYINT", "INT", "COUNTER", "BOOL", "BIT", "MEMO", "LONGTEXT", "CHAR", "TEXT", "CURRENCY",
              "MONEY", "DEC", "NUMERIC", "SINGLE", "REAL", "FLOA", "DOUB", "DATE", "TIME", "BLOB", "BINARY" };

        private static readonly DataTypeEnum[] AdoTypes =
            { DataTypeEnum.adBigInt, DataTypeEnum.adSmallInt, DataTypeEnum.adUnsignedTinyInt, DataTypeEnum.adInteger,
              DataTypeEnum.adInteger, DataTypeEnum.adBoolean, DataTypeEnum.adBoolean, DataTypeEnum.adLongVarWChar,
              DataTypeEnum.adLongVarWChar, DataTypeEnum.adVarWChar, DataTypeEnum.adVarWChar, DataTypeEnum.adCurrency,
              DataTypeEnum.adCurrency, DataTypeEnum.adNumeric, DataTypeEnum.adNumeric, DataTypeEnum.adSingle,
              DataTypeEnum.adDouble, DataTypeEnum.adDouble, DataTypeEnum.adDouble, DataTypeEnum.adDate, DataTypeEnum.adDate,
              DataTypeEnum.adLongVarBinary, DataTypeEnum.adLongVarBinary };

        private static readonly Dictionary<DataTypeEnum, Type> ClrTypes = new Dictionary<DataTypeEnum, Type>
        {
            { DataTypeEnum.adBigInt, typeof(long) }, { DataTypeEnum.adSmallInt, typeof(short) },
            { DataTypeEnum.adUnsignedTinyInt, typeof(byte) }, { DataTypeEnum.adInteger, typeof(int) },
            { DataTypeEnum.adBoolean, typeof(bool) }, { DataTypeEnum.adLongVarWChar, typeof(string) },
            { DataTypeEnum.adVarWChar, typeof(string) }, { DataTypeEnum.adCurrency, typeof(decimal) },
            { DataTypeEnum.adNumeric, typeof(decimal) }, { DataTypeEnum.adSingle, typeof(float) },
            { DataTypeEnum.adDouble, typeof(double) }, { DataTypeEnum.adDate, typeof(DateTime) }
        };

        private readonly Recordset rs;

        internal Field(Recordset recordset, int index, DataRow column)
        {
            rs = recordset;
            Index = index;
            Name = (string)column["ColumnName"];
            BaseTable = column["BaseTableName"] as string;
            BaseColumn = column["BaseColumnName"] as string;
            IsKey = true.Equals(column["IsKey"]);
            AutoNumber = true.Equals(column["IsAutoIncrement"]);
            Type = AdoType(column["DataTypeName"] as string);
            DefinedSize = Type == DataTypeEnum.adInteger ? 4 : column["ColumnSize"] as int? ?? 0;
            NumericScale = column["NumericScale"] is DBNull ? (byte)255 : Convert.ToByte(column["NumericScale"]);
            if (AutoNumber)
                Attributes = (int)(FieldAttributeEnum.adFldMayBeNull | FieldAttributeEnum.adFldFixed |
                                   FieldAttributeEnum.adFldUnknownUpdatable | FieldAttributeEnum.adFldMayDefer);
            else
                Attributes = (int)(FieldAttributeEnum.adFldUpdatable | FieldAttributeEnum.adFldUnknownUpdatable |
                                   (true.Equals(column["AllowDBNull"]) ? FieldAttributeEnum.adFldIsNullable | FieldAttributeEnum.adFldMayBeNull : 0));
        }

        internal int Index { get; private set; }
        internal string BaseTable { get; private set; }
        internal string BaseColumn { get; private set; }
        internal bool IsKey { get; private set; }
        internal bool AutoNumber { get; private set; }

        public string Name { get; private set; }
        public DataTypeEnum Type { get; private set; }
        public int DefinedSize { get; private set; }
        public byte NumericScale { get; private set; }
        public int Attributes { get; private set; }

        public object Value
        {
            get { return rs.GetValue(Index); }
            set { rs.SetValue(Index, value); }
        }

        /// <summary>ADO type of an SQLite column's declared type</summary>
        internal static DataTypeEnum AdoType(string declared)
        {
            string type = (declared ?? "").ToUpperInvariant();
            int i = Array.FindIndex(DeclaredTypes, type.Contains);
            return i < 0 ? DataTypeEnum.adVariant : AdoTypes[i];
        }

        internal static object ToAdo(object value, DataTypeEnum type)
        {
            if (value == null || value is DBNull)
                return DBNull.Value;
            Type clr;
            return ClrTypes.TryGetValue(type, out clr) ? Convert.ChangeType(value, clr, CultureInfo.InvariantCulture) : value;
        }
    }

    public class Command
    {
        public CommandTypeEnum CommandType { get; set; }
        public string CommandText { get; set; }
        public Connection ActiveConnection { get; set; }

        /// <summary>
        /// Parameters, Options and CommandType are ignored and the text is run with
        /// ExecuteNonQuery, so the recordset returned is never opened, even for a select; ADO
        /// returns an open recordset with the rows of a row-returning command.
        /// </summary>
        public Recordset Execute(out object RecordsAffected, ref object Parameters, int Options = -1)
        {
            using (var cmd = new SqliteCommand(CommandText, ActiveConnection.Sqlite))
                RecordsAffected = cmd.ExecuteNonQuery();
            return new Recordset();
        }
    }

    public class CommandClass : Command
    {
    }
}
