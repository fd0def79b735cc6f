public enum SoundImportance
{
    high
}
