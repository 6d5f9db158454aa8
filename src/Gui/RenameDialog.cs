/*
 * Builds a modal GTK dialog whose entry is prefilled with the current name so the user can edit
 * it. The OK and Cancel buttons send a response and hide the dialog, so Run returns that response
 * as an int. The caller then reads Game for the edited text and calls Close to destroy the dialog.
 */
using System;
using Gtk;
using GLib;
using Gdk;

public class RenameDialog
{
	Dialog dialog;
	Entry Game_entry;

	public RenameDialog(string xbename) {
	
		dialog = new Dialog ();
		dialog.Title = "Rename";
		dialog.BorderWidth = 3;
		dialog.VBox.BorderWidth = 5;
		dialog.HasSeparator = false;
		
		Gtk.Frame frame = new Gtk.Frame("Rename XBE");
		
		string stock = Stock.DialogInfo;
		
		HBox hbox = new HBox (false, 2);
		hbox.BorderWidth = 5;
		hbox.PackStart (new Gtk.Image(stock, IconSize.Dialog), true, true, 0);
		Table table = new Table (2, 3, false);
		hbox.PackStart (table);
		table.ColumnSpacing = 4;
		table.RowSpacing = 4;
		
		// label
		Label label = null;
		label = new Label ("Are you sure you want to rename");
		// The label fills column 0 of row 0, and the entry sits beside it in column 1.
		table.Attach (label, 0,1, 0,1);
		
		// add entry widgets
		Game_entry = new Entry ();
		Game_entry.Text=xbename;
		table.Attach (Game_entry, 1,2, 0,1);	
		
		frame.Add (hbox);		
		dialog.VBox.PackStart (frame, true, true, 0);
		
		Button button = null;
		
		button = new Button (Stock.Ok);
		button.Clicked += new EventHandler (Connect_Action);
		button.CanDefault = true;
		dialog.ActionArea.PackStart (button, true, true, 0);
		button.GrabDefault ();
		
		button = new Button (Stock.Cancel);
		button.Clicked += new EventHandler (Dialog_Cancel);
		dialog.ActionArea.PackStart (button, true, true, 0);
		
		dialog.Modal = true;
		dialog.ShowAll ();
		}


	
	private void Connect_Action (object o, EventArgs args) {
		// Hiding instead of destroying keeps Game_entry readable after Run returns.
		dialog.Respond (ResponseType.Ok);
		dialog.Hide ();
	}
	private void Dialog_Cancel (object o, EventArgs args) {
		dialog.Respond (ResponseType.Cancel);
		dialog.Hide ();
	}
	

	public int Run() {
		return dialog.Run ();
	}
	
	public string Game {	
		get {
			// Returns the unchanged xbename if the user made no edit.
			return Game_entry.Text;
		}
	}

	public void Close() {
		dialog.Destroy ();
	}
}
