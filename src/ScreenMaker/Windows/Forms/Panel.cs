/*
 * Subclasses the WinForms panel without adding any behavior of its own.
 */
namespace DRAVEVIO.Robotics.ScreenMaker.Windows.Forms
{
    /// <summary>
    /// Panel control.
    /// </summary>
    public class Panel : System.Windows.Forms.Panel
    {
        public Panel()
            : base()
        {
        }
    }
}
