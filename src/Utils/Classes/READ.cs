using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace Utils.Classes
{
    public class READ
    {
        /// <summary>
        /// The search conditions of a query. Each condition is written as "column comparison ?" and
        /// its value is bound as a parameter, never pasted into the SQL.
        /// </summary>
        public class CamposPesq2
        {
            public enum SentencaBancoEnum
            {
                Oracle,
            }

            public readonly SentencaBancoEnum SentencaBanco;
            internal readonly List<KeyValuePair<string, object>> Condicoes = new List<KeyValuePair<string, object>>();

            public CamposPesq2(SentencaBancoEnum sentencaBanco)
            {
                SentencaBanco = sentencaBanco;
            }

            /// <summary>
            /// Adds "campo comparacao ?" with the value converted to the column's type by the current
            /// culture ("4,5" is 4.5 in pt-BR). A null value adds no condition.
            /// </summary>
            public void Adicionar(string campo, string comparacao, object valor, Type tipo)
            {
                if (valor != null)
                {
                    Condicoes.Add(new KeyValuePair<string, object>(campo + " " + comparacao + " ?", Convert.ChangeType(valor, tipo)));
                }
            }
        }

        /// <summary>
        /// Runs SELECT colunas FROM tabelas [WHERE conditions] [GROUP BY agrupamento] [ORDER BY ordem]
        /// and fills the typed table, which keeps its own columns.
        /// </summary>
        public static void Pesquisar(DataTable tabela, string tabelas, CamposPesq2 campos, string colunas, string ordem, string agrupamento, string connectionString)
        {
            try
            {
                string sql = "SELECT " + colunas + " FROM " + tabelas;

                if (campos != null && campos.Condicoes.Count > 0)
                {
                    sql += " WHERE " + string.Join(" AND ", campos.Condicoes.Select(c => c.Key));
                }
                if (!string.IsNullOrEmpty(agrupamento))
                {
                    sql += " GROUP BY " + agrupamento;
                }
                if (!string.IsNullOrEmpty(ordem))
                {
                    sql += " ORDER BY " + ordem;
                }

                using (OleDbConnection cnn = new OleDbConnection(connectionString))
                using (OleDbCommand cmd = new OleDbCommand(sql, cnn))
                {
                    if (campos != null)
                    {
                        foreach (KeyValuePair<string, object> condicao in campos.Condicoes)
                        {
                            cmd.Parameters.AddWithValue("?", condicao.Value);
                        }
                    }

                    using (OleDbDataAdapter adp = new OleDbDataAdapter(cmd))
                    {
                        adp.Fill(tabela);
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
