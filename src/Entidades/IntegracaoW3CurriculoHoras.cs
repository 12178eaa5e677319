/*
 * Per-year hours row for one CodFuncionarioExterno, read by IntegracaoW3CurriculoEnvioRespostaDTO
 * for yearly rows and summed column by column for the totals row. TotalDeHorasGastasEmCursos is
 * stored, not derived, and nothing checks it against the other two columns. Members are virtual,
 * and only EnviadoEm is settable from outside the type and its subclasses.
 */
namespace br.ixvanor.produto.servicos.Entidades
{
    using System;

	public class IntegracaoW3CurriculoHoras
	{
        public virtual int Id { get; protected set; }

        public virtual string CodFuncionarioExterno { get; protected set; }

        public virtual int Ano { get; protected set; }

        public virtual decimal HorasGastasEmCursosDasTrilhas { get; protected set; }

        public virtual decimal HorasGastasEmCursosLivres { get; protected set; }

        public virtual decimal TotalDeHorasGastasEmCursos { get; protected set; }

        public virtual DateTime CriadoEm { get; protected set; }

        public virtual DateTime? EnviadoEm { get; set; }
	}
}
