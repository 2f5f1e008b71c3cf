/*
 * Base window for popups: it loads the current thread's language on construction, and a
 * left-button press anywhere on the window drags it.
 */
using System;using System.Windows;
using System.Windows.Input;

namespace Nokia.ElneBex.UI
{
	public class PopupWindowBase : Window
	{
		public PopupWindowBase()
		{
			LocalizationHandler.LoadLanguage(System.Threading.Thread.CurrentThread);

			this.MouseDown += OnMouseDown;
		}

		private void OnMouseDown(System.Object sender, MouseButtonEventArgs args)
		{
			if (args.LeftButton == MouseButtonState.Pressed)
			{
				DragMove();
			}
		}
	}
}
