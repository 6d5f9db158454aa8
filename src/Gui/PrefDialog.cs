/*
 * Builds a modal GTK dialog for connection and path settings: six text entries prefilled with
 * defaults and a cache checkbox. The constructor creates and shows every widget at once. Each
 * property reads or writes its widget's content directly, with no stored copy. Run blocks until
 * the OK or Cancel button emits its response and hides the dialog. Read the properties before
 * calling Close, since Close destroys the widgets they wrap.
 */
using System;
using Gtk;
using GLib;
using Gdk;


public class PrefDialog
{
	Dialog dialog;
	Entry DIR_entry;
	Entry PORT_entry;
	Entry IP_entry;
	Entry USER_entry;
	Entry PASS_entry;
	Entry XBMC_entry;
	CheckButton Cache;

	
	public PrefDialog() {
	CreateGui();
	}
	public void CreateGui() {
		dialog = new Dialog ();
		dialog.Title = "Configuration";
		dialog.BorderWidth = 3;
		dialog.VBox.BorderWidth = 5;
		dialog.HasSeparator = false;
		
		Gtk.Frame frame = new Gtk.Frame("Configuration");
		
		string stock = Stock.DialogInfo;
		
		HBox hbox = new HBox (false, 2);
		hbox.BorderWidth = 5;
		hbox.PackStart (new Gtk.Image(stock, IconSize.Dialog), true, true, 0);
		// Each row pairs a label in column 0 with an entry in column 1. Attach takes left, right,
		// top and bottom cell bounds, so the IP row uses 0,1, 0,1.
		Table table = new Table (6, 3, false);
		hbox.PackStart (table);
		table.ColumnSpacing = 4;
		table.RowSpacing = 4;
		
		// ip
		Label label = null;
		label = new Label ("IP");
		table.Attach (label, 0,1, 0,1);
		
		// add entry widgets
		IP_entry = new Entry ();
		IP_entry.Text="10.0.0.3";
		table.Attach (IP_entry, 1,2, 0,1);	
		
		// port
		label = new Label ("Port");
		table.Attach (label, 0,1, 1,2);
		
		// add entry widgets
		PORT_entry = new Entry ();
		PORT_entry.Text="21";
		table.Attach (PORT_entry, 1,2, 1,2);
		
		// user
		label = new Label ("User");
		table.Attach (label, 0,1, 2,3);
		
		// add entry widgets
		USER_entry = new Entry ();
		USER_entry.Text="xbox";
		table.Attach (USER_entry, 1,2, 2,3);	
		
		// pass
		label = new Label ("Pass");
		table.Attach (label, 0,1, 3,4);
		
		// add entry widgets
		PASS_entry = new Entry ();
		PASS_entry.Text="xbox";
		table.Attach (PASS_entry, 1,2, 3,4);

		// dir		
		label = new Label ("Directory");
		table.Attach (label, 0,1, 4,5);
		
		// add entry widgets
		DIR_entry = new Entry ();
		DIR_entry.Text="F:/";
		table.Attach (DIR_entry, 1,2, 4,5);	
		
		// XBMC
		label = new Label ("XBMC");
		table.Attach (label, 0,1, 5,6);
		
		// add entry widgets
		XBMC_entry = new Entry ();
		XBMC_entry.Text=@"E:/XBMC/default.xbe";
		table.Attach (XBMC_entry, 1,2, 5,6);	
		
		Cache = new CheckButton();
		Cache.Label = "Use Cache";
		Cache.Active = true;

		// The checkbox sits beside the table in the horizontal box, not in a table row.
		hbox.PackStart (Cache, false, false, 0);
		frame.Add (hbox);		
		dialog.VBox.PackStart (frame, true, true, 0);
		
		Button button = null;
		
		button = new Button (Stock.Ok);
		button.Clicked += new EventHandler (Connect_Action);
		button.CanDefault = true;
		dialog.ActionArea.PackStart (button, true, true, 0);
		// CanDefault must be set before GrabDefault so that Enter activates OK.
		button.GrabDefault ();
		
		button = new Button (Stock.Cancel);
		button.Clicked += new EventHandler (Dialog_Cancel);
		dialog.ActionArea.PackStart (button, true, true, 0);
		
		dialog.Modal = true;
		dialog.ShowAll ();
		}


	
	private void Connect_Action (object o, EventArgs args) {
		// Respond makes Run return Ok. Hide keeps the widgets alive, so the properties can still
		// be read.
		dialog.Respond (ResponseType.Ok);
		dialog.Hide ();
	}
	private void Dialog_Cancel (object o, EventArgs args) {
		dialog.Respond (ResponseType.Cancel);
		dialog.Hide ();
	}
	

	/// <summary>
	/// Returns the response as an int, so compare it with (int)ResponseType.Ok.
	/// </summary>
	public int Run() {
		return dialog.Run ();
	}

	
	public string Password {	
		get {
			return PASS_entry.Text;
		}
		set {
			PASS_entry.Text = value;
		}
	}
	public string User {	
		get {
			return USER_entry.Text;
		}
		set {
			USER_entry.Text = value;

		}
	}
	public string IP {	
		get {
			return IP_entry.Text;
		}	
		set {
			IP_entry.Text = value;

		}

	}

	public string Dir {	
		get {
			return DIR_entry.Text;
		}
		set {
			DIR_entry.Text = value;
		}
	}

	public int Port {	
		get {
			// Convert.ToInt32 throws on empty or non-numeric text and on values beyond the Int32
			// range. The default "21" gives 21.
			return Convert.ToInt32(PORT_entry.Text);
		}
		set {
			PORT_entry.Text = value.ToString();
		}

	}
	public bool UseCache {	
		get {
			return Cache.Active;
		}
		set {
			Cache.Active = value;
		}

	}
	public string XBMCDir {	
		get {
			return XBMC_entry.Text;
		}	
		set {
			XBMC_entry.Text = value;
		}
	}
	public void Close() {
		dialog.Destroy ();
	}
}
