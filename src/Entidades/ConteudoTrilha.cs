/*
 * Pairs a user id with a content id. It has no Id of its own, and the protected constructor keeps
 * it from being created directly.
 */
namespace br.ixvanor.produto.servicos.Entidades
{
    public class ConteudoTrilha
    {
        public virtual int IdUsuario { get; protected set; }
        public virtual int IdConteudo { get; protected set; }

        protected ConteudoTrilha() { }

    }
}
