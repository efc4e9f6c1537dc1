namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    #region <using>

    using System.Drawing;

    using DRAVEVIO.Robotics.ScreenMaker.Base;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.Controllers.RapidDomain;

    #endregion </using>

    /// <summary>
    /// Displays an image when Rapid is executing and another image when Rapid is stopped.
    /// </summary>
    public class RapidExecutionStatus
      : PictureBox,
      IScreenSetup,
      IScreenActivation
    {
        public Image RunningImage
        {
            get { return _imRunning; }
            // Setting the image only repaints; it does not switch the shown image until the next
            // status change or activation.
            set { _imRunning = value; base.Invalidate(); }
        }

        public Image StoppedImage
        {
            get { return _imStopped; }
            set { _imStopped = value; base.Invalidate(); }
        }

        ScreenServices _services;

        Image _imRunning;
        Image _imStopped;

        public RapidExecutionStatus()
        {
            _services = null;

            _imRunning = null;
            _imStopped = null;

            // Shows the stopped image until Activate reads the real status, so the designer and an
            // inactive screen never show a blank box.
            Image = ControlsResource.RapidStopped;
        }

        #region IScreenSetup Members

        /// <summary>
        /// Any data that is not a ScreenServices leaves the services null, and Activate and
        /// Deactivate would then throw.
        /// </summary>
        public void Install(object data)
        {
            _services = data as ScreenServices;
        }

        public void Uninstall()
        {
            /* Do something if you need. This function is called when the screen is being unloaded. */
        }

        #endregion IScreenSetup Members

        #region IScreenActivation Members

        public void Activate()
        {
            // Subscribe before reading the current status so a change that happens between the two
            // steps is not missed.
            _services.Controller.Rapid.ExecutionStatusChanged += new ExecutionStatusChangedEventHandler(Rapid_ExecutionStatusChanged);
            UpdateStatus(_services.Controller.Rapid.ExecutionStatus);
        }

        public void Deactivate()
        {
            // Removing a new delegate works because delegates compare equal by target and method.
            _services.Controller.Rapid.ExecutionStatusChanged -= new ExecutionStatusChangedEventHandler(Rapid_ExecutionStatusChanged);
        }

        #endregion IScreenActivation Members

        void UpdateStatus(ExecutionStatus status)
        {
            // A null custom image falls back to the built-in resource; any status other than
            // Running counts as stopped.
            if (status == ExecutionStatus.Running)
                Image = (_imRunning != null) ? _imRunning : ControlsResource.RapidRunning;
            else
                Image = (_imStopped != null) ? _imStopped : ControlsResource.RapidStopped;

            this.Refresh();
        }

        /// <summary>
        /// Runs on a controller thread; Invoke blocks until the UI thread has updated the image.
        /// </summary>
        void Rapid_ExecutionStatusChanged(object sender, ExecutionStatusChangedEventArgs e)
        {
            // Any event that can cause an update on the UI must be invoked in the 
            // UI thread (the thread that was used when the screen was loaded).
            this.Invoke(new ExecutionStatusChangedEventHandler(Rapid_ExecutionStatusChanged_UI), sender, e);
        }

        void Rapid_ExecutionStatusChanged_UI(object sender, ExecutionStatusChangedEventArgs e)
        {
            // Update the Status icon
            UpdateStatus(e.NewStatus);
        }
    }
}
