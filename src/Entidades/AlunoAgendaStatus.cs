namespace br.ixvanor.produto.servicos.Entidades
{
    /// <summary>
    /// Values start at 1, so a default (zero) AlunoAgendaStatus matches no named state; the
    /// explicit numbers keep stored or serialized values stable.
    /// </summary>
    public enum AlunoAgendaStatus
    {
        /// <summary>
        /// Pendente = 1
        /// </summary>
        Pendente = 1,
        /// <summary>
        /// Aprovado = 2
        /// </summary>
        Aprovado = 2,
        /// <summary>
        /// Reprovado = 3
        /// </summary>
        Reprovado = 3,
        /// <summary>
        /// EmAprovacao = 4
        /// </summary>
        EmAprovacao = 4,
        /// <summary>
        /// Cancelado = 5
        /// </summary>
        Cancelado = 5
    }
}
