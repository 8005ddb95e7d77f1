// Stand-in for the call-count server, which can't be had here: answers the library's two calls on HttpListener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StringEncryption;

namespace CallCountServer
{
    /// <summary>
    /// Answers TestTheConnection with the interval and takes the encrypted record lists.
    /// </summary>
    public class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string desKey;
        private readonly int intervalMinutes;

        /// <summary>
        /// Every record taken, in the order it arrived; lock it to read it.
        /// </summary>
        public readonly List<JObject> Received = new List<JObject>();

        public Server(string prefix, string desKey, int intervalMinutes)
        {
            listener.Prefixes.Add(prefix);
            this.desKey = desKey;
            this.intervalMinutes = intervalMinutes;
        }

        /// <summary>
        /// Starts listening and answers on a background thread until Stop.
        /// </summary>
        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops listening and closes the port.
        /// </summary>
        public void Stop()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                string path = context.Request.Url.AbsolutePath;
                JObject answer = new JObject { { "code", 0 }, { "message", "ok" } };
                if (path.EndsWith("appSystemCallCount/TestTheConnection"))
                {
                    answer.Add("data", intervalMinutes.ToString());
                }
                else if (path.EndsWith("appSystemCallCount/addAppSystemCallCountList"))
                {
                    answer = Take(body);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json;charset=UTF-8";
                context.Response.KeepAlive = false;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Decrypts and keeps one list of records; a body that does not decrypt or parse gets code 1.
        /// </summary>
        private JObject Take(string body)
        {
            JArray records;
            try
            {
                string apiRequest = (string)JObject.Parse(body)["apirequest"];
                records = JArray.Parse(StringCipher.Decrypt(apiRequest, desKey));
            }
            catch (Exception ex)
            {
                return new JObject { { "code", 1 }, { "message", ex.Message } };
            }

            lock (Received)
            {
                foreach (JObject record in records)
                {
                    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + record.ToString(Formatting.None));
                    Received.Add(record);
                }
            }
            return new JObject { { "code", 0 }, { "message", "ok" } };
        }
    }
}
