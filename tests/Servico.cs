using System;
using System.Data;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CCT_Importador.Tests
{
    /// <summary>
    /// The built exe under mono-service, in a copy of its folder whose config the test writes
    /// (the service reads the config of the entry exe), against the databases of setup.sh.
    /// </summary>
    public sealed class Servico : IDisposable
    {
        static readonly string pastaExe = Path.GetDirectoryName(typeof(Classes.Resgate.RESGATE).Assembly.Location);
        static readonly XDocument modelo = XDocument.Load(Path.Combine(pastaExe, "CCT_Importador.exe.config"));
        public static readonly string Bilhetagem = Conexao("cnxBilhetagem"), Vtmanager = Conexao("cnxVTMANAGER");
        public static readonly DateTime Ontem = DateTime.Today.AddDays(-1);

        public readonly string Pasta = Path.Combine(Path.GetTempPath(), "cct-" + Guid.NewGuid().ToString("N"));
        readonly Process processo;

        /// <summary>
        /// Starts the service; each setting is "key=value" and overrides the shipped config. Both
        /// timestamps start at 01/01/2024, whatever an earlier run of the built exe saved.
        /// </summary>
        public Servico(params string[] ajustes)
        {
            Directory.CreateDirectory(Pasta);
            File.Copy(Path.Combine(pastaExe, "CCT_Importador.exe"), Path.Combine(Pasta, "CCT_Importador.exe"));
            XDocument config = new XDocument(modelo);
            foreach (string ajuste in new[] { "intervaloExecucao=1000", "assuntoErro=Aviso CCT", "dataHoraUltimaImportacaoResgateNormal=01/01/2024 00:00:00", "dataHoraUltimaImportacaoResgateIntegracao=01/01/2024 00:00:00" }.Concat(ajustes))
            {
                config.Descendants("add").Single(a => (string)a.Attribute("key") == ajuste.Split('=')[0]).SetAttributeValue("value", ajuste.Substring(ajuste.IndexOf('=') + 1));
            }
            config.Save(Path.Combine(Pasta, "CCT_Importador.exe.config"));

            ProcessStartInfo inicio = new ProcessStartInfo("mono-service", "--debug -l:" + Pasta + "/lock CCT_Importador.exe") { WorkingDirectory = Pasta, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            inicio.EnvironmentVariables["LANG"] = "pt_BR.UTF-8";
            inicio.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Pasta + "/eventlog";
            processo = Process.Start(inicio);
            processo.BeginOutputReadLine();
            processo.BeginErrorReadLine();
        }

        static string Conexao(string nome)
        {
            return (string)modelo.Descendants("add").Single(a => (string)a.Attribute("name") == nome).Attribute("connectionString");
        }

        public string Ajuste(string chave)
        {
            return (string)XDocument.Load(Path.Combine(Pasta, "CCT_Importador.exe.config")).Descendants("add").Single(a => (string)a.Attribute("key") == chave).Attribute("value");
        }

        public string EventLog
        {
            get { return string.Join("\n", Directory.GetFiles(Pasta + "/eventlog/Application", "*.log").Select(File.ReadAllText)); }
        }

        /// <summary>
        /// Waits until the intercity import, the last step of a tick, has ended (success or failure)
        /// this many times in all.
        /// </summary>
        public void AguardarCiclos(int ciclos)
        {
            for (int espera = 0; Ciclos() < ciclos; espera++)
            {
                Assert.True(espera < 300 && !processo.HasExited, "o serviço não completou " + ciclos + " ciclo(s)");
                Thread.Sleep(100);
            }
        }

        public static int Ciclos()
        {
            return Convert.ToInt32(Consultar(Vtmanager, "SELECT COUNT(*) FROM LOGERRO WHERE METODO IN ('Final da Importação Integração InterMunicipal', 'OnElapsedTime [Importar Resgate Integração InterMunicipal]')").Rows[0][0]);
        }

        /// <summary>SIGTERM, as a host stops the service: OnStop runs.</summary>
        public void Parar()
        {
            Process.Start("kill", "-TERM " + processo.Id).WaitForExit();
            Assert.True(processo.WaitForExit(30000), "o serviço não parou");
        }

        public void Dispose()
        {
            if (!processo.HasExited)
            {
                processo.Kill();
            }
            Directory.Delete(Pasta, true);
        }

        public static void Executar(string conexao, string sql)
        {
            using (OdbcConnection cnn = new OdbcConnection(conexao))
            {
                cnn.Open();
                new OdbcCommand(sql, cnn).ExecuteNonQuery();
            }
        }

        public static DataTable Consultar(string conexao, string sql)
        {
            DataTable tabela = new DataTable();
            new OdbcDataAdapter(sql, conexao).Fill(tabela);
            return tabela;
        }

        /// <summary>
        /// Each movement as "company;type;application;quantity;value;fare;location;terminal
        /// company;destination company;social-fare value", in the order written.
        /// </summary>
        public static string[] Movimentos()
        {
            return Consultar(Vtmanager, "SELECT format('%s;%s;%s;%s;%s;%s;%s;%s;%s;%s', IDEMPRESA, IDTIPOMOVIMENTO, IDAPLICACAO, trim_scale(QUANTIDADE), trim_scale(VALOR), trim_scale(VALORTARIFA), LOCALRESGATE, IDEMPRESATERMINAL, IDEMPRESADESTINO, trim_scale(VALORTARIFASOCIAL)) FROM CCTMOVIMENTORESGATE ORDER BY IDMOVIMENTORESGATE")
                .Select().Select(r => (string)r[0]).ToArray();
        }

        /// <summary>The distinct "message / detail" of the LOGERRO rows of a method.</summary>
        public static string[] Log(string metodo)
        {
            return Consultar(Vtmanager, "SELECT LOGERRO || ' / ' || DETALHE FROM LOGERRO WHERE METODO = '" + metodo + "'").Select().Select(r => (string)r[0]).Distinct().ToArray();
        }

        /// <summary>
        /// Empties both databases and lays the registers: ticketing companies 10, 20 and 30 are
        /// voucher companies 1, 2 and 3; applications 5 (fare 4,50 has VALOR2 0,80) and 6 (student)
        /// are 1 and 2. Each company has a usage file with yesterday's service and a trip on its own
        /// line ("100", "200", "300"); ids of file, service, trip and line are the company's.
        /// </summary>
        public static void Preparar(string sqlBilhetagem)
        {
            Executar(Vtmanager, "TRUNCATE CCTMOVIMENTORESGATE, LOGERRO, CCTTARIFA, CCTAPLICACAO, CCTEMPRESA; UPDATE CCTTIPOMOVIMENTO SET ATIVO = 1;" +
                "INSERT INTO CCTEMPRESA (IDEMPRESA, IDINTEGRACAO) VALUES (1, '10'), (2, '20'), (3, '30');" +
                "INSERT INTO CCTAPLICACAO (IDAPLICACAO, IDINTEGRACAO) VALUES (1, '5'), (2, '6');" +
                "INSERT INTO CCTTARIFA VALUES (1, 1, 4.50, 0.80, '2024-01-01', 1)");
            string ontem = "'" + Ontem.ToString("yyyy-MM-dd") + " 10:00'";
            Executar(Bilhetagem, "TRUNCATE USAGEDATAFILE, USAGEDATASERVICE, USAGEDATATRIPMT, USAGEDATATRIPDT, LINEDETAILS, LINEMT, CARDUSAGEVALIDPASSENGERS, SBE_MANAUS_JAVA.VEICULO, SBE_MANAUS_JAVA.SESSAOPASSAGEM, SBE_MANAUS_JAVA.SESSAOPASSAGEMDETALHE;" +
                "INSERT INTO LINEMT VALUES (1, 1, 1);" +
                "INSERT INTO USAGEDATAFILE VALUES (10, 10), (20, 20), (30, 30);" +
                "INSERT INTO USAGEDATASERVICE VALUES (10, 10, " + ontem + ", " + ontem + "), (20, 20, " + ontem + ", " + ontem + "), (30, 30, " + ontem + ", " + ontem + ");" +
                "INSERT INTO LINEDETAILS VALUES (10, '100', 1), (20, '200', 1), (30, '300', 1);" +
                "INSERT INTO USAGEDATATRIPMT VALUES (10, 10, 10), (20, 20, 20), (30, 30, 30);" + sqlBilhetagem);
        }

        /// <summary>Boardings on a company's trip: (trip, app, fare, passengers, value).</summary>
        public static string Embarques(params string[] linhas)
        {
            return "INSERT INTO USAGEDATATRIPDT (UDTM_ID, APP_ID, FAREVALUE, TDT_QTYPSG, TDT_QTYVAL, BS_ID) VALUES " + string.Join(", ", linhas.Select(l => "(" + l + ", 1)")) + ";";
        }

        /// <summary>
        /// A card (its serial and validation ids from cartao) boards on the origin company's trip at
        /// the fare and transfers to the destination company's trip with status 3, the
        /// shipped idBoardingStatusIntegracao.
        /// </summary>
        public static string Integracao(int cartao, int origem, int destino, int app, string tarifa)
        {
            return "INSERT INTO CARDUSAGEVALIDPASSENGERS VALUES (" + (2 * cartao) + ", " + origem + ", " + origem + ", 1, 1, " + cartao + ", 1, " + app + ", 1, " + tarifa + ", 1, 1), (" +
                (2 * cartao + 1) + ", " + destino + ", " + destino + ", 1, 1, " + cartao + ", 1, " + app + ", 2, 0, 1, 3);";
        }
    }
}
