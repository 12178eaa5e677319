/*
 * Ends YouTube live broadcasts through the YouTube Data API. It authenticates with a client id,
 * secret and refresh token read from the product configuration when the object is built. A
 * broadcast is first looked up and moved to the complete state only if its life cycle status is
 * live. Both API calls go through a retry helper that logs each failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using br.ixvanor.produto.servicos.Persistencia;
using br.ixvanor.produto.servicos.Persistencia.Repositorios;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Services;
using Google.Apis.YouTube.v3;
using log4net;

namespace br.ixvanor.produto.servicos.Servicos
{
    public class ServicoDeEncerramentoDeEventoNoYoutube
    {
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _refreshToken;
        private readonly string _clientApplicationName;
        private readonly ILog _log;

        private readonly ClientSecrets _clientSecrets;
        private readonly TokenResponse _tokenResponse;
        private readonly UserCredential _credentials;

        protected readonly YouTubeService YoutubeService;

        /// <summary>
        /// Configuration is read once per instance; with transient registration, each resolve
        /// queries it again.
        /// </summary>
        public ServicoDeEncerramentoDeEventoNoYoutube()
        {
            using (var session = SessionFactory.Instancia.ObterSessao())
            {
                var repositorioConfiguracoesProduto = new RepositorioConfiguracoesProduto(session);

                var configuracoesProduto = repositorioConfiguracoesProduto.ObterConfiguracao();

                _clientId = configuracoesProduto.YoutubeClientId;
                _clientSecret = configuracoesProduto.YoutubeClientSecret;
                _refreshToken = configuracoesProduto.YoutubeRefreshToken;
                _clientApplicationName = configuracoesProduto.YoutubeClientApplicationName;
            }

            _log = LogManager.GetLogger(GetType());

            _clientSecrets = new ClientSecrets()
            {
                ClientId = _clientId,
                ClientSecret = _clientSecret
            };

            _tokenResponse = new TokenResponse()
            {
                RefreshToken = _refreshToken
            };

            // The credential starts with only a refresh token, so the Google client library
            // obtains an access token from it when the first request is sent; the user id is a
            // fixed string.
            _credentials = new UserCredential(new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer()
            {
                ClientSecrets = _clientSecrets
            }), "user", _tokenResponse);

            YoutubeService = new YouTubeService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = _credentials,
                ApplicationName = _clientApplicationName
            });
        }

        public void EncerrarEventoNoYoutube(string idDoLiveBroadcast)
        {
            var liveBroadcastsListRequest = YoutubeService.LiveBroadcasts.List("snippet,status");
            liveBroadcastsListRequest.Id = idDoLiveBroadcast;

            var listaDeBroadcasts = RetryFunction(() => liveBroadcastsListRequest.Execute());

            // First throws if no broadcast with that id comes back.
            var liveBroadcast = listaDeBroadcasts.Items.First();

            // Broadcasts in any other status, such as already complete, are left alone.
            if(liveBroadcast.Status.LifeCycleStatus == "live")
                EncerrarTransmissaoDoLiveBroadcast(idDoLiveBroadcast);
        }

        private void EncerrarTransmissaoDoLiveBroadcast(string idDoLiveBroadcast)
        {
            var transitionLiveBroadcastRequest = YoutubeService.LiveBroadcasts.Transition(LiveBroadcastsResource.TransitionRequest.BroadcastStatusEnum.Complete, idDoLiveBroadcast, "id,snippet,contentDetails,status");

            RetryFunction(() => transitionLiveBroadcastRequest.Execute());
        }

        /// <summary>
        /// Tries the call up to 10 times, logging each exception and sleeping one second after
        /// every failure, the last one included. When all 10 attempts fail it returns the type's
        /// default value, which is null for reference types. One failure followed by a success
        /// returns on the second try after about one second.
        /// </summary>
        protected T RetryFunction<T>(Func<T> function)
        {
            var retryCount = 10;
            while (retryCount > 0)
            {
                try
                {
                    return function.Invoke();
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message, ex);
                }
                retryCount--;

                System.Threading.Thread.Sleep(1000);
            }

            return default(T);
        }
    }
}
