/*
 * Wraps GTK file choosers for opening an image file, saving a report and picking a folder. Each
 * dialog method builds a new modal chooser and blocks in Run until the user answers. It then
 * stores the chosen path for FileName and returns the response. The dialog is still on screen when
 * Run returns, so callers follow up with Close or Hide; chooser is the state that a dialog method
 * and Close share.
 */
using System;
using Gtk;

namespace Welsano.Gui
{
   public class MyChooserDialog
   {
      private FileChooserDialog chooser;
      private Gtk.Window mainwindow;
      /// <summary>
      /// Set by the last dialog method: the chosen path on OK. On cancel it is empty for the open
      /// and folder dialogs but null for the save dialog.
      /// </summary>
      private string Name;
      /// <summary>
      /// Kept in a public field, so its Active state can still be read after OpenFileDialog
      /// returns, until Close destroys the dialog.
      /// </summary>
      public CheckButton xisocompatCheckBox;
      
      public MyChooserDialog(Gtk.Window gtkwindow)
	{
		mainwindow = gtkwindow;
	}
	
	/// <summary>
	/// Leaves mainwindow null, so dialogs are created with a null parent window.
	/// </summary>
	public MyChooserDialog ()
	{
	}
	
	public string FileName 
	{
       get { return Name; }
    }

	public Gtk.ResponseType OpenFileDialog (string msg)
	{
		
			chooser =
			new Gtk.FileChooserDialog (msg, mainwindow,
						   Gtk.FileChooserAction.Open,
						   Gtk.Stock.Cancel, Gtk.ResponseType.Cancel,
						   Gtk.Stock.Open, Gtk.ResponseType.Ok);
		
			chooser.SelectMultiple = false;
			Gtk.FileFilter filter1 = new Gtk.FileFilter();
			filter1.Name = "Xbox iso";
			filter1.AddPattern("*.iso");
			filter1.AddPattern("*.360");
			filter1.AddMimeType("application/x-isoview");
			
			chooser.AddFilter (filter1);
			
			xisocompatCheckBox = new Gtk.CheckButton("XISO <= v1.10 support");
			chooser.ExtraWidget = xisocompatCheckBox;
			
			Gtk.ResponseType response = (Gtk.ResponseType) chooser.Run ();
			if (response == Gtk.ResponseType.Ok)
			 {
			    Name = (chooser.Filename != null) ? chooser.Filename : "";
				Console.WriteLine ("FileChooserDialog filename = '{0}'", chooser.Filename);
 			 } else {
			 	Name = "";
				Console.WriteLine ("FileChooserDialog response = '{0}'", response);
			 }
				
			return response;
	}

	
	// Save Dialog
    public Gtk.ResponseType SaveAsDialog (string msg, bool html)
	{
			chooser =
			new Gtk.FileChooserDialog (msg, mainwindow,
						   Gtk.FileChooserAction.Save,
						   Gtk.Stock.Cancel, Gtk.ResponseType.Cancel,
						   Gtk.Stock.Save, Gtk.ResponseType.Ok);
		
				chooser.SelectMultiple = false;
				CheckButton CheckButton1;
				if (html)
					CheckButton1 = new CheckButton ("Append filename extension automatically (*.html)");
				else
					CheckButton1 = new CheckButton ("Append filename extension automatically (*.txt)");
				CheckButton1.Active = true;
				chooser.ExtraWidget = CheckButton1;
		
				Gtk.ResponseType response = (Gtk.ResponseType) chooser.Run ();
				if (response == Gtk.ResponseType.Ok)
				 {
					Name = chooser.Filename;
					// The html extension is added only when missing: "page" becomes "page.html"
					// and "page.html" stays as it is. The txt branch has no such check, so
					// "notes.txt" becomes "notes.txt.txt".
					if ((CheckButton1.Active == true) && (html == true) && (System.IO.Path.GetExtension(Name) != ".html")) 
					{	
						Name = Name + ".html";
					}
					else if ((CheckButton1.Active == true) && (html == false))
						Name = Name + ".txt";
				Console.WriteLine ("SaveChooserDialog filename = '{0}'", chooser.Filename);
				} else {
					Name = null;
				Console.WriteLine ("SaveChooserDialog response = '{0}'", response);
				}
				
				return response;
	}

	// Select Dir
	public Gtk.ResponseType SelectDirDialog (string msg)
	{
			chooser =
			new Gtk.FileChooserDialog (msg, mainwindow,
						   Gtk.FileChooserAction.SelectFolder,
						   Gtk.Stock.Cancel, Gtk.ResponseType.Cancel,
						   Gtk.Stock.Open, Gtk.ResponseType.Ok);
		
			chooser.SelectMultiple = false;
			
			Gtk.ResponseType response = (Gtk.ResponseType) chooser.Run ();
			if (response == Gtk.ResponseType.Ok)
			 {
			    Name = (chooser.Filename != null) ? chooser.Filename : "";
				Console.WriteLine ("DirChooserDialog filename = '{0}'", chooser.Filename);
 			 } else {
			 	Name = "";
				Console.WriteLine ("DirChooserDialog response = '{0}'", response);
			 }
			 
			return response;
	}

	/// <summary>
	/// Must follow one of the dialog methods, because chooser is null before the first one and
	/// after Close, and Hide dereferences it.
	/// </summary>
	public void Close ()
	{
		Hide();
		chooser.Destroy ();
		chooser = null;
	}
	
	public void Hide ()
	{
		chooser.Hide ();
	}     
  }
}
