/*
 * Switches per-action effect objects on and off. SetState toggles each entry whose trigger matches
 * the given action and either restarts or resets that entry's trigger. ResetStates turns every
 * entry off with an instant reset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Base
{
    public class JEMaterial : MonoBehaviour
    {
        [Serializable]
        public class ActionEffect
        {
            public Globals.AffectingAction actionTrigger;
            public GameObject gameObjectToActivate;
            public OnTriggerInteraction onTrigger;
        }

        public void SetState(Globals.AffectingAction action, bool enable)
        {
            // A null effects list means there is nothing to switch, and both methods then return
            // without doing anything.
            if (effects == null)
                return;

            foreach (var effect in effects)
            {
                if (action != effect.actionTrigger)
                    continue;

                effect.gameObjectToActivate.SetActive(enable);
                if (enable)
                {
                    // The trigger is reset before it fires, so enabling an entry that is already
                    // enabled fires it again from a reset state.
                    effect.onTrigger.ResetTrigger();
                    effect.onTrigger.Trigger();
                }
                else
                    effect.onTrigger.ResetTrigger();
            }
        }

        public void ResetStates()
        {
            if (effects == null)
                return;

            foreach (var effect in effects)
            {
                effect.gameObjectToActivate.SetActive(false);
                effect.onTrigger.ResetTriggerInstant();
            }
        }

        public JEMaterialManager.MaterialType material;
        public List<ActionEffect> effects; 
    }
}
