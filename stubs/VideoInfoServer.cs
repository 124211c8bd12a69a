// Stands in for YouTube's get_video_info web server. It answers from a folder of video records,
// one file per video ID holding that video's get_video_info answer, on 127.0.0.1 only; a run
// reaches it by pointing the proxy setting (HttpClient.DefaultProxy) at Address.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

public class VideoInfoServer
{
	readonly string folder;
	readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

	/// Address to point the proxy setting at.
	public readonly Uri Address;

	public VideoInfoServer(string folder)
	{
		this.folder = folder;
		listener.Start();
		Address = new Uri("http://" + listener.LocalEndpoint);
		Task.Run(serve);
	}

	/// Answers GET /get_video_info?video_id=ID, the target in origin or absolute (proxy) form.
	async Task serve()
	{
		while (true)
		{
			using TcpClient client = await listener.AcceptTcpClientAsync();
			try
			{
				NetworkStream stream = client.GetStream();
				StreamReader reader = new StreamReader(stream);
				Uri target = new Uri(new Uri("http://www.youtube.com"), (await reader.ReadLineAsync()).Split(' ')[1]);
				while (!string.IsNullOrEmpty(await reader.ReadLineAsync()))
				{
				}
				string id = HttpUtility.ParseQueryString(target.Query)["video_id"];
				string file = Path.Combine(folder, id ?? "");
				bool found = target.AbsolutePath == "/get_video_info" && File.Exists(file);
				byte[] body = Encoding.UTF8.GetBytes(found ? File.ReadAllText(file) : "");
				string head = string.Format("HTTP/1.1 {0}\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
					found ? "200 OK" : "404 Not Found", body.Length);
				await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
				await stream.WriteAsync(body);
			}
			catch (Exception e)
			{
				Console.WriteLine("get_video_info stand-in: " + e.Message);
			}
		}
	}
}
