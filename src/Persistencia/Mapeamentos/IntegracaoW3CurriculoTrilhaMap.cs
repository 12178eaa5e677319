/*
 * Maps IntegracaoW3CurriculoTrilha to the same-named table with a database-generated key and
 * columns named explicitly after their properties.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class IntegracaoW3CurriculoTrilhaMap : ClassMap<IntegracaoW3CurriculoTrilha>
    {
        public IntegracaoW3CurriculoTrilhaMap()
        {
            Table("IntegracaoW3CurriculoTrilha");

            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.CodFuncionarioExterno).Column("CodFuncionarioExterno").Not.Nullable();
            Map(x => x.IdDaTrilha).Column("IdDaTrilha").Not.Nullable();
            Map(x => x.IdDoConteudo).Column("IdDoConteudo").Not.Nullable();
            Map(x => x.TipoDoConteudo).Column("TipoDoConteudo").Not.Nullable();
            // Unlike the course map, CargaHoraria here may be NULL, so the entity property has to
            // be able to hold no value.
            Map(x => x.CargaHoraria).Column("CargaHoraria").Nullable();
            Map(x => x.Status).Column("Status").Not.Nullable();
            Map(x => x.PossuiCertificado).Column("PossuiCertificado").Not.Nullable();
            Map(x => x.DataDeConclusao).Column("DataDeConclusao").Nullable();
            Map(x => x.Aproveitamento).Column("Aproveitamento").Nullable();
            // ATrilhaEstaAtiva and Rodada are required; of the dates, DataDeConclusao and
            // EnviadoEm may be NULL while CriadoEm must be set.
            Map(x => x.ATrilhaEstaAtiva).Column("ATrilhaEstaAtiva").Not.Nullable();
            Map(x => x.Rodada).Column("Rodada").Not.Nullable();
            Map(x => x.CriadoEm).Column("CriadoEm").Not.Nullable();
            Map(x => x.EnviadoEm).Column("EnviadoEm").Nullable();
        }
    }
}
