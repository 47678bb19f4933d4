// Stand-in for NGUI's UISlider: a value in 0..1, snapped to numberOfSteps when set above 1, that runs onChange when it changes.
using System.Collections.Generic;
using UnityEngine;

public class UISlider : MonoBehaviour
{
    public int numberOfSteps;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] float mValue = 1f;

    public float value
    {
        get
        {
            if (numberOfSteps > 1)
                return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
            return mValue;
        }
        set
        {
            float before = this.value;
            mValue = Mathf.Clamp01(value);
            if (this.value != before)
                EventDelegate.Execute(onChange);
        }
    }

    // The older NGUI name of value.
    public float sliderValue
    {
        get { return value; }
        set { this.value = value; }
    }
}
