/*
 * Maps Agenda to the Agenda table: the database generates the key, and the date, start time, end
 * time and external link columns are declared non-null.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class AgendaMap : ClassMap<Agenda>
    {
        public AgendaMap()
        {
            Table("Agenda");
            Id(x => x.Id).GeneratedBy.Identity();
            Map(x => x.Data).Not.Nullable();
            Map(x => x.HorarioInicial).Not.Nullable();
            Map(x => x.HorarioFinal).Not.Nullable();
            Map(x => x.UrlLinkExterno).Not.Nullable();
        }
    }
}
