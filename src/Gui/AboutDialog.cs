/*
 * Builds a modal Gtk about box, transient for the parent, in the constructor. Run blocks and
 * returns the response, and Close destroys the widget, so Close comes after Run.
 */
using System;
using Gtk;
using Gdk;

namespace Welsano.Gui
{
	/// <summary>
	///	About WELSANO#
	/// </summary>
	public class AboutDialog
	{
		private Gtk.AboutDialog dialog;

		public AboutDialog(Gtk.Window parent, string version)
		{
			dialog = new Gtk.AboutDialog();
			dialog.ProgramName = "WELSANO#";
			dialog.Version = version;
			dialog.Copyright = "Copyright (C) 2004-2006 J. Doe <jdoe@mail.example>";
			dialog.Website = "http://welsano.example/";
			dialog.Logo = new Gdk.Pixbuf(null, "xbgmsharp.png");
			dialog.TransientFor = parent;
			dialog.Modal = true;
		}

		public int Run()
		{
			return dialog.Run();
		}

		public void Close()
		{
			dialog.Destroy();
		}
	}
}
