// Stand-in for the teach pendant host (a host program, not rebuilt): the view interfaces that the
// host calls, its resource texts, its controls and its message box. Only the members that the
// project calls, plus what lets the example and the tests read and answer a message box.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Taf
{
    /// <summary>The pendant's standard views.</summary>
    public enum FpStandardView { BackupRestore, Jogging, LogOff, RapidData, RapidEditor }

    /// <summary>Called by the host when it loads and unloads a view.</summary>
    public interface ITpsViewSetup
    {
        bool Install(object sender, object data);
        void Uninstall();
    }

    /// <summary>Called by the host when the user navigates to and away from a view.</summary>
    public interface ITpsViewActivation
    {
        void Activate();
        void Deactivate();
    }

    /// <summary>Handed to a view by the host: launches the pendant's standard views.</summary>
    public interface ITpsViewLaunchServices
    {
        bool LaunchView(FpStandardView view, object initData, bool asNewView, out object cookie);
    }
}

namespace DRAVEVIO.Robotics.Tps.Resources
{
    /// <summary>The pendant's texts; this host does not translate, so a key is its own text.</summary>
    public class TpsResourceManager
    {
        public string GetString(string key)
        {
            return key;
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    /// <summary>Base control of the pendant's views; its text is its type's name.</summary>
    public class TpsControl : UserControl
    {
        public override string ToString()
        {
            return GetType().FullName;
        }
    }

    /// <summary>The command bar of a view.</summary>
    public class CommandBar : Control
    {
    }

    /// <summary>The title panel of a view.</summary>
    public class TpsCtrlTitlePanel : Control
    {
    }

    /// <summary>The main menu of a view, holding its command bar.</summary>
    public class TpsMainMenu
    {
        public CommandBar CommandBar { get; } = new CommandBar();
    }

    /// <summary>A view shown over another in the same window.</summary>
    public class TpsForm : TpsControl
    {
        public event EventHandler Closed;

        public bool TitleBarVisible { get; set; } = true;

        public TpsMainMenu MainMenu { get; } = new TpsMainMenu();

        /// <summary>Shows this view over <paramref name="parent"/>, as its child.</summary>
        public void ShowMe(Control parent)
        {
            Bounds = parent.ClientRectangle;
            parent.Controls.Add(this);
            BringToFront();
        }

        /// <summary>Takes this view away and raises Closed.</summary>
        public void CloseMe()
        {
            Parent?.Controls.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Button : System.Windows.Forms.Button
    {
        public AutoScaleMode AutoScaleMode { get; set; }
    }

    public class PictureBox : System.Windows.Forms.PictureBox
    {
    }

    public class ComboBox : System.Windows.Forms.ComboBox
    {
    }

    public class ListBox : System.Windows.Forms.ListBox
    {
    }

    /// <summary>Is false: this host is never the screen designer.</summary>
    public static class WINAPIProcess
    {
        public static bool DesignMode { get { return false; } }
    }

    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxEventArgs(DialogResult result, string text) : this(result, false, null) { }

        internal MessageBoxEventArgs(DialogResult result, bool checkMark, object state)
        {
            DialogResult = result;
            CheckMark = checkMark;
            State = state;
        }

        public DialogResult DialogResult { get; }
        public bool CheckMark { get; }
        public object State { get; }
    }

    public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

    /// <summary>
    /// The pendant's message box. Show never blocks: the message stays in Open until the user (the
    /// example or a test) answers it, and the answer goes to the callback.
    /// </summary>
    public class GTPUMessageBox
    {
        /// <summary>The messages shown and not yet answered, oldest first.</summary>
        public static readonly List<GTPUMessageBox> Open = new List<GTPUMessageBox>();

        private readonly MessageBoxEventHandler _callback;

        private GTPUMessageBox(MessageBoxEventHandler callback, string text, string caption, MessageBoxButtons buttons, bool checkBox, object state)
        {
            _callback = callback;
            Text = text;
            Caption = caption;
            Buttons = buttons;
            CheckBox = checkBox;
            State = state;
        }

        public string Text { get; }
        public string Caption { get; }
        public MessageBoxButtons Buttons { get; }
        public bool CheckBox { get; }
        public object State { get; }

        public static void Show(Control parent, MessageBoxEventHandler callback, string text)
        {
            Show(parent, callback, text, string.Empty, MessageBoxIcon.None, MessageBoxButtons.OK);
        }

        public static void Show(Control parent, MessageBoxEventHandler callback, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            Open.Add(new GTPUMessageBox(callback, text, caption, buttons, false, null));
        }

        public static void Show(Control parent, MessageBoxEventHandler callback, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons, bool checkBox)
        {
            Open.Add(new GTPUMessageBox(callback, text, caption, buttons, checkBox, null));
        }

        public static void Show(Control parent, MessageBoxEventHandler callback, string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons, object state)
        {
            Open.Add(new GTPUMessageBox(callback, text, caption, buttons, false, state));
        }

        /// <summary>The user's answer, with the check box ticked or not.</summary>
        public void Answer(DialogResult result, bool checkMark = false)
        {
            Open.Remove(this);
            _callback?.Invoke(this, new MessageBoxEventArgs(result, checkMark, State));
        }
    }
}
