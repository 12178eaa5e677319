/*
 * Holds one batch: four free-form string settings plus a list of IntegracaoW3AcervoPDIEnvioItemDTO
 * rows.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    using System.Collections.Generic;

    public class IntegracaoW3AcervoPDIEnvioDTO
    {
        public string TipoCarga { get; set; }

        public string IntegracaoItensPDI { get; set; }

        public string IntegracaoItensAC { get; set; }

        public string IdiomaPrincipal { get; set; }

        /// <summary>
        /// The list starts empty rather than null, but a caller can still assign null over it.
        /// </summary>
        public IEnumerable<IntegracaoW3AcervoPDIEnvioItemDTO> AcervoPDI { get; set; } = new List<IntegracaoW3AcervoPDIEnvioItemDTO>();
    }
}
