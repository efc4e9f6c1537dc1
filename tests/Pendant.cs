using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.ScreenMaker.Base;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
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
        private readonly List<ITpsViewSetup> _loaded = new List<ITpsViewSetup>();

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
            _loaded.Add(screen);
            screen.Activate();
            screen.Dock = DockStyle.Fill;
            Window.Controls.Add(screen);
            return screen;
        }

        /// <summary>The host unloads the screen.</summary>
        protected void Unload(ITpsViewSetup screen)
        {
            _loaded.Remove(screen);
            screen.Uninstall();
        }

        /// <summary>The host unloads the screens and closes the window.</summary>
        public void Dispose()
        {
            foreach (ITpsViewSetup screen in _loaded)
            {
                ((ITpsViewActivation)screen).Deactivate();
                screen.Uninstall();
            }
            Window.Dispose();
        }

        /// <summary>Runs the action and closes the Windows Forms message boxes that it shows; gives their texts.</summary>
        protected static List<string> ClosingMessageBoxes(Action action)
        {
            List<string> texts = new List<string>();
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
                {
                    if (form.GetType().Name.Contains("MessageBox"))
                    {
                        texts.Add(form.Text);
                        form.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return texts;
        }

        /// <summary>The RAPID literal of data in T_ROB1/Module1, read from the controller.</summary>
        protected static string Read(string name)
        {
            using (RapidData data = new Controller().Rapid.GetRapidData("T_ROB1", "Module1", name))
            {
                return data.Value.ToString();
            }
        }

        /// <summary>Writes data in T_ROB1/Module1 as the robot program would.</summary>
        protected static void Write(string name, string literal)
        {
            using (RapidData data = new Controller().Rapid.GetRapidData("T_ROB1", "Module1", name))
            {
                IRapidData value = data.Value;
                value.FillFromString(literal);
                data.Value = value;
            }
        }

        /// <summary>A binding source on data in T_ROB1/Module1, as the designer writes one.</summary>
        protected static SingleBindingSource Rapid(string name)
        {
            return new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", name));
        }

        protected static Color Pixel(Image image)
        {
            return ((Bitmap)image).GetPixel(0, 0);
        }

        /// <summary>The first pixel of the library's picture of that name.</summary>
        protected static Color Resource(string name)
        {
            ResourceManager resources = new ResourceManager("DRAVEVIO.Robotics.ScreenMaker.Windows.Forms.ControlsResource", typeof(ScreenForm).Assembly);
            return Pixel((Image)resources.GetObject(name));
        }

        /// <summary>The one message box left open; fails when there is none or more.</summary>
        protected static GTPUMessageBox Message()
        {
            return Xunit.Assert.Single(GTPUMessageBox.Open);
        }
    }

    /// <summary>A screen that installs the application variables a test gives it.</summary>
    public class VariablesScreen : ScreenForm
    {
        internal Dictionary<string, IApplicationVariable> Variables = new Dictionary<string, IApplicationVariable>();

        protected override void OnInstall(IScreenServices services)
        {
            foreach (KeyValuePair<string, IApplicationVariable> variable in Variables)
            {
                services.ApplicationVariables.Add(variable.Key, variable.Value);
            }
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
