/*
 * A base control for a widget placed on a grid of cells. Its size and location in cells are
 * converted to pixels using the cell width and height from ProductionScreenSettings. Install
 * creates the screen services and passes them to OnInstall for subclasses. SetupScreen moves the
 * child controls onto a back panel shifted by the screen offset and hides command bars and title
 * panels. Helper methods launch standard views through the shared launch services and forward
 * close requests to a parent ScreenForm.
 */
using System.Security;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.ScreenMaker.Base;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Microsoft.Win32;
namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    public class WidgetForm : TpsControl, ITpsViewSetup, ITpsViewActivation
    {
        #region Private Declarations
        private Size _widgetSize;
        private Panel _backPanel;
        private ITpsViewLaunchServices _iTpsSite;
        private ScreenServices services;
        private Point _screenOffset;
        private string _indata = string.Empty;
        #endregion
        public WidgetForm()
        {
        }


        public string InData
        {
            get { return _indata; }
        }

        /// <summary>
        /// Example: a widget 2×3 cells in size with 100×50-pixel cells gives 200×150 pixels.
        /// </summary>
        public Size ScreenSize
        {
            get
            {
                Size screenSize=new Size();
                screenSize.Width = this.WidgetSize.Width * ProductionScreenSettings.WidgetCellWidth;
                screenSize.Height = this.WidgetSize.Height * ProductionScreenSettings.WidgetCellHeight;
                return screenSize;
            }
        }

        public Size WidgetSize
        {
            get { return _widgetSize; }
            set
            {
                _widgetSize = value;
                // Setting the cell size also resizes the control to the matching pixel size, so
                // the two stay in step.
                base.Size = ScreenSize;
            }
        }

        /// <summary>
        /// Integer division turns the pixel position into a cell index: an X of 250 with 100-pixel
        /// cells gives column 2.
        /// </summary>
        public Point WidgetLocation
        {
            get
            {
                Point location=new Point();
                location.X = Location.X / ProductionScreenSettings.WidgetCellWidth;
                location.Y = Location.Y / ProductionScreenSettings.WidgetCellHeight;
                return location;
            }
        }
        public Point ScreenLocation
        {
            get
            {
                return Location;
            }
        }
        public Point ScreenOffset
        {
            get { return _screenOffset; }
            set { _screenOffset = value; }
        }

        /// <summary>
        /// Usable only after Install, since services is null until then.
        /// </summary>
        internal Dictionary<string, IApplicationVariable> WidgetAppVariables
        {
            get { return services.ApplicationVariables; }
        }
        protected IScreenServices ScreenServices
        {
            get { return services; }
        }

        /// <summary>
        /// Sets the size first, which resizes the control, so the panel built next uses the new
        /// pixel size.
        /// </summary>
        protected void SetupScreen(Size widgetSize, Point screenOffset)
        {
            this.WidgetSize = widgetSize;
            ScreenOffset = screenOffset;
            SetupScreen();
        }

        protected void SetupScreen()
        {
            base.SuspendLayout();
            this._backPanel = new Panel();

          
            // The panel is larger by the offset and placed at the negative offset, so its top-left
            // part falls outside the control. Example: offset (10,20) on a 200×150 screen gives a
            // 210×170 panel at (-10,-20).
            _backPanel.Size = new Size(this.ScreenSize.Width + ScreenOffset.X, this.ScreenSize.Height + ScreenOffset.Y);
            _backPanel.Location = new Point(-ScreenOffset.X, -ScreenOffset.Y);
           
            _backPanel.BackColor = this.BackColor;
            _backPanel.Visible = true;
            _backPanel.Enabled = true;

            // A copy is enumerated, since moving a control takes it out of Controls.
            Control[] controls = new Control[Controls.Count];
            Controls.CopyTo(controls, 0);
            foreach (Control control in controls)
            {
              // Command bars and title panels are detached and hidden instead of being moved onto
              // the panel.
              if( control is  CommandBar || control is TpsCtrlTitlePanel)
              {
                
				  control.Parent = null;
                control.Visible = false;
                continue;
              }
                control.Parent = _backPanel;
            }
            Controls.Add(_backPanel);
            // Keeps the panel above any control still attached directly to the form.
            _backPanel.BringToFront();

            base.ResumeLayout(true);
        }

        /// <summary>
        /// Hook for subclasses, called from Install once services exist; it is empty by default.
        /// </summary>
        protected virtual void OnInstall(IScreenServices services)
        {
          
        }

        /// <summary>
        /// Maps a name to a standard view and launches it only if launch services are present in
        /// the static ITpsSite; unknown names and a missing site do nothing. The finally block
        /// restores the cursor even if the launch throws.
        /// </summary>
        protected void ShowFpScreen(string newScreenType)
        {
            Cursor oldCursor = Cursor.Current;
            object func = null;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // ITpsSite is static, so a new instance reads the same shared value as any other.
                ScreenServices ss = new ScreenServices(this);
                if (ss.ITpsSite != null)
                {
                    _iTpsSite = ss.ITpsSite;
                    switch (newScreenType)
                    {
                        case "RapidEditor":
                            this._iTpsSite.LaunchView(FpStandardView.RapidEditor, null, true, out func);
                            break;
                        case "BackUpRestore":
                            this._iTpsSite.LaunchView(FpStandardView.BackupRestore, null, true, out func);
                            break;
                        case "Jogging":
                            this._iTpsSite.LaunchView(FpStandardView.Jogging, null, true, out func);
                            break;
                        case "LogOff":
                            this._iTpsSite.LaunchView(FpStandardView.LogOff, null, true, out func);
                            break;
                        case "RapidData":
                            this._iTpsSite.LaunchView(FpStandardView.RapidData, null, true, out func);
                            break;
                        default:
                            break;
                    }
                }
            }
            finally
            {
                Cursor.Current = oldCursor;
            }
        }

        #region ITpsViewSetup Members

        /// <summary>
        /// Creates this widget's services before calling OnInstall, then always returns true.
        /// </summary>
        public bool Install(object sender, object data)
        {
            services = new ScreenServices(this);
            OnInstall(services);  
          
            return true;
        }
        public void Uninstall()
        {

        }
        #endregion


        #region ITpsViewActivation Members

        public void Activate()
        {
        }

        public void Deactivate()
        {
        }
        #endregion

        #region Common Help methods
        /// <summary>
        /// To call the CloseMe method on the parent 
        /// </summary>
        public void CloseMe()
        {
            // Does nothing unless the direct parent is a ScreenForm.
            ScreenForm sc = this.Parent as ScreenForm;
            if (sc != null)
            {
                sc.CloseMe();
            }

        }

        /// <summary>
        /// Method calls the CloseToMain method in the parent.. 
        /// </summary>
        protected void CloseToMain()
        {
            // Like CloseMe, this has no effect when the direct parent is not a ScreenForm.
            ScreenForm sc = this.Parent as ScreenForm;
            if (sc != null)
            {
                sc.CloseToMain();
            }
        }
        #endregion


    }
}
