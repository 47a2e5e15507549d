using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Alvetro.Utils.AlvetroIO;
using Newtonsoft.Json;

namespace NaviModel.DeepLearning
{
    /// <summary>
    /// A connection to a NaviSuite DeepLearning server over HTTP (http://address:port/), shown in the
    /// project tree with the server's models as children. Paths are relative to the server's root.
    /// Connect reads "models", a JSON list of the model paths, and each model then reads its own
    /// path (DeepLearningModel.Update). Replies are read as text, as a stream, or as JSON.
    /// </summary>
    public class DeepLearningConnection : ENMSelectable
    {
        public readonly IPEndPoint Address;
        private readonly HttpClient client;

        /// <summary>True once the server has listed its models.</summary>
        public bool Ready { get; private set; }

        public static string s_GetTypeName() { return "DeepLearningConnection"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        public DeepLearningConnection(IPEndPoint address, string name)
        {
            Address = address;
            EModel.Name = name;
            client = new HttpClient { BaseAddress = new Uri("http://" + address.Address + ":" + address.Port + "/") };
        }

        /// <summary>Lists the server's models as children (each with its details read); false when the server does not answer.</summary>
        public bool Connect()
        {
            try
            {
                var paths = GetAsync<List<string>>("models").Result;
                foreach (var path in paths)
                {
                    var model = new DeepLearningModel(this, path);
                    if (model.Update())
                        GlobalSingleton.MF_Invoke(() => AddChildNoLog(model));
                }
                Ready = true;
            }
            catch (Exception ex)
            {
                GlobalSingleton.LogError("DeepLearning server " + GetLabel() + ": " + ex.Message);
                Ready = false;
            }
            return Ready;
        }

        /// <summary>The model with this name, null when the server has none.</summary>
        public DeepLearningModel GetChild(string name)
        {
            return getSelectables<DeepLearningModel>().FirstOrDefault(m => m.EModel.Name == name);
        }

        private static async Task<T> read<T>(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            if (typeof(T) == typeof(Stream))
                return (T)(object)await response.Content.ReadAsStreamAsync();
            string text = await response.Content.ReadAsStringAsync();
            if (typeof(T) == typeof(string))
                return (T)(object)text;
            return JsonConvert.DeserializeObject<T>(text);
        }

        public async Task<T> GetAsync<T>(string path)
        {
            return await read<T>(await client.GetAsync(path));
        }

        /// <summary>Posts the stream as a multipart form field with the file name given.</summary>
        public async Task<T> PostStreamAsync<T>(string path, Stream stream, string fieldName, string fileName)
        {
            using (var content = new MultipartFormDataContent())
            {
                content.Add(new StreamContent(stream), fieldName, fileName);
                return await read<T>(await client.PostAsync(path, content));
            }
        }

        /// <summary>Posts the bytes as a multipart form field with the file name given.</summary>
        public async Task<T> PostFileAsync<T>(string path, byte[] data, string fieldName, string fileName)
        {
            using (var content = new MultipartFormDataContent())
            {
                content.Add(new ByteArrayContent(data), fieldName, fileName);
                return await read<T>(await client.PostAsync(path, content));
            }
        }

        public async Task<T> PostJSONAsync<T>(string path, string json)
        {
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                return await read<T>(await client.PostAsync(path, content));
        }

        /// <summary>True when the server confirms the deletion.</summary>
        public async Task<bool> DeleteAsync(string path)
        {
            return (await client.DeleteAsync(path)).IsSuccessStatusCode;
        }

        /// <summary>The first connection in the project whose server has listed its models, or null.</summary>
        public static DeepLearningConnection GetReadyConnection()
        {
            return GlobalSingleton.DataModel.getSelectables<DeepLearningConnection>().FirstOrDefault(c => c.Ready);
        }

        /// <summary>
        /// Connects to a DeepLearning server. silent: to the first one found on the network without
        /// asking, null when there is none; otherwise the user picks one in the connect dialog
        /// (cancelling gives a job that never completes).
        /// </summary>
        public static DeepLearningConnectionJob NewDeepLearningConnectionJob(bool silent)
        {
            EOnline online = GlobalSingleton.DataModel.GetManager<EOnline>(true);
            if (silent)
            {
                var server = online.GetSearchResults(IPAddress.Broadcast, 1000)
                    .FirstOrDefault(s => s.pkt.getValue("PROTOCOL", string.Empty).ToLower() == "NaviSuiteDeepLearning".ToLower());
                if (server == null)
                    return null;
                return NewDeepLearningConnectionJob(new IPEndPoint(server.Address, server.Port), server.pkt.getValue("NAME", server.ToString()), true);
            }
            lastJob = new DeepLearningConnectionJob(null);
            // Picking a server connects through EOnline.ConnectToServer, which makes the job.
            online.openFilteredConnectDialog(AlvetroOnline.Protocols.NaviSuiteDeepLearning);
            return lastJob;
        }

        private static DeepLearningConnectionJob lastJob;

        /// <summary>
        /// Adds a connection to the server to the project and connects it in the background; the
        /// job reports when the server has answered.
        /// </summary>
        public static DeepLearningConnectionJob NewDeepLearningConnectionJob(IPEndPoint address, string name, bool silent)
        {
            var connection = new DeepLearningConnection(address, name);
            var job = new DeepLearningConnectionJob(connection);
            lastJob = job;
            GlobalSingleton.MF_BeginInvoke(() =>
            {
                GlobalSingleton.DataModel.GetManager<EOnline>(true).AddChild(connection);
                job.Start(silent);
            });
            return job;
        }
    }

    /// <summary>A connection being made; ConnectComplete tells whether the server is ready.</summary>
    public class DeepLearningConnectionJob
    {
        public readonly DeepLearningConnection Connection;

        public event EventHandler<DeepLearningConnectionReadyEventArgs> ConnectComplete;

        public DeepLearningConnectionJob(DeepLearningConnection connection)
        {
            Connection = connection;
        }

        internal void Start(bool silent)
        {
            Task.Run(() =>
            {
                bool ready = Connection.Connect();
                if (!ready && !silent)
                    GlobalSingleton.MF_Invoke(() => Alvetro.Utils.EMessageBox.ShowError("Could not connect to the DeepLearning server " + Connection.GetLabel() + ".", "DeepLearning"));
                ConnectComplete?.Invoke(this, new DeepLearningConnectionReadyEventArgs { IsReady = ready });
            });
        }
    }
}
