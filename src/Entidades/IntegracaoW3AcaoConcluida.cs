/*
 * Describes a completed training action for an employee. It holds the external training code, id
 * and type, the employee number and type, a one-character completion flag with its date, and a
 * creation time. Everything except EnviadoEm is set only inside the class hierarchy.
 */
using System;

namespace br.ixvanor.produto.servicos.Entidades
{
    public class IntegracaoW3AcaoConcluida
    {
        public virtual int Id { get; protected set; }
        public virtual Guid CodTreinamentoExterno { get; protected set; }
        public virtual int IdTreinamentoExterno { get; protected set; }
        public virtual string TipoTreinamentoExterno { get; protected set; }
        public virtual string CodFuncionarioNumero { get; protected set; }
        public virtual string CodFuncionarioTipo { get; protected set; }
        public virtual char IndConclusao { get; protected set; }
        public virtual DateTime DatConclusao { get; protected set; }
        public virtual DateTime CriadoEm { get; protected set; }
        /// <summary>
        /// The only public setter. It stays null until some caller records a send time.
        /// </summary>
        public virtual DateTime? EnviadoEm { get; set; }

        protected IntegracaoW3AcaoConcluida() { }
    }
}
