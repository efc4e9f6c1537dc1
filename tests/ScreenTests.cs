/*
 * Checks the screen lifecycle and navigation. Install binds data. Install, activate, deactivate
 * and uninstall reach the screen and the controls that implement IScreenSetup or
 * IScreenActivation, in a set order. ShowScreen, CloseMe and CloseToMain stack and remove child
 * screens, and standard views are launched through a Site. NumScreen is the common base whose
 * button1 shows reg1, so most tests add reg1 first and read the button text to see whether a
 * screen follows the controller. Child screens are found by looking for ScreenForm instances among
 * a screen's Controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.ScreenMaker.Base;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Taf;
using Xunit;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;

namespace Tests
{
    /// <summary>A screen as the designer writes one: a button showing a RAPID num.</summary>
    public class NumScreen : ScreenForm
    {
        internal Button button1;
        internal SingleBindingSource bindingSource1;

        public NumScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called from the constructor, so every derived screen (LifecycleScreen, NavScreen and the
        /// rest) also carries button1 bound to reg1.
        /// </summary>
        private void InitializeComponent()
        {
            bindingSource1 = new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "reg1"));
            button1 = new Button();
            button1.DataBindings.Add(new Binding("Text", bindingSource1, "Value", true));
            Controls.Add(button1);
        }
    }

    /// <summary>A control of a screen that logs its installation and activation.</summary>
    public class Probe : Control, IScreenSetup, IScreenActivation
    {
        /// <summary>
        /// Shared with the owning screen, so screen hooks and control calls land in one list in the
        /// order they happen.
        /// </summary>
        private readonly List<string> _log;

        public Probe(List<string> log, string name)
        {
            _log = log;
            Name = name;
        }

        /// <summary>
        /// The control named "broken" throws here. The lifecycle test expects no "broken.Install"
        /// entry, yet broken still gets Activate, Deactivate and Uninstall.
        /// </summary>
        public void Install(object data)
        {
            if (Name == "broken")
            {
                throw new InvalidOperationException("broken");
            }
            _log.Add(Name + ".Install");
        }

        public void Uninstall() { _log.Add(Name + ".Uninstall"); }
        public void Activate() { _log.Add(Name + ".Activate"); }
        public void Deactivate() { _log.Add(Name + ".Deactivate"); }
    }

    public class LifecycleScreen : NumScreen
    {
        /// <summary>
        /// Created by a field initializer, which in C# runs before the NumScreen constructor. The
        /// list therefore exists before the probes that share it are built.
        /// </summary>
        internal readonly List<string> Log = new List<string>();
        private Probe broken;
        private Probe probe;

        public LifecycleScreen()
        {
            broken = new Probe(Log, "broken");
            probe = new Probe(Log, "probe");
            Controls.Add(broken);
            Controls.Add(probe);
        }

        protected override void OnInstall(IScreenServices services) { Log.Add("OnInstall"); }
        /// <summary>
        /// Only this override calls the base. The lifecycle test counts exactly one ScreenActive
        /// event.
        /// </summary>
        protected override void OnActivate() { Log.Add("OnActivate"); base.OnActivate(); }
        protected override void OnDeactivate() { Log.Add("OnDeactivate"); }
        protected override void OnUninstall() { Log.Add("OnUninstall"); }
    }

    /// <summary>Screens that open other screens, as the designer's event handlers do.</summary>
    public class NavScreen : NumScreen
    {
        /// <summary>
        /// Counts OnInstall calls. The navigation tests expect 1 even after a reused screen is
        /// shown twice.
        /// </summary>
        internal int Installs;

        /// <summary>
        /// Makes the protected navigation calls reachable from tests, standing in for designer
        /// event handlers.
        /// </summary>
        public void Open(Type screen) { ShowScreen(screen); }
        public void Launch(string view) { ShowFpScreen(view); }
        public void CloseToMainScreen() { CloseToMain(); }
        protected override void OnInstall(IScreenServices services) { Installs++; }
    }

    public class SecondScreen : NavScreen { }

    public class ThirdScreen : NavScreen { }

    public class ReusedScreen : NavScreen
    {
        /// <summary>
        /// Set in the constructor, so the flag holds before the screen is ever shown.
        /// </summary>
        public ReusedScreen() { ReuseScreenInstance = true; }
    }

    /// <summary>A widget whose button opens a standard view of the pendant.</summary>
    public class ViewsWidget : WidgetForm
    {
        public void Launch(string view) { ShowFpScreen(view); }
    }

    public class WidgetHostScreen : NumScreen
    {
        internal ViewsWidget widget1 = new ViewsWidget();

        public WidgetHostScreen() { Controls.Add(widget1); }
    }

    public class ScreenTests : PendantTest
    {
        [Fact]
        public void InstallBindsTheButtonToTheNum()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");

            NumScreen screen = Load(new NumScreen());

            Assert.Equal("42", screen.button1.Text);
        }

        [Fact]
        public void InstallFailsWhenTheDataIsMissing()
        {
            VirtualController.AddModule("T_ROB1", "Module1");

            ArgumentException e = Assert.Throws<ArgumentException>(() => Load(new NumScreen()));

            Assert.Contains("was not found", e.Message);
            // The install failure is also reported in a message box with this caption.
            Assert.Equal("Installing of ", Message().Caption);
        }

        [Fact]
        public void LifecycleReachesTheScreenAndItsControlsInOrder()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            LifecycleScreen screen = new LifecycleScreen();
            int activations = 0;
            screen.ScreenActive += (sender, e) => activations++;

            // ClosingMessageBoxes runs Load and returns the captions of the boxes that appeared.
            // Broken's failure shows up as one starting "Install of".
            List<string> reported = ClosingMessageBoxes(() => Load(screen));
            screen.Deactivate();
            Unload(screen);
            // Written after Unload: button1 stays "42", so an uninstalled screen no longer follows
            // reg1.
            Write("reg1", "7");

            Assert.Equal(new[] { "OnInstall", "probe.Install", "OnActivate", "broken.Activate", "probe.Activate", "broken.Deactivate", "probe.Deactivate", "OnDeactivate", "broken.Uninstall", "probe.Uninstall", "OnUninstall" }, screen.Log);
            Assert.Equal(1, activations);
            Assert.Contains(reported, caption => caption.StartsWith("Install of"));
            Assert.Equal("42", screen.button1.Text);
        }

        [Fact]
        public void OnlyAnActiveScreenFollowsTheController()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            NumScreen screen = Load(new NumScreen());

            Write("reg1", "7");
            string active = screen.button1.Text;
            screen.Deactivate();
            Write("reg1", "8");
            string inactive = screen.button1.Text;
            screen.Activate();

            // Worked trace: "7" while active, still "7" after 8 is written while inactive, then
            // "8" once Activate reloads.
            Assert.Equal(new[] { "7", "7", "8" }, new[] { active, inactive, screen.button1.Text });
        }

        [Fact]
        public void ShowScreenOpensOverTheScreenAndCloseMeReturns()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            NavScreen main = Load(new NavScreen());

            main.Open(typeof(SecondScreen));
            SecondScreen second = Assert.IsType<SecondScreen>(main.Controls.OfType<ScreenForm>().Single());
            Write("reg1", "7");
            // While second is open above it, main is expected to keep "42" while second shows "7".
            // After CloseMe, main catches up to "7" and second is disposed.
            string[] whileOpen = { main.button1.Text, second.button1.Text };
            second.CloseMe();

            Assert.Equal(new[] { "42", "7" }, whileOpen);
            Assert.Equal(1, second.Installs);
            Assert.True(second.IsDisposed);
            Assert.Empty(main.Controls.OfType<ScreenForm>());
            Assert.Equal("7", main.button1.Text);
        }

        [Fact]
        public void ShowScreenRefusesATypeThatIsNoTpsForm()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            NavScreen main = Load(new NavScreen());

            ArgumentException e = Assert.Throws<ArgumentException>(() => main.Open(typeof(Label)));

            // Label is no TpsForm. The exception's ParamName carries the type's full name.
            Assert.Equal(typeof(Label).FullName, e.ParamName);
        }

        [Fact]
        public void AReusedScreenIsKeptAndShownAgainWithoutInstall()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            NavScreen main = Load(new NavScreen());

            main.Open(typeof(ReusedScreen));
            ReusedScreen reused = (ReusedScreen)main.Controls.OfType<ScreenForm>().Single();
            reused.CloseMe();
            Write("reg1", "7");
            // The same instance is shown again, undisposed and not reinstalled (Installs stays 1).
            // It still shows the "7" written while it was closed.
            main.Open(typeof(ReusedScreen));

            Assert.Same(reused, main.Controls.OfType<ScreenForm>().Single());
            Assert.False(reused.IsDisposed);
            Assert.Equal(1, reused.Installs);
            Assert.Equal("7", reused.button1.Text);
        }

        [Fact]
        public void AReusedScreenThatClosedToMainClosesAloneTheNextTime()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            NavScreen main = Load(new NavScreen());
            main.Open(typeof(SecondScreen));
            main.Controls.OfType<SecondScreen>().Single().Open(typeof(ReusedScreen));
            ReusedScreen reused = main.Controls.OfType<SecondScreen>().Single().Controls.OfType<ReusedScreen>().Single();
            // Closes second and the reused screen back to main. A new SecondScreen is then opened
            // and opens the kept ReusedScreen instance again.
            reused.CloseToMainScreen();
            main.Open(typeof(SecondScreen));
            SecondScreen second = main.Controls.OfType<SecondScreen>().Single();
            second.Open(typeof(ReusedScreen));

            // This time CloseMe removes only the reused screen: the new second stays open,
            // undisposed, as main's only child screen.
            reused.CloseMe();

            Assert.Empty(second.Controls.OfType<ScreenForm>());
            Assert.Same(second, main.Controls.OfType<ScreenForm>().Single());
            Assert.False(second.IsDisposed);
        }

        [Fact]
        public void CloseToMainClosesTheChainButNotTheMainScreen()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            NavScreen main = Load(new NavScreen());
            main.Open(typeof(SecondScreen));
            SecondScreen second = (SecondScreen)main.Controls.OfType<ScreenForm>().Single();
            second.Open(typeof(ThirdScreen));
            ThirdScreen third = (ThirdScreen)second.Controls.OfType<ScreenForm>().Single();

            // Closing from the third screen disposes second and third. Main then sits directly on
            // Window again and reads "7".
            third.CloseToMainScreen();
            Write("reg1", "7");
            // Called on the main screen itself, this leaves main in place.
            main.CloseToMainScreen();

            Assert.True(second.IsDisposed);
            Assert.True(third.IsDisposed);
            Assert.Same(Window, main.Parent);
            Assert.Equal("7", main.button1.Text);
        }

        [Fact]
        public void ShowFpScreenLaunchesTheStandardViewsThroughTheSite()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            Site site = new Site();
            NavScreen main = Load(new NavScreen(), site);

            // Six names but five views: "Editor" launches nothing. "BackUpRestore" maps to
            // FpStandardView.BackupRestore.
            foreach (string view in new[] { "BackUpRestore", "Jogging", "LogOff", "RapidData", "RapidEditor", "Editor" })
            {
                main.Launch(view);
            }

            Assert.Equal(new[] { FpStandardView.BackupRestore, FpStandardView.Jogging, FpStandardView.LogOff, FpStandardView.RapidData, FpStandardView.RapidEditor }, site.Launched.ToArray());
        }

        [Fact]
        public void ShowFpScreenFromAWidgetLaunchesThroughTheScreensSite()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            Site site = new Site();
            WidgetHostScreen screen = Load(new WidgetHostScreen(), site);

            // The widget gets no Site of its own in this test. Its launches are expected to go
            // through the Site passed to Load for its host screen.
            screen.widget1.Launch("BackUpRestore");
            screen.widget1.Launch("RapidData");

            Assert.Equal(new[] { FpStandardView.BackupRestore, FpStandardView.RapidData }, site.Launched.ToArray());
        }

        [Fact]
        public void ShowFpScreenWithoutASiteLaunchesNothing()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            Site site = new Site();
            // A first screen is loaded with the site and unloaded. A second one installed with
            // null, null then launches nothing through that site.
            Unload(Load(new NavScreen(), site));
            NavScreen main = new NavScreen();
            main.Install(null, null);

            main.Launch("Jogging");
            main.Uninstall();

            Assert.Empty(site.Launched);
        }
    }
}
