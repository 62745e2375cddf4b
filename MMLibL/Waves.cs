using System;
using System.Windows;
using System.Windows.Threading;

namespace MMLibL;

/// <summary>
/// A small "working" window shown while a long step runs on the UI thread.
/// </summary>
public class Waves
{
    private Window popup;

    public void Pop(string message)
    {
        popup = new Window
        {
            Content = new System.Windows.Controls.TextBlock { Text = message, Margin = new Thickness(24) },
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStyle = WindowStyle.ToolWindow,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            ShowInTaskbar = false,
            Topmost = true,
        };
        popup.Show();
        // Lets the window draw before the caller goes on with its work.
        Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
    }

    public void Kill()
    {
        popup?.Close();
        popup = null;
    }
}
