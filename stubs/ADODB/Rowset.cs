// Part of the stand-in for Microsoft ADO's COM classes (ADODB, msado15.dll); see Connection.cs.
// The rows of a Recordset held in memory, with the names and ADO types of their fields: read from
// a query's result or from the XML persistence format (RowsetXml.cs).

using System;
using System.Collections.Generic;
using System.Data.Common;

namespace ADODB
{
    /// <summary>
    /// The fields and rows of a recordset.
    /// </summary>
    internal sealed class Rowset
    {
        /// <summary>
        /// Creates an empty rowset.
        /// </summary>
        public Rowset()
        {
            this.Names = new List<string>();
            this.Types = new List<DataTypeEnum>();
            this.Rows = new List<object[]>();
        }

        /// <summary>
        /// The field names, in order; a name may occur twice (e.g. a.Active, a.Active).
        /// </summary>
        public List<string> Names { get; }

        /// <summary>
        /// The ADO type of each field.
        /// </summary>
        public List<DataTypeEnum> Types { get; }

        /// <summary>
        /// The rows; a NULL is <see cref="DBNull.Value"/>.
        /// </summary>
        public List<object[]> Rows { get; }

        /// <summary>
        /// Reads the current result of the reader, or returns null when it has no fields (a
        /// statement that returns no rows, as ADO then leaves the recordset closed).
        /// </summary>
        public static Rowset Load(DbDataReader reader)
        {
            if (reader.FieldCount == 0)
            {
                return null;
            }

            var rowset = new Rowset();
            var expression = new bool[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                rowset.Names.Add(reader.GetName(i));

                // SQLite gives a column without a declared type (an expression such as COUNT(*))
                // as a 64-bit integer, where SQL Server types an integer expression int.
                expression[i] = string.IsNullOrEmpty(reader.GetDataTypeName(i));
            }

            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    object value = reader.GetValue(i);
                    if (expression[i] && value is long number && number >= int.MinValue && number <= int.MaxValue)
                    {
                        value = (int)number;
                    }

                    row[i] = value;
                }

                rowset.Rows.Add(row);
            }

            for (int i = 0; i < reader.FieldCount; i++)
            {
                Type type = reader.GetFieldType(i);
                foreach (object[] row in rowset.Rows)
                {
                    if (row[i] != DBNull.Value && (expression[i] || type == typeof(object)))
                    {
                        type = row[i].GetType();
                        break;
                    }
                }

                rowset.Types.Add(TypeOf(type));
            }

            return rowset;
        }

        /// <summary>
        /// The ADO type of values of a .NET type (a string for a type ADO has no match for).
        /// </summary>
        private static DataTypeEnum TypeOf(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int16:
                    return DataTypeEnum.adSmallInt;
                case TypeCode.Int32:
                    return DataTypeEnum.adInteger;
                case TypeCode.Int64:
                    return DataTypeEnum.adBigInt;
                case TypeCode.Byte:
                    return DataTypeEnum.adUnsignedTinyInt;
                case TypeCode.Single:
                    return DataTypeEnum.adSingle;
                case TypeCode.Double:
                    return DataTypeEnum.adDouble;
                case TypeCode.Decimal:
                    return DataTypeEnum.adNumeric;
                case TypeCode.Boolean:
                    return DataTypeEnum.adBoolean;
                case TypeCode.DateTime:
                    return DataTypeEnum.adDBTimeStamp;
                default:
                    return type == typeof(byte[]) ? DataTypeEnum.adVarBinary : DataTypeEnum.adVarWChar;
            }
        }
    }
}
