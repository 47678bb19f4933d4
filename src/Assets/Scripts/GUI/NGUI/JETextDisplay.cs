/*
 * Creates a HUDText from a prefab once, on demand, and hands it out through the hudText property.
 * With useFollowTarget set, the prefab goes under HUDRoot.go with a UIFollowTarget that tracks
 * textWorldLocation using the cameras of HUDRoot's own UIFollowTarget. Otherwise it is parented
 * directly under textWorldLocation. Start calls Create, but reading hudText earlier creates it
 * first.
 */
using UnityEngine;

namespace Assets.Scripts.GUI.NGUI
{
	public class JETextDisplay : MonoBehaviour {
		public GameObject prefab;
		public GameObject textWorldLocation;
		public bool useFollowTarget = true;
		HUDText mText;

		public HUDText hudText { get {
			if (mText == null)
				Create();
			return mText;
		} }

		public void Create ()
		{
			if (mText != null)
				return;


			if (useFollowTarget)
			{
				if (HUDRoot.go == null)
				{
					Debug.LogError("No HUDRoot in the scene for the text to use!");
					// Destroys only this component; mText stays null, so hudText returns null.
					Destroy(this);
					return;
				}
			}
			
			// Create the text mesh
			if (useFollowTarget)
			{
				GameObject hudTextObject = NGUITools.AddChild(HUDRoot.go, prefab);
				mText = hudTextObject.GetComponentInChildren<HUDText>();
				
				UIFollowTarget follow = hudTextObject.AddComponent<UIFollowTarget>();
				follow.target = textWorldLocation.transform;
				follow.special = mText;

				UIFollowTarget camFollow = HUDRoot.go.GetComponent<UIFollowTarget>();
				follow.gameCamera = camFollow.gameCamera;
				follow.uiCamera = camFollow.uiCamera;
			}
			else
			{
				GameObject hudTextObject = NGUITools.AddChild(textWorldLocation, prefab);
				mText = hudTextObject.GetComponentInChildren<HUDText>();
			}
		}

		// Use this for initialization
		void Start () {
			Create();
		}
	}
}
