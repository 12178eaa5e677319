/*
 * Resolves the service's settings by key and turns them into typed values. Every property getter
 * calls RetornaValor on each access, so nothing is cached here. RetornaValor looks first in the
 * database values held by GerenciadorChaves and then in appSettings, which means that cache must
 * be loaded before the first read. The typed helpers never throw on bad text: integers fall back
 * to a per-property default or 0, and booleans fall back to false. RetornaValorBanco instead
 * queries the Configuracao table directly, so it works before the cache exists.
 */
using System.Configuration;

namespace br.ixvanor.produto.servicos
{
    using System.Data.SqlClient;
    using System.Linq;
    using  Dapper;
    public static class Constantes
    {

        /// <summary>
        /// Master switch: when this is false, IniciarTarefasContinuas starts none of the W3 loops,
        /// whatever the four flags below say.
        /// </summary>
        public static bool PossuiIntegracaoComAW3
        {
            get { return ObterValorBoleano("PossuiIntegracaoComAW3"); }
        }

        public static bool PossuiIntegracaoCatalogoComAW3
        {
            get { return ObterValorBoleano("PossuiIntegracaoCatalogoComAW3"); }
        }

        public static bool PossuiIntegracaoConteudosConcluidosComAW3
        {
            get { return ObterValorBoleano("PossuiIntegracaoConteudosConcluidosComAW3"); }
        }

        public static bool PossuiIntegracaoListasComAW3
        {
            get { return ObterValorBoleano("PossuiIntegracaoListasComAW3"); }
        }

        public static bool PossuiIntegracaoCurriculoComAW3
        {
            get { return ObterValorBoleano("PossuiIntegracaoCurriculoComAW3"); }
        }

        public static string UrlDaApiDoPDIDaW3
        {
            get { return ObterValorString("UrlDaApiDoPDIDaW3"); }
        }

        public static string UrlDaApiDoPDIDaW3v2
        {
            get { return ObterValorString("UrlDaApiDoPDIDaW3v2"); }
        }
        
        public static string UsuarioParaAutenticacaoNaApiDaW3
        {
            get { return ObterValorString("UsuarioParaAutenticacaoNaApiDaW3"); }
        }

        public static string SenhaParaAutenticacaoNaApiDaW3
        {
            get { return ObterValorString("SenhaParaAutenticacaoNaApiDaW3"); }
        }

        /// <summary>
        /// These two fields hold component names, not configuration values;
        /// SchedulerDeEncerramentoAutomaticoDosEventos is the name ServicoLms passes to the Windsor
        /// container to resolve a scheduler.
        /// </summary>
        public static string SchedulerDeEncerramentoAutomaticoDosProgramas = "SchedulerDeEncerramentoAutomaticoDosProgramas";

        public static string SchedulerDeEncerramentoAutomaticoDosEventos = "SchedulerDeEncerramentoAutomaticoDosEventos";

        public static int IntervaloParaExecucaoDeJobDeAgendamento
        {
            get
            {
                int intervalo = 15;
                // TryParse overwrites intervalo with 0 on failure, so the initial 15 is lost and
                // the ternary restores it; for example "abc" or a missing key gives 15, "30" gives
                // 30, and "0" or a negative number is returned as is.
                bool result = int.TryParse(ObterValorString("IntervaloParaExecucaoDeJobDeAgendamento"), out intervalo);
                return result ? intervalo : 15;
            }
        }

        public static int IntervaloParaExecucaoDeJobDeEncerramento
        {
            get
            {
                int intervalo = 120;
                bool result = int.TryParse(ObterValorString("IntervaloParaExecucaoDeJobDeEncerramento"), out intervalo);
                return result ? intervalo : 120;
            }
        }

        public static int IntervaloParaExecucaoDeJobDeCopiaTrilha
        {
            get
            {
                int intervalo = 120;
                bool result = int.TryParse(ObterValorString("IntervaloParaExecucaoDeJobDeCopiaTrilha"), out intervalo);
                return result ? intervalo : 120;
            }
        }
        
        /// <summary>
        /// Unlike the neighbouring intervals this one has no fallback: ObterValorInt returns 0 when
        /// the key is missing or is not an integer.
        /// </summary>
        public static int IntervaloParaExecucaoDeJobDeIntegracaoEmMassa
        {
            get { return ObterValorInt("IntervaloParaExecucaoDeJobDeIntegracaoEmMassa"); }
        }

        public static int IntervaloParaExecucaoDeJobDeAtualizacaoDoDashboardMinhaEquipe
        {
            get
            {
                int intervalo = 720;
                bool result = int.TryParse(ObterValorString("IntervaloParaExecucaoDeJobDeAtualizacaoDoDashboardMinhaEquipe"), out intervalo);
                return result ? intervalo : 720;
            }
        }

        public static int IntervaloParaExecucaoDeJobDeAtualizacaoDeAgendamentosDiversos
        {
            get
            {
                int intervalo = 720;
                // The key read here is spelled differently from the property name. The database
                // cache is a default Dictionary, which compares case-sensitively, so a row's Chave
                // must match this exact text, while appSettings matching ignores case.
                if (int.TryParse(ObterValorString("IntervaloParaExecucaoDeJobDeAtualizacaoagendamentosDiversos"), out intervalo))
                    return intervalo;
                else return 720;
            }
        }

        public static string TipoCarga
        {
            get
            {
                return ObterValorString("TipoCarga");
            }
        }

        public static string IntegracaoItensPDI
        {
            get
            {
                return ObterValorString("IntegracaoItensPDI");
            }
        }

        public static string IntegracaoItensAC
        {
            get
            {
                return ObterValorString("IntegracaoItensAC");
            }
        }

        public static string IdiomaPrincipal
        {
            get
            {
                return ObterValorString("IdiomaPrincipal");
            }
        }

        /// <summary>
        /// Lookup order is the database cache first, then appSettings, and an empty string in
        /// either place counts as absent. When both miss, the cache's result is returned, which is
        /// null for a key the cache lacks. GerenciadorChaves.CarregueValores must have run first,
        /// since until then the cache dictionary does not exist.
        /// </summary>
        public static string RetornaValor(string chave)
        {
            var valorFlag = GerenciadorChaves.ObtenhaInstancia().ObtenhaValorDaChave(chave);
            if (!string.IsNullOrEmpty(valorFlag))
            {
                return valorFlag;
            }

            var valorDoAppSettings = ConfigurationManager.AppSettings[chave];
            if (!string.IsNullOrEmpty(valorDoAppSettings))
            {
                return valorDoAppSettings;
            }

            return valorFlag;
        }
        /// <summary>
        /// Queries the table on each call, bypassing the cache, with the same
        /// database-then-appSettings order; ServicoLms uses it at start-up before the cache is
        /// loaded. FirstOrDefault gives null when no row matches, which falls through to
        /// appSettings.
        /// </summary>
        public static string RetornaValorBanco(string chave)
        {
            var conn = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            using (var cnx = new SqlConnection(conn))
            {
                var sql = "select Valor from Configuracao where chave = @chave";
                var configuracao = cnx.Query<string>(sql, new { chave }).FirstOrDefault();
                if (!string.IsNullOrEmpty(configuracao))
                {
                    return configuracao;
                }   
                // Null when the key is also missing from appSettings.
                return ConfigurationManager.AppSettings[chave];
            }
        }

        private static string ObterValorString(string chave)
        {
            return RetornaValor(chave);
        }

        private static int ObterValorInt(string chave)
        {
            var valor = 0;
            string valorObtido = RetornaValor(chave);
            // A failed parse leaves valor at 0, so null, "" and "1.5" all give 0.
            int.TryParse(valorObtido, out valor);

            return valor;
        }

        private static bool ObterValorBoleano(string chave)
       {
            var valor = false;
            string valorObtido = RetornaValor(chave);
            // bool.TryParse accepts only "true" or "false", ignoring case and surrounding
            // whitespace; "1", "yes" or a missing key give false.
            bool.TryParse(valorObtido, out valor);

            return valor;
        }
    }
}
