// Stand-in for NGUI (Tasharen Entertainment): EventDelegate, the callback lists of the widgets (onClick, onChange, onSubmit).
using System.Collections.Generic;

public class EventDelegate
{
	public delegate void Callback();

	Callback callback;

	public EventDelegate(Callback call) { callback = call; }

	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		foreach (EventDelegate del in list)
			if (del.callback == callback) return del;
		EventDelegate added = new EventDelegate(callback);
		list.Add(added);
		return added;
	}

	/// <summary>Runs every callback of the list; a callback may add to or remove from the list while it runs.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate del in list.ToArray())
			if (del.callback != null && list.Contains(del)) del.callback();
	}
}
