namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms.Controls
{
  using System.ComponentModel;
  using System.Windows.Forms;

  /// <summary>
  /// ConditionTrigger.
  /// </summary>
  class ConditionalTrigger
  {
    /// <summary>
    /// Component container.
    /// </summary>
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// Initializes the component, do not modify the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
    }
  }
}
