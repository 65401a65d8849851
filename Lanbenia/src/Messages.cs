namespace Lanbenia
{
	/// <summary>Class that contains messages output by the activity.</summary>
	///
    internal static class Messages
    {
        /// <summary>
        /// These markers bracket the activity's output in the build log.
        /// </summary>
        public const string BeginUploadAndScan = @"--Begin UploadAndScan--";

        public const string EndUploadAndScan = @"--End UploadAndScan--";
    }
}
