/*
 * Record of a scheduled item with official and real UTC start and end times plus two state flags.
 * Encerrar clears both flags, and JaTerminou compares the real end with the current UTC clock. The
 * two are independent: Encerrar does not move FimRealUtc, and JaTerminou ignores the flags.
 */
using System;

namespace br.ixvanor.produto.servicos.Entidades
{
	public class Programa
	{
		/// <summary>
		/// With no public constructor, instances come only from subclasses or code that invokes
		/// this constructor through reflection.
		/// </summary>
		protected Programa() { }

		public virtual int Id { get; protected set; }

		public virtual Canal Canal { get; protected set; }

		/// <summary>
		/// Id da agenda gerado no portal do cliente
		/// </summary>
		public virtual int IdDaAgenda { get; protected set; }

		public virtual string Nome { get; protected set; }

		public virtual DateTime InicioOficialUtc { get; protected set; }

		public virtual DateTime FimOficialUtc { get; protected set; }

		public virtual DateTime InicioRealUtc { get; protected set; }

		public virtual DateTime FimRealUtc { get; protected set; }

		public virtual bool EstaRodando { get; protected set; }

		public virtual bool EstaTransmitindo { get; protected set; }

		public virtual string IdentificacaoNoAzure { get; protected set; }

		/// <summary>
		/// Obrigatório se <see cref="EstaTransmitindo"/> == True
		/// </summary>
		public virtual string UrlDaTransmissaoAoVivo { get; protected set; }

		/// <summary>
		/// Obrigatório se <see cref="EstaTransmitindo"/> == False
		/// </summary>
		public virtual string UrlDaGravacao { get; protected set; }

		public virtual void Encerrar()
		{
			EstaRodando = false;
			EstaTransmitindo = false;
		}

		public virtual bool JaTerminou()
		{
			// The comparison is inclusive, so a real end equal to the current UTC instant counts
			// as finished, even while EstaRodando is still true.
			return FimRealUtc <= DateTime.UtcNow;
		}
	}
}
