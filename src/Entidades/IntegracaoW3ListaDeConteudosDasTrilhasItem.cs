/*
 * List-entry record with a string external code, three name variants, NumSequencia and an
 * EstaAtivo flag. Its code is a string like IntegracaoW3ListaEnvioItemDTO.CodItemExterno, so it
 * copies without conversion. Only EnviadoEm can be set from outside the type and its subclasses.
 */
namespace br.ixvanor.produto.servicos.Entidades
{
    using System;

    public class IntegracaoW3ListaDeConteudosDasTrilhasItem
    {
        public virtual int Id { get; protected set; }

        public virtual string CodItemExterno { get; protected set; }

        public virtual string NomItemPTBR { get; protected set; }

        public virtual string NomItemENUS { get; protected set; }

        public virtual string NomItemESES { get; protected set; }

        public virtual int NumSequencia { get; protected set; }

        public virtual bool EstaAtivo { get; protected set; }

        public virtual DateTime CriadoEm { get; protected set; }

        public virtual DateTime? EnviadoEm { get; set; }
    }
}
