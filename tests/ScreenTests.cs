using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Controllers;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.DataBinding;
using DRAVEVIO.Robotics.ScreenMaker.Windows.Forms;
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

        private void InitializeComponent()
        {
            bindingSource1 = new SingleBindingSource(new RapidDataObject("T_ROB1", "Module1", "reg1"));
            button1 = new Button();
            button1.DataBindings.Add(new Binding("Text", bindingSource1, "Value", true));
            Controls.Add(button1);
        }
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
        }
    }
}
