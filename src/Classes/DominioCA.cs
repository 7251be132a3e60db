/*
 * Declares integer-backed code sets: Dominios names each domain, and DomFuncionalidadeModuloIM
 * lists that domain's functionality codes with values fixed from 1.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace CCT_Importador.Classes
{
    static public class DominioCA
    {
        public enum Dominios
        {
            DomFuncionalidadeModuloIM,
        }

        public enum DomFuncionalidadeModuloIM
        {
            Importar_Resgate = 1,
            Importar_Integracao = 2,
        }
    }
}
