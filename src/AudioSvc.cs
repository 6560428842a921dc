/*
 * Plays audio through two serialized sources, one for background music and one for effects; each
 * call loads the clip by name from the Audio folder through ResSvc and restarts that source.
 */
using Assets.Scripts._01Commd;
using UnityEngine;

public class AudioSvc : SvcRoot<AudioSvc>
{    
    [SerializeField]
    private AudioSource audioSouceBGM;
    [SerializeField]
    private AudioSource audioSourceSound;

    public override void Init()
    {
        base.Init();
    }

    public void PlayBGM(string bgmName)
    {
        audioSouceBGM.clip = MonoSingleton<ResSvc>.Instance.LoadResource<AudioClip>("Audio\\" + bgmName);
        audioSouceBGM.Play();
    }

    public void PlaySound(string soundName)
    {
        audioSourceSound.clip = MonoSingleton<ResSvc>.Instance.LoadResource<AudioClip>("Audio\\" + soundName);
        audioSourceSound.Play();
    }
}
