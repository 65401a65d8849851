/*
 * Immutable result of an upload. It holds an optional error, a caller-supplied state object and a
 * string result, all fixed by the constructor.
 */
using System;

namespace com.lanbenia.http.events
{
    public sealed class UploadFileCompletedEventArgs
    {
        private readonly Exception error;
        private readonly Object userState;
        private readonly String result;


        public Exception Error
        {
            get { return error; }
        }

        public object UserState
        {
            get { return userState; }
        }

        public string Result
        {
            get { return result; }
        }

        /// <summary>
        /// All three arguments are stored as given, and any of them may be null.
        /// </summary>
        public UploadFileCompletedEventArgs(Exception error, object userState, string result)
        {
            this.error = error;
            this.userState = userState;
            this.result = result;
        }
    }
}
