/*
 * Root payload for one CodFuncionarioExterno, holding sections keyed by an id string. Each
 * Configurar method looks up the section for its fixed id, creating and appending it on first use.
 * It then hands its rows to the section's matching method, which appends one answer per row.
 * Sections appear in Secoes in the order their methods are first called. Calling a method again
 * adds rows to the existing section rather than creating a second one.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    using System.Collections.Generic;
    using System.Linq;
    using br.ixvanor.produto.servicos.Entidades;

    public class IntegracaoW3CurriculoEnvioDTO
    {
        public string CodFuncionarioExterno { get; private set; }

        public List<IntegracaoW3CurriculoEnvioSecaoDTO> Secoes { get; private set; } = new List<IntegracaoW3CurriculoEnvioSecaoDTO>();

        /// <summary>
        /// The code is stored as given, with no null or blank check.
        /// </summary>
        public IntegracaoW3CurriculoEnvioDTO(string codFuncionarioExterno)
        {
            CodFuncionarioExterno = codFuncionarioExterno;
        }

        public void ConfigurarOsCursos(IEnumerable<IntegracaoW3CurriculoCurso> cursos)
        {
            // SingleOrDefault throws InvalidOperationException if Secoes, a public mutable list,
            // holds two sections with this id; these methods themselves never add a second one.
            var secao = Secoes.SingleOrDefault(x => x.IDSecao == "IxvanorCursos");
            if (secao == null)
            {
                secao = new IntegracaoW3CurriculoEnvioSecaoDTO("IxvanorCursos");
                Secoes.Add(secao);
            }
            secao.ConfigurarOsCursos(cursos);
        }

        /// <summary>
        /// Same reuse rule as the courses section: a repeated call adds more rows to the
        /// "IxvanorTrilhas" section.
        /// </summary>
        public void ConfigurarAsTrilhas(IEnumerable<IntegracaoW3CurriculoTrilha> trilhas)
        {
            var secao = Secoes.SingleOrDefault(x => x.IDSecao == "IxvanorTrilhas");
            if (secao == null)
            {
                secao = new IntegracaoW3CurriculoEnvioSecaoDTO("IxvanorTrilhas");
                Secoes.Add(secao);
            }
            secao.ConfigurarAsTrilhas(trilhas);
        }

        public void ConfigurarAsHoras(IEnumerable<IntegracaoW3CurriculoHoras> horas)
        {
            // The section appends a totals row on every call, so calling this twice leaves two
            // totals rows.
            var secao = Secoes.SingleOrDefault(x => x.IDSecao == "IxvanorHorasInvestidasTreinamentos");
            if (secao == null)
            {
                secao = new IntegracaoW3CurriculoEnvioSecaoDTO("IxvanorHorasInvestidasTreinamentos");
                Secoes.Add(secao);
            }
            secao.ConfigurarAsHoras(horas);
        }
    }
}
