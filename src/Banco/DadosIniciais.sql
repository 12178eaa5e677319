-- Rows the service reads at start: the product's YouTube credentials (read when the YouTube
-- closing service is built) and the module's settings. At start, AtualizarChavesAgendador =
-- 'true' copies the listed appSettings into these rows and resets the flag to 'false'.
INSERT INTO ConfiguracoesProduto (Id, YoutubeClientId, YoutubeClientSecret, YoutubeRefreshToken, YoutubeClientApplicationName)
VALUES (1, 'lms-client-id', 'lms-client-secret', 'lms-refresh-token', 'LMS');

INSERT INTO Configuracao (Modulo, Chave, Valor) VALUES
    ('ServicoAgendador', 'AtualizarChavesAgendador', 'true'),
    ('ServicoAgendador', 'PossuiIntegracaoCatalogoComAW3', ''),
    ('ServicoAgendador', 'PossuiIntegracaoConteudosConcluidosComAW3', ''),
    ('ServicoAgendador', 'PossuiIntegracaoListasComAW3', ''),
    ('ServicoAgendador', 'PossuiIntegracaoCurriculoComAW3', ''),
    ('ServicoAgendador', 'TipoCarga', ''),
    ('ServicoAgendador', 'IntegracaoItensPDI', ''),
    ('ServicoAgendador', 'IntegracaoItensAC', ''),
    ('ServicoAgendador', 'IdiomaPrincipal', ''),
    ('ServicoAgendador', 'UrlDaApiDoPDIDaW3', ''),
    ('ServicoAgendador', 'UrlDaApiDoPDIDaW3v2', ''),
    ('ServicoAgendador', 'UsuarioParaAutenticacaoNaApiDaW3', ''),
    ('ServicoAgendador', 'SenhaParaAutenticacaoNaApiDaW3', '');
