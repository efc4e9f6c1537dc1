/*
 * Shows the controller's operating mode as a picture. Install stores the screen services. Activate
 * subscribes to the controller's mode-change event and shows the current mode at once, and
 * Deactivate unsubscribes. Both read the stored services, so Install must run first. Mode changes
 * are passed to the UI thread before the image is swapped.
 */
namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
  using System.Windows.Forms;
	using DRAVEVIO.Robotics.ScreenMaker.Base;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
  using DRAVEVIO.Robotics.Controllers;

	public class ControllerModeStatus : DRAVEVIO.Robotics.Tps.Windows.Forms.PictureBox, IScreenSetup, IScreenActivation
	{
    #region Private fields
    private ScreenServices _services;
    private System.Drawing.Image _imAuto;
    private System.Drawing.Image _imManual;
    private System.Drawing.Image _imManualFullSpeed;
    #endregion

    public ControllerModeStatus()
		{
      _services = null;
      _imAuto = null;
      _imManual = null;
			// The manual picture is shown until Activate sets the image from the real mode.
			Image = ControlsResource.ControllerInManual;
		}

    #region Public interface
    public System.Drawing.Image AutoImage
    {
      get { return _imAuto; }
      // This only repaints. A new custom image appears only when UpdateStatus runs again.
      set { _imAuto = value; this.Invalidate(); }
    }

    public System.Drawing.Image ManualImage
    {
      get { return _imManual; }
      set { _imManual = value; this.Invalidate(); }
    }

    public System.Drawing.Image ManualFullSpeedImage
    {
      get { return _imManualFullSpeed; }
      set { _imManualFullSpeed = value; this.Invalidate(); }
    }
    #endregion

    #region IScreenSetup Members

    public void Install(object data)
    {
      _services = data as ScreenServices;
    }

    public void Uninstall()
    {
    }

    #endregion

    #region IScreenActivation Members

    public void Activate()
    {
			_services.Controller.OperatingModeChanged += new OperatingModeChangedEventHandler(Controller_OperatingModeChanged);
			UpdateStatus(_services.Controller.OperatingMode);
    }

    public void Deactivate()
    {
			// A fresh delegate for the same instance and method counts as equal, so this removes
			// the handler added in Activate.
			_services.Controller.OperatingModeChanged -= new OperatingModeChangedEventHandler(Controller_OperatingModeChanged);
    }

    #endregion

		void UpdateStatus(ControllerOperatingMode mode)
		{
      // Any mode other than Auto or ManualFullSpeed shows the manual picture. A custom image, when
      // set, takes the place of the built-in resource.
      if (mode == ControllerOperatingMode.Auto)
			{
				Image = (_imAuto != null) ? _imAuto : ControlsResource.ControllerInAuto;
			}
			else if (mode == ControllerOperatingMode.ManualFullSpeed)
			{
				Image = (_imManualFullSpeed != null) ? _imManualFullSpeed : ControlsResource.ControllerInManualFull;
			}
      else
			{
				Image = (_imManual != null) ? _imManual : ControlsResource.ControllerInManual;
			}
			// Refresh repaints at once rather than waiting for the next paint message.
			Refresh();
		}

		/// <summary>
		/// Callback from the controller's OperatingModeChanged event
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">event arguments</param>
		private void Controller_OperatingModeChanged(object sender, OperatingModeChangedEventArgs e)
		{
			// The event may be raised off the UI thread. Invoke runs the update on the control's
			// thread and blocks this caller until it finishes.
			Invoke(new OperatingModeChangedEventHandler(Controller_OperatingModeChanged_UI), new object[] { sender, e });
		}

		/// <summary>
		/// UI implementation of the operating mode change.
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">event arguments</param>
		private void Controller_OperatingModeChanged_UI(object sender, OperatingModeChangedEventArgs e)
		{
			UpdateStatus(e.NewOperatingMode);
		}

	}



}
