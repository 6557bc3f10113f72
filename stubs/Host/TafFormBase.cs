// Stand-in for the pendant framework's drop-down form base (TafFormBase): a plain borderless WinForms form.
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics
{
    /// <summary>
    /// The borderless top-level popup that a TacFormLauncherBase drops down below the status bar.
    /// </summary>
    public class TafFormBase : Form
    {
        public TafFormBase()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            Size = new Size(640, 390);
        }

        /// <summary>Told by the launcher when the form has been shown (true) or hidden (false).</summary>
        public virtual void Notify(bool bVisible)
        {
        }
    }
}
