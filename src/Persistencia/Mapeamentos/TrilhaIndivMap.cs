/*
 * Maps TrilhaIndiv with no Table call, so its table name comes from Fluent NHibernate's
 * conventions; Id has no GeneratedBy here, and every column is required.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class TrilhaIndivMap : ClassMap<TrilhaIndiv>
    {
        public TrilhaIndivMap()
        {
            Id(x => x.Id).Column("Id").Not.Nullable();
            Map(x => x.IdUsuario).Column("IdUsuario").Not.Nullable();
            Map(x => x.IdTrilha).Column("IdTrilha").Not.Nullable();
            Map(x => x.DataCopia).Column("DataCopia").Not.Nullable();
        }
    }
}
