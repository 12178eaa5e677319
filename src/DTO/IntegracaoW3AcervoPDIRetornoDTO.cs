/*
 * Pairs a top-level message with per-item results; PossuiErros is true only when some item has a
 * non-blank validation message.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    using System.Collections.Generic;
    using System.Linq;

    public class IntegracaoW3AcervoPDIRetornoDTO
    {
        public string DcsMensagemValidacao { get; set; }

        public bool PossuiErros()
        {
            // A null ObjetoRetorno gives false, and the top-level DcsMensagemValidacao is never
            // consulted.
            return ObjetoRetorno != null && ObjetoRetorno.Any(x => !string.IsNullOrWhiteSpace(x.DscMensagemValidacao));
        }

        public IEnumerable<IntegracaoW3AcervoPDIRetornoItemDTO> ObjetoRetorno { get; set; } = new List<IntegracaoW3AcervoPDIRetornoItemDTO>();
    }
}
