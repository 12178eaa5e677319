/*
 * Maps IntegracaoW3CurriculoHoras to the same-named table with an identity key; every column
 * except EnviadoEm is required.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class IntegracaoW3CurriculoHorasMap : ClassMap<IntegracaoW3CurriculoHoras>
    {
        public IntegracaoW3CurriculoHorasMap()
        {
            Table("IntegracaoW3CurriculoHoras");

            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.CodFuncionarioExterno).Column("CodFuncionarioExterno").Not.Nullable();
            Map(x => x.Ano).Column("Ano").Not.Nullable();
            // The three hour columns are stored independently: nothing in the mapping ties
            // TotalDeHorasGastasEmCursos to the sum of the other two, so any such rule must be
            // kept by the code that fills the entity.
            Map(x => x.HorasGastasEmCursosDasTrilhas).Column("HorasGastasEmCursosDasTrilhas").Not.Nullable();
            Map(x => x.HorasGastasEmCursosLivres).Column("HorasGastasEmCursosLivres").Not.Nullable();
            Map(x => x.TotalDeHorasGastasEmCursos).Column("TotalDeHorasGastasEmCursos").Not.Nullable();
            Map(x => x.CriadoEm).Column("CriadoEm").Not.Nullable();
            Map(x => x.EnviadoEm).Column("EnviadoEm").Nullable();
        }
    }
}
