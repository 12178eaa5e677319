/*
 * Maps UsuariosTrilha without a Table call, so its table name follows Fluent NHibernate's
 * conventions, and without a GeneratedBy on Id.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class UsuariosTrilhaMap : ClassMap<UsuariosTrilha>
    {
        public UsuariosTrilhaMap()
        {
            Id(x => x.Id).Column("Id").Not.Nullable();
            Map(x => x.IdUsuario).Column("IdUsuario").Not.Nullable();
            Map(x => x.IdTrilha).Column("IdTrilha").Not.Nullable();
            Map(x => x.Ativo).Column("Ativo").Not.Nullable();
            Map(x => x.InscritoEm).Column("InscritoEm").Not.Nullable();
            // DataConclusao is the only column that accepts NULL; every other value, including
            // Progresso and VinculadoAutomaticamente, must be set before saving.
            Map(x => x.DataConclusao).Column("DataConclusao").Nullable();
            Map(x => x.Status).Column("Status").Not.Nullable();
            Map(x => x.Progresso).Column("Progresso").Not.Nullable();
            Map(x => x.VinculadoAutomaticamente).Column("VinculadoAutomaticamente").Not.Nullable();
        }
    }
}
