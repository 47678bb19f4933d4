/*
 * Overrides a full click. With OnlyBackIfLastRecorded set, it first calls Back, and stops there if
 * onClick was the last recorded entry. Otherwise it steps onClick with recording set, or throws
 * when onClick is null.
 */
using UnityEngine;

public class JERecordButton : ButtonClicked
{
	public bool OnlyBackIfLastRecorded = false;
	
	public override bool OnFullClick ()
	{
		if (OnlyBackIfLastRecorded && JEGUIButtonManager.Last(onClick))
		{
			JEGUIButtonManager.Back();
			return false;
		}
		else if (OnlyBackIfLastRecorded)
		{
			JEGUIButtonManager.Back();
		}

		Debug.Log("RecordedClickActions");
		if (onClick == null)
		{
			throw new UnityException("Do not use recordbutton if there are no actions");
		}
		JEGUIButtonManager.Step(onClick, true);
		return false;
	}
}
