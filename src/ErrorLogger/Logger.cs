namespace ErrorLogger
{
    /// <summary>
    /// The older name of the log writer: IxlaNex.Logging.Logger (its static members are reached through this name too).
    /// </summary>
    internal class Logger : IxlaNex.Logging.Logger
    {
        private Logger()
        {
        }
    }
}
