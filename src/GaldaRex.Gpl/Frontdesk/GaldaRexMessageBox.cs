/*
 * Shows a modal message box with only an OK button and returns the button the user closed it with.
 */
using System.Windows.Forms;

namespace GaldaRex.Gpl.Frontdesk
{
    public static class GaldaRexMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
        }
    }
}
