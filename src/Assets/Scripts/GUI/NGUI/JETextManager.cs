/*
 * Keeps the most recently awakened instance in the static instance field and clears it in
 * OnDestroy. JETextDisplay participants passed to AddParticipant are collected in a private list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Assets.Scripts.GUI.NGUI
{
	public class JETextManager : MonoBehaviour {
		public static JETextManager instance;
		public string[] chatMessages;
		public LookAtTarget cameraLookAt;

		int mCurrentChatter;
		int mCurrentMessage;
		bool mDisplay;
		List<JETextDisplay> mParticipants = new List<JETextDisplay>();

		void Awake () {
			instance = this;
		}

		void OnDestroy () {
			instance = null;
		}

		public void AddParticipant (JETextDisplay participant)
		{
			mParticipants.Add(participant);
		}

		void Update () {
		}
	}
}
