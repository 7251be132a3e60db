/*
 * Typed table for company lookups. Its columns match the SELECT list in CCTEMPRESA, and the
 * overrides make Fill create CCTEMPRESARow instances.
 */
using System;
using System.Data;

namespace CCT.Classes.CctEmpresa
{
    public class DsCCTEMPRESA : DataSet
    {
        public class CCTEMPRESADataTable : DataTable
        {
            public CCTEMPRESADataTable() : base("CCTEMPRESA")
            {
                // IDEMPRESA is decimal, so callers that need an int must convert it.
                Columns.Add("IDEMPRESA", typeof(decimal));
                Columns.Add("IDINTEGRACAO", typeof(string));
            }

            protected override Type GetRowType() { return typeof(CCTEMPRESARow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CCTEMPRESARow(builder); }
        }

        public class CCTEMPRESARow : DataRow
        {
            internal CCTEMPRESARow(DataRowBuilder builder) : base(builder) { }

            public decimal IDEMPRESA { get { return (decimal)this["IDEMPRESA"]; } }
            /// <summary>
            /// These casts throw InvalidCastException when the cell holds DBNull.
            /// </summary>
            public string IDINTEGRACAO { get { return (string)this["IDINTEGRACAO"]; } }
        }
    }
}
