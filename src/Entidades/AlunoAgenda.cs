/*
 * Records one student's enrolment in an agenda: how they enrolled, whether they joined the video
 * conference or attended, and a status. Status is the only publicly settable field.
 */
namespace br.ixvanor.produto.servicos.Entidades
{
    public class AlunoAgenda
    {
        public enum TiposDeInscricao
        {
            Presencial = 1,
            VideoConferencia = 2
        }

        public virtual int Id { get; protected set; }
        public virtual int IdDaAgenda { get; protected set; }
        public virtual TiposDeInscricao TipoDeInscricao { get; protected set; }
        /// <summary>
        /// Both flags are nullable, so an unset value stays distinct from false.
        /// </summary>
        public virtual bool? AcessouVideoConferencia { get; protected set; }
        public virtual bool? Compareceu { get; protected set; }
        public virtual AlunoAgendaStatus Status { get; set; }

        public virtual Aluno Aluno { get; protected set; }

        protected AlunoAgenda() { }
    }
}
