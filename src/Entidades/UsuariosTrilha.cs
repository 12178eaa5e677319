/*
 * Links a user to a trail. It holds an active flag, an enrolment date, an optional conclusion
 * date, a text status, a decimal progress value, and whether the link was made automatically. No
 * member can be set from outside and the constructor is protected, so instances come only from
 * subclasses or reflection.
 */
using System;

namespace br.ixvanor.produto.servicos.Entidades
{
    public class UsuariosTrilha
    {
        #region Atributos
        public virtual int Id { get; protected set; }
        public virtual bool Ativo { get; protected set; }
        public virtual DateTime InscritoEm { get; protected set; }
        public virtual int IdUsuario { get; protected set; }
        public virtual int IdTrilha { get; protected set; }
        public virtual DateTime? DataConclusao { get; protected set; }
        public virtual string Status { get; protected set; }
        public virtual decimal Progresso { get; protected set; }
        public virtual bool VinculadoAutomaticamente { get; protected set; }
        #endregion

        #region Construtores
        protected UsuariosTrilha() { }
        #endregion
    }
}
