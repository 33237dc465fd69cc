namespace Raltero.Utils.LogWriter
{
    /// <summary>
    /// Turns a logged message into the text a log writer writes.
    /// </summary>
    public interface IEventFormatter
    {
        string FormatEvent(LoggedMessageEventArgs loggedMessage);
    }
}
