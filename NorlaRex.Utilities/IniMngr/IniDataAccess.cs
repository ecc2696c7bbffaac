/*
 * Loads INI-style text files into in-memory section, key and value tables, and serves lookups and
 * token substitution from one shared, lazily built registry. IniDataAccess keeps one IniReader per
 * caller-chosen file key. The first lookup or substitution bootstraps the registry: it reads the
 * GreenWebIni app setting, loads that file as WEBCONFIG, then loads the file named by its
 * MAINGREENWAY/configini entry as GREENCONFIG. IniReader parses a file into IniSection objects,
 * where a repeated key or section replaces the earlier one. Values that GetValue reads from
 * sections whose names start with CNC, and the connect string behind CNCSmartWB, pass through the
 * MAPPINGS section of GREENCONFIG before they are returned.
 */
using NorlaRex.Utilities.InterfaceDef;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace NorlaRex.Utilities.IniMngr
{
    public class IniDataAccess
    {
        /// <summary>
        /// Loaded readers keyed by the caller's file key. WEBCONFIG and GREENCONFIG are the two
        /// keys the bootstrap fills.
        /// </summary>
        private Dictionary<string, IniReader> IniDatas;
        private static IniDataAccess instance = null;
        private static readonly object padlock = new object();

        /// <summary>
        /// The lock makes concurrent first calls share one instance. It covers only creation; the
        /// members below take no lock.
        /// </summary>
        public static IniDataAccess Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new IniDataAccess();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Cached connect string. Null means it has not been computed yet. Whatever GetCNCSmartWB
        /// returns, including "Erreur", is kept until the setter replaces it.
        /// </summary>
        private string cncSmartWB = null;
        public string CNCSmartWB
        {
            get
            {
                if (cncSmartWB == null)
                {
                    cncSmartWB = GetCNCSmartWB();
                }
                return cncSmartWB;
            }
            set
            {
                cncSmartWB = value;
            }
        }

        /// <summary>
        /// Cached path of the GREENCONFIG file, or one of the message strings from GetGreenConfig.
        /// Once either is set, this property does not rerun the bootstrap.
        /// </summary>
        private string greenConfig = null;
        public string GreenConfig
        {
            get
            {
                if (greenConfig == null)
                {
                    greenConfig = GetGreenConfig();
                }
                return greenConfig;
            }
            set
            {
                greenConfig = value;
            }
        }

        private IniDataAccess()
        {
            IniDatas = new Dictionary<string, IniReader>();
        }

        /// <summary>
        /// Replaces any reader already stored under fileKey, and Remove on a missing key does
        /// nothing, so reloading a key picks up changes to the file.
        /// </summary>
        public void RefreshData(string fileKey, string fileName, bool replaceConstant = true)
        {
            // Until the CNCSmartWB connect string has been computed, the flag passed to IniReader
            // is forced off, whatever the caller asked.
            if (cncSmartWB == null)
                replaceConstant = false;
            IniDatas.Remove(fileKey);
            IniReader data = new IniReader(fileName, replaceConstant);
            IniDatas.Add(fileKey, data);
        }

        /// <summary>
        /// On a miss, retobj is a parameterless IniReader. Its GetSectionList returns null and its
        /// GetValue throws, so callers must check the boolean result.
        /// </summary>
        public bool GetIniReader(string fileKey, out IniReader retobj)
        {
            if (IniDatas.ContainsKey(fileKey))
            {
                retobj = IniDatas[fileKey];
                return true;
            }
            else
            {
                retobj = new IniReader();
                return false;
            }
        }

        /// <summary>
        /// Runs the bootstrap only when neither standard key is loaded. GetGreenConfig loads
        /// WEBCONFIG before it calls back into this method, so the nested call finds WEBCONFIG
        /// present and does not recurse. A missing section or key still returns true, with
        /// "NOVALUE" as the value. False means only that fileKey is unknown, and valeur then holds
        /// an error message.
        /// </summary>
        public bool GetValue(string fileKey, string section, string key, out string valeur)
        {
            if (!IniDatas.ContainsKey("GREENCONFIG") && !IniDatas.ContainsKey("WEBCONFIG"))
            {
                _ = GreenConfig;
            }
            if (IniDatas.ContainsKey(fileKey))
            {
                IniReader retobj = IniDatas[fileKey];
                valeur = retobj.GetValue(section, key);
                // Values from sections with a CNC prefix are mapped and upper-cased by
                // ReplaceMapping.
                if (section.StartsWith("CNC"))
                {
                    valeur = ReplaceMapping(valeur);
                }
                return true;
            }
            else
            {
                valeur = string.Format("The file key {0} is not in dictionary",fileKey);
                return false;
            }
        }

        /// <summary>
        /// Joins every key of the section as key=value pairs, each followed by an underscore. For
        /// example, keys A=1 and B=2 give "A=1_B=2_", and a section with no keys gives "_". A
        /// section missing from the file makes GetKeyList throw instead of returning false.
        /// </summary>
        public bool GetValuesToString(string fileKey, string section, out string valeur)
        {
            if (IniDatas.ContainsKey(fileKey))
            {
                IniReader retobj = IniDatas[fileKey];
                valeur = string.Empty;
                bool first = true;
                foreach (string key in retobj.GetKeyList(section))
                {
                    if (first)
                    {
                        valeur += string.Format("{0}={1}", key, retobj.GetValue(section, key));
                        first = false;
                    }
                    else
                    {
                        valeur += string.Format("_{0}={1}", key, retobj.GetValue(section, key));
                    }
                }
                valeur += "_";
                return true;
            }
            else
            {
                valeur = string.Format("The file key {0} is not in dictionary", fileKey);
                return false;
            }
        }

        /// <summary>
        /// Reads ConnectString from the SMART_WINBOOKS section of GREENCONFIG. That section lacks
        /// the CNC prefix, so GetValue leaves the value as is and the mapping is applied here. If
        /// greenConfig is still null, the files are loaded without setting the field. A missing
        /// GREENCONFIG key returns "Erreur", which the CNCSmartWB property then caches.
        /// </summary>
        private string GetCNCSmartWB()
        {
            if (greenConfig == null)
            {
                GetGreenConfig();
            }
            string cncSmartWinbooksExeConfig;
            if (IniDataAccess.Instance.GetValue("GREENCONFIG", "SMART_WINBOOKS", "ConnectString", out cncSmartWinbooksExeConfig))
            {
                cncSmartWinbooksExeConfig = ReplaceMapping(cncSmartWinbooksExeConfig);
                return cncSmartWinbooksExeConfig;
            }
            else
            {
                return "Erreur";
            }
        }

        /// <summary>
        /// Two-step bootstrap: the app setting names the web INI file, and that file's configini
        /// entry names the GREENCONFIG file. Both loads pass false for replaceConstant. Returns the
        /// GREENCONFIG path, or a message string instead of throwing. A missing configini entry
        /// yields the path "NOVALUE", which IniReader loads as an empty reader when no file of that
        /// name exists.
        /// </summary>
        private string GetGreenConfig()
        {
            string greenWebIni = ConfigurationManager.AppSettings["GreenWebIni"];
            if (!string.IsNullOrEmpty(greenWebIni))
            {
                IniDataAccess.Instance.RefreshData("WEBCONFIG", greenWebIni, false);
                string greenConfigIni;
                if (IniDataAccess.Instance.GetValue("WEBCONFIG", "MAINGREENWAY", "configini", out greenConfigIni))
                {
                    IniDataAccess.Instance.RefreshData("GREENCONFIG", greenConfigIni, false);
                    return greenConfigIni;
                }
                else
                {
                    return "Erreur";
                }
            }
            return "No GreenWebIni in App.Config or Web.Config";
        }

        /// <summary>
        /// Replaces every "&lt;[key]&gt;" token with that key's value from any section of the given
        /// file, so "&lt;[Host]&gt;" becomes the Host value. When a key appears in several
        /// sections, the first section enumerated wins, because its replacement removes the token.
        /// An empty registry runs the bootstrap first. An unknown FileKey returns the text
        /// unchanged.
        /// </summary>
        public string ReplaceString(string Original, string FileKey)
        {
            if (IniDatas.Count == 0)
            {
                _ = GreenConfig;
            }
            if (IniDatas.Count != 0)
            {
                if (IniDatas.ContainsKey(FileKey))
                {
                    foreach (string sect in IniDatas[FileKey].GetSectionList())
                    {
                        foreach (string key in IniDatas[FileKey].GetKeyList(sect))
                        {
                            Original = Original.Replace($"<[{key}]>", IniDatas[FileKey].GetValue(sect, key));
                        }
                    }
                }
            }
            return Original;
        }

        /// <summary>
        /// Same token substitution, applied across every loaded file in turn. A token defined in
        /// several files takes its value from the file processed first.
        /// </summary>
        public string ReplaceString(string Original)
        {
            if (IniDatas.Count == 0)
            {
                _ = GreenConfig;
            }
            if (IniDatas.Count != 0)
            {
                foreach (KeyValuePair<string, IniReader> data in IniDatas)
                {
                    foreach (string sect in IniDatas[data.Key].GetSectionList())
                    {
                        foreach (string key in IniDatas[data.Key].GetKeyList(sect))
                        {
                            Original = Original.Replace($"<[{key}]>", IniDatas[data.Key].GetValue(sect, key));
                        }
                    }
                }
            }
            return Original;
        }

        /// <summary>
        /// Upper-cases the whole input, then applies each MAPPINGS entry of GREENCONFIG in turn as
        /// an upper-cased find-and-replace. A later mapping can therefore rewrite an earlier one's
        /// output: "abc" with mapping ab=x becomes "ABC", then "XC". Without a loaded GREENCONFIG,
        /// the section list is null, the null-conditional check is false, and only the upper-casing
        /// applies.
        /// </summary>
        public string ReplaceMapping(string original)
        {
            if (greenConfig == null)
            {
                GetGreenConfig();
            }
            IniReader greenConfigReader;
            IniDataAccess.Instance.GetIniReader("GREENCONFIG", out greenConfigReader);
            string retStr = original;

            retStr = retStr.ToUpper();
            if (greenConfigReader.GetSectionList()?.Contains("MAPPINGS") == true)
            {
                foreach (string key in greenConfigReader.GetKeyList("MAPPINGS"))
                {
                    retStr = retStr.Replace(key.ToUpper(),greenConfigReader.GetValue("MAPPINGS", key).ToUpper());
                }
            }
            return retStr;
        }
    }


    /// <summary>
    /// Holds one parsed file as a map from section name to IniSection. The parameterless
    /// constructor leaves the table null; GetValue reports that with an exception and
    /// GetSectionList with null.
    /// </summary>
    public class IniReader
    {
        private Dictionary<string, IniSection> IniData;

        public IniReader()
        {

        }

        /// <summary>
        /// Strips at most one leading and one trailing double quote, each on its own. A quoted "x"
        /// becomes x, and a value with only an opening quote loses just that quote.
        /// </summary>
        public string RemoveGuillemet(string source)
        {
            if (source.StartsWith("\""))
            {
                source = source.Substring(1);
            }
            if (source.EndsWith("\""))
            {
                source = source.Substring(0, source.Length - 1);
            }
            return source;
        }
        /// <summary>
        /// A null, empty or nonexistent path gives a reader with one empty section named "" rather
        /// than an error. Read failures are rethrown with the path appended to the message.
        /// </summary>
        public IniReader(string fileName, bool ReplaceConstant = true)
        {
            string[] FileDatas;
            try
            {
                IniData = new Dictionary<string, IniSection>();
                fileName = RemoveGuillemet(fileName);

                FileDatas = null;
                if (!string.IsNullOrEmpty(fileName))
                {
                    if (System.IO.File.Exists(fileName))
                    {
                        FileDatas = System.IO.File.ReadAllLines(fileName);
                    }
                }
            }
            catch (Exception exception)
            {
                throw new Exception($"{exception.Message} -----> {fileName}");
            }
            string sectionName = "";
            IniSection retObj = new IniSection();
            Boolean firstSection = true;
            if (FileDatas != null)
            {
                for (int index = 0; index < FileDatas.Length; index++)
                {
                    if (!string.IsNullOrEmpty(FileDatas[index]))
                    {
                        // A header stores the section built so far before a new one starts. Keys
                        // before the first named header go into the initial section, which is
                        // dropped when that header replaces it. A repeated section name replaces
                        // the earlier section entirely.
                        if (FileDatas[index].StartsWith("["))
                        {
                            if (!firstSection)
                            {
                                try
                                {
                                    IniData.Add(sectionName, retObj);
                                }
                                catch (System.ArgumentException)
                                {
                                    IniData.Remove(sectionName);
                                    IniData.Add(sectionName, retObj);
                                }
                            }
                            firstSection = false;
                            int sectionNameLength = 0;
                            // A missing closing bracket is tolerated, so "[Main" and "[Main]" both
                            // name Main. A bare "[" or "[]" gives length zero, and the current
                            // section keeps receiving keys.
                            if (FileDatas[index].EndsWith("]"))
                            {
                                sectionNameLength = FileDatas[index].Length - 2;
                            }
                            else
                            {
                                sectionNameLength = FileDatas[index].Length - 1;
                            }
                            try
                            {
                                if (sectionNameLength > 0)
                                {
                                    sectionName = FileDatas[index].Substring(1, sectionNameLength);
                                    retObj = new IniSection();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            try
                            {
                                // Splits at the first '=' only, so "a=b=c" gives key "a" and value
                                // "b=c". The key is not trimmed, and the value loses its
                                // surrounding quotes. Lines without '=' are skipped.
                                if (!(FileDatas[index].IndexOf("=") == -1))
                                {
                                    retObj.Add(FileDatas[index].Substring(0, FileDatas[index].IndexOf("=")), RemoveGuillemet(FileDatas[index].Substring(FileDatas[index].IndexOf("=") + 1)));
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            // Stores the last section built. When no lines were read, this is the empty section
            // named "".
            if (retObj != null)
            {
                try
                {
                    IniData.Add(sectionName, retObj);
                }
                catch (System.ArgumentException)
                {
                    IniData.Remove(sectionName);
                    IniData.Add(sectionName, retObj);
                }
            }
        }

        /// <summary>
        /// Re-parses a file into a fresh table. Unlike the constructor, it keeps quotes around
        /// values and expects headers to end with ']'; a bare "[" line throws. Read errors
        /// propagate unchanged.
        /// </summary>
        public void RefreshData(string fileName)
        {
            IniData = new Dictionary<string, IniSection>();
            string[] FileDatas = System.IO.File.ReadAllLines(fileName);
            string sectionName = "";
            IniSection retObj = new IniSection();
            Boolean firstSection = true;
            for (int index = 0; index < FileDatas.Length; index++)
            {
                if (FileDatas[index].StartsWith("["))
                {
                    if (!firstSection)
                    {
                        try
                        {
                            IniData.Add(sectionName, retObj);
                        }
                        catch (System.ArgumentException)
                        {
                            IniData.Remove(sectionName);
                            IniData.Add(sectionName, retObj);
                        }
                    }
                    firstSection = false;
                    sectionName = FileDatas[index].Substring(1, FileDatas[index].Length - 2);
                    retObj = new IniSection();
                }
                else if (FileDatas[index].IndexOf("=") != -1)
                {
                    retObj.Add(FileDatas[index].Substring(0, FileDatas[index].IndexOf("=")), FileDatas[index].Substring(FileDatas[index].IndexOf("=") + 1));
                }
            }
            try
            {
                IniData.Add(sectionName, retObj);
            }
            catch (System.ArgumentException)
            {
                IniData.Remove(sectionName);
                IniData.Add(sectionName, retObj);
            }
        }


        /// <summary>
        /// A missing section returns "NOVALUE", the same value IniSection returns for a missing
        /// key, so callers cannot tell which one was absent.
        /// </summary>
        public string GetValue(string section, string key)
        {
            if (IniData == null)
            {
                throw new IniDataException(string.Format("Dictionary Empty"), EIniDataErrID.INIDATA_DICT_EMPTY);
            }
            if (IniData.ContainsKey(section))
            {
                return IniData[section].GetValue(key);
            }
            else
            {
               return "NOVALUE";
            }
        }

        /// <summary>
        /// Returns a new list on each call, or null for a reader built with the parameterless
        /// constructor. ReplaceMapping relies on that null through its null-conditional check.
        /// </summary>
        public List<string> GetSectionList()
        {
            if (IniData == null)
            {
                return null;
            }
            else
            {
                return IniData.Keys.ToList();
            }
        }


        /// <summary>
        /// A missing section, or a null table, surfaces as a plain Exception whose message ends
        /// with the section name. The original exception type is not kept.
        /// </summary>
        public List<string> GetKeyList(string section)
        {
            try
            {
                return IniData[section].GetKeyList();
            }
            catch (Exception ex)
            {
                throw new Exception($"{ex.Message} section : { section} ");
            }
        }

    }

    /// <summary>
    /// Keys and values of one section. The dictionary uses the default case-sensitive comparer, so
    /// "Host" and "host" are distinct keys.
    /// </summary>
    public class IniSection
    {
        private Dictionary<string, string> section;

        public IniSection()
        {
            this.section = new Dictionary<string, string>();
        }

        /// <summary>
        /// A duplicate key is removed and the add is retried, so the last value read for a key
        /// wins.
        /// </summary>
        public void Add(string key, string value)
        {
            try
            {
                section.Add(key, value);
            }
            catch (System.ArgumentException)
            {
                section.Remove(key);
                Add(key, value);
            }

        }

        public string GetValue(string key)
        {
            if (section.ContainsKey(key))
            {
                return section[key];
            }
            else
            {
                return "NOVALUE";
            }
        }

        public List<string> GetKeyList()
        {
            return section.Keys.ToList();
        }

    }
}
