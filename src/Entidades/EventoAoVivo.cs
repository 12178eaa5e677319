/*
 * Holds a live event tied to an agenda. It keeps broadcast and stream ids, an ingestion url, a
 * stream name and a broadcast url for the real transmission, plus a separate set for a test, a
 * resolution, and official and actual start and end times in UTC. Its status takes four values.
 * The only transition coded here is from Transmitindo to Concluido; the other methods just test
 * the current status.
 */
using System;

namespace br.ixvanor.produto.servicos.Entidades
{
    public class EventoAoVivo
    {
        /// <summary>
        /// Stored as 1 to 4, so any number compared or assigned elsewhere must match these explicit
        /// values.
        /// </summary>
        public enum EventoAoVivoStatus
        {
            Pronto = 1,
            Testando = 2,
            Transmitindo = 3,
            Concluido = 4
        }

        public virtual int Id { get; protected set; }

        public virtual int IdDaAgenda { get; protected set; }

        public virtual string IdDoLiveBroadcast { get; protected set; }

        public virtual string IdDoLiveStream { get; protected set; }

        public virtual string UrlDeIngestao { get; protected set; }

        public virtual string NomeDoStream { get; protected set; }

        public virtual string UrlDaTransmissao { get; protected set; }

        public virtual string IdDoLiveBroadcastDeTeste { get; protected set; }

        public virtual string IdDoLiveStreamDeTeste { get; protected set; }

        public virtual string NomeDoStreamDeTeste { get; protected set; }

        public virtual string UrlDaTransmissaoDoTeste { get; protected set; }

        public virtual string Resolucao { get; protected set; }

        public virtual DateTime InicioOficialUtc { get; protected set; }

        public virtual DateTime FimOficialUtc { get; protected set; }

        public virtual DateTime InicioRealUtc { get; protected set; }

        public virtual DateTime FimRealUtc { get; protected set; }

        public virtual EventoAoVivoStatus Status { get; protected set; }

        protected EventoAoVivo()
        {

        }

        public virtual void EncerrarTransmissao()
        {
            // Closing is allowed only while transmitting. An event that is ready, in test or
            // already concluded throws, so a second call on the same event fails.
            if (Status != EventoAoVivoStatus.Transmitindo)
                throw new InvalidOperationException("naoEPossivelPararATransmissaoDeUmEventoQueNaoEstaSendoTransmitido");

            Status = EventoAoVivoStatus.Concluido;
        }

        public virtual bool EstaParado()
        {
            // Only Pronto counts as stopped. An event in test is neither stopped nor transmitting
            // by these checks.
            return Status == EventoAoVivoStatus.Pronto;
        }

        public virtual bool EstaEmTeste()
        {
            return Status == EventoAoVivoStatus.Testando;
        }

        public virtual bool EstaTransmitindo()
        {
            return Status == EventoAoVivoStatus.Transmitindo;
        }

        public virtual bool EstaConcluido()
        {
            return Status == EventoAoVivoStatus.Concluido;
        }
    }
}
