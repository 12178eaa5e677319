/*
 * Batch holder with a TipoCarga string and a list of item rows that starts empty instead of null.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    using System.Collections.Generic;

    public class IntegracaoW3AcoesConcluidasEnvioDTO
    {
        public string TipoCarga { get; set; }

        public IEnumerable<IntegracaoW3AcoesConcluidasEnvioItemDTO> AcoesConcluidas { get; set; } = new List<IntegracaoW3AcoesConcluidasEnvioItemDTO>();
    }
}
