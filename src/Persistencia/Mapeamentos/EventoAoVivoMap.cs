/*
 * Maps EventoAoVivo to its table with a database-generated key and an IdAgenda number rather than
 * an entity reference. Broadcast id, stream id, stream name and transmission link each appear
 * twice, once for the test pair, and every column is declared non-null.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class EventoAoVivoMap : ClassMap<EventoAoVivo>
    {
        public EventoAoVivoMap()
        {
            Table("EventoAoVivo");

            Id(x => x.Id).GeneratedBy.Identity();
            Map(x => x.IdDaAgenda).Column("IdAgenda").Not.Nullable();
            Map(x => x.IdDoLiveBroadcast).Not.Nullable();
            Map(x => x.IdDoLiveStream).Not.Nullable();
            Map(x => x.UrlDeIngestao).Not.Nullable();
            Map(x => x.NomeDoStream).Not.Nullable();
            Map(x => x.UrlDaTransmissao).Not.Nullable();
            Map(x => x.IdDoLiveBroadcastDeTeste).Not.Nullable();
            Map(x => x.IdDoLiveStreamDeTeste).Not.Nullable();
            Map(x => x.NomeDoStreamDeTeste).Not.Nullable();
            Map(x => x.UrlDaTransmissaoDoTeste).Not.Nullable();
            Map(x => x.Resolucao).Not.Nullable();
            Map(x => x.InicioOficialUtc).Not.Nullable();
            Map(x => x.FimOficialUtc).Not.Nullable();
            // Because the real start and end times are non-null, they must already have values
            // when the row is first inserted.
            Map(x => x.InicioRealUtc).Not.Nullable();
            Map(x => x.FimRealUtc).Not.Nullable();
            Map(x => x.Status).Not.Nullable();
        }
    }
}
