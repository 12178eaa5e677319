/*
 * One list entry: three name variants, its own and its parent's external codes, and NumSequencia,
 * which defaults to 0.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    public class IntegracaoW3ListaEnvioItemDTO
    {
        public string NomItemPTBR { get; set; }

        public string NomItemENUS { get; set; }

        public string NomItemESES { get; set; }

        public string CodItemExterno { get; set; }

        public string CodItemPaiExterno { get; set; }

        public int NumSequencia { get; set; }
    }
}
