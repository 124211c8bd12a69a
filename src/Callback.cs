/// A callback function of a pending request, which a cancel marks inactive.
public class Callback<T>
{
	/// Callback function, or null.
	public System.Action<T> Action;

	/// True until the request is cancelled.
	public bool Active = true;

	public Callback(System.Action<T> action)
	{
		Action = action;
	}
}
