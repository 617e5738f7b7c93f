// Stand-in for the Unity engine (UnityEngine): WWW, a real HTTP request whose host is mapped to a
// loopback address by GAME_HOSTS ("name=127.0.0.1:port,..."); any other host is unreachable.
// The request finishes in the constructor, so a run does not depend on the machine's speed.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class WWW
    {
        /// <summary>
        /// Every request here gives up after five seconds, and the error then reads "Request
        /// timeout"; Unity's WWW has no time limit of its own and waits until the request ends.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        public bool isDone { get; private set; }
        public string text { get; private set; } = "";
        public string error { get; private set; }

        public WWW(string url) : this(url, null) { }
        public WWW(string url, byte[] postData)
        {
            try
            {
                Uri uri = new Uri(url);
                string mapped = MapHost(uri.Host);
                if (mapped == null) throw new HttpRequestException("Could not resolve host: " + uri.Host);
                string[] hostPort = mapped.Split(':');
                var target = new UriBuilder(uri) { Host = hostPort[0] };
                if (hostPort.Length > 1) target.Port = int.Parse(hostPort[1]);
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target.Uri);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                HttpResponseMessage response = client.Send(request);
                text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e is System.Threading.Tasks.TaskCanceledException ? "Request timeout" : e.Message;
            }
            isDone = true;
        }

        private static string MapHost(string host)
        {
            string hosts = Environment.GetEnvironmentVariable("GAME_HOSTS") ?? "";
            foreach (string entry in hosts.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = entry.Split('=');
                if (p.Length == 2 && p[0].Trim().Equals(host, StringComparison.OrdinalIgnoreCase)) return p[1].Trim();
            }
            return null;
        }
    }
}
