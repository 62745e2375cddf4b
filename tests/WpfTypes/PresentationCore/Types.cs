// Test-only stand-in: the WPF type that BeldaTec's connector model names, with no members.
namespace System.Windows.Media { public class PointCollection { } }
