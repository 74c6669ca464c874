/// <summary>
/// Pairs a sound file path with a volume, both set once by the constructor.
/// </summary>
public class SoundInfo
{
    public string filePath;
    public float volume;

    public SoundInfo(string filePath, float volume)
    {
        this.filePath = filePath;
        this.volume = volume;
    }
}
