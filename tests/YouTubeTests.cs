using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

// The tests share the engine stand-in's static state: the platform and the frame loop.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class YouTubeTests
{
	/// Creates the game object with the YouTube component, as the game does.
	static YouTube create(RuntimePlatform platform, string name = "YouTube")
	{
		Application.platform = platform;
		return new GameObject(name).AddComponent<YouTube>();
	}

	/// Runs frames until done, for five seconds at most.
	static void runFrames(Func<bool> done)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done() && watch.ElapsedMilliseconds < 5000)
		{
			Engine.RunFrame();
			Thread.Sleep(5);
		}
	}

#region Refresh
	[Fact]
	public void RefreshInEditorGivesTestEntriesAndDropsASecondRefresh()
	{
		YouTube youTube = create(RuntimePlatform.LinuxEditor);
		List<YouTube.Video> videos = null;
		bool dropped = false;
		youTube.Refresh(v => videos = v);
		youTube.Refresh(v => dropped = true);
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
		youTube.gameObject.SendMessage("OnVideosRefreshed", "");
		youTube.Refresh(v => videos = v);
		youTube.gameObject.SendMessage("OnVideosRefreshed", "");

		Assert.False(cancelled);
		Assert.NotNull(videos);
	}
#endregion
}
