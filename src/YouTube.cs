using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// Backend class for displaying a list of YouTube videos on the user's channel
/// and buffering them for playback.
///
/// This class supports authentication of YouTube accounts to retrieve private and
/// public videos of the user.  In addition it supports the retrieval of streaming
/// URLs for videos, which can be used to prepare individual playback.  To protect
/// the rights of YouTube content owners, these URLs are not stored by this class.
public class YouTube : Backend<YouTube.Video>
{
#region Video data structures
	
	/// Data structure holding data about a video.
	public class Video
	{
		/// URL of the streaming video; not to be used once released.
		public string URL;
		
		/// YouTube video ID.
		public string VideoID;
		
		/// Display title of the video.
		public string Title;
		
		/// Thumbnail image URLs of the video.
		public ThumbnailData Thumbnails;

		
		/// Data structure holding thumbnail image URLs of a video.
		public class ThumbnailData
		{
			public string Default;
			public string Medium;
			public string High;
		}
	}
#endregion

#region Backend implementation

	/// Callback for URL retrieval.
	Callback<Dictionary<int, string>> streamingUrlCallback;

	/// Cancel retrieval of any given data.
	public override void Cancel()
	{
		base.Cancel();
		// Marking the callback inactive stops an already running coroutine from delivering its
		// result after cancellation.
		if (streamingUrlCallback != null)
			streamingUrlCallback.Active = false;
		streamingUrlCallback = null;
	}
	
	/// Retrieves the account name for the current user.
	///
	/// <returns>
	/// Account name, which is the registered e-mail address, but may be null if no
	/// user is authenticated.
	/// </returns>
	public string GetAccountName()
	{
		// This returns null whenever there is no Android activity, such as in the editor.
		return (activity == null) ? null : activity.Call<string>("getAccountName");
	}

	/// Resets all preferences referring to a previously authenticated user account.
	public void ResetAccountPreference()
	{
		if (activity != null)
			activity.Call("resetAccountPreference");
		// Cancelling after the reset drops any callbacks still waiting on the old account.
		Cancel();
	}

	/// <summary>
	/// Refresh the list of videos.
	///
	/// Upon completion, the requested callback function will be called with the full
	/// list of Video objects as an argument.
	///
	/// This cannot be started if an authentication request is already in progress.
	/// </summary>
	///
	/// <param name='callback'>
	/// Callback function, or <c>null</c>.
	/// </param>
	public void Refresh(System.Action<List<Video>> callback = null)
	{
		// Only one refresh may be pending. A call made while one is pending is dropped, and its
		// callback is never invoked.
		if (this.callback != null)
			return;
		
		Debug.Log("Loading videos...");
		this.callback = new Callback<List<Video>>(callback);
		
		if (activity != null)
			activity.Call("refreshVideos");
	}
	

	/// <summary>
	/// Retrieves the streaming URLs of a video with a given video ID.
	///
	/// Upon completion, the requested callback function will be called with a mapping of
	/// ITAG numbers to streaming URLs.
	/// </summary>
	///
	/// <param name='videoId'>
	/// Video ID of the vidoe to retrieve URLs for.
	/// </param>
	/// <param name='callback'>
	/// Callback function, or <c>null</c>.
	/// </param>
	public void GetStreamURLs(string videoId, System.Action<Dictionary<int, string>> callback)
	{
		// Specifically check that nothing else is currently executing.
		if (streamingUrlCallback != null)
			return;

		Debug.Log(string.Format("Retrieving streaming URL for video ID {0}", videoId));
		// Only one URL request may be outstanding; a second call is ignored and its callback is
		// never invoked.
		streamingUrlCallback = new Callback<Dictionary<int, string>>(callback);
		// The callback object itself is passed in so the coroutine can tell, once it finishes,
		// whether Cancel or a newer request has replaced it.
		StartCoroutine(streamingUrlCoroutine(videoId, streamingUrlCallback));
	}
#endregion

#region YouTube request handling

	/// Returns parsed parameters of a URL query string.
	///
	/// <param name='data'>
	/// Raw query string, e.g. "foo=bar&baz&x=y".
	/// </param>
	///
	/// <returns>
	/// Mapping of decoded parameters, e.g. { "foo" : "bar", "baz" : null, "x" : "y" }.
	/// </returns>
	IEnumerable<KeyValuePair<string, string>> parseQueryString(string data)
	{
		int index = 0;
		while (index < data.Length)
		{
			int indexNextParam = data.IndexOf('&', index);
			if (indexNextParam == -1)
				indexNextParam = data.Length;
			
			// The search for '=' is limited to the current segment, so an '=' in a later parameter
			// is never taken as this key's split. For "foo=bar&baz" this gives ("foo","bar"), then
			// ("baz", null).
			int indexSplit = data.IndexOf('=', index, indexNextParam - index);
			if (indexSplit == -1)
			{
				yield return new KeyValuePair<string, string>(
					data.Substring(index, indexNextParam - index),
					null
				);
			}
			else
			{
				// Only the value is URL-unescaped; the key is returned as it appears in the raw
				// string.
				yield return new KeyValuePair<string, string>(
					data.Substring(index, indexSplit - index),
					WWW.UnEscapeURL(data.Substring(indexSplit + 1, indexNextParam - (indexSplit + 1)))
				);
			}
			// This skips past the '&'. An empty segment such as the middle of "a&&b" yields key ""
			// with a null value. A trailing '&' simply ends the loop.
			index = indexNextParam + 1;
		}
	}
	

	/// <summary>
	/// Represents a the YouTube protocol tag which describes the type and quality of a video.
	///
	/// See http://forum.doom9.org/archive/index.php/t-153496.html for full details on
	/// YouTube video tags.
	/// </summary>
	///
	/// <description>
	/// Descriptions of known YouTube video tags.
	/// </description>
	static public Dictionary<int, string> ITagDescriptions = new Dictionary<int, string>() {
		{ 0,   "Default Quality" },
		
		{ 5,   "Low Quality, 240p, FLV" },
		{ 17,  "Low Quality, 144p, 3GP" },
		{ 18,  "Medium Quality, 360p, MP4" },
		{ 22,  "High Quality, 720p, MP4" },
		{ 34,  "Medium Quality, 360p, FLV" },
		{ 35,  "Standard Definition, 480p, FLV" },
		{ 36,  "Low Quality, 240p, 3GP" },
		{ 37,  "Full High Quality, 1080p, MP4" },
		{ 38,  "Original Definition, MP4" },
		{ 43,  "Medium Quality, 360p, WebM" },
		{ 44,  "Standard Definition, 480p, WebM" },
		{ 45,  "High Quality, 720p, WebM" },
		{ 46,  "Full High Quality, 1080p, WebM" },
		
		{ 82,  "Medium Quality 3D, 360p, MP4" },
		{ 83,  "Medium Quality 3D, 480p, MP4" },
		{ 84,  "High Quality 3D, 720p, MP4" },
		{ 85,  "High Quality 3D, 1080p, MP4" },
		{ 100, "Medium Quality 3D, 360p, WebM" },
		{ 101, "Medium Quality 3D, 480p, WebM" },
		{ 102, "High Quality 3D, 720p, WebM" },
	};

	/// <summary>
	/// Co-routine to retrieve the streaming URLs of an individual video.
	/// </summary>
	///
	/// <remarks>
	/// This routine does not store any of the retrieved data.
	/// </remarks>
	///
	/// <param name='videoId'>
	/// Video ID of the vidoe to retrieve URLs for.
	/// </param>
	/// <param name='callback'>
	/// Callback function, or <c>null</c>.
	/// </param>
	IEnumerator streamingUrlCoroutine(string videoId, Callback<Dictionary<int, string>> callback)
	{
		// Request video info
		WWW www = new WWW(string.Format(
			"http://www.youtube.com/get_video_info?video_id={0}",
			videoId
		));
		yield return www;
		
		// The result stays empty if the response has no stream map, and the callback still
		// receives it.
		Dictionary<int, string> result = new Dictionary<int, string>();
		
		// A null or an empty error both count as success. On failure, an empty dictionary is still
		// passed to the callback.
		if (www.error == null || www.error == string.Empty)
		{
			Debug.Log("Streaming URL HTTP request succeeded.");
			
			// Process attributes to retrieve the "url_encoded_fmt_stream_map" data.
			foreach (var param in parseQueryString(www.text))
			{
				if (param.Key == "url_encoded_fmt_stream_map")
				{
					// Parse embedded URLs and ITAG list.  This could perhaps be left to a more robust
					// QueryString parser.
					List<int> itags = new List<int>();
					List<string> urls = new List<string>();
					
					foreach (var streamParam in parseQueryString(param.Value))
					{
						if (streamParam.Key == "url")
						{
							urls.Add(streamParam.Value);
						}
						else if (streamParam.Key == "itag")
						{
							int itag;
							if (int.TryParse(streamParam.Value, out itag))
								itags.Add(itag);
						}
					}
					
					// Store all URLs found, along with the associated ITAG, if there is one.
					for (int i = 0; i < urls.Count; ++i)
					{
						string streamUrl = urls[i];
						
						// This is hideous and will almost certainly break in the near future.  Any
						// better URL help accepted!
						int fullUrlSplit = streamUrl.LastIndexOf('?');
						string hostAndPath = streamUrl.Substring(0, fullUrlSplit);
						// The leading '?' is kept in parameters so the "?s=" replacement below can
						// match the first parameter.
						string parameters = streamUrl.Substring(fullUrlSplit);
						
						// Remove type specifier
						string firstOcc = "type=video/mp4; codecs=\"avc1.42001E, mp4a.40.2\"&";
						string lastOcc = "&type=video/mp4; codecs=\"avc1.42001E, mp4a.40.2\"";
						
						parameters = parameters.Replace(firstOcc, string.Empty);
						parameters = parameters.Replace(lastOcc, string.Empty);

						parameters = parameters.Replace("type=video/webm; codecs=\"vp8.0, vorbis\",", string.Empty);
						parameters = parameters.Replace(",type=video/webm; codecs=\"vp8.0, vorbis\"", string.Empty);
						
						// Needed to work
						parameters = parameters.Replace("&s=", "&signature=");
						parameters = parameters.Replace("?s=", "?signature=");
						// This runs after the "&s=" and "?s=" rewrites. Any remaining "sig=" is
						// renamed wherever it appears, not only at a parameter boundary.
						parameters = parameters.Replace("sig=", "signature=");
						parameters = parameters.Replace(",fallback_host=", "&fallback_host=");
						
						parameters = parameters.Replace(",quality=", "&quality=");
						
						streamUrl = hostAndPath + parameters;
						
						// Urgh
						streamUrl = streamUrl.Replace("&&", "&");
						streamUrl = streamUrl.Replace(",&", "&");
						
						int itag = 0;
						if (i < itags.Count)
							itag = itags[i];
						
						// URLs and ITAGs are paired by position, so the i-th URL gets the i-th
						// ITAG. A URL with no matching ITAG is stored under 0 ("Default Quality").
						// A repeated ITAG overwrites the earlier URL.
						result[itag] = streamUrl;
					}
					
					// Only the first "url_encoded_fmt_stream_map" parameter is used, and the rest
					// of the response is not scanned.
					break;
				}
			}
		}
		else
			Debug.LogWarning("Error retreiving streaming URL:\n------------------\n" + www.error);
		
		// Clear the handle for the streaming URL callback, if we still hold it.
		if (streamingUrlCallback == callback)
			streamingUrlCallback = null;

		// Call callback, if applicable.
		if (callback.Active && callback.Action != null)
			callback.Action(result);
	}


	/// Callback when the list of videos is received.
	void OnVideosRefreshed(string data)
	{
		Debug.Log("YouTube list received.");
		
		// The pending callback is taken and cleared before it is invoked, so the callback itself
		// can start a new Refresh.
		Callback<List<Video>> refreshCallback = callback;
		callback = null;
		
		// Parse and callback.
		if (refreshCallback != null && refreshCallback.Active && refreshCallback.Action != null)
		{
			List<Video> videos = new List<Video>();
			
			if (activity != null)
			{
				// This reads the video list the Java side filled in before it called back.
				AndroidJavaObject jList = activity.Get<AndroidJavaObject>("videos");
				int jListSize = jList.Call<int>("size");
				
				for (int i = 0; i < jListSize; ++i)
				{
					AndroidJavaObject jVideo = jList.Call<AndroidJavaObject>("get", i);
					
					AndroidJavaObject jSnippet = jVideo.Call<AndroidJavaObject>("getSnippet");
					AndroidJavaObject jThumbnails = jSnippet.Call<AndroidJavaObject>("getThumbnails");
					
					Video video = new Video() {
						VideoID = jVideo.Call<AndroidJavaObject>("getContentDetails").Call<string>("getVideoId"),
						Title = jSnippet.Call<string>("getTitle"),
						Thumbnails = new Video.ThumbnailData() {
							Default = jThumbnails.Call<AndroidJavaObject>("getDefault").Call<string>("getUrl"),
							Medium = jThumbnails.Call<AndroidJavaObject>("getMedium").Call<string>("getUrl"),
							High = jThumbnails.Call<AndroidJavaObject>("getHigh").Call<string>("getUrl"),
						},
					};
					
					videos.Add(video);
				}
			}
			else
			{
				// Dummy entries for test purposes.
				for (int i = 0; i < 10; ++i)
				{
					// Test entries carry only an ID and a title; URL and Thumbnails stay null.
					videos.Add(new Video() {
						VideoID = string.Format("Test{0}", i),
						Title = string.Format("Test{0}", i),
					});
				}
			}
			
			refreshCallback.Action(videos);
		}

		
	}
#endregion
}
