/*
 * Builds one row of a section as a fixed, ordered list of attribute answers. There is one
 * constructor per source: an IntegracaoW3CurriculoCurso, an IntegracaoW3CurriculoTrilha, an
 * IntegracaoW3CurriculoHoras, or three precomputed totals. Numbers are written with F2 and dates
 * with ToShortDateString, both under the current culture. Missing values become the placeholder "
 * - " rather than null. The private helpers turn a content type and id into query-string fragments
 * for access and certificate links, and return an empty string for types they do not match.
 */
namespace br.ixvanor.produto.servicos.DTO
{
    using System;
    using System.Collections.Generic;
    using br.ixvanor.produto.servicos.Entidades;

    public class IntegracaoW3CurriculoEnvioRespostaDTO
    {
        public IEnumerable<IntegracaoW3CurriculoEnvioAtributoDTO> RespostaAtributo { get; private set; }

        /// <summary>
        /// Produces ten answers in a fixed order; curso must not be null, because its members are
        /// read directly.
        /// </summary>
        public IntegracaoW3CurriculoEnvioRespostaDTO(IntegracaoW3CurriculoCurso curso)
        {
            // CargaHoraria is parsed with the current culture, so under a dot-separator culture
            // "2.5" becomes "2.50", while empty or non-numeric text gives " - ". Without a
            // DataDeConclusao the end-date answer is " - ", but the year answer falls back to
            // today's year. The justification answer is always "N/A".
            RespostaAtributo = new List<IntegracaoW3CurriculoEnvioAtributoDTO>
            {
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorCursosCurso", CodItemExterno = curso.IdDoCurso.ToString() },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorCursosLinkCurso", DscResposta = GerarOLinkDeAcessoAoCurso(curso) },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorCursosTipoConteudo", CodItemExterno = curso.Tipo },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorCursosCargaHoraria", DscResposta = decimal.TryParse(curso.CargaHoraria, out var cargaHoraria) ? cargaHoraria.ToString("F2") : " - " },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorCursosTermino", DscResposta = curso.DataDeConclusao != null ? curso.DataDeConclusao.Value.ToShortDateString() : " - " },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorCursosStatus", CodItemExterno = curso.Status },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorCursosCertificado", DscResposta = GerarOLinkDeAcessoAoCertificadoDoCurso(curso) },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorCursosAproveitamento", DscResposta = curso.Aproveitamento != null ? curso.Aproveitamento.Value.ToString("F2") : " - " },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorCursosJustificativa", DscResposta = "N/A" },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorCursosAnoRealizacao", DscResposta = curso.DataDeConclusao != null ? curso.DataDeConclusao.Value.Year.ToString() : DateTime.Today.Year.ToString() }
            };
        }

        /// <summary>
        /// Produces eight answers. The content code joins type and id with an underscore, so
        /// TipoDoConteudo "CursoOnline" with IdDoConteudo 42 gives "CursoOnline_42".
        /// </summary>
        public IntegracaoW3CurriculoEnvioRespostaDTO(IntegracaoW3CurriculoTrilha trilha)
        {
            // CargaHoraria parsing and the " - " fallbacks work as in the curso constructor; this
            // row has no end-date or year answer.
            RespostaAtributo = new List<IntegracaoW3CurriculoEnvioAtributoDTO>
            {
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorTrilhasTrilha", CodItemExterno = trilha.IdDaTrilha.ToString() },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorTrilhasConteudo", CodItemExterno = $"{trilha.TipoDoConteudo}_{trilha.IdDoConteudo}" },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorTrilhasLinkConteudo", DscResposta = GerarOLinkDeAcessoAoConteudo(trilha) },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorTrilhasTipoConteudo", CodItemExterno = trilha.TipoDoConteudo },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorTrilhasCargaHoraria", DscResposta = decimal.TryParse(trilha.CargaHoraria, out var cargaHoraria) ? cargaHoraria.ToString("F2") : " - " },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorTrilhasStatus", CodItemExterno = trilha.Status },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorTrilhasCertificado", DscResposta = GerarOLinkDeAcessoAoCertificadoDoConteudo(trilha) },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorTrilhasAproveitamento", DscResposta = trilha.Aproveitamento != null ? trilha.Aproveitamento.Value.ToString("F2") : " - " }
            };
        }

        /// <summary>
        /// One row per year: Ano as plain text and the three hour figures with two decimals, e.g.
        /// 10.5 becomes "10.50" under a dot-separator culture.
        /// </summary>
        public IntegracaoW3CurriculoEnvioRespostaDTO(IntegracaoW3CurriculoHoras horas)
        {
            RespostaAtributo = new List<IntegracaoW3CurriculoEnvioAtributoDTO>
            {
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorHorasAno", DscResposta = horas.Ano.ToString() },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorHorasTrilhasAprendizado", DscResposta = horas.HorasGastasEmCursosDasTrilhas.ToString("F2") },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorHorasCursosLivres", DscResposta = horas.HorasGastasEmCursosLivres.ToString("F2") },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorHorasTotal", DscResposta = horas.TotalDeHorasGastasEmCursos.ToString("F2") }
            };
        }

        /// <summary>
        /// Uses the same four attribute ids as a yearly row, but the year answer holds the label
        /// "TOTAL GERAL", so anything reading that answer cannot assume it parses as a number.
        /// </summary>
        public IntegracaoW3CurriculoEnvioRespostaDTO(decimal totalDeHorasGastasEmCursosDasTrilhas, decimal totalDeHorasGastasEmCursosLivres, decimal totalDeHorasGastasEmCursos)
        {
            RespostaAtributo = new List<IntegracaoW3CurriculoEnvioAtributoDTO>
            {
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorHorasAno", DscResposta = "TOTAL GERAL" },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorHorasTrilhasAprendizado", DscResposta = totalDeHorasGastasEmCursosDasTrilhas.ToString("F2") },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorHorasCursosLivres", DscResposta = totalDeHorasGastasEmCursosLivres.ToString("F2") },
                new IntegracaoW3CurriculoEnvioAtributoDTO { IDAtributo = "IxvanorHorasTotal", DscResposta = totalDeHorasGastasEmCursos.ToString("F2") }
            };
        }

        /// <summary>
        /// Picks the fragment by curso.Tipo, so "Online" with IdDoCurso 15 gives
        /// "tipo-conteudo=CursoOnlineDetalhe&amp;id-conteudo=15". The match is exact and
        /// case-sensitive, so any other Tipo, including null, falls to the empty default.
        /// </summary>
        private string GerarOLinkDeAcessoAoCurso(IntegracaoW3CurriculoCurso curso)
        {
            switch (curso.Tipo)
            {
                case "Presencial":
                    return $"tipo-conteudo=CursoPresencial&id-conteudo={curso.IdDoCurso}";
                case "Online":
                    return $"tipo-conteudo=CursoOnlineDetalhe&id-conteudo={curso.IdDoCurso}";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// PossuiCertificado is checked before the type, so without a certificate the result is
        /// empty for every Tipo. Otherwise the same Presencial/Online split applies, pointing at
        /// certificate content types.
        /// </summary>
        private string GerarOLinkDeAcessoAoCertificadoDoCurso(IntegracaoW3CurriculoCurso curso)
        {
            if (!curso.PossuiCertificado)
            {
                return string.Empty;
            }

            switch (curso.Tipo)
            {
                case "Presencial":
                    return $"tipo-conteudo=CursoPresencialCertificado&id-conteudo={curso.IdDoCurso}";
                case "Online":
                    return $"tipo-conteudo=CursoOnlineCertificado&id-conteudo={curso.IdDoCurso}";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Unlike the other helpers it has no unmatched-type case: every trilha gets a fragment
        /// carrying both IdDoConteudo and IdDaTrilha.
        /// </summary>
        private string GerarOLinkDeAcessoAoConteudo(IntegracaoW3CurriculoTrilha trilha)
        {
            return $"tipo-conteudo=Trilha&id-conteudo={trilha.IdDoConteudo}&id-trilha={trilha.IdDaTrilha}";
        }

        /// <summary>
        /// Trilha content types are matched as "CursoPresencial" and "CursoOnline", not the
        /// "Presencial" and "Online" values used for curso.Tipo. Any other content type gets no
        /// certificate link even when PossuiCertificado is true.
        /// </summary>
        private string GerarOLinkDeAcessoAoCertificadoDoConteudo(IntegracaoW3CurriculoTrilha trilha)
        {
            if (!trilha.PossuiCertificado)
            {
                return string.Empty;
            }

            switch (trilha.TipoDoConteudo)
            {
                case "CursoPresencial":
                    return $"tipo-conteudo=CursoPresencialCertificado&id-conteudo={trilha.IdDoConteudo}";
                case "CursoOnline":
                    return $"tipo-conteudo=CursoOnlineCertificado&id-conteudo={trilha.IdDoConteudo}";
                default:
                    return string.Empty;
            }
        }
    }
}
