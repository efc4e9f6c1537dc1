using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Every test starts with an empty controller and no open message box; the screens it loads
    /// are shown in a pendant window, as the host shows them.
    /// </summary>
    public abstract class PendantTest : IDisposable
    {
        protected readonly Form Window = new Form { ClientSize = new System.Drawing.Size(640, 390) };

        protected PendantTest()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            VirtualController.Reset();
            GTPUMessageBox.Open.Clear();
            Window.Show();
        }

        /// <summary>Loads the screen as the host does: installed, activated, shown in the window.</summary>
        protected T Load<T>(T screen, Site site = null) where T : TpsControl, ITpsViewSetup, ITpsViewActivation
        {
            screen.Install(site ?? new Site(), null);
            screen.Activate();
            screen.Dock = DockStyle.Fill;
            Window.Controls.Add(screen);
            return screen;
        }

        public void Dispose()
        {
            Window.Dispose();
        }

        /// <summary>The one message box left open; fails when there is none or more.</summary>
        protected static GTPUMessageBox Message()
        {
            return Xunit.Assert.Single(GTPUMessageBox.Open);
        }
    }

    /// <summary>The host's launch services: records the views it is asked for.</summary>
    public class Site : ITpsViewLaunchServices
    {
        public readonly List<FpStandardView> Launched = new List<FpStandardView>();

        public bool LaunchView(FpStandardView view, object initData, bool asNewView, out object cookie)
        {
            Launched.Add(view);
            cookie = null;
            return true;
        }
    }
}
