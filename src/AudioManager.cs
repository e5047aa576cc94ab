using UnityEngine;

/// <summary>
/// Persistent singleton playing sound cues: 2D for the local player, 3D at a point in the world.
/// A cue without a clip plays nothing.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    [SerializeField] private AudioSource localSource;

    private void Awake()
    {
        if (Instance != null) { Destroy(gameObject); return; }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void PlayLocal2D(AudioCue cue, SoundCategory category, float volumeScale)
    {
        if (!cue.IsValid) return;
        localSource.PlayOneShot(cue.clip, cue.volume * volumeScale);
    }

    public void PlayWorld3D(AudioCue cue, Vector3 position, SoundCategory category, float volumeScale)
    {
        if (!cue.IsValid) return;
        AudioSource.PlayClipAtPoint(cue.clip, position, cue.volume * volumeScale);
    }
}
