using System.Windows;

namespace MMLibW;

/// <summary>
/// Common base window of the wizard pages; adds no members of its own.
/// </summary>
public class WindowBase : Window
{
}
