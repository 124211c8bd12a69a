// Stands in for the Unity engine (UnityEngine): only the members that the project's code calls,
// and Engine.RunFrame, which runs one frame of the main loop that Unity keeps to itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// The main loop: the host's part calls RunFrame while it waits.
	public static class Engine
	{
		internal static readonly List<IEnumerator> Coroutines = new List<IEnumerator>();
		internal static readonly Queue<Action> Messages = new Queue<Action>();

		/// Delivers the messages queued before this frame, then resumes each coroutine whose
		/// yielded WWW is done; a yielded null waits one frame.
		public static void RunFrame()
		{
			for (int count = Messages.Count; count > 0; --count)
				Messages.Dequeue()();
			foreach (IEnumerator routine in Coroutines.ToArray())
			{
				if (routine.Current is WWW www && !www.Request.IsCompleted)
					continue;
				if (!routine.MoveNext())
					Coroutines.Remove(routine);
			}
		}

		/// A method, private ones too, of an object's type, or null.
		internal static MethodInfo Method(object target, string methodName, int argCount)
		{
			return target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == argCount);
		}
	}

	public class MonoBehaviour
	{
		public GameObject gameObject { get; internal set; }

		/// Runs the routine up to its first yield at once; RunFrame resumes it.
		public void StartCoroutine(IEnumerator routine)
		{
			if (routine.MoveNext())
				Engine.Coroutines.Add(routine);
		}
	}

	public class GameObject
	{
		static readonly List<GameObject> all = new List<GameObject>();
		readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

		public string name;

		public GameObject(string name)
		{
			this.name = name;
			all.Add(this);
		}

		public static GameObject Find(string name)
		{
			return all.FirstOrDefault(o => o.name == name);
		}

		/// Creates the component and calls its Awake.
		public T AddComponent<T>() where T : MonoBehaviour, new()
		{
			T component = new T() { gameObject = this };
			components.Add(component);
			Engine.Method(component, "Awake", 0)?.Invoke(component, null);
			return component;
		}

		/// Calls the method on each component that has it.
		public void SendMessage(string methodName, object value)
		{
			foreach (MonoBehaviour component in components)
				Engine.Method(component, methodName, 1)?.Invoke(component, new[] { value });
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}
	}

	public enum RuntimePlatform
	{
		LinuxEditor,
		Android,
	}

	public static class Application
	{
		/// The editor, unless the host's part says otherwise.
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxEditor;
	}

	/// An HTTP GET through .NET's HttpClient, so that HttpClient.DefaultProxy applies.
	public class WWW
	{
		internal readonly Task Request;

		public string text { get; private set; }

		/// Null on success; else the status, such as "404 Not Found", or the failure's message.
		public string error { get; private set; }

		public WWW(string url)
		{
			Request = get(url);
		}

		async Task get(string url)
		{
			try
			{
				using HttpClient client = new HttpClient();
				using HttpResponseMessage response = await client.GetAsync(url);
				text = await response.Content.ReadAsStringAsync();
				if (!response.IsSuccessStatusCode)
					error = string.Format("{0} {1}", (int)response.StatusCode, response.ReasonPhrase);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public static string UnEscapeURL(string s)
		{
			return WebUtility.UrlDecode(s);
		}
	}

	/// A Java object, here a plain .NET object of the stand-ins, reached by reflection.
	public class AndroidJavaObject
	{
		protected object target;

		internal AndroidJavaObject(object target)
		{
			this.target = target;
		}

		/// Wraps an object asked for as AndroidJavaObject; null stays null.
		protected static T wrap<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject) && value != null)
				value = new AndroidJavaObject(value);
			return (T)value;
		}

		public void Call(string methodName, params object[] args)
		{
			Call<object>(methodName, args);
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return wrap<T>(Engine.Method(target, methodName, args.Length).Invoke(target, args));
		}

		public T Get<T>(string fieldName)
		{
			return wrap<T>(target.GetType().GetField(fieldName).GetValue(target));
		}
	}

	/// A Java class: the .NET type whose full name is the class name.
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null))
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			return wrap<T>(((Type)target).GetField(fieldName).GetValue(null));
		}
	}
}
