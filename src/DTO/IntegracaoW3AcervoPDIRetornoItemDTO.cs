/*
 * Result for one row: the fields of IntegracaoW3AcervoPDIEnvioItemDTO minus UsuarioPublicoAlvo and
 * the three DscCategoriaAcao variants, plus DscMensagemValidacao.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    public class IntegracaoW3AcervoPDIRetornoItemDTO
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
        /// Any non-blank value here makes IntegracaoW3AcervoPDIRetornoDTO.PossuiErros return true;
        /// null or whitespace counts as no message.
        /// </summary>
        public string DscMensagemValidacao { get; set; }
    }
}
