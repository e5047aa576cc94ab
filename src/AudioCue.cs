/*
 * A clip and its 0–1 volume; valid only when the clip is set.
 */
using System;
using UnityEngine;

[Serializable]
public struct AudioCue
{
    public AudioClip clip;
    [Range(0f, 1f)] public float volume;

    public bool IsValid => clip != null;
}
