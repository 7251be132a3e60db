/*
 * Looks up transport companies. Each string argument becomes a typed equality condition through
 * READ.CamposPesq2, and READ.Pesquisar then runs the SELECT on the cnxVTMANAGER connection and
 * fills a DsCCTEMPRESA table with the company id and its ticketing id.
 */
using System;
using System.Configuration;
using Utils.Classes;

namespace CCT.Classes.CctEmpresa
{
    public class CCTEMPRESA
    {
        /// <summary>
        /// Transport companies of the voucher database. Each argument that is not null filters its
        /// column; IDINTEGRACAO is the company's id in the ticketing database.
        /// </summary>
        public DsCCTEMPRESA.CCTEMPRESADataTable GetCCTEmpresa(string idEmpresa, string razaoSocial, string nomeFantasia, string cnpj, string idIntegracao, string ativo, string inscricaoEstadual, string email, string telefone)
        {
            try
            {
                DsCCTEMPRESA.CCTEMPRESADataTable tabela = new DsCCTEMPRESA.CCTEMPRESADataTable();
                READ.CamposPesq2 campos = new READ.CamposPesq2(READ.CamposPesq2.SentencaBancoEnum.Oracle);
                // IDEMPRESA and ATIVO are parsed as int by Convert.ChangeType. A non-numeric
                // string throws FormatException, which the catch below rethrows.
                campos.Adicionar("IDEMPRESA", "=", idEmpresa, typeof(int));
                campos.Adicionar("RAZAOSOCIAL", "=", razaoSocial, typeof(string));
                campos.Adicionar("NOMEFANTASIA", "=", nomeFantasia, typeof(string));
                // CNPJ, e-mail and phone are compared with = as text, so the argument must match
                // the stored form exactly, punctuation included.
                campos.Adicionar("CNPJ", "=", cnpj, typeof(string));
                campos.Adicionar("IDINTEGRACAO", "=", idIntegracao, typeof(string));
                campos.Adicionar("ATIVO", "=", ativo, typeof(int));
                campos.Adicionar("INSCRICAOESTADUAL", "=", inscricaoEstadual, typeof(string));
                campos.Adicionar("EMAIL", "=", email, typeof(string));
                campos.Adicionar("TELEFONE", "=", telefone, typeof(string));

                // If cnxVTMANAGER is absent from the configuration, the indexer returns null and
                // reading ConnectionString throws NullReferenceException inside the try.
                READ.Pesquisar(tabela, "CCTEMPRESA", campos, "IDEMPRESA, IDINTEGRACAO", "IDEMPRESA", null, ConfigurationManager.ConnectionStrings["cnxVTMANAGER"].ConnectionString);
                return tabela;
            }
            catch (Exception ex)
            {
                // Callers receive a plain Exception that carries only the message.
                throw new Exception(ex.Message);
            }
        }
    }
}
