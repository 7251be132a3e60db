/*
 * Typed table for application lookups. Its two columns match the SELECT list in CCTAPLICACAO, and
 * the two overrides make every filled row a CCTAPLICACAORow.
 */
using System;
using System.Data;

namespace CCT.Classes.CctAplicacao
{
    public class DsCCTAPLICACAO : DataSet
    {
        public class CCTAPLICACAODataTable : DataTable
        {
            public CCTAPLICACAODataTable() : base("CCTAPLICACAO")
            {
                // Fill matches result columns to these by name, so a name that differs from the
                // SELECT list leaves the typed column DBNull.
                Columns.Add("IDAPLICACAO", typeof(decimal));
                Columns.Add("IDINTEGRACAO", typeof(string));
            }

            protected override Type GetRowType() { return typeof(CCTAPLICACAORow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CCTAPLICACAORow(builder); }
        }

        public class CCTAPLICACAORow : DataRow
        {
            internal CCTAPLICACAORow(DataRowBuilder builder) : base(builder) { }

            public decimal IDAPLICACAO { get { return (decimal)this["IDAPLICACAO"]; } }
            /// <summary>
            /// Both casts throw InvalidCastException when the cell holds DBNull.
            /// </summary>
            public string IDINTEGRACAO { get { return (string)this["IDINTEGRACAO"]; } }
        }
    }
}
