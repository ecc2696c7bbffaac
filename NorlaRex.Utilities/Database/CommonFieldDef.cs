/*
 * Holds the description of one column: its name, ADO data type, defined size, numeric scale and
 * position, plus a slot for a first value. Assigning the ADO type in the constructor also derives
 * the matching EGW_FieldtypeNew category through TransformADOTypeToEnum. Both type properties have
 * private setters, so once built they stay in step and callers cannot change either.
 */
using ADODB;
using NorlaRex.Utilities.InterfaceDef;


namespace NorlaRex.Utilities.Database
{

    public class CommonFieldDef
    {
        /// <summary>
        /// Never runs the ADODataType setter, so EGWFieldType keeps the default of its own enum
        /// rather than the mapped category of the default ADO type.
        /// </summary>
        public CommonFieldDef() { }

        /// <summary>
        /// The only way for callers to set the ADO type; assigning ADODataType here also fills
        /// EGWFieldType as a side effect.
        /// </summary>
        public CommonFieldDef(string name, DataTypeEnum aDODataType, int definedSize, byte numericScale, int index)
        {
            this.Name = name;
            this.ADODataType = aDODataType;
            this.DefinedSize = definedSize;
            this.NumericScale = numericScale;
            this.Index = index;
        }

        public string Name { get; set; }

        EGW_FieldtypeNew _EGWFieldType;

        /// <summary>
        /// Read-only to callers; written only by the ADODataType setter, never directly.
        /// </summary>
        public EGW_FieldtypeNew EGWFieldType
        {
            get { return _EGWFieldType; }
            private set
            {
                _EGWFieldType = value;
            }
        }

        DataTypeEnum _ADODataType;

        public DataTypeEnum ADODataType
        {
            get { return _ADODataType; }
            private set
            {
                // The derived category is written before the backing field, so each assignment
                // updates both together.
                this.EGWFieldType = this.TransformADOTypeToEnum(value);
                _ADODataType = value;
            }
        }

        public int DefinedSize { get; set; }
        public byte NumericScale { get; set; }
        /// <summary>
        /// Not assigned anywhere in this class; callers fill it themselves.
        /// </summary>
        public object FirstValue { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// Groups ADO types into broader categories. For example, adDouble, adDecimal and adNumeric
        /// all give dftSingle, adTinyInt gives dftSmallInt, and adGUID gives dftUnknown. Any value
        /// not listed in a case falls through to dftNotUse.
        /// </summary>
        private EGW_FieldtypeNew TransformADOTypeToEnum(DataTypeEnum aDOType)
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

    }
}
