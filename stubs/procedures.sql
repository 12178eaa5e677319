-- Stand-ins for the LMS database's procedures that the service calls (PostgreSQL, loaded by the
-- SQL Server stand-in). Each one only records its call in ChamadaDeProcedure, so a run or a test
-- can see which procedure ran, in what order and with which values. The real ones rebuild the
-- integration tables, the dashboard and the users' progress from the LMS data.
CREATE TABLE ChamadaDeProcedure (
    Id SERIAL PRIMARY KEY,
    Nome TEXT NOT NULL,
    Parametros TEXT NULL,
    ChamadaEm TIMESTAMP NOT NULL DEFAULT localtimestamp
);

CREATE FUNCTION registrar_chamada(nome TEXT, parametros TEXT) RETURNS void LANGUAGE sql AS
    'INSERT INTO ChamadaDeProcedure (Nome, Parametros) VALUES (nome, parametros)';

-- Team dashboard (RepositorioDashboardMinhaEquipe).
CREATE PROCEDURE PROC_AtualizarConteudosEncerradosRecentemente() LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_AtualizarConteudosEncerradosRecentemente', NULL) $$;
CREATE PROCEDURE PROC_AtualizarStatusDosUsuariosNosCursos() LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_AtualizarStatusDosUsuariosNosCursos', NULL) $$;
CREATE PROCEDURE PROC_AtualizarMediasDosUsuariosNosCursos() LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_AtualizarMediasDosUsuariosNosCursos', NULL) $$;
CREATE PROCEDURE PROC_AtualizarConteudosProximosDoVencimento() LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_AtualizarConteudosProximosDoVencimento', NULL) $$;

-- W3 integration tables (the sending services refresh them before reading).
CREATE PROCEDURE PROC_AtualizarIntegracaoW3AcervoPDI() LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_AtualizarIntegracaoW3AcervoPDI', NULL) $$;
CREATE PROCEDURE PROC_AtualizaHierarquiaPublicosAlvo() LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_AtualizaHierarquiaPublicosAlvo', NULL) $$;
CREATE PROCEDURE PROC_AtualizarIntegracaoW3AcoesConcluidas() LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_AtualizarIntegracaoW3AcoesConcluidas', NULL) $$;
CREATE PROCEDURE PROC_AtualizarIntegracaoW3ListaDeCursos() LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_AtualizarIntegracaoW3ListaDeCursos', NULL) $$;
CREATE PROCEDURE PROC_AtualizarIntegracaoW3ListaDeTrilhas() LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_AtualizarIntegracaoW3ListaDeTrilhas', NULL) $$;
CREATE PROCEDURE PROC_AtualizarIntegracaoW3ListaDeConteudosDasTrilhas() LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_AtualizarIntegracaoW3ListaDeConteudosDasTrilhas', NULL) $$;
CREATE PROCEDURE PROC_AtualizarIntegracaoW3Curriculo() LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_AtualizarIntegracaoW3Curriculo', NULL) $$;

-- Users' progress in the original trail (RepositorioAgendamentosDiversos).
CREATE PROCEDURE PROC_UsuarioCursoStatusProgOriginal(IdUsuario INT, IdCurso INT, IdTrilha INT) LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_UsuarioCursoStatusProgOriginal', IdUsuario || ',' || IdCurso || ',' || IdTrilha) $$;

-- Individual trail copy (RepositorioTrilhaIndividual).
CREATE PROCEDURE PROC_ClonarTrilhaIndividual(IdTrilha INT, IdUsuario INT) LANGUAGE sql AS
    $$ SELECT registrar_chamada('PROC_ClonarTrilhaIndividual', IdTrilha || ',' || IdUsuario) $$;
