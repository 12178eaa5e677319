using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.servicos.Entidades;
using NHibernate;
using NHibernate.Linq;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioAlunoAgenda
    {
        private readonly ISession _session;

        public RepositorioAlunoAgenda(NHibernate.ISession session)
        {
            _session = session;
        }

        public AlunoAgenda ObterPeloId(int id)
        { 
            return _session.Get<AlunoAgenda>(id);
        }

        public IEnumerable<AlunoAgenda> ObterTodos()
        {
            return _session.Query<AlunoAgenda>().ToList();
        }

        /// <summary>
        /// The expression is translated to SQL, so it may use only members that NHibernate can map.
        /// </summary>
        public IEnumerable<AlunoAgenda> ObterTodosOnde(System.Linq.Expressions.Expression<Func<AlunoAgenda, bool>> expressao)
        {
            return _session.Query<AlunoAgenda>().Where(expressao).ToList();
        }

        /// <summary>
        /// Compareceu != true also keeps rows where attendance is null, so unmarked students are
        /// included.
        /// </summary>
        public IEnumerable<AlunoAgenda> ObterTodosEmQueOAlunoAcessouAVideoConferenciaEAindaNaoFoiRegistradaAPresenca(int idDaAgenda)
        {
            return _session.Query<AlunoAgenda>().
                Where(x => 
                    x.IdDaAgenda == idDaAgenda && 
                    x.AcessouVideoConferencia == true && 
                    x.Compareceu != true &&
                    x.Status == AlunoAgendaStatus.Aprovado
                )
                .ToList();
        }

        /// <summary>
        /// The same filter over every agenda that has already ended.
        /// </summary>
        public IEnumerable<AlunoAgenda> ObterTodosEmQueOAlunoAcessouAVideoConferenciaEAindaNaoFoiRegistradaAPresenca()
        {
            return ObterTodosEmQueOAlunoAcessouEAindaNaoFoiRegistradaAPresenca(agenda => true);
        }

        /// <summary>
        /// The same filter over every agenda with an external link that has already ended.
        /// </summary>
        public IEnumerable<AlunoAgenda> ObterTodosEmQueOAlunoAcessouWebinarExternoEAindaNaoFoiRegistradaAPresenca()
        {
            return ObterTodosEmQueOAlunoAcessouEAindaNaoFoiRegistradaAPresenca(agenda => agenda.EhWebinarExterno);
        }

        /// <summary>
        /// JaTerminou is not mapped, so the agendas are filtered in memory. The student is fetched
        /// with the row, because the caller reads it after the session is closed.
        /// </summary>
        private IEnumerable<AlunoAgenda> ObterTodosEmQueOAlunoAcessouEAindaNaoFoiRegistradaAPresenca(Func<Agenda, bool> filtroDaAgenda)
        {
            var idsDasAgendas = _session.Query<Agenda>().ToList()
                .Where(x => x.JaTerminou() && filtroDaAgenda(x))
                .Select(x => x.Id)
                .ToList();

            return _session.Query<AlunoAgenda>()
                .Where(x =>
                    x.AcessouVideoConferencia == true &&
                    x.Compareceu != true &&
                    x.Status == AlunoAgendaStatus.Aprovado
                )
                .Fetch(x => x.Aluno)
                .ToList()
                .Where(x => idsDasAgendas.Contains(x.IdDaAgenda))
                .ToList();
        }
    }
}
