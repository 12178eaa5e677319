/*
 * Groups answer rows under one IDSecao. Each Configurar method wraps every input item in an
 * IntegracaoW3CurriculoEnvioRespostaDTO and appends it to Respostas, so repeated calls accumulate.
 * The hours method sorts by year, newest first, and then closes with a totals row.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    using System.Collections.Generic;
    using System.Linq;
    using br.ixvanor.produto.servicos.Entidades;

    public class IntegracaoW3CurriculoEnvioSecaoDTO
    {
        public string IDSecao { get; private set; }

        public List<IntegracaoW3CurriculoEnvioRespostaDTO> Respostas { get; private set; } = new List<IntegracaoW3CurriculoEnvioRespostaDTO>();

        public IntegracaoW3CurriculoEnvioSecaoDTO(string idSecao)
        {
            IDSecao = idSecao;
        }

        /// <summary>
        /// A null cursos throws, while an empty sequence adds nothing.
        /// </summary>
        public void ConfigurarOsCursos(IEnumerable<IntegracaoW3CurriculoCurso> cursos)
        {
            foreach (var curso in cursos)
            {
                var resposta = new IntegracaoW3CurriculoEnvioRespostaDTO(curso);
                Respostas.Add(resposta);
            }
        }

        public void ConfigurarAsTrilhas(IEnumerable<IntegracaoW3CurriculoTrilha> trilhas)
        {
            foreach (var trilha in trilhas)
            {
                var resposta = new IntegracaoW3CurriculoEnvioRespostaDTO(trilha);
                Respostas.Add(resposta);
            }
        }

        public void ConfigurarAsHoras(IEnumerable<IntegracaoW3CurriculoHoras> horas)
        {
            // horas is enumerated four times, once here and once per Sum, so it must yield the
            // same items each time. For example, years with trail hours 3 and 10.5 give two rows,
            // the later year first.
            foreach (var hora in horas.OrderByDescending(x => x.Ano))
            {
                var resposta = new IntegracaoW3CurriculoEnvioRespostaDTO(hora);
                Respostas.Add(resposta);
            }

            // The totals sum each stored column, including the stored per-year total rather than
            // recomputing it. Continuing the example, trail totals give 13.50, and empty input
            // still adds a row of 0.00 figures.
            var totalDeHorasGastasEmCursosDasTrilhas = horas.Sum(x => x.HorasGastasEmCursosDasTrilhas);
            var totalDeHorasGastasEmCursosLivres = horas.Sum(x => x.HorasGastasEmCursosLivres);
            var totalDeHorasGastasEmCursos = horas.Sum(x => x.TotalDeHorasGastasEmCursos);
            Respostas.Add(new IntegracaoW3CurriculoEnvioRespostaDTO(totalDeHorasGastasEmCursosDasTrilhas, totalDeHorasGastasEmCursosLivres, totalDeHorasGastasEmCursos));
        }
    }
}
