// The host's part: starts the stand-ins, creates the game object with the YouTube component,
// and runs frames while it waits for each callback.
// dotnet run --project example -- <records-folder> <account> [videoId ...]
using System.Net;
using UnityEngine;
using com.unity3d.player;

HttpClient.DefaultProxy = new WebProxy(new VideoInfoServer(args[0]).Address);
Application.platform = RuntimePlatform.Android;
UnityPlayer.currentActivity = new UnityPlayerActivity(args[1], args[0], "YouTube");
YouTube youTube = new GameObject("YouTube").AddComponent<YouTube>();

void wait(Func<bool> done)
{
	while (!done())
	{
		Engine.RunFrame();
		Thread.Sleep(10);
	}
}

Console.WriteLine("Account: " + youTube.GetAccountName());
List<YouTube.Video> videos = null;
youTube.Refresh(v => videos = v);
wait(() => videos != null);
foreach (YouTube.Video video in videos)
	Console.WriteLine("{0} \"{1}\"\n  {2}\n  {3}\n  {4}", video.VideoID, video.Title, video.Thumbnails.Default, video.Thumbnails.Medium, video.Thumbnails.High);

foreach (string videoId in args.Length > 2 ? args[2..] : videos.Select(v => v.VideoID))
{
	Dictionary<int, string> urls = null;
	youTube.GetStreamURLs(videoId, u => urls = u);
	wait(() => urls != null);
	Console.WriteLine("Streaming URLs of {0}: {1}", videoId, urls.Count);
	foreach (var (itag, url) in urls)
		Console.WriteLine("  {0}: {1}", YouTube.ITagDescriptions.TryGetValue(itag, out string description) ? description : itag, url);
}

youTube.ResetAccountPreference();
Console.WriteLine("Account after reset: " + (youTube.GetAccountName() ?? "none"));
