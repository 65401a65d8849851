
/*
 * Callback signature reporting progress as a percentage, bytes sent, total bytes and a
 * significance flag.
 */
namespace com.lanbenia.apiwrapper
{
    internal delegate void ProgressChangedAsyncDelegate(int percentage, long bytesSent, long totalBytesToSend, bool isSignificant);
}
