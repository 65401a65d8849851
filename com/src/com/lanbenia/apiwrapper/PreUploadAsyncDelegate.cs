
/*
 * Callback signature that receives a single file path as a string.
 */
namespace com.lanbenia.apiwrapper
{
	internal delegate void PreUploadAsyncDelegate(string filePath);
}
