/*
 * Builds a GTK main window with two notebook tabs: one lists titles found on a remote console's
 * disk over FTP, the other inspects an ISO image and uploads or extracts it. Toolbar and
 * popup-menu handlers set the xboxAction field and then call FtpToXbox, which opens a new FTP
 * session, runs the matching command and quits. Title listings come from a local titles.txt cache
 * or from an FTP GetTitles reply; both parsers fill the left ListStore, the totals labels and the
 * pipe-delimited liste array. Selecting a row looks the title up in liste and copies its name,
 * paths and ID into CurrentGame, which rename, launch and delete read by index. Connection
 * settings live in FTPinfo and are loaded and saved by ReadConf and SaveConf as a seven-line
 * xbgmsharp.conf.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using Gtk;
using Gdk;
using EnterpriseDT.Net.Ftp;
using ICSharpCode.SharpZipLib.Zip;
using Image = Gtk.Image;
using Char = System.Char;

namespace GUI
{
	public class MyWindow : Gtk.Window
	{
		/// <summary>
		/// Picks the branch FtpToXbox runs; FtpToXbox takes no action argument, so each caller must
		/// assign xboxAction just before calling it.
		/// </summary>
		enum FtpXbox { scan, rename, delete, launch, reboot, shutdown, xbmc}
		
		// FTP info 
		public struct FTP
		{
			/// <summary>
			/// ReadConf fills these in conf-file order: IP, port, dir, user, pass. dir is a remote
			/// path: its first two characters are matched against drive listings during a scan, and
			/// its length is stripped from title paths in ParseFTPTitles.
			/// </summary>
			public string IP;
			public int port;
			public string dir;
			public string user;
			public string pass;
		}
		/// <summary>
		/// Value-type settings record; its string fields stay null until ReadConf reads a conf
		/// file, which is why several handlers return early when FTPinfo.IP is null.
		/// </summary>
		public FTP FTPinfo;

		// feed by FTP GET
		string[] liste = null;
		
		// Selected Game Informations, for FTP command
		ArrayList CurrentGame=null;

		// Selected Xbox Operation
		FtpXbox xboxAction;
		
		// settings by conf file and Pref Dialog
		bool cache = true;
		/// <summary>
		/// Remote path sent with the LAUNCH command by the xbmc action; stored as the seventh conf
		/// line.
		/// </summary>
		string XBMC = null;
		/// <summary>
		/// Set from the DeleteDialog result; when true, the delete branch of FtpToXbox also removes
		/// the title's UDATA and TDATA folders.
		/// </summary>
		bool deletesave=false;
		
		// current selected ISO file
		string xisofilename = null;

		// Context Menu Gui
		Gtk.Menu menu = null;

		// Paned containt 
		HPaned top;
		
		// Iters for the TreeViews rows
		TreeIter iter;
		TreeView tv;
		
		/// <summary>
		/// Six string columns, in the order Title, Size, Folder, Files, Folders, Region, matching
		/// the six-element arrays the two title parsers pass to AddTextToRow.
		/// </summary>
		ListStore store = null;

		Image image;
		/// <summary>
		/// Scratch field: every toolbar and menu icon load assigns it, so after construction it
		/// holds the last icon loaded, not the placeholder shown in image.
		/// </summary>
		Pixbuf pix;
		
		Label labelIDresult;
		Label labelSpaceresult;
		Label labelSlackresult;
		
		Label labelAlltitlesResult;
		Label labelAllfilesResult;
		Label labelAllfoldersResult;
		Label labelAllspaceResult;
		Label labelAllslackResult;
		Label labelAllsizeResult;
		Label labelAllFreespaceResult;
		
		/// <summary>
		/// When active, a scan also downloads and unpacks the icon archive, and selecting a title
		/// loads titleimage/&lt;ID&gt;.bmp into image.
		/// </summary>
		Gtk.CheckButton DLicons;
		
		TreeIter iter2;
		TreeView tv2;
		
		/// <summary>
		/// Declares six string columns; the ISO view shows five, and OnToolbarOpenISOClicked
		/// appends five values per row.
		/// </summary>
		ListStore store2 = null;
		
		/// <summary>
		/// Show the opened ISO's size, file count and folder count, set in OnToolbarOpenISOClicked.
		/// </summary>
		Label labelR1;
		Label labelR2;
		Label labelR3;
		
		/// <summary>
		/// Editable targets passed to extractiso on upload; opening an ISO prefills them with
		/// FTPinfo.dir and the image's game folder.
		/// </summary>
		Entry Entrygamedir;
		Entry Entryxboxdir;

		Statusbar statusbar;
		
		/// <summary>
		/// All widget building sits in one try block, so an exception there is only printed;
		/// ShowAll and ReadConf still run afterwards, and handlers rely on the settings ReadConf
		/// loads.
		/// </summary>
		public MyWindow () : base ("MyWindow")
		{

			try
			{
				SetDefaultSize (840,560);
				Title = "WELSANO# 0.3";
				DeleteEvent += new DeleteEventHandler (OnMyWindowDelete);
				BorderWidth = 2;
 				
 				//Needed to use xbgmicon.png in case of debug eg: mono --debug GUI.exe
 				// To force aplications to final iconization
				Gdk.Pixbuf xbgmpix = new Gdk.Pixbuf(null,"xbgmicon.png");
            			Icon = xbgmpix;
							
				 // --- Create our widgets for MANAGE TITLES ON XBOX --- //
			
				// containt box
				VBox vbox = new VBox (false, 0);
				Add (vbox);
				
				// Create Our Toolbar
				Toolbar toolbar1 = CreateTopToolbar();
				vbox.PackStart (toolbar1, false, false, 0);
				
				Notebook notebook = new Notebook ();
				
				VBox box2 = new VBox (false, 0);
				notebook.Add (box2);
				notebook.SetTabLabelText (box2, "Manage Titles On Xbox");
				
				vbox.PackStart (notebook, true, true, 0);
				
				// Create Our Toolbar
				Toolbar toolbar = CreateGameToolbar();
				box2.PackStart (toolbar, false, false, 0);
				
				// Paned widget for Treeview and informations widgets
		    		top = new HPaned ();
		    		// With the 840-pixel default width this leaves roughly 160 pixels for the
		    		// title information panel on the right.
		    		top.Position = 680;
				box2.PackStart (top, true, true, 0); 
				top.BorderWidth = 0;

				// --- Create a TreeViews for Xbox Games --- //
				ScrolledWindow swt = new ScrolledWindow();
	    			top.Add1 (swt);
				
		    		store = new ListStore ( typeof (string),  typeof (string), typeof (string), typeof (string), typeof (string), typeof (string));
		    		
		    		tv = new TreeView (store);
		  	    	tv.HeadersVisible = true;
		  	    	
				// ButtonPressEvent handles right clicks; the PopupMenu signal covers the keyboard
				// menu key, and both end in PopupMenu.
				tv.ButtonPressEvent += new ButtonPressEventHandler (OnTreeviewButtonPressEvent);
            			tv.PopupMenu += new PopupMenuHandler (PopupMenuCb);
            			
            			// Every selection change runs OnList_selection, which is the only path
            			// that fills CurrentGame.
            			tv.Selection.Changed += new EventHandler (OnList_selection);

            			
		  	    	{
		  	    		TreeViewColumn tvc = new TreeViewColumn ();
		  	    		CellRendererText cr = new CellRendererText ();
		  	    		
		  	    		tvc.Title = "Title";
		  	    		tvc.Resizable = true;
		  	    		// Each column of both views uses sort column 0, so clicking any header
		  	    		// sorts the rows by title text.
		  	    		tvc.SortColumnId = 0;
		  	    		tvc.Sizing = Gtk.TreeViewColumnSizing.Autosize;
		  	    		tvc.PackStart (cr, true);
		  	    		tvc.AddAttribute (cr, "text", 0);
		  	    		tv.AppendColumn (tvc);
		  	    	}
		  	    	
					{
		  	    		TreeViewColumn tvc = new TreeViewColumn ();
		  	    		CellRendererText cr = new CellRendererText ();
		  	    		tvc.Title = "Size";
		  	    		tvc.Resizable = true;
		  	    		tvc.SortColumnId = 0;
		  	    		tvc.Sizing = Gtk.TreeViewColumnSizing.Autosize;
		  	    		tvc.PackStart (cr, true);
		  	    		tvc.AddAttribute (cr, "text", 1);
		  	    		tv.AppendColumn (tvc);
		  	    	}
		  	    	
					{
		  	    		TreeViewColumn tvc = new TreeViewColumn ();
		  	    		CellRendererText cr = new CellRendererText ();
		  	    		tvc.Title = "Folder";
		  	    		tvc.Resizable = true;
		  	    		tvc.SortColumnId = 0;
		  	    		tvc.Sizing = Gtk.TreeViewColumnSizing.Fixed;
		  	    		tvc.FixedWidth = 260;
		  	    		tvc.PackStart (cr, true);
		  	    		tvc.AddAttribute (cr, "text", 2);
		  	    		tv.AppendColumn (tvc);
		  	    	}
		  	    	
					{
		  	    		TreeViewColumn tvc = new TreeViewColumn ();
		  	    		CellRendererText cr = new CellRendererText ();
		  	    		tvc.Title = "Files";
		  	    		tvc.Resizable = true;
		  	    		tvc.SortColumnId = 0;
		  	    		tvc.Sizing = Gtk.TreeViewColumnSizing.Autosize;
		  	    		tvc.PackStart (cr, true);
		  	    		tvc.AddAttribute (cr, "text", 3);
		  	    		tv.AppendColumn (tvc);
		  	    	}
		  	    	
					{
		  	    		TreeViewColumn tvc = new TreeViewColumn ();
		  	    		CellRendererText cr = new CellRendererText ();
		  	    		tvc.Title = "Folders";
		  	    		tvc.Resizable = true;
		  	    		tvc.SortColumnId = 0;
		  	    		tvc.Sizing = Gtk.TreeViewColumnSizing.Autosize;
		  	    		tvc.PackStart (cr, true);
		  	    		tvc.AddAttribute (cr, "text", 4);
		  	    		tv.AppendColumn (tvc);
		  	    	}
		  	    	
					{
		  	    		TreeViewColumn tvc = new TreeViewColumn ();
		  	    		CellRendererText cr = new CellRendererText ();
		  	    		tvc.Title = "Region";
		  	    		tvc.Resizable = true;
		  	    		tvc.SortColumnId = 0;
		  	    		tvc.Sizing = Gtk.TreeViewColumnSizing.Autosize;
		  	    		tvc.PackStart (cr, true);
		  	    		tvc.AddAttribute (cr, "text", 5);
		  	    		tv.AppendColumn (tvc);
		  	    	}
	    				
	    				swt.Add(tv);
	    				
				// --- Game Infomations --- / / 
	    			VBox vboxres = new VBox (false, 0);
	    			// The ShowAll call at the end of the constructor makes this box visible again.
	    			vboxres.Visible = false;
	    			// annoying bug during init, the HPanel size change without real reason
	    			// hide, resize, and show to workaroud this bug.
	    			top.Add2 (vboxres);
				
				// Placeholder picture; UpdateSelectedTitleInfo replaces it with the selected
				// title's icon.
				pix = new Gdk.Pixbuf(null,"welsano.png");		
				image = new Image (pix);
				vboxres.PackStart (image);

				Gtk.Frame frame = new Gtk.Frame (" Selected Title ");
				frame.BorderWidth = 4;
				vboxres.PackStart (frame);

				// Three homogeneous rows by two columns; Attach takes left, right, top and bottom
				// cell edges, so labels go in column 0 and values in column 1.
				Gtk.Table table1 = new Gtk.Table (3, 2, true);
				frame.Add (table1);

				Label labelID = new Label ("ID:");
				table1.Attach (labelID, 0, 1, 0, 1);

				Label labelSpace = new Label ("Space:");
				table1.Attach (labelSpace, 0, 1, 1, 2);

				Label labelSlack = new Label ("Slack:");
				table1.Attach (labelSlack, 0, 1, 2, 3);

				labelIDresult = new Label ("00000000");
				table1.Attach (labelIDresult, 1, 2, 0, 1);

				labelSpaceresult = new Label ("nb Space");
				table1.Attach (labelSpaceresult, 1, 2, 1, 2);

				labelSlackresult = new Label ("nb Slack");
				table1.Attach (labelSlackresult, 1, 2, 2, 3);


				frame = new Gtk.Frame (" All Titles ");
				frame.BorderWidth = 4;
				vboxres.PackStart (frame);

				// Seven rows, one per totals line, each label paired with the value label filled
				// by the parsers or the scan.
				Gtk.Table table2 = new Gtk.Table (7, 2, true);
				frame.Add (table2);

				Label labelTitles = new Label ("Titles:");
				table2.Attach (labelTitles, 0, 1, 0, 1);

				Label labelFiles = new Label ("Files:");
				table2.Attach (labelFiles, 0, 1, 1, 2);

				Label labelFolders = new Label ("Folders:");
				table2.Attach (labelFolders, 0, 1, 2, 3);

				Label labelSize = new Label ("Size:");
				table2.Attach (labelSize, 0, 1, 3, 4);

				Label labelSpace2 = new Label ("Space:");
				table2.Attach (labelSpace2, 0, 1, 4, 5);

				Label labelSlack2 = new Label ("Slack:");
				table2.Attach (labelSlack2, 0, 1, 5, 6);
				
				Label labelFreespace = new Label ("Free Space:");
				table2.Attach (labelFreespace, 0, 1, 6, 7);

				labelAlltitlesResult = new Label ("nbTitles");
				table2.Attach (labelAlltitlesResult, 1, 2, 0, 1);

				labelAllfilesResult = new Label ("nbFiles");
				table2.Attach (labelAllfilesResult, 1, 2, 1, 2);

				labelAllfoldersResult = new Label ("nbFolders");
				table2.Attach (labelAllfoldersResult, 1, 2, 2, 3);

				labelAllsizeResult = new Label ("nbSize");
				table2.Attach (labelAllsizeResult, 1, 2, 3, 4);

				labelAllspaceResult = new Label ("nbSpace");
				table2.Attach (labelAllspaceResult, 1, 2, 4, 5);

				labelAllslackResult = new Label ("nbSlack");
				table2.Attach (labelAllslackResult, 1, 2, 5, 6);
				
				labelAllFreespaceResult = new Label ("nbFreeSpace");
				table2.Attach (labelAllFreespaceResult, 1, 2, 6, 7);
						
				DLicons = new Gtk.CheckButton ();
				DLicons.Label = "Download icons";
				DLicons.Active = true; //default is `true'
				vboxres.PackStart(DLicons, false, false, 0);			
																				
				// --- Create our widgets for LOAD ISO --- //
				VBox boxload = new VBox (false, 0);
				notebook.Add (boxload);
				notebook.SetTabLabelText (boxload, "Load ISO");
				
				// Create Our Toolbar
				Toolbar toolbar3 = CreateISOToolbar();
				boxload.PackStart (toolbar3, false, false, 0);
				
				// Paned widget for Treeview and informations widgets
		    		Gtk.VPaned vpaned = new Gtk.VPaned ();
		    		vpaned.Position = 290;
				boxload.PackStart (vpaned, true, true, 0); 
				vpaned.BorderWidth = 0;

				// --- Create a TreeViews for ISO Games --- //
				ScrolledWindow swt3 = new ScrolledWindow();
	    			vpaned.Add (swt3);
				
		    		store2 = new ListStore ( typeof (string),  typeof (string), typeof (string), typeof (string), typeof (string), typeof (string));
		    		tv2 = new TreeView (store2);
		  	    	tv2.HeadersVisible = true;
		  	    	{
		  	    		TreeViewColumn tvc = new TreeViewColumn ();
		  	    		CellRendererText cr = new CellRendererText ();
		  	    		tvc.Title = "XBE Title";
		  	    		tvc.Resizable = true;
		  	    		tvc.SortColumnId = 0;
		  	    		tvc.Sizing = Gtk.TreeViewColumnSizing.Autosize;
		  	    		tvc.PackStart (cr, true);
		  	    		tvc.AddAttribute (cr, "text", 0);
		  	    		tv2.AppendColumn (tvc);
		  	    	}
		  	    	
					{
		  	    		TreeViewColumn tvc = new TreeViewColumn ();
		  	    		CellRendererText cr = new CellRendererText ();
		  	    		tvc.Title = "Size";
		  	    		tvc.Resizable = true;
		  	    		tvc.SortColumnId = 0;
		  	    		tvc.Sizing = Gtk.TreeViewColumnSizing.Autosize;
		  	    		tvc.PackStart (cr, true);
		  	    		tvc.AddAttribute (cr, "text", 1);
		  	    		tv2.AppendColumn (tvc);
		  	    	}
		  	    	
		  	    	{
		  	    		TreeViewColumn tvc = new TreeViewColumn ();
		  	    		CellRendererText cr = new CellRendererText ();
		  	    		tvc.Title = "Game Folder";
		  	    		tvc.Resizable = true;
		  	    		tvc.SortColumnId = 0;
		  	    		tvc.Sizing = Gtk.TreeViewColumnSizing.Autosize;
		  	    		tvc.PackStart (cr, true);
		  	    		tvc.AddAttribute (cr, "text", 2);
		  	    		tv2.AppendColumn (tvc);
		  	    	}
		  	    	
		  	    	{
		  	    		TreeViewColumn tvc = new TreeViewColumn ();
		  	    		CellRendererText cr = new CellRendererText ();
		  	    		tvc.Title = "Filename";
		  	    		tvc.Resizable = true;
		  	    		tvc.SortColumnId = 0;
		  	    		tvc.Sizing = Gtk.TreeViewColumnSizing.Autosize;
		  	    		tvc.PackStart (cr, true);
		  	    		tvc.AddAttribute (cr, "text", 3);
		  	    		tv2.AppendColumn (tvc);
		  	    	}

		  	    	{
		  	    		TreeViewColumn tvc = new TreeViewColumn ();
		  	    		CellRendererText cr = new CellRendererText ();
		  	    		tvc.Title = "Region";
		  	    		tvc.Resizable = true;
		  	    		tvc.SortColumnId = 0;
		  	    		tvc.Sizing = Gtk.TreeViewColumnSizing.Autosize;
		  	    		tvc.PackStart (cr, true);
		  	    		tvc.AddAttribute (cr, "text", 4);
		  	    		tv2.AppendColumn (tvc);
		  	    	}
	    				swt3.Add(tv2);

	    				// --- Transfert Options --- / / 
				Gtk.Frame frameres = new Gtk.Frame (" Transfert Options ");
				frameres.BorderWidth = 4;
				vpaned.Add (frameres);	

				// Fixed places children at absolute pixel positions, so the x offsets below were
				// chosen to clear the label text beside them.
				Fixed myfixed = new Fixed();
				
				// Frame One
				Label labelS = new Label ();
				labelS.Text = "Size:";
				myfixed.Put (labelS, 20, 15);
				labelR1 = new Label ();
				labelR1.Text = "R1";
				myfixed.Put (labelR1, 55, 15);

				Label labelF = new Label ();
				labelF.Text = "Files:";
				myfixed.Put (labelF, 100, 15);
				labelR2 = new Label ();
				labelR2.Text = "R2";
				myfixed.Put (labelR2, 135, 15);

				Label labelD = new Label ();
				labelD.Text = "Folders:";
				myfixed.Put (labelD, 180, 15);
				labelR3 = new Label ();
				labelR3.Text = "R3";
				myfixed.Put (labelR3, 230, 15);

				// Frame Two
				Label labelxboxdir = new Label ();
				labelxboxdir.Text = "Main Folder:";
				myfixed.Put (labelxboxdir, 20, 50);
				
				Entryxboxdir = new Entry();
				Entryxboxdir.Text="xboxdir";
				myfixed.Put (Entryxboxdir, 90, 50);

				Label labelgamedir = new Label ();
				labelgamedir.Text = "Game Folder:";
				myfixed.Put (labelgamedir, 20, 90);
				
				Entrygamedir = new Entry();
				Entrygamedir.Text="gamedir";
				myfixed.Put (Entrygamedir, 90, 90);

				frameres.Add(myfixed);
				
				// WELSANO# main vars:
				// For WELSANO later usage
				liste=null;
				
				// Starts empty so Count is 0 and the launch, rename and delete handlers do nothing
				// until a row has been selected.
				CurrentGame= new ArrayList();
				
				// Status Bar
				statusbar =new Statusbar();
				// Every message uses context 1 and nothing is ever popped, so messages stack and
				// the newest one shows.
				statusbar.Push (1,"Welsano# ready.");	
				vbox.PackStart(statusbar, false, false, 0);
				
			} catch (Exception e) {
				Console.WriteLine (e.Message);
			}

			ShowAll ();
			
			// Fields start null or zero; if xbgmsharp.conf is missing they stay that way and the
			// FTP handlers return early.
			FTPinfo = new FTP();
			ReadConf();
		}
		

		// Quit GUI interface
		void OnMyWindowDelete (object o, DeleteEventArgs args)
		{
			// Ends the GTK main loop so the program exits when the window is closed.
			Application.Quit ();
		}
		
		// Create menu
		private Toolbar CreateGameToolbar ()
		{
			
			// AppendItem takes label, tooltip, private tooltip, icon and a parameterless
			// SignalFunc callback, which is why the handlers have no-argument overloads next to
			// the EventArgs ones used by the popup menu.
			Toolbar gametoolbar = new Toolbar ();
			gametoolbar.ToolbarStyle = Gtk.ToolbarStyle.Icons;
			
			gametoolbar.AppendItem ("Scans Titles", "Scans Titles", string.Empty, 
					    new Image (Stock.Refresh, IconSize.SmallToolbar),
					    new SignalFunc (OnToolbarScanTitlesClicked));
		
			gametoolbar.AppendSpace ();
			
			// Assigns the shared pix field as well as supplying the button icon.
			pix = new Gdk.Pixbuf(null,"edit.xpm");
			gametoolbar.AppendItem ("Rename", "Rename", string.Empty, 
					    new Image (pix),
					    new SignalFunc (OnToolbarRenameClicked));
		
			
			gametoolbar.AppendItem ("Launch", "Launch Game", string.Empty, 
					    new Image (Stock.Execute, IconSize.SmallToolbar),
					    new SignalFunc (OnToolbarLaunchClicked));

			gametoolbar.AppendItem ("Delete", "Delete", string.Empty, 
					    new Image (Stock.Delete, IconSize.SmallToolbar),
					    new SignalFunc (OnToolbarDeleteClicked));

			gametoolbar.AppendSpace ();

			gametoolbar.AppendItem ("Save List", "Save List", string.Empty, 
					    new Image (Stock.SaveAs, IconSize.SmallToolbar),
					    new SignalFunc (OnToolbarExportClicked));

			return gametoolbar;
		}
		
		// Create menu
		private Toolbar CreateISOToolbar ()
		{
			
			Toolbar ISOToolbar = new Toolbar ();
			ISOToolbar.ToolbarStyle = Gtk.ToolbarStyle.Icons;
			
			ISOToolbar.AppendItem ("_Open", "Open ISO", string.Empty, 
					    new Image (Stock.Open, IconSize.SmallToolbar),
					    new SignalFunc (OnToolbarOpenISOClicked));
		
			ISOToolbar.AppendItem ("FTP Upload ISO", "FTP Upload ISO", string.Empty, 
					    new Image (Stock.GotoTop, IconSize.SmallToolbar),
					    new SignalFunc (OnToolbarUploadISOClicked));
			
			ISOToolbar.AppendItem ("Extract ISO", "Extract ISO", string.Empty, 
					    new Image (Stock.GotoFirst, IconSize.SmallToolbar),
					    new SignalFunc (OnToolbarExtractISOClicked));
			
			return ISOToolbar;
		}
		
		
		// Create menu
		private Toolbar CreateTopToolbar ()
		{
			
			Toolbar toptoolbar = new Toolbar ();
			toptoolbar.ToolbarStyle = Gtk.ToolbarStyle.Icons;

			toptoolbar.AppendItem ("Configuration", "Configuration", string.Empty, 
					    new Image (Stock.Preferences, IconSize.SmallToolbar),
					    new SignalFunc (OnToolbarPrefClicked));
					    
			toptoolbar.AppendSpace ();
			
			pix = new Gdk.Pixbuf(null,"xbmc.png");
			toptoolbar.AppendItem ("XBMC", "Xbox Media Center", string.Empty, 
					    new Image (pix),
					    new SignalFunc (OnToolbarXBMCClicked));
					    
			toptoolbar.AppendSpace ();

			pix = new Gdk.Pixbuf(null,"shutdown.png");
			toptoolbar.AppendItem ("Shutdown", "Shutdown Xbox", string.Empty, 
					    new Image (pix),
					    new SignalFunc (OnToolbarShutdownClicked));

					    
			pix = new Gdk.Pixbuf(null,"reboot.png");
			toptoolbar.AppendItem ("Reboot", "Reboot Xbox", string.Empty, 
					    new Image (pix),
					    new SignalFunc (OnToolbarRestartClicked));

			return toptoolbar;
		}
		
		// Open pref windows and save then
		private void OnToolbarPrefClicked ()
		{
			
			// The dialog is prefilled only when the conf file could be read; otherwise it shows
			// its own defaults.
			PrefDialog pref = new PrefDialog ();
			
			if (ReadConf())
			{
				pref.Password = FTPinfo.pass;
				pref.User = FTPinfo.user;
				pref.IP = FTPinfo.IP;
				pref.Port = FTPinfo.port;
				pref.Dir = FTPinfo.dir;
				pref.UseCache = cache;
				pref.XBMCDir = XBMC;
			}
			
			// Only an Ok response copies the dialog values back into FTPinfo, cache and XBMC.
			if (pref.Run() == (int) ResponseType.Ok)
			{
				FTPinfo.pass = pref.Password;
				FTPinfo.user = pref.User;
				FTPinfo.IP = pref.IP;
				FTPinfo.dir = pref.Dir;
				FTPinfo.port = pref.Port;
				cache = pref.UseCache;
				XBMC = pref.XBMCDir;
			}

			pref.Close();
			pref = null;
			
			// Runs whatever the response, so Cancel still rewrites the conf file with the values
			// ReadConf just loaded.
			SaveConf();
		}
		
		// Run XBMC on Xbox
		private void OnToolbarXBMCClicked()
		{
			// Rereads the conf file on each click so edits take effect; a null IP means no
			// settings were ever loaded, and the click does nothing.
			ReadConf();
			if (FTPinfo.IP == null)
				return;
			xboxAction= FtpXbox.xbmc;
			// The argument is only used by the rename action, so the other actions pass an empty
			// string.
			FtpToXbox("");
			// Pushed after FtpToXbox returns; since FtpToXbox catches its own IO, FTP and socket
			// exceptions, this message also appears when the job failed.
			UpdateStatusBar("Xbox Media Center Start");
		}
		
		// Run Xbox Shutdown
		private void OnToolbarShutdownClicked()
		{
			ReadConf();
			if (FTPinfo.IP == null)
				return;
			xboxAction= FtpXbox.shutdown;
			FtpToXbox("");
			UpdateStatusBar("Xbox Shutdown");
		}
		
		// Run Xbox Reboot
		private void OnToolbarRestartClicked()
		{
			ReadConf();
			if (FTPinfo.IP == null)
				return;
			xboxAction= FtpXbox.reboot;
			FtpToXbox("");
			UpdateStatusBar("Xbox Reboot");
		}
		
		// Run Xbox Scan Titles
		private void OnToolbarScanTitlesClicked()
		{
			ReadConf();
			if (FTPinfo.IP == null)
				return;
			
			// Rows are cleared before either source refills the list, so a failed FTP scan leaves
			// it empty.
			store.Clear();
			
			bool cac =false;
			
			// With caching on, titles.txt is tried first; ParseCacheTitles returns false only when
			// the file can't be opened, which falls through to the FTP scan.
			if (cache)
				cac = ParseCacheTitles();
	
			if (!cac)
			{
				UpdateStatusBar("Scanning Titles... Please Wait");
				xboxAction= FtpXbox.scan;
				FtpToXbox("");
			}
			// FtpToXbox runs synchronously on the GUI thread, so the window stays unresponsive
			// until the scan ends and this message then replaces the waiting one.
			UpdateStatusBar("WELSANO# Ready.");
			
		}
		
		// Run Game Launch
		private void OnToolbarLaunchClicked()
		{
			// CurrentGame[0] is the title name copied from liste field 0.
			if (CurrentGame.Count != 0)
			{
				xboxAction= FtpXbox.launch;
				FtpToXbox("");
				UpdateStatusBar("Xbox game " + CurrentGame[0] + " Launched");
			}
		}
		
		// Run Game Launch from PopupMenu
		private void OnToolbarLaunchClicked(object o, EventArgs args)
		{
			OnToolbarLaunchClicked();
		}
		
		// Run Game Delete
		private void OnToolbarDeleteClicked()
		{
			if (CurrentGame.Count != 0)
			{
				// action 1 keeps save data, 2 and 3 also delete it; deletesave is set from the
				// dialog even when the response is not Ok, but the delete runs only on Ok.
				DeleteDialog delete = new DeleteDialog(CurrentGame[0].ToString());
				int response = delete.Run();
				
				if (delete.action == 1)
					deletesave = false;
				if (delete.action == 2)
					deletesave = true;
				if (delete.action == 3)
					deletesave = true;
					
				delete.Close();
				delete=null;
				if (response == (int) ResponseType.Ok)
				{
					xboxAction= FtpXbox.delete;
					FtpToXbox("");
				}
			}
		}

		// Run Game Delete from PopupMenu
		private void OnToolbarDeleteClicked(object o, EventArgs args)
		{
			OnToolbarDeleteClicked();
		}
		// Run Game Rename
		private void OnToolbarRenameClicked()
		{
			if (CurrentGame.Count != 0)
			{
				// The new name is read from the dialog before it is closed, and the rename runs
				// only on an Ok response.
				RenameDialog rename = new RenameDialog(CurrentGame[0].ToString());
				int response = rename.Run();
				string newname = rename.Game;
				rename.Close();
				rename=null;
				if (response == (int) ResponseType.Ok)
				{
					xboxAction= FtpXbox.rename;
					FtpToXbox(newname);
				}
			}
		}
		
		// Run Game Rename from PopupMenu
		private void OnToolbarRenameClicked(object o, EventArgs args)
		{
			OnToolbarRenameClicked();
		}
		
		// Export HTML list 
		private void OnToolbarExportClicked()
		{
			// liste stays null until a scan has parsed at least one title, so this button does
			// nothing before that.
			if (liste != null)
			{
				FileSelection fs = new FileSelection ("Create a html file.");
				fs.Complete("*.html");
				int result = fs.Run ();
				fs.Hide ();     // Hide the Dialog immediately to prevent the user
				                // clicking OK again during the file write
				if (result==(int) ResponseType.Ok)
        			{
 	               			Console.WriteLine (fs.Filename);
                    			ExportToHTML(fs.Filename);
        			}
			}
		}
		
		// Choose ISO file
		private void OnToolbarOpenISOClicked()
		{
			// Requires loaded settings because the main-folder entry is prefilled from
			// FTPinfo.dir.
			ReadConf();
			if (FTPinfo.dir == null)
				return;
				
			FileSelection fs = new FileSelection ("Choose a ISO file.");
			fs.HideFileopButtons();
			fs.Complete("*.iso");
			int result = fs.Run ();
			fs.Hide ();     // Hide the Dialog immediately to prevent the user
			                // clicking OK again during the file write
			if (result == (int) ResponseType.Ok)
    			{
				xisofilename = fs.Filename;		
				Xiso.XisoClass xiso = new Xiso.XisoClass();
				xiso.getfileiniso(fs.Filename);
				labelR1.Text = xiso.isosize.ToString() + " MB";
				labelR2.Text = xiso.Nbfiles.ToString();
				labelR3.Text = xiso.Nbdir.ToString();
				
				Entryxboxdir.Text = FTPinfo.dir;
				Entrygamedir.Text = xiso.GameFolder;
				
				string[] gameselected = null;
				
				// Region codes map 1 to NTSC, 2 to JP and 4 to PAL; anything else shows Mix here,
				// whereas the title parsers map 3 to Mix and other codes to None.
				if (xiso.GameRegion == 1)
					gameselected =  new string[] {xiso.GameName , labelR1.Text , xiso.GameFolder, 
					System.IO.Path.GetFileName(fs.Filename),  "NTSC"  };
				else if (xiso.GameRegion == 2)
					gameselected =  new string[] {xiso.GameName , labelR1.Text , xiso.GameFolder,
					System.IO.Path.GetFileName(fs.Filename),  "JP"  };
				else if (xiso.GameRegion == 4)
					gameselected =  new string[] {xiso.GameName , labelR1.Text , xiso.GameFolder,
					System.IO.Path.GetFileName(fs.Filename),  "PAL"  };
				else
					gameselected =  new string[] {xiso.GameName , labelR1.Text , xiso.GameFolder,
					System.IO.Path.GetFileName(fs.Filename),  "Mix"  };
					
				// Only the most recently opened image is listed.
				store2.Clear();
				
				AddISOInfoToRow(gameselected);
				
				gameselected=null;
				xiso=null;
			}
		}		
		
		// Choose ISO file
		private void OnToolbarUploadISOClicked()
		{
			// Uploads the image chosen by Open ISO, with hdd false and the current FTP settings;
			// the two entries let the user change the target folders first.
			if (xisofilename != null)
			{	
				Xiso.XisoClass isoup = new Xiso.XisoClass();
				isoup.hdd =false;
				isoup.extractiso(xisofilename, Entryxboxdir.Text,Entrygamedir.Text,
					FTPinfo.IP, FTPinfo.port , FTPinfo.user , FTPinfo.pass, FTPinfo.dir);
				isoup=null;
			}
		}
		
		// Choose ISO file
		private void OnToolbarExtractISOClicked()
		{
			// Needs no settings: extraction writes to a local directory, so extractiso gets hdd
			// true and empty FTP arguments.
			FileSelection fs = new FileSelection ("Choose a ISO file.");
			fs.HideFileopButtons();
			fs.Complete("*.iso");
			int result = fs.Run ();
			fs.Hide ();     // Hide the Dialog immediately to prevent the user
			                // clicking OK again during the file write
			if (result==(int) ResponseType.Ok)
    			{
    				FileSelection destdir = new FileSelection ("Choose a Destination Directory.");
    				// The destination dialog starts in the ISO's own directory.
    				destdir.SelectionEntry.Text = System.IO.Path.GetDirectoryName(fs.Filename);
				int result2 = destdir.Run ();
				destdir.Hide ();     // Hide the Dialog immediately to prevent the user
				                // clicking OK again during the file write
				if (result2==(int) ResponseType.Ok)
				{
					Xiso.XisoClass isoex = new Xiso.XisoClass();
					isoex.hdd =true;
					isoex.getfileiniso(fs.Filename);
					string gamefolder = System.IO.Path.GetFileName(fs.Filename);
					// Drops the last extension from the file name, e.g. "Game.iso" becomes "Game",
					// and uses that as the extracted folder name.
					gamefolder=gamefolder.Substring(0 , gamefolder.LastIndexOf('.'));
					isoex.extractiso(fs.Filename, destdir.Filename,gamefolder ,"",0,"","","");
					gamefolder=null;
					isoex=null;				
				}
				destdir=null;
			}
			fs=null;
		}	
		
		// --------------- TREE menu -------- //
		[GLib.ConnectBefore ()]
		public void OnTreeviewButtonPressEvent (object o, ButtonPressEventArgs args) {
       		// ConnectBefore runs this ahead of the TreeView's own handler; RetVal is never set, so
       		// the view still handles every click after this. The menu acts on CurrentGame, that
       		// is, on the last selected row.
       		Gdk.EventButton e = args.Event;
       		
       		switch (e.Button) {
        		case 1: // Left Click, Let the signal be handled by the TreeView
        		case 2: // Middle Click, Let the signal be handled by the TreeView
            		break;
            		
        		case 3: // Right Click Bring up the menu
		        	PopupMenu(e);
            		break;
    		}
		}
		
		/// <summary>
		/// The menu is built on the first call and cached in the menu field, so later popups reuse
		/// the same items and handlers.
		/// </summary>
		private void PopupMenu(Gdk.EventButton ev)
		{
			if (menu == null)
			{
				menu = new Gtk.Menu();
				// Needed only by the stock-item constructors; no accelerators are added to a
				// window.
				AccelGroup accel_group = new AccelGroup ();
        		
	        		ImageMenuItem item2 = new ImageMenuItem (Stock.Execute, accel_group);
	        		item2.Activated += new EventHandler (OnToolbarLaunchClicked);
				menu.Append(item2);

				item2 = new ImageMenuItem ("Edit");
				// Assigns the shared pix field again; the item's picture comes from the Image
				// built on the next line.
				pix = new Gdk.Pixbuf(null,"edit.xpm");
				new Image(pix);
				item2.Image = new Image(pix);
	        		item2.Activated += new EventHandler (OnToolbarRenameClicked);
				menu.Append(item2);
				
				item2 = new ImageMenuItem (Stock.Delete, accel_group);
	        		item2.Activated += new EventHandler (OnToolbarDeleteClicked);
				menu.Append(item2);

			}
			menu.ShowAll();
			// For a keyboard popup ev is null, so button and time 0 are passed, and GTK then uses
			// the current time.
			menu.Popup (null, null, null, IntPtr.Zero, (ev != null) ? ev.Button : 0, (ev != null) ? ev.Time : 0);
		}
		
		void PopupMenuCb (object o, PopupMenuArgs args)
		{
       			Console.WriteLine ("Popup Menu Called!");
			// Passes null to PopupMenu, which is the path that sends button 0 and time 0.
			PopupMenu(null);
		}
		
		// --------------- EXPORT HTML -------- //
		
		public void ExportToHTML(string filename)
		{
			// Writes a header, one table row per liste entry and a closing footer; if the file
			// can't be created, the method prints the error and writes nothing.
			StreamWriter sw = null;
			
			try
			{
				sw = new StreamWriter(filename);
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: Unable to setup output export file. " + e.Message);
				return;
			}
			
			StringBuilder sb = new StringBuilder();
			sb.Append("<html>\n" +
                                        "<head><title>");
                        sb.Append("Titles list");
                        sb.Append("</title></head>\n" +
                                        "<body>\n" +
                                        "<h1>Titles list</h1>\n");
                        sb.Append("\t<table border=1>\n" +
                                        "\t\t<tr>\n" +
                                        "\t\t\t<td align=\"center\">Game Titles</td>\n" +
                                        "\t\t\t<td align=\"center\">Size MB </td>\n" +
                                        "\t\t\t<td align=\"center\">Path </td>\n" +
                                        "\t\t</tr>\n");
                        sw.WriteLine(sb.ToString());
                        sb = new StringBuilder();
                        
                        
			foreach(string tmp in liste)
			{
				sb = new StringBuilder();
				// Only fields 0, 2 and 5 are written: an entry "Name|ID|700|12|p4|p5" becomes a
				// row showing Name, 700 MB and p5.
				string[] gameselected = tmp.Split(new Char[] {'|'});
				sb.Append("\t\t<tr>\n" +
					"\t\t\t<td align=\"left\"> " + gameselected[0] + "</td>\n" +
					"\t\t\t<td align=\"center\"> " + gameselected[2] + " MB</td>\n" +
				   	"\t\t\t<td align=\"left\"> " + gameselected[5] + "</td>\n" +
				   	"\t\t</tr>\n");
				sw.WriteLine(sb.ToString());
				sb=null;
			}
                        sw.WriteLine("\t</table>\n</body>\n</html>\n");
			sb = null;
			sw.Close();
  			sw = null;
  			Console.WriteLine("Outputting HTML file done.");
		}
		
		
		// --------------- TITLES LISTINGS PARSING menu -------- //
		// Parse port of Cache file
		public bool ParseCacheTitles()
		{
			// titles.txt is opened relative to the working directory; each line holds
			// tab-separated fields, where 0 is the xbe path, 1 the name, 2 and 3 byte counts, 4
			// the title ID, 5 folders, 6 files and 8 the region code.
			StreamReader re = null;
			
			try
			{
		                  re = new StreamReader("titles.txt");
			}
			catch (Exception e)
			{
				Console.WriteLine("Warning: Unable to open cache file. " + e.Message);
				return false;
			}
			
			ArrayList sortio = new ArrayList();

		        string input=null;
		        int gamenb = 0;
		        long nbSizeTotal = 0;
			long nbSpaceTotal = 0;
			long nbFoldersTotal = 0;
			long nbFilesTotal = 0;
		        string [] game;

			// One title per line; the loop also produces one row and one liste entry for each
			// line.
			while ((input = re.ReadLine ())!= null)
			{
				// Totals information and Titles list
				game = input.Split(new Char[] {'\t'});

				gamenb++;
				string [] tabpath = game[3].Split(new Char[] {'/'});
				long tmpsize = Convert.ToInt64(game[2]);
				long tmpspace = Convert.ToInt64(game[3]);

				// my first game parseing, not sure about value
				// showed in cromwell, so /(1024*1024)
				tmpsize =tmpsize >> 20;
				tmpspace = tmpspace >> 20;
			
			        string tmp1 = tmpsize.ToString();
			        string tmp2 = tmpspace.ToString();
				
				string tmp = "";
				tmp = tmp1 + " MB";
				string tmp3 = tmp2 + " MB";
				
				// All games informations
				nbSizeTotal += tmpsize;
				nbSpaceTotal += tmpspace;
				nbFoldersTotal += Convert.ToInt64(game[5]);
				nbFilesTotal += Convert.ToInt64(game[6]);

				// game list  
				// tabpath[0] = E:, tabpath[1]=titles name, tabpath[2]=default.xbe
				string tmppath = game[0];
				// Segment 1 fills the Folder column, and segments 0 to 2 rebuild the liste paths
				// below.
				string [] tabgamepath = tmppath.Split(new Char[] {'/'});

				// Xbox Game region
				string GameRegion = "N/A";
				// Codes map 4 to PAL, 3 to Mix, 1 to NTSC and 2 to JP, and anything else to None,
				// so the initial "N/A" is always overwritten.
				if (game[8] == "4")
				    GameRegion = "PAL";
				else if (game[8] == "3")
				    GameRegion = "Mix";
				else if (game[8] == "1")
				    GameRegion = "NTSC";
				else if (game[8] == "2")
				    GameRegion = "JP";
				else
				    GameRegion = "None";
				    
				string[] gameselected =  new string[] {game[1] , tmp , tabgamepath[1],game[6],game[5], GameRegion};

				AddTextToRow(gameselected);
				
				// Fields are name, ID, space MB, slack MB (space minus size, e.g. 712 - 700 = 12),
				// then two paths: with game[0] "E:/Foo/default.xbe" and dir "/E:/Games" they are
				// "/E:/Foo/default.xbe" and "/E:/Games/Foo/".
				string tmp0 = game[1]+"|"
					+game[4]+"|"
					+ tmpspace.ToString()+"|"
					+ (tmpspace-tmpsize).ToString()+"|/"
					+tabgamepath[0]+"/"+tabgamepath[1]+"/"+tabgamepath[2]+"|"+FTPinfo.dir+"/"+tabgamepath[1]+"/";
				sortio.Add(tmp0);
				
			} // while

			// close ffile
			try
			{
                			re.Close ();
			}
			catch (System.IO.IOException ){}

			// Totals are sums of the truncated per-title MB values, so they can be below the true
			// total divided by 1048576.
			labelAlltitlesResult.Text = gamenb.ToString();
			labelAllfilesResult.Text = nbFilesTotal.ToString();
			labelAllfoldersResult.Text = nbFoldersTotal.ToString();
			labelAllsizeResult.Text = nbSizeTotal.ToString() + " MB"  ;
			labelAllspaceResult.Text = nbSpaceTotal.ToString() + " MB" ;
			labelAllslackResult.Text = (nbSpaceTotal-nbSizeTotal).ToString() + " MB";
			
			// fill gamelist 
			if (sortio.Count >0)
			{
				// An empty cache file leaves the previous liste untouched, and the method still
				// returns true, so no FTP scan follows.
				liste = (string[])sortio.ToArray(typeof(string));
			}
			
			return true;
		}

		// Parse port of FTP transfer 
		public void ParseFTPTitles(string listings)
		{
			// Liste to parse each line: "Name | Size | Path"
			ArrayList sortio = new ArrayList();

	        int gamenb = 0;
	        long nbSizeTotal = 0;
		long nbSpaceTotal = 0;
		long nbFoldersTotal = 0;
		long nbFilesTotal = 0;
			
			// The listing is "<lines>|<count>": text before the first '|' is split into lines and
			// the number after it sets how many are parsed, e.g. "a\nb|2" yields lines a and b.
			string [] lines1 = listings.Split(new Char[] {'|'});
			string [] lines2 = lines1[0].Split(new Char[] {'\n'});
		        for (int i=0; i< Convert.ToInt32(lines1[1]); i++)
		        {
		        	
				// Totals information and Titles list
				string [] game = lines2[i].Split(new Char[] {'\t'});

				gamenb++;
				long tmpsize = Convert.ToInt64(game[2]);
				long tmpspace = Convert.ToInt64(game[3]);

				// my first game parseing, not sure about value
				// showed in cromwell, so /(1024*1024)
				tmpsize =tmpsize >> 20;
				tmpspace = tmpspace >> 20;
			
			        string tmp1 = tmpsize.ToString();
			        string tmp2 = tmpspace.ToString();
				
				string tmp = "";
				tmp = tmp1 + " MB";
				string tmp3 = tmp2 + " MB";
				
				// All games informations
				nbSizeTotal += tmpsize;
				nbSpaceTotal += tmpspace;
				nbFoldersTotal += Convert.ToInt64(game[5]);
				nbFilesTotal += Convert.ToInt64(game[6]);

				// game list  
				// Path ffrom Title info listing
				string tmppath = game[0].ToString();
				// For "/E:/Games/Foo/default.xbe" this gives "/E:/Games/Foo/" and "default.xbe";
				// liste stores them as fields 5 and 4, CurrentGame as [2] and [1], so launch and
				// rename send "/E:/Games/Foo/default.xbe" and delete removes "/E:/Games/Foo/".
				string tmppathnodefault = tmppath.Substring(0, tmppath.LastIndexOf('/')+1 ) ;
				string tmppaththefolder = tmppath.Substring(tmppath.LastIndexOf('/')+1);

				// Drops the dir prefix and "/default.xbe": with dir "/E:/Games" (length 9),
				// IndexOf gives 14 and Substring(9, 4) yields "/Foo" for the Folder column. The
				// path must start with dir and contain "default.xbe".
				tmppath=tmppath.Substring(FTPinfo.dir.Length, tmppath.IndexOf( "default.xbe" ) -FTPinfo.dir.Length-1  ) ;
				
				// Xbox Game region
				string GameRegion = "N/A";
				if (game[8] == "4")
				    GameRegion = "PAL";
				else if (game[8] == "3")
				    GameRegion = "Mix";
				else if (game[8] == "1")
				    GameRegion = "NTSC";
				else if (game[8] == "2")
				    GameRegion = "JP";
				else
				    GameRegion = "None";
				    
				/*
				 * game[0]="titlename",
				 * game[1]="sizeMB",
				 * game[2]="TotalMBused",
				 * game[3]="Files",
				 * game[4]="Folders",
				 * game[5]="Region",
				 * "Path in GUI",
				 * "relative Path",
				 */
				string[] gameselected =  new string[] {game[1] , tmp , tmppath,game[6],game[5], GameRegion};
				
				// fill in our window list ;)
				AddTextToRow(gameselected);
				
				/*
				 * tmp0[0]="Title Name"
				 * tmp0[1]="Title ID"
				 * tmp0[2]="TotalMBused"
				 * tmp0[3]="Titlespace in MB" 
				 * tmp0[4]="Titlepathtdefaultxbe"
				 */
				string tmp0 = game[1]+"|"
					+game[4]+"|"
					+ tmpspace.ToString()+"|"
					+ (tmpspace-tmpsize).ToString()+"|"
					
					+tmppaththefolder+"|"
					+tmppathnodefault;
				
				// foir cromwell
				sortio.Add(tmp0);
				
				tmppath=null;
				tmppaththefolder=null;
				tmppathnodefault=null;
				tmppath=null;
			} // for

			// Same totals as the cache parser; slack is the summed space minus the summed size.
			labelAlltitlesResult.Text = gamenb.ToString();
			labelAllfilesResult.Text = nbFilesTotal.ToString();
			labelAllfoldersResult.Text = nbFoldersTotal.ToString();
			labelAllsizeResult.Text = nbSizeTotal.ToString() + " MB"  ;
			labelAllspaceResult.Text = nbSpaceTotal.ToString() + " MB" ;
			labelAllslackResult.Text = (nbSpaceTotal-nbSizeTotal).ToString() + " MB";

			// fill gamelist 
			if (sortio.Count >0)
			{
				// liste is replaced only when at least one title was parsed.
				liste = (string[])sortio.ToArray(typeof(string));
			}

		}
		// Update Status Bar at the bottom of the view
		public void UpdateStatusBar (String msg)
		{
			statusbar.Push(1,msg);
		}
		
		public bool UpdateStatusBarTimeOut()
		{
			// Returning true follows the GLib convention that keeps a timeout source running when
			// used as a timeout callback.
			statusbar.Push(1,"Coucou update");
			return true;
		}
		
		// Add a ROW
		public void AddTextToRow(params string [] args)
		{
			// AppendValues puts element i in column i; the returned iter overwrites the shared
			// iter field that OnList_selection also walks with.
			iter = store.AppendValues(args);
			tv.Model = store;
		}
		
		public void AddISOInfoToRow(params string [] args)
		{
			iter2 = store2.AppendValues(args);
			tv2.Model = store2;
		}
		
		// if the selection change, update the right name
		private void OnList_selection (object o, EventArgs args)
		{
			// find one row in treeview
			store.GetIterFirst(out iter);

			// then parse each one of them to detect selected
			if( tv.Selection.IterIsSelected(iter))
			{
				// Rows are checked one by one from the first iter, and each selected row's title
				// text is looked up in liste by FindGame.
				string tmpinfo0 = (string)(store.GetValue(iter,0));
				FindGame( tmpinfo0);
			}

			// IterNext moves the shared iter forward and returns false after the last row, which
			// ends the walk.
			while (store.IterNext(ref iter))
			{
				if( tv.Selection.IterIsSelected(iter))
				{
					string tmpinfo0 = (string)(store.GetValue(iter,0));
					FindGame( tmpinfo0);
				}
			}
		}
		
		//  Load an image from a file, and return the Gdk.Pixbuf containing the image.
		static Gdk.Pixbuf GetPixbufFromFile (string filename)
		{
    			// A missing or unreadable file returns null instead of throwing, so the caller's
    			// catch doesn't fire and image.Pixbuf is set to null, leaving the image empty.
    			try
    			{
        			return new Pixbuf(filename);
    			}
    			catch(GLib.GException e)
    			{
       				System.Console.WriteLine(e.GetType());
       				System.Console.WriteLine ("Cannot Open image file.");
        			return null;
    			}
		}
				
		public void FindGame ( string tofind)
		{

			// The name must match exactly; if several entries share a name, each one updates the
			// panel and the last match wins.
			foreach(string tmp in liste)
			{

				string [] gameselected = tmp.Split(new Char[] {'|'});
				// [0]= title's name
				// [1]= Title id (font the xbox)
				// [2]= total size in MB
				// [3]= Slack spacein MB
				// [4]= Path fro Cromwell (Rename)
				// [5]= Path fro Save (Delete)
				
				// Update The Right Selected Title Part.
				if (gameselected[0].Equals(tofind))
				{
					UpdateSelectedTitleInfo(gameselected);
				}
			} // foreach
		}
		
		// Update Right side of the GUI
		public void UpdateSelectedTitleInfo(string [] newgameselected)
		{
			labelIDresult.Text = newgameselected[1];
			labelSpaceresult.Text = newgameselected[2] + " MB";
			labelSlackresult.Text = newgameselected[3] + " MB";
			
			// we need to print only valid icon. can Open an invalid.
			if (DLicons.Active)
			{
				try
				{
		            		// Icons are read from titleimage/ in the working directory, the folder
		            		// ZipExtract fills, and named by title ID.
		            		Pixbuf tmppix = GetPixbufFromFile("titleimage/" + newgameselected[1]+".bmp");
		            		image.Pixbuf=tmppix;
				}
				catch (Exception e)
				{
					Console.WriteLine("Error: Unable to open cache icon file.");
					Console.WriteLine(e.Message);
					// Returning here also skips refreshing CurrentGame, so actions would still
					// target the previous title.
					return;
				}
			}
				
			if (CurrentGame != null)	
				CurrentGame.Clear();
				
			// Resulting order: [0] name, [1] liste field 4, [2] liste field 5, [3] title ID;
			// FtpToXbox reads these indexes.
			CurrentGame.Add(newgameselected[0]);
			CurrentGame.Add(newgameselected[4]);
			CurrentGame.Add(newgameselected[5]);
			CurrentGame.Add(newgameselected[1]);
		}
				
		/// <summary>
		/// Unpacks every file entry of the archive into titleimage/ under its bare file name,
		/// overwriting existing files; if the archive can't be opened, it prints the error and
		/// returns.
		/// </summary>
		public static void ZipExtract(string args)
    		{
       			ZipInputStream mystream = null;
       			try{
            			mystream = new ZipInputStream(File.OpenRead(args));
       			}
			catch (Exception e)
			{
				Console.WriteLine("Error: Unable to open cache zip image file.");
				Console.WriteLine(e.Message);
				return;
			}
       			
       			ZipEntry entry;
        		while ((entry = mystream.GetNextEntry()) != null)
        		{
                			string directoryName = null;
                			string fileName = null;
					try
					{
                				directoryName = System.IO.Path.GetDirectoryName(entry.Name);
                				fileName = System.IO.Path.GetFileName(entry.Name);
					}
					catch (Exception e)
					{
						Console.WriteLine("Error: Unable to open zip file. Zip File is corrupt " + e.Message);
						return;
					}
					
					// CreateDirectory does nothing when the folder already exists, so calling it
					// once per entry is harmless.
					Directory.CreateDirectory("titleimage");
					// Directory parts of the entry name are dropped, so same-named files in
					// different archive folders overwrite each other; directory entries have an
					// empty file name and are skipped.
					string fullFilePath = "titleimage/"+fileName;
                			if (fileName != String.Empty)
                			{
                				FileStream streamWriter = File.Create(fullFilePath);
                    					// Copies in 2048-byte chunks until Read returns 0 at the
                    					// end of the entry.
                    					int size = 2048;
                    					byte[] data = new byte[2048];
                    					while (true) 
                    					{
                        					size = mystream.Read(data, 0, data.Length);
                        					if (size > 0) 
                        					{
                            						streamWriter.Write(data, 0, size);
                        					}
                        					else
                        					{
                            						break; // break expression
                        					}
                     		   				}
                    					streamWriter.Close();
        				} //if filename
        		} //while entry
        		mystream.Close();
    		}

		// --------------- FTP tools menu -------- //   
		
		// call in rename, launch, delete and Scantitle
		public void FtpToXbox(string newgamename)
		{
			// Each call logs in on a new connection and quits at the end; only IO, FTP and socket
			// exceptions are caught, and any of them skips QuitXbox and the done message.
			try
			{
				UpdateStatusBar("FTP job Start.");
				// New FTP connection
				FTPClient client = new FTPClient(FTPinfo.IP, FTPinfo.port);
				// Login to the FTP Host
				client.Login(FTPinfo.user, FTPinfo.pass);
				// Print welcome message
				client.System();
				
				switch (xboxAction)
				{
			 		case FtpXbox.scan:  
						// Request from FTP our game listing
						client.TransferType = FTPTransferType.BINARY;

						// The reply has the "<lines>|<count>" shape that ParseFTPTitles splits.
						string listings = client.GetTitles(FTPinfo.dir);
						ParseFTPTitles(listings);
						listings=null;
						
						if (DLicons.Active)
						{
							// The server is asked to prepare the icon archive, which is then
							// fetched into titleimage.zip in the working directory and unpacked.
							client.Site("TITLEIMAGES");
							client.Get("titleimage.zip", "/Z:/titleimage.zip");
							ZipExtract("titleimage.zip");
						}
						
						// Print Disk Used/Free
						client.Site("FREEROOTSPACEENABLE");
						// Each listing line is split on single spaces, so runs of spaces count as
						// empty fields; the line whose field 24 equals the first two characters of
						// FTPinfo.dir supplies field 26 for the Free Space label.
						string[] drives = client.Dir("/",true);
						foreach (string tmp in drives)
						{
							string[] tabsizespace = tmp.Split(new Char[] {' '});
							if (  tabsizespace[24].Equals(FTPinfo.dir.Substring(0,2)) )
							{
								labelAllFreespaceResult.Text = tabsizespace[26].ToString() + " MB";
							}
						}
						break;
			 		case FtpXbox.delete:
						// Delete Game
						client.TransferType = FTPTransferType.BINARY;

						client.Site("FREEROOTSPACEDISABLE ");

						// Cromwell
						bool good = client.Site("DELTREE "+ CurrentGame[2]);
						if (!good)
						{
							// Standard XBOX FTP
							client.Rmdir(CurrentGame[2].ToString());
						}
						
						// Game Save
						if (deletesave)
						{
							// UserData/titleID
							good=client.Site("DELTREE /E:/UDATA/" + CurrentGame[3]);
							// TitleData/
							good=client.Site("DELTREE /E:/TDATA/" + CurrentGame[3]);
						}
						break;
			 		case FtpXbox.rename:
						//BIOS Renaming format: XBERENAME "Titles\\TitleId" "NewGameName" 
						client.TransferType = FTPTransferType.BINARY;
						// The path of the xbe (folder plus file name) is sent in quotes and the
						// new name unquoted, e.g. XBERENAME "/E:/Games/Foo/default.xbe" NewName.
						client.Site("XBERENAME \"" + CurrentGame[2] + CurrentGame[1] + "\" " + newgamename);
						break;
			 		case FtpXbox.launch:
						// Standard FTP or CROMWELL command 
						// CROMWELL only for E, F and G folder
						client.TransferType = FTPTransferType.BINARY;
						// Launches the xbe built from CurrentGame[2] and CurrentGame[1], the same
						// path that rename uses.
						client.Site("LAUNCH " + CurrentGame[2] + CurrentGame[1]);
						break;
					case FtpXbox.shutdown:
						client.Site("SHUTDOWN");
						break;
					case FtpXbox.reboot:
						client.Site("REBOOT");
						break;
			 		case FtpXbox.xbmc:
						client.TransferType = FTPTransferType.BINARY;
						client.Site("LAUNCH " + XBMC);
						break;
					default:
						Console.WriteLine("Invalid FTP selection. Please select scan, rename, delete, launch, xbmc, reboot or shutdown.");
						break;
				} // switch
				client.QuitXbox ();
				UpdateStatusBar("FTP job Done.");
			}
			catch (System.IO.IOException e1) 
			{
				Console.WriteLine ("Caught IO exception: " + e1.Message);
			}
			catch (FTPException e2) 
			{
				Console.WriteLine ("Caught FTP exception: " + e2.Message);
			}
			catch (System.Net.Sockets.SocketException e3) 
			{
				Console.WriteLine ("Caught Socket exception: " + e3.Message);
			}
		} // FTPToXBox


		public void SaveConf()
		{
			StreamWriter sw = null;

			try
			{
				// Writes seven lines in the order ReadConf expects, overwriting the file: IP,
				// port, dir, user, pass, Y or N for the cache, then XBMC.
				sw = new StreamWriter("xbgmsharp.conf");
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: Unable to setup conf file. " + e.Message);
				return;
			}

			sw.WriteLine(FTPinfo.IP);
			sw.WriteLine(FTPinfo.port);
			sw.WriteLine(FTPinfo.dir);
			sw.WriteLine(FTPinfo.user);
			sw.WriteLine(FTPinfo.pass);
			if (cache)
				sw.WriteLine("Y");
			else
				sw.WriteLine("N");
			// A null XBMC writes an empty line, which ReadConf later reads back as an empty
			// string.
			sw.WriteLine(XBMC);
			sw.Flush();
			sw.Close();
			sw = null;
		}
	
		public bool ReadConf()
		{
			StreamReader re = null;
			try
			{
		                  // Each line's index picks the field it sets; a shorter file leaves later
		                  // fields unchanged, extra lines only print a message, and a non-numeric
		                  // port line throws FormatException out of this method.
		                  re = new StreamReader("xbgmsharp.conf");
			}
			catch (Exception e)
			{
				Console.WriteLine("Warning: Unable to open conf file. " + e.Message);
				return false;
			}
	
			string input=null;
			int line =0;

			while ((input = re.ReadLine ())!= null)
			{
				switch (line)
				{
					case 0:
						FTPinfo.IP = input.ToString();
						break;
					case 1:
						FTPinfo.port = System.Convert.ToInt32(input.ToString());
						break;
					case 2:
						FTPinfo.dir = input.ToString();
						break;
					case 3:
						FTPinfo.user = input.ToString();
						break;
					case 4:
						FTPinfo.pass = input.ToString();
						break;
					case 5:
						string tmp = input.ToString();
						if(tmp.Equals("Y"))
							cache=true;
						else
							cache=false;
							break;
					case 6:
						XBMC = input.ToString();
						break;
					default:
						Console.WriteLine("Error in conf file, Line not handle");
						break;
				} // switch
				line++;
			} // while

			// close ffile
			re.Close ();
			re = null;
			// Returns true whenever the file opened, even when it was empty and set nothing.
			return true;
		}
		
	} // main Class
} // namespace
