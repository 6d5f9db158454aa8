using System;
using Gtk;
using Glade;

namespace Welsano.Additional
{
	/// <summary>
	///	Export: which columns of the title list go into the HTML page
	/// </summary>
	public class ExportGladeDialog
	{
		private Glade.XML gxml;

		#pragma warning disable 169, 649
		[Widget] Dialog exportdialog;
		#pragma warning restore 169, 649

		public ExportGladeDialog(Gtk.Window parent)
		{
			gxml = new Glade.XML(null, "xbgmgui.glade", "exportdialog", null);
			gxml.Autoconnect(this);
			exportdialog.TransientFor = parent;
			exportdialog.ShowAll();
		}

		/// <summary>
		///	The 11 columns' choices (Title, Size MB, Folder, Files, Folders, Region, ID, Space, Slack, XBE, Dir), null when cancelled
		/// </summary>
		public bool[] Run()
		{
			int response = exportdialog.Run();
			exportdialog.Hide();
			if (response != (int) ResponseType.Ok)
				return null;

			bool[] columns = new bool[11];
			for (int i = 0; i < columns.Length; i++)
				columns[i] = ((CheckButton) gxml["export" + i]).Active;
			Console.WriteLine("Got ExportGladeDialog columns");
			return columns;
		}

		public void Close()
		{
			exportdialog.Destroy();
		}
	}
}
