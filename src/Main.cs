/*
 * Initializes GTK, constructs the GUI object, then blocks in GTK's event loop until it quits.
 */
using System.IO.Ports;
using System.Net.Sockets;

class MainClass
{
		public static void Main (string[] args)
		{
			Gtk.Application.Init ();
			new Welsano.Gui.MyGui ();
			Gtk.Application.Run ();
		}
}
