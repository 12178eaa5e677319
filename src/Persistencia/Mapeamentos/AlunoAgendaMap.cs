/*
 * Maps AlunoAgenda to its table, holding the agenda as a plain IdAgenda number but the Aluno as an
 * entity reference.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class AlunoAgendaMap : ClassMap<AlunoAgenda>
    {
        public AlunoAgendaMap()
        {
            Table("AlunoAgenda");

            Id(x => x.Id).GeneratedBy.Identity();

            Map(x => x.IdDaAgenda).Column("IdAgenda").Not.Nullable();
            Map(x => x.TipoDeInscricao).Not.Nullable();
            Map(x => x.AcessouVideoConferencia).Nullable();
            Map(x => x.Compareceu).Nullable();
            Map(x => x.Status).Not.Nullable();
            // Fetch.Join loads the Aluno in the same SELECT instead of a separate lazy query.
            References(x => x.Aluno).Column("IdAluno").Fetch.Join().Not.Nullable();
        }
    }
}
