/*
 * Typed table for error-log rows. A caller adds one row with AddLOGERRORow and then hands it to
 * Utilitarios.Gravar, which inserts every column except the key.
 */
using System;
using System.Data;

namespace CCT_Importador.Classes.LogErro
{
    /// <summary>
    /// Typed table of LOGERRO. IDLOGERRO is the primary key, numbered by the database.
    /// </summary>
    public class DsLOGERRO : DataSet
    {
        public class LOGERRODataTable : DataTable
        {
            public LOGERRODataTable() : base("LOGERRO")
            {
                // Columns.Add returns the new column, so the key is set in the same statement.
                // Being the key makes IDLOGERRO unique and non-null within this table.
                PrimaryKey = new[] { Columns.Add("IDLOGERRO", typeof(decimal)) };
                Columns.Add("DATAHORA", typeof(DateTime));
                Columns.Add("IDEMPRESA", typeof(decimal));
                Columns.Add("IDUSUARIO", typeof(decimal));
                Columns.Add("SIGLAMODULO", typeof(string));
                Columns.Add("IDFUNCIONALIDADE", typeof(decimal));
                Columns.Add("ESTACAOTRABALHO", typeof(string));
                Columns.Add("URL", typeof(string));
                Columns.Add("METODO", typeof(string));
                Columns.Add("LOGERRO", typeof(string));
                Columns.Add("DETALHE", typeof(string));
            }

            /// <summary>
            /// Returns an untyped DataRow; columns are read by name.
            /// </summary>
            public DataRow this[int index] { get { return Rows[index]; } }

            public void AddLOGERRORow(decimal IDLOGERRO, DateTime DATAHORA, decimal IDEMPRESA, decimal IDUSUARIO, string SIGLAMODULO, decimal IDFUNCIONALIDADE, string ESTACAOTRABALHO, string URL, string METODO, string LOGERRO, string DETALHE)
            {
                // Rows.Add assigns values by position, so the argument order must follow the
                // column order above. A second row with the same IDLOGERRO throws
                // ConstraintException.
                Rows.Add(IDLOGERRO, DATAHORA, IDEMPRESA, IDUSUARIO, SIGLAMODULO, IDFUNCIONALIDADE, ESTACAOTRABALHO, URL, METODO, LOGERRO, DETALHE);
            }
        }
    }
}
