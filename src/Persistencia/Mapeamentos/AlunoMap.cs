/*
 * Maps Aluno with IdPapel as its key and a required IdUsuario; there is no Table call, so the
 * naming convention picks the table.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class AlunoMap : ClassMap<Aluno>
    {
        public AlunoMap()
        {
            Id(x => x.Id).Column("IdPapel").Not.Nullable();
            Map(x => x.IdDoUsuario).Column("IdUsuario").Not.Nullable();
        }
    }
}
