using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NaviModel
{
  /// <summary>
  /// Remote access to the survey's database, announced by EOnline.publishSurveys as
  /// "http://&lt;ip&gt;:&lt;port&gt;/&lt;survey name&gt;". No file shows this protocol; it is the program's own:
  /// a GET of that path answers with the database file as it is on disk, any other path with 404.
  /// </summary>
  public partial class DBSurvey
  {
    /// <summary>
    /// Starts the server once, on a free port. A survey without a database file gets none and
    /// remoteAccess stays null.
    /// </summary>
    public void ensureRemoteAccess()
    {
      if (remoteAccessHandler != null || !File.Exists(m_sRepositoryPath))
        return;

      TcpListener listener = new TcpListener(IPAddress.Any, 0);
      listener.Start();
      remoteAccess = (IPEndPoint)listener.LocalEndpoint;
      remoteAccessHandler = new Thread(() =>
      {
        while (true)
        {
          using (TcpClient client = listener.AcceptTcpClient())
          {
            try { serveRemoteAccess(client.GetStream()); }
            catch (System.Exception e) { GlobalSingleton.LogMessage("DBSurvey remote access: " + e.Message); }
          }
        }
      })
      { Name = "DBSurvey remote access", IsBackground = true };
      remoteAccessHandler.Start();
    }

    private void serveRemoteAccess(NetworkStream stream)
    {
      StreamReader reader = new StreamReader(stream, Encoding.ASCII);
      string[] request = (reader.ReadLine() ?? "").Split(' ');
      // The headers are read up to the blank line and not used.
      for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine()) { }

      if (request.Length < 2 || request[0] != "GET" || WebUtility.UrlDecode(request[1]) != "/" + EModel.Name)
      {
        byte[] head404 = Encoding.ASCII.GetBytes("HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\n\r\n");
        stream.Write(head404, 0, head404.Length);
        return;
      }
      using (FileStream fs = new FileStream(m_sRepositoryPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      {
        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Length: " + fs.Length + "\r\n\r\n");
        stream.Write(head, 0, head.Length);
        fs.CopyTo(stream);
      }
    }
  }
}
