using System.Windows;

namespace MMLibM;

/// <summary>
/// Common base window; adds no members of its own.
/// </summary>
public class WindowBase : Window
{
}
