/*
 * Echoes the five fields of a sent row plus DscMensagemValidacao, which makes
 * IntegracaoW3AcoesConcluidasRetornoDTO.PossuiErros true when non-blank.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    public class IntegracaoW3AcoesConcluidasRetornoItemDTO
    {
        public string CodTreinamentoExterno { get; set; }

        public string CodFuncionario { get; set; }

        public char IndConclusao { get; set; }

        public string DatConclusao { get; set; }

        public int CodEficacia { get; set; }

        public string DscMensagemValidacao { get; set; }
    }
}
