namespace Cyvivia.Controls
{
    /// <summary>
    /// Settings of the library for the whole process. Set them before the panels are templated.
    /// </summary>
    public sealed class RuntimeSettings
    {
        /// <summary>
        /// The settings object of the process.
        /// </summary>
        public static RuntimeSettings Current { get; } = new RuntimeSettings();

        private RuntimeSettings()
        {
        }

        /// <summary>
        /// Gets or sets if each ZoomPanel shows a debug overlay with its values (viewbox, center,
        /// zoom factor, sizes). Clicking the overlay shows or hides the additional values.
        /// The default value is false.
        /// </summary>
        public bool IsDebugOverlayEnabled { get; set; }
    }
}
