using com.mivenia.framework.common.logging;

namespace com.mivenia.framework.common
{
    /// <summary>
    /// Assertions that report a failed condition to the log. They do not throw:
    /// the callers handle the failing case themselves right after.
    /// </summary>
    public static class Assert
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Assert));

        public static void AssertTrue(bool condition, string message)
        {
            if (!condition)
                log.Error(message);
        }

        public static void AssertNotNull(object value, string message)
        {
            AssertTrue(value != null, message);
        }

        public static void AssertNotNullOrEmpty(string value, string message)
        {
            AssertTrue(!string.IsNullOrEmpty(value), message);
        }
    }
}
