/*
 * An empty subclass of the Windows Forms Form class, with no members of its own.
 */
using System.Windows.Forms;

namespace GaldaRex.Gpl.Frontdesk
{
    public class GaldaRexForm : Form
    {
    }
}
