/*
 * Window base that applies the DefaultWindow style and enables both blur variants once loaded,
 * when its native handle exists.
 */
using System;
using LorbeRel.Teams.General.Helpers;
using System.Windows;
using System.Windows.Interop;
using LorbeRel.Teams.Domain.Log;

namespace LorbeRel.Teams.General.Screens
{
    public class B2BWindow : Window, ILoggingView
	{
		public B2BWindow()
        {
            Style = (Style) FindResource("DefaultWindow");
            Loaded += (sender, args) => EnableBlur();
        }

	    public ILog Log { protected get; set; }

        protected void EnableBlur()
	    {
	        var windowHelper = new WindowInteropHelper(this);
	        // If no logger has been set, Win7Blur gets a log action that does nothing.
	        Win7Blur.Enable(windowHelper.Handle, Log != null ? (Action<string, Exception>) Log.Warn : (s, exception) => { });
	        Win10Blur.Enable(windowHelper.Handle);
	    }

	}
}
