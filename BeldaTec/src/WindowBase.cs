/*
 * Empty base class, derived from the WPF Window, shared by the wizard step windows.
 */
namespace BeldaTec {
  using System.Windows;

  public class WindowBase : Window {
    public WindowBase() {
    }
  }
}
