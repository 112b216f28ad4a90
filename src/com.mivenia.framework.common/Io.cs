using System;

namespace com.mivenia.framework.common
{
    /// <summary>
    /// Paths of the running application.
    /// </summary>
    public static class Io
    {
        /// <summary>
        /// The folder from which the application runs.
        /// </summary>
        public static string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
