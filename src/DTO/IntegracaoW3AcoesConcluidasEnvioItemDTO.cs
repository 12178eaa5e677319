/*
 * One row linking CodTreinamentoExterno and CodFuncionario; DatConclusao is a string, not a
 * DateTime, so its format is up to the caller.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    public class IntegracaoW3AcoesConcluidasEnvioItemDTO
    {
        public string CodTreinamentoExterno { get; set; }

        public string CodFuncionario { get; set; }

        public char IndConclusao { get; set; }

        public string DatConclusao { get; set; }

        public int CodEficacia { get; set; }
    }
}
