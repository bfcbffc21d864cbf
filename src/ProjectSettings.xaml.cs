/*
 * A project-only settings dialog that fills the embedded control from the shared static Settings
 * on open and writes back to them on OK.
 */
using System.Windows;
using System.Windows.Controls;

namespace nsLocal
{
    /// <summary>
    /// Interaction logic for ProjectSettings.xaml
    /// </summary>
    public partial class ProjectSettings : Window
    {
        
        public ProjectSettings()
        {
            InitializeComponent();
            ucSettings.loadSettings();
        }
        private void okClick(object sender, RoutedEventArgs e)
        {
            ucSettings.saveSettings();
            // A failed check stops folder creation and saving and keeps the dialog open; each step
            // has already shown its own message.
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
