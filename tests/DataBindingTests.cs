/*
 * Tests binding control properties to controller data. Each test seeds the virtual controller with
 * RAPID data or signals, binds controls of a BoundScreen, calls Load, and then checks two things:
 * what the controls show, and what Read or Signal reports back from the controller. Assertions
 * therefore compare controller state and not only control state. ArrayProbe checks the shapes
 * handed to array-typed properties. MissingList records how the finalizer of a binding source
 * whose constructor threw ends up running Dispose. InstallFailsForAMissingSignal shows that a bad
 * binding surfaces from Load, not from DataBindings.Add.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.ScreenMaker.Base;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
using Xunit;
using ListBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ListBox;
using RapidString = DRAVEVIO.Robotics.Controllers.RapidDomain.String;

namespace Tests
{
    /// <summary>A screen whose controls the test binds before it is loaded, as InitializeComponent does.</summary>
    public class BoundScreen : VariablesScreen
    {
        /// <summary>
        /// The fields are internal so tests can bind and read them directly. trigger1 to trigger3
        /// and index1 are left out of Controls below, yet
        /// AnObjectPropertyGetsTheRapidValueOfTheDataType still expects the triggers to hold values
        /// after Load.
        /// </summary>
        internal TextBox text1 = new TextBox();
        internal CheckBox check1 = new CheckBox();
        internal CheckBox check2 = new CheckBox();
        internal ActionTrigger trigger1 = new ActionTrigger();
        internal ActionTrigger trigger2 = new ActionTrigger();
        internal ActionTrigger trigger3 = new ActionTrigger();
        internal ListBox list1 = new ListBox();
        internal ArrayProbe arrays1 = new ArrayProbe();
        /// <summary>
        /// Starts at 2, so text1 bound to nums [1,2,3,4,5] first shows "2", the second element.
        /// Setting Value to 4 later moves the display to "4", so these indexes count from one.
        /// </summary>
        internal Index index1 = new Index(2);

        public BoundScreen()
        {
            Controls.AddRange(new Control[] { text1, check1, check2, list1, arrays1 });
        }
    }

    /// <summary>A control with properties of array type.</summary>
    public class ArrayProbe : Control
    {
        /// <summary>
        /// Bound to num{3} and expected to receive { 1, 2, 3 }.
        /// </summary>
        public double[] Row { get; set; }
        /// <summary>
        /// Bound to num{2,2} and expected to receive a rectangular array with the same row order.
        /// </summary>
        public double[,] Grid { get; set; }
        /// <summary>
        /// Bound to string{2,2}; a jagged property receives one inner array per row, here { "a","b"
        /// } and { "c","d" }.
        /// </summary>
        public string[][] Jagged { get; set; }
    }

    /// <summary>A list on an array that the controller does not have; records how its finalizer ends.</summary>
    public class MissingList : ArrayBindingSource
    {
        /// <summary>
        /// Static and never cleared, so it collects entries across every construction attempt in
        /// the process. The test reads it with Distinct for that reason.
        /// </summary>
        internal static readonly List<string> Disposals = new List<string>();

        /// <summary>
        /// No test adds "missing" to the controller, so the base constructor throws
        /// ArgumentException. The partly built object is then left for the finalizer.
        /// </summary>
        public MissingList() : base(new RapidDataObject("T_ROB1", "Module1", "missing")) { }

        /// <summary>
        /// Catches whatever base.Dispose throws so the call always returns, and logs
        /// "disposing:exception type name". For example, "False:" means a finalizer call where the
        /// base returned normally.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Stays empty unless base.Dispose throws.
            string error = "";
            try
            {
                base.Dispose(disposing);
            }
            catch (Exception e)
            {
                error = e.GetType().Name;
            }
            Disposals.Add(disposing + ":" + error);
        }
    }

    public class DataBindingTests : PendantTest
    {
        /// <summary>
        /// Opens a new Controller for each read and disposes the Signal handle once its Value is
        /// taken.
        /// </summary>
        private static double Signal(string name)
        {
            using (Signal signal = new Controller().IOSystem.GetSignal(name))
            {
                return signal.Value;
            }
        }

        [Fact]
        public void AStringShowsWithoutQuotesAndTypedTextGoesToTheController()
        {
            // The stored value carries RAPID quotes.
            VirtualController.AddData("T_ROB1", "Module1", "text1", "string", "\"Hello\"");
            BoundScreen screen = new BoundScreen();
            screen.text1.DataBindings.Add(new Binding("Text", Rapid("text1"), "Value", true));
            Load(screen);

            // Read before the write below, so it captures the value delivered by Load. The test
            // expects "Hello" without the quotes.
            string shown = screen.text1.Text;
            // Typing after Load writes through; the controller then holds "\"World\"", with the
            // quotes added back.
            screen.text1.Text = "World";

            Assert.Equal("Hello", shown);
            Assert.Equal("\"World\"", Read("text1"));
        }

        [Fact]
        public void ABoolPropertyIsTrueForTrueAndForOne()
        {
            VirtualController.AddData("T_ROB1", "Module1", "flag1", "bool", "TRUE");
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "1");
            BoundScreen screen = new BoundScreen();
            screen.check1.DataBindings.Add(new Binding("Checked", Rapid("flag1"), "Value", true));
            // check2 is bound to a num holding 1 and is still expected to be Checked.
            screen.check2.DataBindings.Add(new Binding("Checked", Rapid("reg1"), "Value", true));
            Load(screen);

            Assert.True(screen.check1.Checked);
            Assert.True(screen.check2.Checked);
        }

        [Fact]
        public void AnObjectPropertyGetsTheRapidValueOfTheDataType()
        {
            VirtualController.AddData("T_ROB1", "Module1", "text1", "string", "\"Hello\"");
            VirtualController.AddData("T_ROB1", "Module1", "p10", "robtarget", "[[500,0,600],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]");
            VirtualController.AddData("T_ROB1", "Module1", "j10", "jointtarget", "[[0,0,0,0,30,0],[9E9,9E9,9E9,9E9,9E9,9E9]]");
            BoundScreen screen = new BoundScreen();
            // The last Binding argument enables formatting. The object-typed Value property is
            // expected to receive RAPID type objects, not strings.
            screen.trigger1.DataBindings.Add(new Binding("Value", Rapid("text1"), "Value", true));
            screen.trigger2.DataBindings.Add(new Binding("Value", Rapid("p10"), "Value", true));
            screen.trigger3.DataBindings.Add(new Binding("Value", Rapid("j10"), "Value", true));
            Load(screen);

            Assert.Equal("\"Hello\"", Assert.IsType<RapidString>(screen.trigger1.Value).ToString());
            // The RobTarget's ToString must match the controller's own text exactly, so the value
            // round-trips unchanged.
            Assert.Equal(Read("p10"), Assert.IsType<RobTarget>(screen.trigger2.Value).ToString());
            Assert.Equal(Read("j10"), Assert.IsType<JointTarget>(screen.trigger3.Value).ToString());
        }

        [Fact]
        public void AConstantIsBoundOneWay()
        {
            // Declared as a constant, so its binding is expected to come out with
            // DataSourceUpdateMode.Never. Typing "5" then leaves the stored 100 untouched.
            VirtualController.AddData("T_ROB1", "Module1", "max1", "num", "100", SymbolTypes.Constant);
            BoundScreen screen = new BoundScreen();
            screen.text1.DataBindings.Add(new Binding("Text", Rapid("max1"), "Value", true));
            Load(screen);

            screen.text1.Text = "5";

            Assert.Equal(DataSourceUpdateMode.Never, screen.text1.DataBindings[0].DataSourceUpdateMode);
            Assert.Equal("100", Read("max1"));
        }

        [Fact]
        public void AnOutputSignalIsWrittenAndAnInputIsNot()
        {
            VirtualController.AddSignal("do1", SignalType.DigitalOutput);
            VirtualController.AddSignal("di1", SignalType.DigitalInput);
            BoundScreen screen = new BoundScreen();
            screen.text1.DataBindings.Add(new Binding("Text", new SingleBindingSource(new SignalObject("do1")), "Value", true));
            // list1 is used only as a second control with a Text property, here tied to an input
            // signal.
            screen.list1.DataBindings.Add(new Binding("Text", new SingleBindingSource(new SignalObject("di1")), "Value", true));
            Load(screen);

            screen.text1.Text = "1";
            screen.list1.Text = "1";

            Assert.Equal(1, Signal("do1"));
            // The input stays at 0 although "1" was typed, while the output do1 reads 1.
            Assert.Equal(0, Signal("di1"));
        }

        [Fact]
        public void InstallFailsForAMissingSignal()
        {
            BoundScreen screen = new BoundScreen();
            screen.text1.DataBindings.Add(new Binding("Text", new SingleBindingSource(new SignalObject("do9")), "Value", true));

            // No signal do9 was added. The failure comes from Load, with the signal name in the
            // message.
            ArgumentException e = Assert.Throws<ArgumentException>(() => Load(screen));

            Assert.Equal("Signal 'do9' was not found in the system", e.Message);
        }

        [Fact]
        public void AnArrayElementIsReadWrittenAndFollowsItsIndex()
        {
            VirtualController.AddData("T_ROB1", "Module1", "nums", "num{5}", "[1,2,3,4,5]");
            VirtualController.AddData("T_ROB1", "Module1", "grid", "num{2,3}", "[[1,2,3],[4,5,6]]");
            BoundScreen screen = new BoundScreen();
            // One Index per array dimension. nums follows index1, and grid uses the fixed pair
            // (2,3), so row 2, column 3 of [[1,2,3],[4,5,6]] gives "6".
            screen.text1.DataBindings.Add(new Binding("Text", new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "nums"), new[] { screen.index1 }), "Value", true));
            screen.list1.DataBindings.Add(new Binding("Text", new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "grid"), new[] { new Index(2), new Index(3) }), "Value", true));
            Load(screen);

            string shown = screen.text1.Text;
            // Writes into element 2, so nums becomes [1,20,3,4,5]. Moving index1 to 4 then makes
            // text1 show "4".
            screen.text1.Text = "20";
            screen.index1.Value = 4;

            Assert.Equal("2", shown);
            Assert.Equal("[1,20,3,4,5]", Read("nums"));
            Assert.Equal("4", screen.text1.Text);
            Assert.Equal("6", screen.list1.Text);
        }

        /// <summary>
        /// The single Index gives how many array items the list shows. DisplayMember "Value" makes
        /// each item's text its element value.
        /// </summary>
        private BoundScreen ListScreen(string name, int numberOfValues)
        {
            BoundScreen screen = new BoundScreen();
            screen.list1.DisplayMember = "Value";
            screen.list1.DataSource = new ArrayBindingSource(new RapidDataObject("T_ROB1", "Module1", name), new[] { new Index(numberOfValues) });
            return Load(screen);
        }

        /// <summary>
        /// GetItemText applies DisplayMember, so each entry is the element value as text.
        /// </summary>
        private static string[] Items(ListBox list)
        {
            return Enumerable.Range(0, list.Items.Count).Select(i => list.GetItemText(list.Items[i])).ToArray();
        }

        [Fact]
        public void AListShowsTheArrayItemsUpToTheNumberOfValues()
        {
            VirtualController.AddData("T_ROB1", "Module1", "nums", "num{5}", "[1,2,3,4,5]");

            // A count of 3 limits nums to "1","2","3", while -1 shows all five elements.
            BoundScreen limited = ListScreen("nums", 3);
            BoundScreen all = ListScreen("nums", -1);

            Assert.Equal(new[] { "1", "2", "3" }, Items(limited.list1));
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Items(all.list1));
        }

        [Fact]
        public void AListReloadsWhenTheArrayChangesWhileResumedAndWhenResumed()
        {
            VirtualController.AddData("T_ROB1", "Module1", "nums", "num{3}", "[1,2,3]");
            BoundScreen screen = ListScreen("nums", -1);

            // Written while the screen is active, so the list is expected to reload to 7, 8, 9
            // right away.
            Write("nums", "[7,8,9]");
            string[] resumed = Items(screen.list1);
            screen.Deactivate();
            // Written while deactivated: the list keeps 7, 8, 9 until Activate reloads it to 4, 5,
            // 6.
            Write("nums", "[4,5,6]");
            string[] suspended = Items(screen.list1);
            screen.Activate();

            Assert.Equal(new[] { "7", "8", "9" }, resumed);
            Assert.Equal(new[] { "7", "8", "9" }, suspended);
            Assert.Equal(new[] { "4", "5", "6" }, Items(screen.list1));
        }

        [Fact]
        public void AListOnAMissingArrayIsRefusedAndItsFinalizerKeepsAway()
        {
            // Finalization timing is not fixed, so this tries up to ten rounds and stops as soon
            // as some Dispose has been logged. Each round makes another constructor throw, then
            // forces a collection and waits for finalizers.
            for (int i = 0; i < 10 && MissingList.Disposals.Count == 0; i++)
            {
                Assert.Throws<ArgumentException>(() => new MissingList());
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // Every logged call must have disposing false, meaning it came from the finalizer, and
            // must have returned without an exception.
            Assert.Equal(new[] { "False:" }, MissingList.Disposals.Distinct());
        }

        [Fact]
        public void ArrayPropertiesReceiveTheWholeArray()
        {
            VirtualController.AddData("T_ROB1", "Module1", "nums", "num{3}", "[1,2,3]");
            VirtualController.AddData("T_ROB1", "Module1", "grid", "num{2,2}", "[[1,2],[3,4]]");
            VirtualController.AddData("T_ROB1", "Module1", "names", "string{2,2}", "[[\"a\",\"b\"],[\"c\",\"d\"]]");
            BoundScreen screen = new BoundScreen();
            // An ArrayBindingSource without indexes hands the whole array to the property.
            screen.arrays1.DataBindings.Add(new Binding("Row", new ArrayBindingSource(new RapidDataObject("T_ROB1", "Module1", "nums")), "Value", true));
            screen.arrays1.DataBindings.Add(new Binding("Grid", new ArrayBindingSource(new RapidDataObject("T_ROB1", "Module1", "grid")), "Value", true));
            screen.arrays1.DataBindings.Add(new Binding("Jagged", new ArrayBindingSource(new RapidDataObject("T_ROB1", "Module1", "names")), "Value", true));
            Load(screen);

            Assert.Equal(new double[] { 1, 2, 3 }, screen.arrays1.Row);
            Assert.Equal(new double[,] { { 1, 2 }, { 3, 4 } }, screen.arrays1.Grid);
            Assert.Equal(new[] { new[] { "a", "b" }, new[] { "c", "d" } }, screen.arrays1.Jagged);
        }

        [Fact]
        public void ARankThreeArrayIsRefused()
        {
            VirtualController.AddData("T_ROB1", "Module1", "cube", "num{2,2,2}", "[[[1,2],[3,4]],[[5,6],[7,8]]]");

            // The constructor refuses the num{2,2,2} array by itself, with no screen or Load
            // involved.
            ArgumentOutOfRangeException e = Assert.Throws<ArgumentOutOfRangeException>(() => new ArrayBindingSource(new RapidDataObject("T_ROB1", "Module1", "cube")));

            Assert.Contains("The array cube must be a one or two dimension array", e.Message);
        }
    }
}
