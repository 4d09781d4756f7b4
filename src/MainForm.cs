using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ePuapExtractor
{
    public class MainForm : Form
    {
        private StringBuilder logi = new StringBuilder();
        public ToolStripStatusLabel toolStripStatusLabel1 = new ToolStripStatusLabel();

        public MainForm()
        {
            this.Text = "ePuapExtractor";
            this.Size = new Size(800, 400);

            StatusStrip statusStrip1 = new StatusStrip();
            statusStrip1.Items.Add(this.toolStripStatusLabel1);
            this.Controls.Add(statusStrip1);
        }

        public StringBuilder Logi { get => logi; }
    }
}
