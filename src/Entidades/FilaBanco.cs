/*
 * Declares a queue row holding three text parameters, a routine name, an integer execution flag,
 * and creation and execution dates. Three small types sit alongside it: an access-token holder
 * whose lowercase property matches an access_token field, an API configuration filled from
 * Constantes, and a user with a person id and a document.
 */
using System;

namespace br.ixvanor.produto.servicos.Entidades
{
    public class FilaBanco
    {
        public virtual int Id { get; protected set; }
        public virtual string Parametros1 { get; protected set; }
        public virtual string Parametros2 { get; protected set; }
        public virtual string Parametros3 { get; protected set; }
        public virtual string NomeRotina { get; protected set; }
        /// <summary>
        /// An int rather than a bool, so the values it may hold are not limited to two by this
        /// class.
        /// </summary>
        public virtual int Executada { get; protected set; }
        public virtual DateTime DataCriacao { get; protected set; }
        public virtual DateTime DataExecucao { get; protected set; }

        protected FilaBanco() { }

    }

    public class tokenAcesso
    {
        /// <summary>
        /// The lowercase name lets a name-matching deserializer fill it straight from an
        /// access_token field.
        /// </summary>
        public string access_token { get; set; }
    }

    public class ConfiguracaoAPI
    {
        public string Client_id { get; set; }
        public string Client_secret { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// Each new instance starts with the id, secret and url held in Constantes. The public
        /// setters still allow them to be overridden afterwards.
        /// </summary>
        public ConfiguracaoAPI()
        {
            Client_id = Constantes.UsuarioParaAutenticacaoNaApiDaW3;
            Client_secret = Constantes.SenhaParaAutenticacaoNaApiDaW3;
            Url = Constantes.UrlDaApiDoPDIDaW3v2;
        }
    }

    public class Usuario
    {
        public virtual int IdPessoa { get; set; }
        public virtual string Documento { get; set; }
    }
}
