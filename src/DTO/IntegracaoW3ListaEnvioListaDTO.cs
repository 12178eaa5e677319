/*
 * List header: three name variants, IndHierarquica as a string rather than a bool, own and parent
 * external codes, and the entries.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    using System.Collections.Generic;

    public class IntegracaoW3ListaEnvioListaDTO
    {
        public string NomListaPTBR { get; set; }

        public string NomListaENUS { get; set; }

        public string NomListaESES { get; set; }

        public string IndHierarquica { get; set; }

        public string CodListaExterno { get; set; }

        public string CodListaPaiExterno { get; set; }

        /// <summary>
        /// Unlike the batch DTOs, Itens has no default and stays null unless assigned.
        /// </summary>
        public IEnumerable<IntegracaoW3ListaEnvioItemDTO> Itens { get; set; }
    }
}
