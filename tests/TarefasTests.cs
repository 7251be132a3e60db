/*
 * Runs the service's jobs end to end against real databases. Each service test lays its rows with
 * Servico.Preparar, starts the built exe, waits for one full tick with AguardarCiclos and stops it
 * with SIGTERM through Parar. Only then does it check the movements, the LOGERRO rows, the event
 * log and the timestamps saved in the config. All tests share both databases, which Preparar
 * truncates, so they depend on the assembly-wide disabled parallelization. The last test calls the
 * RESGATE query directly, with no service running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CCT_Importador.Classes.Resgate;
using Xunit;

namespace CCT_Importador.Tests
{
    /// <summary>One test a job of the service, through the built exe as mono-service starts it.</summary>
    public class TarefasTests
    {
        [Fact]
        public void InicioEImportacaoNormal()
        {
            // One boarding on company 10's trip: application 5, fare 4.50, 10 passengers worth
            // 45.00. It should become one movement for voucher company 1 and application 1.
            Servico.Preparar(Servico.Embarques("10, 5, 4.50, 10, 45.00"));
            // One second back, so that a timestamp saved without fractions of a second still falls
            // inside the range checked after the stop.
            DateTime inicio = DateTime.Now.AddSeconds(-1);
            using (Servico servico = new Servico())
            {
                servico.AguardarCiclos(1);
                servico.Parar();

                Assert.Contains("O serviço VTManager.CCT.Importador foi iniciado.", servico.EventLog);
                // For a normal boarding, the terminal company, the destination company and the
                // social fare stay empty.
                Assert.Equal(new[] { "1;1;1;10;45;4.5;1;;;" }, Servico.Movimentos());
                Assert.Equal(Servico.Ontem, Convert.ToDateTime(Servico.Consultar(Servico.Vtmanager, "SELECT DATA FROM CCTMOVIMENTORESGATE").Rows[0][0]));
                // The success row of the normal import carries company 1 and user 1.
                Assert.Equal("1 1", Servico.Consultar(Servico.Vtmanager, "SELECT IDEMPRESA || ' ' || IDUSUARIO FROM LOGERRO WHERE METODO = 'Final da Importação' AND LOGERRO LIKE 'Importação de Resgaste Realizada com Sucesso as %'").Rows[0][0]);
                Assert.InRange(Convert.ToDateTime(servico.Ajuste("dataHoraUltimaImportacaoResgateNormal")), inicio, DateTime.Now);
            }
        }

        [Fact]
        public void ImportacaoIntegracaoIntermunicipal()
        {
            // Card 1 boards on company 10's trip (voucher company 1) at 4.50 and transfers to
            // company 20's trip (voucher company 2).
            Servico.Preparar(Servico.Integracao(1, 10, 20, 5, "4.50"));
            DateTime inicio = DateTime.Now.AddSeconds(-1);
            using (Servico servico = new Servico())
            {
                servico.AguardarCiclos(1);
                servico.Parar();

                // 4,50 from company 1 to company 2; social fare 1 / 2 x 0,80 = 0,40; debit 4,10.
                Assert.Equal(new[] { "1;5;1;1;4.1;4.5;1;;2;0.4" }, Servico.Movimentos());
                Assert.NotEmpty(Servico.Log("Final da Importação Integração InterMunicipal"));
                Assert.InRange(Convert.ToDateTime(servico.Ajuste("dataHoraUltimaImportacaoResgateIntegracao")), inicio, DateTime.Now);
            }
        }

        [Fact]
        public void ParadaEnviaEmail()
        {
            Servico.Preparar("");
            StringBuilder recebido = new StringBuilder();
            // A local aiosmtpd server, whose default handler prints each received message to
            // stdout between marker lines, the closing one containing END MESSAGE.
            Process smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:587") { UseShellExecute = false, RedirectStandardOutput = true });
            // The handler runs off the test thread, so appends to the shared builder are
            // serialized.
            smtp.OutputDataReceived += (s, e) => { lock (recebido) { recebido.AppendLine(e.Data); } };
            smtp.BeginOutputReadLine();
            try
            {
                // Polls for up to 100 × 100 ms until the port accepts connections, so that the
                // service never mails before the server listens.
                for (int i = 0; !Conecta(); i++)
                {
                    Assert.True(i < 100, "servidor SMTP não iniciou");
                    Thread.Sleep(100);
                }
                using (Servico servico = new Servico())
                {
                    servico.AguardarCiclos(1);
                    // The stop notice and the e-mail notice are only checked after Parar, because
                    // they are written when the service is stopped.
                    servico.Parar();
                    Assert.Contains("O serviço VTManager.CCT.Importador foi parado.", servico.EventLog);
                    Assert.Contains("O serviço VTManager.CCT.Importador enviou o Email para os destinatários.", servico.EventLog);
                }
                for (int i = 0; !recebido.ToString().Contains("END MESSAGE"); i++)
                {
                    Assert.True(i < 100, "nenhuma mensagem chegou ao servidor SMTP");
                    Thread.Sleep(100);
                }
            }
            finally
            {
                smtp.Kill();
            }

            string mensagem = recebido.ToString();
            Assert.Contains("Subject: Aviso CCT", mensagem);
            Assert.Contains("To: suporte@localhost", mensagem);
            // The body follows the X-Peer header that the server prints. It runs from the first
            // line break after that header to the first "-----" of the closing marker, and it is
            // base64 of UTF-8 text.
            string corpo = mensagem.Substring(mensagem.IndexOf("X-Peer"));
            corpo = corpo.Substring(corpo.IndexOf('\n'), corpo.IndexOf("-----") - corpo.IndexOf('\n'));
            Assert.Contains("<strong>Erro Original: </strong>O serviço VTManager.CCT.Importador foi parado.", Encoding.UTF8.GetString(Convert.FromBase64String(corpo.Trim())));
        }

        /// <summary>
        /// A successful TCP connect means the server listens; a refused connect throws
        /// SocketException and yields false.
        /// </summary>
        static bool Conecta()
        {
            try
            {
                new TcpClient("127.0.0.1", 587).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void ResgateDataPromOitoLinhasPorEmpresaEDia()
        {
            // Builds "1, 10, 2, 20, …, 8, 80", the eight category pairs shared by every session
            // detail row.
            string detalhe = string.Join(", ", Enumerable.Range(1, 8).Select(i => i + ", " + (10 * i)));
            Servico.Preparar("INSERT INTO SBE_MANAUS_JAVA.VEICULO VALUES (1, 10), (2, 20);" +
                "INSERT INTO SBE_MANAUS_JAVA.SESSAOPASSAGEM VALUES (1, 1, '" + Servico.Ontem.ToString("yyyy-MM-dd") + " 10:00'), (2, 1, '" + Servico.Ontem.ToString("yyyy-MM-dd") + " 15:30'), (3, 2, '" + Servico.Ontem.ToString("yyyy-MM-dd") + " 10:00');" +
                "INSERT INTO SBE_MANAUS_JAVA.SESSAOPASSAGEMDETALHE VALUES (1, " + detalhe + "), (2, " + detalhe + "), (3, " + detalhe + ");");

            // Vehicle 2 belongs to company 20, so session 3 is left out. For category 3, the two
            // company-10 sessions sum to 6 passengers worth 60.
            DsRESGATE.RESGATE_CONSULTADataTable tabela = new RESGATE().GetResgate_DataProm("10", 1, Servico.Ontem.AddHours(1), Servico.Ontem.AddHours(23).AddMinutes(59), Servico.Bilhetagem);

            // Two sessions of company 10's vehicle (the afternoon one is before the 23:59 bound),
            // each with i passengers worth 10 x i in category i.
            Assert.Equal(Enumerable.Range(1, 8).Select(i => "10 " + Servico.Ontem.ToShortDateString() + " " + i + " 0 1 " + (2 * i) + " " + (20 * i) + " 0"),
                tabela.Select().Select(r => string.Join(" ", r["CODIGOEMPRESA"], ((DateTime)r["DATA"]).ToShortDateString(), r["APP_ID"], r["VALORTARIFA"], r["IDTIPOMOVIMENTO"], r["QTYPSGTOTAL"], Convert.ToDecimal(r["QTYVALTOTAL"]).ToString("0"), r["CODIGOEMPRESATERMINAL"])));
        }
    }
}
