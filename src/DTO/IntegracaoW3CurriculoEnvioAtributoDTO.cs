/*
 * Every answer built by IntegracaoW3CurriculoEnvioRespostaDTO sets IDAtributo and exactly one of
 * CodItemExterno or DscResposta.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    public class IntegracaoW3CurriculoEnvioAtributoDTO
    {
        public string IDAtributo { get; set; }

        public string CodItemExterno { get; set; }

        public string DscResposta { get; set; }
    }
}
