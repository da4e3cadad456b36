// Stand-in for UnityEngine.WWW and WWWForm (Unity engine): real HTTP through HttpClient (file:// addresses are read
// from disk); the request starts at construction, the object keeps a coroutine waiting until it is done.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Runs the fetch on a pool thread from the constructor and sets done at the end, so a
    /// coroutine waits on keepWaiting; error and bytes stay empty until then.
    /// </summary>
    public class WWWForm
    {
        /// <summary>
        /// Always empty in this stub, unlike Unity's WWWForm, whose data holds the encoded fields,
        /// so a form posts an empty body.
        /// </summary>
        public byte[] data { get { return new byte[0]; } }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient();

        volatile bool done;
        byte[] body = new byte[0];
        string failure;

        public WWW(string url) : this(url, (byte[])null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data)
        {
        }

        public WWW(string url, byte[] postData)
        {
            this.url = url;
            Task.Run(() => Fetch(url, postData));
        }

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        public override bool keepWaiting { get { return !done; } }
        public string error { get { return done ? failure : null; } }
        public byte[] bytes { get { return done ? body : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        async Task Fetch(string url, byte[] postData)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    body = File.ReadAllBytes(new Uri(url).LocalPath);
                }
                else
                {
                    HttpResponseMessage response;
                    if (postData == null)
                    {
                        response = await http.GetAsync(url);
                    }
                    else
                    {
                        ByteArrayContent content = new ByteArrayContent(postData);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                        response = await http.PostAsync(url, content);
                    }
                    body = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                failure = e.InnerException?.Message ?? e.Message;
            }
            done = true;
        }

        /// <summary>
        /// Does nothing here, while Unity's Dispose aborts a download still running.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
