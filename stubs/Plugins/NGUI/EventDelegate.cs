// Stand-in for NGUI's EventDelegate: a callback held in a list that a widget runs on its event.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;

    public EventDelegate(Callback callback) { mCallback = callback; }

    public void Execute()
    {
        if (mCallback != null)
            mCallback();
    }

    // Adds the callback once; adding the same method of the same object again returns the entry.
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null || callback == null)
            return null;
        foreach (EventDelegate d in list)
            if (d.mCallback == callback)
                return d;
        EventDelegate ed = new EventDelegate(callback);
        list.Add(ed);
        return ed;
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
            return;
        foreach (EventDelegate d in list.ToArray())
            d.Execute();
    }
}
