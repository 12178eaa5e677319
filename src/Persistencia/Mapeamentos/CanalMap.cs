/*
 * Maps Canal to its table with a database-generated identity key, length-capped required columns
 * and a collection of Programa rows.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class CanalMap : ClassMap<Canal>
    {
        public CanalMap()
        {
            Table("Canal");

            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.Nome).Not.Nullable().Length(150);
            Map(x => x.EstaRodando).Not.Nullable();
            Map(x => x.IdentificacaoNoAzure).Not.Nullable().Length(300);
            Map(x => x.IngestUrl).Not.Nullable().Length(300);
            Map(x => x.PreviewUrl).Not.Nullable().Length(300);

            // Inverse leaves the IdCanal column to ProgramaMap's reference; saving or deleting a
            // Canal cascades to its programs, and programs dropped from the collection are
            // deleted.
            HasMany(x => x.Programas).KeyColumn("IdCanal").ForeignKeyConstraintName("FK_Programa_Canal").Cascade.AllDeleteOrphan().Inverse();
        }
    }
}
