/*
 * Edits the static Settings values through a form. loadSettings copies them into the controls and
 * saveSettings copies the controls back, so changes count only after saveSettings. The
 * integrated-login handlers disable the user and password fields while integrated security is
 * selected, and the project folder field browses for folders.
 */
using System.Windows.Controls;
using System.Windows;
using Microsoft.Win32;
using System.Data.SqlClient;

namespace nsLocal
{
    /// <summary>
    /// Interaktionslogik für ucProjectSettings.xaml
    /// </summary>
    public partial class ucProjectSettings : UserControl
    {
        public ucProjectSettings()
        {
            InitializeComponent();
            dir.pathType = ucPath.PathType.eFolder;
        }

        /// <summary>
        /// fill the UI from the Settings-class
        /// </summary>
        public void loadSettings()
        {
            srv.Text = Settings.server;
            db.Text = Settings.database;
            integrated.IsChecked = Settings.integrated;
            uid.Text = Settings.user;
            pass.Password = Settings.pass;
            dir.Text = Settings.projectDir;
            header.Text = Settings.scriptHeader;
            footer.Text = Settings.scriptFooter;
        }
        /// <summary>
        /// fill the Settings-class from the UI
        /// </summary>
        public void saveSettings()
        {
            Settings.server = srv.Text;
            Settings.database = db.Text;
            // IsChecked is nullable, and only true counts, so a null state is saved as false.
            Settings.integrated = integrated.IsChecked == true;
            Settings.user = uid.Text;
            Settings.pass = pass.Password;
            Settings.projectDir = dir.Text;
            Settings.scriptHeader = header.Text;
            Settings.scriptFooter = footer.Text;
        }
        /// <summary>
        /// The user and password fields are only disabled: their values stay and are still saved by
        /// saveSettings.
        /// </summary>
        private void EnableIntegrated(object sender, RoutedEventArgs e)
        {
            uid.IsEnabled = false;
            pass.IsEnabled = false;
        }

        private void DisableIntegrated(object sender, RoutedEventArgs e)
        {
            uid.IsEnabled = true;
            pass.IsEnabled = true;
        }
    }
}
