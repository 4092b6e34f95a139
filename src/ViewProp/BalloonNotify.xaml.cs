using System.Windows.Controls;

namespace ViewProp
{
    /// <summary>
    /// The balloon shown by the tray icon for an X-ray flare event.
    /// </summary>
    public partial class BalloonNotify : UserControl
    {
        public string HeaderText { get { return HeaderBlock.Text; } set { HeaderBlock.Text = value; } }
        public string Line1Text { get { return Line1Block.Text; } set { Line1Block.Text = value; } }
        public string Line2Text { get { return Line2Block.Text; } set { Line2Block.Text = value; } }

        public BalloonNotify()
        {
            InitializeComponent();
        }
    }
}
