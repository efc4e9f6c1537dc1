// The pendant host's part: a window the size of the pendant's view, the controller's state, and
// one main screen written as the screen designer writes one, installed and activated as the host
// does. The production screen's part: the widget screen that this module declares, found, sized,
// installed, rebound and activated as the production screen does, shown over the main screen.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.ProductionScreen;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Taf;

[module: WidgetScreenForm("Example", "Example.SignalWidget", "A signal and a RAPID num")]

namespace Example
{
    /// <summary>The host's launch services: prints the view it is asked for.</summary>
    class LaunchServices : ITpsViewLaunchServices
    {
        /// <summary>
        /// Always reports success and hands back a null cookie, so a screen that asks this host for
        /// a standard view only produces a console line.
        /// </summary>
        public bool LaunchView(FpStandardView view, object initData, bool asNewView, out object cookie)
        {
            Console.WriteLine("Launch view: " + view);
            cookie = null;
            return true;
        }
    }

    public class MainScreen : ScreenForm
    {
        private Label label1;
        private VariantButton variantButton1;
        private RapidExecutionStatus rapidExecutionStatus1;
        private ControllerModeStatus controllerModeStatus1;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button button1;
        /// <summary>
        /// Both binding sources wrap the same RAPID num reg1 in T_ROB1/Module1: bindingSource1
        /// feeds the label's Text and bindingSource2 feeds the variant button's Value, so the label
        /// and the button show the same data.
        /// </summary>
        private SingleBindingSource bindingSource1;
        private SingleBindingSource bindingSource2;

        public MainScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Controls are placed at fixed pixel positions. The form's 640x390 size equals the
        /// ClientSize that Main gives the pendant window.
        /// </summary>
        private void InitializeComponent()
        {
            this.bindingSource1 = new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "reg1"));
            this.bindingSource2 = new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "reg1"));
            this.label1 = new Label();
            this.variantButton1 = new VariantButton();
            this.rapidExecutionStatus1 = new RapidExecutionStatus();
            this.controllerModeStatus1 = new ControllerModeStatus();
            this.button1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this.label1.Location = new Point(20, 20);
            this.label1.Size = new Size(200, 30);
            this.label1.Font = new Font(FontFamily.GenericSansSerif, 16);
            this.label1.DataBindings.Add(new Binding("Text", this.bindingSource1, "Value", true));
            this.variantButton1.Location = new Point(240, 20);
            this.variantButton1.Size = new Size(40, 40);
            this.variantButton1.StepRate = 2.5;
            this.variantButton1.DataBindings.Add(new Binding("Value", this.bindingSource2, "Value", true));
            this.rapidExecutionStatus1.Location = new Point(20, 80);
            this.rapidExecutionStatus1.Size = new Size(32, 32);
            this.controllerModeStatus1.Location = new Point(70, 80);
            this.controllerModeStatus1.Size = new Size(32, 32);
            this.button1.Location = new Point(20, 140);
            this.button1.Size = new Size(160, 40);
            this.button1.Text = "Second screen";
            this.button1.Click += new EventHandler(this.button1_Click);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.variantButton1);
            this.Controls.Add(this.rapidExecutionStatus1);
            this.Controls.Add(this.controllerModeStatus1);
            this.Controls.Add(this.button1);
            this.Size = new Size(640, 390);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // ShowScreen gets the type of SecondScreen, not an instance. SecondScreen's own Close
            // button ends it through CloseMe.
            this.ShowScreen(typeof(SecondScreen));
        }
    }

    public class SecondScreen : ScreenForm
    {
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button button1;

        public SecondScreen()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.button1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            this.button1.Location = new Point(20, 20);
            this.button1.Size = new Size(160, 40);
            this.button1.Text = "Close";
            this.button1.Click += new EventHandler(this.button1_Click);
            this.Controls.Add(this.button1);
            this.BackColor = Color.LightSteelBlue;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.CloseMe();
        }
    }

    /// <summary>
    /// label1 is bound at design time to the digital output do1 and label2 to reg1. Main later
    /// gives SetupBindings a BindingInfo that names label1.Text with the SIGNAL do2.
    /// </summary>
    public class SignalWidget : WidgetScreenForm
    {
        private Label label1;
        private Label label2;

        public SignalWidget()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label1.Location = new Point(10, 10);
            this.label1.DataBindings.Add(new Binding("Text", new SingleBindingSource(new SignalObject("do1")), "Value", true));
            this.label2.Location = new Point(10, 40);
            this.label2.DataBindings.Add(new Binding("Text", new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "reg1")), "Value", true));
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
        }
    }

    static class Program
    {
        [STAThread]
        static void Main()
        {
            // All data, signals and the robot are declared before any screen is constructed. The
            // screens' constructors already create bindings to reg1 and do1, and SetupBindings
            // later names do2.
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "10");
            VirtualController.AddData("T_ROB1", "Module1", "flag1", "bool", "TRUE");
            VirtualController.AddData("T_ROB1", "Module1", "text1", "string", "\"Hello\"");
            VirtualController.AddSignal("do1", SignalType.DigitalOutput);
            VirtualController.AddSignal("do2", SignalType.DigitalOutput, 1);
            VirtualController.AddMechanicalUnit("ROB_1", MechanicalUnitType.TcpRobot,
                "[[500,0,600],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]", "[[0,0,0,0,30,0],[9E9,9E9,9E9,9E9,9E9,9E9]]");

            // The client area matches MainScreen's own 640x390 size, and the screen is docked to
            // fill it.
            Form window = new Form { Text = "Pendant", ClientSize = new Size(640, 390) };
            MainScreen screen = new MainScreen { Dock = DockStyle.Fill };
            // Install comes before Activate. After Application.Run returns, teardown goes in
            // reverse: Deactivate and then Uninstall, widget first and main screen last.
            screen.Install(new LaunchServices(), null);
            screen.Activate();
            window.Controls.Add(screen);

            // Reads the module-level WidgetScreenForm attribute declared at the top of the file.
            // Its Assembly ("Example") and Type ("Example.SignalWidget") are then used to load the
            // widget type by name and build it with its public parameterless constructor.
            WidgetScreenFormAttribute declared = (WidgetScreenFormAttribute)Attribute.GetCustomAttribute(typeof(Program).Module, typeof(WidgetScreenFormAttribute));
            WidgetScreenForm widget = (WidgetScreenForm)Activator.CreateInstance(Assembly.Load(declared.Assembly).GetType(declared.Type));
            // x = 360 lies right of the main screen's controls, which end at x = 280 (variant
            // button at 240, width 40).
            widget.Location = new Point(360, 20);
            widget.WidgetSize = new Size(4, 2);
            widget.Install(new LaunchServices(), null);
            widget.SetupBindings(new List<BindingInfo> { new BindingInfo("label1.Text", "SIGNAL", "do2") });
            widget.Activate();
            window.Controls.Add(widget);
            // Controls added later sit behind earlier ones in WinForms z-order. The main screen is
            // docked to fill the window, so without BringToFront it would cover the widget.
            widget.BringToFront();
            // Blocks until the window is closed. Only then are the widget and the screen torn
            // down.
            Application.Run(window);
            widget.Deactivate();
            widget.Uninstall();
            screen.Deactivate();
            screen.Uninstall();
        }
    }
}
