using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Web.UI;

namespace Utils.Classes
{
    public class Utilitarios
    {
        /// <summary>
        /// Saves one typed row into the table named by its DataTable, one parameter a column. The
        /// primary-key columns are left out so that the database numbers them. The page is the
        /// one that asked for the save; the service passes none.
        /// </summary>
        public static void Gravar(Page pagina, DataRow linha, AcoesPagina acao, string connectionString)
        {
            try
            {
                if (acao == AcoesPagina.Adicionar)
                {
                    DataColumn[] colunas = linha.Table.Columns.Cast<DataColumn>().Where(c => !linha.Table.PrimaryKey.Contains(c)).ToArray();
                    string sql = "INSERT INTO " + linha.Table.TableName + " (" + string.Join(", ", colunas.Select(c => c.ColumnName)) + ") VALUES (" + string.Join(", ", colunas.Select(c => "?")) + ")";

                    using (OleDbConnection cnn = new OleDbConnection(connectionString))
                    using (OleDbCommand cmd = new OleDbCommand(sql, cnn))
                    {
                        foreach (DataColumn coluna in colunas)
                        {
                            cmd.Parameters.AddWithValue("?", linha[coluna]);
                        }

                        cnn.Open();
                        cmd.ExecuteNonQuery();
                        cnn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
