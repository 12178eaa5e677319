/*
 * Maps Usuario by IdPessoa and a required Documento, the same two columns the raw audience queries
 * select before AddEntity builds Usuario objects.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class UsuarioMap : ClassMap<Usuario>
    {
        public UsuarioMap()
        {
            Table("Usuario");
            Id(x => x.IdPessoa).Column("IdPessoa").Not.Nullable();
            Map(x => x.Documento).Not.Nullable();
        }
    }
}
