// Stands in for the Android side of the game: Unity's player (com.unity3d.player), its activity
// with the device's Google account and the YouTube Data API, and the Java types the game reads.
using System;
using System.IO;
using System.Linq;
using System.Web;
using UnityEngine;
using com.google.api.services.youtube.model;

namespace com.unity3d.player
{
	public static class UnityPlayer
	{
		public static UnityPlayerActivity currentActivity;

		/// Queues the message; the next frame delivers it to the game object.
		public static void UnitySendMessage(string gameObjectName, string methodName, string message)
		{
			Engine.Messages.Enqueue(() => GameObject.Find(gameObjectName).SendMessage(methodName, message));
		}
	}

	/// The player activity, signed in with the device's account; its channel is a folder of
	/// video records, the one that the get_video_info stand-in serves.
	public class UnityPlayerActivity
	{
		readonly string deviceAccount, folder, gameObjectName;
		string accountName;

		/// The channel's uploads, filled by refreshVideos.
		public java.util.ArrayList<PlaylistItem> videos;

		public UnityPlayerActivity(string deviceAccount, string folder, string gameObjectName)
		{
			accountName = this.deviceAccount = deviceAccount;
			this.folder = folder;
			this.gameObjectName = gameObjectName;
		}

		public string getAccountName()
		{
			return accountName;
		}

		public void resetAccountPreference()
		{
			accountName = null;
		}

		/// Signs the device's account in, lists the uploads in the order of their IDs, and
		/// messages the game object.
		public void refreshVideos()
		{
			accountName = deviceAccount;
			videos = new java.util.ArrayList<PlaylistItem>();
			foreach (string id in Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(id => id, StringComparer.Ordinal))
			{
				string thumbnails = "https://i.ytimg.com/vi/" + id + "/";
				videos.Add(new PlaylistItem(
					new PlaylistItemSnippet(HttpUtility.ParseQueryString(File.ReadAllText(Path.Combine(folder, id)))["title"],
						new ThumbnailDetails(new Thumbnail(thumbnails + "default.jpg"), new Thumbnail(thumbnails + "mqdefault.jpg"), new Thumbnail(thumbnails + "hqdefault.jpg"))),
					new PlaylistItemContentDetails(id)));
			}
			UnityPlayer.UnitySendMessage(gameObjectName, "OnVideosRefreshed", "");
		}
	}
}

namespace java.util
{
	public class ArrayList<E> : System.Collections.Generic.List<E>
	{
		public int size() => Count;
		public E get(int index) => this[index];
	}
}

namespace com.google.api.services.youtube.model
{
	public record PlaylistItem(PlaylistItemSnippet snippet, PlaylistItemContentDetails contentDetails)
	{
		public PlaylistItemSnippet getSnippet() => snippet;
		public PlaylistItemContentDetails getContentDetails() => contentDetails;
	}

	public record PlaylistItemSnippet(string title, ThumbnailDetails thumbnails)
	{
		public string getTitle() => title;
		public ThumbnailDetails getThumbnails() => thumbnails;
	}

	public record PlaylistItemContentDetails(string videoId)
	{
		public string getVideoId() => videoId;
	}

	public record ThumbnailDetails(Thumbnail @default, Thumbnail medium, Thumbnail high)
	{
		public Thumbnail getDefault() => @default;
		public Thumbnail getMedium() => medium;
		public Thumbnail getHigh() => high;
	}

	public record Thumbnail(string url)
	{
		public string getUrl() => url;
	}
}
