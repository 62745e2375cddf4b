// Test-only stand-in: the WPF types that BeldaTec's models name, with no members.
namespace System.Windows.Controls { public class Button { } }
namespace System.Windows.Shapes { public class Polygon { } }
