/*
 * Maps HistoricoAtualizacaoDashboardMinhaEquipe with an identity key, required last and next
 * update dates, an optional note and a status.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class HistoricoAtualizacaoDashboardMinhaEquipeMap : ClassMap<HistoricoAtualizacaoDashboardMinhaEquipe>
    {
        public HistoricoAtualizacaoDashboardMinhaEquipeMap()
        {
            Table("HistoricoAtualizacaoDashboardMinhaEquipe");

            Id(x => x.Id).GeneratedBy.Identity();
            Map(x => x.DataUltimaAtualizacao).Not.Nullable();
            Map(x => x.DataProximaAtualizacao).Not.Nullable();
            Map(x => x.Observacao).Nullable();
            // Status sets no nullability, so it keeps the mapping default and may be null.
            Map(x => x.Status);

        }
    }
}
