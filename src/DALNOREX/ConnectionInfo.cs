/*
 * Shows a centered, topmost notice window with no control box, built from the designer-generated
 * single label.
 */
using System.Windows.Forms;

namespace DALNOREX
{
    public partial class ConnectionInfo : Form
    {
        public ConnectionInfo()
        {
            InitializeComponent();
        }
    }
}
