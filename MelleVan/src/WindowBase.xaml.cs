/*
 * A Window subclass that the dialogs derive from; its shown members are empty.
 */
using System;
using System.Windows;

namespace MelleVan
{
	public class WindowBase : Window
	{
		public WindowBase()
			: base()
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
