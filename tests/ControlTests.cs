/*
 * These are xUnit tests of the screen controls, run against VirtualController. Each test declares
 * the RAPID data or signals it needs and builds a ControlScreen. It then binds and configures the
 * control under test and loads the screen through the PendantTest helper Load. The test drives the
 * control with clicks, writes to controller data, mode or execution-status changes, and answers to
 * GTPUMessageBox prompts. Results are checked by reading data back with Read, by counting or
 * listing raised events, and by comparing sampled image pixels with named resources.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.IOSystemDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.ScreenMaker.Base;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Holds one of each control. Only the five visual controls go into Controls. The ActionTrigger
    /// and ConditionalTrigger are kept only as fields, and tests reach them through those fields.
    /// </summary>
    public class ControlScreen : VariablesScreen
    {
        internal VariantButton variant1 = new VariantButton();
        internal ModPosButton modPos1 = new ModPosButton();
        internal DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox combo1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox();
        internal ControllerModeStatus mode1 = new ControllerModeStatus();
        internal RapidExecutionStatus execution1 = new RapidExecutionStatus();
        internal ActionTrigger action1 = new ActionTrigger();
        internal ConditionalTrigger condition1 = new ConditionalTrigger();

        public ControlScreen()
        {
            Controls.AddRange(new Control[] { variant1, modPos1, combo1, mode1, execution1 });
        }
    }

    public class ControlTests : PendantTest
    {
        /// <summary>
        /// Position and Joints are the values ROB_1 is declared with, so they are what a ModPos is
        /// expected to write. Zero is p10's starting robtarget: reading p10 back as Zero shows
        /// nothing was written.
        /// </summary>
        private const string Position = "[[500,0,600],[1,0,0,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]]";
        private const string Joints = "[[0,0,0,0,30,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]]";
        private const string Zero = "[[0,0,0],[1,0,0,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]]";

        /// <summary>Every screen here has a ModPosButton, which needs a TCP robot.</summary>
        public ControlTests()
        {
            VirtualController.AddMechanicalUnit("ROB_1", MechanicalUnitType.TcpRobot, Position, Joints);
        }

        #region VariantButton

        /// <summary>
        /// Trace: 10 + 2.5 = 12.5. After switching to Decrement, two clicks give 10 and then 7.5.
        /// The event list shows that BeforeChange sees the old value and AfterChange sees the new
        /// one on each click.
        /// </summary>
        [Fact]
        public void VariantButtonsStepTheBoundNum()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "10");
            ControlScreen screen = new ControlScreen();
            screen.variant1.StepRate = 2.5;
            screen.variant1.DataBindings.Add(new Binding("Value", Rapid("reg1"), "Value", true));
            List<string> events = new List<string>();
            screen.variant1.BeforeChange += (sender, e) => events.Add("Before " + Read("reg1"));
            screen.variant1.AfterChange += (sender, e) => events.Add("After " + Read("reg1"));
            Load(screen);

            screen.variant1.PerformClick();
            screen.variant1.Behaviour = VariantButton.ControlBehaviour.Decrement;
            screen.variant1.PerformClick();
            screen.variant1.PerformClick();

            Assert.Equal("7.5", Read("reg1"));
            Assert.Equal(new[] { "Before 10", "After 12.5", "Before 12.5", "After 10", "Before 10", "After 7.5" }, events);
        }

        /// <summary>
        /// StepRate is set to 1 locally but also bound to a step of 3, from RAPID step1 or the
        /// application variable step. The expected 13 = 10 + 3 shows that the bound step wins in
        /// all four mixes of RAPID and application-variable sources.
        /// </summary>
        [Theory]
        [InlineData(true, true)]
        [InlineData(true, false)]
        [InlineData(false, true)]
        [InlineData(false, false)]
        public void ABoundStepRateIsUsed(bool valueIsRapid, bool stepIsRapid)
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "10");
            VirtualController.AddData("T_ROB1", "Module1", "step1", "num", "3");
            ControlScreen screen = new ControlScreen();
            ApplicationVariable value = new ApplicationVariable("value", 10, typeof(double));
            screen.Variables.Add("value", value);
            screen.Variables.Add("step", new ApplicationVariable("step", 3, typeof(double)));
            screen.variant1.StepRate = 1;
            screen.variant1.DataBindings.Add(new Binding("Value", valueIsRapid ? (object)Rapid("reg1") : new ApplicationVariableBindingSource("value"), "Value", true));
            screen.variant1.DataBindings.Add(new Binding("StepRate", stepIsRapid ? (object)Rapid("step1") : new ApplicationVariableBindingSource("step"), "Value", true));
            Load(screen);

            screen.variant1.PerformClick();

            Assert.Equal("13", valueIsRapid ? Read("reg1") : value.Value.ToString());
        }

        /// <summary>
        /// text1 is a RAPID string. ControlUpdateMode.Never is the WinForms setting that keeps the
        /// data source from updating the control's Value. The test expects the click to leave the
        /// text unchanged and to open no GTPUMessageBox.
        /// </summary>
        [Fact]
        public void AValueThatIsNoNumberIsNotStepped()
        {
            VirtualController.AddData("T_ROB1", "Module1", "text1", "string", "\"ten\"");
            ControlScreen screen = new ControlScreen();
            screen.variant1.StepRate = 2.5;
            screen.variant1.DataBindings.Add(new Binding("Value", Rapid("text1"), "Value", true) { ControlUpdateMode = ControlUpdateMode.Never });
            Load(screen);

            screen.variant1.PerformClick();

            Assert.Equal("\"ten\"", Read("text1"));
            Assert.Empty(GTPUMessageBox.Open);
        }

        #endregion

        #region ModPosButton

        /// <summary>The robot's tool and work object, and targets.</summary>
        private static void DeclareRobot()
        {
            // tool1 and wobj1 are declared Persistent. p10 starts at Zero, and j10 starts with all
            // joints at 0. reg1 is a num, used for the wrong-type case.
            VirtualController.AddData("T_ROB1", "Module1", "tool1", "tooldata", "[TRUE,[[0,0,100],[1,0,0,0]],[1,[0,0,1],[1,0,0,0],0,0,0]]", SymbolTypes.Persistent);
            VirtualController.AddData("T_ROB1", "Module1", "wobj1", "wobjdata", "[FALSE,TRUE,\"\",[[0,0,0],[1,0,0,0]],[[0,0,0],[1,0,0,0]]]", SymbolTypes.Persistent);
            VirtualController.AddData("T_ROB1", "Module1", "p10", "robtarget", Zero);
            VirtualController.AddData("T_ROB1", "Module1", "j10", "jointtarget", "[[0,0,0,0,0,0],[9E9,9E9,9E9,9E9,9E9,9E9]]");
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "0");
        }

        /// <summary>
        /// Returns the screen without loading it, so callers can change Target or MechanicalUnit
        /// first. The tool parameter lets one test name tool9, which is never declared.
        /// </summary>
        private ControlScreen ModPosScreen(object target, string tool = "tool1")
        {
            ControlScreen screen = new ControlScreen();
            screen.modPos1.Target = target;
            screen.modPos1.ToolData = new RapidDataObject("T_ROB1", "Module1", tool);
            screen.modPos1.WorkObject = new RapidDataObject("T_ROB1", "Module1", "wobj1");
            return screen;
        }

        /// <summary>
        /// The active tool and work object are read after the first click but before it is
        /// answered; expecting tool1 and wobj1 shows the click sets them before prompting.
        /// Answering No leaves p10 at Zero. Over both clicks the list holds only one Before and one
        /// After, so the No answer raised neither event.
        /// </summary>
        [Fact]
        public void ModPosWritesTheRobotPositionIntoTheTargetOnYes()
        {
            DeclareRobot();
            ControlScreen screen = Load(ModPosScreen(new RapidDataObject("T_ROB1", "Module1", "p10")));
            List<string> events = new List<string>();
            screen.modPos1.BeforeModPos += (sender, e) => events.Add("Before " + Read("p10"));
            screen.modPos1.AfterModPos += (sender, e) => events.Add("After " + Read("p10"));

            screen.modPos1.PerformClick();
            MechanicalUnit unit = new Controller().MotionSystem.GetMechanicalUnits()[0];
            string[] active = { unit.Tool, unit.WorkObjectName };
            Message().Answer(DialogResult.No);
            string afterNo = Read("p10");
            screen.modPos1.PerformClick();
            Message().Answer(DialogResult.Yes);

            Assert.Equal(new[] { "tool1", "wobj1" }, active);
            Assert.Equal(Zero, afterNo);
            Assert.Equal(new[] { "Before " + Zero, "After " + Position }, events);
        }

        /// <summary>
        /// Target is the ComboBox itself. SelectedIndex 1 picks j10 from its data source, so the
        /// joint values go into j10 and p10 stays at Zero.
        /// </summary>
        [Fact]
        public void ModPosWritesTheJointsIntoAJointTargetSelectedInAComboBox()
        {
            DeclareRobot();
            ControlScreen screen = ModPosScreen(null);
            screen.modPos1.Target = screen.combo1;
            screen.combo1.DataSource = new List<RapidDataObject> { new RapidDataObject("T_ROB1", "Module1", "p10"), new RapidDataObject("T_ROB1", "Module1", "j10") };
            Load(screen);
            screen.combo1.SelectedIndex = 1;

            screen.modPos1.PerformClick();
            Message().Answer(DialogResult.Yes);

            Assert.Equal(Joints, Read("j10"));
            Assert.Equal(Zero, Read("p10"));
        }

        /// <summary>
        /// Even though the prompt is answered Yes, cancelling in BeforeModPos leaves p10 unwritten.
        /// </summary>
        [Fact]
        public void BeforeModPosCanCancel()
        {
            DeclareRobot();
            ControlScreen screen = Load(ModPosScreen(new RapidDataObject("T_ROB1", "Module1", "p10")));
            screen.modPos1.BeforeModPos += (sender, e) => e.Cancel = true;

            screen.modPos1.PerformClick();
            Message().Answer(DialogResult.Yes);

            Assert.Equal(Zero, Read("p10"));
        }

        /// <summary>
        /// GTPUMessageBox.Open is cleared between cases so that each case's message is read on its
        /// own. For reg1 the wrong-type message appears only after the Yes answer, so the type is
        /// checked after the prompt. reg1 staying "0" shows that nothing was written.
        /// </summary>
        [Fact]
        public void ModPosReportsAMissingTargetAWrongTypeAndAnUnknownTool()
        {
            DeclareRobot();
            ControlScreen noTarget = Load(ModPosScreen(null));
            noTarget.modPos1.PerformClick();
            string missing = Message().Text;
            GTPUMessageBox.Open.Clear();
            ControlScreen num = Load(ModPosScreen(new RapidDataObject("T_ROB1", "Module1", "reg1")));
            num.modPos1.PerformClick();
            Message().Answer(DialogResult.Yes);
            string wrongType = Message().Text;
            GTPUMessageBox.Open.Clear();
            ControlScreen unknownTool = Load(ModPosScreen(new RapidDataObject("T_ROB1", "Module1", "p10"), "tool9"));
            unknownTool.modPos1.PerformClick();

            Assert.Equal("This button does not have a Target to modify", missing);
            Assert.Contains("Data 'reg1' is neither a robtarget nor jointtarget", wrongType);
            Assert.StartsWith("Unable to set 'tool9' as the active tool", Message().Text);
            Assert.Equal("0", Read("reg1"));
        }

        /// <summary>
        /// One screen names the mechanical unit ROB_9, which does not exist. The other has a plain
        /// string as Target instead of a RapidDataObject or control. ClosingMessageBoxes collects
        /// the box captions, and exactly one "Install of" caption is expected per screen.
        /// </summary>
        [Fact]
        public void InstallRefusesAnUnknownUnitAndATargetOfAnotherKind()
        {
            DeclareRobot();
            ControlScreen unknownUnit = ModPosScreen(new RapidDataObject("T_ROB1", "Module1", "p10"));
            unknownUnit.modPos1.MechanicalUnit = "ROB_9";
            ControlScreen otherKind = ModPosScreen("p10");

            List<string> reported = ClosingMessageBoxes(() => { Load(unknownUnit); Load(otherKind); });

            Assert.Equal(2, reported.FindAll(caption => caption.StartsWith("Install of")).Count);
        }

        #endregion

        #region Status pictures

        /// <summary>
        /// The image follows each mode change only while the screen is active. After Deactivate,
        /// switching to ManualReducedSpeed leaves the ManualFull picture in place.
        /// </summary>
        [Fact]
        public void ControllerModeStatusFollowsTheModeWhileActive()
        {
            ControlScreen screen = Load(new ControlScreen());
            Color manual = Pixel(screen.mode1.Image);
            VirtualController.SetOperatingMode(ControllerOperatingMode.Auto);
            Color auto = Pixel(screen.mode1.Image);
            VirtualController.SetOperatingMode(ControllerOperatingMode.ManualFullSpeed);
            Color full = Pixel(screen.mode1.Image);
            screen.Deactivate();
            VirtualController.SetOperatingMode(ControllerOperatingMode.ManualReducedSpeed);

            Assert.Equal(new[] { Resource("ControllerInManual"), Resource("ControllerInAuto"), Resource("ControllerInManualFull"), Resource("ControllerInManualFull") },
                new[] { manual, auto, full, Pixel(screen.mode1.Image) });
        }

        /// <summary>
        /// Both the custom AutoImage and the Auto mode are set before Load. Assert.Same requires
        /// that exact Bitmap instance to be shown, not a copy or a resource image.
        /// </summary>
        [Fact]
        public void ACustomModeImageIsShownInsteadOfTheBuiltInOne()
        {
            ControlScreen screen = new ControlScreen();
            Bitmap custom = new Bitmap(8, 8);
            screen.mode1.AutoImage = custom;
            VirtualController.SetOperatingMode(ControllerOperatingMode.Auto);

            Load(screen);

            Assert.Same(custom, screen.mode1.Image);
        }

        /// <summary>
        /// The custom StoppedImage is shown at load. A change to Running switches to the
        /// RapidRunning resource. After Deactivate, going back to Stopped no longer updates the
        /// picture.
        /// </summary>
        [Fact]
        public void RapidExecutionStatusFollowsTheExecutionWhileActive()
        {
            ControlScreen screen = new ControlScreen();
            Bitmap custom = new Bitmap(8, 8);
            screen.execution1.StoppedImage = custom;
            Load(screen);
            Image stopped = screen.execution1.Image;
            VirtualController.SetExecutionStatus(ExecutionStatus.Running);
            Color running = Pixel(screen.execution1.Image);
            screen.Deactivate();
            VirtualController.SetExecutionStatus(ExecutionStatus.Stopped);

            Assert.Same(custom, stopped);
            Assert.Equal(Resource("RapidRunning"), running);
            Assert.Equal(Resource("RapidRunning"), Pixel(screen.execution1.Image));
        }

        #endregion

        #region ActionTrigger

        /// <summary>
        /// Trace: Load fires once (installed = 1). Writing 2 fires once, and writing 2 again does
        /// not (changed = 2). Nothing fires while the trigger is disabled or between BeginInit and
        /// EndInit. Value still ends as "4", so the value is taken even when the trigger is held
        /// back.
        /// </summary>
        [Fact]
        public void ActionTriggerFiresOnceForEachChangeOfItsData()
        {
            VirtualController.AddData("T_ROB1", "Module1", "reg1", "num", "1");
            ControlScreen screen = new ControlScreen();
            screen.action1.DataBindings.Add(new Binding("Value", Rapid("reg1"), "Value", true));
            int triggers = 0;
            screen.action1.Trigger += (sender, e) => triggers++;
            Load(screen);
            int installed = triggers;

            Write("reg1", "2");
            Write("reg1", "2");
            int changed = triggers;
            screen.action1.Enabled = false;
            Write("reg1", "3");
            screen.action1.Enabled = true;
            screen.action1.BeginInit();
            Write("reg1", "4");
            screen.action1.EndInit();

            Assert.Equal(new[] { 1, 2, 2 }, new[] { installed, changed, triggers });
            Assert.Equal("4", screen.action1.Value);
        }

        /// <summary>
        /// The trigger is never loaded or bound. true fires once. "true" is the same bool in other
        /// case and does not fire. "\"\"" is an empty RAPID string and is ignored, so Value stays
        /// true.
        /// </summary>
        [Fact]
        public void ActionTriggerIgnoresAnEmptyValueAndTheSameBoolInOtherCase()
        {
            ActionTrigger trigger = new ActionTrigger();
            int triggers = 0;
            trigger.Trigger += (sender, e) => triggers++;

            trigger.Value = true;
            trigger.Value = "true";
            trigger.Value = "\"\"";
            trigger.Dispose();

            Assert.Equal(1, triggers);
            Assert.Equal(true, trigger.Value);
        }

        /// <summary>
        /// Reflection reads each trigger type's private static _refCount, which already counts this
        /// trigger. Two Dispose calls must lower it by exactly one.
        /// </summary>
        [Fact]
        public void ATriggerDisposedTwiceLeavesTheSharedControlCountedOnce()
        {
            foreach (System.ComponentModel.Component trigger in new System.ComponentModel.Component[] { new ActionTrigger(), new ConditionalTrigger() })
            {
                System.Reflection.FieldInfo count = trigger.GetType().GetField("_refCount", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
                int live = (int)count.GetValue(null);

                trigger.Dispose();
                trigger.Dispose();

                Assert.Equal(live - 1, (int)count.GetValue(null));
            }
        }

        #endregion

        #region ConditionalTrigger

        /// <summary>
        /// The RAPID type is picked from the literal: more than one character starting with a
        /// letter gives bool ("TRUE", "FALSE"), anything else gives num ("2", "10", "1.5"). result
        /// starts at FALSE. Value is bound to result unless a valueSource is given.
        /// </summary>
        private ControlScreen ConditionScreen(ConditionalTrigger.Conditions condition, string lhs, string rhs, object valueSource = null)
        {
            VirtualController.AddData("T_ROB1", "Module1", "lhs", lhs.Length > 1 && char.IsLetter(lhs[0]) ? "bool" : "num", lhs);
            VirtualController.AddData("T_ROB1", "Module1", "rhs", rhs.Length > 1 && char.IsLetter(rhs[0]) ? "bool" : "num", rhs);
            VirtualController.AddData("T_ROB1", "Module1", "result", "bool", "FALSE");
            ControlScreen screen = new ControlScreen();
            screen.condition1.Condition = condition;
            screen.condition1.DataBindings.Add(new Binding("LHS", Rapid("lhs"), "Value", true));
            screen.condition1.DataBindings.Add(new Binding("RHS", Rapid("rhs"), "Value", true));
            screen.condition1.DataBindings.Add(new Binding("Value", valueSource ?? Rapid("result"), "Value", true));
            return screen;
        }

        /// <summary>
        /// Each row is false at load, true after trueLhs and false again after falseLhs. For
        /// example GREATER gives 2 &gt; 3 false, 10 &gt; 3 true, 3 &gt; 3 false. The handler is
        /// attached after Load, so only later evaluations are counted. The count staying at 1 after
        /// the false write shows that only a true result fires.
        /// </summary>
        [Theory]
        [InlineData(ConditionalTrigger.Conditions.AND, "FALSE", "TRUE", "TRUE", "FALSE")]
        [InlineData(ConditionalTrigger.Conditions.OR, "FALSE", "FALSE", "TRUE", "FALSE")]
        [InlineData(ConditionalTrigger.Conditions.XOR, "TRUE", "TRUE", "FALSE", "TRUE")]
        [InlineData(ConditionalTrigger.Conditions.EQUAL, "2", "3", "3", "2")]
        [InlineData(ConditionalTrigger.Conditions.NOTEQUAL, "3", "3", "2", "3")]
        [InlineData(ConditionalTrigger.Conditions.GREATER, "2", "3", "10", "3")]
        [InlineData(ConditionalTrigger.Conditions.LESSER, "3", "2", "1.5", "2")]
        public void EachConditionWritesItsResultAndTriggersWhenTrue(ConditionalTrigger.Conditions condition, string lhs, string rhs, string trueLhs, string falseLhs)
        {
            ControlScreen screen = ConditionScreen(condition, lhs, rhs);
            Load(screen);
            string installed = Read("result");
            int triggers = 0;
            screen.condition1.ConditionTrigger += (sender, e) => triggers++;

            Write("lhs", trueLhs);
            string whenTrue = Read("result");
            int triggered = triggers;
            Write("lhs", falseLhs);

            Assert.Equal(new[] { "FALSE", "TRUE", "FALSE" }, new[] { installed, whenTrue, Read("result") });
            Assert.Equal(1, triggered);
            Assert.Equal(1, triggers);
        }

        /// <summary>
        /// Both screens evaluate 1 EQUAL 1 as true at load. That result is expected to reach the
        /// digital output do1 as 1 and the application variable done as true. done is added to
        /// Variables before its screen is loaded.
        /// </summary>
        [Fact]
        public void TheResultGoesToAnApplicationVariableOrADigitalOutput()
        {
            VirtualController.AddSignal("do1", SignalType.DigitalOutput);
            ControlScreen toVariable = ConditionScreen(ConditionalTrigger.Conditions.EQUAL, "1", "1", new ApplicationVariableBindingSource("done"));
            ApplicationVariable done = new ApplicationVariable("done", false, typeof(bool));
            toVariable.Variables.Add("done", done);

            Load(ConditionScreen(ConditionalTrigger.Conditions.EQUAL, "1", "1", new SingleBindingSource(new SignalObject("do1"))));
            Load(toVariable);

            Assert.Equal(1, new Controller().IOSystem.GetSignal("do1").Value);
            Assert.Equal(true, done.Value);
        }

        /// <summary>
        /// A num side cannot be used with AND, and a bool side cannot be used with GREATER. result
        /// is preset to TRUE, and re-activating under either condition must neither overwrite it
        /// with FALSE nor fire.
        /// </summary>
        [Fact]
        public void ASideOfTheWrongKindIsNotEvaluated()
        {
            ControlScreen logical = ConditionScreen(ConditionalTrigger.Conditions.AND, "TRUE", "2");
            int triggers = 0;
            logical.condition1.ConditionTrigger += (sender, e) => triggers++;
            Load(logical);
            Write("result", "TRUE");
            logical.Deactivate();
            logical.Activate();
            string and = Read("result");
            logical.condition1.Condition = ConditionalTrigger.Conditions.GREATER;
            logical.Deactivate();
            logical.Activate();

            Assert.Equal("TRUE", and);
            Assert.Equal("TRUE", Read("result"));
            Assert.Equal(0, triggers);
        }

        /// <summary>
        /// 3 GREATER 2 is true. Each Deactivate and Activate pair adds exactly one firing. Writes
        /// made while the trigger is disabled, or between BeginInit and EndInit, add none.
        /// </summary>
        [Fact]
        public void ActivateEvaluatesOnceAndADisabledOrInitializingTriggerDoesNot()
        {
            ControlScreen screen = ConditionScreen(ConditionalTrigger.Conditions.GREATER, "3", "2");
            int triggers = 0;
            screen.condition1.ConditionTrigger += (sender, e) => triggers++;
            Load(screen);
            int installed = triggers;
            screen.Deactivate();
            screen.Activate();
            int activated = triggers;
            screen.condition1.Enabled = false;
            Write("lhs", "4");
            screen.condition1.Enabled = true;
            screen.condition1.BeginInit();
            Write("lhs", "5");
            screen.condition1.EndInit();

            Assert.Equal(new[] { installed + 1, installed + 1 }, new[] { activated, triggers });
        }

        #endregion
    }
}
