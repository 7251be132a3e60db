/*
 * Runs the built importer service end to end. Each test lays registers in the ticketing and
 * voucher databases through Servico, starts the service with config overrides, waits for whole
 * import ticks, stops it, then compares the CCTMOVIMENTORESGATE rows and LOGERRO messages with
 * expected strings. The two databases are shared state that Preparar truncates, so each test
 * starts from the same registers.
 */
using System;
using System.Linq;
using CCT_Importador.Classes.Resgate;
using Xunit;

namespace CCT_Importador.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the two imports rest on, through the service as
    /// mono-service runs it. Movements are read as Servico.Movimentos() writes them.
    /// </summary>
    public class RegrasTests
    {
        /// <summary>
        /// Movements are read only after Parar has stopped the process, so no later tick can add
        /// rows while they are read. An empty sqlVtmanager adds nothing to the voucher registers.
        /// </summary>
        static string[] Importar(string sqlBilhetagem, string sqlVtmanager, params string[] ajustes)
        {
            Servico.Preparar(sqlBilhetagem);
            if (sqlVtmanager != "")
            {
                Servico.Executar(Servico.Vtmanager, sqlVtmanager);
            }
            using (Servico servico = new Servico(ajustes))
            {
                // One tick is complete once the intercity step has ended, with or without error.
                // That step is what Ciclos counts.
                servico.AguardarCiclos(1);
                servico.Parar();
                return Servico.Movimentos();
            }
        }

        /// <summary>
        /// Company 20 is voucher company 2: 10 + 5 = 15 passengers and 45,00 + 22,50 = 67,5 land on
        /// one type-1 row.
        /// </summary>
        [Fact]
        public void LinhaMapeadaCreditaEmpresaEAgrupaComAsLinhasDela()
        {
            // Line 100 of company 10 goes to company 20 and joins its own row of the same day, app and fare.
            Assert.Equal(new[] { "2;1;1;15;67.5;4.5;1;;;" },
                Importar(Servico.Embarques("10, 5, 4.50, 10, 45.00", "20, 5, 4.50, 5, 22.50"), "", "tabelaLinhaxEmpresaImportacaoResgate=100;20"));
        }

        /// <summary>
        /// Percentages apply to the ticketing totals: 200 × 60% = 120 and 900 × 60% = 540 go to
        /// company 1, and 80 and 360 go to company 2. Each row has location 2 and terminal company
        /// 3.
        /// </summary>
        [Fact]
        public void TerminalDivideOsTotaisOriginaisPorPercentual()
        {
            // 60% and 40% of 200 passengers worth 900,00, as terminal movements recording terminal company 3;
            // the split of 2020 is not in force. Two transfers from company 30 are halved the same way.
            string[] movimentos = Importar(Servico.Embarques("30, 5, 4.50, 200, 900.00") + Servico.Integracao(1, 30, 20, 5, "4.50") + Servico.Integracao(2, 30, 20, 5, "4.50"), "",
                "tabelaTerminalxEmpresaImportacaoResgate=30;10;60;01/01/2024;31/12/2030|30;20;40;01/01/2024;31/12/2030|30;20;100;01/01/2020;31/12/2020",
                "tabelaTerminalxEmpresaImportacaoResgateIntegracaoIntermunicipal=30;10;50;01/01/2024;31/12/2030|30;20;50;01/01/2024;31/12/2030");
            // Ordinal sorting makes the check independent of the order the rows were written. On
            // the transfer rows, 4.1 is 4,50 less half of VALOR2 0,80, and 0,40 is that half.
            Assert.Equal(new[] { "1;3;1;120;540;4.5;2;3;;", "1;7;1;1;4.1;4.5;2;3;2;0.4", "2;3;1;80;360;4.5;2;3;;", "2;7;1;1;4.1;4.5;2;3;2;0.4" }, movimentos.OrderBy(m => m, StringComparer.Ordinal));
        }

        /// <summary>
        /// The extra CCTTARIFA rows are keyed by discounted fares so the transfer lookup finds
        /// their VALOR2. For example, 2,25 − 1,03 = 1,22 finds 0,50, which is halved to 0,25,
        /// giving 1,22 − 0,25 = 0,97.
        /// </summary>
        [Fact]
        public void DescontoETarifaSocial()
        {
            // Discount in force 1,03 and social fare in force 2,25 (the later entries; 2099 is not yet).
            string[] movimentos = Importar(
                Servico.Embarques("10, 5, 4.50, 10, 45.00", "10, 6, 4.50, 10, 45.00", "10, 5, 2.25, 4, 9.00") +
                Servico.Integracao(1, 10, 20, 5, "2.25") + Servico.Integracao(2, 10, 20, 6, "4.50"),
                "INSERT INTO CCTTARIFA VALUES (2, 1, 1.22, 0.50, '2024-01-01', 1), (3, 2, 3.99, 1.00, '2024-01-01', 1)",
                "tabelaDescontoxEmpresa=10;01/01/2024;2,00|10;01/06/2026;1,03|10;01/01/2099;9,00", "tabelaValorTarifaSocial=01/01/2024;4,50|01/06/2026;2,25");

            // The student transfer works the same way: 3,99 finds VALOR2 1,00, and half of it
            // gives 3,99 − 0,50 = 3,49.
            Assert.Equal(new[]
            {
                "1;1;1;10;34.7;3.47;1;;;",    // fare other than the social fare: full, 4,50 - 1,03
                "1;1;1;4;6.96;1.74;1;;;",     // fare equal to the social fare: half, 2,25 - 0,515 = 1,735 -> 1,74
                "1;1;2;10;39.9;3.99;1;;;",    // student application: half, 3,985 -> 3,99 (away from zero)
                "1;5;1;1;0.97;1.22;1;;2;0.25", // intercity, not student: full even at the social fare
                "1;5;2;1;3.49;3.99;1;;2;0.5",  // intercity student: half
            }, movimentos.OrderBy(m => m, StringComparer.Ordinal));
        }

        [Fact]
        public void SemTarifaSocialOuDescontoEmVigorImportaOsRegistros()
        {
            // The transfer's origin is company 20, so its row is for voucher company 2 with
            // destination 1.
            string registros = Servico.Embarques("10, 5, 4.50, 10, 45.00") + Servico.Integracao(1, 20, 10, 5, "4.50");
            // No social fare set, or none in force yet on the record's date: half the discount, 4,50 - 0,50.
            foreach (string tarifaSocial in new[] { "", "01/01/2099;2,25" })
            {
                // An empty tabelaValorTarifaSocial and a social fare dated 2099 must give the same
                // rows.
                Assert.Equal(new[] { "1;1;1;10;40;4;1;;;", "2;5;1;1;4.1;4.5;1;;1;0.4" },
                    Importar(registros, "", "tabelaDescontoxEmpresa=10;01/01/2024;1,00", "tabelaValorTarifaSocial=" + tarifaSocial));
            }
            // No discount set: both imports write their records unchanged.
            Assert.Equal(new[] { "1;1;1;10;45;4.5;1;;;", "2;5;1;1;4.1;4.5;1;;1;0.4" }, Importar(registros, "", "tabelaDescontoxEmpresa="));
        }

        [Fact]
        public void PeriodoAteHoraDaTardeLeOsServicosDaTarde()
        {
            // Company 10's service moved from 10:00 to 15:00 yesterday lies between 12:00 and 23:59.
            Servico.Preparar(Servico.Embarques("10, 5, 4.50, 10, 45.00") + "UPDATE USAGEDATASERVICE SET UDS_STADATE_VINC_COB = UDS_STADATE_VINC_COB + INTERVAL '5 hours';");
            // Only the boarding window is shown to matter here: the service at 15:00 yesterday
            // falls between yesterday 12:00 and 23:59.
            DsRESGATE.RESGATE_CONSULTADataTable tabela = new RESGATE().GetResgate_Prodata("10", "5", "3", "1", null, Servico.Ontem.AddHours(12), Servico.Ontem.AddHours(23).AddMinutes(59), Servico.Bilhetagem);
            // All 10 passengers of the moved service are found.
            Assert.Equal(new[] { 10m }, tabela.Select().Select(r => (decimal)r["QTYPSGTOTAL"]));
        }

        /// <summary>
        /// The transfer from 20 to 30 is recorded as 20 to 10. That is why company 2 has
        /// destination 1.
        /// </summary>
        [Fact]
        public void IntegracaoTrocaDoadoraPorReceptoraNaOrigemENoDestino()
        {
            // Company 30 gives to 10 on both sides; social fare 2 / 2 x 0,80 on a debit of 9,00.
            Assert.Equal(new[] { "1;5;1;2;8.2;4.5;1;;2;0.8", "2;5;1;1;4.1;4.5;1;;1;0.4" },
                Importar(Servico.Integracao(1, 30, 20, 5, "4.50") + Servico.Integracao(2, 30, 20, 5, "4.50") + Servico.Integracao(3, 20, 30, 5, "4.50"), "",
                    "tabelaTransfEntreEmpresasIntegracaoIntermunicipal=30;10").OrderBy(m => m));
        }

        [Fact]
        public void DiaOuHoraForaDaAgendaNaoImporta()
        {
            // DayOfWeek counts Sunday as 0, so adding 1 gives the 1–7 numbering used in the day
            // list.
            string hoje = ((int)DateTime.Now.DayOfWeek + 1).ToString();
            // Each setting leaves out only the current day or hour, so the normal import must skip
            // this tick.
            foreach (string ajuste in new[]
            {
                "diasSemanaImportacaoResgateNormal=" + string.Join(";", "1234567".Select(d => d.ToString()).Where(d => d != hoje)),
                "horariosImportacaoResgateNormal=" + string.Join(";", Enumerable.Range(0, 24).Where(h => h != DateTime.Now.Hour)),
            })
            {
                Servico.Preparar(Servico.Embarques("10, 5, 4.50, 10, 45.00"));
                using (Servico servico = new Servico(ajuste))
                {
                    // The wait still ends because Ciclos counts only the intercity step.
                    servico.AguardarCiclos(1);
                    servico.Parar();

                    Assert.Empty(Servico.Movimentos());
                    Assert.Empty(Servico.Log("Final da Importação"));
                    // A skipped import leaves its saved timestamp at the value the test started
                    // with.
                    Assert.Equal("01/01/2024 00:00:00", servico.Ajuste("dataHoraUltimaImportacaoResgateNormal"));
                }
            }
        }

        [Fact]
        public void FalhaAntesDoLacoRestauraDataELogaPasso()
        {
            Servico.Preparar(Servico.Embarques("10, 5, 4.50, 10, 45.00") + Servico.Integracao(1, 10, 20, 5, "4.50"));
            // With every company inactive and movement type 8 inactive, both imports fail before
            // reading records.
            Servico.Executar(Servico.Vtmanager, "UPDATE CCTEMPRESA SET ATIVO = 0; UPDATE CCTTIPOMOVIMENTO SET ATIVO = 0 WHERE IDTIPOMOVIMENTO = 8");
            using (Servico servico = new Servico())
            {
                servico.AguardarCiclos(1);
                servico.Parar();

                Assert.Empty(Servico.Movimentos());
                Assert.Equal(new[] { "Nenhuma empresa de transporte está habilitada para a importação de dados! Verifique o cadastro de Empresas. / Linha:2" },
                    Servico.Log("OnElapsedTime [Importar Resgate]"));
                Assert.Equal(new[] { "O tipo de Movimento (Tipo: InterMunicipal, Local: Terminal, Registro: Binário, Atrazado: Sim) não encontrado! Verifique o cadastro de Tipo de Movimento. / " },
                    Servico.Log("OnElapsedTime [Importar Resgate Integração InterMunicipal]"));
                // A failed run must keep both timestamps, so the same period is read again on the
                // next tick.
                Assert.Equal("01/01/2024 00:00:00", servico.Ajuste("dataHoraUltimaImportacaoResgateNormal"));
                Assert.Equal("01/01/2024 00:00:00", servico.Ajuste("dataHoraUltimaImportacaoResgateIntegracao"));
            }
        }

        /// <summary>
        /// Company 99 has no voucher counterpart, and no CCTTARIFA row has VALOR1 3,00. Both
        /// records are logged, while the other records are still written.
        /// </summary>
        [Fact]
        public void RegistroSemCorrespondenciaELogadoEOsOutrosGravados()
        {
            // Line 300 goes to company 99, which the voucher database lacks; a transfer at 3,00 has no fare.
            Assert.Equal(new[] { "1;1;1;10;45;4.5;1;;;", "1;5;1;1;4.1;4.5;1;;2;0.4" },
                Importar(Servico.Embarques("10, 5, 4.50, 10, 45.00", "30, 5, 4.50, 3, 13.50") + Servico.Integracao(1, 10, 20, 5, "4.50") + Servico.Integracao(2, 10, 20, 5, "3.00"), "",
                    "tabelaLinhaxEmpresaImportacaoResgate=300;99"));

            Assert.Equal(new[] { "A Empresa no Banco PRODATA de Código [99] não possui uma empresa correspondente no Banco VT Manager. Verifique o cadastro de empresas de transporte. / Data: " + Servico.Ontem.ToString("ddMMyyyy") + " | ID Empresa: 99 | Tipo Movto: 1| ID Aplic.: 5" },
                Servico.Log("Importar Resgate"));
            Assert.Equal(new[] { "O valor2 da tarifa para a aplicação de código [5] e valor [3,00] não foi encontrado. Verifique a tabela CCTTARIFA / Data: " + Servico.Ontem.ToString("ddMMyyyy") + " | ID Empresa: 10 | ID Aplic.: 5 | Integração: 1" },
                Servico.Log("Importar Resgate de Integração InterMunicipal"));
            // The normal import still reaches its final step despite the skipped record.
            Assert.NotEmpty(Servico.Log("Final da Importação"));
        }

        [Fact]
        public void NovaExecucaoSoGravaADiferencaComoAtrasada()
        {
            Servico.Preparar(Servico.Embarques("10, 5, 4.50, 10, 45.00") + Servico.Integracao(1, 10, 20, 5, "4.50"));
            using (Servico servico = new Servico())
            {
                // Two ticks are awaited: the second finds nothing new and must write nothing.
                servico.AguardarCiclos(2);
                Assert.Equal(new[] { "1;1;1;10;45;4.5;1;;;", "1;5;1;1;4.1;4.5;1;;2;0.4" }, Servico.Movimentos());

                Servico.Executar(Servico.Bilhetagem, Servico.Embarques("10, 5, 4.50, 5, 22.50") + Servico.Integracao(2, 10, 20, 5, "4.50"));
                // Adding 2 to the current count waits for two more ticks, whatever has run so far.
                servico.AguardarCiclos(Servico.Ciclos() + 2);
                servico.Parar();

                // Only the 5 new passengers are added, as late types 2 and 6, not a new total of
                // 15.
                Assert.Equal(new[] { "1;1;1;10;45;4.5;1;;;", "1;5;1;1;4.1;4.5;1;;2;0.4", "1;2;1;5;22.5;4.5;1;;;", "1;6;1;1;4.1;4.5;1;;2;0.4" }, Servico.Movimentos());
            }
        }
    }
}
