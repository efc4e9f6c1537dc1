namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    /// <summary>
    /// A binding source that stops following its data while its screen is not active.
    /// </summary>
    public interface ISuspendable
    {
        /// <summary>
        /// Stops following the data.
        /// </summary>
        void SuspendBinding();

        /// <summary>
        /// Follows the data again.
        /// </summary>
        void ResumeBinding();
    }
}
