/*
 * Immutable progress report that WriteFile creates once for the starting 0% and again each time
 * the whole-number percentage rises. It carries the percentage, the bytes sent so far, the total,
 * and whether the step was also logged.
 */
namespace com.lanbenia.http.events
{
    public sealed class UploadProgressChangedEventArgs
    {
        private readonly int progressPercentage;
        /// <summary>
        /// For the starting 0% event this is 0. After that it is the running byte count for the
        /// file currently being sent.
        /// </summary>
        private readonly long bytesSent;
        private readonly long totalBytesToSend;
        private readonly bool isSignificant; // true when this progress step was reported (at least 5% since the last report, or 100%)


        public int ProgressPercentage
        {
            get { return progressPercentage; }
        }

        public long BytesSent
        {
            get { return bytesSent; }
        }

        public long TotalBytesToSend
        {
            get { return totalBytesToSend; }
        }

        public bool IsSignificant
        {
            get { return isSignificant; }
        }


        /// <summary>
        /// Values are stored unchecked, and WriteFile only ever passes percentages from 0 to 100.
        /// </summary>
        public UploadProgressChangedEventArgs(int progressPercentage, long bytesSent, long totalBytesToSend,
                                              bool isSignificant)
        {
            this.progressPercentage = progressPercentage;
            this.bytesSent = bytesSent;
            this.totalBytesToSend = totalBytesToSend;
            this.isSignificant = isSignificant;
        }
    }
}
