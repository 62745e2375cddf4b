/*
 * Window subclass that HomeWindow derives from; it adds no behaviour to System.Windows.Window.
 */
using System;
using System.Windows;

namespace ZalneTor
{
    public class WindowBase : Window
    {
        public WindowBase()
        {
        }

        public void StartMenu()
        {
        }

        private void OnSubmenuClick(object sender, EventArgs e)
        {
        }
    }
}
