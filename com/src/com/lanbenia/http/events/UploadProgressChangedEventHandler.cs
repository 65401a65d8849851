/*
 * Handler signature for WebClient upload progress reports passed on from the request handler.
 */
namespace com.lanbenia.http.events
{
	public delegate void UploadProgressChangedEventHandler(UploadProgressChangedEventArgs e);
}
