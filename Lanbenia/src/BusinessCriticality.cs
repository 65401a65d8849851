namespace Lanbenia
{
    /// <summary>
    /// The order is declared from highest to lowest, so the underlying values run from 0 for
    /// VeryHigh to 4 for VeryLow.
    /// </summary>
    public enum BusinessCriticality
	{
		/// <summary>
        /// Very High
        /// </summary>
        VeryHigh,

        /// <summary>
        /// High
        /// </summary>
        High,

        /// <summary>
        /// Medium
        /// </summary>
        Medium,

        /// <summary>
        /// Low
        /// </summary>
        Low,

        /// <summary>
        /// Very Low
        /// </summary>
        VeryLow,

        /// <summary>
        /// Not chosen: no criticality is sent
        /// </summary>
        Undefined
    }
}
