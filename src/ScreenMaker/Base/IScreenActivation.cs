namespace DRAVEVIO.Robotics.ScreenMaker.Base
{
    /// <summary>
    /// A control that follows the activation of its screen.
    /// </summary>
    public interface IScreenActivation
    {
        /// <summary>
        /// The screen became active.
        /// </summary>
        void Activate();

        /// <summary>
        /// The screen is no longer active.
        /// </summary>
        void Deactivate();
    }
}
