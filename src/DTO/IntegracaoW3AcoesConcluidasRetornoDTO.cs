/*
 * Same shape as IntegracaoW3AcervoPDIRetornoDTO: a top-level message plus per-item results.
 * PossuiErros is true only when an item carries a non-blank message, and a null list gives false.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    using System.Collections.Generic;
    using System.Linq;

    public class IntegracaoW3AcoesConcluidasRetornoDTO
    {
        public string DcsMensagemValidacao { get; set; }

        public bool PossuiErros()
        {
            return ObjetoRetorno != null && ObjetoRetorno.Any(x => !string.IsNullOrWhiteSpace(x.DscMensagemValidacao));
        }

        public IEnumerable<IntegracaoW3AcoesConcluidasRetornoItemDTO> ObjetoRetorno { get; set; } = new List<IntegracaoW3AcoesConcluidasRetornoItemDTO>();
    }
}
