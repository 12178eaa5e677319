/*
 * Maps IntegracaoW3ListaDeTrilhasItem to the IntegracaoW3ListaDeTrilhas table, with a
 * database-generated identity key and columns named after their properties.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class IntegracaoW3ListaDeTrilhasItemMap : ClassMap<IntegracaoW3ListaDeTrilhasItem>
    {
        public IntegracaoW3ListaDeTrilhasItemMap()
        {
            Table("IntegracaoW3ListaDeTrilhas");

            Id(x => x.Id).GeneratedBy.Identity();

            // The external item code must be present, while any of the three localized names can
            // be stored as NULL.
            Map(x => x.CodItemExterno).Column("CodItemExterno").Not.Nullable();
            Map(x => x.NomItemPTBR).Column("NomItemPTBR").Nullable();
            Map(x => x.NomItemENUS).Column("NomItemENUS").Nullable();
            Map(x => x.NomItemESES).Column("NomItemESES").Nullable();
            // Sequence number, active flag and creation time are required; EnviadoEm alone may
            // stay NULL.
            Map(x => x.NumSequencia).Column("NumSequencia").Not.Nullable();
            Map(x => x.EstaAtivo).Column("EstaAtivo").Not.Nullable();
            Map(x => x.CriadoEm).Column("CriadoEm").Not.Nullable();
            Map(x => x.EnviadoEm).Column("EnviadoEm").Nullable();
        }
    }
}
