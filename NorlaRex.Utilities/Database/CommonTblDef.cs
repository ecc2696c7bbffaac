using NorlaRex.Utilities.InterfaceDef;
using System;
using System.Collections.Generic;
using System.Collections;
using ADODB;
using System.Linq;
using System.Globalization;
using NorlaRex.Utilities.Extended;

namespace NorlaRex.Utilities.Database
{
	/// <summary>
	/// La classe CommonTblDef donne la structure de la Table retournée par une requête SQL
	/// elle permet aussi de faire le parcours des enregistrements retournés par cette meme requête
	/// </summary>
	public class CommonTblDef : IEnumerable<CommonFieldDef>
	{
		/// <summary>
		/// Stays null until ReadDef, AddOneRecord, UpdateOneRecord or DelOneRecord has run, so a
		/// parameterless instance cannot be enumerated before one of those calls.
		/// </summary>
		List<CommonFieldDef> CFD_List = null;

		/// <summary>
		/// Le constructeur CommonTblDef accepte une requete SQL EN PARAMETRE
		/// (les % ne sont pas acceptés, remplacer par des * ), 
		/// ainsi qu'une chaine de connection lue dans un fichier .ini
		/// et renvoi la structure des champs dans laquelle contenu des champs
		/// </summary>
		/// <param name="sQL_Cmd"></param>
		/// <param name="conn_Str"></param>
		public CommonTblDef(string sQL_Cmd, string conn_Str)
		{
			this.ReadDef( sQL_Cmd, conn_Str.Transforme_Cnc_Ini());
		}

		/// <summary>
		/// Le constructeur CommonTblDef accepte une requete SQL EN PARAMETRE
		/// (les % ne sont pas acceptés, remplacer par des * ), mais avec une selection
		/// suivant une valeur passée en parametre plus fine que dans le 1er cas,
		/// cependant cette valeur en parametre doit appartenir a la clé de la table sur l'ID
		/// ainsi qu'une chaine de connection lue dans un fichier .ini
		/// et renvoi la structure des champs dans laquelle contenu des champs
		/// </summary>
		/// <param name="sQL_Cmd"></param>
		/// <param name="conn_Str"></param>
		/// <param name="UKField"></param>
		/// <param name="UKValue"></param>
		public CommonTblDef(string sQL_Cmd, string conn_Str, string UKField, dynamic UKValue )
		{
			this.ReadDef( sQL_Cmd, conn_Str.Transforme_Cnc_Ini(), UKField, UKValue);
		}

		public CommonTblDef()
		{
		}

		/// <summary>
		/// La fonction TableExist permet de savoir si une table existe
		/// dans une base de données (en String ou via une DSN préalablement déclarée)
		/// </summary>
		/// <param name="conn_Str"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public static bool TableExist(string conn_Str, string tableName)
		{
			ADODB.Recordset Recs = new ADODB.RecordsetClass();
			ADODB.Connection Cnc = new ADODB.ConnectionClass();

			try
			{
				Cnc.ConnectionString = conn_Str.Transforme_Cnc_Ini();

				List<string> listeTables = new List<string>();
				Cnc.Open();
				Recs = Cnc.OpenSchema(ADODB.SchemaEnum.adSchemaTables);
				while (Recs.EOF == false)
				{
					listeTables.Add(string.Format("{0}", Recs.Fields["TABLE_NAME"].Value));
					Recs.MoveNext();
				}

				Recs.Close();
				Cnc.Close();
				// The match is exact and case-sensitive on TABLE_NAME.
				return listeTables.Contains(tableName);
			}
			catch (Exception)
			{
				// Close throws on an object that was never opened, so these errors are ignored in
				// order to keep returning false.
				try
				{
					Recs.Close();
					Cnc.Close();
				}
				catch (Exception)
				{
				}

				// Any failure, such as a bad connection string, also returns false, so it cannot
				// be told apart from a missing table.
				return false;
			}
		}

		/// <summary>
		/// La fonction ExecuteCmd permet d'exécuter une requete quelconque de type SQL, excluant les Select,
		/// la requete peut concerner la base de donnée, les tables ou un objet dans la base
		/// comme un CREATE INDEX ...
		/// </summary>
		/// <param name="conn_Str"></param>
		/// <param name="Cmd"></param>
		/// <param name="BigRetMsg"></param>
		/// <returns></returns>
		public static bool ExecuteCmd(string conn_Str, string Cmd, ref string BigRetMsg)
		{
			// Cleared first, so that on success the message is always empty.
			BigRetMsg = "";
			try
			{
				ADODB.Connection Cnc = new ADODB.ConnectionClass();
				Cnc.ConnectionString = conn_Str.Transforme_Cnc_Ini();
				Cnc.Open();

				ADODB.Command Cmnd = new ADODB.CommandClass();
				Cmnd.CommandType = ADODB.CommandTypeEnum.adCmdText;
				Cmnd.CommandText = Cmd;
				Cmnd.ActiveConnection = Cnc;
				object recordsAffected;
				object parameters = Type.Missing;
				// -1 leaves the execution options unspecified; the number of affected records is
				// not returned to the caller.
				Cmnd.Execute(out recordsAffected, ref parameters, -1);
				Cnc.Close();

				return true;
			}
			catch (Exception ex)
			{
				BigRetMsg = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Without UKValue, or with a null UKValue, the structure is read with the values of the
		/// first row; UKField defaults to "ID".
		/// </summary>
		public void ReadDef( string sQL_Cmd, string conn_Str, string UKField = "ID", dynamic UKValue = null)
		{
			ADODB.Recordset Recs = new ADODB.RecordsetClass();
			ADODB.Connection Cnc = new ADODB.ConnectionClass();

			try
			{
				this.CFD_List = new List<CommonFieldDef>();
				conn_Str = conn_Str.Transforme_Cnc_Ini();
				Cnc.Open(conn_Str);
				// A read-only static cursor is enough, since this method only reads the structure
				// and one row.
				Recs.Open(sQL_Cmd, Cnc, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockReadOnly, -1);

				//Positionnement sur l'enregistrement de la clé primaire
				// si le UKValue est à Null, i.e. on a positionnerà vide ou zéro
				// ou on n'a pas trouvé l'enregistreement audit => l'utilisateur
				// on sait par là si la chaine de UkValue est correcte, en fonction de son retour
				if (UKValue != null && Recs.RecordCount >= 1)
				{
					bool UKOK = false;
                    if (!Recs.EOF)
                    {
						// Checking that UKField is one of the selected columns keeps
						// Recs.Fields[UKField] below from throwing when the query does not return
						// that column. The name comparison ignores case, using the current
						// culture.
						for (int i = 0; i < Recs.Fields.Count; i++)
						{
							if(( Recs.Fields[i].Name).Equals( UKField, StringComparison.CurrentCultureIgnoreCase) )
							{
								UKOK = true;
							}
						}
					}

					//si on a positionner la clé unique à la reacherche de son enregistrement
                    if (UKOK)
                    {
						while (Recs.EOF == false)
						{
                            // The match is done on the formatted text of the column, so UKValue
                            // must be given as a string in that same form: a key of 42 matches
                            // only "42". Without a match the loop stops at EOF, and every
                            // FirstValue below is then null, which is how a caller can tell the
                            // key was not found.
                            if (string.Format("{0}", Recs.Fields[UKField].Value) == UKValue)
                            {
								break;
							}
							Recs.MoveNext();
						}
					}
				}

                for (int i = 0; i < Recs.Fields.Count; i++)
				{
					CommonFieldDef fd = new CommonFieldDef(Recs.Fields[i].Name, Recs.Fields[i].Type, Recs.Fields[i].DefinedSize, Recs.Fields[i].NumericScale, i);
					// FirstValue comes from the current record: the first row by default, or the
					// row found for UKValue.
					if (Recs.EOF == false)
					{
						fd.FirstValue = Recs.Fields[i].Value;
					}
					else
					{
						fd.FirstValue = null;
					}
					this.CFD_List.Add(fd);
				}
				Recs.Close();
				Cnc.Close();

			}

			catch (Exception)
			{
				Cnc.Close();
				throw;
			}
		}

		/// <summary>
		///  La fonction TransformADOTypeToEnum permet de retourner un type énuméré pour un type
		/// ado passé en parametre
		/// </summary>
		/// <param name="aDOType"></param>
		/// <returns></returns>
		public EGW_FieldtypeNew TransformADOTypeToEnum(ADODB.DataTypeEnum aDOType, ref string whereDelimitor, ref string insertKeyValue)
		{
			switch (aDOType)
			{
				case ADODB.DataTypeEnum.adBigInt:
				case ADODB.DataTypeEnum.adUnsignedBigInt:
					whereDelimitor = "";
					insertKeyValue = "-1";
					return NorlaRex.Utilities.InterfaceDef.EGW_FieldtypeNew.FLD_TYPE_BIGINT;
				case ADODB.DataTypeEnum.adBSTR:
				case ADODB.DataTypeEnum.adChar:
				case ADODB.DataTypeEnum.adWChar:
				case ADODB.DataTypeEnum.adVarChar:
				case ADODB.DataTypeEnum.adVarWChar:
					// whereDelimitor is the character to put around a literal of this type in a
					// WHERE clause: a quote for text, none for numbers and bits.
					whereDelimitor = "'";
					insertKeyValue = "99999";
					return NorlaRex.Utilities.InterfaceDef.EGW_FieldtypeNew.FLD_TYPE_VCHAR;
				case ADODB.DataTypeEnum.adBoolean:
					whereDelimitor = "";
					insertKeyValue = "-1";
					return NorlaRex.Utilities.InterfaceDef.EGW_FieldtypeNew.FLD_TYPE_BIT;
				case ADODB.DataTypeEnum.adSmallInt:
				case ADODB.DataTypeEnum.adSingle:
				case ADODB.DataTypeEnum.adDouble:
				case ADODB.DataTypeEnum.adCurrency:
				case ADODB.DataTypeEnum.adDecimal:
				case ADODB.DataTypeEnum.adTinyInt:
				case ADODB.DataTypeEnum.adNumeric:
					whereDelimitor = "";
					insertKeyValue = "-1";
					return NorlaRex.Utilities.InterfaceDef.EGW_FieldtypeNew.FLD_TYPE_DOUBLE;
				case ADODB.DataTypeEnum.adDate:
				case ADODB.DataTypeEnum.adDBDate:
				case ADODB.DataTypeEnum.adDBTime:
				case ADODB.DataTypeEnum.adDBTimeStamp:
					// The # delimiter is the date literal syntax of the Jet/Access SQL dialect.
					whereDelimitor = "#";
					insertKeyValue = "1900/01/01";
					return NorlaRex.Utilities.InterfaceDef.EGW_FieldtypeNew.FLD_TYPE_TIME;
				case ADODB.DataTypeEnum.adInteger:
				case ADODB.DataTypeEnum.adUnsignedTinyInt:
				case ADODB.DataTypeEnum.adUnsignedSmallInt:
				case ADODB.DataTypeEnum.adUnsignedInt:
					whereDelimitor = "";
					insertKeyValue = "-1";
					return NorlaRex.Utilities.InterfaceDef.EGW_FieldtypeNew.FLD_TYPE_INT;
				case ADODB.DataTypeEnum.adLongVarBinary:
					whereDelimitor = "";
					insertKeyValue = "1";
					return NorlaRex.Utilities.InterfaceDef.EGW_FieldtypeNew.FLD_TYPE_BLOB;
				case ADODB.DataTypeEnum.adLongVarChar:
				case ADODB.DataTypeEnum.adLongVarWChar:
					whereDelimitor = "'";
					insertKeyValue = "MEMO";
					return NorlaRex.Utilities.InterfaceDef.EGW_FieldtypeNew.FLD_TYPE_LVCHAR;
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
					whereDelimitor = "";
					insertKeyValue = "-1";
					return NorlaRex.Utilities.InterfaceDef.EGW_FieldtypeNew.FLD_TYPE_REJECTED;
				// Any ADO type not listed above falls back to FLD_TYPE_NUMERIC, whereas the types
				// listed just before are marked as rejected.
				default:
					whereDelimitor = "";
					insertKeyValue = "-1";
					return NorlaRex.Utilities.InterfaceDef.EGW_FieldtypeNew.FLD_TYPE_NUMERIC;
			}
		}


		/// <summary>
		/// La fonction AddOneRecord permet de crétare un nouveau record, à partir d'une requete select
		/// il s'agit d'un type générique, aussi les valeurs d'insertion sont passée par colonne dans le dictionnaire
		/// que le parametre FieldsToAdd
		/// </summary>
		/// <param name="sQL_Cmd"></param>
		/// <param name="conn_Str"></param>
		/// <param name="FieldsToAdd"></param>
		public void AddOneRecord(string sQL_Cmd, string conn_Str, System.Collections.Generic.Dictionary<string, dynamic> FieldsToAdd)
		{
			ADODB.Recordset Recs = new ADODB.RecordsetClass();
			ADODB.Connection Cnc = new ADODB.ConnectionClass();

			try
			{
				// Reset to an empty list, so after this call enumeration yields no field.
				this.CFD_List = new List<CommonFieldDef>();
				Cnc.Open(conn_Str.Transforme_Cnc_Ini());

				// An optimistic lock is needed here because a read-only recordset does not accept
				// AddNew or Update.
				Recs.Open(sQL_Cmd, Cnc, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic, -1);
				Recs.AddNew();
				for (int i = 0; i < Recs.Fields.Count; i++)
				{
					object valObjToSet = null;
					// Columns missing from FieldsToAdd keep whatever value AddNew gives them. The
					// lookup uses the dictionary's own comparer, so with a default dictionary the
					// key must match the column name exactly, case included.
					if (FieldsToAdd.ContainsKey(Recs.Fields[i].Name) == true)
					{
						if (Recs.Fields[i].Type == ADODB.DataTypeEnum.adBoolean)
						{
							if (FieldsToAdd[Recs.Fields[i].Name].GetType() == typeof(bool))
							{
								valObjToSet = FieldsToAdd[Recs.Fields[i].Name]; //sert pour tester avec le système
							}
							else if ((FieldsToAdd[Recs.Fields[i].Name]) == "on")
							{
								valObjToSet = true;
							}
							else
							{
								valObjToSet = false;
							}
						}
						else
						{
							if (FieldsToAdd[Recs.Fields[i].Name].GetType() == typeof(string))
							{
								// An empty string is stored as a database NULL, not as an empty
								// text.
								if (string.IsNullOrEmpty(FieldsToAdd[Recs.Fields[i].Name]) == true)
								{
									valObjToSet = DBNull.Value;
								}
								else
								{
									valObjToSet = FieldsToAdd[Recs.Fields[i].Name];
								}
							}
							else
							{
								valObjToSet = FieldsToAdd[Recs.Fields[i].Name];
							}
								
						}
						Recs.Fields[i].Value = valObjToSet;

					}
				}

				Recs.Update();
				Recs.Close();
				Cnc.Close();

			}

			catch (Exception)
			{
				Cnc.Close();
				throw;
            }
		}

        public void AddOneRecord(string sQL_Cmd, string conn_Str, System.Collections.Generic.Dictionary<string, dynamic> FieldsToAdd, string uniqueKeyField, ref dynamic UKAdded)
        {
            ADODB.Recordset Recs = new ADODB.RecordsetClass();
            ADODB.Connection Cnc = new ADODB.ConnectionClass();

            try
            {
                this.CFD_List = new List<CommonFieldDef>();
                Cnc.Open(conn_Str.Transforme_Cnc_Ini());

                Recs.Open(sQL_Cmd, Cnc, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic, -1);
                Recs.AddNew();
                for (int i = 0; i < Recs.Fields.Count; i++)
                {
                    object valObjToSet = null;
                    if (FieldsToAdd.ContainsKey(Recs.Fields[i].Name) == true)
                    {
                        if (Recs.Fields[i].Type == ADODB.DataTypeEnum.adBoolean)
                        {
                            if (FieldsToAdd[Recs.Fields[i].Name].GetType() == typeof(bool))
                            {
                                valObjToSet = FieldsToAdd[Recs.Fields[i].Name]; //sert pour tester avec le système
                            }
                            else if ((FieldsToAdd[Recs.Fields[i].Name]) == "on")
                            {
                                valObjToSet = true;
                            }
                            else
                            {
                                valObjToSet = false;
                            }
                        }
                        else if (Recs.Fields[i].Type == ADODB.DataTypeEnum.adCurrency)
                        {
                            //Définition du format du double suivant les réglages du système
                            NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
                            // Worked example: with a culture whose decimal separator is a comma,
                            // "12.50" becomes "12,50" and parses as 12.5. A double input is
                            // already formatted with the current culture, so the Replace leaves it
                            // unchanged.
                            string s = string.Format("{0}",FieldsToAdd[Recs.Fields[i].Name]);
                            //Remplacement générique du point par le séparateur de décimal approprié
                            s = s.Replace(".", nfi.CurrencyDecimalSeparator);
                            double d = 0;
                            if(double.TryParse(s, out d)) 
                            {
                                valObjToSet = d;
                            } else
                            {
                                // This branch is reached only when TryParse failed: an empty
                                // string gives 0.0, and any other text makes double.Parse throw a
                                // FormatException, which goes back to the caller.
                                valObjToSet = string.IsNullOrEmpty(s) ? 0.0 : double.Parse(s);
                            }
                            
                        }
                        else
                        {
                            if (FieldsToAdd[Recs.Fields[i].Name].GetType() == typeof(string))
                            {
                                if (string.IsNullOrEmpty(FieldsToAdd[Recs.Fields[i].Name]) == true)
                                {
                                    valObjToSet = DBNull.Value;
                                }
                                else
                                {
                                    valObjToSet = FieldsToAdd[Recs.Fields[i].Name];
                                }
                            }
                            else
                            {
                                valObjToSet = FieldsToAdd[Recs.Fields[i].Name];
                            }

                        }

                        Recs.Fields[i].Value = valObjToSet;

                    }
                }

                // The key is read from the new record before Update is called.
                UKAdded = Recs.Fields[uniqueKeyField].Value;
                Recs.Update();
                Recs.Close();
                Cnc.Close();



            }

            catch (Exception)
            {
                Cnc.Close();
                throw;
            }
        }

        public void UpdateOneRecord(string sQL_Cmd, string conn_Str, System.Collections.Generic.Dictionary<string, dynamic> FieldsToUpdate, string uniqueKeyField, ref dynamic UKValue, bool addIfMissing=false)
        {
            bool addNewRec = true;
            ADODB.Recordset Recs = new ADODB.RecordsetClass();
            ADODB.Connection Cnc = new ADODB.ConnectionClass();

            try
            {
                this.CFD_List = new List<CommonFieldDef>();
                Cnc.Open(conn_Str.Transforme_Cnc_Ini());

                Recs.Open(sQL_Cmd, Cnc, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic, -1);

                //Positionnement sur l'enregistrement de la clé primaire
                // si le UKValue est à Null, i.e. on a positionnerà vide ou zéro
                // ou on n'a pas trouvé l'enregistreement audit => l'utilisateur
                // on sait par là si la chaine de UkValue est correcte, en fonction de son retour
                if (Recs.RecordCount >= 1)
                {
                    while (Recs.EOF == false)
                    {
                        // As in ReadDef, the key is compared as text, so UKValue must be passed as
                        // a string.
                        if ((string.Format("{0}", Recs.Fields[uniqueKeyField].Value) == UKValue) == true)
                        {
                            addNewRec = false;
                            break;
                        }
                        Recs.MoveNext();
                    }
                }

                // When no row matches and addIfMissing is false, the recordset stays at EOF, so
                // the field writes below fail and the exception goes back to the caller.
                if(addNewRec == true && addIfMissing == true)
                {
                    Recs.AddNew();
                }

                for (int i = 0; i < Recs.Fields.Count; i++)
                {
                    object valObjToSet = null;

                    if (FieldsToUpdate.ContainsKey(Recs.Fields[i].Name) == true)
                    {
                        if (Recs.Fields[i].Type == ADODB.DataTypeEnum.adBoolean)
                        {
                            // Unlike AddOneRecord, a null value is accepted here: it gives false
                            // for a boolean column and a database NULL for the other columns.
                            if (FieldsToUpdate[Recs.Fields[i].Name] == null)
                            {
                                valObjToSet = false;
                            }
                            else if (FieldsToUpdate[Recs.Fields[i].Name].GetType() == typeof(bool))
                            {
                                valObjToSet = FieldsToUpdate[Recs.Fields[i].Name]; //sert pour tester avec le système
                            }
                            else if ((FieldsToUpdate[Recs.Fields[i].Name]) == "on")
                            {
                                valObjToSet = true;
                            }
                            else
                            {
                                valObjToSet = false;
                            }
                        }
                        else if (Recs.Fields[i].Type == ADODB.DataTypeEnum.adCurrency)
                        {
                            //Définition du format du double suivant les réglages du système
                            NumberFormatInfo nfi = CultureInfo.CurrentCulture.NumberFormat;
                            string s = string.Format("{0}", FieldsToUpdate[Recs.Fields[i].Name]);
                            //Remplacement générique du point par le séparateur de décimal approprié
                            s = s.Replace(".", nfi.CurrencyDecimalSeparator);
                            double d = 0;
                            if (double.TryParse(s, out d))
                            {
                                valObjToSet = d;
                            }
                            else
                            {
                                valObjToSet = string.IsNullOrEmpty(s) ? 0.0 : double.Parse(s);
                            }

                        }
                        else
                        {
                            if (FieldsToUpdate[Recs.Fields[i].Name] == null)
                            {
                                valObjToSet = DBNull.Value;
                            }
                            else if (FieldsToUpdate[Recs.Fields[i].Name].GetType() == typeof(string))
                            {
                                if (string.IsNullOrEmpty(FieldsToUpdate[Recs.Fields[i].Name]) == true)
                                {
                                    valObjToSet = DBNull.Value;
                                }
                                else
                                {
                                    valObjToSet = FieldsToUpdate[Recs.Fields[i].Name];
                                }
                            }
                            else
                            {
                                valObjToSet = FieldsToUpdate[Recs.Fields[i].Name];
                            }
                        }

                        Recs.Fields[i].Value = valObjToSet;
                        
                    }
                }


                // This gives the caller back the key of the row just written, including the one of
                // a row created by AddNew above.
                UKValue = Recs.Fields[uniqueKeyField].Value;
                Recs.Update();
                Recs.Close();
                Cnc.Close();



            }

            catch (Exception)
            {
                Cnc.Close();
                throw;
            }
        }


        public void DelOneRecord(string sQL_Cmd, string conn_Str, string uniqueKeyField, dynamic UKValue)
        {
            bool retrievedRecord = false;
            ADODB.Recordset Recs = new ADODB.RecordsetClass();
            ADODB.Connection Cnc = new ADODB.ConnectionClass();

            try
            {
                this.CFD_List = new List<CommonFieldDef>();
                Cnc.Open(conn_Str.Transforme_Cnc_Ini());

                Recs.Open(sQL_Cmd, Cnc, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic, -1);

                //Positionnement sur l'enregistrement de la clé primaire
                // si le UKValue est à Null, i.e. on a positionnerà vide ou zéro
                // ou on n'a pas trouvé l'enregistreement audit => l'utilisateur
                // on sait par là si la chaine de UkValue est correcte, en fonction de son retour
                if (Recs.RecordCount >= 1)
                {
                    while (Recs.EOF == false)
                    {
                        if ((string.Format("{0}", Recs.Fields[uniqueKeyField].Value) == UKValue) == true)
                        {
                            retrievedRecord = true;
                            break;
                        }
                        Recs.MoveNext();
                    }
                }

                // When no row matches, nothing is deleted and no error is raised.
                if (retrievedRecord == true)
                {
                    Recs.Delete(AffectEnum.adAffectCurrent);
                    Recs.Update();
                }



                Recs.Close();
                Cnc.Close();



            }

            catch (Exception)
            {
                Cnc.Close();
                throw;
            }
        }

        /// <summary>
        /// Enumeration throws a NullReferenceException while CFD_List is still null.
        /// </summary>
        public IEnumerator<CommonFieldDef> GetEnumerator()
		{
			foreach (CommonFieldDef item in CFD_List)
			{
				yield return item;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			foreach (CommonFieldDef item in CFD_List)
			{
				yield return item;
			}
		}
	}
}
