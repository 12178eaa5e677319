/*
 * Maps Programa to its table with an identity key, length-capped required columns and a required
 * many-to-one link to Canal.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class ProgramaMap : ClassMap<Programa>
    {
        public ProgramaMap()
        {
            Table("Programa");

            Id(x => x.Id).GeneratedBy.Identity();
            Map(x => x.Nome).Not.Nullable().Length(150);
            Map(x => x.InicioOficialUtc).Not.Nullable();
            Map(x => x.FimOficialUtc).Not.Nullable();
            Map(x => x.InicioRealUtc).Not.Nullable();
            Map(x => x.FimRealUtc).Not.Nullable();
            Map(x => x.EstaRodando).Not.Nullable();
            Map(x => x.EstaTransmitindo).Not.Nullable();
            Map(x => x.IdentificacaoNoAzure).Not.Nullable().Length(300);
            Map(x => x.UrlDaTransmissaoAoVivo).Not.Nullable().Length(300);
            Map(x => x.UrlDaGravacao).Not.Nullable().Length(300);
            // The property IdDaAgenda is stored in a column named IdAgenda, so queries written
            // against columns must use the shorter name.
            Map(x => x.IdDaAgenda).Column("IdAgenda").Not.Nullable();

            // This reference owns the IdCanal foreign key, since CanalMap's collection is inverse;
            // both maps name the constraint FK_Programa_Canal, and every Programa needs a Canal.
            this.References(x => x.Canal).Column("IdCanal").ForeignKey("FK_Programa_Canal").Not.Nullable();
        }
    }
}
