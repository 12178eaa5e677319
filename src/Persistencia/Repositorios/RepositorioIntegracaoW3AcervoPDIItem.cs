/*
 * Loads unsent IntegracaoW3AcervoPDIItem rows and then fills in, for each one, the documents of
 * the users allowed to see its training. The second step first refreshes the audience hierarchy
 * with a stored procedure and then reads each training's Visibilidade. For restricted trainings,
 * it runs raw SQL that expands audience groups down their hierarchy. Items are changed in place
 * and returned as the same sequence, and the second method takes the kind of list the first one
 * returns.
 */
using br.ixvanor.produto.servicos.Entidades;
using NHibernate.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioIntegracaoW3AcervoPDIItem
    {

        private readonly NHibernate.ISession _session;

        public RepositorioIntegracaoW3AcervoPDIItem(NHibernate.ISession session)
        {
            _session = session;
        }

        public IEnumerable<IntegracaoW3AcervoPDIItem> ObterTodosOsItensQueAindaNaoForamEnviados()
        {
            // Only rows with no EnviadoEm count as unsent; ordering by IdTreinamentoExterno keeps
            // the items of one training together.
            List<IntegracaoW3AcervoPDIItem> itens = _session
                .Query<IntegracaoW3AcervoPDIItem>()
                .Where(item => !item.EnviadoEm.HasValue)
                .OrderBy(item => item.IdTreinamentoExterno)
                .ToList();

            return itens;
        }

        public IEnumerable<IntegracaoW3AcervoPDIItem> ObterDocumentosDosUsuariosDosItensQueAindaNaoForamEnviados(IEnumerable<IntegracaoW3AcervoPDIItem> itens)
        {

            string sqlAtualizacaoHierarquiaPublicosAlvo = @"EXEC PROC_AtualizaHierarquiaPublicosAlvo
                                         /*Executa a proc para atualizar a hierarquia dos publicos alvos, pois existe esta dependencia*/";

            // The procedure runs once for the whole batch, before any audience query reads
            // PublicoAlvo.Hierarquia.
            _session.CreateSQLQuery(sqlAtualizacaoHierarquiaPublicosAlvo).ExecuteUpdate();

            // It is declared outside the loop so the catch can name the training that failed; each
            // iteration sets it as its first step.
            string idTreinamentoExterno = string.Empty;
            foreach (IntegracaoW3AcervoPDIItem item in itens)
            {
                try
                {
                    int idTreinamento = item.IdTreinamentoExterno;
                    idTreinamentoExterno = idTreinamento.ToString();

                    string tipoTreinamento = item.TipoBaseTreinamentoExterno;
                    string sqlVisibilidade = string.Empty;

                    // The training type picks the table that holds Visibilidade: ConteudoBase for
                    // Conteudo and Curso for Curso.
                    switch (tipoTreinamento)
                    {
                        case "Conteudo":
                        {
                            sqlVisibilidade = "SELECT Visibilidade FROM ConteudoBase (NOLOCK) WHERE Id = :id";
                        }
                        break;

                        case "Curso":
                        {
                            sqlVisibilidade = "SELECT Visibilidade FROM Curso (NOLOCK) WHERE Id = :id";
                        }
                        break;
                    }

                    var visibilidadeQuery = _session.CreateSQLQuery(sqlVisibilidade);
                    visibilidadeQuery.SetParameter("id", idTreinamento);
                    // Caching is off, so every item reads the current visibility.
                    visibilidadeQuery.SetCacheable(false);
                    // FirstOrDefault gives null when no row matches the id. The Equals call below
                    // then throws, and the catch stops the send.
                    string visibilidade = visibilidadeQuery.List<string>().FirstOrDefault();

                    // Any visibility other than Restrito leaves the item with an empty audience
                    // array.
                    if (visibilidade.Equals("Restrito"))
                    {
                        string sqlUsuariosComVisibilidade = string.Empty;

                        //Primeiro verifique se a pessoa esta compartilhada para o curso atraves do publico alvo
                        if (tipoTreinamento == "Curso")
                        {
                            // The LIKE join matches each audience group whose Hierarquia starts
                            // with a restricted group's Hierarquia. A restriction to group 01
                            // therefore also admits members of 01.02 and 01.02.07. Only
                            // memberships with no DataFinal count, and only users whose Status is
                            // not Demitido.
                            sqlUsuariosComVisibilidade = @"SELECT DISTINCT U.IdPessoa, U.Documento
                                         FROM PublicoAlvo (NOLOCK) PA_Hierarquia
                                         JOIN PublicoAlvo (NOLOCK) PA_RestritoPara ON PA_Hierarquia.Hierarquia LIKE PA_RestritoPara.Hierarquia + '%'
                                         JOIN CursoRestritoPara (NOLOCK) CRP ON PA_RestritoPara.Id = CRP.IdPublicoAlvo
                                         JOIN UsuarioPublicoAlvo (NOLOCK) UPA ON PA_Hierarquia.Id = UPA.IdPublicoAlvo AND UPA.DataFinal IS NULL
                                         JOIN Usuario (NOLOCK) U ON UPA.IdUsuario = U.IdPessoa 
                                         WHERE 
	                                         U.Status <> 'Demitido'
	                                         AND CRP.IdCurso = :idCurso
                                         ";
                        }

                        if (tipoTreinamento == "Conteudo")
                        {
                            // This is the same query as for Curso, joined through
                            // ConteudoBaseRestritoPara; the parameter keeps the name idCurso so
                            // one SetParameter call serves both.
                            sqlUsuariosComVisibilidade = @"SELECT DISTINCT U.IdPessoa, U.Documento
                                         FROM PublicoAlvo (NOLOCK) PA_Hierarquia
                                         JOIN PublicoAlvo (NOLOCK) PA_RestritoPara ON PA_Hierarquia.Hierarquia LIKE PA_RestritoPara.Hierarquia + '%'
                                         JOIN ConteudoBaseRestritoPara (NOLOCK) CBRP ON PA_RestritoPara.Id = CBRP.IdPublicoAlvo
                                         JOIN UsuarioPublicoAlvo (NOLOCK) UPA ON PA_Hierarquia.Id = UPA.IdPublicoAlvo AND UPA.DataFinal IS NULL
                                         JOIN Usuario (NOLOCK) U ON UPA.IdUsuario = U.IdPessoa 
                                         WHERE 
	                                         U.Status <> 'Demitido'
	                                         AND CBRP.IdConteudoBase = :idCurso
                                         ";
                        }

                        // AddEntity turns each returned row into a Usuario through UsuarioMap, so
                        // the SELECT must return every column that map declares.
                        var usuariosComVisibilidadeComPublicoAlvoQuery = _session
                            .CreateSQLQuery(sqlUsuariosComVisibilidade)
                            .AddEntity(typeof(Usuario));

                        usuariosComVisibilidadeComPublicoAlvoQuery.SetParameter("idCurso", idTreinamento);
                        usuariosComVisibilidadeComPublicoAlvoQuery.SetCacheable(false);
                        var usuariosComVisibilidadeComPublicoAlvo = usuariosComVisibilidadeComPublicoAlvoQuery.List<Usuario>().AsQueryable();
                        // Documents are deduplicated, so two people with the same Documento
                        // produce a single entry.
                        item.UsuarioPublicoAlvo = usuariosComVisibilidadeComPublicoAlvo.Select(x => x.Documento).Distinct().ToArray();

                        /*Se não tem usuários para envio, devemos configurar as ações como inativa*/
                        if (!usuariosComVisibilidadeComPublicoAlvo.Any())
                        {
                            // An empty audience keeps UsuarioPublicoAlvo as an empty array and
                            // only adds the inactive flag.
                            item.DeveEnviarComoInativo = true;
                        }
                    }
                    else
                    {
                        item.UsuarioPublicoAlvo = new string[0];
                    }

                }
                catch (Exception e)
                {
                    // A failing item stops the send, so no item goes out without its audience.
                    throw new Exception(string.Format("Erro na obtencao de usuarios com visibilidade para o curso com id: {0}", idTreinamentoExterno), e);
                }
            }
            // The same objects come back, now carrying UsuarioPublicoAlvo and, where it was set,
            // DeveEnviarComoInativo.
            return itens;
        }

    }
}
