/*
 * Works through the pending rows of the FilaBanco table. A row with a positive Parametros3 is
 * treated as a track id and expanded into distinct (user, content) pairs; any other row holds one
 * pair in Parametros1 and Parametros2. The PROC_UsuarioCursoStatusProgOriginal procedure runs once
 * per distinct pair within a call, and the row is then deleted. Each helper opens its own
 * SqlConnection from the "Default" connection string and runs its SQL through Dapper.
 * ProcessarItensOld instead reads the track id from Parametros1 and marks rows as executed rather
 * than deleting them.
 */
using br.ixvanor.produto.servicos.Entidades;
using Dapper;
using NHibernate;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;

namespace br.ixvanor.produto.servicos.Persistencia.Repositorios
{
    public class RepositorioAgendamentosDiversos
    {
        private readonly ISession _session;

        public RepositorioAgendamentosDiversos(ISession session)
        {
            _session = session;
        }
        public void ProcessarItens()
        {
            // The queue is read once, so rows inserted while this loop runs are only picked up by
            // the next call.
            List<FilaBanco> filaProcesso = ObterItensDaFilaAProcessar();

            // The key is (user, content), so a pair produced by several rows or tracks runs the
            // hour-long procedure once per call; the stored value is never read.
            Dictionary<Tuple<int, int>, int> executados = new Dictionary<Tuple<int, int>, int>();

            foreach (FilaBanco itemFila in filaProcesso)
            {
                // Parametros3 must parse as an integer, or int.Parse throws and stops the run;
                // rows already handled stay deleted and the rest stay queued. For example, "12"
                // expands track 12, while "0" falls through to the single-pair branch.
                if (int.Parse(itemFila.Parametros3) > 0)
                {
                    List<ConteudoTrilha> conteudoTrilha = ObterConteudoTrilhas(int.Parse(itemFila.Parametros3));

                    foreach (ConteudoTrilha itemTrilha in conteudoTrilha)
                    {
                        Tuple<int, int> chave = new Tuple<int, int>(itemTrilha.IdUsuario, itemTrilha.IdConteudo);
                        if (!executados.ContainsKey(chave))
                        {
                            executados.Add(chave, itemTrilha.IdConteudo);
                            AtualizarUsuariosTrilhaOriginal(itemTrilha.IdUsuario, itemTrilha.IdConteudo);
                        }
                    }
                    // Deletes this row only, so a row added for the track after the queue was read
                    // waits for the next run. Later entries for the same track in the in-memory
                    // list still query the track again, but their pairs are skipped.
                    DeletarRegistros(int.Parse(itemFila.Parametros3), itemFila.Id);
                }
                else
                {
                    // In this branch Parametros1 is the user id and Parametros2 the content id,
                    // and both must parse as integers.
                    var idUsuario = int.Parse(itemFila.Parametros1);
                    var idConteudo = int.Parse(itemFila.Parametros2);

                    Tuple<int, int> chave = new Tuple<int, int>(idUsuario, idConteudo);
                    if (!executados.ContainsKey(chave))
                    {
                        executados.Add(chave, idConteudo);
                        AtualizarUsuariosTrilhaOriginal(idUsuario, idConteudo);
                    }
                    // The row is deleted only after the procedure returns, so if the procedure
                    // throws, the row stays queued for a retry; the filter also requires the
                    // stored parameters to match the parsed values.
                    DeletarRegistros(idUsuario, idConteudo, itemFila.Id);
                }
            }
        }

        /// <summary>
        /// This variant treats every row as a track request keyed by Parametros1 and keeps the row,
        /// setting Executada instead of deleting it.
        /// </summary>
        public void ProcessarItensOld()
        {
            List<FilaBanco> filaProcesso = ObterItensDaFilaAProcessar();

            Dictionary<Tuple<int, int>, int> executados = new Dictionary<Tuple<int, int>, int>();

            foreach (FilaBanco itemFila in filaProcesso)
            {
                List<ConteudoTrilha> conteudoTrilha = ObterConteudoTrilhas(int.Parse(itemFila.Parametros1));

                foreach (ConteudoTrilha itemTrilha in conteudoTrilha)
                {
                    Tuple<int, int> chave = new Tuple<int, int>(itemTrilha.IdUsuario, itemTrilha.IdConteudo);
                    if (!executados.ContainsKey(chave))
                    {

                        executados.Add(chave, itemTrilha.IdConteudo);
                        AtualizarUsuariosTrilhaOriginal(itemTrilha.IdUsuario, itemTrilha.IdConteudo);
                    }
                }
                AtualizarRegistros(itemFila.Id);

                
            }

        }

        /// <summary>
        /// Returns the distinct (user, content) pairs of one track, skipping users whose Status is
        /// 'Demitido' and content other than CursoOnline or CursoPresencial. If the list is empty,
        /// the caller still deletes the queue row.
        /// </summary>
        private List<ConteudoTrilha> ObterConteudoTrilhas(int idtrilha)
        {
            string sqlConnection = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            using (SqlConnection cnn = new SqlConnection(sqlConnection))
            {
                var sql = @"select distinct ti.IdUsuario, tii.IdConteudo from TrilhaIndiv ti 
                        inner join Usuario us on us.IdPessoa = ti.IdUsuario and us.Status <> 'Demitido'                           
                        inner join TrilhaIndivItem tii on tii.IdTrilhaIndiv = ti.Id
                        where ti.IdTrilha = @Idtrilha and (tii.TipoConteudoTrilha = 'CursoOnline' or tii.TipoConteudoTrilha = 'CursoPresencial' )";
                         

                var parameters = new DynamicParameters();
                parameters.Add("@Idtrilha", idtrilha);


                return cnn.Query<ConteudoTrilha>(sql, parameters).ToList();
            }
        }

        /// <summary>
        /// Dapper maps the columns of `select *` onto FilaBanco properties by name, so a renamed
        /// column silently leaves a property at its default.
        /// </summary>
        private List<FilaBanco> ObterItensDaFilaAProcessar()
        {
            string sqlConnection = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            using (SqlConnection cnn = new SqlConnection(sqlConnection))
            {
                var sql = @"select * from FilaBanco where Executada = 0 ";

                return cnn.Query<FilaBanco>(sql).ToList();
            }
        }

        /// <summary>
        /// DataExecucao takes the database server's clock through GetDate(), not the application's
        /// clock.
        /// </summary>
        private void AtualizarRegistros(int idFila)
        {
            string sqlConnection = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            using (SqlConnection cnn = new SqlConnection(sqlConnection))
            {
                DynamicParameters param = new DynamicParameters();
                param.Add("@Id", idFila);

                var sqlQuery = @"update FilaBanco set Executada = 1, DataExecucao = GetDate() 
                                 where Id = @Id;";

                cnn.Execute(sqlQuery, param);
            }
        }

        /// <summary>
        /// Deletes a single-pair row, matching on its Id together with both stored parameters.
        /// </summary>
        private void DeletarRegistros(int idUsuario, int idConteudo, int idFila)
        {
            string sqlConnection = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            using (SqlConnection cnn = new SqlConnection(sqlConnection))
            {
                DynamicParameters param = new DynamicParameters();
                param.Add("@Parametros1", idUsuario);
                param.Add("@Parametros2", idConteudo);
                param.Add("@Id", idFila);

                var sqlQuery = @"delete from FilaBanco
                                 where (Parametros1 = @Parametros1 and Parametros2 = @Parametros2) and Id = @Id;";

                cnn.Execute(sqlQuery, param);
            }
        }
        /// <summary>
        /// Deletes a track row, matching on its Id and Parametros3.
        /// </summary>
        private void DeletarRegistros(int idTrilha, int idFila)
        {
            string sqlConnection = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            using (SqlConnection cnn = new SqlConnection(sqlConnection))
            {
                DynamicParameters param = new DynamicParameters();
                param.Add("@Parametros3", idTrilha);
                param.Add("@Id", idFila);

                var sqlQuery = @"delete from FilaBanco
                                 where (Parametros3 = @Parametros3) and Id = @Id;";

                cnn.Execute(sqlQuery, param);
            }
        }

        private void AtualizarUsuariosTrilhaOriginal(int idUsuario, int idCurso)
        {
            string sqlConnection = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
            using (SqlConnection cnn = new SqlConnection(sqlConnection))
            {
                var sql = "PROC_UsuarioCursoStatusProgOriginal";

                DynamicParameters param = new DynamicParameters();
                param.Add("@IdUsuario", idUsuario);
                param.Add("@IdCurso", idCurso);
                param.Add("@IdTrilha", 0);
                
                cnn.Execute(sql, param, commandTimeout: 3600, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
