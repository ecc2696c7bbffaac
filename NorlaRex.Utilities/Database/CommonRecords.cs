/*
 * Wraps one ADO connection and one recordset built from a SQL string and a connection string,
 * loads the rows into CommonRecord dictionaries, and writes changes back through the same
 * recordset. The constructors store the query, cursor and lock settings and usually call
 * ReadAllData, which copies the rows into CR_List for enumeration. Add, the Update overloads,
 * UpdateOneField and the Delete overloads each open the connection and recordset only when they
 * are closed, change rows through ADO and then save. The withClose flag decides whether a call
 * closes both objects afterwards; passing false keeps them open and positioned, so the next call,
 * Close or GetFieldDelimitor works on that same state. Values written to the recordset mostly pass
 * through ConvertForADO, which turns them into types that match each field's ADO type.
 */
using ADODB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;

namespace NorlaRex.Utilities.Database
{
    /// <summary>
    /// Holds the loaded rows in CR_List and a single shared ADOConn/ADORS pair; one instance serves
    /// one query, since every operation reopens the recordset from the same stored SQL.
    /// </summary>
    public class CommonRecords : IEnumerable<CommonRecord>
    {
        /// <summary>
        /// Names of the fields that were assigned successfully during the last Add or Update
        /// overload that reports through bigRetMsg; both of those overloads replace it with a new
        /// list when they start.
        /// </summary>
        private List<String> listChampOK;
        /// <summary>
        /// Name of the field being written when the last reporting Add or Update failed; both of
        /// those calls reset it to empty when they start.
        /// </summary>
        private String fieldOnErr;

        /// <summary>
        /// Lock type passed to every ADORS.Open; the constructors default it to read-only, so the
        /// writing methods need an instance built with a writable lock type.
        /// </summary>
        private ADODB.LockTypeEnum LockType;
        /// <summary>
        /// Filled by the reporting Add and Update, so callers can see which fields were stored
        /// before a failure.
        /// </summary>
        public List<string> ListChampOK
        {
            get
            {
                return listChampOK;
            }

            set
            {
                listChampOK = value;
            }
        }

        public string FieldOnErr
        {
            get
            {
                return fieldOnErr;
            }

            set
            {
                fieldOnErr = value;
            }
        }

        /// <summary>
        /// Name of the field read into CurrentID after Add and after the Update overloads that do
        /// not take bigRetMsg; it starts as "Counter" and is replaced by the reporting Add when
        /// that method meets a field with the skipped attribute combination.
        /// </summary>
        private string _KeyName = "Counter";
        /// <summary>
        /// Write-only: setting it changes which field Add and the Update overloads read back into
        /// CurrentID.
        /// </summary>
        public string KeyName
        {
            set
            {
                _KeyName = value;
            }
        }

        /// <summary>
        /// Cursor used whenever the recordset is opened; it stays static for the constructors that
        /// take no cursor type.
        /// </summary>
        ADODB.CursorTypeEnum CursorType = ADODB.CursorTypeEnum.adOpenStatic;
        /// <summary>
        /// The recordset and connection are created once and shared by every method; their open or
        /// closed state carries from one call to the next when withClose is false.
        /// </summary>
        ADODB.Recordset ADORS = new Recordset();
        ADODB.Connection ADOConn = new Connection();

        /// <summary>
        /// Starts at -1. A successful write sets it from the key field, or, in the reporting
        /// Update, from the key value passed in; a failed read of the key leaves the previous
        /// value.
        /// </summary>
        private  object _CurrentID = -1;

        private string _SQL_Str;
        private string _Conn_Str;
        /// <summary>
        /// Rows read by ReadAllData, one CommonRecord per row; each further read appends to the
        /// list instead of replacing it.
        /// </summary>
        public List<CommonRecord> CR_List;

        public object CurrentID
        {
            get
            {
                return _CurrentID;
            }

            set
            {
                _CurrentID = value;
            }
        }

        /// <summary>
        /// Like the constructor without a cursor type, but uses the given cursor. When the debug
        /// log directory exists it appends a line before and after the read, and the error message
        /// before rethrowing the original exception.
        /// </summary>
        public CommonRecords(String sQL_Str, String conn_Str, ADODB.CursorTypeEnum cursorType,
            int firstFieldIndex = 0, bool withClose = true,ADODB.LockTypeEnum lockType = ADODB.LockTypeEnum.adLockReadOnly)
        {
            try
            {
                // Logging happens only when this directory exists; without it the constructor
                // writes no file.
                if (Directory.Exists(@"d:\fenvibex\brol"))
                {
                    File.AppendAllText(@"d:\fenvibex\brol\LogBounces.log", $"CommonRecords Info Before ReadAllData {Environment.NewLine} ");
                }

                CursorType = cursorType;

                _SQL_Str = sQL_Str;
                _Conn_Str = conn_Str;

                CR_List = new List<CommonRecord>();
                LockType = lockType;
                ReadAllData(firstFieldIndex, withClose);

                if (Directory.Exists(@"d:\fenvibex\brol"))
                {
                    File.AppendAllText(@"d:\fenvibex\brol\LogBounces.log", $"CommonRecords Info After ReadAllData {Environment.NewLine} ");
                }

            }
            catch (Exception ex)
            {
                if (Directory.Exists(@"d:\fenvibex\brol"))
                {
                    File.AppendAllText(@"d:\fenvibex\brol\LogBounces.log", $"CommonRecords ERR ctor {ex.Message}{Environment.NewLine} ");
                }
                throw;
            }
        }

        /// <summary>
        /// Stores the query settings, keeps the default static cursor and reads all rows at once;
        /// errors from ReadAllData reach the caller unchanged.
        /// </summary>
        public CommonRecords(String sQL_Str, String conn_Str, int firstFieldIndex = 0, bool withClose = true, ADODB.LockTypeEnum lockType = ADODB.LockTypeEnum.adLockReadOnly)
        {
            _SQL_Str = sQL_Str;
            _Conn_Str = conn_Str;

            CR_List = new List<CommonRecord>();
            LockType = lockType;
            ReadAllData(firstFieldIndex, withClose);
        }
        /// <summary>
        /// Lets the caller put off reading: with withReadData false, CR_List stays empty and
        /// nothing is opened until the first operation.
        /// </summary>
        public CommonRecords(String sQL_Str, String conn_Str, ADODB.CursorTypeEnum cursorType, bool withReadData, int firstFieldIndex = 0, bool withClose = true, ADODB.LockTypeEnum lockType = ADODB.LockTypeEnum.adLockReadOnly)
        {
            CursorType = cursorType;

            LockType = lockType;
            _SQL_Str = sQL_Str;
            _Conn_Str = conn_Str;

            CR_List = new List<CommonRecord>();

            if (withReadData)
                ReadAllData(firstFieldIndex, withClose);
        }
        /// <summary>
        /// Same as the previous constructor, but keeps the default static cursor.
        /// </summary>
        public CommonRecords(String sQL_Str, String conn_Str, bool withReadData, int firstFieldIndex = 0, bool withClose = true, ADODB.LockTypeEnum lockType = ADODB.LockTypeEnum.adLockReadOnly)
        {
            LockType = lockType;
            _SQL_Str = sQL_Str;
            _Conn_Str = conn_Str;

            CR_List = new List<CommonRecord>();

            if (withReadData)
                ReadAllData(firstFieldIndex, withClose);
        }

        /// <summary>
        /// Lists the column schema rows for the table Villes through OpenSchema and reads each
        /// row's column name, data type, table, catalog and schema. ADOConn must already be open,
        /// for example after a read with withClose false.
        /// </summary>
        public void test()
        {
            ADODB.Recordset colNameRSet;
            Object[] colCriteria = { null, null, @"Villes" };

            colNameRSet = ADOConn.OpenSchema(ADODB.SchemaEnum.adSchemaColumns, colCriteria, Type.Missing);
            while(colNameRSet.EOF == false)
            {
                String COLUMN_NAME = colNameRSet.Fields["COLUMN_NAME"].Value.ToString();
                String DATA_TYPE = colNameRSet.Fields["DATA_TYPE"].Value.ToString();
                String TABLE_NAME = colNameRSet.Fields["TABLE_NAME"].Value.ToString();
                String TABLE_CATALOG = colNameRSet.Fields["TABLE_CATALOG"].Value.ToString();
                String TABLE_SCHEMA = colNameRSet.Fields["TABLE_SCHEMA"].Value.ToString();

                colNameRSet.MoveNext();
            }
        }

        /// <summary>
        /// Opens the connection and recordset when they are closed and copies each remaining row
        /// into a new CommonRecord keyed by field name, then appends it to CR_List. Columns before
        /// firstFieldIndex are left out: with firstFieldIndex 1 and fields Id, Name, City, each
        /// record holds only Name and City. With withClose false the recordset stays open at EOF,
        /// so a second call finds it open and adds no rows.
        /// </summary>
        public void ReadAllData(int firstFieldIndex = 0,bool withClose = true)
        {
            // When the JsonDebugOpenClose setting parses to a positive number, the connection is
            // opened and closed that many times before the read, and every error is ignored. A
            // setting of "3" gives three open/close cycles; a missing, non-numeric or non-positive
            // value skips this step.
            if (withClose)
            {
                var jsonDebug = System.Configuration.ConfigurationManager.AppSettings["JsonDebugOpenClose"];
                if (jsonDebug != null)
                {
                    int nDebug = 0;
                    if (int.TryParse(jsonDebug, out nDebug))
                    {
                        if (nDebug > 0)
                        {
                            for (int i = 0; i < nDebug; i++)
                            {
                                if (ADOConn.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                                {
                                    try
                                    {
                                        ADOConn.Open(_Conn_Str);
                                        ADOConn.Close();
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                    }
                }
            }

            try
            {
                // Opening only a closed connection lets a connection kept open by an earlier
                // withClose false call be reused.
                if (ADOConn.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADOConn.Open(_Conn_Str);
                }
                if (ADORS.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADORS.Open(_SQL_Str, ADOConn, CursorType,LockType);
                }

                // Reading starts at the recordset's current position; a freshly opened recordset
                // starts on its first row.
                while (!ADORS.EOF)
                {
                    CommonRecord cr = new CommonRecord();
                    for (int i = firstFieldIndex; i < ADORS.Fields.Count; i++)
                    {
                        cr.Add(ADORS.Fields[i].Name, ADORS.Fields[i].Value);
                    }
                    CR_List.Add(cr);

                    ADORS.MoveNext();
                }

                // With withClose false both objects stay open, so later calls can reuse them or
                // Close can end them.
                if (withClose)
                {
                    ADORS.Close();
                    ADOConn.Close();
                }
            }
            catch(Exception ex)
            {
                if (Directory.Exists(@"d:\fenvibex\brol"))
                {
                    File.AppendAllText(@"d:\fenvibex\brol\LogBounces.log", $"CommonRecords Info In ReadAllData {ex.Message}{Environment.NewLine} ");
                }

                // Closes the connection only when the caller asked for closing and it is open,
                // then rethrows with the SQL text added so the failing query shows in the message.
                if (withClose && ADOConn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                {
                    ADOConn.Close();
                }
                throw new Exception($"{ex.Message}{Environment.NewLine}SQL => {_SQL_Str}");
            }
        }

        /// <summary>
        /// Writes every field of cr into each row from the recordset's current position to EOF and
        /// saves row by row, so on a fresh recordset every row the query returns gets the same
        /// values. It does not rewind a recordset left open by an earlier call, and it assigns
        /// values as given, without ConvertForADO.
        /// </summary>
        public void Update(CommonRecord cr, bool withClose = true)
        {
            try
            {
                if (ADOConn.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADOConn.Open(_Conn_Str);
                }
                if (ADORS.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADORS.Open(_SQL_Str, ADOConn, CursorType, LockType);
                }

                while (!ADORS.EOF)
                {
                    foreach (KeyValuePair<string, dynamic> item in cr.Fields)
                    {
                        // Only a field whose Attributes equal exactly this combined flag value is
                        // left unwritten; a field with more or fewer flags is assigned.
                        if (ADORS.Fields[item.Key].Attributes != (int)(ADODB.FieldAttributeEnum.adFldMayBeNull | ADODB.FieldAttributeEnum.adFldFixed | ADODB.FieldAttributeEnum.adFldUnknownUpdatable | ADODB.FieldAttributeEnum.adFldMayDefer))
                        {
                            ADORS.Fields[item.Key].Value = item.Value;
                        }
                    }

                    ADORS.Update();

                    ADORS.MoveNext();
                }

                // After the loop, a COMException from reading the key field is swallowed and
                // CurrentID keeps its previous value.
                try
                {
                    CurrentID = ADORS.Fields[_KeyName].Value;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    ///erreur si clé primaire non numérique ou non définit
                }

                if (withClose)
                {
                    ADORS.Close();
                    ADOConn.Close();
                }
            }
            catch (Exception ex)
            {
                // Only the connection is closed before the rethrow; with withClose false it stays
                // open for the caller.
                if (withClose)
                {
                    ADOConn.Close();
                }
                throw ex;
            }
        }

        #region Specific_Update++
        /// <summary>
        /// Idem ADD mais à partir d'un uniqueKey
        /// </summary>
        /// <param name="cr">CommonRecord mis à jour à sauvegarder dans la table</param>
        /// <param name="uniqueKeyName">Nom de la clé primaire servant de sélecteur</param>
        /// <param name="uniqueKeyValue">Valeur de la Primary Key, sélecteur du Update</param>
        /// <param name="withClose">Optionel fermer la base true par défaut</param>
        public void Update(CommonRecord cr, string uniqueKeyName, dynamic uniqueKeyValue, bool withClose = true)
        {
            //La Clé primaire n'est pas Automatiquement sauvegardée
            //Si l'utilisateur souhaite à l'inverse une clé auto à jour
            //Il choisit le nom du champs clé dans la configuration
            //Lors d'un nouvel enregistrement (CurrentID = -1)
            try
            {
                if (ADOConn.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADOConn.Open(_Conn_Str);
                }
                if (ADORS.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADORS.Open(_SQL_Str, ADOConn, CursorType, LockType);
                }

                // Scans from the current position to EOF and rewrites every row whose key, as
                // text, equals uniqueKeyValue.ToString() under an ordinal, case-sensitive
                // comparison, so rows that share a key value are all updated. The key field itself
                // is never written, and the other fields go through ConvertForADO first.
                while (!ADORS.EOF)
                {
                    //SearchFied == UniqueKey Keyget
                    if (ADORS.Fields[uniqueKeyName].Value.ToString().Equals(uniqueKeyValue.ToString()))
                    {
                        foreach (KeyValuePair<string, dynamic> item in cr.Fields)
                        {
                            if (item.Key != uniqueKeyName)
                            {
                                dynamic converted = null;
                                ConvertForADO(ADORS.Fields[item.Key], item.Value, ref converted);
                                ADORS.Fields[item.Key].Value = converted;
                            }
                        }
                        // Saves the matched row once all of its fields are set.
                        ADORS.Update();
                    }

                    ADORS.MoveNext();
                }

                // CurrentID comes from the _KeyName field, not from uniqueKeyName; a COMException
                // here leaves it unchanged.
                try
                {
                    //primary key
                    CurrentID = ADORS.Fields[_KeyName].Value;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    ///erreur si clé primaire non numérique ou non définit
                }

                if (withClose)
                {
                    ADORS.Close();
                    ADOConn.Close();
                }
            }
            catch (Exception ex)
            {
                if (withClose)
                {
                    ADOConn.Close();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Idem ADD mais à partir d'un uniqueKey
        /// </summary>
        /// <param name="cr">CommonRecord mis à jour à sauvegarder dans la table</param>
        /// <param name="uniqueKeyName">Nom de la clé primaire servant de sélecteur</param>
        /// <param name="uniqueKeyValue">Valeur de la Primary Key, sélecteur du Update</param>
        /// <param name="withClose">Optionel fermer la base true par défaut</param>
        public bool Update(CommonRecord cr, string uniqueKeyName, dynamic uniqueKeyValue, ref string bigRetMsg, bool withClose = true)
        {
            //La Clé primaire n'est pas Automatiquement sauvegardée
            //Si l'utilisateur souhaite à l'inverse une clé auto à jour
            //Il choisit le nom du champs clé dans la configuration
            //Lors d'un nouvel enregistrement (CurrentID = -1)
            fieldOnErr = "";
            // Both tracking members are reset so that they describe only this call.
            listChampOK = new List<string>();

            try
            {
                if (ADOConn.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADOConn.Open(_Conn_Str);
                }
                if (ADORS.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADORS.Open(_SQL_Str, ADOConn, CursorType, LockType);
                }
                // Returns false with "No record" when the recordset reports zero rows, before any
                // search.
                if (ADORS.RecordCount == 0)
                {
                    bigRetMsg = @"No record";
                    return false;
                }
                // Rewinds so that Find searches the whole recordset, even when an earlier call
                // left it positioned elsewhere.
                ADORS.MoveFirst();

                if (!ADORS.EOF)
                {
                    string delim = "";
                    string field = "";
                    // Gets the delimiter that cr gives for the key field's ADO type; the second
                    // output is not used here.
                    cr.TransformADOTypeToEnum(ADORS.Fields[uniqueKeyName].Type, ref delim, ref field);

                    // Builds an ADO Find criterion that wraps the value in that delimiter. Key
                    // Code, value AB12 and delimiter ' give "Code = 'AB12'"; an empty delimiter
                    // gives "Code = AB12".
                    string findString = string.Format("{0} = {2}{1}{2}", uniqueKeyName, uniqueKeyValue, delim);
                    ADORS.Find(findString);

                    //SearchFied == UniqueKey Keyget
                    if (ADORS.Fields[uniqueKeyName].Value.ToString().Equals(uniqueKeyValue.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the row Find landed on is written, after a case-insensitive check
                        // of its key. ConvertForADO runs outside the inner try, so its parse
                        // errors reach the outer catch, whose message lacks the field name.
                        // Assignment errors are caught here with the field name, and listChampOK
                        // then lists the fields already assigned.
                        foreach (KeyValuePair<string, dynamic> item in cr.Fields)
                        {
                            if (item.Key != uniqueKeyName)
                            {
                                dynamic converted = null;
                                ConvertForADO(ADORS.Fields[item.Key], item.Value, ref converted);
                                try
                                {
                                    ADORS.Fields[item.Key].Value = converted;
                                    listChampOK.Add(item.Key);
                                }
                                catch(Exception ex)
                                {
                                    fieldOnErr = item.Key;
                                    bigRetMsg = string.Format("Field : {0} Erreur : {1}", fieldOnErr, ex.Message);

                                    if (withClose)
                                    {
                                        ADOConn.Close();
                                    }
                                    return false;
                                }
                            }
                        }
                        ADORS.Update();
                    }
                }

                // CurrentID is set to the requested key value, not read back from the recordset.
                try
                {
                    //primary key
                    CurrentID = uniqueKeyValue;
                }
                catch (System.Runtime.InteropServices.COMException msg)
                {
                    ///erreur si clé primaire non numérique ou non définit
                    bigRetMsg = msg.Message;
                    return false;
                }

                if (withClose)
                {
                    ADORS.Close();
                    ADOConn.Close();
                }
            }
            catch (Exception ex)
            {
                // Any other failure is reported as "Erreur : " plus the message, and the
                // connection is closed only when withClose is true.
                bigRetMsg = string.Format("Erreur : {0}", ex.Message);

                if (withClose)
                {
                    ADOConn.Close();
                }
                return false;
            }
            return true;
        }
        #endregion

        #region Specific_Delete++
        /// <summary>
        /// Efface le record sélectionné
        /// La fonction recherche l'enregistrement dont la colonne uniqueKeyName
        /// possède la valeur uniqueKeyValue et efface ce seul enregistrement
        /// </summary>
        /// <param name="uniqueKeyName">Nom de la Colonne ayant une valeur unique</param>
        /// <param name="uniqueKeyValue">Valeur de la clé unique utilisée pour le critère de recherche</param>
        /// <param name="withClose">Fermer la base de données : true (Optional)</param>
        /// <returns>True/False</returns>
        [Obsolete("Use bool Delete(CommonRecord cr, string uniqueKeyName, dynamic uniqueKeyValue,ref string bigRetMsg")]
        public bool Delete(CommonRecord cr, string uniqueKeyName, dynamic uniqueKeyValue, bool withClose = true)
        {
            try
            {
                if (ADOConn.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADOConn.Open(_Conn_Str);
                }
                if (ADORS.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADORS.Open(_SQL_Str, ADOConn, CursorType, LockType);
                }
                // Scans from the current position and deletes only the first row whose key text
                // equals uniqueKeyValue.ToString(), compared case-sensitively, then stops.
                while (!ADORS.EOF)
                {
                    //UniqueKey value to delete
                    if (ADORS.Fields[uniqueKeyName].Value.ToString().Equals(uniqueKeyValue.ToString()))
                    {
                        ADORS.Delete(AffectEnum.adAffectCurrent);
                        break;
                    }
                    ADORS.MoveNext();
                }

                // Update runs whether or not a row was deleted.
                ADORS.Update();

                if (withClose)
                {
                    ADORS.Close();
                    ADOConn.Close();
                }
            }
            catch (Exception)
            {
                // Any error gives false and the message is discarded; the other Delete overload
                // returns it through bigRetMsg.
                if (withClose)
                {
                    ADOConn.Close();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Efface le record sélectionné
        /// La fonction recherche l'enregistrement dont la colonne uniqueKeyName
        /// possède la valeur uniqueKeyValue et efface ce seul enregistrement
        /// Version avec bigRetMsg string pour obtenir l'erreur éventuelle
        /// </summary>
        /// <param name="uniqueKeyName">Nom de la Colonne ayant une valeur unique</param>
        /// <param name="uniqueKeyValue">Valeur de la clé unique utilisée pour le critère de recherche</param>
        /// <param name="withClose">Fermer la base de données : true (Optional)</param>
        /// <returns>True/False</returns>
        public bool Delete(CommonRecord cr, string uniqueKeyName, dynamic uniqueKeyValue, ref string bigRetMsg, bool withClose = true)
        {
            try
            {
                if (ADOConn.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADOConn.Open(_Conn_Str);
                }
                if (ADORS.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADORS.Open(_SQL_Str, ADOConn, CursorType, LockType);
                }
                // An empty recordset returns false with "No record" before any search.
                if (ADORS.RecordCount == 0)
                {
                    bigRetMsg = @"No record";
                    return false;
                }
                ADORS.MoveFirst();
                if (!ADORS.EOF)
                {
                    string delim = "";
                    string field = "";
                    // Here cr only supplies the delimiter for the Find criterion, which is built
                    // from the key's ADO type as in the reporting Update.
                    cr.TransformADOTypeToEnum(ADORS.Fields[uniqueKeyName].Type, ref delim, ref field);

                    string findString = string.Format("{0} = {2}{1}{2}", uniqueKeyName, uniqueKeyValue, delim);
                    ADORS.Find(findString);

                    //UniqueKey value to delete
                    if (ADORS.Fields[uniqueKeyName].Value.ToString().Equals(uniqueKeyValue.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // Deletes only the row Find reached, after a case-insensitive check of its
                        // key.
                        ADORS.Delete(AffectEnum.adAffectCurrent);
                    }
                }

                ADORS.Update();

                if (withClose)
                {
                    ADORS.Close();
                    ADOConn.Close();
                }
            }
            catch (Exception ex)
            {
                if (withClose)
                {
                    ADOConn.Close();
                }
                // The exception message is returned to the caller instead of being thrown.
                bigRetMsg = ex.Message;
                return false;
            }
            return true;
        }

        #endregion

        #region Add++

        /// <summary>
        /// Appends one new row built from cr's fields, each converted with ConvertForADO, saves it,
        /// then reads _KeyName into CurrentID so the caller can see the new row's key value. After
        /// closing the connection when withClose is true, exceptions are rethrown.
        /// </summary>
        public void Add(CommonRecord cr, bool withClose = true)
        {
            try
            {
                if (ADOConn.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADOConn.Open(_Conn_Str);
                }
                if (ADORS.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADORS.Open(_SQL_Str, ADOConn, CursorType, LockType);
                }

                // AddNew places the recordset on a blank pending row; the field assignments below
                // fill it and Update saves it.
                ADORS.AddNew();

                foreach (KeyValuePair<string, dynamic> item in cr.Fields)
                {
                    if (ADORS.Fields[item.Key].Attributes != (int)(ADODB.FieldAttributeEnum.adFldMayBeNull | ADODB.FieldAttributeEnum.adFldFixed | ADODB.FieldAttributeEnum.adFldUnknownUpdatable | ADODB.FieldAttributeEnum.adFldMayDefer))
                    {
                        dynamic converted = null;
                        ConvertForADO(ADORS.Fields[item.Key], item.Value, ref converted);
                        ADORS.Fields[item.Key].Value = converted;
                    }
                }

                ADORS.Update();

                try
                {
                    CurrentID = ADORS.Fields[this._KeyName].Value;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    ///erreur si clé primaire non numérique ou non définit
                }

                if (withClose)
                {
                    ADORS.Close();
                    ADOConn.Close();
                }
            }
            catch (Exception ex)
            {
                if (withClose)
                {
                    ADOConn.Close();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Turns any value into one that matches field.Type by first reducing it to trimmed text:
        /// null or blank input gives DBNull, so "  " stores a database null. Parse failures from
        /// long, bool, double, DateTime or int parsing throw out of this method to the caller;
        /// callers here ignore the boolean result.
        /// </summary>
        public bool ConvertForADO(ADODB.Field field, dynamic itemToConvert, ref dynamic itemConverted)
        {
            itemConverted = null;

            if (itemToConvert == null)
            {
                itemToConvert = "";
            }
            // Values that are not strings are converted through ToString, so a number or date is
            // parsed back from its current-culture text.
            if (itemToConvert.GetType() != typeof(System.String))
            {
                itemToConvert = itemToConvert.ToString();
            }

            itemToConvert = ((string)itemToConvert).Trim();

            if (itemToConvert.GetType() == typeof(System.String))
            {
                if (string.IsNullOrEmpty(itemToConvert))
                {
                    itemConverted = DBNull.Value;
                    return true;
                }

                switch (field.Type)
                {
                    case ADODB.DataTypeEnum.adBigInt:
                    case ADODB.DataTypeEnum.adUnsignedBigInt:
                        itemConverted = long.Parse(itemToConvert);
                        break;
                    case ADODB.DataTypeEnum.adBSTR:
                    case ADODB.DataTypeEnum.adChar:
                    case ADODB.DataTypeEnum.adWChar:
                    case ADODB.DataTypeEnum.adVarChar:
                    case ADODB.DataTypeEnum.adVarWChar:
                        itemConverted = itemToConvert;
                        break;
                    case ADODB.DataTypeEnum.adBoolean:
                        // Accepts -1 and 0 as true and false; any other text must parse as a bool,
                        // so "True" works and "1" throws FormatException.
                        if (itemToConvert == "-1")
                        {
                            itemToConvert = "true";
                        }
                        if (itemToConvert == "0")
                        {
                            itemToConvert = "false";
                        }
                        itemConverted = bool.Parse(itemToConvert);
                        break;
                    // Small and tiny integers share the double path with the floating and currency
                    // types.
                    case ADODB.DataTypeEnum.adSmallInt:
                    case ADODB.DataTypeEnum.adSingle:
                    case ADODB.DataTypeEnum.adDouble:
                    case ADODB.DataTypeEnum.adCurrency:
                    case ADODB.DataTypeEnum.adDecimal:
                    case ADODB.DataTypeEnum.adTinyInt:
                    case ADODB.DataTypeEnum.adNumeric:

                        // Replacing "." with the culture separator lets dot-decimal text parse:
                        // under a comma-decimal culture "12.5" becomes "12,5" and parses to 12.5,
                        // and under a dot culture the text is unchanged.
                        var decimalChar = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                        if (!string.IsNullOrEmpty(decimalChar))
                            itemToConvert = itemToConvert.Replace(".", decimalChar);

                        itemConverted = double.Parse(itemToConvert);
                        break;


                    // Date and time fields use DateTime.Parse with the current culture, so day and
                    // month order follow that culture.
                    case ADODB.DataTypeEnum.adDate:
                    case ADODB.DataTypeEnum.adDBDate:
                    case ADODB.DataTypeEnum.adDBTime:
                    case ADODB.DataTypeEnum.adDBTimeStamp:
                        itemConverted = DateTime.Parse(itemToConvert);
                        break;
                    // Unsigned types also go through int.Parse, so text above 2147483647 throws
                    // OverflowException.
                    case ADODB.DataTypeEnum.adInteger:
                    case ADODB.DataTypeEnum.adUnsignedTinyInt:
                    case ADODB.DataTypeEnum.adUnsignedSmallInt:
                    case ADODB.DataTypeEnum.adUnsignedInt:
                        itemConverted = int.Parse(itemToConvert);
                        break;
                    // Long binary and long text fields receive the trimmed string as it is.
                    case ADODB.DataTypeEnum.adLongVarBinary:
                        itemConverted = itemToConvert;
                        break;
                    case ADODB.DataTypeEnum.adLongVarChar:
                    case ADODB.DataTypeEnum.adLongVarWChar:
                        itemConverted = itemToConvert;
                        break;
                    // Types not covered
                    case ADODB.DataTypeEnum.adEmpty:
                    case ADODB.DataTypeEnum.adIDispatch:
                    case ADODB.DataTypeEnum.adError:
                    case ADODB.DataTypeEnum.adVariant:
                    case ADODB.DataTypeEnum.adIUnknown:
                    case ADODB.DataTypeEnum.adFileTime:
                    case ADODB.DataTypeEnum.adGUID:
                    case ADODB.DataTypeEnum.adBinary:
                    case ADODB.DataTypeEnum.adUserDefined:
                    case ADODB.DataTypeEnum.adChapter:
                    case ADODB.DataTypeEnum.adPropVariant:
                    case ADODB.DataTypeEnum.adVarNumeric:
                    case ADODB.DataTypeEnum.adVarBinary:
                    case ADODB.DataTypeEnum.adArray:
                        itemConverted = itemToConvert;
                        break;
                    // Any type not listed also receives the trimmed string unchanged.
                    default: itemConverted = itemToConvert;
                        break;
                }
            }
            else
            {
                // unhandled type
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ajoute le CommonRecord dans la table
        /// </summary>
        /// <param name="cr">CommonRecord à sauvegarder dans la table</param>
        /// <param name="bigRetMsg">Message d'erreur éventuel</param>
        /// <param name="withClose">Optionel fermer la base true par défaut</param>
        /// <param name="exitOnError">Optionel arrêter à la première erreur true par défaut</param>
        public bool Add(CommonRecord cr, ref string bigRetMsg, bool withClose = true, bool exitOnError = true)
        {
            // Error tracking is reset so that FieldOnErr and ListChampOK describe only this call.
            fieldOnErr = "";
            listChampOK = new List<string>();
            try
            {
                if (ADOConn.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADOConn.Open(_Conn_Str);
                }
                if (ADORS.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADORS.Open(_SQL_Str, ADOConn, CursorType, LockType);
                }

                // Creates the pending row; each field is tried on its own, so a bad field can
                // either end the call or be skipped.
                ADORS.AddNew();

                foreach (KeyValuePair<string, dynamic> item in cr.Fields)
                {
                    try
                    {
                        //Conserve le nom du champ pour les éventuelles erreurs d'enregistrement
                        fieldOnErr = item.Key;
                        // A field with exactly the skipped attribute combination is not written
                        // but becomes _KeyName, so its value after Update fills CurrentID; this
                        // choice stays in force for later calls on the instance.
                        if (ADORS.Fields[item.Key].Attributes != (int)(ADODB.FieldAttributeEnum.adFldMayBeNull | ADODB.FieldAttributeEnum.adFldFixed | ADODB.FieldAttributeEnum.adFldUnknownUpdatable | ADODB.FieldAttributeEnum.adFldMayDefer))
                        {
                            FieldOnErr = item.Key;
                            dynamic converted = null;
                            ConvertForADO(ADORS.Fields[item.Key], item.Value, ref converted);
                            ADORS.Fields[item.Key].Value = converted;
                            listChampOK.Add(item.Key);
                        }
                        else
                        {
                            _KeyName = item.Key;
                        }
                    }
                    catch(Exception ex)
                    {
                        // With exitOnError true the call returns false at once. With false it
                        // moves on and still saves: fields A ok, B failing and C ok give
                        // listChampOK A and C, bigRetMsg about B, fieldOnErr C, and a true result.
                        bigRetMsg = string.Format("Field : {0} Erreur : {1}", fieldOnErr,ex.Message);

                        // The non-short-circuit & checks both flags; the connection is closed only
                        // when both are true.
                        if (withClose & exitOnError)
                        {
                            ADOConn.Close();
                        }
                        if (exitOnError)
                        {
                            return false;
                        }
                    }                 
                }

                ADORS.Update();

                // Reads back the key field chosen above, or the configured _KeyName when no field
                // was skipped.
                try
                {
                    //primary key
                    CurrentID = ADORS.Fields[_KeyName].Value;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    ///erreur si clé primaire non numérique ou non définit
                }

                if (withClose)
                {
                    ADORS.Close();
                    ADOConn.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors from opening, AddNew or Update are reported as the bare message.
                if (withClose)
                {
                    ADOConn.Close();
                }
                bigRetMsg = ex.Message;
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Sets one field on every row whose keyName value equals keyValue as text (ordinal,
        /// case-sensitive) and saves each match, so several matching rows all change.
        /// </summary>
        public void UpdateOneField(string fieldName, dynamic fieldValue, dynamic keyValue, string keyName, bool withClose =true)
        {
            try
            {
                if (ADOConn.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADOConn.Open(_Conn_Str);
                }
                // An open recordset is rewound to its first row unless it is empty, so the scan
                // covers every row even after earlier calls moved it; a closed one is opened
                // fresh.
                if (ADORS.State != (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    if(ADORS.RecordCount != 0)
                    {
                        ADORS.MoveFirst();
                    }
                }
                else
                {
                    ADORS.Open(_SQL_Str, ADOConn, CursorType, LockType);
                }


                while (!ADORS.EOF)
                {
                    //SearchFied == UniqueKey Keyget
                    if (ADORS.Fields[keyName].Value.ToString().Equals(keyValue.ToString()))
                    {
                        dynamic converted = null;
                        ConvertForADO(ADORS.Fields[fieldName], fieldValue, ref converted);
                        ADORS.Fields[fieldName].Value = converted;
                        ADORS.Update();
                    }                  
                    
                    ADORS.MoveNext();                   
                }

                if (withClose)
                {
                    ADORS.Close();
                    ADOConn.Close();
                }
            }
            catch (Exception ex)
            {
                // Closes only the connection when withClose is true, then rethrows the exception
                // to the caller.
                if (withClose)
                {
                    ADOConn.Close();
                }
                throw ex;
            }
        }

        #region IEnumerable members++

        /// <summary>
        /// Yields CR_List's records lazily in load order; appending to the list during enumeration
        /// makes the List enumerator throw InvalidOperationException on its next step.
        /// </summary>
        public IEnumerator<CommonRecord> GetEnumerator()
        {
            foreach (CommonRecord element in CR_List)
            {
                yield return element;
            }
        }
        /// <summary>
        /// Non-generic form walks the same list, so both enumerators see the same records.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (CommonRecord element in CR_List)
            {
                yield return element;
            }
        }
        #endregion

        /// <summary>
        /// Closes whatever is still open, recordset first and then connection, which makes it the
        /// matching call after operations run with withClose false; errors come back in bigRetMsg
        /// with a false result.
        /// </summary>
        public bool Close(ref string bigRetMsg)
        {
            bigRetMsg = "";
            try
            {
                if (ADORS.State != (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADORS.Close();
                }
                if (ADOConn.State != (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ADOConn.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                bigRetMsg = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Needs both the connection and the recordset already open, for example after a call with
        /// withClose false, and never opens them. It asks cr.TransformADOTypeToEnum for the
        /// delimiter and insert text that match myFieldName's ADO type; delimitor is reset to empty
        /// first, so an early failure leaves it empty.
        /// </summary>
        public bool GetFieldDelimitor(CommonRecord cr, string myFieldName, ref string bigRetMsg, ref string delimitor, ref string insertKeyValue)
        {
            delimitor = "";
            try
            {
                if (ADOConn.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    bigRetMsg = "Connection closed";
                    return false;
                }

                if (ADORS.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    bigRetMsg = "Recordset closed";
                    return false;
                }
                cr.TransformADOTypeToEnum(ADORS.Fields[myFieldName].Type, ref delimitor, ref insertKeyValue);
            }
            catch (Exception ex)
            {
                bigRetMsg = ex.Message;
                return false;
            }
            return true;
        }
    }
}
