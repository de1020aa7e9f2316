namespace MusicManager.Classes
{
    /// <summary>
    /// The Windows versions OSInfo tells apart, oldest first.
    /// </summary>
    internal enum OSVersion
    {
        Unknown,
        Windows_98_Or_Older,
        Windows_2000,
        Windows_XP,
        Windows_XP_64,
        Windows_Vista,
        Windows_Server_2008,
        Windows_7,
        Windows_Server_2008_R2
    }
}
