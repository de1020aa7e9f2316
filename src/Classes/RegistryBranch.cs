namespace MusicManager.Classes
{
    /// <summary>
    /// The registry root a key is read from.
    /// </summary>
    internal enum RegistryBranch
    {
        ClassesRoot,
        CurrentUser,
        LocalMachine
    }
}
