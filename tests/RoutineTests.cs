/*
 * Drives RunRoutineButton through its dialogs against a virtual controller that holds a launcher
 * routine, ScmCallRoutine in module ScreenMaker, and the routine to call, MyRoutine in Module1. A
 * fresh controller and RoutineScreen are built for every test. Each test clicks, answers the
 * GTPUMessageBox returned by Message, and then inspects routineNameToCall, the program pointer and
 * the execution status. After LauncherEnds, the tests expect either AfterRunRoutine or an
 * interruption message when the pointer was moved.
 */
using System.ComponentModel;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Xunit;

namespace Tests
{
    public class RoutineScreen : ScreenForm
    {
        /// <summary>
        /// RoutineToCall is set in the constructor, before the screen is loaded.
        /// </summary>
        internal RunRoutineButton run1 = new RunRoutineButton();

        public RoutineScreen()
        {
            run1.RoutineToCall = new RoutineDataObject("T_ROB1", "Module1", "MyRoutine");
            Controls.Add(run1);
        }
    }

    public class RoutineTests : PendantTest
    {
        private readonly RoutineScreen _screen;
        /// <summary>
        /// Counts AfterRunRoutine events; the tests expect 1 after a normal return and 0 after an
        /// interruption.
        /// </summary>
        private int _after;

        /// <summary>The launcher module, a module with the routine to call, manual mode, motors on.</summary>
        public RoutineTests()
        {
            // Starts as the empty RAPID string. The button is expected to write the routine name
            // here, for example "\"MyRoutine\"".
            VirtualController.AddData("T_ROB1", "ScreenMaker", "routineNameToCall", "string", "\"\"");
            VirtualController.AddModule("T_ROB1", "ScreenMaker", "ScmCallRoutine");
            VirtualController.AddModule("T_ROB1", "Module1", "main", "MyRoutine");
            VirtualController.SetProgramPointer("T_ROB1", "Module1", "main");
            VirtualController.SetState(ControllerState.MotorsOn);
            _screen = Load(new RoutineScreen());
            // Attached after Load, so only clicks made inside a test are counted.
            _screen.run1.AfterRunRoutine += (sender, e) => _after++;
        }

        private static RapidData RoutineName()
        {
            return new Controller().Rapid.GetRapidData("T_ROB1", "ScreenMaker", "routineNameToCall");
        }

        private static string Pointer()
        {
            // Takes the first task, which the tests treat as T_ROB1, the only task they set up.
            ProgramPointer pointer = new Controller().Rapid.GetTasks()[0].ProgramPointer;
            // Gives a form such as "ScreenMaker/ScmCallRoutine", so a single string comparison
            // covers both module and routine.
            return pointer.Module + "/" + pointer.Routine;
        }

        /// <summary>The launcher returns: it clears the routine's name and execution stops.</summary>
        private static void LauncherEnds()
        {
            RoutineName().Value = new String(string.Empty);
            VirtualController.EndRoutine("T_ROB1");
        }

        /// <summary>
        /// Leaves the check mark off unless asked, and answers whichever message box the click
        /// opened.
        /// </summary>
        private void ClickAndAnswer(DialogResult answer, bool checkMark = false)
        {
            _screen.run1.PerformClick();
            Message().Answer(answer, checkMark);
        }

        [Fact]
        public void TheRoutineIsCalledAfterTheQuestionAndItsEndIsReported()
        {
            _screen.run1.PerformClick();
            GTPUMessageBox question = Message();
            question.Answer(DialogResult.Yes, true);
            // Captured while the call is in progress: the routine name written, the pointer on the
            // launcher, and execution Running.
            string[] running = { RoutineName().Value.ToString(), Pointer(), new Controller().Rapid.ExecutionStatus.ToString() };
            LauncherEnds();
            int afterFirst = _after;
            // Made after the first answer set the check mark. This click is expected to open no
            // message box and to leave Running true.
            _screen.run1.PerformClick();

            Assert.Equal("SM_ROBOT_MAY_MOVE", question.Text);
            Assert.True(question.CheckBox);
            Assert.Equal(new[] { "\"MyRoutine\"", "ScreenMaker/ScmCallRoutine", "Running" }, running);
            Assert.Equal(1, afterFirst);
            Assert.Empty(GTPUMessageBox.Open);
            Assert.True(_screen.run1.Running);
        }

        [Fact]
        public void AProgramPointerMovedElsewhereReportsAnInterruption()
        {
            ClickAndAnswer(DialogResult.Yes);

            // Moving the pointer away before the launcher returns turns the end into
            // SM_PP_CHANGE_INTERRUPT. No AfterRunRoutine is raised and Running becomes false.
            VirtualController.SetProgramPointer("T_ROB1", "Module1", "main");
            LauncherEnds();

            Assert.Equal("SM_PP_CHANGE_INTERRUPT", Message().Text);
            Assert.Equal(0, _after);
            Assert.False(_screen.run1.Running);
        }

        [Fact]
        public void BeforeRunRoutineCanCancelAndUninstallCancelsARunningCall()
        {
            // Cancelling in BeforeRunRoutine keeps the routine name empty. Once the handler is
            // removed, the second click starts a real call.
            CancelEventHandler cancel = (sender, e) => e.Cancel = true;
            _screen.run1.BeforeRunRoutine += cancel;
            ClickAndAnswer(DialogResult.Yes);
            string cancelled = RoutineName().Value.ToString();
            _screen.run1.BeforeRunRoutine -= cancel;
            ClickAndAnswer(DialogResult.Yes);

            // Unloading during that call is expected to stop execution and put the pointer back at
            // Module1/main.
            Unload(_screen);

            Assert.Equal("\"\"", cancelled);
            Assert.Equal(ExecutionStatus.Stopped, new Controller().Rapid.ExecutionStatus);
            Assert.Equal("Module1/main", Pointer());
        }

        [Fact]
        public void AClickIsRefusedUnlessStoppedInManualOrAllowedInAutoWithAProgramPointer()
        {
            // Each refusal leaves its box in Open: position 0 is for execution not stopped, and
            // position 1 is for auto mode without AllowInAuto.
            VirtualController.SetExecutionStatus(ExecutionStatus.Running);
            _screen.run1.PerformClick();
            string running = GTPUMessageBox.Open[0].Text;
            VirtualController.SetExecutionStatus(ExecutionStatus.Stopped);
            VirtualController.SetOperatingMode(ControllerOperatingMode.Auto);
            _screen.run1.PerformClick();
            string auto = GTPUMessageBox.Open[1].Text;
            _screen.run1.AllowInAuto = true;
            _screen.run1.PerformClick();
            string allowed = GTPUMessageBox.Open[2].Text;
            // Clears the pointer before the question is answered. After Yes, Open[2] reads
            // SM_ENSURE_PP and the routine name stays empty.
            VirtualController.SetProgramPointer("T_ROB1", null, null);
            GTPUMessageBox.Open[2].Answer(DialogResult.Yes);

            Assert.Equal(new[] { "SM_EXECUTION_NOT_STOPPED", "SM_NOT_ALLOWED_AUTO", "SM_ROBOT_MAY_MOVE", "SM_ENSURE_PP" },
                new[] { running, auto, allowed, GTPUMessageBox.Open[2].Text });
            Assert.Equal("\"\"", RoutineName().Value.ToString());
        }

        [Fact]
        public void WithMotorsOffRetryGoesOnOnceTheMotorsAreOn()
        {
            VirtualController.SetState(ControllerState.MotorsOff);
            _screen.run1.PerformClick();
            GTPUMessageBox motors = Message();
            // Retry while the motors are still off repeats the same RetryCancel message. Only once
            // they are on does Retry go on to the question.
            motors.Answer(DialogResult.Retry);
            GTPUMessageBox again = Message();
            VirtualController.SetState(ControllerState.MotorsOn);
            again.Answer(DialogResult.Retry);

            Assert.Equal("SM_ENSURE_MOTORS_ON_ENABLING_DEVICE", motors.Text);
            Assert.Equal(MessageBoxButtons.RetryCancel, motors.Buttons);
            Assert.Equal("SM_ENSURE_MOTORS_ON_ENABLING_DEVICE", again.Text);
            Assert.Equal("SM_ROBOT_MAY_MOVE", Message().Text);
        }

        [Fact]
        public void AnotherRoutinesCallIsCancelledOnYes()
        {
            // Another routine's call is already pending. Yes to SM_ROUTINE_RUNNING_CANCEL replaces
            // it with MyRoutine and starts the call.
            RoutineName().Value = new String("Other");

            ClickAndAnswer(DialogResult.Yes);
            GTPUMessageBox cancel = Message();
            cancel.Answer(DialogResult.Yes);

            Assert.Equal("SM_ROUTINE_RUNNING_CANCEL", cancel.Text);
            Assert.Equal("\"MyRoutine\"", RoutineName().Value.ToString());
            Assert.True(_screen.run1.Running);
        }
    }
}
