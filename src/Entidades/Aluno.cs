/*
 * Pairs a student's own id with a user id, and neither can be set from outside the class
 * hierarchy.
 */
namespace br.ixvanor.produto.servicos.Entidades
{
    public class Aluno
    {
        public virtual int Id { get; protected set; }
        public virtual int IdDoUsuario { get; protected set; }
    }
}
