/*
 * Runs the process as a Windows service that hosts one CCT_Importador.
 */
using System.ServiceProcess;

namespace CCT_Importador
{
    static class Program
    {
        static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new CCT_Importador() });
        }
    }
}
