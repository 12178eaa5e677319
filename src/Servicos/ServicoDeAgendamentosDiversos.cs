/*
 * Runs the repository's batch processing of miscellaneous scheduled items inside one database
 * session, and logs any exception without rethrowing it, so the caller never sees a failure.
 */
using System;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;
using Common.Logging;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeAgendamentosDiversos
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(ServicoDeAgendamentosDiversos));

        public void IniciarAtualizacao()
        {
            using (var session = Persistencia.SessionFactory.Instancia.ObterSessao())
            {
                var repositorioAgendamentos = new RepositorioAgendamentosDiversos(session);

                try
                {
                    // Any exception here is logged with its stack, and the using block still
                    // disposes the session.
                    repositorioAgendamentos.ProcessarItens();
                }
                catch (Exception e)
                {
                    _log.Error(e.Message, e);
                }
            }
        }
    }
}
