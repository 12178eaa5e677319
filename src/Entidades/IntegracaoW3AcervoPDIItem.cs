/*
 * Describes an external training catalogue entry in three layers: category, action and item. Each
 * layer has names in PTBR, ENUS and ESES, and the action also has descriptions in those three and
 * an active flag. Beyond this catalogue data, which is set only inside the class hierarchy, it
 * exposes public members a sender can change: the sent time, a target-user list and a flag to send
 * the entry as inactive.
 */
using System;

namespace br.ixvanor.produto.servicos.Entidades
{
    public class IntegracaoW3AcervoPDIItem
    {
        public virtual int Id { get; protected set; }
        public virtual Guid CodTreinamentoExterno { get; protected set; }
        public virtual int IdTreinamentoExterno { get; protected set; }
        public virtual string TipoBaseTreinamentoExterno { get; protected set; }
        public virtual string TipoTreinamentoExterno { get; protected set; }
        #region Atributos de Categoria 
        public virtual string NomCategoriaAcaoPTBR { get; protected set; }
        public virtual string NomCategoriaAcaoENUS { get; protected set; }
        public virtual string NomCategoriaAcaoESES { get; protected set; }

        #endregion
        #region Atributos de Ação
        public virtual string NomAcaoPTBR { get; protected set; }
        public virtual string NomAcaoENUS { get; protected set; }
        public virtual string NomAcaoESES { get; protected set; }

        public virtual string DscAcaoPTBR { get; protected set; }
        public virtual string DscAcaoENUS { get; protected set; }
        public virtual string DscAcaoESES { get; protected set; }

        /// <summary>
        /// A single char rather than a bool, so its allowed values are decided outside this class.
        /// </summary>
        public virtual char IndAtivo { get; protected set; }
        #endregion
        #region Atributos de Item
        /// <summary>
        /// Nullable, so an entry can carry category and action data with no item attached.
        /// </summary>
        public virtual int? CodItem { get; protected set; }
        public virtual string NomItemPTBR { get; protected set; }
        public virtual string NomItemENUS { get; protected set; }
        public virtual string NomItemESES { get; protected set; }

        #endregion
        public virtual DateTime CriadoEm { get; protected set; }
        public virtual DateTime? EnviadoEm { get; set; }

        #region Controle de tratativa de envio 

        /// <summary>
        /// Publicly settable, unlike the catalogue fields. Nothing here initialises it, so it is
        /// null until a caller fills it.
        /// </summary>
        public virtual string[] UsuarioPublicoAlvo { get; set; }

        /// <summary>
        /// Defaults to false. It is kept apart from IndAtivo, which this class never changes, so a
        /// caller can mark the entry inactive for sending without touching the stored flag.
        /// </summary>
        public virtual bool DeveEnviarComoInativo {get; set;}
        #endregion
        protected IntegracaoW3AcervoPDIItem() { }
    }
}
