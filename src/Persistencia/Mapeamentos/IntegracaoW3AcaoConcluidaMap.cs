/*
 * Maps IntegracaoW3AcaoConcluida to the plural IntegracaoW3AcoesConcluidas table with an identity
 * key. For each CodFuncionarioNumero and CodFuncionarioTipo pair, it records the external training
 * code, id and type, the IndConclusao flag, DatConclusao and CriadoEm.
 */
using br.ixvanor.produto.servicos.Entidades;
using FluentNHibernate.Mapping;

namespace br.ixvanor.produto.servicos.Persistencia.Mapeamentos
{
    public class IntegracaoW3AcaoConcluidaMap : ClassMap<IntegracaoW3AcaoConcluida>
    {
        public IntegracaoW3AcaoConcluidaMap()
        {
            Table("IntegracaoW3AcoesConcluidas");
            Id(x => x.Id).GeneratedBy.Identity();
            Map(x => x.CodTreinamentoExterno).Column("CodTreinamentoExterno").Not.Nullable();
            Map(x => x.IdTreinamentoExterno).Column("IdTreinamentoExterno").Not.Nullable();
            Map(x => x.TipoTreinamentoExterno).Column("TipoTreinamentoExterno").Not.Nullable();
            Map(x => x.CodFuncionarioNumero).Column("CodFuncionarioNumero").Not.Nullable();
            Map(x => x.CodFuncionarioTipo).Column("CodFuncionarioTipo").Not.Nullable();
            Map(x => x.IndConclusao).Column("IndConclusao").Not.Nullable();
            Map(x => x.DatConclusao).Column("DatConclusao").Not.Nullable();
            Map(x => x.CriadoEm).Column("CriadoEm").Not.Nullable();
            // EnviadoEm is the only nullable column; the repositories shown for other W3 item
            // types select unsent rows by a null EnviadoEm.
            Map(x => x.EnviadoEm).Column("EnviadoEm").Nullable();
        }
    }
}
