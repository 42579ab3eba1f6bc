// Stand-in for Unity's WWW and WWWForm: real HTTP (GET, or POST of form fields and multipart binary data) on a
// background task; file:// URLs read the file. isDone may be polled from the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        internal readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            files.Add(Tuple.Create(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        internal HttpContent Content()
        {
            if (files.Count == 0)
                return new FormUrlEncodedContent(fields);
            var multi = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> f in fields)
                multi.Add(new StringContent(f.Value ?? ""), f.Key);
            foreach (Tuple<string, byte[], string, string> f in files)
            {
                var part = new ByteArrayContent(f.Item2);
                part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(f.Item4);
                multi.Add(part, f.Item1, f.Item3);
            }
            return multi;
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        readonly string m_Url;
        volatile bool m_Done;
        volatile float m_Progress;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url) : this(url, (WWWForm)null) { }

        public WWW(string url, WWWForm form)
        {
            m_Url = url;
            Task.Run(() => Fetch(form));
        }

        async Task Fetch(WWWForm form)
        {
            try
            {
                if (m_Url.StartsWith("file://"))
                {
                    string path = m_Url.Substring(7);
                    if (path.Length > 2 && path[0] == '/' && path[2] == ':')
                        path = path.Substring(1);
                    m_Bytes = File.ReadAllBytes(path);
                    return;
                }
                var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, m_Url);
                if (form != null)
                    request.Content = form.Content();
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    long total = response.Content.Headers.ContentLength ?? -1;
                    var data = new MemoryStream();
                    using (Stream s = await response.Content.ReadAsStreamAsync())
                    {
                        var buffer = new byte[16384];
                        int n;
                        while ((n = await s.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            data.Write(buffer, 0, n);
                            if (total > 0)
                                m_Progress = Math.Min(0.99f, data.Length / (float)total);
                        }
                    }
                    m_Bytes = data.ToArray();
                    if (!response.IsSuccessStatusCode)
                        m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e.Message;
            }
            finally
            {
                m_Progress = 1f;
                m_Done = true;
            }
        }

        public bool isDone { get { return m_Done; } }
        public float progress { get { return m_Progress; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done ? m_Bytes : new byte[0]; } }
        public int size { get { return bytes.Length; } }
        public string text { get { return m_Done ? new TextAsset(m_Bytes).text : ""; } }
        public override bool keepWaiting { get { return !m_Done; } }

        public Texture2D texture
        {
            get { return Resources.ReadTexture(bytes); }
        }

        // The clip's kind comes from the URL's extension (.wav or .mp3).
        public AudioClip GetAudioClip()
        {
            string file = m_Url.Substring(m_Url.LastIndexOf('/') + 1);
            return AudioClip.FromBytes(Path.GetFileNameWithoutExtension(file), bytes, Path.GetExtension(file).ToLowerInvariant());
        }

        public void Dispose()
        {
        }
    }
}
