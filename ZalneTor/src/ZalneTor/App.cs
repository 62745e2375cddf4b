/*
 * WPF application class for this program; its constructor adds no behaviour.
 */
namespace ZalneTor
{
    public class App : System.Windows.Application
    {
        public App()
        {
        }
    }
}
