using UnityEngine;

// Tells OnFinished once its effect has ended: from the frame after it is enabled, when none of
// its particle systems or audio sources (children included) still plays.
public class EffectFinished : MonoBehaviour
{
    public ActionBase.NotificationFull OnFinished;
    bool finished;
    int enabledFrame;

    void OnEnable()
    {
        finished = false;
        enabledFrame = Time.frameCount;
    }

    void LateUpdate()
    {
        if (finished || Time.frameCount == enabledFrame || IsPlaying())
            return;
        finished = true;
        if (OnFinished != null)
            OnFinished(gameObject);
    }

    bool IsPlaying()
    {
        foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
            if (particles.isPlaying)
                return true;
        foreach (AudioSource audio in GetComponentsInChildren<AudioSource>())
            if (audio.isPlaying)
                return true;
        return false;
    }
}
