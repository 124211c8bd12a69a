using UnityEngine;
using System.Collections.Generic;

/// Base class of a backend that lists items of type T for display.
public abstract class Backend<T> : MonoBehaviour
{
	/// Callback for the pending list request, or null.
	protected Callback<List<T>> callback;

	/// Unity's current Android activity; null on any other platform, such as in the editor.
	protected AndroidJavaObject activity;

	/// Takes the current activity when the component wakes.
	protected void Awake()
	{
		if (Application.platform == RuntimePlatform.Android)
			activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
	}

	/// Cancel retrieval of any given data.
	public virtual void Cancel()
	{
		if (callback != null)
			callback.Active = false;
		callback = null;
	}
}
