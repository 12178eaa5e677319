/*
 * List-entry record with an int external code, three name variants, NumSequencia and an EstaAtivo
 * flag. IntegracaoW3ListaEnvioItemDTO takes CodItemExterno as a string, so this value needs
 * converting when copied. Only EnviadoEm is settable from outside.
 */
namespace br.ixvanor.produto.servicos.Entidades
{
    using System;

    public class IntegracaoW3ListaDeCursosItem
    {
        public virtual int Id { get; protected set; }

        public virtual int CodItemExterno { get; protected set; }

        public virtual string NomItemPTBR { get; protected set; }

        public virtual string NomItemENUS { get; protected set; }

        public virtual string NomItemESES { get; protected set; }

        public virtual int NumSequencia { get; protected set; }

        public virtual bool EstaAtivo { get; protected set; }

        public virtual DateTime CriadoEm { get; protected set; }

        public virtual DateTime? EnviadoEm { get; set; }
    }
}
