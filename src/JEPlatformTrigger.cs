using UnityEngine;

public class JEPlatformTrigger : MonoBehaviour
{
    public enum Platform
    {
        Android,
        IOS,
        Windows8AndWindowsPhone,
        Windows8Only,
        WP8,
        Amazon
    }

    public OnTriggerInteraction trigger;
    public Platform platform = Platform.Windows8AndWindowsPhone;

    void OnEnable()
    {
        var setActive = false;
#if UNITY_ANDROID
        setActive = (platform == Platform.Android);
#endif
#if UNITY_IPHONE && !UNITY_ANDROID
        setActive = (platform == Platform.IOS);
#endif
#if UNITY_METRO && !UNITY_ANDROID && !UNITY_IPHONE
        setActive = (platform == Platform.Windows8AndWindowsPhone && platform != Platform.Windows8Only);
#endif
#if UNITY_METRO
        setActive = setActive || (platform == Platform.Windows8Only);
#endif
#if UNITY_WP8
        setActive = (platform == Platform.WP8);
#endif
#if UNITY_AMAZON
        Debug.Log(" Use Amazon GUI");
        setActive = (platform == Platform.Amazon);
#endif

        if (setActive)
        {
            trigger.OnTrigger(false);
        }
    }


}
