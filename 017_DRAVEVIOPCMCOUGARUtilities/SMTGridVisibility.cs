namespace DRAVEVIO.PCM.COUGAR.Utilities
{
    /// <summary>
    /// Control visibility in the Switching Matrix.
    /// </summary>
    /// <remarks>
    /// Control visibility in the Switching Matrix.
    /// </remarks>
    public enum SMTGridVisibility
    {
        /// <summary>
        /// hide all sections.
        /// </summary>
        None = 0,

        /// <summary>
        /// show bi's in the SMT Grid.
        /// </summary>
        BinaryInput = 1 << 0,

        /// <summary>
        /// show bo's in the SMT Grid.
        /// </summary>
        BinaryOutput = 1 << 1,

        /// <summary>
        /// show ai's in the SMT Grid.
        /// </summary>
        AnalogInput = 1 << 2,

        /// <summary>
        /// show GOOSE inputs in the SMT Grid.
        /// </summary>
        GOOSE = 1 << 3,

        /// <summary>
        /// show Function Blocks in the SMT Grid.
        /// </summary>
        Function = 1 << 4,

        /// <summary>
        /// show LED Statuses in the SMT Grid.
        /// </summary>
        LED = 1 << 5
    }
}
