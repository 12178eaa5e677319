// Stand-in for the Google.Apis.YouTube.v3 package, which no registry here serves. It holds only
// the members that ServicoDeEncerramentoDeEventoNoYoutube calls, and sends the YouTube Data API's
// own requests (liveBroadcasts list and transition) to the address in the appSetting
// "UrlDaApiDoYoutube". No sign-in server exists here, so the credential is not exchanged for a
// token and no Authorization header is sent.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using Google.Apis.Services;
using Google.Apis.YouTube.v3.Data;
using Newtonsoft.Json;

namespace Google.Apis.YouTube.v3
{
    public class YouTubeService : IDisposable
    {
        internal readonly HttpClient HttpClient;

        /// <summary>
        /// The initializer is not read at all, so its ApiKey and ApplicationName are dropped too.
        /// The library uses them for the key query parameter and the User-Agent header.
        /// </summary>
        public YouTubeService(BaseClientService.Initializer initializer)
        {
            HttpClient = new HttpClient { BaseAddress = new Uri(ConfigurationManager.AppSettings["UrlDaApiDoYoutube"]) };
            LiveBroadcasts = new LiveBroadcastsResource(this);
        }

        public virtual LiveBroadcastsResource LiveBroadcasts { get; }

        /// <summary>
        /// A failure surfaces as the HttpRequestException from EnsureSuccessStatusCode, whereas the
        /// library throws GoogleApiException carrying the API's error details.
        /// </summary>
        internal T Enviar<T>(HttpMethod metodo, string caminho)
        {
            using (var response = HttpClient.SendAsync(new HttpRequestMessage(metodo, caminho)).Result)
            {
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
            }
        }

        public void Dispose() => HttpClient.Dispose();
    }

    public class LiveBroadcastsResource
    {
        private readonly YouTubeService _service;

        public LiveBroadcastsResource(YouTubeService service)
        {
            _service = service;
        }

        public virtual ListRequest List(string part) => new ListRequest(_service, part);

        public virtual TransitionRequest Transition(TransitionRequest.BroadcastStatusEnum broadcastStatus, string id, string part)
            => new TransitionRequest(_service, broadcastStatus, id, part);

        public class ListRequest
        {
            private readonly YouTubeService _service;

            public ListRequest(YouTubeService service, string part)
            {
                _service = service;
                Part = part;
            }

            public virtual string Part { get; private set; }

            public virtual string Id { get; set; }

            /// <summary>
            /// A null Id is sent as an empty id parameter, where the library leaves unset optional
            /// parameters out of the query.
            /// </summary>
            public LiveBroadcastListResponse Execute()
                => _service.Enviar<LiveBroadcastListResponse>(HttpMethod.Get, $"liveBroadcasts?part={Uri.EscapeDataString(Part)}&id={Uri.EscapeDataString(Id ?? string.Empty)}");
        }

        public class TransitionRequest
        {
            public enum BroadcastStatusEnum { Complete, Live, Testing }

            private readonly YouTubeService _service;

            public TransitionRequest(YouTubeService service, BroadcastStatusEnum broadcastStatus, string id, string part)
            {
                _service = service;
                BroadcastStatus = broadcastStatus;
                Id = id;
                Part = part;
            }

            public virtual BroadcastStatusEnum BroadcastStatus { get; private set; }

            public virtual string Id { get; private set; }

            public virtual string Part { get; private set; }

            public LiveBroadcast Execute()
                => _service.Enviar<LiveBroadcast>(HttpMethod.Post, $"liveBroadcasts/transition?broadcastStatus={BroadcastStatus.ToString().ToLowerInvariant()}&id={Uri.EscapeDataString(Id)}&part={Uri.EscapeDataString(Part)}");
        }
    }
}

namespace Google.Apis.YouTube.v3.Data
{
    public class LiveBroadcastListResponse
    {
        [JsonProperty("items")]
        public virtual IList<LiveBroadcast> Items { get; set; }
    }

    public class LiveBroadcast
    {
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        [JsonProperty("status")]
        public virtual LiveBroadcastStatus Status { get; set; }
    }

    public class LiveBroadcastStatus
    {
        [JsonProperty("lifeCycleStatus")]
        public virtual string LifeCycleStatus { get; set; }
    }
}
