/*
 * Holds one row as a name-to-value dictionary: callers add fields, then enumerate them or print
 * them as text. Values go in through Add and come out through the public Fields dictionary, the
 * non-generic enumerator or ToString. The one-argument TransformADOTypeToEnum groups ADO types
 * exactly as CommonFieldDef's private mapping does. The overload with ref arguments returns the
 * same category for each type and also hands back a delimiter and a literal string for it. Neither
 * mapping reads the record's fields.
 */
namespace NorlaRex.Utilities.Database
{
    using ADODB;
    using NorlaRex.Utilities.InterfaceDef;
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class CommonRecord : IEnumerable
    {
        /// <summary>
        /// Public and mutable, so callers can read, change or replace it directly. Keys are field
        /// names compared with the default case-sensitive string comparer.
        /// </summary>
        public Dictionary<string, object> Fields;

        /// <summary>
        /// Output starts with a newline, then one line per field in dictionary enumeration order,
        /// with the name left-aligned in 40 characters. For a field "Id" with value 5 the line is
        /// "Field : Id", 38 spaces, then "Value : 5". A null value prints nothing after "Value : ".
        /// Names longer than 40 characters are not cut, so their value column shifts right.
        /// </summary>
        public override string ToString()
        {
            string s = string.Format("\n");
            foreach (KeyValuePair<string, object> item in this.Fields)
            {
                s += string.Format("Field : {0,-40}Value : {1}\n", item.Key, item.Value);
            }
            return s;
        }


        /// <summary>
        /// Starts with an empty dictionary, so Add, enumeration and ToString work on a new record
        /// without further setup.
        /// </summary>
        public CommonRecord()
        {
            this.Fields = new Dictionary<string, object>();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate field name or a null name. The catch rethrows the
        /// same exception with its original stack, and the record is left as it was.
        /// </summary>
        public void Add(string fieldName, object fieldValue)
        {
            try
            {
                this.Fields.Add(fieldName, fieldValue);
            }
            catch (Exception)
            {

                throw;
            }
           
        }
        
        /// <summary>
        /// Yields each KeyValuePair&lt;string, object&gt; boxed as object, so foreach callers must
        /// cast to read Key and Value. Adding or removing fields while this is being walked makes
        /// the dictionary's enumerator throw.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (var item in this.Fields)
            {
                yield return item;
            }
        }

        /// <summary>
        /// Uses the same grouping as CommonFieldDef. For example, adUnsignedTinyInt,
        /// adUnsignedSmallInt and adUnsignedInt all give dftInteger, while the signed adTinyInt
        /// gives dftSmallInt. Values outside the listed cases give dftNotUse.
        /// </summary>
        public EGW_FieldtypeNew TransformADOTypeToEnum(DataTypeEnum aDOType)
        {
            switch (aDOType)
            {
                case DataTypeEnum.adBigInt:
                case DataTypeEnum.adUnsignedBigInt:
                    return EGW_FieldtypeNew.dftLargeInt;

                case DataTypeEnum.adBSTR:
                case DataTypeEnum.adChar:
                case DataTypeEnum.adWChar:
                case DataTypeEnum.adVarChar:
                case DataTypeEnum.adVarWChar:
                    return EGW_FieldtypeNew.dftString;

                case DataTypeEnum.adBoolean:
                    return EGW_FieldtypeNew.dftBoolean;

                case DataTypeEnum.adCurrency:
                    return EGW_FieldtypeNew.dftCurrency;

                case DataTypeEnum.adSingle:
                case DataTypeEnum.adDouble:
                case DataTypeEnum.adDecimal:
                case DataTypeEnum.adNumeric:
                    return EGW_FieldtypeNew.dftSingle;

                case DataTypeEnum.adSmallInt:
                case DataTypeEnum.adTinyInt:
                    return EGW_FieldtypeNew.dftSmallInt;

                case DataTypeEnum.adDate:
                case DataTypeEnum.adDBDate:
                case DataTypeEnum.adDBTime:
                case DataTypeEnum.adDBTimeStamp:
                    return EGW_FieldtypeNew.dftDate;

                case DataTypeEnum.adInteger:
                case DataTypeEnum.adUnsignedTinyInt:
                case DataTypeEnum.adUnsignedSmallInt:
                case DataTypeEnum.adUnsignedInt:
                    return EGW_FieldtypeNew.dftInteger;

                case DataTypeEnum.adLongVarBinary:
                    return EGW_FieldtypeNew.dftBLOB;

                case DataTypeEnum.adLongVarChar:
                case DataTypeEnum.adLongVarWChar:
                    return EGW_FieldtypeNew.dftMemo;

                case DataTypeEnum.adEmpty:
                case DataTypeEnum.adIDispatch:
                case DataTypeEnum.adError:
                case DataTypeEnum.adVariant:
                case DataTypeEnum.adIUnknown:
                case DataTypeEnum.adFileTime:
                case DataTypeEnum.adGUID:
                case DataTypeEnum.adBinary:
                case DataTypeEnum.adUserDefined:
                case DataTypeEnum.adChapter:
                case DataTypeEnum.adPropVariant:
                case DataTypeEnum.adVarNumeric:
                case DataTypeEnum.adVarBinary:
                case DataTypeEnum.adArray:
                    return EGW_FieldtypeNew.dftUnknown;

                default:
                    return EGW_FieldtypeNew.dftNotUse;
            }
        }

        /// <summary>
        /// Returns the same category as the one-argument overload and overwrites both ref strings
        /// on every path, so their incoming values are never read. The delimiter is a single quote
        /// for string and memo types, a hash for date and time types, and empty otherwise. The
        /// literal is "99999" for strings, "1900/01/01" for dates, "MEMO" for memo types, "1" for
        /// adLongVarBinary and "-1" for everything else. For example, adVarWChar sets "'" and
        /// "99999" and returns dftString.
        /// </summary>
        public EGW_FieldtypeNew TransformADOTypeToEnum(DataTypeEnum aDOType,ref string whereDelimitor,ref string insertKeyValue)
        {
            switch (aDOType)
            {
                case DataTypeEnum.adBigInt:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftLargeInt;

                // Signed and unsigned big integers share the same empty delimiter, "-1" literal
                // and category.
                case DataTypeEnum.adUnsignedBigInt:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftLargeInt;

                case DataTypeEnum.adBSTR:
                    (whereDelimitor, insertKeyValue) = ("'", "99999");
                    return EGW_FieldtypeNew.dftString;

                case DataTypeEnum.adChar:
                    (whereDelimitor, insertKeyValue) = ("'", "99999");
                    return EGW_FieldtypeNew.dftString;

                case DataTypeEnum.adWChar:
                    (whereDelimitor, insertKeyValue) = ("'", "99999");
                    return EGW_FieldtypeNew.dftString;

                case DataTypeEnum.adVarChar:
                    (whereDelimitor, insertKeyValue) = ("'", "99999");
                    return EGW_FieldtypeNew.dftString;

                case DataTypeEnum.adVarWChar:
                    (whereDelimitor, insertKeyValue) = ("'", "99999");
                    return EGW_FieldtypeNew.dftString;

                case DataTypeEnum.adBoolean:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftBoolean;

                case DataTypeEnum.adSmallInt:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftSmallInt;

                case DataTypeEnum.adSingle:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftSingle;

                case DataTypeEnum.adDouble:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftSingle;

                case DataTypeEnum.adCurrency:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftCurrency;

                case DataTypeEnum.adDecimal:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftSingle;

                // adTinyInt reports dftSmallInt here, as adSmallInt does, matching the
                // one-argument overload.
                case DataTypeEnum.adTinyInt:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftSmallInt;

                case DataTypeEnum.adNumeric:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftSingle;

                // All four date and time types share this hash delimiter and literal.
                case DataTypeEnum.adDate:
                    (whereDelimitor, insertKeyValue) = ("#", "1900/01/01");
                    return EGW_FieldtypeNew.dftDate;

                case DataTypeEnum.adDBDate:
                    (whereDelimitor, insertKeyValue) = ("#", "1900/01/01");
                    return EGW_FieldtypeNew.dftDate;

                case DataTypeEnum.adDBTime:
                    (whereDelimitor, insertKeyValue) = ("#", "1900/01/01");
                    return EGW_FieldtypeNew.dftDate;

                case DataTypeEnum.adDBTimeStamp:
                    (whereDelimitor, insertKeyValue) = ("#", "1900/01/01");
                    return EGW_FieldtypeNew.dftDate;

                case DataTypeEnum.adInteger:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftInteger;

                case DataTypeEnum.adUnsignedTinyInt:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftInteger;

                case DataTypeEnum.adUnsignedSmallInt:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftInteger;

                case DataTypeEnum.adUnsignedInt:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftInteger;

                // The only type whose literal is "1" rather than "-1".
                case DataTypeEnum.adLongVarBinary:
                    (whereDelimitor, insertKeyValue) = ("", "1");
                    return EGW_FieldtypeNew.dftBLOB;

                // Memo types use the same quote delimiter as strings but a different literal.
                case DataTypeEnum.adLongVarChar:
                    (whereDelimitor, insertKeyValue) = ("'", "MEMO");
                    return EGW_FieldtypeNew.dftMemo;

                case DataTypeEnum.adLongVarWChar:
                    (whereDelimitor, insertKeyValue) = ("'", "MEMO");
                    return EGW_FieldtypeNew.dftMemo;

                // From here down, every unknown type returns the same pair as the numeric types.
                // Only the returned category tells them apart from numbers.
                case DataTypeEnum.adEmpty:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adIDispatch:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adError:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adVariant:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adIUnknown:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adFileTime:
                    (whereDelimitor, insertKeyValue) = ("","-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adGUID:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adBinary:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adUserDefined:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adChapter:
                    (whereDelimitor, insertKeyValue) = ("","-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adPropVariant:
                    (whereDelimitor, insertKeyValue) = ("","-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adVarNumeric:
                    (whereDelimitor, insertKeyValue) = ("","-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adVarBinary:
                    (whereDelimitor, insertKeyValue) = ("","-1");
                    return EGW_FieldtypeNew.dftUnknown;

                case DataTypeEnum.adArray:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftUnknown;

                // Unlisted ADO values also get an empty delimiter and "-1", with dftNotUse as the
                // category.
                default:
                    (whereDelimitor, insertKeyValue) = ("", "-1");
                    return EGW_FieldtypeNew.dftNotUse;
            }
        }

    }
}
