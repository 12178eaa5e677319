/*
 * Wraps one IntegracaoW3ListaEnvioListaDTO with two flags, both false unless set.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    public class IntegracaoW3ListaEnvioDTO
    {
        public IntegracaoW3ListaEnvioListaDTO Lista { get; set; }

        public bool ExcluirItensNaoInformados { get; set; }

        public bool ReordenarListaAlfabeticamente { get; set; }
    }
}
