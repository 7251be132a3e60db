/*
 * Runs as a Windows service that, on each timer tick, copies fare-redemption records from the
 * database of connectionStringBilhetagem into the target database of connectionStringVTMANAGER. It
 * does this in two independent passes: normal redemptions first, then inter-municipal
 * integrations. Each pass runs only when PodeImportarResgate matches the current weekday and hour.
 * A pass then resolves its movement-type ids and reads the source rows, and either splits terminal
 * rows by configured percentages or applies configured discounts. Each row is written in its own
 * transaction, and the timer is off while a tick works.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using CCT_Importador.Classes.Resgate.DsRESGATETableAdapters;
using System.Configuration;
using CCT_Importador.Classes.Resgate;
using CCT.Classes.DominioCC;
using System.Data.OleDb;
using System.Timers;
using Utils.Classes;
using System.Net.Mail;
using Configuracoes.Classes.Dominio;
using CCT_Importador.Classes.LogErro;
using static CCT_Importador.Classes.DominioCA;

namespace CCT_Importador
{
    /// <summary>
    /// State kept between calls is only the timer and the two last-import times. Everything else is
    /// read from configuration or the database each time a property is used.
    /// </summary>
    public class CCT_Importador : ServiceBase
    {
        /// <summary>
        /// System.Timers.Timer driving the imports. OnElapsedTime turns it off while it works and
        /// back on at its end.
        /// </summary>
        private Timer timer;
        private IContainer components;
        /// <summary>
        /// Saved last-import time of the normal pass, read at the start of each tick so the catch
        /// can write it back if the pass fails.
        /// </summary>
        private DateTime dataHoraUltimaImportacaoResgateNormal;
        /// <summary>
        /// Same for the integration pass, under its own configuration key.
        /// </summary>
        private DateTime dataHoraUltimaImportacaoResgateIntegracao;

        /// <summary>
        /// Opened once when the instance is built, and every setting property below reads through
        /// it, so they see the file as it was then. OnElapsedTime and
        /// SetDataUltimaImportacaoResgate open their own loads to read and write the saved import
        /// times.
        /// </summary>
        System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);

        /// <summary>
        /// Timer interval in milliseconds, as System.Timers.Timer takes it; 3600000 gives one tick
        /// an hour. As with the other unguarded settings, a missing key makes Settings[...] null
        /// and reading .Value throws.
        /// </summary>
        private int intervaloExecucao
        {
            get
            {
                return Convert.ToInt32(config.AppSettings.Settings["intervaloExecucao"].Value);
            }
        }

        /// <summary>
        /// Source of the records that RESGATE's query methods return.
        /// </summary>
        private string connectionStringBilhetagem
        {
            get
            {
                return config.ConnectionStrings.ConnectionStrings["cnxBilhetagem"].ConnectionString;                
            }
        }

        /// <summary>
        /// Target database: the import connection, the LOGERRO entries and the tariff lookups all
        /// use it.
        /// </summary>
        private string connectionStringVTMANAGER
        {
            get
            {
                return config.ConnectionStrings.ConnectionStrings["cnxVTMANAGER"].ConnectionString;
            }
        }

        /// <summary>
        /// Company id stored in every LOGERRO entry, including those from the Importar methods,
        /// whose catch blocks see this property and not the mapped local of their try block.
        /// </summary>
        private int idEmpresa
        {
            get
            {
                return Convert.ToInt32(config.AppSettings.Settings["idEmpresa"].Value);
            }
        }

        /// <summary>
        /// User id stored with each imported movement and each log entry.
        /// </summary>
        private int idUsuario
        {
            get
            {
                return Convert.ToInt32(config.AppSettings.Settings["idUsuario"].Value);
            }
        }

        private int idBilhetagem
        {
            get
            {
                return Convert.ToInt32(config.AppSettings.Settings["idBilhetagem"].Value);
            }
        }

        /// <summary>
        /// Chooses in EnviarEmail between the client recipient, sender and subject and the error
        /// ones. Convert.ToBoolean accepts only True or False text, in any case.
        /// </summary>
        private bool enviaEmailCliente
        {
            get
            {
                return Convert.ToBoolean(config.AppSettings.Settings["enviaEmailCliente"].Value);
            }
        }

        private string loginEmail
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["loginEmail"].Value);
            }
        }

        /// <summary>
        /// Password handed to EmailHelper together with loginEmail.
        /// </summary>
        private string senhaEmail
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["senhaEmail"].Value);
            }
        }

        /// <summary>
        /// Host handed to EmailHelper, with port 587.
        /// </summary>
        private string emailSMTP
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["emailSMTP"].Value);
            }
        }

        private string destinatario
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["destinatario"].Value);
            }
        }

        private string nomeRemetente
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["nomeRemetente"].Value);
            }
        }

        private string assunto
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["assunto"].Value);
            }
        }

        /// <summary>
        /// Recipient used whenever enviaEmailCliente is false, for error mails as well.
        /// </summary>
        private string destinatarioErro
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["destinatarioErro"].Value);
            }
        }

        private string nomeRemetenteErro
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["nomeRemetenteErro"].Value);
            }
        }

        /// <summary>
        /// Subject of every mail sent with erro true, whichever recipient was picked.
        /// </summary>
        private string assuntoErro
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["assuntoErro"].Value);
            }
        }

        /// <summary>
        /// Semicolon list of weekday numbers, with Sunday as 1 and Saturday as 7, as
        /// PodeImportarResgate(0) compares them. For example, "2;3;4;5;6" allows Monday to Friday.
        /// </summary>
        private string diasSemanaImportacaoResgateNormal
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["diasSemanaImportacaoResgateNormal"].Value);
            }
        }

        /// <summary>
        /// Days back the normal pass reads. Convert.ToInt16 limits the value to the short range
        /// before it widens to int.
        /// </summary>
        private int numDiasRetImportacaoResgateNormal
        {
            get
            {
                return Convert.ToInt16(config.AppSettings.Settings["numDiasRetImportacaoResgateNormal"].Value);
            }
        }

        /// <summary>
        /// Semicolon list of hours from 0 to 23. For example, "5;13" lets the pass run on any tick
        /// from 05:00 to 05:59 and from 13:00 to 13:59.
        /// </summary>
        private string horariosImportacaoResgateNormal
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["horariosImportacaoResgateNormal"].Value);
            }
        }


        /// <summary>
        /// Map from source application code (IDINTEGRACAO) to target application id for active
        /// applications whose card-integration flag is "0". The table is rebuilt from a new query
        /// on every read. The loops in OnElapsedTime read it once per Importar call, so each
        /// written row reissues the query.
        /// </summary>
        private DataTable tabelaAplicacaoImportacaoResgate
        {
            get
            {
                CCT.Classes.CctAplicacao.DsCCTAPLICACAO.CCTAPLICACAODataTable tb;
                CCT.Classes.CctAplicacao.CCTAPLICACAO classeAplicacao = new CCT.Classes.CctAplicacao.CCTAPLICACAO();

                // Filter passed as text, so only applications with this flag at "0" are mapped
                // here and listed by ids_Aplicacao_Importacao_Resgate.
                string integracao_cartao = "0";
                int ativo = (int)DomAtivoInativo.Ativo;

                tb = classeAplicacao.GetCCTAplicacao(null, null, integracao_cartao, null, null, ativo.ToString());

                DataTable dt = new DataTable();

                dt.Columns.Add("IDAPLICACAOPRODATA", typeof(int));
                dt.Columns.Add("IDAPLICACAOVTMANAGER", typeof(int));

                foreach (CCT.Classes.CctAplicacao.DsCCTAPLICACAO.CCTAPLICACAORow linha in tb.Rows)
                {
                    DataRow novaLinha = dt.NewRow();
                    // IDINTEGRACAO is text, and the int column converts it on assignment, so a
                    // non-numeric code throws here.
                    novaLinha["IDAPLICACAOPRODATA"] = linha.IDINTEGRACAO;
                    novaLinha["IDAPLICACAOVTMANAGER"] = linha.IDAPLICACAO;
                    dt.Rows.Add(novaLinha);
                }

                return dt;
            }
        }

        /// <summary>
        /// Same shape for active companies: source company code to target company id, rebuilt on
        /// every read. Record companies, terminal shares, and integration origins and destinations
        /// are all resolved through it.
        /// </summary>
        private DataTable tabelaEmpresaImportacaoResgate
        {
            get
            {
                CCT.Classes.CctEmpresa.DsCCTEMPRESA.CCTEMPRESADataTable tb;
                CCT.Classes.CctEmpresa.CCTEMPRESA classeEmpresa = new CCT.Classes.CctEmpresa.CCTEMPRESA();

                int ativo = (int)DomAtivoInativo.Ativo;

                tb = classeEmpresa.GetCCTEmpresa(null, null, null, null, null, ativo.ToString(), null, null, null);

                DataTable dt = new DataTable();

                dt.Columns.Add("IDEMPRESAPRODATA", typeof(int));
                dt.Columns.Add("IDEMPRESAVTMANAGER", typeof(int));

                foreach (CCT.Classes.CctEmpresa.DsCCTEMPRESA.CCTEMPRESARow linha in tb.Rows)
                {
                    DataRow novaLinha = dt.NewRow();
                    novaLinha["IDEMPRESAPRODATA"] = linha.IDINTEGRACAO;
                    novaLinha["IDEMPRESAVTMANAGER"] = linha.IDEMPRESA;
                    dt.Rows.Add(novaLinha);
                }

                return dt;
            }
        }

        /// <summary>
        /// Parses setting tabelaTerminalxEmpresaImportacaoResgate. Entries are split by | and
        /// fields by ; in the order terminal company, receiving company, percentage, start date,
        /// end date. For example, "7;3;60;ini;fim|7;4;40;ini;fim" sends 60% and 40% of company 7's
        /// records to companies 3 and 4 for the days in that range.
        /// </summary>
        private DataTable tabelaTerminalxEmpresaImportacaoResgate
        {
            get
            {
                string sLista = Convert.ToString(config.AppSettings.Settings["tabelaTerminalxEmpresaImportacaoResgate"].Value);

                DataTable dt = new DataTable();

                // An empty setting yields a table with no columns. The callers check Rows.Count
                // first, because Select would fail on the missing IDEMPRESATERMINAL column.
                if (!string.IsNullOrEmpty(sLista))
                {
                    string[] splitTabelaTerminalxEmpresaImportacaoResgate = sLista.Split('|');

                    dt.Columns.Add("IDEMPRESATERMINAL", typeof(int));
                    dt.Columns.Add("IDEMPRESA", typeof(int));
                    dt.Columns.Add("PERCENTUAL", typeof(decimal));
                    dt.Columns.Add("DATAINI", typeof(DateTime));
                    dt.Columns.Add("DATAFIM", typeof(DateTime));

                    foreach (string linha in splitTabelaTerminalxEmpresaImportacaoResgate)
                    {
                        DataRow novaLinha = dt.NewRow();
                        // Each field is split out again per column. A line with fewer than five
                        // fields throws IndexOutOfRangeException, and Convert.ToDecimal and
                        // Convert.ToDateTime parse with the current culture.
                        novaLinha["IDEMPRESATERMINAL"] = linha.Split(';')[0];
                        novaLinha["IDEMPRESA"] = linha.Split(';')[1];
                        novaLinha["PERCENTUAL"] = Convert.ToDecimal(linha.Split(';')[2]);
                        novaLinha["DATAINI"] = Convert.ToDateTime(linha.Split(';')[3]);
                        novaLinha["DATAFIM"] = Convert.ToDateTime(linha.Split(';')[4]);

                        dt.Rows.Add(novaLinha);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Comma-separated source codes of the same applications that
        /// tabelaAplicacaoImportacaoResgate maps, passed to both source queries; codes 3 and 7 give
        /// "3, 7". With no rows the result is empty, and OnElapsedTime rejects that before
        /// querying.
        /// </summary>
        private string ids_Aplicacao_Importacao_Resgate
        {
            get
            {

                CCT.Classes.CctAplicacao.DsCCTAPLICACAO.CCTAPLICACAODataTable tb;
                CCT.Classes.CctAplicacao.CCTAPLICACAO classeAplicacao = new CCT.Classes.CctAplicacao.CCTAPLICACAO();

                string integracao_cartao = "0";
                int ativo = (int)DomAtivoInativo.Ativo;

                tb = classeAplicacao.GetCCTAplicacao(null, null, integracao_cartao, null, null, ativo.ToString());

                string ids = string.Empty;

                foreach (CCT.Classes.CctAplicacao.DsCCTAPLICACAO.CCTAPLICACAORow linha in tb.Rows)
                {
                    // An empty ids marks the first code, so no leading separator is written.
                    if (ids == string.Empty)
                    {
                        ids = linha.IDINTEGRACAO;
                    }
                    else
                    {
                        ids = ids + ", " + linha.IDINTEGRACAO;
                    }
                }

                return ids;
            }
        }

        /// <summary>
        /// Same list built from the active companies' source codes. It is empty when no company is
        /// active.
        /// </summary>
        private string ids_Empresas_Prodata_Importacao_Resgate
        {
            get
            {

                CCT.Classes.CctEmpresa.DsCCTEMPRESA.CCTEMPRESADataTable tb;
                CCT.Classes.CctEmpresa.CCTEMPRESA classeEmpresa = new CCT.Classes.CctEmpresa.CCTEMPRESA();

                int ativo = (int)DomAtivoInativo.Ativo;

                tb = classeEmpresa.GetCCTEmpresa(null, null, null, null, null, ativo.ToString(), null, null, null);

                string ids = string.Empty;

                foreach (CCT.Classes.CctEmpresa.DsCCTEMPRESA.CCTEMPRESARow linha in tb.Rows)
                {
                    if (ids == string.Empty)
                    {
                        ids = linha.IDINTEGRACAO;
                    }
                    else
                    {
                        ids = ids + ", " + linha.IDINTEGRACAO;
                    }
                }

                return ids;
            }
        }

        /// <summary>
        /// Pairs of line number (kept as text) and company id from its setting, for example
        /// "101;3|102;4", passed unchanged to the normal pass's source query. An empty setting
        /// gives an empty table with no columns.
        /// </summary>
        private DataTable tabelaLinhaxEmpresaImportacaoResgate
        {
            get
            {
                string sLista = Convert.ToString(config.AppSettings.Settings["tabelaLinhaxEmpresaImportacaoResgate"].Value);

                DataTable dt = new DataTable();

                if (!string.IsNullOrEmpty(sLista))
                {
                    string[] splitTabelaLinhaxEmpresaImportacaoResgate = sLista.Split('|');

                    dt.Columns.Add("NUMLINHA", typeof(string));
                    dt.Columns.Add("IDEMPRESA", typeof(int));

                    foreach (string linha in splitTabelaLinhaxEmpresaImportacaoResgate)
                    {
                        DataRow novaLinha = dt.NewRow();
                        novaLinha["NUMLINHA"] = linha.Split(';')[0];
                        novaLinha["IDEMPRESA"] = linha.Split(';')[1];
                        dt.Rows.Add(novaLinha);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Discount schedule from setting tabelaDescontoxEmpresa, with entries "company;start
        /// date;discount per fare" split by |. The columns are added before the empty check, so
        /// Select on an empty schedule returns no rows instead of failing. The integration pass
        /// relies on this, since it selects without checking Rows.Count.
        /// </summary>
        private DataTable tabelaDescontoxEmpresa
        {
            get
            {
                string sLista = Convert.ToString(config.AppSettings.Settings["tabelaDescontoxEmpresa"].Value);

                DataTable dt = new DataTable();
                dt.Columns.Add("IDEMPRESA", typeof(decimal));
                dt.Columns.Add("DATABASE", typeof(DateTime));
                dt.Columns.Add("VALORDESCONTO", typeof(decimal));

                if (!string.IsNullOrEmpty(sLista))
                {
                    string[] splitTabelaDescontoxEmpresa = sLista.Split('|');

                    foreach (string linha in splitTabelaDescontoxEmpresa)
                    {
                        DataRow novaLinha = dt.NewRow();
                        // decimal.Parse and DateTime.Parse use the current culture; a line with
                        // fewer than three fields throws IndexOutOfRangeException.
                        novaLinha["IDEMPRESA"] = decimal.Parse(linha.Split(';')[0]);
                        novaLinha["DATABASE"] = DateTime.Parse(linha.Split(';')[1]);
                        novaLinha["VALORDESCONTO"] = decimal.Parse(linha.Split(';')[2]);
                        dt.Rows.Add(novaLinha);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Parsed in the same way as tabelaLinhaxEmpresaImportacaoResgate, from its own setting.
        /// </summary>
        private DataTable tabelaLinhaxEmpresaExclusivaImportacaoResgate
        {
            get
            {
                string sLista = Convert.ToString(config.AppSettings.Settings["tabelaLinhaxEmpresaExclusivaImportacaoResgate"].Value);

                DataTable dt = new DataTable();

                if (!string.IsNullOrEmpty(sLista))
                {
                    string[] splitTabelaLinhaxEmpresaExclusivaImportacaoResgate = sLista.Split('|');

                    dt.Columns.Add("NUMLINHA", typeof(string));
                    dt.Columns.Add("IDEMPRESA", typeof(int));

                    foreach (string linha in splitTabelaLinhaxEmpresaExclusivaImportacaoResgate)
                    {
                        DataRow novaLinha = dt.NewRow();
                        novaLinha["NUMLINHA"] = linha.Split(';')[0];
                        novaLinha["IDEMPRESA"] = linha.Split(';')[1];
                        dt.Rows.Add(novaLinha);
                    }
                }
                return dt;
            }
        }


        /// <summary>
        /// Source application code whose records get half of the configured discount in both
        /// passes. It is read through Convert.ToInt16, so the value must fit a short.
        /// </summary>
        private decimal idAppEscolar50Gratuito
        {
            get
            {
                return Convert.ToInt16(config.AppSettings.Settings["idAppEscolar50Gratuito"].Value);
            }
        }

        /// <summary>
        /// Social-fare schedule of "start date;fare" entries split by |. The columns always exist
        /// because the normal pass selects from this table without a row check. An empty schedule
        /// just means no social fare is in force.
        /// </summary>
        private DataTable tabelaValorTarifaSocial
        {
            get
            {
                string sLista = Convert.ToString(config.AppSettings.Settings["tabelaValorTarifaSocial"].Value);

                DataTable dt = new DataTable();
                dt.Columns.Add("DATABASE", typeof(DateTime));
                dt.Columns.Add("VALORTARIFASOCIAL", typeof(decimal));

                if (!string.IsNullOrEmpty(sLista))
                {
                    string[] splitTabelaValorTarifaSocial = sLista.Split('|');

                    foreach (string linha in splitTabelaValorTarifaSocial)
                    {
                        DataRow novaLinha = dt.NewRow();
                        novaLinha["DATABASE"] = DateTime.Parse(linha.Split(';')[0]);
                        novaLinha["VALORTARIFASOCIAL"] = decimal.Parse(linha.Split(';')[1]);
                        dt.Rows.Add(novaLinha);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Weekday list of the integration pass, in the same 1 (Sunday) to 7 format as the normal
        /// one.
        /// </summary>
        private string diasSemanaImportacaoResgateIntegracao
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["diasSemanaImportacaoResgateIntegracao"].Value);
            }
        }

        /// <summary>
        /// Days back the integration pass reads, limited to the short range like the normal one.
        /// </summary>
        private int numDiasRetImportacaoResgateIntegracao
        {
            get
            {
                return Convert.ToInt16(config.AppSettings.Settings["numDiasRetImportacaoResgateIntegracao"].Value);
            }
        }

        /// <summary>
        /// Hour list of the integration pass, in the same format as
        /// horariosImportacaoResgateNormal.
        /// </summary>
        private string horariosImportacaoResgateIntegracao
        {
            get
            {
                return Convert.ToString(config.AppSettings.Settings["horariosImportacaoResgateIntegracao"].Value);
            }
        }


        /// <summary>
        /// Setting idBoardingStatusIntegracao, passed as text to both source queries. A missing key
        /// becomes an empty string here, which OnElapsedTime then reports as an invalid parameter
        /// instead of failing with a null reference.
        /// </summary>
        private string id_Boarding_Status_Integracao
        {
            get
            {

                try
                {
                    return Convert.ToString(config.AppSettings.Settings["idBoardingStatusIntegracao"].Value);
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Donor and receiver company pairs from its setting; for example, "5;6" has company 5 as
        /// donor and 6 as receiver. They are passed unchanged to the integration source query, and
        /// an empty setting gives an empty table with no columns.
        /// </summary>
        private DataTable tabelaTransfEntreEmpresasIntegracaoIntermunicipal
        {
            get
            {
                string sLista = Convert.ToString(config.AppSettings.Settings["tabelaTransfEntreEmpresasIntegracaoIntermunicipal"].Value);

                DataTable dt = new DataTable();

                if (!string.IsNullOrEmpty(sLista))
                {
                    string[] splitTabelaTransfEntreEmpresasIntegracaoIntermunicipal = sLista.Split('|');

                    dt.Columns.Add("IDEMPRESADOADORA", typeof(int));
                    dt.Columns.Add("IDEMPRESARECEPTORA", typeof(int));

                    foreach (string linha in splitTabelaTransfEntreEmpresasIntegracaoIntermunicipal)
                    {
                        DataRow novaLinha = dt.NewRow();
                        novaLinha["IDEMPRESADOADORA"] = linha.Split(';')[0];
                        novaLinha["IDEMPRESARECEPTORA"] = linha.Split(';')[1];
                        dt.Rows.Add(novaLinha);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Terminal share table of the integration pass, in the same five-field format as
        /// tabelaTerminalxEmpresaImportacaoResgate but from its own setting.
        /// </summary>
        private DataTable tabelaTerminalxEmpresaImportacaoResgateIntegracaoIntermunicipal
        {
            get
            {
                string sLista = Convert.ToString(config.AppSettings.Settings["tabelaTerminalxEmpresaImportacaoResgateIntegracaoIntermunicipal"].Value);

                DataTable dt = new DataTable();

                if (!string.IsNullOrEmpty(sLista))
                {
                    string[] splitTabelaTerminalxEmpresaImportacaoResgateIntegracaoIntermunicipal = sLista.Split('|');

                    dt.Columns.Add("IDEMPRESATERMINAL", typeof(int));
                    dt.Columns.Add("IDEMPRESA", typeof(int));
                    dt.Columns.Add("PERCENTUAL", typeof(decimal));
                    dt.Columns.Add("DATAINI", typeof(DateTime));
                    dt.Columns.Add("DATAFIM", typeof(DateTime));

                    foreach (string linha in splitTabelaTerminalxEmpresaImportacaoResgateIntegracaoIntermunicipal)
                    {
                        DataRow novaLinha = dt.NewRow();
                        novaLinha["IDEMPRESATERMINAL"] = linha.Split(';')[0];
                        novaLinha["IDEMPRESA"] = linha.Split(';')[1];
                        novaLinha["PERCENTUAL"] = Convert.ToDecimal(linha.Split(';')[2]);
                        novaLinha["DATAINI"] = Convert.ToDateTime(linha.Split(';')[3]);
                        novaLinha["DATAFIM"] = Convert.ToDateTime(linha.Split(';')[4]);

                        dt.Rows.Add(novaLinha);
                    }
                }
                return dt;
            }
        }

        /// <summary>
        /// Looks up the active movement type of classification Normal for a location, redemption
        /// type, record kind and late flag, all passed as text. It returns the first row's id, or
        /// null when none matches, and OnElapsedTime turns null into a descriptive error.
        /// </summary>
        private decimal? getIdTipoMovimentoResgate(decimal local, decimal tipo, decimal registro, decimal atrazado)
        {
            CCT.Classes.CctTipoMovimento.DsCCTTIPOMOVIMENTO.CCTTIPOMOVIMENTODataTable tb = new CCT.Classes.CctTipoMovimento.CCTTIPOMOVIMENTO().GetTipoMovimento(null, null, ((int)DomCCTClassificacaoTipoMov.Normal).ToString(), local.ToString(), tipo.ToString(), registro.ToString(), atrazado.ToString(), ((int)DomAtivoInativo.Ativo).ToString(), null, null);
            if (tb.Rows.Count > 0)
            {
                return tb[0].IDTIPOMOVIMENTO;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns VALOR2 of the first active tariff row for an application code and fare value on
        /// a date. The query is given the connection string, not an open connection or transaction.
        /// When no row is found it throws, and the catch rethrows a new Exception with only the
        /// message, so the caller loses the original type and stack.
        /// </summary>
        private decimal GetValorTarifa2(decimal idIntegracaoAplicacao, decimal valor1, DateTime data)
        {
            try
            {
                CCT.Classes.CctTarifa.CCTTARIFA tarifa = new CCT.Classes.CctTarifa.CCTTARIFA();

                CCT.Classes.CctTarifa.DsCCTTARIFA.CCTTARIFADataTable tb = tarifa.GetCCTTarifa(null, null, idIntegracaoAplicacao.ToString(), valor1.ToString(), data, ((int)DomAtivoInativo.Ativo).ToString(), connectionStringVTMANAGER);

                if (tb != null && tb.Rows.Count > 0)
                {
                    return tb[0].VALOR2;

                }
                else
                {
                    throw new Exception("O valor2 da tarifa para a aplicação de código [" + idIntegracaoAplicacao.ToString() + "] e valor [" + valor1.ToString() + "] não foi encontrado. Verifique a tabela CCTTARIFA");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// With AutoLog off, ServiceBase writes no automatic start and stop entries; OnStart and
        /// OnStop write their own.
        /// </summary>
        public CCT_Importador()
        {
            InitializeComponent();
            this.AutoLog = false;
        }

        /// <summary>
        /// Sets up the timer, so the first check comes one interval after start, not at once. A
        /// failure here, such as a missing intervaloExecucao, is only logged, and the service keeps
        /// running without the Elapsed handler.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                timer = new Timer();
                timer.Interval = intervaloExecucao;

                base.OnStart(args);
                // Elapsed is raised on a thread-pool thread, so OnElapsedTime runs off the
                // service's control thread.
                timer.Elapsed += new ElapsedEventHandler(OnElapsedTime);
                timer.Enabled = true;
                EventLog.WriteEntry("O serviço " + this.ServiceName + " foi iniciado.", EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Ocorreu um erro no serviço " + this.ServiceName + " Erro Original: " + ex.Message + " " + ex.StackTrace, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Stops the ticks, logs the stop, then mails a notice through EnviarEmail with erro true,
        /// so it carries the error sender and subject.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                base.OnStop();
                timer.Enabled = false;
                // A tick still running turns the timer back on when it ends. With the handler
                // detached, the timer starts no further import.
                timer.Elapsed -= new ElapsedEventHandler(OnElapsedTime);
                EventLog.WriteEntry("O serviço " + this.ServiceName + " foi parado.", EventLogEntryType.Information);
                // EnviarEmail catches its own failures, so a mail problem does not keep the stop
                // from finishing.
                EnviarEmail(true, "O serviço " + this.ServiceName + " foi parado.");
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("Ocorreu um erro no serviço " + this.ServiceName + " Erro Original: " + ex.Message + " " + ex.StackTrace, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Runs the normal pass and then the integration pass in separate try blocks, so a failure
        /// in the first still lets the second run. Before its work, each pass saves the current
        /// time as its last import and writes back the previous value if the pass throws. Errors in
        /// a single row are handled inside the Importar methods and do not stop the pass.
        /// </summary>
        public void OnElapsedTime(object source, ElapsedEventArgs e)
        {
            // Step marker written to the error log as "Linha:" when the normal pass fails. Its
            // values label steps and do not count rows.
            decimal linha = 0;
            // Off during the work so no new interval elapses mid-run. It is turned on again at the
            // end of this method.
            timer.Enabled = false;

            // A new load of the configuration, because the config field does not see the times
            // saved by SetDataUltimaImportacaoResgate.
            System.Configuration.Configuration configOnElapsed = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);

            // Kept so the catch can restore it. Convert.ToDateTime reads it in the current
            // culture, the same culture Convert.ToString wrote it in.
            dataHoraUltimaImportacaoResgateNormal = Convert.ToDateTime(configOnElapsed.AppSettings.Settings["dataHoraUltimaImportacaoResgateNormal"].Value);

            // Each import below opens the connection it writes through. The finally of its try
            // closes it, also when the import fails after opening it.
            OleDbConnection cnn = null;

            try
            {
                // tipo 0 selects the normal day and hour lists.
                if (PodeImportarResgate(0))
                {
                    EventLog.WriteEntry("O Serviço " + this.ServiceName + " [Importar Resgate] começou a ser executado ", EventLogEntryType.Information);

                    linha = 1;

                    // Written before the work starts, and the catch writes the value read above
                    // back if anything below throws.
                    SetDataUltimaImportacaoResgate(DateTime.Now, 0);

                    // Four movement types are needed: bus and terminal, each not late and late.
                    // The enum's GetHashCode serves as its numeric code, and every one must exist
                    // or the checks below stop the pass.
                    decimal? idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado = getIdTipoMovimentoResgate((decimal)DomCCTLocalResgate.Ônibus.GetHashCode(), (decimal)DomCCTTipoResgate.Normal.GetHashCode(), (decimal)DomCCTRegistroResgate.Binário.GetHashCode(), (decimal)Configuracoes.Classes.Dominio.DomSimNao.Não.GetHashCode());
                    decimal? idTipoMovtoResgateTerminalNormalBinarioNaoAtrazado = getIdTipoMovimentoResgate((decimal)DomCCTLocalResgate.Terminal.GetHashCode(), (decimal)DomCCTTipoResgate.Normal.GetHashCode(), (decimal)DomCCTRegistroResgate.Binário.GetHashCode(), (decimal)Configuracoes.Classes.Dominio.DomSimNao.Não.GetHashCode());
                    decimal? idTipoMovtoResgateOnibusNormalBinarioAtrazado = getIdTipoMovimentoResgate((decimal)DomCCTLocalResgate.Ônibus.GetHashCode(), (decimal)DomCCTTipoResgate.Normal.GetHashCode(), (decimal)DomCCTRegistroResgate.Binário.GetHashCode(), (decimal)Configuracoes.Classes.Dominio.DomSimNao.Sim.GetHashCode());
                    decimal? idTipoMovtoResgateTerminalNormalBinarioAtrazado = getIdTipoMovimentoResgate((decimal)DomCCTLocalResgate.Terminal.GetHashCode(), (decimal)DomCCTTipoResgate.Normal.GetHashCode(), (decimal)DomCCTRegistroResgate.Binário.GetHashCode(), (decimal)Configuracoes.Classes.Dominio.DomSimNao.Sim.GetHashCode());

                    linha = 2;

                    // Read once into locals for the checks and the query, since each property read
                    // goes to the configuration or the database again.
                    string id_Boarding_Status_Integracao = this.id_Boarding_Status_Integracao;
                    string ids_Empresas_Prodata_Importacao_Resgate = this.ids_Empresas_Prodata_Importacao_Resgate;
                    string ids_Aplicacao_Importacao_Resgate = this.ids_Aplicacao_Importacao_Resgate;

                    // The first failed check throws. Its message names what to fix and goes to the
                    // event log and LOGERRO.
                    if (idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado == null)
                    {
                        throw new Exception("O tipo de Movimento (Tipo: Normal, Local: Ônibus, Registro: Binário, Atrazado: Não) não encontrado! Verifique o cadastro de Tipo de Movimento.");
                    }
                    else if (idTipoMovtoResgateTerminalNormalBinarioNaoAtrazado == null)
                    {
                        throw new Exception("O tipo de Movimento (Tipo: Normal, Local: Terminal, Registro: Binário, Atrazado: Não) não encontrado! Verifique o cadastro de Tipo de Movimento.");
                    }
                    else if (idTipoMovtoResgateOnibusNormalBinarioAtrazado == null)
                    {
                        throw new Exception("O tipo de Movimento (Tipo: Normal, Local: Ônibus, Registro: Binário, Atrazado: Sim) não encontrado! Verifique o cadastro de Tipo de Movimento.");
                    }
                    else if (idTipoMovtoResgateTerminalNormalBinarioAtrazado == null)
                    {
                        throw new Exception("O tipo de Movimento (Tipo: Normal, Local: Terminal, Registro: Binário, Atrazado: Sim) não encontrado! Verifique o cadastro de Tipo de Movimento.");
                    }
                    else if (String.IsNullOrEmpty(ids_Empresas_Prodata_Importacao_Resgate))
                    {
                        throw new Exception("Nenhuma empresa de transporte está habilitada para a importação de dados! Verifique o cadastro de Empresas.");
                    }
                    else if (String.IsNullOrEmpty(ids_Aplicacao_Importacao_Resgate))
                    {
                        throw new Exception("Nenhuma aplicação está habilitada para a importação de dados! Verifique o cadastro de Aplicações.");
                    }
                    else if (String.IsNullOrEmpty(id_Boarding_Status_Integracao))
                    {
                        throw new Exception("O Parâmetro [idBoardingStatusIntegracao] está com o valor inválido. Verifique no arquivo de configurações.");
                    }


                    linha = 3;

                    RESGATE resgateBilhetagem = new RESGATE();
                    DsRESGATE.RESGATE_CONSULTADataTable dtResgateNormalPRODATA;

                    linha = 4;

                    // Reads records from N days ago at 04:00 up to today at 03:59, where N is
                    // numDiasRetImportacaoResgateNormal. With N of 1 that is yesterday 04:00 to
                    // today 03:59.
                    dtResgateNormalPRODATA = resgateBilhetagem.GetResgate_Prodata(
                                       ids_Empresas_Prodata_Importacao_Resgate,
                                       ids_Aplicacao_Importacao_Resgate,
                                       id_Boarding_Status_Integracao,
                                       idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado.ToString(),
                                       tabelaLinhaxEmpresaImportacaoResgate,
                                       DateTime.Today.AddDays(numDiasRetImportacaoResgateNormal * -1).AddHours(04),
                                       DateTime.Today.AddHours(3).AddMinutes(59),
                                       connectionStringBilhetagem);

                    linha = 5;

                    // One connection serves the whole pass, and ImportarResgate opens a
                    // transaction on it for each written row.
                    cnn = new OleDbConnection(connectionStringVTMANAGER);
                    cnn.Open();

                    linha = 6;

                    // Read once into a local, so the setting is parsed once per pass rather than
                    // once per row.
                    DataTable tbTerminalxEmpresa = tabelaTerminalxEmpresaImportacaoResgate;
                    linha = 7;

                    foreach (DsRESGATE.RESGATE_CONSULTARow linhaResgate in dtResgateNormalPRODATA.Rows)
                    {
                        // With no terminal share table, every record goes the bus path in the else
                        // branch below.
                        if (tbTerminalxEmpresa.Rows.Count > 0)
                        {
                            // Finds share entries for the record's company whose DATAINI to
                            // DATAFIM range holds the record's day. The date is cut to midnight
                            // through dd/MM/yyyy and turned back into text for the filter, so both
                            // bounds include their whole day. The round trip needs the current
                            // culture to read the day before the month.
                            DataRow[] linhas = tbTerminalxEmpresa.Select("IDEMPRESATERMINAL = " + linhaResgate.CODIGOEMPRESA.ToString() + " AND DATAINI <= '" + Convert.ToDateTime(linhaResgate.DATA.ToString("dd/MM/yyyy")).ToString() + "' AND DATAFIM >= '" + Convert.ToDateTime(linhaResgate.DATA.ToString("dd/MM/yyyy")).ToString() + "'", "DATAINI DESC");
                            linha = 8;

                            if (linhas != null && linhas.Length > 0)
                            {
                                // The original totals are kept because the loop overwrites the
                                // row's totals on each share.
                                decimal qtypsgtotaloriginal = linhaResgate.QTYPSGTOTAL;
                                decimal qtyvaltotaloriginal = linhaResgate.QTYVALTOTAL;
                                // The terminal company is taken once, before the loop overwrites
                                // CODIGOEMPRESA with the first receiving company.
                                linhaResgate.CODIGOEMPRESATERMINAL = linhaResgate.CODIGOEMPRESA;

                                linha = 9;
                                // Each matching entry imports its own share from the same row
                                // object, which is changed before every call. For example, 100
                                // passengers and 450.00 with entries of 60 and 40 give imports of
                                // 60 and 270.00, then 40 and 180.00.
                                foreach (DataRow linhaEmpresa in linhas)
                                {
                                    // Terminal shares use the terminal not-late type instead of
                                    // the type the query returned.
                                    linhaResgate.IDTIPOMOVIMENTO = (decimal)idTipoMovtoResgateTerminalNormalBinarioNaoAtrazado;
                                    linhaResgate.CODIGOEMPRESA = Convert.ToDecimal(linhaEmpresa["IDEMPRESA"]);
                                    linhaResgate.QTYPSGTOTAL = qtypsgtotaloriginal * Convert.ToDecimal(linhaEmpresa["PERCENTUAL"]) / 100;
                                    linhaResgate.QTYVALTOTAL = qtyvaltotaloriginal * Convert.ToDecimal(linhaEmpresa["PERCENTUAL"]) / 100;

                                    // A failed insert is rolled back and logged inside
                                    // ImportarResgate, and the loop goes on with the next share.
                                    ImportarResgate(linhaResgate, tabelaAplicacaoImportacaoResgate, tabelaEmpresaImportacaoResgate, DomCCTLocalResgate.Terminal, (decimal)idTipoMovtoResgateOnibusNormalBinarioAtrazado, (decimal)idTipoMovtoResgateTerminalNormalBinarioAtrazado, cnn);
                                }
                            }
                            else
                            {
                                linha = 10;
                                // Records of a company with no share in force on their date go the
                                // bus path, discounted first when the schedule has an entry.
                                if (tabelaDescontoxEmpresa.Rows.Count > 0)
                                {
                                    // The latest discount entry for this company that starts on or
                                    // before the record's day comes first.
                                    DataRow[] linhasDescontos = tabelaDescontoxEmpresa.Select("DATABASE <= '" + Convert.ToDateTime(linhaResgate.DATA.ToString("dd/MM/yyyy")).ToString() + "' AND IDEMPRESA = " + linhaResgate.CODIGOEMPRESA.ToString(), "DATABASE DESC");

                                    // A negative fare gets no discount.
                                    if (linhaResgate.VALORTARIFA >= 0 && linhasDescontos != null && linhasDescontos.Length > 0)
                                    {
                                        linha = 9;
                                        DataRow[] linhasTarifaSocial = tabelaValorTarifaSocial.Select("DATABASE <= '" + Convert.ToDateTime(linhaResgate.DATA.ToString("dd/MM/yyyy")).ToString() + "'", "DATABASE DESC");

                                        linha = 11;
                                        // The discount depends on the application. For the
                                        // configured student application it is always half of
                                        // VALORDESCONTO. Otherwise it is the full discount when
                                        // the fare differs from the latest social fare, and half
                                        // when the two are equal or no social fare is in force on
                                        // the record's date. Example: a discount of 1.00
                                        // gives 0.50 for the student application. A fare of 4.50
                                        // against a social fare of 2.25 gives 1.00.
                                        Decimal valorDescontoTarifaSocial = linhaResgate.APP_ID == idAppEscolar50Gratuito ? Convert.ToDecimal(linhasDescontos[0]["VALORDESCONTO"]) / 2 : (linhasTarifaSocial != null && linhasTarifaSocial.Length > 0 && Convert.ToDecimal(linhasTarifaSocial[0]["VALORTARIFASOCIAL"]) != linhaResgate.VALORTARIFA ? Convert.ToDecimal(linhasDescontos[0]["VALORDESCONTO"]) : Convert.ToDecimal(linhasDescontos[0]["VALORDESCONTO"]) / 2);
                                        linhaResgate.VALORTARIFA = decimal.Round(linhaResgate.VALORTARIFA - valorDescontoTarifaSocial, 2, MidpointRounding.AwayFromZero);
                                        // The total is recomputed from the discounted fare,
                                        // replacing the source total; 100 passengers at 3.50 give
                                        // 350.00.
                                        linhaResgate.QTYVALTOTAL = linhaResgate.QTYPSGTOTAL * linhaResgate.VALORTARIFA;
                                    }
                                }

                                linha = 12;
                                // Bus path: with localResgate Ônibus, ImportarResgate picks the
                                // bus late type.
                                ImportarResgate(linhaResgate, tabelaAplicacaoImportacaoResgate, tabelaEmpresaImportacaoResgate, DomCCTLocalResgate.Ônibus, (decimal)idTipoMovtoResgateOnibusNormalBinarioAtrazado, (decimal)idTipoMovtoResgateTerminalNormalBinarioAtrazado, cnn);
                            }
                        }
                        else
                        {
                            linha = 13;

                            // Same discount steps as the branch above, used when no terminal share
                            // table is configured at all.
                            if (tabelaDescontoxEmpresa.Rows.Count > 0)
                            {
                                DataRow[] linhasDescontos = tabelaDescontoxEmpresa.Select("DATABASE <= '" + Convert.ToDateTime(linhaResgate.DATA.ToString("dd/MM/yyyy")).ToString() + "' AND IDEMPRESA = " + linhaResgate.CODIGOEMPRESA.ToString(), "DATABASE DESC");

                                linha = 14;

                                if (linhaResgate.VALORTARIFA >= 0 && linhasDescontos != null && linhasDescontos.Length > 0)
                                {
                                    linha = 15;
                                    DataRow[] linhasTarifaSocial = tabelaValorTarifaSocial.Select("DATABASE <= '" + Convert.ToDateTime(linhaResgate.DATA.ToString("dd/MM/yyyy")).ToString() + "'", "DATABASE DESC");

                                    linha = 16;
                                    // Same rule as the discounted branch above. Rounding is to 2
                                    // places, away from zero: a fare of 4.50 less half of 0.25
                                    // gives 4.375, stored as 4.38.
                                    Decimal valorDescontoTarifaSocial = linhaResgate.APP_ID == idAppEscolar50Gratuito ? Convert.ToDecimal(linhasDescontos[0]["VALORDESCONTO"]) / 2 : (linhasTarifaSocial != null && linhasTarifaSocial.Length > 0 && Convert.ToDecimal(linhasTarifaSocial[0]["VALORTARIFASOCIAL"]) != linhaResgate.VALORTARIFA ? Convert.ToDecimal(linhasDescontos[0]["VALORDESCONTO"]) : Convert.ToDecimal(linhasDescontos[0]["VALORDESCONTO"]) / 2);
                                    linhaResgate.VALORTARIFA = decimal.Round(linhaResgate.VALORTARIFA - valorDescontoTarifaSocial, 2, MidpointRounding.AwayFromZero);
                                    linhaResgate.QTYVALTOTAL = linhaResgate.QTYPSGTOTAL * linhaResgate.VALORTARIFA;
                                }
                            }

                            linha = 17;
                            ImportarResgate(linhaResgate, tabelaAplicacaoImportacaoResgate, tabelaEmpresaImportacaoResgate, DomCCTLocalResgate.Ônibus, (decimal)idTipoMovtoResgateOnibusNormalBinarioAtrazado, (decimal)idTipoMovtoResgateTerminalNormalBinarioAtrazado, cnn);
                            linha = 18;
                        }
                    }

                    // Reached once every row has been tried. Rows that failed are already in
                    // LOGERRO, so this entry marks the end of the pass, not that every row was
                    // written.
                    string mensagemSucesso = "Importação de Resgaste Realizada com Sucesso as " + DateTime.Now.ToString();
                    LOGERRO logSucesso = new LOGERRO();
                    logSucesso.Inserir(DateTime.Now, idEmpresa, idUsuario, "IM", (decimal)DomFuncionalidadeModuloIM.Importar_Resgate.GetHashCode(), "Importador CCT", "Importador CCT", "Final da Importação", mensagemSucesso, "", connectionStringVTMANAGER);

                    // Closed here on success; the finally closes it again, which OleDbConnection
                    // allows.
                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                // Writes back the last-import time read at the start of the tick.
                SetDataUltimaImportacaoResgate(dataHoraUltimaImportacaoResgateNormal, 0);
                EventLog.WriteEntry("Ocorreu um erro no serviço " + this.ServiceName + " [Importar Resgate] Erro Original: " + ex.Message, EventLogEntryType.Error);
                LOGERRO logErro = new LOGERRO();
                // The step marker goes in the extra field to show how far the pass got.
                logErro.Inserir(DateTime.Now, idEmpresa, idUsuario, "IM", (decimal)DomFuncionalidadeModuloIM.Importar_Resgate.GetHashCode(), "Importador CCT", "Importador CCT", "OnElapsedTime [Importar Resgate]", ex.Message, "Linha:" + linha.ToString(), connectionStringVTMANAGER);
            }
            finally
            {
                // cnn is still null when the pass failed before opening it.
                if (cnn != null)
                {
                    cnn.Close();
                }
            }


            // configOnElapsed was loaded before the normal pass saved its time. That does not
            // matter here, since that pass writes a different key.
            dataHoraUltimaImportacaoResgateIntegracao = Convert.ToDateTime(configOnElapsed.AppSettings.Settings["dataHoraUltimaImportacaoResgateIntegracao"].Value);
            
            try
            {

                // tipo 1 selects the integration day and hour lists.
                if (PodeImportarResgate(1))
                {
                    EventLog.WriteEntry("O Serviço " + this.ServiceName + " [Importar Resgate Integracao InterMunicipal] começou a ser executado ", EventLogEntryType.Information);

                    SetDataUltimaImportacaoResgate(DateTime.Now, 1);

                    // Integration movement types: bus and terminal, each not late and late. All
                    // four must exist for the pass to go on.
                    decimal? idTipoMovtoResgateIntegracaoBinarioNaoAtrazado = getIdTipoMovimentoResgate((decimal)DomCCTLocalResgate.Ônibus.GetHashCode(), (decimal)DomCCTTipoResgate.Integração.GetHashCode(), (decimal)DomCCTRegistroResgate.Binário.GetHashCode(), (decimal)Configuracoes.Classes.Dominio.DomSimNao.Não.GetHashCode());
                    decimal? idTipoMovtoResgateIntegracaoBinarioAtrazado = getIdTipoMovimentoResgate((decimal)DomCCTLocalResgate.Ônibus.GetHashCode(), (decimal)DomCCTTipoResgate.Integração.GetHashCode(), (decimal)DomCCTRegistroResgate.Binário.GetHashCode(), (decimal)Configuracoes.Classes.Dominio.DomSimNao.Sim.GetHashCode());
                    decimal? idTipoMovtoResgateTerminalIntegracaoBinarioNaoAtrazado = getIdTipoMovimentoResgate((decimal)DomCCTLocalResgate.Terminal.GetHashCode(), (decimal)DomCCTTipoResgate.Integração.GetHashCode(), (decimal)DomCCTRegistroResgate.Binário.GetHashCode(), (decimal)Configuracoes.Classes.Dominio.DomSimNao.Não.GetHashCode());
                    decimal? idTipoMovtoResgateTerminalIntegracaoBinarioAtrazado = getIdTipoMovimentoResgate((decimal)DomCCTLocalResgate.Terminal.GetHashCode(), (decimal)DomCCTTipoResgate.Integração.GetHashCode(), (decimal)DomCCTRegistroResgate.Binário.GetHashCode(), (decimal)Configuracoes.Classes.Dominio.DomSimNao.Sim.GetHashCode());

                    string id_Boarding_Status_Integracao = this.id_Boarding_Status_Integracao;
                    string ids_Empresas_Prodata_Importacao_Resgate = this.ids_Empresas_Prodata_Importacao_Resgate;
                    string ids_Aplicacao_Importacao_Resgate = this.ids_Aplicacao_Importacao_Resgate;

                    if (idTipoMovtoResgateIntegracaoBinarioNaoAtrazado == null)
                    {
                        throw new Exception("O tipo de Movimento (Tipo: InterMunicipal, Local: Ônibus, Registro: Binário, Atrazado: Não) não encontrado! Verifique o cadastro de Tipo de Movimento.");
                    }
                    else if (idTipoMovtoResgateIntegracaoBinarioAtrazado == null)
                    {
                        throw new Exception("O tipo de Movimento (Tipo: InterMunicipal, Local: Ônibus, Registro: Binário, Atrazado: Sim) não encontrado! Verifique o cadastro de Tipo de Movimento.");
                    }
                    else if (idTipoMovtoResgateTerminalIntegracaoBinarioNaoAtrazado == null)
                    {
                        throw new Exception("O tipo de Movimento (Tipo: InterMunicipal, Local: Terminal, Registro: Binário, Atrazado: Não) não encontrado! Verifique o cadastro de Tipo de Movimento.");
                    }
                    else if (idTipoMovtoResgateTerminalIntegracaoBinarioAtrazado == null)
                    {
                        throw new Exception("O tipo de Movimento (Tipo: InterMunicipal, Local: Terminal, Registro: Binário, Atrazado: Sim) não encontrado! Verifique o cadastro de Tipo de Movimento.");
                    }
                    else if (String.IsNullOrEmpty(ids_Empresas_Prodata_Importacao_Resgate))
                    {
                        throw new Exception("Nenhuma empresa de transporte está habilitada para a importação de dados! Verifique o cadastro de Empresas.");
                    }
                    else if (String.IsNullOrEmpty(ids_Aplicacao_Importacao_Resgate))
                    {
                        throw new Exception("Nenhuma aplicação está habilitada para a importação de dados! Verifique o cadastro de Aplicações.");
                    }
                    else if (String.IsNullOrEmpty(id_Boarding_Status_Integracao))
                    {
                        throw new Exception("O Parâmetro [idBoardingStatusIntegracao] está com o valor inválido. Verifique no arquivo de configurações.");
                    }

                    RESGATE resgateBilhetagem = new RESGATE();
                    // A new connection for this pass, opened before the query, unlike the normal
                    // pass. If the query throws, the finally closes it.
                    cnn = new OleDbConnection(connectionStringVTMANAGER);
                    cnn.Open();

                    DsRESGATE.INTEGRACAO_CONSULTADataTable dtIntegracaoPRODATA;

                    // Reads from midnight N days ago to midnight today, without the hour offsets
                    // of the normal pass; N is numDiasRetImportacaoResgateIntegracao. The donor
                    // and receiver table is passed unchanged.
                    dtIntegracaoPRODATA = resgateBilhetagem.GetResgateIntegracaoIntermunicipal_Prodata(
                      ids_Empresas_Prodata_Importacao_Resgate,
                      ids_Aplicacao_Importacao_Resgate,                      
                      id_Boarding_Status_Integracao,
                      idTipoMovtoResgateIntegracaoBinarioNaoAtrazado.ToString(),
                      DateTime.Today.AddDays(numDiasRetImportacaoResgateIntegracao * -1),
                      DateTime.Today,
                      tabelaTransfEntreEmpresasIntegracaoIntermunicipal,
                      connectionStringBilhetagem);

                    // Read once per pass, like the normal share table.
                    DataTable tbTerminalxEmpresa = tabelaTerminalxEmpresaImportacaoResgateIntegracaoIntermunicipal;

                    foreach (DsRESGATE.INTEGRACAO_CONSULTARow linhaIntegracao in dtIntegracaoPRODATA.Rows)
                    {
                        if (tbTerminalxEmpresa.Rows.Count > 0)
                        {
                            // Shares are matched by the origin company, with the same date filter
                            // that includes whole days as in the normal pass.
                            DataRow[] linhas = tbTerminalxEmpresa.Select("IDEMPRESATERMINAL = " + linhaIntegracao.COD_EMP_ORIGEM.ToString() + " AND DATAINI <= '" + Convert.ToDateTime(linhaIntegracao.DATA.ToString("dd/MM/yyyy")).ToString() + "' AND DATAFIM >= '" + Convert.ToDateTime(linhaIntegracao.DATA.ToString("dd/MM/yyyy")).ToString() + "'", "DATAINI DESC");

                            if (linhas != null && linhas.Length > 0)
                            {
                                decimal qtypsgtotaloriginal = linhaIntegracao.QTYPSGTOTAL;
                                decimal qtyvaltotaloriginal = linhaIntegracao.QTYVALTOTAL;
                                // Taken once, before the loop overwrites COD_EMP_ORIGEM.
                                linhaIntegracao.CODIGOEMPRESATERMINAL = linhaIntegracao.COD_EMP_ORIGEM;

                                // As in the normal pass, each matching entry imports its
                                // percentage of the original totals from the changed row.
                                foreach (DataRow linhaEmpresa in linhas)
                                {
                                    linhaIntegracao.IDTIPOMOVIMENTO = (decimal)idTipoMovtoResgateTerminalIntegracaoBinarioNaoAtrazado;
                                    linhaIntegracao.COD_EMP_ORIGEM = Convert.ToDecimal(linhaEmpresa["IDEMPRESA"]);
                                    linhaIntegracao.QTYPSGTOTAL = qtypsgtotaloriginal * Convert.ToDecimal(linhaEmpresa["PERCENTUAL"]) / 100;
                                    linhaIntegracao.QTYVALTOTAL = qtyvaltotaloriginal * Convert.ToDecimal(linhaEmpresa["PERCENTUAL"]) / 100;

                                    // Terminal path, passing the terminal integration type ids.
                                    ImportarResgateIntegracaoInterMunicipal(linhaIntegracao, tabelaAplicacaoImportacaoResgate, tabelaEmpresaImportacaoResgate, DomCCTLocalResgate.Terminal, (decimal)idTipoMovtoResgateTerminalIntegracaoBinarioNaoAtrazado, (decimal)idTipoMovtoResgateTerminalIntegracaoBinarioAtrazado, cnn);
                                }
                            }
                            else
                            {
                                // Selects without checking the schedule's Rows.Count, which works
                                // because its columns always exist. The discount rule here has no
                                // social-fare comparison and no negative-fare check. The student
                                // application gets half of VALORDESCONTO, and any other
                                // application the full amount; a fare of 4.50 with a discount of
                                // 1.00 gives 3.50, or 4.00 for the student application.
                                DataRow[] linhasDescontos = tabelaDescontoxEmpresa.Select("DATABASE <= '" + Convert.ToDateTime(linhaIntegracao.DATA.ToString("dd/MM/yyyy")).ToString() + "' AND IDEMPRESA = " + linhaIntegracao.COD_EMP_ORIGEM.ToString(), "DATABASE DESC");

                                if (linhasDescontos != null && linhasDescontos.Length > 0)
                                {
                                    Decimal valorDescontoTarifaSocial = linhaIntegracao.APP_ID == idAppEscolar50Gratuito ? Convert.ToDecimal(linhasDescontos[0]["VALORDESCONTO"]) / 2 : Convert.ToDecimal(linhasDescontos[0]["VALORDESCONTO"]);
                                    linhaIntegracao.VALORTARIFA = decimal.Round(linhaIntegracao.VALORTARIFA - valorDescontoTarifaSocial, 2, MidpointRounding.AwayFromZero);
                                    linhaIntegracao.QTYVALTOTAL = linhaIntegracao.QTYPSGTOTAL * linhaIntegracao.VALORTARIFA;
                                }

                                // Bus path, passing the bus integration type ids.
                                ImportarResgateIntegracaoInterMunicipal(linhaIntegracao, tabelaAplicacaoImportacaoResgate, tabelaEmpresaImportacaoResgate, DomCCTLocalResgate.Ônibus, (decimal)idTipoMovtoResgateIntegracaoBinarioNaoAtrazado, (decimal)idTipoMovtoResgateIntegracaoBinarioAtrazado, cnn);
                            }
                        }
                        else
                        {
                            // Same discount as the branch above, used when no terminal share table
                            // is configured.
                            DataRow[] linhasDescontos = tabelaDescontoxEmpresa.Select("DATABASE <= '" + Convert.ToDateTime(linhaIntegracao.DATA.ToString("dd/MM/yyyy")).ToString() + "' AND IDEMPRESA = " + linhaIntegracao.COD_EMP_ORIGEM.ToString(), "DATABASE DESC");

                            if (linhasDescontos != null && linhasDescontos.Length > 0)
                            {
                                Decimal valorDescontoTarifaSocial = linhaIntegracao.APP_ID == idAppEscolar50Gratuito ? Convert.ToDecimal(linhasDescontos[0]["VALORDESCONTO"]) / 2 : Convert.ToDecimal(linhasDescontos[0]["VALORDESCONTO"]);
                                linhaIntegracao.VALORTARIFA = decimal.Round(linhaIntegracao.VALORTARIFA - valorDescontoTarifaSocial, 2, MidpointRounding.AwayFromZero);
                                linhaIntegracao.QTYVALTOTAL = linhaIntegracao.QTYPSGTOTAL * linhaIntegracao.VALORTARIFA;
                            }
                            ImportarResgateIntegracaoInterMunicipal(linhaIntegracao, tabelaAplicacaoImportacaoResgate, tabelaEmpresaImportacaoResgate, DomCCTLocalResgate.Ônibus, (decimal)idTipoMovtoResgateIntegracaoBinarioNaoAtrazado, (decimal)idTipoMovtoResgateIntegracaoBinarioAtrazado, cnn);
                        }
                    }

                    // As in the normal pass, logged once the loop ends, whatever rows failed.
                    string mensagemSucesso = "Importação de Resgaste de Integrações InterMunicipais Realizada com Sucesso as " + DateTime.Now.ToString();
                    LOGERRO logSucesso = new LOGERRO();
                    logSucesso.Inserir(DateTime.Now, idEmpresa, idUsuario, "IM", (decimal)DomFuncionalidadeModuloIM.Importar_Integracao.GetHashCode(), "Importador CCT", "Importador CCT", "Final da Importação Integração InterMunicipal", mensagemSucesso, "", connectionStringVTMANAGER);

                    cnn.Close();
                }
            }
            catch (Exception ex)
            {
                // Writes back the integration last-import time. This error entry carries no step
                // marker.
                SetDataUltimaImportacaoResgate(dataHoraUltimaImportacaoResgateIntegracao, 1);
                EventLog.WriteEntry("Ocorreu um erro no serviço " + this.ServiceName + " [Importar Resgate Integração InterMunicipal] Erro Original: " + ex.Message, EventLogEntryType.Error);
                LOGERRO logErro = new LOGERRO();
                logErro.Inserir(DateTime.Now, idEmpresa, idUsuario, "IM", (decimal)DomFuncionalidadeModuloIM.Importar_Integracao.GetHashCode(), "Importador CCT", "Importador CCT", "OnElapsedTime [Importar Resgate Integração InterMunicipal]", ex.Message, "", connectionStringVTMANAGER);
            }
            finally
            {
                if (cnn != null)
                {
                    cnn.Close();
                }
            }

            // Turned back on only here, after both passes; their try blocks keep a failure inside
            // them from skipping this line.
            timer.Enabled = true;
        }

        /// <summary>
        /// Saves a last-import time into the executable's configuration file: tipo 0 writes the
        /// normal key and any other value the integration key. When the section is read-only or
        /// locked, nothing is written and no error is raised. The time is stored through
        /// Convert.ToString in the current culture.
        /// </summary>
        private void SetDataUltimaImportacaoResgate(DateTime data, decimal tipo)
        {

            // Its own load, so the save applies these keys on top of the file as it is now.
            System.Configuration.Configuration configSetData = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            System.Configuration.AppSettingsSection appSettingSection = configSetData.AppSettings;


            try
            {
                if (appSettingSection != null && (!appSettingSection.IsReadOnly() && !appSettingSection.SectionInformation.IsLocked))
                {
                    if (tipo == 0)
                    {
                        appSettingSection.Settings["dataHoraUltimaImportacaoResgateNormal"].Value = Convert.ToString(data);
                    }
                    else
                    {
                        appSettingSection.Settings["dataHoraUltimaImportacaoResgateIntegracao"].Value = Convert.ToString(data);
                    }
                    // Modified saves only the changed settings. RefreshSection clears the
                    // ConfigurationManager cache of the section, while Configuration objects
                    // already open, such as config, keep their loaded values.
                    configSetData.Save(System.Configuration.ConfigurationSaveMode.Modified);
                    System.Configuration.ConfigurationManager.RefreshSection("AppSettings");
                }
            }
            catch (Exception ex)
            {
                // The new exception carries the original stack trace inside its message text.
                throw new Exception(ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides from the clock alone whether a pass may run: today's weekday must be in the
        /// pass's day list and the current hour in its hour list. The saved last-import time plays
        /// no part, so every tick within a listed hour qualifies. With a 30-minute interval, a
        /// listed hour can run the pass twice.
        /// </summary>
        private bool PodeImportarResgate(decimal tipo)
        {
            bool result = false;
            try
            {
                // DayOfWeek counts Sunday as 0, so adding 1 gives the configured scale: Sunday 1,
                // Monday 2, and so on up to Saturday 7.
                int diaSemana = DateTime.Now.DayOfWeek.GetHashCode() + 1;

                // tipo 0 picks the normal lists; any other value picks the integration lists.
                foreach (string diaSemanaPermitido in tipo == 0 ? diasSemanaImportacaoResgateNormal.Split(';') : diasSemanaImportacaoResgateIntegracao.Split(';'))
                {
                    int diaSemanaPermitidoInt = Convert.ToInt16(diaSemanaPermitido);

                    if (diaSemana == diaSemanaPermitidoInt)
                    {
                        foreach (string horario in tipo == 0 ? horariosImportacaoResgateNormal.Split(';') : horariosImportacaoResgateIntegracao.Split(';'))
                        {
                            // Hours are compared with DateTime.Now.Hour, which runs from 0 to 23.
                            if (Convert.ToInt16(horario) == DateTime.Now.Hour)
                            {
                                result = true;
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception)
            {
                // A non-numeric entry ends the scan and returns what was found so far, which is
                // false unless an earlier entry already matched.
                return result;
            }
        }

        /// <summary>
        /// Writes one normal redemption record through the stored-procedure table adapter, inside
        /// its own transaction on the shared connection. It maps the record's source company and
        /// application to target ids, and the terminal company too when one is set and positive; an
        /// unmapped code throws a descriptive message. Any failure is rolled back and logged to
        /// LOGERRO and is not rethrown, so the caller's loop continues.
        /// </summary>
        private void ImportarResgate(
            DsRESGATE.RESGATE_CONSULTARow linhaResgate,
            DataTable dtAppProdataxAppVTManager,
            DataTable dtEmpProdataxEmpVTManager,
            DomCCTLocalResgate localResgate,
            decimal idTipoMovtoResgateOnibusNormalBinarioAtrazado,
            decimal idTipoMovtoResgateTerminalNormalBinarioAtrazado,
            OleDbConnection cnx)
        {
            OleDbTransaction tr = cnx.BeginTransaction();

            try
            {
                int idEmpresa;
                try
                {
                    // Select returns no rows for an unknown code, so indexing [0] throws, and the
                    // catch replaces that with the mapping message. With duplicate codes, the
                    // first row returned wins.
                    idEmpresa = (int)dtEmpProdataxEmpVTManager.Select("IDEMPRESAPRODATA = " + linhaResgate.CODIGOEMPRESA.ToString())[0]["IDEMPRESAVTMANAGER"];
                }
                catch
                {
                    throw new Exception("A Empresa no Banco PRODATA de Código [" + linhaResgate.CODIGOEMPRESA.ToString() + "] não possui uma empresa correspondente no Banco VT Manager. Verifique o cadastro de empresas de transporte.");
                }

                int idAplicacao;
                try
                {
                    idAplicacao = (int)dtAppProdataxAppVTManager.Select(" IDAPLICACAOPRODATA = " + linhaResgate.APP_ID.ToString())[0]["IDAPLICACAOVTMANAGER"];
                }
                catch
                {
                    throw new Exception("A Aplicação no Banco PRODATA de Código [" + linhaResgate.APP_ID.ToString() + "] não possui uma aplicação correspondente no Banco VT Manager. Verifique o cadastro de aplicações.");
                }


                int? idEmpresaTerminal = null;
                // Only rows handled by a terminal share carry CODIGOEMPRESATERMINAL; null or zero
                // means there is no terminal company.
                if (!linhaResgate.IsCODIGOEMPRESATERMINALNull() && linhaResgate.CODIGOEMPRESATERMINAL > 0)
                {
                    try
                    {
                        DataRow[] linhasDT = dtEmpProdataxEmpVTManager.Select("IDEMPRESAPRODATA = " + linhaResgate.CODIGOEMPRESATERMINAL.ToString());
                        idEmpresaTerminal = (int)linhasDT[0]["IDEMPRESAVTMANAGER"];
                    }
                    catch
                    {
                        throw new Exception("A Empresa Terminal no Banco PRODATA de Código [" + linhaResgate.CODIGOEMPRESATERMINAL.ToString() + "] não possui uma empresa correspondente no Banco VT Manager. Verifique o cadastro de empresas de transporte.");
                    }
                }

                SPMNTCCTMOVIMENTORESGATENORMALTableAdapter adp = new SPMNTCCTMOVIMENTORESGATENORMALTableAdapter();
                adp.Connection = cnx;
                adp.Transaction = tr;


                decimal? idTipoMovimentoVTManager = null;

                // Sends the row's own movement type plus the late type for its location, chosen by
                // localResgate: the bus late type for Ônibus and the terminal late type otherwise.
                adp.Insert(ref idTipoMovimentoVTManager,
                    idEmpresa,
                    linhaResgate.IDTIPOMOVIMENTO,
                    localResgate == DomCCTLocalResgate.Ônibus ? idTipoMovtoResgateOnibusNormalBinarioAtrazado : idTipoMovtoResgateTerminalNormalBinarioAtrazado,
                    linhaResgate.QTYVALTOTAL,
                    idUsuario,
                    idAplicacao,
                    (decimal)DomCCTTipoResgate.Normal.GetHashCode(),
                    (decimal)localResgate.GetHashCode(),
                    (decimal)DomCCTRegistroResgate.Binário.GetHashCode(),
                    linhaResgate.VALORTARIFA,
                    linhaResgate.QTYPSGTOTAL,
                    linhaResgate.DATA,
                    idEmpresaTerminal);

                // There is one committed transaction per call, so a failure on a later row leaves
                // earlier rows written.
                tr.Commit();


            }
            catch (Exception ex)
            {
                // Rolls back only this row's insert.
                tr.Rollback();
                // Built from the row after any share or discount was applied, so a terminal share
                // logs the receiving company's code.
                string informacoesAdicionais = "Data: " + linhaResgate.DATA.ToString("ddMMyyyy") + " | ID Empresa: " + linhaResgate.CODIGOEMPRESA.ToString() + " | Tipo Movto: " + linhaResgate.IDTIPOMOVIMENTO.ToString() + "| ID Aplic.: " + linhaResgate.APP_ID.ToString();

                LOGERRO log = new LOGERRO();
                // idEmpresa here is the configured property. The entry is written through the
                // connection string, not through cnx or tr.
                log.Inserir(DateTime.Now, idEmpresa, idUsuario, "IM", (decimal)DomFuncionalidadeModuloIM.Importar_Resgate.GetHashCode(), "Importador CCT", "Importador CCT", "Importar Resgate", ex.Message, informacoesAdicionais, connectionStringVTMANAGER);
            }

            finally
            {
                // Disposed once the transaction has been committed or rolled back.
                tr.Dispose();
            }
        }

        /// <summary>
        /// Writes one inter-municipal integration record in its own transaction on the shared
        /// connection. Half the passengers are valued at the tariff's VALOR2 for the application
        /// and rounded fare, giving the social-fare part, and the rest of the total becomes the
        /// debit. Origin, destination, application and the optional terminal company are mapped as
        /// in ImportarResgate. Failures, including a missing tariff, are rolled back and logged,
        /// not rethrown.
        /// </summary>
        private void ImportarResgateIntegracaoInterMunicipal(DsRESGATE.INTEGRACAO_CONSULTARow linhaIntegracao,
            DataTable dtAppProdataxAppVTManager,
            DataTable dtEmpProdataxEmpVTManager,
            DomCCTLocalResgate localResgate,
            decimal idTipoMovtoResgateIntegracaoBinarioNaoAtrazado,
            decimal idTipoMovtoResgateIntegracaoBinarioAtrazado,
            OleDbConnection cnx)
        {
            OleDbTransaction tr = cnx.BeginTransaction();
            try
            {

                // For example, 10 passengers with a fare of 4.499 rounded to 4.50 and a VALOR2 of
                // 2.00 give (10 / 2) * 2.00 = 10.00. An odd count halves to a fraction: 5
                // passengers give 2.5 * 2.00 = 5.00.
                decimal valorTarifaSocial = ((linhaIntegracao.QTYPSGTOTAL / 2) * GetValorTarifa2(linhaIntegracao.APP_ID, decimal.Round(linhaIntegracao.VALORTARIFA, 2, MidpointRounding.AwayFromZero), linhaIntegracao.DATA));
                // The debit is the rest of the total: 45.00 - 10.00 = 35.00 in the example above.
                Decimal qtyValTotalDebito = linhaIntegracao.QTYVALTOTAL - valorTarifaSocial;

                int idEmpresaOrigem;
                try
                {
                    idEmpresaOrigem = (int)dtEmpProdataxEmpVTManager.Select("IDEMPRESAPRODATA = " + linhaIntegracao.COD_EMP_ORIGEM.ToString())[0]["IDEMPRESAVTMANAGER"];
                }
                catch
                {
                    throw new Exception("A Empresa de Origem no Banco PRODATA de Código [" + linhaIntegracao.COD_EMP_ORIGEM.ToString() + "] não possui uma empresa correspondente no Banco VT Manager. Verifique o cadastro de empresas de transporte.");
                }

                int idEmpresaDestino;
                try
                {
                    idEmpresaDestino = (int)dtEmpProdataxEmpVTManager.Select("IDEMPRESAPRODATA = " + linhaIntegracao.COD_EMP_DESTINO.ToString())[0]["IDEMPRESAVTMANAGER"];
                }
                catch
                {
                    throw new Exception("A Empresa de Destino no Banco PRODATA de Código [" + linhaIntegracao.COD_EMP_DESTINO.ToString() + "] não possui uma empresa correspondente no Banco VT Manager. Verifique o cadastro de empresas de transporte.");
                }

                int idAplicacao;
                try
                {
                    idAplicacao = (int)dtAppProdataxAppVTManager.Select(" IDAPLICACAOPRODATA = " + linhaIntegracao.APP_ID.ToString())[0]["IDAPLICACAOVTMANAGER"];
                }
                catch
                {
                    throw new Exception("A Aplicação no Banco PRODATA de Código [" + linhaIntegracao.APP_ID.ToString() + "] não possui uma aplicação correspondente no Banco VT Manager. Verifique o cadastro de aplicações.");
                }

                int? idEmpresaTerminal = null;
                // Here any terminal code that is not null is mapped; there is no check for a
                // positive value as in ImportarResgate.
                if (!linhaIntegracao.IsCODIGOEMPRESATERMINALNull())
                {
                    try
                    {
                        DataRow[] linhasDT = dtEmpProdataxEmpVTManager.Select("IDEMPRESAPRODATA = " + linhaIntegracao.CODIGOEMPRESATERMINAL.ToString());
                        idEmpresaTerminal = (int)linhasDT[0]["IDEMPRESAVTMANAGER"];
                    }
                    catch
                    {
                        throw new Exception("A Empresa Terminal no Banco PRODATA de Código [" + linhaIntegracao.CODIGOEMPRESATERMINAL.ToString() + "] não possui uma empresa correspondente no Banco VT Manager. Verifique o cadastro de empresas de transporte.");
                    }
                }

                SPMNTCCTMOVIMENTORESGATEINTERTableAdapter adp = new SPMNTCCTMOVIMENTORESGATEINTERTableAdapter();
                adp.Connection = cnx;
                adp.Transaction = tr;

                decimal? idTipoMovimentoVTManager = null;
                // Passes both integration type ids given by the caller, the origin company as the
                // main company and the destination separately, together with the debit and
                // social-fare values computed above.
                adp.Insert(ref idTipoMovimentoVTManager,
                idEmpresaOrigem,
                   idTipoMovtoResgateIntegracaoBinarioNaoAtrazado,
                   idTipoMovtoResgateIntegracaoBinarioAtrazado,
                   qtyValTotalDebito,
                   idUsuario,
                   idAplicacao,
                   (decimal)DomCCTTipoResgate.Integração.GetHashCode(),
                   (decimal)localResgate.GetHashCode(),
                   (decimal)DomCCTRegistroResgate.Binário.GetHashCode(),
                   linhaIntegracao.VALORTARIFA,
                   linhaIntegracao.QTYPSGTOTAL,
                   linhaIntegracao.DATA,
                   idEmpresaDestino,
                   valorTarifaSocial,
                   idEmpresaTerminal);
                tr.Commit();

            }
            catch (Exception ex)
            {
                tr.Rollback();
                // Ends with "Integração: 1" so these entries can be told apart from normal ones.
                string informacoesAdicionais = "Data: " + linhaIntegracao.DATA.ToString("ddMMyyyy") + " | ID Empresa: " + linhaIntegracao.COD_EMP_ORIGEM.ToString() + " | ID Aplic.: " + linhaIntegracao.APP_ID.ToString() + " | Integração: 1";

                LOGERRO log = new LOGERRO();
                // Logged under Importar_Integracao, with its own source labels.
                log.Inserir(DateTime.Now, idEmpresa, idUsuario, "IM", (decimal)DomFuncionalidadeModuloIM.Importar_Integracao.GetHashCode(), "Importador", "Importador", "Importar Resgate de Integração InterMunicipal", ex.Message, informacoesAdicionais, connectionStringVTMANAGER);
            }
            finally
            {
                tr.Dispose();
            }
        }

        /// <summary>
        /// Builds an HTML mail and sends it through EmailHelper. enviaEmailCliente picks the
        /// recipient, sender name, subject and success text meant either for the client or for the
        /// error address. erro then replaces the sender, subject and body with the error ones and
        /// msgErro, but keeps the recipient already chosen. Any failure, including reading
        /// settings, is caught and written to the event log.
        /// </summary>
        private void EnviarEmail(bool erro, string msgErro)
        {
            string email = string.Empty;
            string remetente = string.Empty;
            string assunto = string.Empty;
            string conteudo = string.Empty;

            try
            {
                if (enviaEmailCliente)
                {
                    email = destinatario;
                    remetente = nomeRemetente;
                    assunto = this.assunto;
                    // The send time is formatted as dd/MM/yyyy 'às' HH:mm'h', where the quoted
                    // parts are kept as literal text.
                    conteudo = "<p class='ecxMsoNormal'>Prezado Cliente,</p> " +
                    "<p class='ecxMsoNormal'>Informamos que a sincronização de dados entre os bancos de dados PRODATA e VTMANAGER  foi realizada com sucesso.</p>" +
                    "<p class='ecxMsoNormal'><strong>Data e Hora da Sincronização: </strong><span style='COLOR: red'> &nbsp;<strong>" + DateTime.Now.ToString("dd/MM/yyyy 'às' HH:mm'h'") + "</strong></span></p>" +
                    "<p class='ecxMsoNormal'>&nbsp;</p>" +
                    "<p class='ecxMsoNormal'>Esse email foi enviado automaticamente pelo sistema, por favor não responda.</p>" +
                    "<p class='ecxMsoNormal'>&nbsp;</p>" +
                    "<p class='ecxMsoNormal'>Cordialmente,</p>" +
                    "<p class='ecxMsoNormal'><span style='FONT-FAMILY: 'Verdana', 'sans-serif'; FONT-SIZE: 10pt'>&nbsp;</span></p>" +
                    "<p class='ecxMsoNormal'><span style='FONT-FAMILY: 'Verdana', 'sans-serif'; FONT-SIZE: 10pt'>Pribevio - Soluções em TI.<br /></span><span style='FONT-FAMILY: Wingdings; FONT-SIZE: 7.5pt'>(</span><span style='FONT-FAMILY: 'Times New Roman', 'serif'; FONT-SIZE: 12pt'> </span><span style='FONT-FAMILY: 'Verdana', 'sans-serif'; FONT-SIZE: 7.5pt'>&nbsp;(00)5550-0100 </span><span style='FONT-FAMILY: 'Verdana', 'sans-serif'; FONT-SIZE: 7.5pt'><br /></span></p>";
                }
                else
                {
                    email = destinatarioErro;
                    remetente = nomeRemetenteErro;
                    // This subject is built from the sender name, not from the assunto setting.
                    assunto = "Sincronização de Dados " + nomeRemetenteErro;
                    conteudo = "<p class='ecxMsoNormal'>Informamos que a sincronização de dados entre os bancos de dados PRODATA e VTMANAGER  foi realizado com sucesso.</p>" +
                    "<p class='ecxMsoNormal'><strong>Data e Hora do Backup: </strong><span style='COLOR: red'> &nbsp;<strong>" + DateTime.Now.ToString("dd/MM/yyyy 'às' HH:mm'h'") + "</strong></span></p>" +
                    "<p class='ecxMsoNormal'>&nbsp;</p>" +
                    "<p class='ecxMsoNormal'>Esse email foi enviado automaticamente pelo sistema, por favor não responda.</p>";
                }

                // For an error mail, only the recipient from the branch above is kept.
                if (erro)
                {
                    remetente = nomeRemetenteErro;
                    assunto = this.assuntoErro;
                    conteudo = "<p class='ecxMsoNormal'><strong>Data e Hora: </strong>" + DateTime.Now.ToString("dd/MM/yyyy 'às' HH:mm'h'") + "<p class='ecxMsoNormal'><strong>Erro Original: </strong>" + msgErro;
                }

                if (conteudo != string.Empty)
                {
                    // The host emailSMTP and port 587 are passed together with the loginEmail and
                    // senhaEmail settings.
                    EmailHelper classe = new EmailHelper(loginEmail, remetente, email, null, assunto, conteudo, true, MailPriority.Normal, emailSMTP, loginEmail, senhaEmail, 587, false, null);
                    classe.EnviarEmail();

                    EventLog.WriteEntry("O serviço " + this.ServiceName + " enviou o Email para os destinatários.", EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                // The single-argument WriteEntry records this as an Information entry.
                EventLog.WriteEntry("Ocorreu um erro no serviço " + this.ServiceName + " Erro Original: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Releases components when disposing, and base.Dispose runs in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the service name, which ServiceBase also uses as the source of its EventLog
        /// entries.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "VTManager.CCT.Importador";
        }
    }
}
