/*
 * Typed tables for the redemption queries. RESGATE_CONSULTA and INTEGRACAO_CONSULTA put their own
 * company columns first and then the same seven columns from ResgateRow.AdicionarColunas, so code
 * written against ResgateRow handles either kind of row. RESGATE_DATAPROM holds per-category
 * totals of a day. Every table overrides GetRowType and NewRowFromBuilder so that Fill and
 * Rows.Add create its typed row.
 */
using System;
using System.Data;

namespace CCT_Importador.Classes.Resgate
{
    /// <summary>
    /// Typed tables of the ticketing queries in RESGATE. Column names are the ones the queries
    /// return; values are decimal unless said.
    /// </summary>
    public class DsRESGATE : DataSet
    {
        /// <summary>
        /// Columns and members shared by the rows of both redemption queries. The columns come after
        /// each table's company columns, in this order.
        /// </summary>
        public abstract class ResgateRow : DataRow
        {
            /// <summary>
            /// Protected because only the two subclasses below build these rows.
            /// </summary>
            protected ResgateRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Must be called after the table's own leading columns, because Rows.Add with a value
            /// list relies on column position.
            /// </summary>
            internal static void AdicionarColunas(DataTable tabela)
            {
                // DATA is the only non-decimal column of the shared tail.
                tabela.Columns.Add("DATA", typeof(DateTime));
                // Example for RESGATE_CONSULTA: CODIGOEMPRESA at position 0, DATA at 1, then
                // APP_ID through CODIGOEMPRESATERMINAL at 2 to 7, giving 8 columns.
                foreach (string coluna in new[] { "APP_ID", "VALORTARIFA", "IDTIPOMOVIMENTO", "QTYPSGTOTAL", "QTYVALTOTAL", "CODIGOEMPRESATERMINAL" })
                {
                    tabela.Columns.Add(coluna, typeof(decimal));
                }
            }

            /// <summary>
            /// DATA and APP_ID can only be read through these members; the other shared columns
            /// below also have setters.
            /// </summary>
            public DateTime DATA { get { return (DateTime)this["DATA"]; } }
            public decimal APP_ID { get { return (decimal)this["APP_ID"]; } }
            public decimal VALORTARIFA { get { return (decimal)this["VALORTARIFA"]; } set { this["VALORTARIFA"] = value; } }
            public decimal IDTIPOMOVIMENTO { get { return (decimal)this["IDTIPOMOVIMENTO"]; } set { this["IDTIPOMOVIMENTO"] = value; } }
            public decimal QTYPSGTOTAL { get { return (decimal)this["QTYPSGTOTAL"]; } set { this["QTYPSGTOTAL"] = value; } }
            public decimal QTYVALTOTAL { get { return (decimal)this["QTYVALTOTAL"]; } set { this["QTYVALTOTAL"] = value; } }
            /// <summary>
            /// The getter throws InvalidCastException on DBNull, so check
            /// IsCODIGOEMPRESATERMINALNull first.
            /// </summary>
            public decimal CODIGOEMPRESATERMINAL { get { return (decimal)this["CODIGOEMPRESATERMINAL"]; } set { this["CODIGOEMPRESATERMINAL"] = value; } }

            public bool IsCODIGOEMPRESATERMINALNull() { return IsNull("CODIGOEMPRESATERMINAL"); }
        }

        /// <summary>
        /// Rows of the normal redemption query, led by the company code.
        /// </summary>
        public class RESGATE_CONSULTADataTable : DataTable
        {
            public RESGATE_CONSULTADataTable() : base("RESGATE_CONSULTA")
            {
                Columns.Add("CODIGOEMPRESA", typeof(decimal));
                ResgateRow.AdicionarColunas(this);
            }

            /// <summary>
            /// The eight arguments fill the eight columns in order: CODIGOEMPRESA first, then the
            /// shared tail.
            /// </summary>
            public RESGATE_CONSULTARow AddRESGATE_CONSULTARow(decimal CODIGOEMPRESA, DateTime DATA, decimal APP_ID, decimal VALORTARIFA, decimal IDTIPOMOVIMENTO, decimal QTYPSGTOTAL, decimal QTYVALTOTAL, decimal CODIGOEMPRESATERMINAL)
            {
                // Rows.Add builds the row through NewRowFromBuilder, so the returned DataRow is
                // already a RESGATE_CONSULTARow and the cast succeeds.
                return (RESGATE_CONSULTARow)Rows.Add(CODIGOEMPRESA, DATA, APP_ID, VALORTARIFA, IDTIPOMOVIMENTO, QTYPSGTOTAL, QTYVALTOTAL, CODIGOEMPRESATERMINAL);
            }

            protected override Type GetRowType() { return typeof(RESGATE_CONSULTARow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new RESGATE_CONSULTARow(builder); }
        }

        public class RESGATE_CONSULTARow : ResgateRow
        {
            internal RESGATE_CONSULTARow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Writable, so a row's company code can be changed after it is loaded.
            /// </summary>
            public decimal CODIGOEMPRESA { get { return (decimal)this["CODIGOEMPRESA"]; } set { this["CODIGOEMPRESA"] = value; } }
        }

        /// <summary>
        /// Rows of the integration query. There is no typed add method, so rows come from Fill or
        /// NewRow.
        /// </summary>
        public class INTEGRACAO_CONSULTADataTable : DataTable
        {
            public INTEGRACAO_CONSULTADataTable() : base("INTEGRACAO_CONSULTA")
            {
                // Origin and destination company come first, giving 9 columns in all.
                Columns.Add("COD_EMP_ORIGEM", typeof(decimal));
                Columns.Add("COD_EMP_DESTINO", typeof(decimal));
                ResgateRow.AdicionarColunas(this);
            }

            protected override Type GetRowType() { return typeof(INTEGRACAO_CONSULTARow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new INTEGRACAO_CONSULTARow(builder); }
        }

        public class INTEGRACAO_CONSULTARow : ResgateRow
        {
            internal INTEGRACAO_CONSULTARow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Only the origin code has a setter; the destination is read-only through this class.
            /// </summary>
            public decimal COD_EMP_ORIGEM { get { return (decimal)this["COD_EMP_ORIGEM"]; } set { this["COD_EMP_ORIGEM"] = value; } }
            public decimal COD_EMP_DESTINO { get { return (decimal)this["COD_EMP_DESTINO"]; } }
        }

        /// <summary>
        /// Session totals of one company and day: for each category x, its fare (VALTARIFA_x),
        /// quantity (QTD_x) and value (VAL_x).
        /// </summary>
        public class RESGATE_DATAPROMDataTable : DataTable
        {
            /// <summary>
            /// 2 key columns plus 8 categories times 3 columns, 26 in all.
            /// </summary>
            public RESGATE_DATAPROMDataTable() : base("RESGATE_DATAPROM")
            {
                Columns.Add("CODIGOEMPRESA", typeof(decimal));
                Columns.Add("DATA", typeof(DateTime));
                // Each category name yields three columns; for example "VT" gives VALTARIFA_VT,
                // QTD_VT and VAL_VT.
                foreach (string categoria in new[] { "PAGANTE", "COMUM", "VT", "ESCOLAR", "ISENTO", "INTEGRACAO", "OUTROS", "GIROSLIB" })
                {
                    Columns.Add("VALTARIFA_" + categoria, typeof(decimal));
                    Columns.Add("QTD_" + categoria, typeof(decimal));
                    Columns.Add("VAL_" + categoria, typeof(decimal));
                }
            }

            protected override Type GetRowType() { return typeof(RESGATE_DATAPROMRow); }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new RESGATE_DATAPROMRow(builder); }
        }

        /// <summary>
        /// The getters are read-only and cast directly, so a DBNull in any category column throws
        /// InvalidCastException when read.
        /// </summary>
        public class RESGATE_DATAPROMRow : DataRow
        {
            internal RESGATE_DATAPROMRow(DataRowBuilder builder) : base(builder) { }

            /// <summary>
            /// Company and day identify whose totals the row holds.
            /// </summary>
            public decimal CODIGOEMPRESA { get { return (decimal)this["CODIGOEMPRESA"]; } }
            public DateTime DATA { get { return (DateTime)this["DATA"]; } }
            public decimal VALTARIFA_PAGANTE { get { return (decimal)this["VALTARIFA_PAGANTE"]; } }
            public decimal QTD_PAGANTE { get { return (decimal)this["QTD_PAGANTE"]; } }
            public decimal VAL_PAGANTE { get { return (decimal)this["VAL_PAGANTE"]; } }
            public decimal VALTARIFA_COMUM { get { return (decimal)this["VALTARIFA_COMUM"]; } }
            public decimal QTD_COMUM { get { return (decimal)this["QTD_COMUM"]; } }
            public decimal VAL_COMUM { get { return (decimal)this["VAL_COMUM"]; } }
            public decimal VALTARIFA_VT { get { return (decimal)this["VALTARIFA_VT"]; } }
            public decimal QTD_VT { get { return (decimal)this["QTD_VT"]; } }
            public decimal VAL_VT { get { return (decimal)this["VAL_VT"]; } }
            public decimal VALTARIFA_ESCOLAR { get { return (decimal)this["VALTARIFA_ESCOLAR"]; } }
            public decimal QTD_ESCOLAR { get { return (decimal)this["QTD_ESCOLAR"]; } }
            public decimal VAL_ESCOLAR { get { return (decimal)this["VAL_ESCOLAR"]; } }
            public decimal VALTARIFA_ISENTO { get { return (decimal)this["VALTARIFA_ISENTO"]; } }
            public decimal QTD_ISENTO { get { return (decimal)this["QTD_ISENTO"]; } }
            public decimal VAL_ISENTO { get { return (decimal)this["VAL_ISENTO"]; } }
            public decimal VALTARIFA_INTEGRACAO { get { return (decimal)this["VALTARIFA_INTEGRACAO"]; } }
            public decimal QTD_INTEGRACAO { get { return (decimal)this["QTD_INTEGRACAO"]; } }
            public decimal VAL_INTEGRACAO { get { return (decimal)this["VAL_INTEGRACAO"]; } }
            public decimal VALTARIFA_OUTROS { get { return (decimal)this["VALTARIFA_OUTROS"]; } }
            public decimal QTD_OUTROS { get { return (decimal)this["QTD_OUTROS"]; } }
            public decimal VAL_OUTROS { get { return (decimal)this["VAL_OUTROS"]; } }
            public decimal VALTARIFA_GIROSLIB { get { return (decimal)this["VALTARIFA_GIROSLIB"]; } }
            public decimal QTD_GIROSLIB { get { return (decimal)this["QTD_GIROSLIB"]; } }
            public decimal VAL_GIROSLIB { get { return (decimal)this["VAL_GIROSLIB"]; } }
        }
    }
}
