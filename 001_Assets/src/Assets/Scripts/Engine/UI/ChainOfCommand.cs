using System.Collections.Generic;

// Hands an input to its subscribers, the last subscribed first, until one of them takes it (returns true).
public class ChainOfCommand
{
	public delegate bool Callback(TouchRef touch);

	List<Callback> callbacks = new List<Callback>();

	public void Subscribe(Callback callback)
	{
		callbacks.Add(callback);
	}

	public void Unsubscribe(Callback callback)
	{
		callbacks.Remove(callback);
	}

	public bool Invoke(TouchRef touch)
	{
		Callback[] chain = callbacks.ToArray();
		for (int i = chain.Length - 1; i >= 0; i--)
		{
			if (chain[i](touch))
			{
				return true;
			}
		}
		return false;
	}
}
