namespace com.mivenia.core
{
    /// <summary>
    /// Tells that the connection to the database was established or lost.
    /// </summary>
    /// <param name="isConnected">true if connected</param>
    public delegate void DatabaseConnectionStateChanged(bool isConnected);
}
