/*
 * Builds Oracle aggregation queries over fare-validation data and returns typed DataTables of
 * totals per company and day. Each method puts a select list in sbCampos and a derived table TB in
 * sbTabelas. It then passes both, an ordering string and the connection string to READ.Pesquisar,
 * along with the typed table that it returns. Optional DataTables of company remappings become SQL
 * CASE expressions, so totals can be credited to a different company than the one on the source
 * record. The third method reads a different set of session tables and pivots each result row into
 * eight rows of the same shape the first method returns; the methods share no state.
 */
using System;
using System.Data;
using System.Text;
using Utils.Classes;

namespace CCT_Importador.Classes.Resgate
{
    public class RESGATE
    {
        /// <summary>
        /// Sums passenger quantities and values per company, financial day, application and fare.
        /// idAplicacao and idEmpresa are pasted raw inside IN ( ), so they must be comma-separated
        /// numeric literals such as "12,15". idStatusIntegracao is a single value, and rows with
        /// that BS_ID are excluded.
        /// </summary>
        public DsRESGATE.RESGATE_CONSULTADataTable GetResgate_Prodata(string idEmpresa, string idAplicacao, string idStatusIntegracao, string idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado, DataTable dtLinhaxEmpresa, DateTime dataIni, DateTime dataFim, string connectionString)
        {
            try
            {
                using (DsRESGATE.RESGATE_CONSULTADataTable dtResgateOnibusNormalBinario = new DsRESGATE.RESGATE_CONSULTADataTable())
                {
                    StringBuilder sbCampos = new StringBuilder();
                    StringBuilder sbTabelas = new StringBuilder();

                    // The outer select list reads only aliases produced inside TB, so any column
                    // renamed in sbTabelas must also be renamed here and in the ordering string
                    // passed to Pesquisar.
                    sbCampos.AppendLine("CODIGOEMPRESA,");
                    sbCampos.AppendLine("DATA AS DATA, ");
                    sbCampos.AppendLine("APP_ID, ");
                    sbCampos.AppendLine("VALORTARIFA, ");
                    // The movement type is emitted as a constant string literal on every row.
                    // Quotes are doubled so O'X becomes 'O''X', and null becomes an empty literal.
                    sbCampos.AppendLine("'" + (idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado ?? string.Empty).Replace("'", "''") + "' AS IDTIPOMOVIMENTO, ");
                    // The outer SUMs re-aggregate the inner SUMs because the inner query also
                    // groups by line. Several lines remapped to the same company collapse into one
                    // row here.
                    sbCampos.AppendLine("SUM(QTYPSGTOTAL) AS QTYPSGTOTAL, ");
                    sbCampos.AppendLine("SUM(QTYVALTOTAL) AS QTYVALTOTAL ");

                    sbTabelas.AppendLine("(");
                    sbTabelas.AppendLine("SELECT ");

                    // With a mapping table, every trip on a listed line is credited to that row's
                    // IDEMPRESA, and unlisted lines keep the file's TP_ID. With a null or empty
                    // table, every trip keeps TP_ID.
                    if (dtLinhaxEmpresa != null && dtLinhaxEmpresa.Rows.Count > 0)
                    {
                        sbTabelas.AppendLine("  CASE ");

                        foreach (DataRow dr in dtLinhaxEmpresa.Rows)
                        {
                            // Example: a row NUMLINHA "101", IDEMPRESA 7 emits WHEN
                            // LD.LD_DESCSHORT = '101' THEN 7, so a line-101 trip filed under
                            // company 3 counts for 7. CASE takes the first matching WHEN, so with
                            // duplicate NUMLINHA values the earliest DataTable row wins. IDEMPRESA
                            // is inserted unquoted and must be numeric.
                            sbTabelas.AppendLine("    WHEN LD.LD_DESCSHORT = '" + dr["NUMLINHA"].ToString().Replace("'", "''") + "' THEN " + dr["IDEMPRESA"].ToString());
                        }

                        sbTabelas.AppendLine("    ELSE UDFIL.TP_ID ");
                        sbTabelas.AppendLine("  END AS CODIGOEMPRESA, ");
                    }
                    else
                    {
                        sbTabelas.AppendLine("  UDFIL.TP_ID AS CODIGOEMPRESA, ");
                    }

                    // TRUNC removes the time of day, so every trip of one financial date lands in
                    // the same DATA group.
                    sbTabelas.AppendLine("  TRUNC(UDSRV.UDS_DTFINANCIAL) AS DATA, ");
                    sbTabelas.AppendLine("  LD.LD_DESCSHORT, ");
                    sbTabelas.AppendLine("  UDTDT.APP_ID, ");
                    sbTabelas.AppendLine("  UDTDT.FAREVALUE AS VALORTARIFA, ");
                    sbTabelas.AppendLine("  SUM(UDTDT.TDT_QTYPSG) AS QTYPSGTOTAL, ");
                    sbTabelas.AppendLine("  SUM(UDTDT.TDT_QTYVAL) AS QTYVALTOTAL ");
                    sbTabelas.AppendLine("FROM ");
                    sbTabelas.AppendLine("  USAGEDATAFILE UDFIL ");
                    sbTabelas.AppendLine("  INNER JOIN USAGEDATASERVICE UDSRV ON UDFIL.UDF_ID = UDSRV.UDF_ID ");
                    sbTabelas.AppendLine("  INNER JOIN USAGEDATATRIPMT UDTMT ON UDSRV.UDS_ID = UDTMT.UDS_ID ");
                    // Each file has services, each service has trip masters, and each trip master
                    // has detail rows holding the application, fare and quantities. The last join
                    // attaches the line used for remapping.
                    sbTabelas.AppendLine("  INNER JOIN USAGEDATATRIPDT UDTDT ON UDTDT.UDTM_ID = UDTMT.UDTM_ID ");
                    sbTabelas.AppendLine("  INNER JOIN LINEDETAILS LD ON UDTMT.LD_ID = LD.LD_ID ");
                    sbTabelas.AppendLine("WHERE ");
                    sbTabelas.AppendLine("  UDTDT.APP_ID IN ( " + idAplicacao + ") ");
                    sbTabelas.AppendLine("  AND UDFIL.TP_ID IN ( " + idEmpresa + ") ");
                    sbTabelas.AppendLine("  AND UDTDT.BS_ID <> " + idStatusIntegracao);
                    // The period filter uses UDS_STADATE_VINC_COB, not the financial date used for
                    // DATA. A trip can therefore fall inside the range yet be grouped under a day
                    // outside it. Bounds keep minutes but drop seconds, and BETWEEN includes both
                    // ends.
                    sbTabelas.AppendLine("  AND UDSRV.UDS_STADATE_VINC_COB BETWEEN TO_DATE('" + dataIni.ToString("dd/MM/yyyy HH:mm") + "','DD/MM/YYYY HH24:MI') AND TO_DATE('" + dataFim.ToString("dd/MM/yyyy HH:mm") + "','DD/MM/YYYY HH24:MI') ");
                    // Grouping uses the raw TP_ID plus the line rather than the CASE result, so
                    // rows for each line reach the outer query separately before remapping merges
                    // them.
                    sbTabelas.AppendLine("  GROUP BY UDFIL.TP_ID, TRUNC(UDSRV.UDS_DTFINANCIAL), LD.LD_DESCSHORT, UDTDT.APP_ID, UDTDT.FAREVALUE ");
                    sbTabelas.AppendLine(") ");
                    sbTabelas.AppendLine("TB ");
                    // The second grouping is by the remapped company. Without it, two lines
                    // remapped to one company would stay as separate rows.
                    sbTabelas.AppendLine("GROUP BY CODIGOEMPRESA, DATA, APP_ID, VALORTARIFA ");

                    var cpq = new READ.CamposPesq2(READ.CamposPesq2.SentencaBancoEnum.Oracle);

                    // The ordering string sorts the final rows by day, then company, application
                    // and fare.
                    Utils.Classes.READ.Pesquisar(dtResgateOnibusNormalBinario, sbTabelas.ToString(), cpq, sbCampos.ToString(), "DATA, CODIGOEMPRESA, APP_ID, VALORTARIFA", null, connectionString);

                    return dtResgateOnibusNormalBinario;
                }
            }

            catch (Exception ex)
            {
                // Any failure reaches the caller as a plain Exception carrying only the original
                // message text.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Counts integration validations, those with CU_TSN above 1, and pairs each one with the
        /// original boarding validation returned by ITG_GETTPIDTRANSACTIONORIG. The origin company
        /// comes from the original validation's file, and the destination company from the later
        /// validation's file. Parameter formats match the first method.
        /// </summary>
        public DsRESGATE.INTEGRACAO_CONSULTADataTable GetResgateIntegracaoIntermunicipal_Prodata(string idEmpresa, string idAplicacao, string idStatusIntegracao, string idTipoMovtoResgateOnibusInterBinarioNaoAtrazado, DateTime dataIni, DateTime dataFim, DataTable dtIntegracaoIntermunicipalTransfEntreEmpresas, string connectionString)
        {
            try
            {
                using (DsRESGATE.INTEGRACAO_CONSULTADataTable dtResgateOnibusIntegracaoIntermunicipalLiquidaEntreEmpresas = new DsRESGATE.INTEGRACAO_CONSULTADataTable())
                {
                    StringBuilder sbCampos = new StringBuilder();
                    sbCampos.AppendLine("TB.COD_EMP_ORIGEM, ");
                    sbCampos.AppendLine("TB.COD_EMP_DESTINO, ");
                    sbCampos.AppendLine("TB.DATA, ");
                    sbCampos.AppendLine("TB.APP_ID, ");
                    sbCampos.AppendLine("TB.VALORTARIFA, ");
                    // This is the same constant movement-type literal as in the first method, with
                    // the same quote doubling and null handling.
                    sbCampos.AppendLine("'" + (idTipoMovtoResgateOnibusInterBinarioNaoAtrazado ?? string.Empty).Replace("'", "''") + "' AS IDTIPOMOVIMENTO, ");
                    // Each TB row is one validation, and VALORTARIFA is a grouping key. COUNT(*)
                    // is therefore the passenger count, and the sum equals count times fare, so 4
                    // validations at fare 4.50 give 4 and 18.00.
                    sbCampos.AppendLine("COUNT(*) AS QTYPSGTOTAL, ");
                    sbCampos.AppendLine("SUM(TB.VALORTARIFA) AS QTYVALTOTAL ");

                    StringBuilder sbTabelas = new StringBuilder();
                    sbTabelas.AppendLine("(");
                    sbTabelas.AppendLine("   SELECT ");

                    //Tratamento do codigo da empresa de origem - Realiza troca da transferencia para disposicao contabil se existir
                    if (dtIntegracaoIntermunicipalTransfEntreEmpresas != null && dtIntegracaoIntermunicipalTransfEntreEmpresas.Rows.Count > 0)
                    {
                        sbTabelas.AppendLine("  CASE ");

                        // Example: a row IDEMPRESADOADORA 5, IDEMPRESARECEPTORA 9 emits WHEN
                        // UDF_ORIG.TP_ID = 5 THEN 9. Both values go in unquoted, so they must be
                        // numeric, and with duplicate donors the first row wins.
                        foreach (DataRow dr in dtIntegracaoIntermunicipalTransfEntreEmpresas.Rows)
                        {
                            sbTabelas.AppendLine("    WHEN UDF_ORIG.TP_ID = " + dr["IDEMPRESADOADORA"].ToString() + " THEN " + dr["IDEMPRESARECEPTORA"].ToString());
                        }

                        sbTabelas.AppendLine("    ELSE UDF_ORIG.TP_ID ");
                        sbTabelas.AppendLine("  END AS COD_EMP_ORIGEM, ");
                    }
                    else
                    {
                        sbTabelas.AppendLine("   UDF_ORIG.TP_ID AS COD_EMP_ORIGEM, ");
                    }

                    //Tratamento do codigo da empresa de destino - Realiza troca da transferencia para disposicao contabil se existir
                    if (dtIntegracaoIntermunicipalTransfEntreEmpresas != null && dtIntegracaoIntermunicipalTransfEntreEmpresas.Rows.Count > 0)
                    {
                        sbTabelas.AppendLine("  CASE ");

                        foreach (DataRow dr in dtIntegracaoIntermunicipalTransfEntreEmpresas.Rows)
                        {
                            // The same mapping table is applied to the destination on its own. A
                            // journey with donor 5 on both sides is reported as 9 to 9, and a
                            // donor on only one side changes only that side.
                            sbTabelas.AppendLine("    WHEN UDF.TP_ID = " + dr["IDEMPRESADOADORA"].ToString() + " THEN " + dr["IDEMPRESARECEPTORA"].ToString());
                        }

                        sbTabelas.AppendLine("    ELSE UDF.TP_ID ");
                        sbTabelas.AppendLine("  END AS COD_EMP_DESTINO, ");
                    }
                    else
                    {
                        sbTabelas.AppendLine("   UDF.TP_ID AS COD_EMP_DESTINO, ");
                    }

                    // DATA is the financial day of the later integration validation, not of the
                    // original boarding.
                    sbTabelas.AppendLine("   TRUNC(UDS.UDS_DTFINANCIAL) AS DATA, ");
                    //Verifica a viagem de integração entre empresas
                    sbTabelas.AppendLine("   CUVP.APP_ID, ");
                    //Tarifa normal
                    sbTabelas.AppendLine("   CUVP_ORIG.CU_FAREVALUE AS VALORTARIFA ");

                    //Pesquisa as validações de integração, vindas dessa empresa que terão origem em outra, mas não foram integradas como INTEGRADAS OPERADORA
                    sbTabelas.AppendLine("   FROM CARDUSAGEVALIDPASSENGERS CUVP ");
                    // These joins lead from the integration validation to its own file. UDF.TP_ID
                    // is the destination company before remapping.
                    sbTabelas.AppendLine("   JOIN USAGEDATATRIPMT UDTM ON UDTM.UDTM_ID = CUVP.UDTM_ID ");
                    sbTabelas.AppendLine("   JOIN USAGEDATASERVICE UDS ON UDS.UDS_ID = UDTM.UDS_ID ");
                    sbTabelas.AppendLine("   JOIN USAGEDATAFILE UDF ON UDF.UDF_ID = UDS.UDF_ID ");
                    sbTabelas.AppendLine("   JOIN LINEDETAILS LD ON LD.LD_ID = CUVP.LD_ID ");
                    sbTabelas.AppendLine("   JOIN LINEMT LM ON LM.LM_ID = LD.LM_ID ");
                    //Localiza a validação original (tarifa normal de embarque) para capturar os valores
                    sbTabelas.AppendLine("   JOIN CARDUSAGEVALIDPASSENGERS CUVP_ORIG ON CUVP_ORIG.CUVP_ID = ITG_GETTPIDTRANSACTIONORIG(09001, CUVP.ISS_ID, CUVP.CD_ID, CUVP.CRD_SNR, CUVP.APP_ISS_ID, CUVP.APP_ID, CUVP.CU_TSN, LOC_CODE, LM.LR_ID, 2) ");
                    // The original validation's trip master, service and file give UDF_ORIG.TP_ID.
                    // These are inner joins, so an integration whose original is not found
                    // produces no row at all.
                    sbTabelas.AppendLine("   JOIN USAGEDATATRIPMT UDTM_ORIG ON UDTM_ORIG.UDTM_ID = CUVP_ORIG.UDTM_ID ");
                    sbTabelas.AppendLine("   JOIN USAGEDATASERVICE UDS_ORIG ON UDS_ORIG.UDS_ID = UDTM_ORIG.UDS_ID ");
                    sbTabelas.AppendLine("   JOIN USAGEDATAFILE UDF_ORIG ON UDF_ORIG.UDF_ID = UDS_ORIG.UDF_ID ");

                    // Unlike the first method, only the date part of dataIni and dataFim is used.
                    // If UDS_DTFINANCIAL holds a time of day, rows after midnight on dataFim's day
                    // fall outside the range.
                    sbTabelas.AppendLine("   WHERE UDS.UDS_DTFINANCIAL BETWEEN TO_DATE('" + dataIni.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') AND TO_DATE('" + dataFim.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') ");
                    sbTabelas.AppendLine("   AND CUVP.CUT_ID = 1 ");
                    // Here the status must equal idStatusIntegracao, while the first method
                    // excludes that status.
                    sbTabelas.AppendLine("   AND CUVP.BS_ID = " + idStatusIntegracao);
                    sbTabelas.AppendLine("   AND CUVP.CU_TSN > 1 "); //Sequencial deve ser maior que a tarifa normal de embarque (1)
                    sbTabelas.AppendLine("   AND CUVP.APP_ID IN ( " + idAplicacao + ") ");
                    // A row is kept when either side belongs to the requested companies, so each
                    // company sees both incoming and outgoing integrations. The test uses the raw
                    // TP_IDs, before any remapping.
                    sbTabelas.AppendLine("   AND ((UDF_ORIG.TP_ID IN ( " + idEmpresa + ")) OR (UDF.TP_ID IN ( " + idEmpresa + "))) ");
                    sbTabelas.AppendLine("   AND CUVP.LD_ID <> 246 "); //Nao pega a integração BRT
                    // Sorting inside the derived table does not fix the order of the grouped
                    // result. The final order comes from the string passed to Pesquisar.
                    sbTabelas.AppendLine("   ORDER BY CUVP.ISS_ID, CUVP.CD_ID, CUVP.CRD_SNR, CUVP.APP_ISS_ID, CUVP.APP_ID, CUVP.CU_TSN ");
                    sbTabelas.AppendLine(") ");
                    sbTabelas.AppendLine("TB ");
                    // Rows whose origin company or original fare is null are dropped before
                    // grouping, so they never reach COUNT or SUM.
                    sbTabelas.AppendLine("WHERE (TB.COD_EMP_ORIGEM IS NOT NULL) AND (TB.VALORTARIFA IS NOT NULL) ");
                    sbTabelas.AppendLine("GROUP BY TB.COD_EMP_ORIGEM, TB.COD_EMP_DESTINO, TB.DATA, TB.APP_ID, TB.VALORTARIFA ");

                    var cpq = new READ.CamposPesq2(READ.CamposPesq2.SentencaBancoEnum.Oracle);

                    // The final rows are sorted by day, origin company, application and fare. The
                    // destination company is not a sort key, so its order within those keys is not
                    // set.
                    Utils.Classes.READ.Pesquisar(dtResgateOnibusIntegracaoIntermunicipalLiquidaEntreEmpresas, sbTabelas.ToString(), cpq, sbCampos.ToString(), "TB.DATA, TB.COD_EMP_ORIGEM, TB.APP_ID, TB.VALORTARIFA", null, connectionString);

                    return dtResgateOnibusIntegracaoIntermunicipalLiquidaEntreEmpresas;
                }
            }

            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// Reads passenger session totals per vehicle company and day and returns them in the same
        /// RESGATE_CONSULTA shape as GetResgate_Prodata. The movement type here is a decimal and is
        /// copied into each row unchanged.
        /// </summary>
        public DsRESGATE.RESGATE_CONSULTADataTable GetResgate_DataProm(string idEmpresa, decimal idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado, DateTime dataIni, DateTime dataFim, string connectionString)
        {
            try
            {
                // This intermediate table holds one row per company and day, with a fare, quantity
                // and value column for each of eight categories.
                using (DsRESGATE.RESGATE_DATAPROMDataTable dtResgatexProdataPromValePadraoDetalhe = new DsRESGATE.RESGATE_DATAPROMDataTable())
                {
                    StringBuilder sbCampos = new StringBuilder();
                    StringBuilder sbTabelas = new StringBuilder();

                    sbCampos.AppendLine("CODIGOEMPRESA,");
                    sbCampos.AppendLine("DATA AS DATA, ");
                    // Every VALTARIFA_* column is the constant 0, so each row built from it later
                    // carries a fare of 0.
                    sbCampos.AppendLine("0 AS VALTARIFA_PAGANTE, ");
                    sbCampos.AppendLine("SUM(QTDEPAGANTES) AS QTD_PAGANTE, ");
                    sbCampos.AppendLine("SUM(VLRPAGANTES) AS VAL_PAGANTE, ");
                    sbCampos.AppendLine("0 AS VALTARIFA_COMUM, ");
                    sbCampos.AppendLine("SUM(QTDEVALESCOMUM) AS QTD_COMUM, ");
                    sbCampos.AppendLine("SUM(VLRVALESCOMUM) AS VAL_COMUM, ");
                    sbCampos.AppendLine("0 AS VALTARIFA_VT, ");
                    sbCampos.AppendLine("SUM(QTDEVALESTRANSPORTE) AS QTD_VT, ");
                    sbCampos.AppendLine("SUM(VLRVALESTRANSPORTE) AS VAL_VT, ");
                    sbCampos.AppendLine("0 AS VALTARIFA_ESCOLAR, ");
                    sbCampos.AppendLine("SUM(QTDEVALESESTUDANTE) AS QTD_ESCOLAR, ");
                    sbCampos.AppendLine("SUM(VLRVALESESTUDANTE) AS VAL_ESCOLAR, ");
                    sbCampos.AppendLine("0 AS VALTARIFA_ISENTO, ");
                    sbCampos.AppendLine("SUM(QTDEVALESISENTO) AS QTD_ISENTO, ");
                    sbCampos.AppendLine("SUM(VLRVALESISENTO) AS VAL_ISENTO, ");
                    sbCampos.AppendLine("0 AS VALTARIFA_INTEGRACAO, ");
                    sbCampos.AppendLine("SUM(QTDEINTEGRACOES) AS QTD_INTEGRACAO, ");
                    sbCampos.AppendLine("SUM(VLRINTEGRACOES) AS VAL_INTEGRACAO, ");
                    sbCampos.AppendLine("0 AS VALTARIFA_OUTROS, ");
                    sbCampos.AppendLine("SUM(QTDEOUTROSSISTEMAS) AS QTD_OUTROS, ");
                    sbCampos.AppendLine("SUM(VLROUTROSSISTEMAS) AS VAL_OUTROS,  ");
                    sbCampos.AppendLine("0 AS VALTARIFA_GIROSLIB, ");
                    sbCampos.AppendLine("SUM(QTDEGIROSEMLIBERACAO) AS QTD_GIROSLIB, ");
                    sbCampos.AppendLine("SUM(VLRGIROSEMLIBERACAO) AS VAL_GIROSLIB ");

                    sbTabelas.AppendLine("(");
                    sbTabelas.AppendLine("   SELECT ");
                    // The company comes from the vehicle attached to the session, and no remapping
                    // table applies in this method.
                    sbTabelas.AppendLine("   VEI.IDEMPRESA AS CODIGOEMPRESA, ");
                    sbTabelas.AppendLine("   TRUNC(SEP.DATAINICIO) AS DATA, ");
                    //Pagantes + Inteiras + Meias
                    sbTabelas.AppendLine("   SUM(SPD.QUANTIDADEPAGANTES) AS QTDEPAGANTES, ");
                    sbTabelas.AppendLine("   SUM(SPD.VALORPAGANTES) AS VLRPAGANTES, ");
                    //VALES COMUM
                    sbTabelas.AppendLine("   SUM(SPD.QUANTIDADEUSUARIOS) AS QTDEVALESCOMUM, ");
                    sbTabelas.AppendLine("   SUM(SPD.VALORUSUARIOS) AS VLRVALESCOMUM, ");
                    //VALES VT
                    sbTabelas.AppendLine("   SUM(SPD.QUANTIDADEVALETRANSPORTE) AS QTDEVALESTRANSPORTE, ");
                    sbTabelas.AppendLine("   SUM(SPD.VALORVALETRANSPORTE) AS VLRVALESTRANSPORTE, ");
                    //VALES ESCOLAR
                    sbTabelas.AppendLine("   SUM(SPD.QUANTIDADEESTUDANTES) AS QTDEVALESESTUDANTE, ");
                    sbTabelas.AppendLine("   SUM(SPD.VALORESTUDANTES) AS VLRVALESESTUDANTE, ");
                    //VALES ISENTO
                    sbTabelas.AppendLine("   SUM(SPD.QUANTIDADEISENTOS) AS QTDEVALESISENTO, ");
                    sbTabelas.AppendLine("   SUM(SPD.VALORISENTOS) AS VLRVALESISENTO, ");
                    //VALES INTEGRACAO
                    sbTabelas.AppendLine("   SUM(SPD.QUANTIDADEINTEGRACOES) AS QTDEINTEGRACOES, ");
                    sbTabelas.AppendLine("   SUM(SPD.VALORINTEGRACOES) AS VLRINTEGRACOES, ");
                    //VALES OUTROS
                    sbTabelas.AppendLine("   SUM(SPD.QUANTIDADEOUTROSSISTEMAS) AS QTDEOUTROSSISTEMAS, ");
                    sbTabelas.AppendLine("   SUM(SPD.VALOROUTROSSISTEMAS) AS VLROUTROSSISTEMAS, ");
                    //VALES GIROSLIB
                    sbTabelas.AppendLine("   SUM(SPD.QUANTIDADEGIROSSEMLIB) AS QTDEGIROSEMLIBERACAO, ");
                    sbTabelas.AppendLine("   SUM(SPD.VALORGIROSSEMLIB) AS VLRGIROSEMLIBERACAO ");

                    sbTabelas.AppendLine("   FROM ");
                    // Sessions join to their vehicle and to their detail rows through IDAGREGAVEL.
                    // Inner joins drop sessions that lack either one.
                    sbTabelas.AppendLine("   SBE_MANAUS_JAVA.SESSAOPASSAGEM SEP ");
                    sbTabelas.AppendLine("   INNER JOIN SBE_MANAUS_JAVA.VEICULO VEI ON (VEI.IDVEICULO = SEP.IDVEICULO) ");
                    sbTabelas.AppendLine("   INNER JOIN SBE_MANAUS_JAVA.SESSAOPASSAGEMDETALHE SPD ON (SPD.IDAGREGAVEL = SEP.IDAGREGAVEL) ");
                    sbTabelas.AppendLine("   WHERE ");
                    sbTabelas.AppendLine("   VEI.IDEMPRESA IN ( " + idEmpresa + ") ");
                    // The bounds keep hours and minutes but drop seconds, and BETWEEN includes
                    // both ends. The filter is on the session start, the same column that is
                    // truncated into DATA.
                    sbTabelas.AppendLine("   AND SEP.DATAINICIO BETWEEN TO_DATE('" + dataIni.ToString("dd/MM/yyyy HH:mm") + "','DD/MM/YYYY HH24:MI') AND TO_DATE('" + dataFim.ToString("dd/MM/yyyy HH:mm") + "','DD/MM/YYYY HH24:MI') ");
                    sbTabelas.AppendLine("   GROUP BY VEI.IDEMPRESA, TRUNC(SEP.DATAINICIO) ");
                    sbTabelas.AppendLine(") ");
                    sbTabelas.AppendLine("TB ");
                    // The outer grouping repeats the inner keys exactly, so each inner row passes
                    // through once with its sums unchanged.
                    sbTabelas.AppendLine("GROUP BY CODIGOEMPRESA, DATA ");

                    var cpq = new READ.CamposPesq2(READ.CamposPesq2.SentencaBancoEnum.Oracle);

                    // The rows come out ordered by day, then company, and the pivot below keeps
                    // that order.
                    Utils.Classes.READ.Pesquisar(dtResgatexProdataPromValePadraoDetalhe, sbTabelas.ToString(), cpq, sbCampos.ToString(), "DATA, CODIGOEMPRESA", null, connectionString);

                    using (DsRESGATE.RESGATE_CONSULTADataTable dtResgateOnibusNormalBinario = new DsRESGATE.RESGATE_CONSULTADataTable())
                    {
                        // Every source row becomes eight rows, with the third argument set to 1
                        // through 8 in the order pagante, comum, VT, escolar, isento, integracao,
                        // outros, giroslib. Example: QTD_PAGANTE 120 and VAL_PAGANTE 540 give
                        // (company, day, 1, 0, type, 120, 540, 0). Categories with zero quantity
                        // still produce a row, and the last value is always 0.
                        foreach (DsRESGATE.RESGATE_DATAPROMRow dr in dtResgatexProdataPromValePadraoDetalhe.Rows)
                        {
                            dtResgateOnibusNormalBinario.AddRESGATE_CONSULTARow(dr.CODIGOEMPRESA, dr.DATA, 1, dr.VALTARIFA_PAGANTE, idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado, dr.QTD_PAGANTE, dr.VAL_PAGANTE, 0);
                            dtResgateOnibusNormalBinario.AddRESGATE_CONSULTARow(dr.CODIGOEMPRESA, dr.DATA, 2, dr.VALTARIFA_COMUM, idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado, dr.QTD_COMUM, dr.VAL_COMUM, 0);
                            dtResgateOnibusNormalBinario.AddRESGATE_CONSULTARow(dr.CODIGOEMPRESA, dr.DATA, 3, dr.VALTARIFA_VT, idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado, dr.QTD_VT, dr.VAL_VT, 0);
                            dtResgateOnibusNormalBinario.AddRESGATE_CONSULTARow(dr.CODIGOEMPRESA, dr.DATA, 4, dr.VALTARIFA_ESCOLAR, idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado, dr.QTD_ESCOLAR, dr.VAL_ESCOLAR, 0);
                            dtResgateOnibusNormalBinario.AddRESGATE_CONSULTARow(dr.CODIGOEMPRESA, dr.DATA, 5, dr.VALTARIFA_ISENTO, idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado, dr.QTD_ISENTO, dr.VAL_ISENTO, 0);
                            dtResgateOnibusNormalBinario.AddRESGATE_CONSULTARow(dr.CODIGOEMPRESA, dr.DATA, 6, dr.VALTARIFA_INTEGRACAO, idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado, dr.QTD_INTEGRACAO, dr.VAL_INTEGRACAO, 0);
                            dtResgateOnibusNormalBinario.AddRESGATE_CONSULTARow(dr.CODIGOEMPRESA, dr.DATA, 7, dr.VALTARIFA_OUTROS, idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado, dr.QTD_OUTROS, dr.VAL_OUTROS, 0);
                            dtResgateOnibusNormalBinario.AddRESGATE_CONSULTARow(dr.CODIGOEMPRESA, dr.DATA, 8, dr.VALTARIFA_GIROSLIB, idTipoMovtoResgateOnibusNormalBinarioNaoAtrazado, dr.QTD_GIROSLIB, dr.VAL_GIROSLIB, 0);
                            // AcceptChanges after each group of eight marks the added rows as
                            // unchanged, so the returned table holds no rows in the Added state.
                            dtResgateOnibusNormalBinario.AcceptChanges();
                        }

                        return dtResgateOnibusNormalBinario;
                    }
                }
            }

            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
    }
}
