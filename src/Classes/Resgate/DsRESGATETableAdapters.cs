/*
 * Wraps two stored procedures that write redemption movements. The shared base builds an ODBC call
 * escape with one placeholder for the InputOutput id and one for each value, binds the values in
 * order, runs the call, and reads the id back into the caller's ref argument. Before calling
 * Insert, the caller must set Connection, open it, and set Transaction when one is in progress.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace CCT_Importador.Classes.Resgate.DsRESGATETableAdapters
{
    /// <summary>
    /// Calls a procedure of the voucher database that writes one redemption movement. The first
    /// parameter is InputOutput: the id of the movement the procedure wrote, null when it wrote none.
    /// </summary>
    public abstract class ProcedimentoMovimentoTableAdapter
    {
        /// <summary>
        /// Must be open before Insert is called; the adapter neither opens nor closes it.
        /// </summary>
        public OleDbConnection Connection { get; set; }

        public OleDbTransaction Transaction { get; set; }

        protected int Executar(string procedimento, ref decimal? id, params object[] valores)
        {
            // Example for the normal procedure: 13 values give "{ call
            // SPMNTCCTMOVIMENTORESGATENORMAL(?" followed by 13 repetitions of ", ?" and ") }",
            // which makes 14 placeholders.
            using (OleDbCommand cmd = new OleDbCommand("{ call " + procedimento + "(?" + string.Concat(System.Linq.Enumerable.Repeat(", ?", valores.Length)) + ") }", Connection))
            {
                // OleDb requires this to be the connection's pending transaction when one exists;
                // otherwise ExecuteNonQuery throws InvalidOperationException.
                cmd.Transaction = Transaction;

                // A null id is sent as DBNull. The type is set explicitly because AddWithValue
                // cannot infer one from DBNull.
                var parametroId = cmd.Parameters.AddWithValue("?", (object)id ?? DBNull.Value);
                parametroId.DbType = DbType.Decimal;
                parametroId.Direction = ParameterDirection.InputOutput;
                foreach (object valor in valores)
                {
                    // OleDb binds "?" parameters by position, so the value order must match the
                    // procedure's parameter order.
                    cmd.Parameters.AddWithValue("?", valor ?? DBNull.Value);
                }

                int resultado = cmd.ExecuteNonQuery();
                // The id is read only after execution, when the output value has been filled in.
                id = parametroId.Value == DBNull.Value ? (decimal?)null : Convert.ToDecimal(parametroId.Value);
                return resultado;
            }
        }
    }

    /// <summary>
    /// Passes its 13 values after the id in the procedure's parameter order; do not reorder the
    /// Insert arguments without changing the procedure.
    /// </summary>
    public class SPMNTCCTMOVIMENTORESGATENORMALTableAdapter : ProcedimentoMovimentoTableAdapter
    {
        public int Insert(ref decimal? IDMOVIMENTORESGATE, decimal? IDEMPRESA, decimal? IDTIPOMOVIMENTO, decimal? IDTIPOMOVIMENTOATRAZADO, decimal? VALOR, decimal? IDUSUARIO, decimal? IDAPLICACAO, decimal? TIPORESGATE, decimal? LOCALRESGATE, decimal? REGISTRORESGATE, decimal? VALORTARIFA, decimal? QUANTIDADE, DateTime? DATA, decimal? IDEMPRESATERMINAL)
        {
            return Executar("SPMNTCCTMOVIMENTORESGATENORMAL", ref IDMOVIMENTORESGATE, IDEMPRESA, IDTIPOMOVIMENTO, IDTIPOMOVIMENTOATRAZADO, VALOR, IDUSUARIO, IDAPLICACAO, TIPORESGATE, LOCALRESGATE, REGISTRORESGATE, VALORTARIFA, QUANTIDADE, DATA, IDEMPRESATERMINAL);
        }
    }

    /// <summary>
    /// Same as the normal adapter plus IDEMPRESADESTINO and VALORTARIFASOCIAL before
    /// IDEMPRESATERMINAL, which gives 16 placeholders.
    /// </summary>
    public class SPMNTCCTMOVIMENTORESGATEINTERTableAdapter : ProcedimentoMovimentoTableAdapter
    {
        public int Insert(ref decimal? IDMOVIMENTORESGATE, decimal? IDEMPRESA, decimal? IDTIPOMOVIMENTO, decimal? IDTIPOMOVIMENTOATRAZADO, decimal? VALOR, decimal? IDUSUARIO, decimal? IDAPLICACAO, decimal? TIPORESGATE, decimal? LOCALRESGATE, decimal? REGISTRORESGATE, decimal? VALORTARIFA, decimal? QUANTIDADE, DateTime? DATA, decimal? IDEMPRESADESTINO, decimal? VALORTARIFASOCIAL, decimal? IDEMPRESATERMINAL)
        {
            return Executar("SPMNTCCTMOVIMENTORESGATEINTER", ref IDMOVIMENTORESGATE, IDEMPRESA, IDTIPOMOVIMENTO, IDTIPOMOVIMENTOATRAZADO, VALOR, IDUSUARIO, IDAPLICACAO, TIPORESGATE, LOCALRESGATE, REGISTRORESGATE, VALORTARIFA, QUANTIDADE, DATA, IDEMPRESADESTINO, VALORTARIFASOCIAL, IDEMPRESATERMINAL);
        }
    }
}
