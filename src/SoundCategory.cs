/// <summary>
/// The category passed with each sound to AudioManager; SFX is its only value.
/// </summary>
public enum SoundCategory
{
    SFX
}
