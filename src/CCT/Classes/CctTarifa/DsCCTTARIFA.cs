/*
 * Typed table for fare lookups that holds only VALOR2, the column CCTTARIFA selects. Callers read
 * tabela[0].VALOR2 to get the newest fare that matches.
 */
using System;
using System.Data;

namespace CCT.Classes.CctTarifa
{
    public class DsCCTTARIFA : DataSet
    {
        public class CCTTARIFADataTable : DataTable
        {
            public CCTTARIFADataTable() : base("CCTTARIFA")
            {
                Columns.Add("VALOR2", typeof(decimal));
            }

            /// <summary>
            /// The cast works because NewRowFromBuilder creates CCTTARIFARow. Index 0 on an empty
            /// result throws IndexOutOfRangeException, so check Rows.Count first.
            /// </summary>
            public CCTTARIFARow this[int index] { get { return (CCTTARIFARow)Rows[index]; } }

            protected override Type GetRowType() { return typeof(CCTTARIFARow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CCTTARIFARow(builder); }
        }

        public class CCTTARIFARow : DataRow
        {
            internal CCTTARIFARow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Throws InvalidCastException if VALOR2 is DBNull.
            /// </summary>
            public decimal VALOR2 { get { return (decimal)this["VALOR2"]; } }
        }
    }
}
