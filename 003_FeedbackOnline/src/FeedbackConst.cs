namespace FeedbackOnline
{
    using System.Windows.Forms;

    /// <summary>
    /// Custom window message ids shared with the main application. Both sides must use the same
    /// values.
    /// </summary>
    public class FeedbackConst
    {
        /// <summary>
        /// FeedbackForm hwnd
        /// </summary>
        public const int Fb_Window_Handle = 2024;

        /// <summary>
        /// show feedback form
        /// </summary>
        public const int Fb_Show_Feedback_Handle = 2025;

        /// <summary>
        /// hide feedback form
        /// </summary>
        public const int Fb_Hide_Feedback_Handle = 2026;

        /// <summary>
        /// close feedback form
        /// </summary>
        public const int Fb_Close_Feedback_Handle = 2027;

        /// <summary>
        /// reset feedback form
        /// </summary>
        public const int Fb_Reset_Feedback_Handle = 2028;
    }
}
