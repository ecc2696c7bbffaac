/*
 * Caches rows of the MIS_Constant table, read through an ADODB recordset, and substitutes their
 * values into text. MISConstant holds one row. The MISConstants singleton keys rows by
 * ConstantName joined to Dossier, and loads them on first use from the connect string resolved by
 * IniDataAccess.Instance.CNCSmartWB. ReplaceConstant then replaces each "<[name]>" token with the
 * value of a constant whose Dossier equals the argument exactly.
 */
using ADODB;
using System.Collections.Generic;
using System.Linq;

namespace NorlaRex.Utilities.IniMngr
{
    public class MISConstant
    {
        public int Counter
        {
            get { return counter;}
        }

        public string Dossier
        {
            get;
            set;
        }

        public string ConstantName
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public string MoreInfo
        {
            get;
            set;
        }

        public MISConstant(int counter, string dossier, string constant, string value, string moreInfo)
        {
            this.counter = counter;
            this.Dossier = dossier;
            this.ConstantName = constant;
            this.Value = value;
            this.MoreInfo = moreInfo;
        }

        public MISConstant()
        {
        }

        private int counter;
    }

    public class MISConstants
    {
        /// <summary>
        /// Keyed by ConstantName + Dossier with no separator. Name "AB" in dossier "C" and name "A"
        /// in dossier "BC" therefore share the key "ABC", and the first such row read is kept.
        /// </summary>
        private Dictionary<string, MISConstant> ConstantList;

        public static MISConstants Inst
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new MISConstants();
                    }
                    return instance;
                }
            }
        }

        private MISConstants()
        {
            ConstantList = new Dictionary<string, MISConstant>();
        }

        /// <summary>
        /// Clears the cache before querying. Any failure, including a Counter value that cannot be
        /// cast to int, ends the load and returns false instead of throwing. The rows read before
        /// the failure stay cached.
        /// </summary>
        public bool Init(string CNCSmartWinbooks)
        {
            if (ConstantList != null)
                ConstantList.Clear();
            try
            {
                Recordset rstMisConstant = new Recordset();

                rstMisConstant.Open("select * from MIS_Constant", CNCSmartWinbooks, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly, -1);
                MISConstant curObj = null;
                while (!rstMisConstant.EOF)
                {
                    curObj = new MISConstant((int)rstMisConstant.Fields["Counter"].Value,
                                             rstMisConstant.Fields["Dossier"].Value.ToString(),
                                             rstMisConstant.Fields["Constant"].Value.ToString(),
                                             rstMisConstant.Fields["Value"].Value.ToString(),
                                             rstMisConstant.Fields["MoreInfo"].Value.ToString());
                    if (curObj != null)
                        if (!ConstantList.ContainsKey(curObj.ConstantName + curObj.Dossier))
                            ConstantList.Add(curObj.ConstantName + curObj.Dossier, curObj);
                    rstMisConstant.MoveNext();
                }
                rstMisConstant.Close();
                return true;
            }
            catch (System.Exception)
            {

                return false;
            }
        }

        /// <summary>
        /// The default dossier "" looks a constant up by name alone, which finds only rows stored
        /// with an empty dossier. A miss returns the text "key not found".
        /// </summary>
        public string GetValue(string constantName, string dossier = "")
        {

            if (ConstantList.ContainsKey(constantName + dossier))
            {
                return ConstantList[constantName + dossier].Value;
            }
            else
            {
                return "key not found";
            }
        }

        /// <summary>
        /// Loads the cache on first use. If Init returns false, the input comes back unchanged. An
        /// empty cache makes the next call query again. Example: a constant NAME in dossier D1 with
        /// value X turns "a &lt;[NAME]&gt;" into "a X" for dossier D1, but not for the default
        /// dossier.
        /// </summary>
        public string ReplaceConstant(string StringToScan, string dossier = "")
        {
            if (ConstantList.Count() == 0)
            {
                if (!Init(IniDataAccess.Instance.CNCSmartWB))
                {
                    return StringToScan;
                }
            }
            string retStr = StringToScan;

            foreach (var constant in ConstantList.Where(p => p.Value.Dossier == dossier))
            {
                retStr = retStr.Replace($"<[{constant.Value.ConstantName}]>", constant.Value.Value);
            }
            return retStr;
        }

        private static MISConstants instance = null;
        private static readonly object padlock = new object();
    }
}
