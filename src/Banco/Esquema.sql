-- Schema of the LMS database tables that the service reads and writes, with only the columns it
-- uses, typed as the mappings need (enums are stored by name). T-SQL, as on SQL Server.

CREATE TABLE Configuracao (
    Modulo NVARCHAR(100) NOT NULL,
    Chave NVARCHAR(200) NOT NULL,
    Valor NVARCHAR(MAX) NULL
);

CREATE TABLE ConfiguracoesProduto (
    Id INT NOT NULL PRIMARY KEY,
    YoutubeClientId NVARCHAR(300) NULL,
    YoutubeClientSecret NVARCHAR(300) NULL,
    YoutubeRefreshToken NVARCHAR(300) NULL,
    YoutubeClientApplicationName NVARCHAR(300) NULL
);

CREATE TABLE Agenda (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Data DATETIME NOT NULL,
    HorarioInicial NVARCHAR(5) NOT NULL,
    HorarioFinal NVARCHAR(5) NOT NULL,
    UrlLinkExterno NVARCHAR(500) NOT NULL
);

CREATE TABLE Aluno (
    IdPapel INT NOT NULL PRIMARY KEY,
    IdUsuario INT NOT NULL
);

CREATE TABLE AlunoAgenda (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    IdAgenda INT NOT NULL,
    TipoDeInscricao NVARCHAR(20) NOT NULL,
    AcessouVideoConferencia BIT NULL,
    Compareceu BIT NULL,
    Status NVARCHAR(20) NOT NULL,
    IdAluno INT NOT NULL REFERENCES Aluno (IdPapel)
);

CREATE TABLE EventoAoVivo (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    IdAgenda INT NOT NULL,
    IdDoLiveBroadcast NVARCHAR(100) NOT NULL,
    IdDoLiveStream NVARCHAR(100) NOT NULL,
    UrlDeIngestao NVARCHAR(300) NOT NULL,
    NomeDoStream NVARCHAR(100) NOT NULL,
    UrlDaTransmissao NVARCHAR(300) NOT NULL,
    IdDoLiveBroadcastDeTeste NVARCHAR(100) NOT NULL,
    IdDoLiveStreamDeTeste NVARCHAR(100) NOT NULL,
    NomeDoStreamDeTeste NVARCHAR(100) NOT NULL,
    UrlDaTransmissaoDoTeste NVARCHAR(300) NOT NULL,
    Resolucao NVARCHAR(20) NOT NULL,
    InicioOficialUtc DATETIME NOT NULL,
    FimOficialUtc DATETIME NOT NULL,
    InicioRealUtc DATETIME NOT NULL,
    FimRealUtc DATETIME NOT NULL,
    Status NVARCHAR(20) NOT NULL
);

CREATE TABLE Canal (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Nome NVARCHAR(150) NOT NULL,
    EstaRodando BIT NOT NULL,
    IdentificacaoNoAzure NVARCHAR(300) NOT NULL,
    IngestUrl NVARCHAR(300) NOT NULL,
    PreviewUrl NVARCHAR(300) NOT NULL
);

CREATE TABLE Programa (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Nome NVARCHAR(150) NOT NULL,
    InicioOficialUtc DATETIME NOT NULL,
    FimOficialUtc DATETIME NOT NULL,
    InicioRealUtc DATETIME NOT NULL,
    FimRealUtc DATETIME NOT NULL,
    EstaRodando BIT NOT NULL,
    EstaTransmitindo BIT NOT NULL,
    IdentificacaoNoAzure NVARCHAR(300) NOT NULL,
    UrlDaTransmissaoAoVivo NVARCHAR(300) NOT NULL,
    UrlDaGravacao NVARCHAR(300) NOT NULL,
    IdAgenda INT NOT NULL,
    IdCanal INT NOT NULL CONSTRAINT FK_Programa_Canal REFERENCES Canal (Id)
);

CREATE TABLE HistoricoAtualizacaoDashboardMinhaEquipe (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    DataUltimaAtualizacao DATETIME NOT NULL,
    DataProximaAtualizacao DATETIME NOT NULL,
    Observacao NVARCHAR(MAX) NULL,
    Status NVARCHAR(20) NULL
);

CREATE TABLE ImportacaoUsuario (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CriadaPor NVARCHAR(50) NOT NULL,
    Situacao NVARCHAR(50) NOT NULL
);

CREATE TABLE FilaBanco (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Parametros1 NVARCHAR(100) NULL,
    Parametros2 NVARCHAR(100) NULL,
    Parametros3 NVARCHAR(100) NULL,
    NomeRotina NVARCHAR(100) NULL,
    Executada INT NOT NULL DEFAULT 0,
    DataCriacao DATETIME NOT NULL DEFAULT GETDATE(),
    DataExecucao DATETIME NULL
);

CREATE TABLE Usuario (
    IdPessoa INT NOT NULL PRIMARY KEY,
    Documento NVARCHAR(50) NOT NULL,
    Status NVARCHAR(50) NOT NULL
);

CREATE TABLE UsuariosTrilha (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Ativo BIT NOT NULL,
    InscritoEm DATETIME NOT NULL,
    IdUsuario INT NOT NULL,
    IdTrilha INT NOT NULL,
    DataConclusao DATETIME NULL,
    Status NVARCHAR(50) NOT NULL,
    Progresso DECIMAL(5,2) NOT NULL,
    VinculadoAutomaticamente BIT NOT NULL
);

CREATE TABLE TrilhaIndiv (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    IdUsuario INT NOT NULL,
    IdTrilha INT NOT NULL,
    DataCopia DATETIME NOT NULL
);

CREATE TABLE TrilhaIndivItem (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    IdTrilhaIndiv INT NOT NULL REFERENCES TrilhaIndiv (Id),
    IdConteudo INT NOT NULL,
    TipoConteudoTrilha NVARCHAR(50) NOT NULL
);

CREATE TABLE Curso (
    Id INT NOT NULL PRIMARY KEY,
    Visibilidade NVARCHAR(50) NOT NULL
);

CREATE TABLE ConteudoBase (
    Id INT NOT NULL PRIMARY KEY,
    Visibilidade NVARCHAR(50) NOT NULL
);

CREATE TABLE PublicoAlvo (
    Id INT NOT NULL PRIMARY KEY,
    Hierarquia NVARCHAR(500) NOT NULL
);

CREATE TABLE CursoRestritoPara (
    IdCurso INT NOT NULL,
    IdPublicoAlvo INT NOT NULL
);

CREATE TABLE ConteudoBaseRestritoPara (
    IdConteudoBase INT NOT NULL,
    IdPublicoAlvo INT NOT NULL
);

CREATE TABLE UsuarioPublicoAlvo (
    IdUsuario INT NOT NULL,
    IdPublicoAlvo INT NOT NULL,
    DataFinal DATETIME NULL
);

CREATE TABLE IntegracaoW3AcervoPDI (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CodTreinamentoExterno UNIQUEIDENTIFIER NOT NULL,
    IdTreinamentoExterno INT NOT NULL,
    TipoBaseTreinamentoExterno NVARCHAR(50) NOT NULL,
    TipoTreinamentoExterno NVARCHAR(50) NOT NULL,
    NomCategoriaAcaoPTBR NVARCHAR(300) NOT NULL,
    NomCategoriaAcaoENUS NVARCHAR(300) NOT NULL,
    NomCategoriaAcaoESES NVARCHAR(300) NOT NULL,
    NomAcaoPTBR NVARCHAR(300) NULL,
    NomAcaoENUS NVARCHAR(300) NULL,
    NomAcaoESES NVARCHAR(300) NULL,
    DscAcaoPTBR NVARCHAR(MAX) NULL,
    DscAcaoENUS NVARCHAR(MAX) NULL,
    DscAcaoESES NVARCHAR(MAX) NULL,
    IndAtivo NCHAR(1) NOT NULL,
    CodItem INT NULL,
    NomItemPTBR NVARCHAR(300) NULL,
    NomItemENUS NVARCHAR(300) NULL,
    NomItemESES NVARCHAR(300) NULL,
    CriadoEm DATETIME NOT NULL,
    EnviadoEm DATETIME NULL
);

CREATE TABLE IntegracaoW3AcoesConcluidas (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CodTreinamentoExterno UNIQUEIDENTIFIER NOT NULL,
    IdTreinamentoExterno INT NOT NULL,
    TipoTreinamentoExterno NVARCHAR(50) NOT NULL,
    CodFuncionarioNumero NVARCHAR(50) NOT NULL,
    CodFuncionarioTipo NVARCHAR(50) NOT NULL,
    IndConclusao NCHAR(1) NOT NULL,
    DatConclusao DATETIME NOT NULL,
    CriadoEm DATETIME NOT NULL,
    EnviadoEm DATETIME NULL
);

CREATE TABLE IntegracaoW3ListaDeCursos (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CodItemExterno INT NOT NULL,
    NomItemPTBR NVARCHAR(300) NULL,
    NomItemENUS NVARCHAR(300) NULL,
    NomItemESES NVARCHAR(300) NULL,
    NumSequencia INT NOT NULL,
    EstaAtivo BIT NOT NULL,
    CriadoEm DATETIME NOT NULL,
    EnviadoEm DATETIME NULL
);

CREATE TABLE IntegracaoW3ListaDeTrilhas (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CodItemExterno INT NOT NULL,
    NomItemPTBR NVARCHAR(300) NULL,
    NomItemENUS NVARCHAR(300) NULL,
    NomItemESES NVARCHAR(300) NULL,
    NumSequencia INT NOT NULL,
    EstaAtivo BIT NOT NULL,
    CriadoEm DATETIME NOT NULL,
    EnviadoEm DATETIME NULL
);

CREATE TABLE IntegracaoW3ListaDeConteudosDasTrilhas (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CodItemExterno NVARCHAR(50) NOT NULL,
    NomItemPTBR NVARCHAR(300) NULL,
    NomItemENUS NVARCHAR(300) NULL,
    NomItemESES NVARCHAR(300) NULL,
    NumSequencia INT NOT NULL,
    EstaAtivo BIT NOT NULL,
    CriadoEm DATETIME NOT NULL,
    EnviadoEm DATETIME NULL
);

CREATE TABLE IntegracaoW3CurriculoCurso (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CodFuncionarioExterno NVARCHAR(50) NOT NULL,
    IdDoCurso INT NOT NULL,
    Tipo NVARCHAR(50) NOT NULL,
    CargaHoraria NVARCHAR(20) NOT NULL,
    Status NVARCHAR(50) NOT NULL,
    PossuiCertificado BIT NOT NULL,
    DataDeConclusao DATETIME NULL,
    Aproveitamento DECIMAL(10,2) NULL,
    Rodada INT NOT NULL,
    CriadoEm DATETIME NOT NULL,
    EnviadoEm DATETIME NULL
);

CREATE TABLE IntegracaoW3CurriculoTrilha (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CodFuncionarioExterno NVARCHAR(50) NOT NULL,
    IdDaTrilha INT NOT NULL,
    IdDoConteudo INT NOT NULL,
    TipoDoConteudo NVARCHAR(50) NOT NULL,
    CargaHoraria NVARCHAR(20) NULL,
    Status NVARCHAR(50) NOT NULL,
    PossuiCertificado BIT NOT NULL,
    DataDeConclusao DATETIME NULL,
    Aproveitamento DECIMAL(10,2) NULL,
    ATrilhaEstaAtiva BIT NOT NULL,
    Rodada INT NOT NULL,
    CriadoEm DATETIME NOT NULL,
    EnviadoEm DATETIME NULL
);

CREATE TABLE IntegracaoW3CurriculoHoras (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    CodFuncionarioExterno NVARCHAR(50) NOT NULL,
    Ano INT NOT NULL,
    HorasGastasEmCursosDasTrilhas DECIMAL(10,2) NOT NULL,
    HorasGastasEmCursosLivres DECIMAL(10,2) NOT NULL,
    TotalDeHorasGastasEmCursos DECIMAL(10,2) NOT NULL,
    CriadoEm DATETIME NOT NULL,
    EnviadoEm DATETIME NULL
);
