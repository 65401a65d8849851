/*
 * Handler signature for the WebClient event raised when an asynchronous upload ends.
 */
namespace com.lanbenia.http.events
{
	public delegate void UploadFileCompletedEventHandler(UploadFileCompletedEventArgs e);
}
