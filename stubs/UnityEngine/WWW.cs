// Stand-in for UnityEngine.WWW and WWWForm: a real HTTP GET or form POST on a background thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The WWW constructor starts the request at once on a background thread, as a POST of the
    /// form's UTF-8 url-encoded fields when a form is given and a GET otherwise. Callers poll
    /// isDone; after that, error holds the HTTP status or the exception message, and bytes and text
    /// hold the body, including the body of an HTTP error page.
    /// </summary>
    public class WWWForm
    {
        readonly List<string> fields = new List<string>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
        }

        internal byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", fields.ToArray())); } }
    }

    public class WWW
    {
        readonly string url;
        readonly byte[] postData;
        volatile bool done;
        byte[] result;
        string failure;

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            postData = form == null ? null : form.data;
            Thread t = new Thread(Run);
            t.IsBackground = true;
            t.Start();
        }

        void Run()
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Proxy = null;
                if (postData != null)
                {
                    req.Method = "POST";
                    req.ContentType = "application/x-www-form-urlencoded";
                    req.ContentLength = postData.Length;
                    using (Stream s = req.GetRequestStream()) s.Write(postData, 0, postData.Length);
                }
                using (WebResponse resp = req.GetResponse()) result = ReadAll(resp);
            }
            catch (WebException e)
            {
                HttpWebResponse resp = e.Response as HttpWebResponse;
                if (resp != null)
                {
                    failure = (int)resp.StatusCode + " " + resp.StatusDescription;
                    result = ReadAll(resp);
                    resp.Close();
                }
                else failure = e.Message;
            }
            catch (Exception e) { failure = e.Message; }
            done = true;
        }

        static byte[] ReadAll(WebResponse resp)
        {
            using (Stream s = resp.GetResponseStream())
            using (MemoryStream m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }

        public bool isDone { get { return done; } }

        public string error { get { return done ? failure : null; } }

        public byte[] bytes { get { return done && result != null ? result : new byte[0]; } }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        // A blank texture with the size of the downloaded image.
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(8, 8, TextureFormat.RGBA32, false);
                t.LoadImage(bytes);
                return t;
            }
        }

        public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
    }
}
