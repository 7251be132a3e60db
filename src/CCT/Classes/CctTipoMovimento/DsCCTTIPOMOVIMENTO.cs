/*
 * Typed table for movement-type lookups that holds only the id column CCTTIPOMOVIMENTO selects.
 * The indexer returns typed rows, so tabela[0].IDTIPOMOVIMENTO reads the first match.
 */
using System;
using System.Data;

namespace CCT.Classes.CctTipoMovimento
{
    public class DsCCTTIPOMOVIMENTO : DataSet
    {
        public class CCTTIPOMOVIMENTODataTable : DataTable
        {
            public CCTTIPOMOVIMENTODataTable() : base("CCTTIPOMOVIMENTO")
            {
                Columns.Add("IDTIPOMOVIMENTO", typeof(decimal));
            }

            /// <summary>
            /// Throws IndexOutOfRangeException when the lookup found nothing.
            /// </summary>
            public CCTTIPOMOVIMENTORow this[int index] { get { return (CCTTIPOMOVIMENTORow)Rows[index]; } }

            protected override Type GetRowType() { return typeof(CCTTIPOMOVIMENTORow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CCTTIPOMOVIMENTORow(builder); }
        }

        public class CCTTIPOMOVIMENTORow : DataRow
        {
            internal CCTTIPOMOVIMENTORow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Throws InvalidCastException if the id is DBNull.
            /// </summary>
            public decimal IDTIPOMOVIMENTO { get { return (decimal)this["IDTIPOMOVIMENTO"]; } }
        }
    }
}
