/*
 * A WPF user control with a path text box and a browse handler. In file mode the handler opens an
 * OpenFileDialog, in folder mode a Windows Forms FolderBrowserDialog, and the chosen path replaces
 * the text only when the dialog is confirmed. pathType defaults to file and is set by the hosting
 * control.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;

namespace nsLocal
{
    public partial class ucPath : UserControl
    {
        public enum PathType { eFolder, eFile };
        public string Text
        {
            get { return txtPath.Text; }
            set { txtPath.Text = value; }
        }
        public PathType pathType = PathType.eFile;
        public ucPath()
        {
            InitializeComponent();
        }
        private void selectPath(object sender, RoutedEventArgs e)
        {
            if (pathType == PathType.eFile)
            {
                var dlg = new OpenFileDialog();
                // The dialog opens in the folder of the current text with its file name
                // preselected.
                dlg.InitialDirectory = Path.GetDirectoryName(txtPath.Text);
                dlg.FileName = Path.GetFileName(txtPath.Text);
                var result = dlg.ShowDialog();
                if (result == true)
                {
                    txtPath.Text = dlg.FileName;
                }
            }
            else
            {
                var dlg = new System.Windows.Forms.FolderBrowserDialog();
                // The folder dialog starts at the current text.
                dlg.SelectedPath = txtPath.Text;
                System.Windows.Forms.DialogResult result = dlg.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    txtPath.Text = dlg.SelectedPath;
                }
            }
        }
    }
}
