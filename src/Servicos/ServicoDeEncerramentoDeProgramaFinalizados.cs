namespace br.ixvanor.produto.servicos.Servicos
{
    /// <summary>
    /// Registered with Windsor beside the other closing services; no caller uses a member of it.
    /// </summary>
    public class ServicoDeEncerramentoDeProgramaFinalizados
    {
    }
}
