using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MMLibM;

/// <summary>
/// Help text beside its parent window. A keyword's text is its line of Instructions.txt in the program's
/// folder: keyword, a tab, the text (\n = line break); the four-argument form shows the text it is given.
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
        string file = Path.Combine(Constants.applicationPath, "Instructions.txt");
        string line = File.Exists(file) ? File.ReadLines(file).FirstOrDefault(l => l.StartsWith(keyword + "\t")) : null;
        return line != null ? line.Substring(keyword.Length + 1).Replace("\\n", "\n") : "No instructions are available for '" + keyword + "'.";
    }
}
