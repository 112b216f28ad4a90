/*
 * Declares logging at error, warning and info levels, each as a plain message or as a format
 * string with arguments.
 */
namespace com.mivenia.framework.common.logging
{
    /// <summary>
    /// A named logger.
    /// </summary>
    public interface ILog
    {
        void Error(string message);
        void ErrorFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Info(string message);
        void InfoFormat(string format, params object[] args);
    }
}
