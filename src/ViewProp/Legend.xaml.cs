/*
 * Provides a legend window that lists only enabled bands against the shared State.Root data.
 * Closing the window only hides it, so the same instance can be shown again.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;

namespace ViewProp
    {
    public partial class Legend : Window
        {
        public static Model Model { get; set; }
        public MainWindow MainWindow { get; set; }

        public Legend(MainWindow mainWindow)
            {
            InitializeComponent();

            MainWindow = mainWindow;
            // Model is static, so each new Legend replaces the value seen by every instance.
            Model = MainWindow.Model;

            Loaded += FiltersWindow_Loaded;
            Closing += Filters_Closing;
            }

        public void Refresh()
            {
            LegendList.Items.Refresh();
            }

        void Filters_Closing(object sender, CancelEventArgs e)
            {
            Hide();
            e.Cancel = true;
            }

        void FiltersWindow_Loaded(object sender, RoutedEventArgs e)
            {
            DataContext = State.Root;
            }

        /// <summary>
        /// Filter handler for a CollectionViewSource: anything that is not a Band, and any disabled
        /// Band, is left out.
        /// </summary>
        public void FilterMapColors(object sender, FilterEventArgs e)
            {
            Band band = e.Item as Band;

            if ((band == null) || !band.IsEnabled)
                e.Accepted = false;
            else
                e.Accepted = true;
            }

        private void FilterOK_Click(object sender, RoutedEventArgs e)
            {
            Hide();
            }
        }
    }
