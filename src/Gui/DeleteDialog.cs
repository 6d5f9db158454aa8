/*
 * Builds a modal GTK dialog that asks whether to delete a named game and offers three mutually
 * exclusive choices: Title, Save files or Both. The OK and Cancel buttons send a response and hide
 * the dialog, so Run returns that response as an int. The caller then reads action for the chosen
 * option and calls Close, which destroys the dialog.
 */
using System;
using Gtk;
using GLib;
using Gdk;

public class DeleteDialog
{
	Dialog dialog;
	RadioButton m_rdo1 = null;
	RadioButton m_rdo2 = null;
	RadioButton m_rdo3 = null;
	
	public DeleteDialog(string name) {
		dialog = new Dialog ();
		dialog.Title = "Delete Game";
		dialog.BorderWidth = 3;
		dialog.VBox.BorderWidth = 5;
		dialog.HasSeparator = false;
		
		Gtk.Frame frame = new Gtk.Frame("Delete Game");
		
		string stock = Stock.DialogWarning;
		
		HBox hbox = new HBox (false, 2);
		hbox.BorderWidth = 5;
		hbox.PackStart (new Gtk.Image(stock, IconSize.Dialog), true, true, 0);
		VBox vbox = new VBox (false, 4);
		hbox.PackStart (vbox);
		Label label = null;
		label = new Label ("Are you sure you want to delete "+name+" ?");
	        vbox.PackStart (label, false, false, 2); 
	
	        // add entry widgets
	         m_rdo1 = new RadioButton("Title");
      		 // Passing m_rdo1 puts these buttons in its group, so only one can be active, and the
      		 // first one created starts active.
      		 m_rdo2 = new RadioButton(m_rdo1,"Save files");
      		 m_rdo3 = new RadioButton(m_rdo1,"Both");
      		vbox.PackStart (m_rdo1, false, false, 2);
		vbox.PackStart (m_rdo2, false, false, 2);
		vbox.PackStart (m_rdo3, false, false, 2);
		
		frame.Add (hbox);		
		dialog.VBox.PackStart (frame, true, true, 0);
		
		Button button = null;
		
		button = new Button (Stock.Ok);
		button.Clicked += new EventHandler (Connect_Action);
		// CanDefault must be set before GrabDefault, so that Enter activates OK.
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
		// Respond ends the running Run with Ok; Hide keeps the widgets alive so action can still
		// be read.
		dialog.Respond (ResponseType.Ok);
		dialog.Hide ();
	}
	private void Dialog_Cancel (object o, EventArgs args) {
		dialog.Respond (ResponseType.Cancel);
		dialog.Hide ();
	}
	

	public int action {
		get {
			// Title gives 1, Save files 2 and Both 3, and 0 only if no button is active.
			if(m_rdo1.Active) return 1;
			if(m_rdo2.Active) return 2;
			if(m_rdo3.Active) return 3;
			return 0;
		}
	}
	public int Run() {
		return dialog.Run ();
	}
	public void Close() {
		dialog.Destroy ();
	}
}
