/*
 * Stops an Azure program once its schedule has ended, then marks it ended in the database if the
 * system still shows it running or transmitting. The channel that owns the program is loaded in a
 * new session at each step, so each decision uses fresh data. The Azure call is made before the
 * database is touched.
 */
using System;
using System.Data;
using br.ixvanor.produto.servicos.Entidades;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeEncerramentoDePrograma
    {
        private readonly ServicoDeEncerramentoDeProgramaNoAzure _servicoDeEncerramentoDeProgramaNoAzure;

        public ServicoDeEncerramentoDePrograma(ServicoDeEncerramentoDeProgramaNoAzure servicoDeEncerramentoDeProgramaNoAzure)
        {
            _servicoDeEncerramentoDeProgramaNoAzure = servicoDeEncerramentoDeProgramaNoAzure;
        }

        public void PararOProgramaCasoJaTenhaTerminado(int idDoPrograma)
        {
            var canal = ObterOCanalDoPrograma(idDoPrograma);

            // A missing channel raises InvalidOperationException with the program id in the
            // message instead of returning quietly.
            if (canal == null)
                throw new InvalidOperationException(string.Format("O programa {0} não foi encontrado.", idDoPrograma));

            if (canal.OProgramaJaTerminou(idDoPrograma))
            {
                PararOPrograma(idDoPrograma);
            }
        }

        private Canal ObterOCanalDoPrograma(int idDoPrograma)
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorio = new RepositorioCanal(session);
                return repositorio.ObterCanalPeloIdDoPrograma(idDoPrograma);
            }
        }

        private void PararOPrograma(int idDoPrograma)
        {
            var canal = ObterOCanalDoPrograma(idDoPrograma);

            // The Azure stop is requested before the system check, using the channel and program
            // identifiers kept on the channel.
            PararOProgramaNoAzureCasoEstejaRodando(canal, idDoPrograma);

            if (canal.OProgramaEstaRodando(idDoPrograma) || canal.OProgramaEstaTransmitindo(idDoPrograma))
            {
                PararOProgramaNoSistema(idDoPrograma);
            }            
        }

        private void PararOProgramaNoAzureCasoEstejaRodando(Canal canal, int idDoPrograma)
        {
            var nomeDoCanal = canal.IdentificacaoNoAzure;
            var nomeDoPrograma = canal.ObterAIdentificacaoDoProgramaNoAzure(idDoPrograma);

            _servicoDeEncerramentoDeProgramaNoAzure.PararProgramaCasoEstejaRodando(nomeDoCanal, nomeDoPrograma);
        }

        private void PararOProgramaNoSistema(int idDoPrograma)
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                // The channel is loaded a third time inside a read-uncommitted transaction, and
                // the change made through it is committed.
                session.Transaction.Begin(IsolationLevel.ReadUncommitted);

                var repositorio = new RepositorioCanal(session);
                var canal = repositorio.ObterCanalPeloIdDoPrograma(idDoPrograma);
                canal.EncerrarPrograma(idDoPrograma);

                session.Transaction.Commit();
            }
        }
    }
}
