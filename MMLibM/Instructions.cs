using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace MMLibM;

/// <summary>
/// Help text beside its parent window. A keyword's text is the file Instructions\keyword.txt in
/// the program's folder; the four-argument form shows the text it is given.
/// </summary>
public class Instructions : Window
{
    public Instructions(Window parent, string keyword)
        : this(parent, keyword, "Instructions", Read(keyword))
    {
    }

    public Instructions(Window parent, string keyword, string title, string instructionsText)
    {
        Owner = parent;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Title = title;
        Width = 600;
        Height = 450;
        Content = new TextBox
        {
            Text = instructionsText,
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Padding = new Thickness(8),
        };
    }

    internal static string Read(string keyword)
    {
        string file = Path.Combine(Constants.applicationPath, "Instructions", keyword + ".txt");
        return File.Exists(file) ? File.ReadAllText(file) : "No instructions are available for '" + keyword + "'.";
    }
}
