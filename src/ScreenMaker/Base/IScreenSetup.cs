namespace DRAVEVIO.Robotics.ScreenMaker.Base
{
    /// <summary>
    /// A control that the screen installs with its services and uninstalls when it unloads.
    /// </summary>
    public interface IScreenSetup
    {
        /// <summary>
        /// Installs the control; <paramref name="data"/> is the screen's services.
        /// </summary>
        void Install(object data);

        /// <summary>
        /// Uninstalls the control.
        /// </summary>
        void Uninstall();
    }
}
