/*
 * Describes one course result for an external employee. It holds the course id, type, workload and
 * status as text, a certificate flag, an optional conclusion date and score, a round number, and
 * creation and sent times.
 */
using System;

namespace br.ixvanor.produto.servicos.Entidades
{
    public class IntegracaoW3CurriculoCurso
    {
        #region Propriedades
        public virtual int Id { get; protected set; }
        public virtual string CodFuncionarioExterno { get; protected set; }
        public virtual int IdDoCurso { get; protected set; }
        public virtual string Tipo { get; protected set; }
        public virtual string CargaHoraria { get; protected set; }
        public virtual string Status { get; protected set; }
        public virtual bool PossuiCertificado { get; protected set; }
        public virtual DateTime? DataDeConclusao { get; protected set; }
        public virtual decimal? Aproveitamento { get; protected set; }

        /// <summary>
        /// A plain int, so an instance holds 0 here until a value is assigned.
        /// </summary>
        public virtual int Rodada { get; protected set; } 

        public virtual DateTime CriadoEm { get; protected set; }
        /// <summary>
        /// Like the sent time in the other integration entities, the only publicly settable member,
        /// and null until set.
        /// </summary>
        public virtual DateTime? EnviadoEm { get; set; }
        #endregion
        #region Construtores
        /// <summary>
        /// Unlike the other entities here, this constructor is public, so the class can be created
        /// directly with every property at its default.
        /// </summary>
        public IntegracaoW3CurriculoCurso() { }
        #endregion
    }
}
