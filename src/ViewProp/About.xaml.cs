using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace ViewProp
{
    /// <summary>
    /// Help > About: the program name and version.
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();

            AppNameText.Text = Properties.Settings.Default.AppName;
            VersionText.Text = "Version " + Assembly.GetExecutingAssembly().GetName().Version;

            Closing += About_Closing;
        }

        /// <summary>
        /// Closing only hides the window, so the same instance can be shown again.
        /// </summary>
        void About_Closing(object sender, CancelEventArgs e)
        {
            Hide();
            e.Cancel = true;
        }

        private void AboutOK_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
