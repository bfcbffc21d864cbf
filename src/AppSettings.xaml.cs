/*
 * A dialog that shows the shared static Settings in its controls when opened and writes them back
 * on OK. The window closes only when validation, folder creation and saving all succeed, so a
 * failed check leaves it open for correction.
 */
using System.Windows;
using System.Windows.Controls;

namespace nsLocal
{
    /// <summary>
    /// Interaction logic for AppSettings.xaml
    /// </summary>
    public partial class AppSettings : Window
    {
        public AppSettings()
        {
            InitializeComponent();
            loadSettings();
            // With no project folder loaded, the project tab is disabled and the application tab
            // is shown, so only the editor and diff paths can be edited.
            if (Settings.projectDir.Length == 0)
            {
                tabProject.IsEnabled = false;
                tabApp.IsSelected = true;
            }
        }

        public void loadSettings()
        {
            ucProjSettings.loadSettings();
            diffPath.Text = Settings.fileDiffPath;
            editorPath.Text = Settings.textEditorPath;
        }
        public void saveSettings()
        {
            ucProjSettings.saveSettings();
            Settings.fileDiffPath = diffPath.Text;
            Settings.textEditorPath = editorPath.Text;
        }
        private void okClick(object sender, RoutedEventArgs e)
        {
            saveSettings();
            if (Settings.validateProject() && Settings.fixDirStructure() && Settings.Save())
            {
                this.DialogResult = true;
                this.Close();
            }
        }
        private void cancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
