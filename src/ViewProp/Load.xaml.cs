using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Interop;
using Telerik.Windows.Controls;
using System.Windows.Forms;
using System.Collections.Concurrent;

namespace ViewProp
{
    /// <summary>
    /// Interaction logic for Load.xaml
    /// </summary>
    public partial class Load : Window
    {
        /// <summary>
        /// Reference to the main application window instance.
        /// </summary>
        public MainWindow MainWindow { get; set; }       // main window instance

        /// <summary>
        /// Reference to the application data.
        /// </summary>
        public static Model Model { get; set; }

        /// <summary>
        /// Attempt spot count animation at end of file load. Requires high-cpu machine.
        /// </summary>
        public static bool IsAnimate { get; set; }

        /// <summary>
        /// Constructor. Creates load window.
        /// </summary>
        /// <param name="mainWindow">Reference to the main application window instance.</param>
        public Load(MainWindow mainWindow)
        {
            // The Closing handler must exist before the window can be closed, so it is attached
            // right after the controls are built. Model is taken from the main window and shared
            // statically with every Load instance.
            InitializeComponent();
            Closing += new CancelEventHandler(Load_Closing);

            MainWindow = mainWindow;
            Model  = MainWindow.Model;

            // suppress the close button
            Closing += new CancelEventHandler(Load_Closing);
        }

        /// <summary>
        /// Prompts on close, which just hides the window.
        /// </summary>
        /// <param name="sender">Standard WPF.</param>
        /// <param name="e">Standard WPF.</param>
        private void Load_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled and the window only hidden, so this one instance and its
            // controls stay alive. A running import keeps writing to its progress bar, status text
            // and buttons.
            Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Handles the dismiss event. Hides the window.
        /// </summary>
        /// <param name="sender">Standard WPF.</param>
        /// <param name="e">Standard WPF.</param>
        private void Dismiss_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>
        /// Handles input file cancel events such as button press.
        /// </summary>
        /// <param name="sender">Standard WPF.</param>
        /// <param name="e">Standard WPF.</param>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // This only raises a flag. The reader thread is expected to notice it and stop on its
            // own, so the load keeps going until then.
            FileReader.IsCancel = true;
        }

        /// <summary>
        /// Handles file name browse event. Prompts for user to select file.
        /// </summary>
        /// <param name="sender">Standard WPF</param>
        /// <param name="e">Standard WPF</param>
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            // Progress is reset before browsing so a bar left from an earlier load isn't shown
            // next to a new file name.
            FileLoadProgress.Value = 0;

            OpenFileDialog ofd = new OpenFileDialog();
            DialogResult res = ofd.ShowDialog();

            if (res == System.Windows.Forms.DialogResult.OK)
                FileNameTextBox.Text = ofd.FileName;
        }

        /// <summary>
        /// Verifies that the File Name is correct.
        /// </summary>
        /// <param name="sender">Standard WPF</param>
        /// <param name="e">Standard WPF</param>
        private void Go_Click(object sender, RoutedEventArgs e)
        {
            FileLoadProgress.Value = 0;

            if (!string.IsNullOrEmpty(FileNameTextBox.Text))
            {
                // Anything other than the first two radio buttons is read as Cabrillo, including
                // the case where no button is checked at all.
                FileType type;
                if (TextFileRadio.IsChecked.HasValue && TextFileRadio.IsChecked.Value)
                {
                    type = FileType.JustCalls;
                }
                else if (RbnFileRadio.IsChecked.HasValue && RbnFileRadio.IsChecked.Value)
                {
                    type = FileType.RbnArchive;
                }
                else
                {
                    type = FileType.Cabrillo;
                }

                string fn = FileNameTextBox.Text;

                // The file is checked here so a missing path shows a plain message. Opening can
                // still fail in the try block below, for example on a locked file.
                if (!File.Exists(fn))
                {
                    System.Windows.MessageBox.Show("File '" + fn + "' doesn't exist.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                try
                {
                    // The stream is opened read-only and other readers are allowed. It is handed
                    // to the FileReader and is not closed here.
                    FileStream fileStream = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // These button changes happen only after the stream opened, so a failed open
                    // leaves the dialog as it was.
                    CancelButton.Visibility = System.Windows.Visibility.Visible;
                    DismissButton.ToolTip = "Click to close this window without stopping the import process.";
                    DismissButton.Content = "Dismiss";
                    // Start stays disabled in the main window while the reader runs, so a second
                    // import can't be started from there.
                    MainWindow.StartButton.IsEnabled = false;

                    MainWindow.Model.Main.ChartsGridTab.IsSelected = true;

                    // The reader gets the live controls of this window so it can report progress
                    // and restore the buttons when it ends.
                    MainWindow.FileReaderThread = new FileReader(Model, MainWindow.ConsumerWorkItemQueue, fileStream, type, 
                        ProcessFileButton, FileLoadProgress, CancelButton, StatusText, DismissButton);
                    
                    MainWindow.FileReaderThread.Start();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Error opening file '" + fn + "': " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Please select a file to load.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Animate_Checked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox c = sender as System.Windows.Controls.CheckBox;
            if (c != null)
                if (c.IsChecked == true)
                    IsAnimate = true;
        }

        private void Animate_Unchecked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox c = sender as System.Windows.Controls.CheckBox;
            if (c != null)
                if (c.IsChecked == false)
                    IsAnimate = false;
        }
    }
}
