/*
 * Row for one CodFuncionarioExterno that IntegracaoW3CurriculoEnvioRespostaDTO turns into a
 * section row. CargaHoraria stays a string and is parsed only at that point, with unparsable text
 * shown as " - ". TipoDoConteudo values "CursoPresencial" and "CursoOnline" select the certificate
 * link. Members are virtual with protected setters; EnviadoEm alone is publicly settable.
 */
namespace br.ixvanor.produto.servicos.Entidades
{
    using System;

    public class IntegracaoW3CurriculoTrilha
    {
        public virtual int Id { get; protected set; }

        public virtual string CodFuncionarioExterno { get; protected set; }

        public virtual int IdDaTrilha { get; protected set; }

        public virtual int IdDoConteudo { get; protected set; }

        public virtual string TipoDoConteudo { get; protected set; }

        public virtual string CargaHoraria { get; protected set; }

        public virtual string Status { get; protected set; }

        public virtual bool PossuiCertificado { get; protected set; }

        public virtual DateTime? DataDeConclusao { get; protected set; }

        public virtual decimal? Aproveitamento { get; protected set; }

        public virtual bool ATrilhaEstaAtiva { get; protected set; }

        public virtual int Rodada { get; protected set; }

        public virtual DateTime CriadoEm { get; protected set; }

        public virtual DateTime? EnviadoEm { get; set; }
    }
}
