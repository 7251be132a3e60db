/*
 * Records one error entry by adding a single row to a new typed data table and passing that row to
 * Utilitarios.Gravar with the add action and the caller's connection string.
 */
using System;
using System.Web;
using Utils.Classes; 
using CCT_Importador.Classes;


namespace CCT_Importador.Classes.LogErro
{
    public  class LOGERRO
    {
        public void Inserir(DateTime dataHora, decimal idEmpresa, decimal idUsuario, string siglaModulo, decimal idFuncionalidade, string estacaoTrabalho, string url, string metodo, string logErro, string detalhe, string cnxStr)
        {

            try
            {

                 DsLOGERRO.LOGERRODataTable tabela = new DsLOGERRO.LOGERRODataTable();
                 // The table starts empty, so this row is the only one and is read back as
                 // tabela[0].
                 tabela.AddLOGERRORow(0, dataHora, idEmpresa, idUsuario, siglaModulo, idFuncionalidade, estacaoTrabalho, url, metodo, logErro, detalhe);
                 Utilitarios.Gravar(null, tabela[0], Utils.Classes.AcoesPagina.Adicionar, cnxStr);

            }
            catch (Exception ex)
            {
                // Only the message is carried over; the original exception type and stack trace
                // are not kept.
                throw new Exception(ex.Message);
            }
        }
    }
}
