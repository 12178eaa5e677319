/*
 * Maps IntegracaoW3ListaDeConteudosDasTrilhasItem to the IntegracaoW3ListaDeConteudosDasTrilhas
 * table, with an identity key and the same column layout as the course and trail list maps.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class IntegracaoW3ListaDeConteudosDasTrilhasItemMap : ClassMap<IntegracaoW3ListaDeConteudosDasTrilhasItem>
    {
        public IntegracaoW3ListaDeConteudosDasTrilhasItemMap()
        {
            Table("IntegracaoW3ListaDeConteudosDasTrilhas");

            Id(x => x.Id).GeneratedBy.Identity();

            // CodItemExterno, NumSequencia and EstaAtivo are required; the three localized names
            // may be NULL.
            Map(x => x.CodItemExterno).Column("CodItemExterno").Not.Nullable();
            Map(x => x.NomItemPTBR).Column("NomItemPTBR").Nullable();
            Map(x => x.NomItemENUS).Column("NomItemENUS").Nullable();
            Map(x => x.NomItemESES).Column("NomItemESES").Nullable();
            Map(x => x.NumSequencia).Column("NumSequencia").Not.Nullable();
            Map(x => x.EstaAtivo).Column("EstaAtivo").Not.Nullable();
            // EnviadoEm may be NULL while CriadoEm is required.
            Map(x => x.CriadoEm).Column("CriadoEm").Not.Nullable();
            Map(x => x.EnviadoEm).Column("EnviadoEm").Nullable();
        }
    }
}
