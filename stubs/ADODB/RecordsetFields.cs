// Part of the stand-in for Microsoft ADO's COM classes (ADODB, msado15.dll); see Connection.cs.
// The Fields collection of a Recordset (ADO's Fields interface of src/ADODB/ADODB.cs).

using System;

namespace ADODB
{
    /// <summary>
    /// The fields of a recordset's current row.
    /// </summary>
    internal sealed class RecordsetFields : Fields
    {
        private readonly Recordset recordset;

        /// <summary>
        /// The fields of the recordset.
        /// </summary>
        public RecordsetFields(Recordset recordset)
        {
            this.recordset = recordset;
        }

        /// <summary>
        /// The number of fields.
        /// </summary>
        public int Count
        {
            get
            {
                return this.recordset.Rows.Names.Count;
            }
        }

        /// <summary>
        /// The field at a zero-based ordinal or with a name (the first of that name, in any case).
        /// </summary>
        public Field this[object Index]
        {
            get
            {
                Rowset rows = this.recordset.Rows;
                int ordinal = -1;
                if (Index is string name)
                {
                    ordinal = rows.Names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
                }
                else if (Index is int || Index is short || Index is long || Index is byte)
                {
                    ordinal = Convert.ToInt32(Index);
                }

                if (ordinal < 0 || ordinal >= rows.Names.Count)
                {
                    throw new IndexOutOfRangeException("Item cannot be found in the collection corresponding to the requested name or ordinal.");
                }

                return new RecordsetField(this.recordset, ordinal);
            }
        }
    }
}
