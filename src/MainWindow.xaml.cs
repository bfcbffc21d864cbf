/*
 * Shows SpPair rows from one shared SpSync in a list and runs the command handlers against it.
 * Refresh rebuilds the list from compareSPs and the show-all toggle rebuilds it from the cached
 * dic, both under a lock on that dictionary and both hiding "Not Changed" rows unless bShowAll is
 * set. Download, Upload, Validate and Script act on the selected rows, while New, Open and Options
 * show a dialog and then refresh. Clicking a column header sorts the list's default collection
 * view, and WaitCursor shows a busy cursor during long work.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;
using System.Windows.Threading;

namespace nsLocal
{
  public partial class MainWindow:Window
  {
    public MainWindow()
    {
      InitializeComponent();
      // Set after InitializeComponent so it replaces any title from the markup; New and Open later
      // append the project directory.
      Title = "SchemaVersion";
    }
    /// <summary>
    /// Holds the dictionary that both list-building paths lock and read.
    /// </summary>
    SpSync spSync = new SpSync();

    #region ListView Sort
    /// <summary>
    /// Remembers the sorted header and its direction so a second click on the same header can flip
    /// the direction.
    /// </summary>
    private GridViewColumnHeader _lastHeaderClicked = null;
    private ListSortDirection _lastDirection = ListSortDirection.Ascending;

    /// <summary>
    /// Clicking Name sorts ascending, clicking it again sorts descending, and then clicking Status
    /// sorts Status ascending and clears the arrow on Name.
    /// </summary>
    void GridViewColumnHeaderClickedHandler(object sender,RoutedEventArgs e)
    {
      GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;

      if(headerClicked!=null)
      {
        // Padding is the filler header to the right of the last column, which has no column to
        // sort.
        if(headerClicked.Role!=GridViewColumnHeaderRole.Padding)
        {
          ListSortDirection direction;
          if(headerClicked!=_lastHeaderClicked)
            direction = ListSortDirection.Ascending;
          else
          {
            if(_lastDirection==ListSortDirection.Ascending)
              direction = ListSortDirection.Descending;
            else
              direction = ListSortDirection.Ascending;
          }

          // The header text serves as the sort property path, so a column sorts as expected only
          // when its header matches a property name on the items.
          string header = headerClicked.Column.Header as string;
          Sort(header,direction);

          if(direction==ListSortDirection.Ascending)
            headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowUp"] as DataTemplate;
          else
            headerClicked.Column.HeaderTemplate = Resources["HeaderTemplateArrowDown"] as DataTemplate;

          // Remove arrow from previously sorted header  
          if(_lastHeaderClicked!=null&&_lastHeaderClicked!=headerClicked)
          {
            _lastHeaderClicked.Column.HeaderTemplate = null;
          }

          _lastHeaderClicked = headerClicked;
          _lastDirection = direction;

        }
      }
    }
    private void Sort(string sortBy,ListSortDirection direction)
    {
      ICollectionView dataView = CollectionViewSource.GetDefaultView(lstResult.Items);

      // Clearing first keeps a single sort key, so the previous column no longer acts as a
      // secondary sort.
      dataView.SortDescriptions.Clear();
      SortDescription sd = new SortDescription(sortBy,direction);
      dataView.SortDescriptions.Add(sd);
      dataView.Refresh();
    }

    void lstResult_DoubleClick(object sender,RoutedEventArgs e)
    {
      // http://www.switchonthecode.com/tutorials/wpf-tutorial-using-the-listview-part-3-interactivity
      DependencyObject dep;
      // iteratively traverse the visual tree
      for(dep = (DependencyObject)e.OriginalSource;(dep!=null)&&!(dep is ListViewItem);dep = VisualTreeHelper.GetParent(dep))
      {
      }
      // Reaching null means the double-click landed outside any row, such as on a header or on
      // empty space.
      if(dep==null) return;

      SpPair spPair = ((SpPair)((ListViewItem)dep).Content);
      spSync.externalCompare(spPair);
    }

    #endregion
    /// <summary>
    /// Flipped on every call of chkShowAll_Checked rather than read from the check box, so it
    /// follows the number of toggles.
    /// </summary>
    bool bShowAll = true;
    #region Commands
    // https://visualstudiomagazine.com/articles/2014/04/01/wpf-commanding.aspx?m=1

    private void chkShowAll_Checked(object sender,RoutedEventArgs e)
    {
      bShowAll = !bShowAll;
      lstResult.Items.Clear();
      // Rebuilds from the cached dictionary rather than calling compareSPs, so toggling the filter
      // never hits the server or disk. The lock keeps the file watchers from changing it meanwhile.
      lock(spSync.dic)
      foreach(SpPair SpPair in spSync.dic.Values)
      {
        if(bShowAll||SpPair.Status!="Not Changed")
          lstResult.Items.Add(SpPair);
      }

    }

    /// <summary>
    /// Every command stays enabled, even with no selection, in which case the selection loops
    /// simply do nothing.
    /// </summary>
    private void CanExecute(object sender,CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    // File Menu
    private void cmdNew(object sender,ExecutedRoutedEventArgs e)
    {
      ProjectSettings settings = new ProjectSettings();
      bool? result = settings.ShowDialog();

      // ShowDialog returns null or false when the dialog is cancelled, so only true goes on.
      if(!result.HasValue||(result.HasValue&&!result.Value))
        return;
      this.Title = "SchemaVersion: " + Settings.projectDir;

      // The refresh handler ignores its arguments, so passing null for both is enough.
      cmdRefreash(null,null);
    }
    private void cmdOpen(object sender,ExecutedRoutedEventArgs e)
    {
      Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

      dlg.FileName = Settings.projFileName;
      dlg.DefaultExt = Settings.projFileExt;
      dlg.Filter = "SchemaVersion File (.project.scv)|.project.scv";

      bool? result = dlg.ShowDialog();

      if(!result.HasValue||(result.HasValue&&!result.Value))
        return;

      string filename = dlg.FileName;
      // Loaded before the title is set, because the title reads projectDir from Settings.
      Settings.Load(filename);
      this.Title = "SchemaVersion: " + Settings.projectDir;

      cmdRefreash(null,null);
    }
    private void cmdExit(object sender,ExecutedRoutedEventArgs e)
    {
      this.Close();
    }

    // Options Menu

    private void cmdOptions(object sender,ExecutedRoutedEventArgs e)
    {
      AppSettings appSettings = new AppSettings();
      bool? result = appSettings.ShowDialog();

      if(!result.HasValue||(result.HasValue&&!result.Value))
        return;

      cmdRefreash(null,null);
    }

    // Help Menu

    private void cmdAbout(object sender,ExecutedRoutedEventArgs e)
    {
      MessageBox.Show(Settings.productName+" "+Settings.productVersion+"\r\n"+Settings.copyright+"\r\n"+Settings.companyName,"About");
    }
    private void cmdHelp(object sender,ExecutedRoutedEventArgs e)
    {
      MessageBox.Show("Make a project with File > New, or open one with File > Open (its "+Settings.projFileName+" file).\r\n"
        +"Actions > Refresh compares the database with the project's files; the other actions work on the selected rows.",
        "Help");
    }


    private void cmdSortFile(object sender,ExecutedRoutedEventArgs e)
    {
      OpenFileDialog dlg = new OpenFileDialog();
      dlg.DefaultExt = ".sql";
      dlg.Filter = "Sql Script (*.sql)|*.sql|All Files (*.*)|*.*";

      bool? result = dlg.ShowDialog();

      if(!result.HasValue||(result.HasValue&&!result.Value))
        return;

      using(new WaitCursor())
      {
        string name = dlg.FileName;
        spSync.sortFile(name);
      }
    }
    private void cmdDownload(object sender,ExecutedRoutedEventArgs e)
    {
      using(new WaitCursor())
      {
        // Rows are handled one at a time on the UI thread, with the wait cursor shown for the
        // whole loop.
        foreach(SpPair spPair in lstResult.SelectedItems)
        {
          spSync.poolServer2File(spPair);
        }
      }
    }
    private void cmdValidate(object sender,ExecutedRoutedEventArgs e)
    {
      using(new WaitCursor())
      {
        foreach(SpPair spPair in lstResult.SelectedItems)
        {
          spSync.validateOnServer(spPair);
        }
      }
    }
    private void cmdUpload(object sender,ExecutedRoutedEventArgs e)
    {
      using(new WaitCursor())
      {
        foreach(SpPair spPair in lstResult.SelectedItems)
        {
          spSync.pushFile2Server(spPair);
        }
      }
    }
    private void cmdScript(object sender,ExecutedRoutedEventArgs e)
    {
      string script;
      using(new WaitCursor())
      {
        // With two rows selected the script reads: header, GO, first row's script, second row's
        // script, footer, GO; with none selected it holds only the header and footer.
        script = Settings.scriptHeader + "\r\nGO\r\n";
        foreach(SpPair spPair in lstResult.SelectedItems)
        {
          script += spSync.getDropCreateScript(spPair);
        }
        script += Settings.scriptFooter + "\r\nGO\r\n";

        Clipboard.SetText(script);
      }
    }
    private void cmdRefreash(object sender,ExecutedRoutedEventArgs e)
    {
      using(new WaitCursor())
      {
        lstResult.Items.Clear();
        // compareSPs is enumerated under the same lock as the show-all rebuild, so the two never
        // read the dictionary at once.
        lock(spSync.dic)
        foreach(SpPair SpPair in spSync.compareSPs())
        {
          if(bShowAll||SpPair.Status!="Not Changed")
            lstResult.Items.Add(SpPair);
        }
      }
    }
    private void cmdFilterCange(object sender,ExecutedRoutedEventArgs e)
    {
      // Shares the show-all handler, so the menu command and the check box flip the same flag.
      chkShowAll_Checked(sender,e);
    }

    #endregion commands

    /// <summary>
    /// Searches depth first, testing each child before its own descendants, and returns the first
    /// match or null.
    /// </summary>
    private childItem FindVisualChild<childItem>(DependencyObject obj)
        where childItem : DependencyObject
    {
      for(int i = 0;i<VisualTreeHelper.GetChildrenCount(obj);i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(obj,i);

        if(child!=null&&child is childItem)
          return (childItem)child;

        childItem childOfChild = FindVisualChild<childItem>(child);
        if(childOfChild!=null)
          return childOfChild;
      }

      return null;
    }
    private void OnListSizeChanged(object sender,SizeChangedEventArgs e)
    {
      var listView = sender as ListView;
      var gView = listView.View as GridView;
      // The vertical scroll bar width is subtracted only while that bar is visible.
      var workingWidth = listView.ActualWidth - (FindVisualChild<ScrollViewer>(listView).ComputedVerticalScrollBarVisibility==Visibility.Visible ? SystemParameters.VerticalScrollBarWidth : 0);

      var col1 = 0d;
      for(var i = gView.Columns.Count-2;i>=0;i--)
      {
        col1 += gView.Columns[i].Width + 1; // add 1 for the current vert line width
      }
      // Example: 500 wide with a visible 17-pixel bar and earlier columns of 100 and 150 gives 252
      // for col1, so the last column gets 483 - 252 - 2 = 229.
      gView.Columns[gView.Columns.Count-1].Width = workingWidth - col1 - 2;
    }

    /// <summary>
    /// Keeps whatever override cursor was active and puts it back on Dispose, so nested uses
    /// restore the outer cursor.
    /// </summary>
    private class WaitCursor:IDisposable
    {
      private Cursor previousCursor;

      public WaitCursor()
      {
        previousCursor = Mouse.OverrideCursor;
        Mouse.OverrideCursor = Cursors.Wait;
      }

      public void Dispose()
      {
        Mouse.OverrideCursor = previousCursor;
        previousCursor = null;
      }
    }
  }
}
