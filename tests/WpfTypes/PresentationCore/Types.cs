// Test-only stand-in: the WPF types that the models name, with no members.
namespace System.Windows.Media { public class PointCollection { } }
namespace System.Windows { public enum Visibility { Visible, Hidden, Collapsed } }
