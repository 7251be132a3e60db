/*
 * Looks up card applications. The method turns its string arguments into typed conditions with
 * READ.CamposPesq2, then READ.Pesquisar runs the SELECT on the cnxVTMANAGER connection and fills a
 * DsCCTAPLICACAO table.
 */
using System;
using System.Configuration;
using Utils.Classes;

namespace CCT.Classes.CctAplicacao
{
    public class CCTAPLICACAO
    {
        /// <summary>
        /// Card applications of the voucher database. Each argument that is not null filters its
        /// column; IDINTEGRACAO is the application's id in the ticketing database.
        /// </summary>
        public DsCCTAPLICACAO.CCTAPLICACAODataTable GetCCTAplicacao(string idAplicacao, string descricao, string integracaoCartao, string idIntegracao, string sigla, string ativo)
        {
            try
            {
                DsCCTAPLICACAO.CCTAPLICACAODataTable tabela = new DsCCTAPLICACAO.CCTAPLICACAODataTable();
                READ.CamposPesq2 campos = new READ.CamposPesq2(READ.CamposPesq2.SentencaBancoEnum.Oracle);
                // Convert.ChangeType parses these strings as int, so a value like "12a" throws
                // FormatException before any query runs.
                campos.Adicionar("IDAPLICACAO", "=", idAplicacao, typeof(int));
                campos.Adicionar("DESCRICAO", "=", descricao, typeof(string));
                campos.Adicionar("INTEGRACAOCARTAO", "=", integracaoCartao, typeof(int));
                campos.Adicionar("IDINTEGRACAO", "=", idIntegracao, typeof(string));
                campos.Adicionar("SIGLA", "=", sigla, typeof(string));
                campos.Adicionar("ATIVO", "=", ativo, typeof(int));

                // Only IDAPLICACAO and IDINTEGRACAO are selected, which are the two columns the
                // typed table defines, and rows come back ordered by IDAPLICACAO.
                READ.Pesquisar(tabela, "CCTAPLICACAO", campos, "IDAPLICACAO, IDINTEGRACAO", "IDAPLICACAO", null, ConfigurationManager.ConnectionStrings["cnxVTMANAGER"].ConnectionString);
                return tabela;
            }
            catch (Exception ex)
            {
                // Only the message is passed on; the original exception type and stack trace are
                // dropped.
                throw new Exception(ex.Message);
            }
        }
    }
}
