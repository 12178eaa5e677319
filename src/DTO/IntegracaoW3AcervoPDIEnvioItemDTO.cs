/*
 * Flat record for one batch row, with name and description pairs in PTBR, ENUS and ESES variants
 * for the action category, the action and the item. It also carries an external code, a char flag,
 * a link string and a string array.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    public class IntegracaoW3AcervoPDIEnvioItemDTO
    {
        public string CodTreinamentoExterno { get; set; }

        public string NomCategoriaAcaoPTBR { get; set; }

        public string NomCategoriaAcaoENUS { get; set; }

        public string NomCategoriaAcaoESES { get; set; }

        public string NomAcaoPTBR { get; set; }

        public string NomAcaoENUS { get; set; }

        public string NomAcaoESES { get; set; }

        public string DscAcaoPTBR { get; set; }

        public string DscAcaoENUS { get; set; }

        public string DscAcaoESES { get; set; }

        public char IndAtivo { get; set; }

        public string NomItemPTBR { get; set; }

        public string NomItemENUS { get; set; }

        public string NomItemESES { get; set; }

        public string DscLinkTreinamentoExterno { get; set; }

        /// <summary>
        /// Has no default, so it stays null unless assigned.
        /// </summary>
        public string[] UsuarioPublicoAlvo { get; set; }

        public string DscCategoriaAcaoPTBR { get; set; }

        public string DscCategoriaAcaoENUS { get; set; }

        public string DscCategoriaAcaoESES { get; set; }
    }
}
