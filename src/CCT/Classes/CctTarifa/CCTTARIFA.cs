using System;
using Utils.Classes;

namespace CCT.Classes.CctTarifa
{
    public class CCTTARIFA
    {
        /// <summary>
        /// Fares of an application, given by its id in the ticketing database, whose first value
        /// (VALOR1) is valor1 and that are in force on data, the newest first: row 0 is the one
        /// that applies. Each other argument that is not null filters its column.
        /// </summary>
        public DsCCTTARIFA.CCTTARIFADataTable GetCCTTarifa(string idTarifa, string idAplicacao, string idIntegracaoAplicacao, string valor1, DateTime data, string ativo, string connectionString)
        {
            try
            {
                DsCCTTARIFA.CCTTARIFADataTable tabela = new DsCCTTARIFA.CCTTARIFADataTable();
                READ.CamposPesq2 campos = new READ.CamposPesq2(READ.CamposPesq2.SentencaBancoEnum.Oracle);
                campos.Adicionar("T.IDTARIFA", "=", idTarifa, typeof(int));
                campos.Adicionar("T.IDAPLICACAO", "=", idAplicacao, typeof(int));
                campos.Adicionar("A.IDINTEGRACAO", "=", idIntegracaoAplicacao, typeof(string));
                campos.Adicionar("T.VALOR1", "=", valor1, typeof(decimal));
                campos.Adicionar("T.DATAINICIO", "<=", data, typeof(DateTime));
                campos.Adicionar("T.ATIVO", "=", ativo, typeof(int));

                READ.Pesquisar(tabela, "CCTTARIFA T INNER JOIN CCTAPLICACAO A ON A.IDAPLICACAO = T.IDAPLICACAO", campos, "T.VALOR2", "T.DATAINICIO DESC", null, connectionString);
                return tabela;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
