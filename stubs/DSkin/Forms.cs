// Stand-in for DSkin's DSkinForm: a Form that allows a transparent BackColor and keeps the shadow settings as values.
using System.Drawing;
using System.Windows.Forms;

namespace DSkin.Forms
{
    public class DSkinForm : Form
    {
        public DSkinForm()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        }

        public bool ShowShadow { get; set; }

        public Color ShadowColor { get; set; }

        public bool ShowSystemButtons { get; set; }
    }
}
