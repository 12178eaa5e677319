/*
 * Maps IntegracaoW3CurriculoCurso to the table of the same name with a database-generated identity
 * key and explicitly named columns.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class IntegracaoW3CurriculoCursoMap : ClassMap<IntegracaoW3CurriculoCurso>
    {
        public IntegracaoW3CurriculoCursoMap()
        {
            Table("IntegracaoW3CurriculoCurso");

            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.CodFuncionarioExterno).Column("CodFuncionarioExterno").Not.Nullable();
            Map(x => x.IdDoCurso).Column("IdDoCurso").Not.Nullable();
            Map(x => x.Tipo).Column("Tipo").Not.Nullable();
            Map(x => x.CargaHoraria).Column("CargaHoraria").Not.Nullable();
            Map(x => x.Status).Column("Status").Not.Nullable();
            Map(x => x.PossuiCertificado).Column("PossuiCertificado").Not.Nullable();
            // Only DataDeConclusao, Aproveitamento and EnviadoEm accept NULL; an entity with any
            // other mapped property left null is rejected when saved.
            Map(x => x.DataDeConclusao).Column("DataDeConclusao").Nullable();
            Map(x => x.Aproveitamento).Column("Aproveitamento").Nullable();
            // CriadoEm and Rodada are both required; EnviadoEm is the only timestamp that can stay
            // empty.
            Map(x => x.Rodada).Column("Rodada").Not.Nullable();
            Map(x => x.CriadoEm).Column("CriadoEm").Not.Nullable();
            Map(x => x.EnviadoEm).Column("EnviadoEm").Nullable();
        }
    }
}
