/*
 * Looks up movement types on the cnxVTMANAGER connection. Each string argument is converted by
 * READ.CamposPesq2 to its column type and added as an equality condition. READ.Pesquisar then
 * returns only the matching ids, ascending, in a DsCCTTIPOMOVIMENTO table.
 */
using System;
using System.Configuration;
using Utils.Classes;

namespace CCT.Classes.CctTipoMovimento
{
    public class CCTTIPOMOVIMENTO
    {
        /// <summary>
        /// Movement types of the voucher database. Each argument that is not null filters its
        /// column; the flags hold the numbers of the domain enums.
        /// </summary>
        public DsCCTTIPOMOVIMENTO.CCTTIPOMOVIMENTODataTable GetTipoMovimento(string idTipoMovimento, string descricao, string classificacao, string localResgate, string tipoResgate, string registroResgate, string atrazado, string ativo, string sigla, string natureza)
        {
            try
            {
                DsCCTTIPOMOVIMENTO.CCTTIPOMOVIMENTODataTable tabela = new DsCCTTIPOMOVIMENTO.CCTTIPOMOVIMENTODataTable();
                READ.CamposPesq2 campos = new READ.CamposPesq2(READ.CamposPesq2.SentencaBancoEnum.Oracle);
                campos.Adicionar("IDTIPOMOVIMENTO", "=", idTipoMovimento, typeof(int));
                campos.Adicionar("DESCRICAO", "=", descricao, typeof(string));
                // These take the enum numbers as strings, for example "2" for
                // DomCCTLocalResgate.Terminal.
                campos.Adicionar("CLASSIFICACAO", "=", classificacao, typeof(int));
                campos.Adicionar("LOCALRESGATE", "=", localResgate, typeof(int));
                campos.Adicionar("TIPORESGATE", "=", tipoResgate, typeof(int));
                campos.Adicionar("REGISTRORESGATE", "=", registroResgate, typeof(int));
                // ATRAZADO holds DomSimNao, so "1" keeps only the types flagged as late and "0"
                // keeps the others.
                campos.Adicionar("ATRAZADO", "=", atrazado, typeof(int));
                campos.Adicionar("ATIVO", "=", ativo, typeof(int));
                campos.Adicionar("SIGLA", "=", sigla, typeof(string));
                // SIGLA and NATUREZA compare as text, unlike the numeric flags above.
                campos.Adicionar("NATUREZA", "=", natureza, typeof(string));

                // A non-matching filter gives an empty table rather than an error.
                READ.Pesquisar(tabela, "CCTTIPOMOVIMENTO", campos, "IDTIPOMOVIMENTO", "IDTIPOMOVIMENTO", null, ConfigurationManager.ConnectionStrings["cnxVTMANAGER"].ConnectionString);
                return tabela;
            }
            catch (Exception ex)
            {
                // The rethrow keeps only the message of a parse or database error.
                throw new Exception(ex.Message);
            }
        }
    }
}
