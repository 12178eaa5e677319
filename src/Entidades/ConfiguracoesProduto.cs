/*
 * Stores one set of YouTube client credentials: client id, secret, refresh token and application
 * name. All four can be set only within the class hierarchy.
 */
namespace br.ixvanor.produto.servicos.Entidades
{
    public class ConfiguracoesProduto
    {
        public virtual int Id { get; protected set; }
        public virtual string YoutubeClientId { get; protected set; }
        public virtual string YoutubeClientSecret { get; protected set; }
        public virtual string YoutubeRefreshToken { get; protected set; }
        public virtual string YoutubeClientApplicationName { get; protected set; }
    }
}
