// Stand-in for the Adunion ad plug-in (Adunion4Unity): shows no ads; records each full-screen ad slot asked for.
using System.Collections.Generic;

public class Adunion4Unity
{
    static Adunion4Unity sInstance;

    public static Adunion4Unity Instance { get { return sInstance ?? (sInstance = new Adunion4Unity()); } }

    public readonly List<string> FullScreenAdsShown = new List<string>();

    public void ShowFullScreenAd(string slot)
    {
        FullScreenAdsShown.Add(slot);
    }
}
