using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using Xunit;
using com.unity3d.player;

// The tests share the engine stand-in's static state: the platform and the frame loop.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class YouTubeTests
{
	/// Creates the game object with the YouTube component, as the game does.
	static YouTube create(RuntimePlatform platform, string name = "YouTube")
	{
		// Set before AddComponent, because Awake reads the platform and takes the activity only on
		// Android.
		Application.platform = platform;
		// GameObject.Find returns the first object ever made with a name, so tests that message by
		// name pass their own name to avoid reaching an earlier test's object.
		return new GameObject(name).AddComponent<YouTube>();
	}

	/// Runs frames until done, for five seconds at most.
	static void runFrames(Func<bool> done)
	{
		Stopwatch watch = Stopwatch.StartNew();
		// When five seconds pass, the loop ends with done still false.
		while (!done() && watch.ElapsedMilliseconds < 5000)
		{
			Engine.RunFrame();
			// Resuming a coroutine needs its WWW task to be complete, which takes real time on
			// other threads.
			Thread.Sleep(5);
		}
	}

	/// Writes the records to a new folder, serves it with the get_video_info stand-in and points
	/// the proxy setting at it; returns the folder.
	static string serve(params (string id, string text)[] records)
	{
		// Every call gets a new folder and a new server on a port the system picks, and it
		// replaces the process-wide proxy, so later requests reach only the latest server.
		string folder = Directory.CreateTempSubdirectory().FullName;
		foreach (var record in records)
			File.WriteAllText(Path.Combine(folder, record.id), record.text);
		HttpClient.DefaultProxy = new WebProxy(new VideoInfoServer(folder).Address);
		return folder;
	}

	/// Gets the streaming URLs of a video, running frames until the callback comes.
	static Dictionary<int, string> getStreamURLs(YouTube youTube, string videoId)
	{
		Dictionary<int, string> urls = null;
		youTube.GetStreamURLs(videoId, u => urls = u);
		runFrames(() => urls != null);
		return urls;
	}

#region Refresh
	[Fact]
	public void RefreshInEditorGivesTestEntriesAndDropsASecondRefresh()
	{
		YouTube youTube = create(RuntimePlatform.LinuxEditor);
		List<YouTube.Video> videos = null;
		bool dropped = false;
		youTube.Refresh(v => videos = v);
		// This second request, made while the first is pending, must never be called, not even
		// after the first completes.
		youTube.Refresh(v => dropped = true);
		// In the editor the test sends the completion message itself; ten test entries come back,
		// with "Test3" at index 3.
		youTube.gameObject.SendMessage("OnVideosRefreshed", "");

		Assert.False(dropped);
		Assert.Equal(10, videos.Count);
		Assert.Equal("Test3", videos[3].VideoID);
	}

	[Fact]
	public void CancelDropsThePendingRefreshAndLetsANewOneStart()
	{
		YouTube youTube = create(RuntimePlatform.LinuxEditor);
		bool cancelled = false;
		List<YouTube.Video> videos = null;
		youTube.Refresh(v => cancelled = true);
		youTube.Cancel();
		// The completion that arrives after Cancel must not reach the cancelled callback.
		youTube.gameObject.SendMessage("OnVideosRefreshed", "");
		youTube.Refresh(v => videos = v);
		youTube.gameObject.SendMessage("OnVideosRefreshed", "");

		Assert.False(cancelled);
		Assert.NotNull(videos);
	}

	[Fact]
	public void RefreshOnAndroidListsTheChannelsUploads()
	{
		// The records are written out of order; the activity sorts the IDs ordinally, and
		// "First+video" decodes to "First video".
		string folder = serve(("vid2", "title=Second"), ("vid1", "status=ok&title=First+video"));
		UnityPlayer.currentActivity = new UnityPlayerActivity("user@example.com", folder, "YouTube-refresh");
		List<YouTube.Video> videos = null;
		create(RuntimePlatform.Android, "YouTube-refresh").Refresh(v => videos = v);
		runFrames(() => videos != null);

		Assert.Equal(new[] { "vid1", "vid2" }, videos.ConvertAll(v => v.VideoID));
		Assert.Equal(new[] { "First video", "Second" }, videos.ConvertAll(v => v.Title));
		Assert.Equal("https://i.ytimg.com/vi/vid2/default.jpg", videos[1].Thumbnails.Default);
		Assert.Equal("https://i.ytimg.com/vi/vid2/mqdefault.jpg", videos[1].Thumbnails.Medium);
		Assert.Equal("https://i.ytimg.com/vi/vid2/hqdefault.jpg", videos[1].Thumbnails.High);
	}

	[Fact]
	public void ResetAccountPreferenceForgetsTheAccountAndDropsThePendingRefresh()
	{
		UnityPlayer.currentActivity = new UnityPlayerActivity("user@example.com", serve(), "YouTube-reset");
		YouTube youTube = create(RuntimePlatform.Android, "YouTube-reset");
		bool dropped = false;
		Assert.Equal("user@example.com", youTube.GetAccountName());
		youTube.Refresh(v => dropped = true);
		// Resetting makes GetAccountName return null and drops the pending refresh; the empty
		// folder makes the next refresh return no videos.
		youTube.ResetAccountPreference();
		Assert.Null(youTube.GetAccountName());
		List<YouTube.Video> videos = null;
		youTube.Refresh(v => videos = v);
		runFrames(() => videos != null);

		Assert.False(dropped);
		Assert.Empty(videos);
	}
#endregion

#region GetStreamURLs
	[Fact]
	public void GetStreamURLsGivesEachITagWithItsRewrittenURL()
	{
		// Two comma-separated entries; the expected URLs turn both sig and s into signature.
		string map = "fallback_host=tc1.example&quality=hd720&itag=22&url=" + Uri.EscapeDataString("http://media.example/videoplayback?sig=AB&id=1")
			+ ",fallback_host=tc2.example&quality=medium&itag=18&url=" + Uri.EscapeDataString("http://media.example/videoplayback?s=CD&id=2");
		serve(("vid1", "status=ok&url_encoded_fmt_stream_map=" + Uri.EscapeDataString(map) + "&title=T"));

		Dictionary<int, string> urls = getStreamURLs(create(RuntimePlatform.LinuxEditor), "vid1");

		Assert.Equal(new Dictionary<int, string>() {
			{ 22, "http://media.example/videoplayback?signature=AB&id=1&fallback_host=tc2.example" },
			{ 18, "http://media.example/videoplayback?signature=CD&id=2" },
		}, urls);
	}

	[Fact]
	public void GetStreamURLsOfAnUnknownVideoGivesAnEmptyMap()
	{
		serve();
		Assert.Empty(getStreamURLs(create(RuntimePlatform.LinuxEditor), "missing"));
	}

	[Fact]
	public void GetStreamURLsDropsASecondRequestAndCancelDropsThePendingOne()
	{
		serve(("vid1", "status=ok"));
		YouTube youTube = create(RuntimePlatform.LinuxEditor);
		List<string> calls = new List<string>();
		youTube.GetStreamURLs("vid1", u => calls.Add("cancelled"));
		youTube.GetStreamURLs("vid1", u => calls.Add("dropped"));
		youTube.Cancel();
		// The helper's request, made after Cancel, must still get its own callback.
		getStreamURLs(youTube, "vid1");
		// A later request ends after the earlier ones.
		getStreamURLs(youTube, "vid1");

		Assert.Empty(calls);
	}
#endregion
}
