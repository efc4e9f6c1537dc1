/*
 * Tests widgets: WidgetForm and WidgetScreenForm subclasses laid out in grid cells, installed,
 * bound and activated by the screen that hosts them. Their designed bindings to RAPID data,
 * signals and application variables can be redirected by a WidgetMappings.xml file or by
 * SetupBindings. The helper classes build widgets the way the designer writes them and put them in
 * hosts such as WidgetHost or WidgetScreen, which the inherited Load installs. The WidgetTests
 * constructor seeds reg1=1, reg2=2, do1=0 and do2=1, so the text on each label tells which source
 * it follows. Further tests cover closing screens from a widget, clamped sizing, binding errors
 * and the XML form of BindingInfo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.ProductionScreen;
using DRAVEVIO.Robotics.ScreenMaker.Base;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>A widget as the designer writes one: labels bound to RAPID data, a signal and its own variable.</summary>
    public class LabelsWidget : WidgetForm
    {
        /// <summary>
        /// probe1 writes into this list, and a test expects entries such as "probe.Install" in the
        /// order the screen calls them.
        /// </summary>
        internal readonly List<string> Log = new List<string>();
        internal Label label1 = new Label();
        internal Label label2 = new Label();
        internal Label label3 = new Label();
        internal Probe probe1;

        public LabelsWidget()
        {
            probe1 = new Probe(Log, "probe");
            label1.DataBindings.Add(new Binding("Text", new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "reg1")), "Value", true));
            label2.DataBindings.Add(new Binding("Text", new SingleBindingSource(new SignalObject("do1")), "Value", true));
            label3.DataBindings.Add(new Binding("Text", new ApplicationVariableBindingSource("count"), "Value", true));
            Controls.AddRange(new Control[] { label1, label2, label3, probe1 });
        }

        protected override void OnInstall(IScreenServices services)
        {
            // The widget adds its own variable at install time, not in its constructor. label3's
            // binding to "count" is expected to find the value 3.
            services.ApplicationVariables.Add("count", new ApplicationVariable("count", 3, typeof(int)));
        }

        /// <summary>
        /// Exposes CloseMe and CloseToMain to the tests, which call them from outside the widget.
        /// </summary>
        public void Close() { CloseMe(); }
        public void CloseAll() { CloseToMain(); }
    }

    /// <summary>A widget two cells wide that lays its controls out for a screen offset of one cell.</summary>
    public class PanelWidget : WidgetForm
    {
        /// <summary>
        /// Placed at x=70 for a screen offset of 60. Once the panel is moved to -60, the label
        /// lands at 10 on the widget.
        /// </summary>
        internal Label label1 = new Label { Location = new Point(70, 10) };

        public PanelWidget()
        {
            label1.DataBindings.Add(new Binding("Text", new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "reg1")), "Value", true));
            Controls.Add(label1);
            // Two cells by one, with a 60-pixel offset. The test expects 120×60 pixels, so one
            // cell is 60 pixels. The inner panel is expected at -60 and 180 wide, which is the
            // offset plus the two cells.
            SetupScreen(new Size(2, 1), new Point(60, 0));
        }
    }

    /// <summary>A widget with a routine button and the mode picture among its controls, set up for the same offset.</summary>
    public class DesignedWidget : WidgetForm
    {
        internal RunRoutineButton run1 = new RunRoutineButton();
        internal Label label1 = new Label { Location = new Point(70, 10) };
        internal ControllerModeStatus mode1 = new ControllerModeStatus();
        internal Label label2 = new Label();

        public DesignedWidget()
        {
            // The button is set to call MyRoutine in Module1. The test adds that routine and turns
            // motors on before pressing it.
            run1.RoutineToCall = new RoutineDataObject("T_ROB1", "Module1", "MyRoutine");
            Controls.AddRange(new Control[] { run1, label1, mode1, label2 });
            SetupScreen(new Size(2, 1), new Point(60, 0));
        }
    }

    /// <summary>
    /// The new() constraint lets the field construct any widget type, so a test can load any widget
    /// inside a plain ScreenForm.
    /// </summary>
    public class WidgetHost<T> : ScreenForm where T : WidgetForm, new()
    {
        internal T widget1 = new T();

        public WidgetHost() { Controls.Add(widget1); }
    }

    /// <summary>A widget whose labels the mapping file may rebind, beside labels on the same RAPID data and on its own variable.</summary>
    public class MappedWidget : WidgetForm
    {
        internal Label label1 = new Label();
        internal Label label2 = new Label();
        internal Label label3 = new Label();
        internal Label label4 = new Label();

        public MappedWidget()
        {
            label1.DataBindings.Add(new Binding("Text", new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "reg1")), "Value", true));
            label2.DataBindings.Add(new Binding("Text", new SingleBindingSource(new SignalObject("do1")), "Value", true));
            // label3 binds the same reg1 as label1. The mapping file names only label1 and label2,
            // so label3 is expected to keep showing reg1.
            label3.DataBindings.Add(new Binding("Text", new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "reg1")), "Value", true));
            label4.DataBindings.Add(new Binding("Text", new ApplicationVariableBindingSource("count"), "Value", true));
            Controls.AddRange(new Control[] { label1, label2, label3, label4 });
        }

        protected override void OnInstall(IScreenServices services)
        {
            services.ApplicationVariables.Add("count", new ApplicationVariable("count", 3, typeof(int)));
        }
    }

    /// <summary>
    /// A NavScreen, so main.Open(typeof(WidgetScreen)) can create it with its LabelsWidget in the
    /// close-chain test.
    /// </summary>
    public class WidgetScreen : NavScreen
    {
        internal LabelsWidget widget1 = new LabelsWidget();

        public WidgetScreen() { Controls.Add(widget1); }
    }

    /// <summary>A production-screen widget with a label on RAPID data, one on a signal and one on a variable.</summary>
    public class ProductionWidget : WidgetScreenForm
    {
        internal Label label1 = new Label();
        internal Label label2 = new Label();
        internal Label label3 = new Label();

        public ProductionWidget()
        {
            label1.DataBindings.Add(new Binding("Text", new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "reg1")), "Value", true));
            label2.DataBindings.Add(new Binding("Text", new SingleBindingSource(new SignalObject("do1")), "Value", true));
            label3.DataBindings.Add(new Binding("Text", new ApplicationVariableBindingSource("count"), "Value", true));
            Controls.AddRange(new Control[] { label1, label2, label3 });
        }

        protected override void OnInstall(IScreenServices services)
        {
            services.ApplicationVariables.Add("count", new ApplicationVariable("count", 3, typeof(int)));
        }
    }

    public class WidgetTests : PendantTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this seeding runs before every test. The
        /// values differ so a label's text identifies its source.
        /// </summary>
        public WidgetTests()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "1");
            VirtualController.AddData("T_ROB1", "Module1", "reg2", "num", "2");
            VirtualController.AddSignal("do1", SignalType.DigitalOutput, 0);
            VirtualController.AddSignal("do2", SignalType.DigitalOutput, 1);
        }

        private static void SetSignal(string name, double value)
        {
            // Opens a controller only to write the signal. The using block disposes the signal
            // afterwards.
            using (Signal signal = new Controller().IOSystem.GetSignal(name))
            {
                signal.Value = value;
            }
        }

        [Fact]
        public void SetupScreenLaysTheWidgetOutInGridCells()
        {
            PanelWidget widget = new PanelWidget { Location = new Point(130, 70) };
            // SetupScreen has already moved the label onto an inner panel, so its parent is that
            // panel rather than the widget.
            Control panel = widget.label1.Parent;

            Assert.Equal(new Size(120, 60), widget.ScreenSize);
            Assert.Equal(new Size(120, 60), widget.Size);
            // The cell location comes from the pixel location divided by 60: 130/60 gives 2 and
            // 70/60 gives 1.
            Assert.Equal(new Point(2, 1), widget.WidgetLocation);
            Assert.Same(widget, panel.Parent);
            Assert.Equal(new Rectangle(-60, 0, 180, 60), panel.Bounds);
            // Label at 70 plus panel at -60 puts it at 10 in widget coordinates.
            Assert.Equal(new Point(10, 10), widget.label1.Location + (Size)panel.Location);
        }

        [Fact]
        public void TheScreenInstallsAndActivatesTheControlsOnTheWidgetsPanel()
        {
            // MyRoutine must exist and motors must be on for pressing run1 to lead to the
            // SM_ROBOT_MAY_MOVE message asserted below.
            VirtualController.AddModule("T_ROB1", "Module1", "main", "MyRoutine");
            VirtualController.SetState(ControllerState.MotorsOn);
            DesignedWidget widget = Load(new WidgetHost<DesignedWidget>()).widget1;
            Control panel = widget.label1.Parent;

            widget.run1.PerformClick();
            // Switching to Auto after loading checks that mode1 is still active on the panel and
            // updates its picture.
            VirtualController.SetOperatingMode(ControllerOperatingMode.Auto);

            Assert.Same(widget, panel.Parent);
            Assert.All(new Control[] { widget.run1, widget.mode1, widget.label2 }, control => Assert.Same(panel, control.Parent));
            Assert.Equal(new Point(10, 10), widget.label1.Location + (Size)panel.Location);
            Assert.Equal("SM_ROBOT_MAY_MOVE", Message().Text);
            Assert.Equal(Resource("ControllerInAuto"), Pixel(widget.mode1.Image));
        }

        [Fact]
        public void TheOneControlOnAWidgetsPanelIsBound()
        {
            // Even when the panel holds a single control, label1 is expected to show reg1's "1".
            Assert.Equal("1", Load(new WidgetHost<PanelWidget>()).widget1.label1.Text);
        }

        [Fact]
        public void TheScreenInstallsBindsAndActivatesItsWidget()
        {
            WidgetScreen screen = Load(new WidgetScreen());
            // Captured right after loading: reg1 is 1, do1 is 0 and the widget's variable is 3.
            string[] shown = { screen.widget1.label1.Text, screen.widget1.label2.Text, screen.widget1.label3.Text };
            Write("reg1", "5");
            // Deactivating the screen is expected to reach the probe inside the widget after its
            // Install and Activate.
            screen.Deactivate();

            Assert.Equal(new[] { "1", "0", "3" }, shown);
            Assert.Equal("5", screen.widget1.label1.Text);
            Assert.Equal(new[] { "probe.Install", "probe.Activate", "probe.Deactivate" }, screen.widget1.Log);
        }

        [Fact]
        public void TheWidgetClosesItsScreenOrTheChainToMain()
        {
            NavScreen main = Load(new NavScreen());
            main.Open(typeof(WidgetScreen));
            WidgetScreen first = (WidgetScreen)main.Controls.OfType<ScreenForm>().Single();
            // Close is expected to close only the widget's own screen, leaving main free to open
            // SecondScreen.
            first.widget1.Close();
            main.Open(typeof(SecondScreen));
            SecondScreen second = (SecondScreen)main.Controls.OfType<ScreenForm>().Single();
            second.Open(typeof(WidgetScreen));
            WidgetScreen third = (WidgetScreen)second.Controls.OfType<ScreenForm>().Single();

            // CloseAll from the third screen is expected to close it and SecondScreen, leaving
            // main with no child screens. The first screen is already disposed from its own Close.
            third.widget1.CloseAll();

            Assert.True(first.IsDisposed);
            Assert.True(second.IsDisposed);
            Assert.True(third.IsDisposed);
            Assert.Empty(main.Controls.OfType<ScreenForm>());
        }

        private static void WriteMappings(string type)
        {
            // Written to the controller's home folder. The entry matches widget1 on page main by
            // full type name and assembly "Tests", and redirects label1 to reg2 and label2 to do2.
            File.WriteAllText(Path.Combine(VirtualController.FilesFolder, VirtualController.Home, "WidgetMappings.xml"),
                "<ProjectSettings><Widgets><Widget><Name>widget1</Name><Page>main</Page><Type>" + type + "</Type><Assembly>Tests</Assembly><Bindings>" +
                "<Binding name=\"label1.Text\" type=\"RAPID\" dataName=\"T_ROB1/Module1/reg2\" />" +
                "<Binding name=\"label2.Text\" type=\"Signal\" dataName=\"do2\" />" +
                "</Bindings></Widget></Widgets></ProjectSettings>");
        }

        [Fact]
        public void TheMappingFileRebindsTheWidgetsOfItsType()
        {
            WriteMappings(typeof(MappedWidget).FullName);

            MappedWidget widget = Load(new WidgetHost<MappedWidget>()).widget1;

            // Expected: label1 shows reg2's 2 and label2 shows do2's 1. label3 keeps reg1's 1 and
            // label4 keeps the variable's 3, as neither is named in the file.
            Assert.Equal(new[] { "2", "1", "1", "3" }, new[] { widget.label1.Text, widget.label2.Text, widget.label3.Text, widget.label4.Text });
        }

        [Fact]
        public void WithoutAnEntryForItsTypeTheDesignedBindingsStay()
        {
            // The only entry names PanelWidget, so MappedWidget is expected to keep reg1 ("1") and
            // do1 ("0").
            WriteMappings(typeof(PanelWidget).FullName);

            WidgetHost<MappedWidget> screen = Load(new WidgetHost<MappedWidget>());

            Assert.Equal("1", screen.widget1.label1.Text);
            Assert.Equal("0", screen.widget1.label2.Text);
        }

        [Fact]
        public void AWidgetScreenIsSizedInClampedCells()
        {
            ProductionWidget widget = new ProductionWidget { Location = new Point(130, 70) };

            // 12 columns are clamped to 10 and 0 rows to 1, which at 60 pixels a cell gives
            // 600×60.
            widget.WidgetSize = new Size(12, 0);

            Assert.Equal(new Size(10, 1), widget.WidgetSize);
            Assert.Equal(new Size(600, 60), widget.ScreenSize);
            Assert.Equal(new Size(600, 60), widget.Size);
            Assert.Equal(new Point(2, 1), widget.WidgetLocation);
            // The inner panel takes the widget's full size here, with no offset.
            Assert.Equal(new Size(600, 60), widget.label1.Parent.Size);
            Assert.Same(widget, widget.label1.Parent.Parent);
        }

        [Fact]
        public void SetupBindingsRebindsSignalsAndRapidDataAndSkipsMalformedNames()
        {
            ProductionWidget widget = Load(new ProductionWidget());

            // "signal" in lower case and a backslash path are both expected to be accepted. The
            // entries "label1" with no property and "label1.Text.Font" with two are skipped
            // without error. The test expects label3 to keep showing its variable's 3 despite the
            // entry that names it.
            widget.SetupBindings(new List<BindingInfo>
            {
                new BindingInfo("label2.Text", "signal", "do2"),
                new BindingInfo("label1.Text", "RAPID", "T_ROB1\\Module1\\reg2"),
                new BindingInfo("label1", "RAPID", "T_ROB1/Module1/reg9"),
                new BindingInfo("label1.Text.Font", "SIGNAL", "do9"),
                new BindingInfo("label3.Text", "SIGNAL", "do2"),
            });
            SetSignal("do2", 0);
            // Writing 8 to reg1 while label1 is expected to show reg2's 7 shows label1 no longer
            // follows reg1.
            Write("reg2", "7");
            Write("reg1", "8");

            Assert.Equal("0", widget.label2.Text);
            Assert.Equal("7", widget.label1.Text);
            Assert.Equal("3", widget.label3.Text);
        }

        [Fact]
        public void SetupBindingsReportsWhatCannotBeBound()
        {
            ProductionWidget widget = Load(new ProductionWidget());
            // Each call binds one entry, typed SIGNAL for label2.Text and RAPID otherwise, and
            // expects a WidgetBindingException.
            Func<string, string, WidgetBindingException> bind = (property, dataName) => Assert.Throws<WidgetBindingException>(
                () => widget.SetupBindings(new List<BindingInfo> { new BindingInfo(property, property == "label2.Text" ? "SIGNAL" : "RAPID", dataName) }));

            // Expected codes in order: an unknown signal gives SignalNotFound, an unknown symbol
            // gives RapidDataNotFound, a path without its module gives ParseRapidData, and an
            // unknown task gives BindingGeneral. Each exception carries the data name exactly as
            // given.
            WidgetBindingException[] errors =
            {
                bind("label2.Text", "do9"),
                bind("label1.Text", "T_ROB1/Module1/reg9"),
                bind("label1.Text", "T_ROB1/reg1"),
                bind("label1.Text", "T_ROB9/Module1/reg1"),
            };

            Assert.Equal(new[] { WidgetBindingException.ErrorCodes.BindingSignalNotFound, WidgetBindingException.ErrorCodes.BindingRapidDataNotFound, WidgetBindingException.ErrorCodes.BindingParseRapidData, WidgetBindingException.ErrorCodes.BindingGeneral },
                errors.Select(e => e.ErrorCode).ToArray());
            Assert.Equal(new[] { "do9", "T_ROB1/Module1/reg9", "T_ROB1/reg1", "T_ROB9/Module1/reg1" }, errors.Select(e => e.DataName).ToArray());
        }

        [Fact]
        public void BindingInfosAreWrittenAndReadBackAsXml()
        {
            List<BindingInfo> infos = new List<BindingInfo> { new BindingInfo("label1.Text", "RAPID", "T_ROB1/Module1/reg1"), new BindingInfo("label2.Text", "SIGNAL", "") };
            XmlSerializer serializer = new XmlSerializer(typeof(List<BindingInfo>));
            StringWriter xml = new StringWriter();

            serializer.Serialize(xml, infos);
            List<BindingInfo> read = (List<BindingInfo>)serializer.Deserialize(new StringReader(xml.ToString()));

            // Serializing a BindingInfo writes PropertyName as an attribute, and the round trip
            // keeps each entry's ToString text.
            Assert.Contains("PropertyName=\"label1.Text\"", xml.ToString());
            Assert.Equal(infos.Select(info => info.ToString()), read.Select(info => info.ToString()));
            // The entry with an empty data name reads back with IsValid false.
            Assert.Equal(new[] { true, false }, read.Select(info => info.IsValid).ToArray());
        }
    }
}
