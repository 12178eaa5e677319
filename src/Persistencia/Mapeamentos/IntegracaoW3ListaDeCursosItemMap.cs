/*
 * Maps IntegracaoW3ListaDeCursosItem to the IntegracaoW3ListaDeCursos table with a
 * database-generated identity key and explicitly named columns.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class IntegracaoW3ListaDeCursosItemMap : ClassMap<IntegracaoW3ListaDeCursosItem>
    {
        public IntegracaoW3ListaDeCursosItemMap()
        {
            Table("IntegracaoW3ListaDeCursos");

            Id(x => x.Id).GeneratedBy.Identity();

            // The external code is required, and each of the three localized item names may be
            // left NULL.
            Map(x => x.CodItemExterno).Column("CodItemExterno").Not.Nullable();
            Map(x => x.NomItemPTBR).Column("NomItemPTBR").Nullable();
            Map(x => x.NomItemENUS).Column("NomItemENUS").Nullable();
            Map(x => x.NomItemESES).Column("NomItemESES").Nullable();
            // NumSequencia, EstaAtivo and CriadoEm are required; only EnviadoEm among the
            // remaining columns accepts NULL.
            Map(x => x.NumSequencia).Column("NumSequencia").Not.Nullable();
            Map(x => x.EstaAtivo).Column("EstaAtivo").Not.Nullable();
            Map(x => x.CriadoEm).Column("CriadoEm").Not.Nullable();
            Map(x => x.EnviadoEm).Column("EnviadoEm").Nullable();
        }
    }
}
