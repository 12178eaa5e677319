/*
 * Records that a trail was copied for a user: its own id, the user and trail ids, and the copy
 * date. All of these are settable only inside the class hierarchy.
 */
using System;

namespace br.ixvanor.produto.servicos.Entidades
{
    public class TrilhaIndiv
    {
        #region Atributos
        public virtual int Id { get; protected set; }
        public virtual int IdUsuario { get; protected set; }
        public virtual int IdTrilha { get; protected set; }
        public virtual DateTime DataCopia { get; protected set; }      
        #endregion

        #region Construtores
        protected TrilhaIndiv() { }
        #endregion
    }
}
