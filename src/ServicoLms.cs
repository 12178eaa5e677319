/*
 * Runs the service's background work. On start it loads configuration, registers seven Quartz jobs
 * on repeating triggers, and launches up to four endless loops that send data to W3; on stop it
 * shuts all of these down. OnStart's order matters: the session factory comes first, then
 * AtualizarChavesNoBanco may copy appSettings into the database, and then GerenciadorChaves caches
 * the database values that every later Constantes read depends on. All the loops share one
 * CancellationTokenSource, which OnStop cancels once the schedulers have finished; it then waits
 * for every loop to exit.
 */
namespace br.ixvanor.produto.servicos
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.Text;
    using System.ServiceProcess;
    using System.Threading.Tasks;

    using Quartz;
    using Quartz.Impl;

    using Servicos;
    using Windsor;
    using log4net;
    using log4net.Config;
    using Jobs;
    using System;
    using System.Threading;
    using Persistencia;

    public partial class ServicoLms : ServiceBase
    {
        private readonly ILog _log;

        private IScheduler _schedulerDoAgendadorDeEncerramentoAutomatico = null;

        private IScheduler _schedulerDeEncerramentoAutomaticoDosEventos = null;

        private IScheduler _schedulerDeEncerramentoDosEventosFinalizados = null;

        private IScheduler _schedulerDeCopiarTrilha = null;

        private IScheduler _schedulerDeExecutarImportacaoEmMassa = null;

        private IScheduler _schedulerDeAtualizacaoDoDashboardMinhaEquipe = null;

        private IScheduler _schedulerDeAtualizacaoDeAgendamentosDiversos = null;

        /// <summary>
        /// Filled by IniciarTarefasContinuas with one task per enabled W3 loop. It is empty when no
        /// loop is enabled and null until OnStart reaches that step.
        /// </summary>
        private Task[] _tarefasContinuas = null;
        
        /// <summary>
        /// Shared by all loops: cancelling it ends each loop's wait at once, and the loop's next
        /// check then returns.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = null;

        /// <summary>
        /// Read from appSettings only, not from the database cache, and parsed while the object is
        /// constructed, before OnStart loads any configuration. A missing key or a non-integer
        /// value makes the constructor throw. For example "10" gives a 10-minute pause between
        /// rounds of each W3 loop.
        /// </summary>
        private readonly TimeSpan IntervaloDeEnvioW3EmMinutos = TimeSpan.FromMinutes(int.Parse(ConfigurationManager.AppSettings["IntervaloDeEnvioW3EmMinutos"]));

        public ServicoLms()
        {
            // Gives log4net its basic console configuration before the logger is taken.
            BasicConfigurator.Configure();
            _log = LogManager.GetLogger(GetType());
            InitializeComponent();
        }

        /// <summary>
        /// Used when run from a console: runs OnStart, blocks until a line is read from standard
        /// input, then runs OnStop.
        /// </summary>
        internal void TestStartupAndStop(string[] args)
        {
            this.OnStart(args);
            System.Console.ReadLine();
            this.OnStop();
        }

        protected override void OnStart(string[] args)
        {
            _log.Info("Inicializando o serviço.");
            InicializarSessionFactory();
            _log.Info("Session Factory inicializada.");

            // Must come before CarregueValores: it may rewrite database rows from appSettings, and
            // the cache loaded next should see those new values.
            AtualizarChavesNoBanco();
            _log.Info("Atualização de Chaves No Banco inicializada.");

            var gerenciaFlags = GerenciadorChaves.ObtenhaInstancia();
            // Loads the cache that Constantes reads; the scheduler, job and loop steps below all
            // read their settings through Constantes, so this must run first.
            gerenciaFlags.CarregueValores();
            _log.Info("Buscar Chaves No Banco inicializada.");


            // Must precede the CriarJob calls, which schedule on the fields this fills.
            InicializarSchedulers();
            _log.Info("Schedulers inicializados.");

            CriarJobDoAgendadorDeEncerramentoAutomatico();
            _log.Info("Criado o job do agendador de encerramento automático dos eventos online.");
            CriarJobDoAgendadorDeEncerramentoAutomaticoDosProgramas();
            _log.Info("Criado o job do agendador de encerramento automático dos programas.");
            CriarJobDeEncerramentoDeEventosFinalizados();
            CriarJobDeCopiarTrilhaIndiv();
            _log.Info("Criado o job de copia de trilha indiv.");
            CriarJobDeExecutarIntegracaoEmMassa();
            _log.Info("Criado o job de executar a integração em massa.");
            CriarJobDeAtualizacaoDoDashboardMinhaEquipe();
            _log.Info("Criado o job de atualizacao do Dashboard Minha Equipe.");
            CriarJobDeAtualizacaoDeAgendamentosDiversos();
            _log.Info("Criado o job de atualizacao de agendamentos diversos.");

            IniciarTarefasContinuas();
            _log.Info("Tarefas contínuas inicializadas.");
        }

        protected override void OnStop()
        {
            _log.Info("Encerrando o serviço.");
                        
            // Shutdown(true) waits for running jobs to finish, and Wait blocks until that
            // completes, so OnStop continues only after in-flight jobs end. The null checks cover
            // a stop that arrives before OnStart created the schedulers.
            if (_schedulerDeEncerramentoAutomaticoDosEventos != null)
                _schedulerDeEncerramentoAutomaticoDosEventos.Shutdown(true).Wait();

            // This field holds the same default scheduler as the ones below, so this call already
            // stops the jobs scheduled on it, and the later calls do nothing.
            if (_schedulerDoAgendadorDeEncerramentoAutomatico != null)
                _schedulerDoAgendadorDeEncerramentoAutomatico.Shutdown(true).Wait();
            if(_schedulerDeEncerramentoDosEventosFinalizados!=null)
                _schedulerDeEncerramentoDosEventosFinalizados.Shutdown(true).Wait();
            if (_schedulerDeCopiarTrilha != null)
                _schedulerDeCopiarTrilha.Shutdown(true).Wait();
            if(_schedulerDeExecutarImportacaoEmMassa!=null)
                _schedulerDeExecutarImportacaoEmMassa.Shutdown(true).Wait();
            if(_schedulerDeAtualizacaoDoDashboardMinhaEquipe!=null)
                _schedulerDeAtualizacaoDoDashboardMinhaEquipe.Shutdown(true).Wait();
            if(_schedulerDeAtualizacaoDeAgendamentosDiversos!=null)
                _schedulerDeAtualizacaoDeAgendamentosDiversos.Shutdown(true).Wait();

            _log.Info("TSchedulers encerrados.");

            // Runs after the schedulers are down; the W3 loops are stopped separately, through the
            // cancellation token.
            EncerrarTarefasContinuas();
            _log.Info("Tarefas contínuas encerradas.");

            _log.Info("Serviço encerrado.");
        }

        #region [ Métodos privados ]

        private static void InicializarSessionFactory()
        {
            SessionFactory.Inicializar();
        }

        /// <summary>
        /// One-shot sync: when the database flag AtualizarChavesAgendador is "true", the listed
        /// keys are copied from appSettings into the database; a key absent from appSettings keeps
        /// its database value. The flag is then reset to "false", so the next start skips this step.
        /// </summary>
        private static void AtualizarChavesNoBanco()
        {
            bool atualizarNoBanco = false;
            // RetornaValorBanco is used because the cache is not loaded yet at this point. A
            // missing or non-boolean flag leaves atualizarNoBanco false, and nothing is copied.
            bool.TryParse(Constantes.RetornaValorBanco("AtualizarChavesAgendador"), out atualizarNoBanco);
            if (atualizarNoBanco)
            {
                var listaDeChaves = ListaDeChaves();
                foreach (var chave in listaDeChaves)
                {
                   var valor = ConfigurationManager.AppSettings[chave];
                   // This is a null check, not IsNullOrEmpty, so an appSettings entry with an
                   // empty value is still written and replaces the database value with an empty
                   // string.
                   if (valor != null)
                       SalvarConfiguracao(chave, valor);
                }
                SalvarConfiguracao("AtualizarChavesAgendador", "false");
            }
        }

        /// <summary>
        /// Only these twelve keys are copied; PossuiIntegracaoComAW3 and the job interval keys are
        /// not among them, so AtualizarChavesNoBanco never writes them.
        /// </summary>
        private static List<string> ListaDeChaves()
        {
            var lista = new List<string>();
            lista.Add("PossuiIntegracaoCatalogoComAW3");
            lista.Add("PossuiIntegracaoConteudosConcluidosComAW3");
            lista.Add("PossuiIntegracaoListasComAW3");
            lista.Add("PossuiIntegracaoCurriculoComAW3");
            lista.Add("TipoCarga");
            lista.Add("IntegracaoItensPDI");
            lista.Add("IntegracaoItensAC");
            lista.Add("IdiomaPrincipal");
            lista.Add("UrlDaApiDoPDIDaW3");
            lista.Add("UrlDaApiDoPDIDaW3v2");
            lista.Add("UsuarioParaAutenticacaoNaApiDaW3");
            lista.Add("SenhaParaAutenticacaoNaApiDaW3");
            return lista;
        }

        /// <summary>
        /// Updates an existing row only: when no row has this Chave the UPDATE affects nothing, no
        /// row is inserted and no error is raised. Values go in as parameters, and the command may
        /// run for up to 120 seconds.
        /// </summary>
        public static  void SalvarConfiguracao(string chave, string valor)
        {
            var conn = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            using (var cnx = new SqlConnection(conn))
            {
                cnx.Open();
                using (var cmd = cnx.CreateCommand())
                {
                    var strCommand = new StringBuilder();
                    strCommand.AppendLine("UPDATE Configuracao");
                    strCommand.AppendLine("SET Valor = @Valor");
                    strCommand.AppendLine("WHERE Chave = @Chave");

                    cmd.Parameters.AddWithValue("@Chave", chave);
                    cmd.Parameters.AddWithValue("@Valor", valor);

                    cmd.CommandText = strCommand.ToString();
                    cmd.CommandTimeout = 120;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private void InicializarSchedulers()
        {
            var container = ContainerBootstrapper.Instance.Container;

            // The events scheduler comes from the Windsor container under the name held in
            // Constantes; the other fields use Quartz's default scheduler.
            _schedulerDeEncerramentoAutomaticoDosEventos = container.Resolve<IScheduler>(Constantes.SchedulerDeEncerramentoAutomaticoDosEventos);
            _schedulerDeEncerramentoAutomaticoDosEventos.Start();

            // GetDefaultScheduler returns the same default instance on each call, so the fields
            // below refer to this scheduler and their Start calls act on one already started.
            _schedulerDoAgendadorDeEncerramentoAutomatico = StdSchedulerFactory.GetDefaultScheduler().Result;
            _schedulerDoAgendadorDeEncerramentoAutomatico.Start();

            _schedulerDeEncerramentoDosEventosFinalizados = StdSchedulerFactory.GetDefaultScheduler().Result;
            _schedulerDeEncerramentoDosEventosFinalizados.Start();

            _schedulerDeCopiarTrilha = StdSchedulerFactory.GetDefaultScheduler().Result;
            _schedulerDeCopiarTrilha.Start();

            _schedulerDeExecutarImportacaoEmMassa = StdSchedulerFactory.GetDefaultScheduler().Result;
            _schedulerDeExecutarImportacaoEmMassa.Start();

            _schedulerDeAtualizacaoDoDashboardMinhaEquipe = StdSchedulerFactory.GetDefaultScheduler().Result;
            _schedulerDeAtualizacaoDoDashboardMinhaEquipe.Start();

            _schedulerDeAtualizacaoDeAgendamentosDiversos = StdSchedulerFactory.GetDefaultScheduler().Result;
            _schedulerDeAtualizacaoDeAgendamentosDiversos.Start();
        }

        private void CriarJobDoAgendadorDeEncerramentoAutomatico()
        {
            // The events and programs jobs share the group AgendadorDeEncerramentoAutomatico on
            // the same scheduler, so their job and trigger names must differ; reusing a name in
            // that group would make ScheduleJob fail because the key already exists.
            var jobDoAgendadorDeEncerramentoAutomatico = JobBuilder.Create<JobDeAgendamentoDoEncerramentoAutomaticoDosEventos>()
                                            .WithIdentity("Job_AgendadorDeEncerramentoAutomatico", "AgendadorDeEncerramentoAutomatico")
                                            .Build();

            // The start time is DateTimeOffset's default, far in the past, so the trigger is
            // already due when scheduled. It then repeats every
            // IntervaloParaExecucaoDeJobDeAgendamento minutes, which is 15 when the setting is
            // missing.
            var triggerDoAgendadorDeEncerramentoAutomatico = TriggerBuilder.Create()
                                                        .WithIdentity("Trigger_AgendadorDeEncerramentoAutomatico", "AgendadorDeEncerramentoAutomatico")
                                                        .ForJob("Job_AgendadorDeEncerramentoAutomatico", "AgendadorDeEncerramentoAutomatico")
                                                        .StartAt(default(DateTimeOffset))
                                                        .WithSimpleSchedule(x => x.WithIntervalInMinutes(Constantes.IntervaloParaExecucaoDeJobDeAgendamento)
                                                                                  .RepeatForever())
                                                        .Build();

            // Wait blocks until the job and trigger are stored, and an error from Quartz surfaces
            // here as an exception that aborts OnStart.
            _schedulerDoAgendadorDeEncerramentoAutomatico.ScheduleJob(jobDoAgendadorDeEncerramentoAutomatico, triggerDoAgendadorDeEncerramentoAutomatico).Wait();
        }

        private void CriarJobDoAgendadorDeEncerramentoAutomaticoDosProgramas()
        {
            var jobDoAgendadorDeEncerramentoAutomaticoDosProgramas = JobBuilder.Create<JobDeAgendamentoDoEncerramentoAutomaticoDosProgramas>()
                                            .WithIdentity("Job_AgendadorDeEncerramentoAutomaticoDosProgramas", "AgendadorDeEncerramentoAutomatico")
                                            .Build();

            // Uses the same interval setting as the events job, so both run every 15 minutes when
            // the key is missing.
            var triggerDoAgendadorDeEncerramentoAutomaticoDosProgramas = TriggerBuilder.Create()
                                                        .WithIdentity("Trigger_AgendadorDeEncerramentoAutomaticoDosProgramas", "AgendadorDeEncerramentoAutomatico")
                                                        .ForJob("Job_AgendadorDeEncerramentoAutomaticoDosProgramas", "AgendadorDeEncerramentoAutomatico")
                                                        .StartAt(default(DateTimeOffset))
                                                        .WithSimpleSchedule(x => x.WithIntervalInMinutes(Constantes.IntervaloParaExecucaoDeJobDeAgendamento)
                                                                                  .RepeatForever())
                                                        .Build();

            _schedulerDoAgendadorDeEncerramentoAutomatico.ScheduleJob(jobDoAgendadorDeEncerramentoAutomaticoDosProgramas, triggerDoAgendadorDeEncerramentoAutomaticoDosProgramas).Wait();
        }

        private void CriarJobDeCopiarTrilhaIndiv()
        {
            var jobDeCopiarTrilhaIndiv = JobBuilder.Create<JobDeCopiarTrilhaIndiv>()
                .WithIdentity("Job_CopiarTrilhaIndiv", "CopiarTrilhaIndiv")
                .Build();

            // StartNow makes the first run immediate; later runs come every
            // IntervaloParaExecucaoDeJobDeCopiaTrilha minutes, 120 when the setting is missing.
            var triggerDoJobDeCopiarTrilhaIndiv = TriggerBuilder.Create()
                .WithIdentity("Trigger_CopiarTrilhaIndiv", "CopiarTrilhaIndiv")
                .ForJob("Job_CopiarTrilhaIndiv", "CopiarTrilhaIndiv")
                .StartNow()
                .WithSimpleSchedule(x => x.WithIntervalInMinutes(Constantes.IntervaloParaExecucaoDeJobDeCopiaTrilha).RepeatForever())
                .Build();

            _schedulerDeCopiarTrilha.ScheduleJob(jobDeCopiarTrilhaIndiv, triggerDoJobDeCopiarTrilhaIndiv).Wait();
        }

        private void CriarJobDeEncerramentoDeEventosFinalizados()
        {
            var jobDeEncerramentoDeEventosFinalizados = JobBuilder.Create<JobDeEncerramentoDeEventosFinalizados>()
                .WithIdentity("Job_EncerramentoDeEventosFinalizados", "EncerramentoDeEventosFinalizados")
                .Build();

            // Runs first on scheduling, then every IntervaloParaExecucaoDeJobDeEncerramento
            // minutes, 120 by default.
            var triggerJobDeEncerramentoDeEventosFinalizados = TriggerBuilder.Create()
                .WithIdentity("Trigger_EncerramentoDeEventosFinalizados", "EncerramentoDeEventosFinalizados")
                .ForJob("Job_EncerramentoDeEventosFinalizados", "EncerramentoDeEventosFinalizados")
                .StartNow()
                .WithSimpleSchedule(x => x.WithIntervalInMinutes(Constantes.IntervaloParaExecucaoDeJobDeEncerramento).RepeatForever())
                .Build();

            _schedulerDeEncerramentoDosEventosFinalizados.ScheduleJob(jobDeEncerramentoDeEventosFinalizados, triggerJobDeEncerramentoDeEventosFinalizados).Wait();
        }

        private void CriarJobDeExecutarIntegracaoEmMassa()
        {
            var jobDeExecutarIntegracaoEmMassa = JobBuilder.Create<JobDeExecutarIntegracaoEmMassa>()
                                            .WithIdentity("Job_ExecutarIntegracaoEmMassa", "ExecutarIntegracaoEmMassa")
                                            .Build();

            // The interval comes from ObterValorInt, so a missing key yields 0 minutes here rather
            // than a default.
            var triggerDoJobDeExecutarIntegracaoEmMassa = TriggerBuilder.Create()
                                                        .WithIdentity("Trigger_ExecutarIntegracaoEmMassa", "ExecutarIntegracaoEmMassa")
                                                        .ForJob("Job_ExecutarIntegracaoEmMassa", "ExecutarIntegracaoEmMassa")
                                                        .StartNow()
                                                        .WithSimpleSchedule(x => x.WithIntervalInMinutes(Constantes.IntervaloParaExecucaoDeJobDeIntegracaoEmMassa).RepeatForever())
                                                        .Build();

            _schedulerDeExecutarImportacaoEmMassa.ScheduleJob(jobDeExecutarIntegracaoEmMassa, triggerDoJobDeExecutarIntegracaoEmMassa).Wait();
        }

        private void CriarJobDeAtualizacaoDoDashboardMinhaEquipe()
        {
            // DateTime.Now is local time and the DateTimeOffset constructor adds the local offset,
            // so the trigger starts at the current moment and fires right away. After that it
            // fires every 720 minutes by default.
            DateTime horaAtual = DateTime.Now;

            var jobDeAtualizacaoDoDashboardMinhaEquipe = JobBuilder.Create<JobDeAtualizacaoDoDashboardMinhaEquipe>()
                                            .WithIdentity("Job_AtualizarDashboardMinhaEquipe", "AtualizarDashboardMinhaEquipe")
                                            .Build();

            var triggerDoJobDeAtualizacaoDoDashboardMinhaEquipe = TriggerBuilder.Create()
                                                        .WithIdentity("Trigger_AtualizarDashboardMinhaEquipe", "AtualizarDashboardMinhaEquipe")
                                                        .ForJob("Job_AtualizarDashboardMinhaEquipe", "AtualizarDashboardMinhaEquipe")
                                                        .StartAt(new DateTimeOffset(horaAtual))
                                                        .WithSimpleSchedule(x => x.WithIntervalInMinutes(Constantes.IntervaloParaExecucaoDeJobDeAtualizacaoDoDashboardMinhaEquipe).RepeatForever())
                                                        .Build();

            _schedulerDeAtualizacaoDoDashboardMinhaEquipe.ScheduleJob(jobDeAtualizacaoDoDashboardMinhaEquipe, triggerDoJobDeAtualizacaoDoDashboardMinhaEquipe).Wait();
        }

        private void CriarJobDeAtualizacaoDeAgendamentosDiversos()
        {
            // Starts the same way as the dashboard job, and its interval also falls back to 720
            // minutes when the setting is missing or not an integer.
            DateTime horaAtual = DateTime.Now;

            var jobDeAtualizacaoDeAgendamentosDiversos = JobBuilder.Create<JobDeAtualizacaoDeAgendamentosDiversos>()
                                            .WithIdentity("Job_AtualizacaoDeAgendamentosDiversos", "AtualizacaoDeAgendamentosDiversos")
                                            .Build();

            var triggerDoJobDeAtualizacaoDeAgendamentosDiversos = TriggerBuilder.Create()
                                                        .WithIdentity("Trigger_AtualizacaoDeAgendamentosDiversos", "AtualizacaoDeAgendamentosDiversos")
                                                        .ForJob("Job_AtualizacaoDeAgendamentosDiversos", "AtualizacaoDeAgendamentosDiversos")
                                                        .StartAt(new DateTimeOffset(horaAtual))
                                                        .WithSimpleSchedule(x => x.WithIntervalInMinutes(Constantes.IntervaloParaExecucaoDeJobDeAtualizacaoDeAgendamentosDiversos).RepeatForever())
                                                        .Build();

            _schedulerDeAtualizacaoDeAgendamentosDiversos.ScheduleJob(jobDeAtualizacaoDeAgendamentosDiversos, triggerDoJobDeAtualizacaoDeAgendamentosDiversos).Wait();
        }


        private void IniciarTarefasContinuas()
        {
            // A new source is created on each start, and it must exist before any task runs, since
            // every loop reads it.
            this._cancellationTokenSource = new CancellationTokenSource();
            var tarefasExecutadas = new List<Task>();
            // Each flag is read only once here, so changing one takes a restart. A loop starts
            // only when both the master flag and its own flag are "true"; for example, master
            // "true" with only the listas flag "true" starts one task.
            var possuiIntegracaoComAW3 = Constantes.PossuiIntegracaoComAW3;

            var possuiIntegracaoCurriculoComAW3 = Constantes.PossuiIntegracaoCurriculoComAW3;

            var possuiIntegracaoCatalogoComAW3 = Constantes.PossuiIntegracaoCatalogoComAW3;

            var possuiIntegracaoConteudosConcluidosComAW3 = Constantes.PossuiIntegracaoConteudosConcluidosComAW3;

            var possuiIntegracaoListasComAW3 = Constantes.PossuiIntegracaoListasComAW3;

            if (possuiIntegracaoComAW3)
            {
                if(possuiIntegracaoCurriculoComAW3)
                    tarefasExecutadas.Add(Task.Run(() => IniciarTarefaDeEnvioDosCurriculosParaAW3(), this._cancellationTokenSource.Token));
                if(possuiIntegracaoCatalogoComAW3)
                    tarefasExecutadas.Add(Task.Run(() => IniciarTarefaDeEnvioDoCatalogoDaIxvanorParaOAcervoDaW3(), this._cancellationTokenSource.Token));
                if (possuiIntegracaoConteudosConcluidosComAW3)
                    tarefasExecutadas.Add(Task.Run(() => IniciarTarefaDeEnvioDosConteudosConcluidosParaAW3(), this._cancellationTokenSource.Token));
                if (possuiIntegracaoListasComAW3)
                    tarefasExecutadas.Add(Task.Run(() => IniciarTarefaDeEnvioDasListasParaAW3(), this._cancellationTokenSource.Token));
            }
         
            _tarefasContinuas = tarefasExecutadas.ToArray();
        }

        /// <summary>
        /// WaitAll returns only after every loop notices the cancellation. The wait between rounds
        /// ends at once, so stopping waits at most for the send that is running.
        /// </summary>
        private void EncerrarTarefasContinuas()
        {
            if (this._cancellationTokenSource != null)
            {
                this._cancellationTokenSource.Cancel();
                if (this._tarefasContinuas != null)
                {
                    // A task whose service could not be resolved has already ended faulted, and
                    // WaitAll then throws an AggregateException out of OnStop.
                    Task.WaitAll(this._tarefasContinuas);
                }
            }
        }

        #region [ Métodos que executarão as tarefas continuas. ]

        private void IniciarTarefaDeEnvioDoCatalogoDaIxvanorParaOAcervoDaW3()
        {
            var container = ContainerBootstrapper.Instance.Container;
            // The service is resolved once, outside the try, and reused on every round; if
            // resolving it throws, this task ends.
            var servicoDeEnvioDoCatalogoDaIxvanor = container.Resolve<ServicoDeEnvioDoCatalogoDaIxvanorParaOAcervoDaW3>();

            // A failed round also waits for the interval before the next one; the wait ends at
            // once when the service stops.
            while (true)
            {
                // Checked at the top of each round, so a cancellation that ended the wait exits
                // before another send starts.
                if (this._cancellationTokenSource != null && this._cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    _log.Info("Iniciando o envio do catalogo da ixvanor para o acervo da w3.");
                    servicoDeEnvioDoCatalogoDaIxvanor.EnviarOsItensQueAindaNaoForamEnviados();
                    _log.Info("Envio do catalogo da ixvanor para o acervo da w3 realizado.");
                }
                catch (Exception ex)
                {
                    // The error is logged and swallowed, so one failed round does not end the
                    // loop.
                    _log.Error(ex.Message, ex);
                }

                // WaitOne returns true at once when the token is cancelled, or false after the
                // interval; either way the loop goes back to the check above.
                this._cancellationTokenSource.Token.WaitHandle.WaitOne(IntervaloDeEnvioW3EmMinutos);
            }
        }

        private void IniciarTarefaDeEnvioDosConteudosConcluidosParaAW3()
        {
            var container = ContainerBootstrapper.Instance.Container;
            var servicoDeEnvioDosConteudosConcluidosParaAW3 = container.Resolve<ServicoDeEnvioDosConteudosConcluidosParaAW3>();

            // Same round structure as the catalog loop: check for cancellation, send, log any
            // error, wait.
            while (true)
            {
                if (this._cancellationTokenSource != null && this._cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    _log.Info("Iniciando o envio dos conteúdos concluídos para a w3.");
                    servicoDeEnvioDosConteudosConcluidosParaAW3.EnviarOsItensQueAindaNaoForamEnviados();
                    _log.Info("Envio dos conteúdos concluídos para a w3 realizado.");
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);
                }

                this._cancellationTokenSource.Token.WaitHandle.WaitOne(IntervaloDeEnvioW3EmMinutos);
            }
        }

        private void IniciarTarefaDeEnvioDasListasParaAW3()
        {
            var container = ContainerBootstrapper.Instance.Container;
            var servicoDeEnvioDaListaDeCursosParaAW3 = container.Resolve<ServicoDeEnvioDaListaDeCursosParaAW3>();
            var servicoDeEnvioDaListaDeTrilhasParaAW3 = container.Resolve<ServicoDeEnvioDaListaDeTrilhasParaAW3>();
            var servicoDeEnvioDaListaDeConteudosDasTrilhasParaAW3 = container.Resolve<ServicoDeEnvioDaListaDeConteudosDasTrilhasParaAW3>();

            while (true)
            {
                if (this._cancellationTokenSource != null && this._cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                // All three sends share one try and run in order each round; if the course list
                // fails, the trail and trail-content lists are skipped until the next round.
                try
                {
                    _log.Info("Iniciando o envio da lista de cursos para a w3.");
                    servicoDeEnvioDaListaDeCursosParaAW3.EnviarOsItensQueAindaNaoForamEnviados();
                    _log.Info("Envio da lista de cursos para a w3 realizado.");

                    _log.Info("Iniciando o envio da lista de trilhas para a w3.");
                    servicoDeEnvioDaListaDeTrilhasParaAW3.EnviarOsItensQueAindaNaoForamEnviados();
                    _log.Info("Envio da lista de trilhas para a w3 realizado.");

                    _log.Info("Iniciando o envio da lista de conteúdos das trilhas para a w3.");
                    servicoDeEnvioDaListaDeConteudosDasTrilhasParaAW3.EnviarOsItensQueAindaNaoForamEnviados();
                    _log.Info("Envio da lista de conteúdos das trilhas para a w3 realizado.");
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);
                }

                this._cancellationTokenSource.Token.WaitHandle.WaitOne(IntervaloDeEnvioW3EmMinutos);
            }
        }

        private void IniciarTarefaDeEnvioDosCurriculosParaAW3()
        {
            var container = ContainerBootstrapper.Instance.Container;
            var servicoDeEnvioDosCurriculosParaAW3 = container.Resolve<ServicoDeEnvioDosCurriculosParaAW3>();
            
            while (true)
            {
                if (this._cancellationTokenSource != null && this._cancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    _log.Info("Iniciando o envio dos currículos para a w3.");
                    // This loop calls EnviarOsCurriculos rather than
                    // EnviarOsItensQueAindaNaoForamEnviados; otherwise it follows the catalog
                    // loop's pattern.
                    servicoDeEnvioDosCurriculosParaAW3.EnviarOsCurriculos();
                    _log.Info("Envio dos currículos para a w3 realizado.");
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);
                }

                this._cancellationTokenSource.Token.WaitHandle.WaitOne(IntervaloDeEnvioW3EmMinutos);
            }
        }
        #endregion

        #endregion
    }
}
