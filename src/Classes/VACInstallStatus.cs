namespace MusicManager.Classes
{
    /// <summary>
    /// The outcome of installing or removing the Virtual Audio Cable driver
    /// (mapped from the exit code of the driver installer).
    /// </summary>
    internal enum VACInstallStatus
    {
        /// <summary>The installer finished its work.</summary>
        Success = 0,
        /// <summary>The installer failed or could not be started.</summary>
        Failure = 1,
        /// <summary>The work is finished only once Windows restarts.</summary>
        RebootRequired = 2,
        /// <summary>The driver was installed already.</summary>
        AlreadyInstalled = 3
    }
}
