/*
 * Maps IntegracaoW3AcervoPDIItem onto the IntegracaoW3AcervoPDI table, whose name drops the Item
 * suffix, with an identity key the database fills on insert and every other column named
 * explicitly after its property.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class IntegracaoW3AcervoPDIItemMap : ClassMap<IntegracaoW3AcervoPDIItem>
    {
        public IntegracaoW3AcervoPDIItemMap()
        {
            Table("IntegracaoW3AcervoPDI");

            Id(x => x.Id).GeneratedBy.Identity();

            // Because each column name is given explicitly, renaming a property keeps the column
            // as it is, while changing the string here renames the column instead.
            Map(x => x.CodTreinamentoExterno).Column("CodTreinamentoExterno").Not.Nullable();
            Map(x => x.IdTreinamentoExterno).Column("IdTreinamentoExterno").Not.Nullable();
            Map(x => x.TipoBaseTreinamentoExterno).Column("TipoBaseTreinamentoExterno").Not.Nullable();
            Map(x => x.TipoTreinamentoExterno).Column("TipoTreinamentoExterno").Not.Nullable();
            Map(x => x.NomCategoriaAcaoPTBR).Column("NomCategoriaAcaoPTBR").Not.Nullable();
            Map(x => x.NomCategoriaAcaoENUS).Column("NomCategoriaAcaoENUS").Not.Nullable();
            Map(x => x.NomCategoriaAcaoESES).Column("NomCategoriaAcaoESES").Not.Nullable();
            // Category names are required in all three language columns, while action names and
            // descriptions may be stored as NULL.
            Map(x => x.NomAcaoPTBR).Column("NomAcaoPTBR").Nullable();
            Map(x => x.NomAcaoENUS).Column("NomAcaoENUS").Nullable();
            Map(x => x.NomAcaoESES).Column("NomAcaoESES").Nullable();
            Map(x => x.DscAcaoPTBR).Column("DscAcaoPTBR").Nullable();
            Map(x => x.DscAcaoENUS).Column("DscAcaoENUS").Nullable();
            Map(x => x.DscAcaoESES).Column("DscAcaoESES").Nullable();
            Map(x => x.IndAtivo).Column("IndAtivo").Not.Nullable();
            Map(x => x.CodItem).Column("CodItem").Nullable();
            Map(x => x.NomItemPTBR).Column("NomItemPTBR").Nullable();
            Map(x => x.NomItemENUS).Column("NomItemENUS").Nullable();
            Map(x => x.NomItemESES).Column("NomItemESES").Nullable();
            // CriadoEm is required but EnviadoEm may be NULL, so a row can be saved before it has
            // a sent time.
            Map(x => x.CriadoEm).Column("CriadoEm").Not.Nullable();
            Map(x => x.EnviadoEm).Column("EnviadoEm").Nullable();
        }
    }
}
