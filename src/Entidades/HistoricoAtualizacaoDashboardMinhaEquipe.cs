/*
 * Records a refresh of the Minha Equipe dashboard: when it last ran, when the next run is due, a
 * free-text note, and a status of Sucesso (1) or Erro (2). All members are publicly settable.
 */
using System;

namespace br.ixvanor.produto.servicos.Entidades
{
    public class HistoricoAtualizacaoDashboardMinhaEquipe
    {
        public enum TipoStatus
        {
            Sucesso = 1,
            Erro = 2
        }
        public virtual int Id { get; set; }
        public virtual DateTime DataUltimaAtualizacao { get; set; }
        public virtual DateTime DataProximaAtualizacao { get; set; }
        public virtual string Observacao { get; set; }
        public virtual TipoStatus Status { get; set; }
    }
}
