/*
 * Pairs an external list code with an external item code.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    public class IntegracaoW3ListaExclusaoEnvioDTO
    {
        public string CodListaExterno { get; set; }

        public string CodItemExterno { get; set; }
    }
}
