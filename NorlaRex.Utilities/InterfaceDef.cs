using System;

namespace NorlaRex.Utilities.InterfaceDef
{
    /// <summary>
    /// Types des champs : dft... (CommonFieldDef, CommonRecord) et FLD_TYPE_... (CommonTblDef)
    /// </summary>
    public enum EGW_FieldtypeNew
    {
        dftNotUse,
        dftUnknown,
        dftString,
        dftMemo,
        dftBoolean,
        dftSmallInt,
        dftInteger,
        dftLargeInt,
        dftSingle,
        dftCurrency,
        dftDate,
        dftBLOB,
        FLD_TYPE_NUMERIC,
        FLD_TYPE_REJECTED,
        FLD_TYPE_VCHAR,
        FLD_TYPE_LVCHAR,
        FLD_TYPE_BIT,
        FLD_TYPE_INT,
        FLD_TYPE_BIGINT,
        FLD_TYPE_DOUBLE,
        FLD_TYPE_TIME,
        FLD_TYPE_BLOB
    }

    /// <summary>
    /// Type d'application lu dans le app.config (typeOfApplication)
    /// </summary>
    public enum ETypeOfApplication
    {
        none,
        web,
        winForm
    }

    /// <summary>
    /// Erreurs de IniReader
    /// </summary>
    public enum EIniDataErrID
    {
        INIDATA_DICT_EMPTY
    }

    public class IniDataException : Exception
    {
        public IniDataException(string message, EIniDataErrID id) : base(message)
        {
        }
    }
}
