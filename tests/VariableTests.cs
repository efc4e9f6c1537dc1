/*
 * Tests application variables in both directions between screen code and bound controls. A screen
 * registers a variable by name, and labels, text boxes and triggers bind to that name through
 * ApplicationVariableBindingSource. Loading the screen resolves those names. Other tests cover the
 * variable's own type conversion and change notification. The rest check how DataManager hands out
 * RAPID data and signals per owning control, shares one item per scope until its last owner is
 * disposed, and refuses a scope with the wrong prefix.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.ScreenMaker.Base;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>A screen whose code counts in an application variable that a label and a trigger follow.</summary>
    public class CounterScreen : VariablesScreen
    {
        /// <summary>
        /// Internal so the tests can read the label's text and attach to the trigger's event.
        /// </summary>
        internal Label label1 = new Label();
        internal ActionTrigger trigger1 = new ActionTrigger();

        public CounterScreen()
        {
            // Both bindings hold only the name "count", not the variable. That is why the variable
            // can be added below, after the bindings. The true argument turns on formatting, so
            // the int value reaches the label as text.
            label1.DataBindings.Add(new Binding("Text", new ApplicationVariableBindingSource("count"), "Value", true));
            trigger1.DataBindings.Add(new Binding("Value", new ApplicationVariableBindingSource("count"), "Value", true));
            Controls.Add(label1);
            // The counter starts at 0 and is typed int, which the cast in Next relies on.
            Variables.Add("count", new ApplicationVariable("count", 0, typeof(int)));
        }

        /// <summary>
        /// The variable is read back from ScreenServices rather than from Variables. The test calls
        /// this only after Load, so each call adds one to the value the bindings follow: from 0,
        /// two calls give 2.
        /// </summary>
        public void Next()
        {
            ApplicationVariable count = (ApplicationVariable)ScreenServices.ApplicationVariables["count"];
            count.Value = (int)count.Value + 1;
        }
    }

    public class VariableTests : PendantTest
    {
        [Fact]
        public void ALabelAndATriggerFollowAVariableThatTheScreenChanges()
        {
            CounterScreen screen = new CounterScreen();
            // Counting starts before Load, so any Trigger raised while the screen installs is
            // counted too.
            int triggers = 0;
            screen.trigger1.Trigger += (sender, e) => triggers++;
            Load(screen);
            // Recording the count after Load leaves only the changes made by Next in the
            // difference asserted below.
            int installed = triggers;

            screen.Next();
            screen.Next();

            Assert.Equal("2", screen.label1.Text);
            Assert.Equal(2, triggers - installed);
        }

        [Fact]
        public void AControlShowsAndWritesAnApplicationVariable()
        {
            BoundScreen screen = new BoundScreen();
            // The variable starts at 10, so the first assertion shows the value reached the text
            // box when it loaded.
            ApplicationVariable speed = new ApplicationVariable("speed", 10, typeof(int));
            screen.Variables.Add("speed", speed);
            screen.text1.DataBindings.Add(new Binding("Text", new ApplicationVariableBindingSource("speed"), "Value", true));
            Load(screen);

            string shown = screen.text1.Text;
            // "12" is expected to parse back into the int 12. "abc" cannot parse, and the final
            // assertion expects speed to stay at 12 rather than change or fail.
            screen.text1.Text = "12";
            screen.text1.Text = "abc";

            Assert.Equal("10", shown);
            Assert.Equal(12, speed.Value);
        }

        [Fact]
        public void InstallFailsForAnUnknownApplicationVariable()
        {
            BoundScreen screen = new BoundScreen();
            // No variable named "speed" is registered, so resolving the name while loading is
            // expected to throw KeyNotFoundException.
            screen.text1.DataBindings.Add(new Binding("Text", new ApplicationVariableBindingSource("speed"), "Value", true));

            Assert.Throws<KeyNotFoundException>(() => Load(screen));
        }

        [Fact]
        public void AnApplicationVariableConvertsToItsType()
        {
            // The constructor converts the initial value to the declared type: "5" to 5, "2.5" to
            // 2.5, and 5 to "5".
            Assert.Equal(5, new ApplicationVariable("a", "5", typeof(int)).Value);
            Assert.Equal(2.5, new ApplicationVariable("b", "2.5", typeof(double)).Value);
            Assert.Equal("5", new ApplicationVariable("c", 5, typeof(string)).Value);
            // Text for a RobTarget is parsed and printed back, with 9E9 rewritten as 9E+09 in the
            // expected string.
            Assert.Equal("[[1,2,3],[1,0,0,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]]",
                new ApplicationVariable("d", "[[1,2,3],[1,0,0,0],[0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]", typeof(RobTarget)).Value.ToString());
            // Text that does not parse as the type leaves Value null instead of throwing, both for
            // a CLR type and for Num.
            Assert.Null(new ApplicationVariable("e", "abc", typeof(int)).Value);
            Assert.Null(new ApplicationVariable("f", "abc", typeof(Num)).Value);
        }

        [Fact]
        public void PropertyChangedIsRaisedOnlyWhenTheTextChanges()
        {
            ApplicationVariable variable = new ApplicationVariable("a", 5, typeof(int));
            List<string> changes = new List<string>();
            // The handler records the value at the moment of the event, not at the end of the
            // test.
            variable.PropertyChanged += (sender, e) => changes.Add(e.PropertyName + "=" + variable.Value);

            // Changes are compared as text. "5" matches the existing 5, so no event. 6 raises one.
            // "6" matches 6, so none. That leaves the single entry "Value=6".
            variable.Value = "5";
            variable.Value = 6;
            variable.Value = "6";

            Assert.Equal(new[] { "Value=6" }, changes);
        }

        [Fact]
        public void DataManagerSharesAnItemAmongItsOwnersUntilTheLastIsDisposed()
        {
            // Adds reg1 with value 42 to task T_ROB1, module Module1 of the virtual controller.
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            Control owner1 = new Control();
            Control owner2 = new Control();

            RapidData first = DataManager.GetRapidData(owner1, "RAPID/T_ROB1/Module1/reg1");
            RapidData shared = DataManager.GetRapidData(owner2, "RAPID/T_ROB1/Module1/reg1");
            // After owner1 is disposed, owner2 still holds the item, so the same instance is
            // expected back. Once owner2 is gone too, owner3 gets a new instance.
            owner1.Dispose();
            RapidData afterFirst = DataManager.GetRapidData(owner2, "RAPID/T_ROB1/Module1/reg1");
            owner2.Dispose();
            Control owner3 = new Control();
            RapidData afterLast = DataManager.GetRapidData(owner3, "RAPID/T_ROB1/Module1/reg1");
            owner3.Dispose();

            Assert.Equal("42", first.Value.ToString());
            Assert.Same(first, shared);
            Assert.Same(first, afterFirst);
            Assert.NotSame(first, afterLast);
        }

        [Fact]
        public void DataManagerFindsDataBySignalAndShortScopes()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "42");
            VirtualController.AddSignal("do1", SignalType.DigitalOutput, 1);
            Control owner = new Control();

            // "RAPID/reg1" leaves out task and module, and "RAPID///reg1" leaves them empty. Both
            // are expected to find reg1 without them.
            string[] values =
            {
                DataManager.GetRapidData(owner, "RAPID/reg1").Value.ToString(),
                DataManager.GetRapidData(owner, "RAPID///reg1").Value.ToString(),
                DataManager.GetSignal(owner, "IOSYSTEM/SIGNALS/do1").Value.ToString(),
            };
            // Disposed only after the values are read, because the owner's lifetime governs the
            // items it obtained.
            owner.Dispose();

            Assert.Equal(new[] { "42", "42", "1" }, values);
        }

        [Fact]
        public void DataManagerRefusesAScopeWithTheWrongPrefix()
        {
            Control owner = new Control();

            // Each getter checks its own prefix. The message from GetSignal is expected to name
            // "IOSYSTEM/SIGNALS/".
            Assert.Throws<ArgumentException>(() => DataManager.GetRapidData(owner, "IOSYSTEM/SIGNALS/do1"));
            Assert.Contains("IOSYSTEM/SIGNALS/", Assert.Throws<ArgumentException>(() => DataManager.GetSignal(owner, "RAPID/reg1")).Message);
            // ConvertValue turns the int 5 into the double 5.0.
            Assert.Equal(5.0, DataManager.ConvertValue(5, typeof(double)));
        }
    }
}
