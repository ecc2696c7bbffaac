/*
 * Holds one SQL string and pulls out the name of the table that follows its first whole-word FROM
 * (any case), or returns an empty string when that fails.
 */
using System;
using System.Text.RegularExpressions;

namespace NorlaRex.Utilities.Database
{
    public class SQLBuilder //SQL Query Builder
    {
        private String _SQL;
        public SQLBuilder()
        {


        }
        public SQLBuilder(string sql)
        {
            _SQL = sql;
        }
        public string SQL
        {
            get { return this._SQL; }
            set { this._SQL = value; }
        }


        public string GetTableName()
        {
            try
            {
                // The \b anchors keep words like "fromage" from matching; a null SQL string makes
                // this call throw, and the catch turns that into an empty string.
                Match FromMatch = Regex.Match(_SQL, @"\bfrom\b", RegexOptions.IgnoreCase);
                int ResultIndex = FromMatch.Success ? FromMatch.Index : -1;
                if (ResultIndex == -1)
                    return "";
                int TableNameEndIndex = 0;


                string temp = _SQL.Substring(ResultIndex + FromMatch.Length);
                temp = temp.TrimStart();
                if (temp.StartsWith("["))
                {
                    // The brackets are kept: for "[My Table] t" the search after the "[" finds "]"
                    // at 8, and adding 2 gives 10, so "[My Table]" is returned.
                    TableNameEndIndex = temp.Substring(1).IndexOf("]") + 1+1;
                }
                else
                {
                    TableNameEndIndex = temp.IndexOfAny(new[] { ' ', '\t', '\r', '\n', ',', ')' });
                    if (TableNameEndIndex == -1)
                    {
                        // For "select * from t;", "t;" has no space, comma or parenthesis, so the
                        // cut falls at ";" and "t" is returned.
                        TableNameEndIndex = temp.IndexOf(";");
                        if (TableNameEndIndex == -1)
                            TableNameEndIndex = temp.Length;

                    }
                }

                return temp.Substring(0, TableNameEndIndex);
            }
            catch (Exception)
            {

                return "";
            }
        }

    }



}
