/*
 * Defines the application's routed UI commands as shared static instances, each with a display
 * text, a command name and Cmd as owner type. Only Exit (Alt+F4), Options (Ctrl+P) and Help (F1)
 * carry key gestures; the others start with empty gesture collections. The commands hold no
 * behaviour of their own, so what runs is decided by whichever command bindings handle them.
 */
using System.Windows;
using System.Windows.Input;

namespace nsLocal
{
  public static class Cmd
  {
    /// <summary>
    /// The first string is the text a menu item bound to the command shows, the second is the
    /// command's name.
    /// </summary>
    public static readonly RoutedUICommand Exit = new RoutedUICommand(
        "Exit",
        "Exit",
        typeof(Cmd),
        new InputGestureCollection() 
        { 
            new KeyGesture(Key.F4,ModifierKeys.Alt)
        }
    );

    /// <summary>
    /// The display text differs from the name, so a bound menu item reads "Pull from Database"
    /// while the command is named Download.
    /// </summary>
    public static readonly RoutedUICommand Download = new RoutedUICommand(
        "Pull from Database",
        "Download",
        typeof(Cmd),
        new InputGestureCollection()
    );
    public static readonly RoutedUICommand Upload = new RoutedUICommand(
        "Push to Database",
        "Upload",
        typeof(Cmd),
        new InputGestureCollection()
    );
    public static readonly RoutedUICommand Refreash = new RoutedUICommand(
        "Refreash",
        "Refreash",
        typeof(Cmd),
        new InputGestureCollection()
    );

    public static readonly RoutedUICommand Validate = new RoutedUICommand(
        "Validate on Server",
        "Validate",
        typeof(Cmd),
        new InputGestureCollection()
    );

    /// <summary>
    /// Without a gesture in its collection, this command is reached only through whatever control
    /// is bound to it.
    /// </summary>
    public static readonly RoutedUICommand Script = new RoutedUICommand(
        "Script to Clipboard",
        "Script",
        typeof(Cmd),
        new InputGestureCollection()
    );

    public static readonly RoutedUICommand SortFile = new RoutedUICommand(
        "Sort Schema File",
        "SortFile",
        typeof(Cmd),
        new InputGestureCollection()
    );

    public static readonly RoutedUICommand Filter = new RoutedUICommand(
        "Filter Results",
        "Filter",
        typeof(Cmd),
        new InputGestureCollection()
    );

    /// <summary>
    /// Ctrl+P is the only shortcut here that uses the Control modifier.
    /// </summary>
    public static readonly RoutedUICommand Options = new RoutedUICommand(
        "Options",
        "Options",
        typeof(Cmd),
        new InputGestureCollection() 
        { 
            new KeyGesture(Key.P,ModifierKeys.Control)
        }
    );

    /// <summary>
    /// F1 shows a short help text.
    /// </summary>
    public static readonly RoutedUICommand Help = new RoutedUICommand(
        "Show Help",
        "Help",
        typeof(Cmd),
        new InputGestureCollection() 
        { 
            new KeyGesture(Key.F1,ModifierKeys.None)
        }
    );

    public static readonly RoutedUICommand About = new RoutedUICommand(
        "About",
        "About",
        typeof(Cmd),
        new InputGestureCollection()
    );
  }
}
