using System;
using Gtk;
using Welsano.Core;

namespace Welsano.Gui
{
	/// <summary>
	///	Modal message boxes on the main window (FtpToXbox sees them as Messages)
	/// </summary>
	public class Popup : Messages
	{
		private Gtk.Window parent;

		public Popup(Gtk.Window parent)
		{
			this.parent = parent;
		}

		public void Info(string msg)
		{
			Show(MessageType.Info, ButtonsType.Ok, msg);
		}

		public void Error(string msg)
		{
			Show(MessageType.Error, ButtonsType.Ok, msg);
		}

		/// <summary>
		///	Yes/No question, true for Yes
		/// </summary>
		public bool Question(string msg)
		{
			return Show(MessageType.Question, ButtonsType.YesNo, msg) == (int) ResponseType.Yes;
		}

		private int Show(MessageType type, ButtonsType buttons, string msg)
		{
			Console.WriteLine("Popup " + type + ": " + msg);
			MessageDialog md = new MessageDialog(parent, DialogFlags.Modal | DialogFlags.DestroyWithParent,
				type, buttons, false, "{0}", msg);
			int response = md.Run();
			md.Destroy();
			return response;
		}
	}
}
