using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using NorlaRex.Utilities.InterfaceDef;
using NorlaRex.Utilities.IniMngr;

namespace NorlaRex.Utilities.Extended
{
   public static class StringEx
   {

      /// <summary>
      /// Recupère le path et le filter
      /// </summary>
      /// <param name="str"></param>
      /// <param name="path"></param>
      /// <param name="filter"></param>
      public static void DecompPathFilter(this String str, ref string path, ref string filter)
      {
         // Splits a path into folder and file mask. "C:\dir\*.txt" gives "C:\dir\" and "*.txt".
         // "C:*.txt" gives "C:\" and "*.txt". Empty input gives "" and "*.*".
         if (string.IsNullOrEmpty(str))
         {
            path = "";
            filter = "*.*";
            return;
         }
         int p = str.LastIndexOf( "\\" );
         if( p > -1 )
         {
            if( p == str.Length - 1 )
            {
               path = str;
               filter = "*.*";
            }
            else
            {
               path = str.Substring( 0 , p + 1 );
               filter = str.Substring( p + 1 );
               // A last segment with no '.', '?' or '*' is taken as a folder: "C:\dir\sub" gives
               // "C:\dir\sub\" and "*.*".
               if (!filter.Contains(".") && !filter.Contains("?") && !filter.Contains("*"))
               {
                  path += filter + "\\";
                  filter = "*.*";
               }  
            }
         }
         else
         {
            // A colon past the first character marks a drive prefix. The first two characters are
            // taken as the drive, wherever the colon is.
            if( str.IndexOf( ":" ) > 0 )
            {
               path = String.Format( "{0}\\" , str.Substring( 0 , 2 ) );
               if( str.Length > 2 )
                  filter = str.Substring( 2 );
               else
                  filter = "*.*";
            }
            else
            {
               path = str;
               filter = "*.*";
            }
         }
      }

      /// <summary>
      /// permet de supprimmer une partie du string passé en paramétre en début et/ou fin
      /// </summary>
      /// <param name="str"></param>
      /// <param name="toSuppressLeft"></param>
      /// <param name="toSuppressRight"></param>
      /// <param name="where"></param>
      /// <returns></returns>
      public static string SuppressExternString( this String str, String toSuppressLeft, string toSuppressRight = "", EFirstLast where = EFirstLast.Both )
      {
         // An empty right marker falls back to the left one, so a single marker strips both ends.
         if (toSuppressRight == "")
            toSuppressRight = toSuppressLeft;

         if( !string.IsNullOrEmpty( str ) )
         {
            switch( where )
            {
               case EFirstLast.First :
                  if (str.StartsWith(toSuppressLeft))
                        str = str.Substring(toSuppressLeft.Length);
                  break;
               case EFirstLast.Last :
                     if (str.EndsWith(toSuppressRight))
                        str = str.Left(str.Length - toSuppressRight.Length);
                  break;
               case EFirstLast.Both :
                     // The left end is stripped first, then the right end, each at most once:
                     // "'abc'" with "'" gives "abc", and "''x''" gives "'x'".
                     str = SuppressExternString(SuppressExternString(str, toSuppressLeft, "", EFirstLast.First), toSuppressLeft,toSuppressRight, EFirstLast.Last);
                     break;
            }
         }
         return str;
      }

      /// <summary>
      /// Retourne le nom de la variable sans le variable sans le <[ >
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static String ConstanteName( this string str )
      {
         // Unlike GetConstanteName there is no trim and no null check, so null throws. "<[X]>"
         // gives "X".
         if ( str.StartsWith( "<[" ) )
            str = str.Substring( 2 );
         if (str.EndsWith( "]>" ) )
            str = str.Substring(0, str.Length - 2 );
         return str;
      }

      /// <summary>
      /// retourne true s'il trouve la string dans le apconfig répertoriée sous le key=Abrakadabra ou key, séparée/
      /// par le caractére separator
      /// </summary>
      /// <param name="str"></param>
      /// <param name="separator"></param>
      /// <param name="key"></param>
      /// <returns></returns>
      public static bool IsInAbrakadabra(this string str, string separator="|", string key = "Abrakadabra" )
      {
         // Each character of separator splits on its own, so "|;" splits on both '|' and ';'.
         char[] sep = separator.ToArray();
         string abr = ConfigurationManager.AppSettings[key];
         // A missing or empty app setting means no match.
         if( string.IsNullOrEmpty(abr) )
            return false;
         string[] aAbr = abr.Split( sep );

         // The match is exact and case-sensitive against one item.
         return aAbr.Contains(str); 
      }


      /// <summary>
      /// Retourne le string avec 1 digit à la fin de plus que l'original
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static string NextAutoNum( this String str )
      {
         // Increments the trailing number and keeps its width: "ABC009" gives "ABC010", "ABC999"
         // gives "ABC1000", "A-5" gives "A-6". Text without a trailing number comes back
         // unchanged. Null or empty gives "NA".
         if( string.IsNullOrEmpty( str ) )
            return "NA";
         int iInt = -1;
         int iLenght = str.Length; 
         try
         {
            for( int i = 0; i < str.Length ; i++)
            {
               // Signs are skipped so "-5" is not read as a negative number. The digits after the
               // sign are found on a later pass.
               if( str.Substring(i, 1) == "-" || str.Substring(i, 1) == "+" )
                  continue;
               // The first position from which the rest parses as an int wins, so only a trailing
               // number counts: "A1B2" gives "A1B3".
               if (int.TryParse(str.Substring(i), out iInt) )
               {
                  iLenght = i;
                  i = str.Length;
               }
            }
            // 'iLenght' contains now the position where the numbers start
            string sNext = Left( str  , iLenght );
            // "{{1" formats to "{1". One '0' is then appended per digit, which builds "{1:000}"
            // for three digits.
            string sFormat = String.Format("{{1");
            for( int j = 0; j < str.Length - iLenght ; j++ )
               sFormat = j == 0 ? sFormat + ":0" : sFormat + "0";
            if (str.Length == iLenght)
               sFormat = String.Format("{{0}}");
            else
               sFormat = String.Format("{{0}}{0}}}" , sFormat );
            return String.Format(sFormat , sNext , iInt + 1);
         }
         catch (Exception)
         {
            // Any formatting failure returns the input unchanged.
            return str;
         }
      }

      /// <summary>
      /// Dupplique un tableau en en augmentant sa dimension
      /// </summary>
      /// <param name="strTable"></param>
      /// <param name="Length"></param>
      /// <returns></returns>
      public static string[] ReDimPreserve(this string[] str, int length)
      {
         // Grows or shrinks the array. Extra slots are null and surplus items are dropped. A null
         // source gives an all-null array, and a negative length throws.
         string[] tabTemp = new string[length];

         if (str != null)
            Array.Copy(str, tabTemp, Math.Min(str.Length, tabTemp.Length));

         return tabTemp;
      }

      /// <summary>
      /// Extrait Datasource dans la string
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static String ExtractDataSource(this String str)
      {
         String sRetour = "";
         // The search is case-sensitive and allows no blanks around '='. 12 is the length of "Data
         // Source=".
         int index = str.IndexOf("Data Source=");
         if (index >= 0)
         {
            int index1 = str.IndexOf(";", index );
            // A value in last position runs to the end of the string.
            if (index1 < 0) index1 = str.Length;
            sRetour = str.Substring(index + 12, index1 - index - 12);
            sRetour = sRetour.Trim();
            // One pair of surrounding double quotes is removed after trimming: Data Source= "srv"
            // ; gives srv.
            if (Left(sRetour, 1) == "\"") sRetour = sRetour.Substring(1);
            if (Right(sRetour, 1) == "\"") sRetour = sRetour.Substring(0, sRetour.Length - 1);
            return sRetour;
         }
         return sRetour;

      }

      /// <summary>
      /// retourne la constante sans les signes graphique
      /// </summary>
      /// <param name="sInit"></param>
      /// <returns></returns>
      public static String GetConstanteName(this string str)
      {
         // null comes back as null. The text is trimmed before the markers are removed.
         if (str != null)
         {
            str = str.Trim();
            if (str.StartsWith("<["))
               str = str.Substring(2);
            if (str.EndsWith("]>"))
               str = Left(str, str.Length - 2);
         }
         return str;
      }
      
      /// <summary>
      /// Retourne les caractéres de Droite en 'length' caracteres
      /// </summary>
      /// <param name="str"></param>
      /// <param name="length"></param>
      /// <returns></returns>
      public static String Right(this String str, int length)
      {
         // A length of zero or less gives "". A length at or beyond the string's length gives the
         // whole string. null throws.
         if (str.Length > length && length > 0)
            return str.Substring(str.Length - length);
         return (length > 0 ? str : string.Empty);
      }

      /// <summary>
      /// Retourne les caractéres de Gauches en 'length' caracteres
      /// </summary>
      /// <param name="str"></param>
      /// <param name="length"></param>
      /// <returns></returns>
      public static String Left(this String str, int length)
      {
         // Same rules as Right, taken from the left.
         if (str.Length > length && length > 0)
            return str.Substring(0, length);
         return (length > 0 ? str : string.Empty);
      }

      /// <summary>
      /// Split multi-caractéres
      /// extractNull=false extrait les caractéres null
      /// </summary>
      /// <param name="Str"></param>
      /// <param name="Separator"></param>
      /// <returns></returns>
      public static List<string> SplitMulti(this string str, string separator, bool extractNull = true)
      {
         // Pieces keep their order. With extractNull true, empty pieces are kept: "a,,b" gives
         // "a", "", "b". With false they are dropped. null or empty input gives an empty list.
         string sInit = str;
         List<string> retour = new List<string>();
         if (!string.IsNullOrEmpty(sInit))
         {
            while (sInit.IndexOf(separator) != -1)
            {
               int pos = sInit.IndexOf(separator);
               if (extractNull)
                  retour.Add(sInit.Substring(0, pos));
               else
               {
                  if (!string.IsNullOrEmpty(sInit.Substring(0, pos)))
                     retour.Add(sInit.Substring(0, pos));
               }
               sInit = sInit.Substring(pos + separator.Length);
            }
            // The text after the last separator is added unless it is empty. Input without a
            // separator comes back as its only item.
            if(retour.Count == 0 || !string.IsNullOrEmpty(sInit)) retour.Add(sInit);
            if (str.Length - separator.Length > 0)
            {
               // A trailing separator yields a trailing "" only when empties are kept: "a," gives
               // "a", "".
               if (extractNull && str.Substring(str.Length - separator.Length) == separator)
               {
                  retour.Add(string.Empty);
               }
            }
         }
         return retour;
      }



      /// <summary>
      /// Split multi-caractéres vers un tableau
      /// extractNull=false extrait les caractéres null
      /// </summary>
      /// <param name="Str"></param>
      /// <param name="Separator"></param>
      /// <returns></returns>
      public static string[] SplitMultiToTable(this string str, string separator, bool extractNull = true)
      {
         List<string> sRetour = str.SplitMulti(separator, extractNull);
         string[] Retour = new string[sRetour.Count];
         for (int i = 0; i < sRetour.Count; i++)
            Retour[i] = sRetour[i];

         return Retour;
      }



      /// <summary>
      /// Rempalcer str dans  la base fichier xml et dans le manager selon le 'FileKey' le réalise
      /// </summary>
      /// <param name="FileKey"></param>
      /// <returns></returns>
      public static string ReplaceWithIni( this String str , String FileKey )
      {
         return IniDataAccess.Instance.ReplaceString(str, FileKey );
      }

      /// <summary>
      /// Permet de récupèrer un string contenu dans un fichier INI
      /// contenu dans un string;
      /// Le string doit contenir <[GCINI]>
      /// Ex : sString = "<[GCINI]>"
      /// Dans ce cas le string retourné sera Section="GreenConfig"; Key ="sTestToRecup"
      ///  
      /// Ex:<[GCINI]>SMART_WINBOOKS,MyKey; retourne la valueur de MyKey dans le fichier SMART_WINBOOKS
      /// </summary>
      /// <param name="sString"></param>
      /// <returns></returns>
      public static string Transforme_Cnc_Ini( this string str)
      {
         // Text up to and including the marker is dropped. The rest is read as "section,key" split
         // at the first comma, or as a key alone in the default section. Text without the marker
         // passes through unchanged.
         string exp = "<[GCINI]>";
         if (str.Contains(exp))
         {
            int pos = str.IndexOf(exp) + exp.Length;
            str = str.Substring(pos);
            string section;
            string key;
            if (str.Contains(","))
            {
               int p = str.IndexOf(",");
               section = str.Substring(0, p);
               key = str.Substring(p + 1);
            }
            else
            {
               section = "SMART_WINBOOKS";
               key = str;
            }
            string sContent;
            IniDataAccess.Instance.GetValue("GREENCONFIG", section, key, out sContent);
            return sContent;
         }
         return str;
      }


      /// <summary>
      /// traduit la constant mis
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static string Transforme_Mis_Constant(this string str)
      {
         return MISConstants.Inst.ReplaceConstant(str, "" );
      }


      /// <summary>
      /// Transforme le string en un string provenant du fichier ini de mapping
      /// ex: "TIERS_CODE=@FK" --> "TIERS_CODE=[F0049]"
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static string Transforme_Mapping(this string str)
      {
         // A looked-up value may itself hold the marker. Each further pass resolves one more
         // level, and a value without the marker passes unchanged, so up to three lookups are
         // chained.
         string sKey = string.Format("<[GCINI]>MAPPING,{0}", str);
         sKey = Transforme_Cnc_Ini(sKey);
         sKey = Transforme_Cnc_Ini(sKey);
         return Transforme_Cnc_Ini(sKey);
      }


      /// <summary>
      /// Transforme la string en DBNUll si elle est nulle
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static object AssignCheckDBNull(this string str)
      {
         // Empty strings map to DBNull, as null does.
         if (string.IsNullOrEmpty(str))
         {
            return DBNull.Value;
         }
         return str;
      }


      /// <summary>
      /// Récupére le répertoire courant
      /// </summary>
      /// <param name="Str"></param>
      /// <returns></returns>
      public static String GetChildDirectory(this String Str)
      {
         // Returns the text after the last backslash: "C:\a\b" gives "b". Str must hold a
         // backslash, or Substring throws.
         char[] charArray = Str.ToCharArray();
         Array.Reverse(charArray);
         string sTemp = new string(charArray);
         int p = sTemp.IndexOf("\\");
         sTemp = sTemp.Substring(0, p);
         char[] charArrayT = sTemp.ToCharArray();
         Array.Reverse(charArrayT);
         return (new string(charArrayT));
      }

      /// <summary>
      /// Retourne le chemin indiqué dans la chaine (couper entre directory et filename)
      /// </summary>
      /// <param name="Str"></param>
      /// <returns></returns>
      public static String GetDirectory(this String Str)
      {
         // Keeps everything up to and including the last backslash: "C:\a\b.txt" gives "C:\a\".
         // Without a backslash Substring throws.
         char[] charArray = Str.ToCharArray();
         Array.Reverse(charArray);
         string sTemp = new string(charArray);
         int p = sTemp.IndexOf("\\");
         sTemp = sTemp.Substring(p);
         char[] charArrayT = sTemp.ToCharArray();
         Array.Reverse(charArrayT);
         return (new string(charArrayT));
      }



      /// <summary>
      /// Converti un dynamique en string
      /// </summary>
      /// <param name="dyn"></param>
      /// <returns></returns>
      public static string o(dynamic dyn)
      {
         // null and DBNull both give "".
         return ((dyn == null || DBNull.Value.Equals(dyn)) ? string.Empty : dyn.ToString());
      }


      /// <summary>
      /// PErmet d'interpreter la variable spéciale qui dépend du temps ( NOW ... )
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static string ReplaceSpecialConstant(this string str)
      {
         string sInit = str;
         // NOW and NOWDATE use the current culture, while the SQL forms use fixed patterns. Each
         // token carries its closing "]>", so replacing "<[NOWDATESQL]>" leaves "<[NOWDATESQL-1]>"
         // intact.
         sInit = sInit.Replace("<[NOW]>", DateTime.Now.ToString());
         sInit = sInit.Replace("<[NOWDATE]>", DateTime.Now.ToShortDateString());
         sInit = sInit.Replace("<[NOWDATESQLDMY]>", DateTime.Now.ToString("dd-MM-yyyy"));
         sInit = sInit.Replace("<[NOWDATESQL]>", DateTime.Now.ToString("yyyy-MM-dd"));
         // Goes back 365 days, not one calendar year. When a 29 February lies in between, the
         // result is one day past the same date.
         sInit = sInit.Replace("<[NOWDATESQL-1]>", DateTime.Now.Subtract(new TimeSpan(365,0,0,0)).ToString("yyyy-MM-dd"));
         sInit = sInit.Replace("<[NOWDATESQL-2]>", DateTime.Now.Subtract(new TimeSpan(365*2,0,0,0)).ToString("yyyy-MM-dd"));
         sInit = sInit.Replace("<[NOWMOIS]>", DateTime.Now.Month.ToString("00" ) );
         sInit = sInit.Replace("<[NOWYEAR]>", DateTime.Now.Year.ToString("0000"));
         sInit = sInit.Replace("<[NOWYEAR-1]>", (DateTime.Now.Year - 1).ToString("0000"));
         sInit = sInit.Replace("<[NOWYEAR-2]>", (DateTime.Now.Year - 2).ToString("0000"));
         return sInit;
      }

      /// <summary>
      /// converti le type d'application  win = window appli and web = aspx
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static ETypeOfApplication GetTypeOfApplication(this string str)
      {
         // The argument is not used. Only the "typeOfApplication" app setting counts, compared
         // without case. A missing or other value gives none.
         string typeOfAppli = ConfigurationManager.AppSettings["typeOfApplication"];
         if (!string.IsNullOrEmpty(typeOfAppli))
         {
            if (typeOfAppli.Equals("WEB", StringComparison.OrdinalIgnoreCase))
               return ETypeOfApplication.web;
            else if (typeOfAppli.Equals("WINFORM", StringComparison.OrdinalIgnoreCase))
               return ETypeOfApplication.winForm;
         }
         return ETypeOfApplication.none;
      }

      /// <summary>
      /// PErmet d'interpeter les variables en rapport avec les valeurs récoltées par session (ASPX)
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static string ReplaceASPConstante(this string str)
      {
         // Runs only in web mode, and then needs HttpContext.Current with a session. In any other
         // mode the string is returned as is.
         if (GetTypeOfApplication("moi") == ETypeOfApplication.web)
         {
            // "Login" wins. "UserLogin" is read only when "Login" is absent or empty. Session
            // values must be strings, or the cast throws.
            string sUserLogin = HttpContext.Current.Session["Login"] != null ? (string)HttpContext.Current.Session["Login"] : "";
            if (string.IsNullOrEmpty(sUserLogin))
               sUserLogin = HttpContext.Current.Session["UserLogin"] != null ? (string)HttpContext.Current.Session["UserLogin"] : "";

            string sDossier = HttpContext.Current.Session["Dossier"] != null ? (string)HttpContext.Current.Session["Dossier"] : "";
            string sTypeFocus = HttpContext.Current.Session["TypeFocus"] != null ? (string)HttpContext.Current.Session["TypeFocus"] : "";
            string sCodeFocus = HttpContext.Current.Session["CodeFocus"] != null ? (string)HttpContext.Current.Session["CodeFocus"] : "";

            str = str.Replace("<[GSUSER]>", sUserLogin);
            str = str.Replace("<[GS_USER]>", sUserLogin);
            str = str.Replace("<[TYPEFOCUS]>", sTypeFocus);
            str = str.Replace("<[CODEFOCUS]>", sCodeFocus);
            // Three tokens share the focus code.
            str = str.Replace("<[CODTIERS]>", sCodeFocus);
            str = str.Replace("<[CODE_TIERS]>", sCodeFocus);
            str = str.Replace("<[CODESOC]>", sDossier);
         }
         return str;
      }


      /// <summary>
      /// Remplace une string
      /// Exemple, transfoem SELECT &lt;[Var]&gt; EN  SELECT 4
      /// Exemple, transfoem SELECT &lt;[Var]&gt; EN  SELECT 4
      /// </summary>
      /// <param name="StrIn"></param>
      /// <param name="ToRep"></param>
      /// <param name="ByRep"></param>
      /// <returns></returns>
      public static string Remplace( this String StrIn , String ToRep , String ByRep )
      {
         string sTemp = StrIn;

         // Both the HTML-escaped form "&lt;[X]&gt;" and the raw form "<[X]>" of the same name are
         // replaced.
         string sToFind = "&lt;[";
         string sToEndFind = "]&gt;";
         string sNext = string.Format("{0}{1}{2}", sToFind, ToRep, sToEndFind);

         // 'Premier type : Fermé classiquement
         sTemp = sTemp.Replace(sNext, ByRep);

         // 'Second type : Fermé avec la reconnaissance html
         sToFind = "<[";
         sToEndFind = "]>";
         sNext = string.Format("{0}{1}{2}", sToFind, ToRep, sToEndFind);
         sTemp = sTemp.Replace(sNext, ByRep);

         return sTemp;
      }


      /// <summary>
      /// Remplace les blancs par la string 'ByRep'
      /// </summary>
      /// <param name="str"></param>
      /// <param name="ByRep"></param>
      /// <returns></returns>
      public static string ReplaceBlank(this string str, string replaceBy)
      {
         // Leading and trailing blanks are dropped, not replaced. Only ' ' counts, not tabs: "  a
         // b " with "_" gives "a_b".
         str = str.Trim();
         
         while (str.IndexOf(" ") != -1)
            str = str.Replace( " " , replaceBy);

         return str;
      }

      /// <summary>
      /// retire les accents d'une string
      /// </summary>
      /// <param name="str"></param>
      /// <param name="removeBlank=false"></param>
      /// <param name="removeArobase=true"></param>
      /// <param name="removeMoins=true"></param>
      /// <param name="removePoint=true"></param>
      /// <returns></returns>
      public static string ReplaceAccent(this string str, bool removeBlank = false, bool removeArobase = true, bool removeMoins  = true , bool removePoint = true)
      {
         // This runs first. .NET's \w covers accented letters, so they survive to be mapped below,
         // while symbols not kept by the flags are already gone.
         string sBuffer = str.RemoveNoAlphaNumeric(removeArobase, removeMoins, removePoint);
         sBuffer = sBuffer.Replace("é", "e");
         sBuffer = sBuffer.Replace("è", "e");
         sBuffer = sBuffer.Replace("à", "a");
         sBuffer = sBuffer.Replace("ü", "u");
         sBuffer = sBuffer.Replace("ù", "u");
         sBuffer = sBuffer.Replace("û", "u");
         sBuffer = sBuffer.Replace("ô", "o");
         sBuffer = sBuffer.Replace("ö", "o");
         sBuffer = sBuffer.Replace("ï", "i");
         sBuffer = sBuffer.Replace("é".ToUpper(), "E");
         sBuffer = sBuffer.Replace("è".ToUpper(), "E");
         sBuffer = sBuffer.Replace("à".ToUpper(), "A");
         sBuffer = sBuffer.Replace("ü".ToUpper(), "U");
         sBuffer = sBuffer.Replace("ù".ToUpper(), "U");
         sBuffer = sBuffer.Replace("û".ToUpper(), "U");
         sBuffer = sBuffer.Replace("ô".ToUpper(), "O");
         sBuffer = sBuffer.Replace("ö".ToUpper(), "O");
         // Reached only with removeMoins false. The hyphen becomes a blank.
         sBuffer = sBuffer.Replace("-".ToUpper(), " ");
         sBuffer = sBuffer.Replace("\'", "_");
         sBuffer = sBuffer.Replace("\"", " ");
         // Applied last, so blanks left by replaced hyphens are removed too.
         sBuffer = removeBlank ? sBuffer.Replace(" ", "") : sBuffer; // removeBlank true or false

         return sBuffer;
      }

      /// <summary>
      /// retourne true si la string ne contient que des caractéres alpha-numérique
      /// </summary>
      /// <param name="strToCheck"></param>
      /// <returns></returns>
      public static bool isAlphaNumeric(this string strToCheck)
      {
         // Whitespace and commas are also accepted. Only ASCII letters count, "" matches, and null
         // throws.
         Regex objAlphaNumericPattern = new Regex("^[a-zA-Z0-9\\s,]*$");
         return objAlphaNumericPattern.IsMatch(strToCheck);
      }

      /// <summary>
      /// retourne true si la string contient au moins une lettre
      /// </summary>
      /// <param name="strToCheck"></param>
      /// <returns></returns>
      public static bool isOneLetter(this string strToCheck)
      {
         // ASCII letters only, so "é" alone gives false.
         Regex objAlphaNumericPattern = new Regex("[a-zA-Z]");
         return objAlphaNumericPattern.IsMatch(strToCheck);
      }

      /// <summary>
      /// Voici une extension pour savoir si un string est un int
      /// </summary>
      /// <param name="strToCheck"></param>
      /// <returns></returns>
      public static bool isInteger(this string strToCheck)
      {
         int iTemp;
         // Uses the Int32 range and the current culture. Surrounding whitespace and a sign are
         // allowed, so " -12 " gives true.
         return int.TryParse(strToCheck, out iTemp);
      }

      /// <summary>
      /// Enleve les caracatéres non alpha du string
      /// </summary>
      /// <param name="strIn"></param>
      /// <param name="removeArobase=true"></param>
      /// <param name="removeMoins=true"></param>
      /// <param name="removePoint=true"></param>
      /// <returns></returns>
      public static string RemoveNoAlphaNumeric(this string strIn, bool removeArobase = true, bool removeMoins  = true , bool removePoint = true)
      {
         // The kept characters are inserted into the class. With removeArobase and removeMoins
         // both false, the pattern is "[^\w\@\- ]". \w already keeps digits and '_'.
         string sInit = "[^\\w{0} ]";
         string sTemp = "";
         if (!removeArobase)
            sTemp += "\\@";
         if (!removeMoins)
            sTemp += "\\-";
         if( !removePoint )
            sTemp += ".";
         sInit = string.Format(sInit, sTemp);
	     
         try
         {
            // Any failure, null input included, yields "".
            return Regex.Replace(strIn, sInit, "", RegexOptions.None);
         }
         catch (Exception)
         {
            return string.Empty;
         }
      }







       #region  ---------------------------- Divers -----------------------

      /// <summary>
      ///  Fabrique un login à partir d'une chaine de caractéres
      /// </summary>
      /// <param name="input"></param>
      /// <returns></returns>
      public static string LoginConstruct(this string str, string SecondKey, List<String> loginExistant)
      {
         // Accents, symbols and blanks go first, so "Van den Berg" becomes "VANDENBERG" and then
         // "VDBERG".
         string retour = str.ReplaceAccent(true);
         // VANDEN must be replaced before VAN, or "VANDEN" would become "VDEN" and then "VDN".
         // "DE" is replaced anywhere in the name, not only as a particle.
         retour = retour.ToUpper().Replace("VANDEN", "VD");
         retour = retour.ToUpper().Replace("VAN", "V" );
         retour = retour.ToUpper().Replace("DE", "D");
	      
         // A name over ten characters is cut to ten. One character of SecondKey is always
         // appended, so SecondKey must not be empty.
         if (retour.Length > 10)
            retour = retour.Substring(0,10) + SecondKey.Substring(0 ,1) ;
         else
            retour = retour + SecondKey.Substring(0, 1).ToLower();

         // The comparison ignores case. loginExistant must not hold the same login twice in any
         // case, or SingleOrDefault throws.
         string sOldLogin = loginExistant.SingleOrDefault(p => p.ToUpper() == retour.ToUpper());
         if (sOldLogin != null)
         {
            int i = 1;
            // Takes the smallest free suffix from 1: with "VDBERGJ" and "vdbergj1" taken, the
            // result is "vdbergj2".
            while (loginExistant.Count(p => p.ToUpper() == string.Format("{0}{1}", retour.ToUpper(), i)) > 0 )
               i++;
            retour = string.Format("{0}{1}", retour.ToUpper(), i);
         }
         // The result is always lower case.
         return retour.ToLower();
      }


      /// <summary>
      ///  Recupère la liste des constantes dans le model,
      ///  Et remplace les constantes devant prémise à la page d'interprété
      /// </summary>
      /// <param name="iCnc"></param>
      /// <param name="pzTitle"></param>
      /// <param name="html"></param>
      public static string ReplaceConstantInModel(this String str, Dictionary<string, Object> dictioValues, bool replace_CrLf_Br = false)
      {
         string sHtml = str;
         // Values are substituted in dictionary order. A value holding another "<[key]>" may be
         // replaced by a later entry.
         foreach (KeyValuePair<string, object> kp in dictioValues)
         {
            // Dates are written as short dates in the current culture. null becomes "".
            if (kp.Value is DateTime)
            {
               sHtml = sHtml.Replace(String.Format("<[{0}]>", kp.Key),
                                     String.Format("{0}", ((DateTime) kp.Value).ToShortDateString()));
            }
            else
            {
               string sOut = kp.Value == null ? "" : (String.Format("{0}", kp.Value));
               // Only the Environment.NewLine sequence is converted, and never inside dates.
               if( replace_CrLf_Br )
                  sOut = sOut.Replace( Environment.NewLine , "<br/>");
               sHtml = sHtml.Replace(String.Format("<[{0}]>", kp.Key), sOut);
            }
         }
         return sHtml;
      }

      /// <summary>
      /// Calcul de la clé de controle YVISION, le print doit faire sur un nbre de 7 digit " 0123456"
      /// </summary>
      /// <param name="str1"></param>
      /// <param name="str2"></param>
      /// <param name="str3"></param>
      /// <returns></returns>
      public static Int32 YVDA_Checksum(this string str1, string str2, string str3)
      {         
         string s1 = str1.ToUpper();
         string s2 = str2.ToUpper();
         string s3 = str3.ToUpper();

         int l1 = 1;
         string sAscendant = "HAUT";
         for (int i = 0; i < s1.Length; i++)
         {
            // The byte cast keeps the low 8 bits of the UTF-16 code, and % 27 then gives 0..26.
            // For example 'A' = 65 gives 11.
            int c1 = (byte)s1[i];
            c1 = c1 % (26 + 1);
            // A zero would wipe the product, so it is replaced.
            if (c1 == 0) c1 = 11;
            // Multiplies while at or below 10,000,000 and divides once above it, until the value
            // drops below 100. The check comes before the step, so the peak is 10,000,000 × 26 =
            // 260,000,000, within Int32.
            if (l1 > 10000000) sAscendant = "BAS";
            else if (l1 < 100) sAscendant = "HAUT";
            if (sAscendant == "HAUT") l1 *= c1; 
            else if (sAscendant == "BAS") l1 = DoubleEx.Arrondi((double)l1 / c1);
         }

         int l2 = 1;
         sAscendant = "HAUT";
         for (int i = 0; i < s2.Length; i++)
         {
            int c1 = (byte)s2[i];
            c1 = c1 % (26 + 1);
            if (c1 == 0) c1 = 13;
            if (l2 > 10000000) sAscendant = "BAS";
            else if (l2 < 100) sAscendant = "HAUT";
            if (sAscendant == "HAUT") l2 *= c1;
            else if (sAscendant == "BAS") l2 = DoubleEx.Arrondi((double)l2 / c1);
         }

         int l3 = 1;
         sAscendant = "HAUT";
         for (int i = 0; i < s3.Length; i++)
         {
            int c1 = (byte)s3[i];
            c1 = c1 % (26 + 1);
            if (c1 == 0) c1 = 17;
            if (l3 > 10000000) sAscendant = "BAS";
            else if (l3 < 100) sAscendant = "HAUT";
            if (sAscendant == "HAUT") l3 *= c1;
            else if (sAscendant == "BAS") l3 = DoubleEx.Arrondi((double)l3 / c1);
         }


         // "A", "A", "A" gives 11 ^ 11 ^ 11 = 11.
         return l2 ^ l1 ^ l3;
      }

      /// <summary>
      /// Test si la string peut être converti en date
      /// </summary>
      /// <param name="str1"></param>
      /// <returns></returns>
      public static bool IsDate(this string str1)
      {
         bool isDate = false;
         try
         {
            // Parses with the current culture. null or unparsable text gives false.
            DateTime.Parse(str1);
            isDate = true;
         }
         catch (Exception)
         {
            isDate = false;
         }
         return isDate;
      }

      /// <summary>
      /// Converti un string en Base64
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static string ToBase64(this string str)
      {
         // Both directions use UTF-8, so FromBase64 undoes ToBase64.
         var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(str);
         return String.Format("{0}", Convert.ToBase64String(plainTextBytes, 0, plainTextBytes.Length));
      }


      /// <summary>
      /// Reverse base64 to string
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static string FromBase64(this string str)
      {
         // Invalid Base64 throws FormatException.
         var newValue = Convert.FromBase64String(str);
         return System.Text.Encoding.UTF8.GetString(newValue);
      }


      /// <summary>
      /// Convertit le string en hexonumeL
      /// </summary>
      /// <param name="asciiString"></param>
      /// <returns></returns>
      public static string StringToHex(this string asciiString)
      {
         string sOut="";
         foreach (char c in asciiString)
         {
            int tmp = c;
            // Each char becomes at least two lower-case hex digits: "A" gives "41". Chars above
            // U+00FF give three or four digits, which HexToString, reading two at a time, does not
            // restore.
            sOut += String.Format("{0:x2}", System.Convert.ToUInt32(tmp.ToString()));
         }
         return sOut;
      }


      /// <summary>
      /// Reverse hexa string to string
      /// </summary>
      /// <param name="HexValue"></param>
      /// <returns></returns>
      public static string HexToString(this string HexValue)
      {
         string sOut="";
         // The input length must be even, or the last Substring throws.
         while (HexValue.Length > 0)
         {
            sOut += System.Convert.ToChar(System.Convert.ToUInt32(HexValue.Substring(0, 2), 16)).ToString();
            HexValue = HexValue.Substring(2, HexValue.Length - 2);
         }
         return sOut;
      }


      /// <summary>
      /// Converti le source de la string vers le type NorlaRex.Utilities.Extended.CncSourceType
      /// </summary>
      /// <param name="str"></param>
      /// <param name="sourceType"></param>
      /// <returns></returns>
      public static Dictionary<string , String> DecoupeCnc(this string str, out CncSourceType sourceType)
      {
         var dict = new Dictionary<string, string>();
         // Pairs are split at ';' and then at the first '=', so values may contain '='. Keys are
         // trimmed and values are not. Parts without '=' are skipped.
         string[] sString = str.Split(';');
         for (int i = 0; i < sString.Length; i++)
         {
            string[] sString1 = sString[i].Split(new[] { '=' }, 2);
            if (sString1.Length == 2)
            {
               // A repeated key, or a key named "theSource", throws from Dictionary.Add. Keys are
               // case-sensitive.
               dict.Add(sString1[0].Trim(), sString1[1]);
            }
         }

         string sTemp = "Data Source";
         sourceType = CncSourceType.DataSource;
         // Later checks win: DBQ over DataDirectory over SourceDb over "Data Source".
         if (dict.ContainsKey("SourceDb"))
         {
            sourceType = CncSourceType.SourceDb;
            sTemp = "SourceDb";
         }

         if (dict.ContainsKey("DataDirectory"))
         {
            sourceType = CncSourceType.DataDirectory;
            sTemp = "DataDirectory";
         }

         if (dict.ContainsKey("DBQ"))
         {
            sourceType = CncSourceType.DBQ;
            sTemp = "DBQ";
         }

         // "theSource" holds the chosen value, or "" when that key is absent.
         dict.Add("theSource", dict.ContainsKey(sTemp) ? dict[sTemp] : string.Empty);
         return dict;
      }




      /// <summary>
      /// Permet de verifier si la string donné en paramétre est bien une adresse e-mail
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static bool IsMail(this string str)
      {
         try
         {
            new MailAddress(str);
            return true;
         }
         catch (Exception)
         {
            return false;
         }
      }


      /// <summary>
      /// retourne l'extention du path/filer
      /// </summary>
      /// <param name="strInit"></param>
      /// <returns></returns>
      public static String ExtractFileExt(this string str)
      {
         // The last dot anywhere counts, even one in a folder name: "C:\a\b.tar.gz" gives "gz". No
         // dot gives "".
         int iPos = str.IndexOf( "." );
         int iPosFirst = -1;
         while( iPos >= 0 )
         {
            iPosFirst = iPos;
            iPos = str.IndexOf(  "." , iPosFirst + 1);
         }

         if(  iPosFirst > -1 )
            return str.Substring(iPosFirst + 1);
         return string.Empty;
      }

      /// <summary>
      /// retourne le nom du fichier sans l'extension
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static String ExtractFileName(this string str)
      {
         // Drops only the last extension and keeps the folder: "C:\a\b.tar.gz" gives "C:\a\b.tar".
         int iPos = str.IndexOf("."   );
         int iPosFirst = -1;
         while (iPos >= 0)
         {
            iPosFirst = iPos;
            iPos = str.IndexOf("."  , iPosFirst + 1);
         }

         if (iPosFirst > -1)
            return str.Left(iPosFirst);
         return str;
      }


      /// <summary>
      /// Va renommer le fichier en repertoire avec le build suivant destFileName
      /// si VersionUp = true, sinon se base sur destFileName
      /// </summary>
      /// <param name="strInit"></param>
      /// <param name="destFileName"></param>
      /// <param name="VersionUp=true"></param>
      /// <returns></returns>
      public static string RenameFile(this string str, string destFileName, bool VersionUp = true)
      {
         // The target is rebuilt as name + "." + extension.
         string sTemp = destFileName.ExtractFileExt();
         if( !File.Exists( string.Format( "{0}.{1}", destFileName.ExtractFileName() , sTemp ) ))
            File.Move(str, string.Format("{0}.{1}", destFileName.ExtractFileName(), sTemp));
         else
         {
            if (VersionUp)
            {
               int i = 1;
               // With VersionUp, picks the first free "name(i).ext" starting at i = 1. The move is
               // skipped if the source is gone.
               while (File.Exists(string.Format("{0}({2}).{1}", destFileName.ExtractFileName(), sTemp, i)))
                  i = i + 1;
               if (File.Exists(str))
                  File.Move(str, string.Format("{0}({2}).{1}", destFileName.ExtractFileName(), sTemp, i));
            }
            else
            {
               // The existing target is deleted first because File.Move does not overwrite.
               File.Delete(string.Format("{0}.{1}", destFileName.ExtractFileName(), sTemp));
               File.Move(str, string.Format("{0}.{1}", destFileName.ExtractFileName(), sTemp));
            }
         }
         // Returns the source path, not the new one.
         return str;
      }

      /// <summary>
      /// Permet de formater un directory d'entrée
      /// </summary>
      /// <param name="dirIn"></param>
      /// <param name="NeedSlash=true"></param>
      /// <returns></returns>
      public static string Check_End_Directory(this string dirIn, bool NeedSlash = true )
      {
         string sDir = dirIn;
         // null and "" come back unchanged.
         if (!(string.IsNullOrEmpty(dirIn)))
         {
            if (NeedSlash)
            {
               if (Right(dirIn.Trim(), 1) == "\\")
               {
                  // 'R.A.S
               }
               else
                  sDir = dirIn + "\\";
            }
            else
            {
               // The trailing-backslash check runs on trimmed text. When a backslash is removed,
               // the result is also trimmed.
               if (Right(dirIn.Trim(), 1) == "\\")
                  sDir = Left(dirIn.Trim(), dirIn.Trim().Length - 1);
               else
               {
                  // 'R.A.S
               }
            }
         }
         return sDir;
      }


      /// <summary>
      /// Remplace les caractéres illégaux d'une string
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static string Replace_Illegal_CarHtml(this string str)
      {
         // '&' goes first, or the '&' of the entities added below would be escaped again.
         string sRetour = str.Replace("&", "&amp;");
         sRetour = sRetour.Replace("'", "&#039;");
         sRetour = sRetour.Replace("\"", "&quot;");
         sRetour = sRetour.Replace("<", "&lt;");
         sRetour = sRetour.Replace(">", "&gt;");
         return sRetour;
      }

      /// <summary>
      /// RestrictOneBlank
      /// permet de supprimmer tous les doubles blanks d'une string
      /// </summary>
      /// <param name="str"></param>
      /// <returns></returns>
      public static string RestrictOneBlank(this string str)
      {
         // Trims the ends and collapses each run of blanks to one: "a   b" gives "a b". Only ' '
         // counts.
         str = str.Trim();
         string sRetour = string.Empty;
         bool bBlank = false;

         foreach (char c in str)
         {
            if (c == ' ' && bBlank)
               bBlank = true;
            else
            {
               sRetour += String.Format("{0}", c);
               if (c == ' ')
                  bBlank = true;
               else
                  bBlank = false;
            }
         }
         return sRetour;
      }

      /// <summary>
      /// ReplaceFieldAlias
      /// Traitement de man SQlQuerry
      /// Ex sans alias:   SELECT DISTINCT OpeDet.LOT_NUMERO_8 FROM vwOpeDet  Ope
      /// Ex avec Z.RGLT_CODE as [RGLT-CODE]
      /// Retour: SELECT DISTINCT OpeDet.LOT_NUMERO_8 as [LOT_NUMERO_8] FROM vwOpeDet  Ope
      /// </summary>
      /// <param name="str"></param>
      /// <param name="FieldName"></param>
      /// <param name="Alias"></param>
      /// <returns></returns>
      public static string ReplaceFieldAlias(this string str, string FieldName, string Alias)
      {
         // Blanks are collapsed first so that "X   as   [Y]" matches the one-blank patterns below.
         string Initial = str.RestrictOneBlank();

         // 'T1
         string FieldToFind = string.Format("{0} as [{1}]", FieldName, Alias);
         // Removes " as [Alias]" after FieldName, ignoring case and keeping the field's own
         // casing: "z.rglt_code AS [RGLT-CODE]" gives "z.rglt_code".
         string sRetour = Regex.Replace(Initial, Regex.Escape(FieldToFind), m => m.Value.Substring(0, FieldName.Length), RegexOptions.IgnoreCase);

         // 'T2
         FieldToFind = string.Format("{0} as {1}", FieldName, Alias);
         // Same for the unbracketed alias.
         sRetour = Regex.Replace(sRetour, Regex.Escape(FieldToFind), m => m.Value.Substring(0, FieldName.Length), RegexOptions.IgnoreCase);
         return sRetour;
      }


      /// <summary>
      /// méthode GetTempFile
      /// Retourne un identifiant aléatoire string
      /// tempDirectory = local directory, par défaut current directory
      /// prefix = prefixe sur le nom du fichier
      /// Le fichier aléatoire sera en extension(par défaut)
      /// </summary>
      /// <param name="str"></param>
      /// <param name="tempDirectory=&quot;&quot;"></param>
      /// <param name="extension="tmp""></param>
      /// <param name="prefix=&quot;&quot;"></param>
      /// <returns></returns>
      public static string GetTempFile(this string str, string tempDirectory = "", string extension = "tmp", string prefix = "")
      {
         try
         {
            // Only builds a name, and no file is created. The str argument is not used.
            Guid newId = System.Guid.NewGuid();

            if (string.IsNullOrEmpty(tempDirectory))
               tempDirectory = Directory.GetCurrentDirectory();

            if (!string.IsNullOrEmpty(tempDirectory))
            {
               if (Right(tempDirectory, 1) != "\\")
                  tempDirectory += "\\";
            }
            if (string.IsNullOrEmpty(prefix)) prefix = "";

            // The extension is given without its dot: "C:\tmp" with prefix "p" gives "C:\tmp\p" +
            // GUID + ".tmp".
            return String.Format("{0}{1}{2}.{3}", tempDirectory, prefix, newId, extension);
         }
         catch (Exception)
         {
            throw;
         }
      }

     



      #endregion
   }
}
