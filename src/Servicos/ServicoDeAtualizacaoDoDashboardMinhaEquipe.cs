/*
 * Refreshes the team dashboard data in four repository steps that share one session, then records
 * the outcome as a history row that also sets the next run time. Success and failure both write a
 * row, so each run leaves a trace. On failure the row holds the exception message, and the steps
 * after the failing one are skipped.
 */
using System;
using br.ixvanor.produto.servicos.Entidades;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeAtualizacaoDoDashboardMinhaEquipe
    {
        public void IniciarAtualizacao()
        {
            using (var session = Persistencia.SessionFactory.Instancia.ObterSessao())
            {
                var repositorioDashboard = new RepositorioDashboardMinhaEquipe(session);
                var repositorioAtualizacao = new RepositorioHistoricoAtualizacaoDashboardMinhaEquipe(session);

                try
                {
                    // The steps run in this order; an exception in one skips those after it and
                    // jumps to the error branch.
                    repositorioDashboard.AtualizarConteudosEncerradosRecentemente();
                    repositorioDashboard.AtualizarStatusDosUsuarioNosCursos();
                    repositorioDashboard.AtualizarMediaDosUsuarioNosCursos();
                    repositorioDashboard.AtualizarConteudosProximosDoVencimento();

                    // The next run time is now plus the interval constant in minutes; with an
                    // interval of 30, a run at 10:00 sets 10:30.
                    var item = new HistoricoAtualizacaoDashboardMinhaEquipe()
                    {
                        DataUltimaAtualizacao = DateTime.Now,
                        DataProximaAtualizacao = DateTime.Now.AddMinutes(Constantes.IntervaloParaExecucaoDeJobDeAtualizacaoDoDashboardMinhaEquipe),
                        Status = HistoricoAtualizacaoDashboardMinhaEquipe.TipoStatus.Sucesso
                    };

                    repositorioAtualizacao.Salvar(item);
                }
                catch (Exception e)
                {
                    var item = new HistoricoAtualizacaoDashboardMinhaEquipe()
                    {
                        DataUltimaAtualizacao = DateTime.Now,
                        DataProximaAtualizacao = DateTime.Now.AddMinutes(Constantes.IntervaloParaExecucaoDeJobDeAtualizacaoDoDashboardMinhaEquipe),
                        Observacao = e.Message,
                        Status = HistoricoAtualizacaoDashboardMinhaEquipe.TipoStatus.Erro
                    };

                    // If saving the error row itself throws, that exception leaves this method.
                    repositorioAtualizacao.Salvar(item);
                }
            }
        }
    }
}
