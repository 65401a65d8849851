/*
 * Handler signature for the WebClient notice raised before each request attempt.
 */
namespace com.lanbenia.http.events
{
    public delegate void PreMakeRequestEventHandler(PreMakeRequestEventArgs e);
}
