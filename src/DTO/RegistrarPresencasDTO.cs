/*
 * Pairs IdDaAgenda with a list of entries, each holding IdDoAluno and IdDoUsuario; Alunos has no
 * default and stays null unless assigned.
 */
using System.Collections.Generic;

namespace br.ixvanor.produto.servicos.DTO
{
    public class RegistrarPresencasDTO
    {
        public int IdDaAgenda { get; set; }

        public IEnumerable<RegistrarPresencasAlunoDTO> Alunos { get; set; }
    }

    public class RegistrarPresencasAlunoDTO
    {
        public int IdDoAluno { get; set; }

        public int IdDoUsuario { get; set; }
    }
}
