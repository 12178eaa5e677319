/*
 * Keeps an in-memory copy of the Configuracao rows whose module is ServicoAgendador, shared
 * through one lazily created instance. ServicoLms fills it once at start-up with CarregueValores,
 * and Constantes.RetornaValor reads from it by key.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using Dapper;

namespace br.ixvanor.produto.servicos
{
 public  class GerenciadorChaves
    {
        private static GerenciadorChaves _instancia;

        public static GerenciadorChaves ObtenhaInstancia()
        {
            if (_instancia == null)
            {
            _instancia = new GerenciadorChaves();
            }
            return _instancia;
        }

        public string ObtenhaValorDaChave(string chave)
        {
            string valor = string.Empty;
            // TryGetValue sets valor to null when the key is absent, so a missing key returns
            // null, not the empty string assigned above.
            _dicionarioValores.TryGetValue(chave, out valor);
            return valor;
        }

        public void CarregueValores()
        {
        var conn = ConfigurationManager.ConnectionStrings["Default"].ConnectionString;
        using (var cnx = new SqlConnection(conn))
            {
                var sql = "select Chave,Valor from Configuracao where modulo = 'ServicoAgendador' ";
                var configuracoes = cnx.Query<ConfiguracoesFlag>(sql).ToList();
            // Each load builds a fresh dictionary that replaces earlier values; a duplicate Chave
            // among the rows makes Add throw ArgumentException.
            _dicionarioValores = new Dictionary<string, string>();
             configuracoes.ForEach(x => _dicionarioValores.Add(x.Chave,x.Valor));
            }

        }

        private Dictionary<string,string>  _dicionarioValores = null;
    }


 public class ConfiguracoesFlag
    {
   public   string Chave { get; set; }
   public string Valor { get; set; }
    }

}
