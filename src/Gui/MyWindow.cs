/*
 * Builds and runs a GTK# main window with three notebook tabs: the titles found on a remote
 * console with their totals and free drive space, a batch of disc images queued for transfer, and
 * a timestamped log. Toolbar and context-menu handlers call into FtpToXbox, which reports back
 * through the delegates wired in the constructor. A title scan that misses the cache runs on a
 * worker thread; its EventUpdated event is carried to the GTK main loop by a ThreadNotify, and
 * UpdateSummaryThread refreshes the widgets there. Selecting a title fills CurrentGame, which the
 * launch, rename, delete and export actions read. Image rows live in store2, XisoInfoClass reads
 * each image, and ExtractXiso hands the batch or a single image to a progress dialog.
 */
using Gtk;
using Gdk;
using GLib;
using Glade;
using System;
using System.IO; 
using System.Collections;

using Welsano.Core;
using Welsano.Xiso;
using Parser = Welsano.Core.Parser;

namespace Welsano.Gui
{
	/// <summary>
	/// Window that owns every widget, both list stores and the selected-title state; Ftp_Thread is
	/// the only method here that is started on a separate thread.
	/// </summary>
	public class MyWindow : Gtk.Window
	{

		// class members
        	private const string VERSION = "0.9.1.0-5_dev";
        	private const string NAME = "WELSANO#";
		/// <summary>
		/// Appended once to the log at the end of the constructor, after the program name and
		/// version.
		/// </summary>
		private const string WELCOME = ", Copyright (C) 2004-2006 J. Doe <author@mail.example>. " +
        		"\nIf you have any questions, comments, or suggestions about this program, please feel free to email them to me. " +
        		"\nYou can always find out the latest news about WELSANO# from the official website at http://project-site.example/." +
                        "\nWELSANO# comes with ABSOLUTELY NO WARRANTY; for details, see the COPYING file. " +
                        "\nThis is free software, and you are welcome to redistribute it under certain conditions; for details, see the COPYING file\n";        		

		/// <summary>
		/// Shared with ftpToXbox. The preferences dialog replaces it with a new object, and
		/// OnToolbarPrefClicked then reassigns ftpToXbox.config so that both keep using the same
		/// instance.
		/// </summary>
		public Config config;
        	public FtpToXbox ftpToXbox;
        	private Popup popup;
		/// <summary>
		/// A new thread is created for each scan that has to go over the network; it runs
		/// Ftp_Thread.
		/// </summary>
		private System.Threading.Thread ftp_worker;
		/// <summary>
		/// Created just before the worker starts; EventFtpThread uses it to schedule
		/// UpdateSummaryThread on the main loop, so it has to exist before FtpToXbox raises
		/// EventUpdated.
		/// </summary>
		private ThreadNotify main_notify;
		public  Tooltips tooltips;		

		// private widget
		private HPaned top;
		/// <summary>
		/// Shared cursor into store: AddTextToRow leaves it on the row it just appended, and the
		/// export starts it at the first row.
		/// </summary>
		private TreeIter iter;
	    
		private TreeView tv;
		private Gtk.Image image;
		private Pixbuf pix;

		//Labels
		private Label labelDashboard;		
		// Result Title info
		private Label labelIDresult;
		private Label labelSpaceresult;
		private Label labelSlackresult;
		private Label labelPathresult;
		private Label labelAlltitlesResult;
		private Label labelAllfilesResult;
		private Label labelAllfoldersResult;
		private Label labelAllspaceResult;
		private Label labelAllslackResult;
		private Label labelAllsizeResult;
		// Result drive
		private Label labelResultDriveC;
		private Label labelResultDriveE;
		private Label labelResultDriveF;
		private Label labelResultDriveG;
		/// <summary>
		/// Caption of the G: row, shown or hidden together with labelResultDriveG according to the
		/// active connection's Gdrive flag.
		/// </summary>
		private Label DriveG;

		/// <summary>
		/// Its state is passed to GetTitles on every scan and also decides whether selecting a
		/// title loads a cached title image.
		/// </summary>
		public CheckButton DLicons;

		// Iso
		private TreeIter iter2;
		/// <summary>
		/// Holds the combo entry that is active while its name is copied into the selected batch
		/// rows.
		/// </summary>
		private TreeIter xboxsiter;
		private TreeView tv2 ;
		private Label labelR1;
		private Label labelR2;
		private Label labelR3;
		private Entry Entrygamexbe;
   		private Entry Entrygamedir;
		private Entry Entryxboxdir;
		private Label labelnbbatchentry;
		private Label labelnbbatchsize;
		private Label labelnbbatchfiles;
		
        	/// <summary>
        	/// When checked, a shutdown command is sent after a batch upload that was not
        	/// cancelled.
        	/// </summary>
        	private CheckButton halticons;
        	public TextView textview;

	        /// <summary>
	        /// Buffer of the log view; every AppendText call without an explicit buffer writes
	        /// here.
	        /// </summary>
	        public TextBuffer buf;
        	public Statusbar statusbar;
			
		public Label statuslabelconnexion;
		public Gtk.Image OnLineStatusImg;

		/// <summary>
		/// Selected title as four entries: title, store column 9, store column 10 and ID. An empty
		/// list means nothing is selected, and launch, delete, rename and export test Count before
		/// acting.
		/// </summary>
		public ArrayList CurrentGame = null;
		/// <summary>
		/// Created after the window is shown and reused for every image opened or extracted, so its
		/// counters and mode flag are set again before each read.
		/// </summary>
		private  XisoInfoClass iso = null;
		/// <summary>
		/// Chosen from the delete dialog and passed to DeleteGame; a dialog action other than 1, 2
		/// or 3 leaves the value from the previous delete in place.
		/// </summary>
		private bool deletesave = false;

		// ########################################
		// Constructor
		// ########################################
		public MyWindow () : base ("MyWindow")
		{
			Console.WriteLine("WELSANO#"+VERSION);			
            		// Only the constructor of CheckEnvOs runs; the reference is dropped on the
            		// next line.
            		CheckEnvOs myEnvOs = new CheckEnvOs();
			myEnvOs = null;
			
			// Configure part			
            		config = new Config();
			// The default connection is marked active before its index is read; ac is used again
			// after ShowAll to fill the status label and the G drive visibility.
			config.SetDefaultToActive();
			int ac = config.GetIndexActive();

            		// The popup helper is created before FtpToXbox because FtpToXbox receives it.
            		popup = new Popup(this);
            		ftpToXbox = new FtpToXbox(ref config, popup);

			// notifyViews fills the drive labels, EventUpdated triggers the main-loop refresh,
			// loggerViews appends to the log and StatusViews switches the online icon.
			ftpToXbox.notifyViews 	+= new Notifier(updateLabelResults);
			ftpToXbox.EventUpdated 	+= new EventHandler(EventFtpThread);
			ftpToXbox.loggerViews	+= new Welsano.Core.Logger(LogMsg);
			ftpToXbox.StatusViews	+= new Welsano.Core.UpdateStatus(OnLine);
			
        		// An exception while building widgets is only printed; the constructor still
        		// continues to ShowAll and to the code after it, which uses several of these
        		// widgets.
        		try {
		            // Main window
        		    SetDefaultSize(840, 560);
		            Title = "WELSANO# "+VERSION;
		            DeleteEvent += new DeleteEventHandler (OnMyWindowDelete);
		            BorderWidth = 2;
		            // Loads the window icon as an embedded resource; the null assembly makes the
		            // Pixbuf look it up in the calling assembly.
		            Gdk.Pixbuf icon  = new Gdk.Pixbuf ((System.Reflection.Assembly) null, "xbgmicon.png");
        		    Icon = icon;
			    tooltips = new Tooltips ();
		            VBox MyVBox = new VBox (false, 0);
		            Add (MyVBox);

        		    // toolbar
			    MyToolbar MyTB = new MyToolbar(this);
        		    Toolbar top_tb = MyTB.CreateTopToolbar ();
		            MyVBox.PackStart (top_tb, false, false, 0);

        		    // main body
		            Notebook MyBook = new Notebook ();
		            
        		    // Manage Titles On Xbox
		            VBox GameVBox = new VBox (false, 0);
		            MyBook.Add (GameVBox);
		            MyBook.SetTabLabelText (GameVBox, "Manage Titles On Xbox");
		            MyVBox.PackStart (MyBook, true, true, 0);
		             
        		    // manage game
		            Toolbar GameToolbar = MyTB.CreateGameToolbar ();
		            GameVBox.PackStart (GameToolbar, false, false, 0);
		            top = new HPaned ();
		            // With the 840-pixel default width, a divider at 680 leaves about 160 pixels
		            // for the details panel on the right.
		            top.Position = 680;
		            GameVBox.PackStart (top, true, true, 0);
		            top.BorderWidth = 0;

		            // left side - treeview
		            ScrolledWindow left = new ScrolledWindow ();
		            top.Add1 (left);
		            // Column layout: 0 title, 1 size as a long so that sorting by size is numeric,
		            // 2 folder, 3 files, 4 folders, 5 region, 6 ID, 7 space, 8 slack, 9 XBE, 10
		            // dir. AddTextToRow fills all eleven in this order.
		            store = new ListStore(  typeof (string) ,typeof (long) ,typeof (string),
                                                   	    typeof (string) ,typeof (string) , typeof (string) ,
                                                            typeof (string) ,typeof (string) ,typeof (string) ,
							    typeof (string),typeof (string));

		            tv = new TreeView (store);
			    tv.HeadersVisible = true;
        		    // The button handler catches right-clicks, and the PopupMenu signal covers the
        		    // keyboard menu key; both open the same title menu.
        		    tv.ButtonPressEvent += new ButtonPressEventHandler(OnTreeviewButtonPressEvent);
        		    tv.PopupMenu += new PopupMenuHandler(PopupMenuCb);				
			    // A selection change fills the details panel and rebuilds CurrentGame.
			    tv.Selection.Changed += new  EventHandler(on_List_selection);

						    
				TreeViewColumn tvcTitle = new TreeViewColumn();
			    	CellRendererText cell = new CellRendererText();
				tvcTitle.Title = "Title";
				tvcTitle.Resizable = true;
				// SortColumnId names the model column sorted when this header is clicked.
				tvcTitle.SortColumnId = 0;
				tvcTitle.MinWidth = 100;
				tvcTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcTitle.PackStart(cell, true);
			    	tvcTitle.AddAttribute (cell, "text", 0);
				tv.AppendColumn(tvcTitle);															    

				tvcTitle = new TreeViewColumn();
			    	cell = new CellRendererText();
				tvcTitle.Title = "Size MB";
				tvcTitle.Resizable = true;
				tvcTitle.SortColumnId = 1;
				tvcTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcTitle.PackStart(cell, true);
			    	tvcTitle.AddAttribute (cell, "text", 1);
				tv.AppendColumn(tvcTitle);
								    
			   	tvcTitle = new TreeViewColumn();
			    	cell = new CellRendererText();
			    	tvcTitle.Title = "Folder";
				tvcTitle.Resizable = true;
				tvcTitle.Reorderable = true;
			    	// This header sorts by column 0, the title, not by its own column 2; the Files
			    	// and Folders headers below do the same.
			    	tvcTitle.SortColumnId = 0;
				tvcTitle.MinWidth = 200;
				tvcTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcTitle.PackStart(cell, true);
			    	tvcTitle.AddAttribute (cell, "text", 2);
			    	tv.AppendColumn(tvcTitle);
						    
				tvcTitle = new TreeViewColumn();
			    	cell = new CellRendererText();				
				tvcTitle.Title = "Files";
				tvcTitle.Resizable = true;
				tvcTitle.SortColumnId = 0;
				tvcTitle.Sizing = TreeViewColumnSizing.Autosize;						    
			    	tvcTitle.PackStart(cell, true);
			    	tvcTitle.AddAttribute (cell, "text", 3);
				tv.AppendColumn(tvcTitle);
						    
				tvcTitle = new TreeViewColumn();
			    	cell = new CellRendererText();
				tvcTitle.Title = "Folders";
				tvcTitle.Resizable = true;
				tvcTitle.SortColumnId = 0;
				tvcTitle.MinWidth = 5;
				tvcTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcTitle.PackStart(cell, true);
			    	tvcTitle.AddAttribute (cell, "text", 4);
				tv.AppendColumn(tvcTitle);		
										    
			    	tvcTitle = new TreeViewColumn();
			    	cell = new CellRendererText();
				tvcTitle.Title = "Region";
				tvcTitle.Resizable = true;
				tvcTitle.SortColumnId = 5;
				tvcTitle.MinWidth = 5;
				tvcTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcTitle.PackStart(cell, true);
			    	tvcTitle.AddAttribute (cell, "text", 5);
			    	tv.AppendColumn(tvcTitle);	
							    
				// Columns 6 to 10 are hidden; they exist so that on_List_selection can read ID,
				// space, slack, XBE and dir from the selected row.
				tvcTitle = new TreeViewColumn();
			    	cell = new CellRendererText();
				tvcTitle.Title = "ID";
				tvcTitle.Visible = false;
				tvcTitle.PackStart(cell, true);
			    	tvcTitle.AddAttribute (cell, "text", 6);
				tv.AppendColumn(tvcTitle);
										    
				tvcTitle = new TreeViewColumn();
			    	cell = new CellRendererText();
				tvcTitle.Title = "Space";
				tvcTitle.Visible = false;
				tvcTitle.PackStart(cell, true);
			    	tvcTitle.AddAttribute (cell, "text", 7);
				tv.AppendColumn(tvcTitle);
										    
				tvcTitle = new TreeViewColumn();
			    	cell = new CellRendererText();
				tvcTitle.Title = "Slack";
				tvcTitle.Visible = false;
				tvcTitle.PackStart(cell, true);
			    	tvcTitle.AddAttribute (cell, "text", 8);
				tv.AppendColumn(tvcTitle);
										    
				tvcTitle = new TreeViewColumn();
			    	cell = new CellRendererText();
				tvcTitle.Title = "XBE";
				tvcTitle.Visible = false;
				tvcTitle.PackStart(cell, true);
			    	tvcTitle.AddAttribute (cell, "text", 9);
				tv.AppendColumn(tvcTitle);
										    
				tvcTitle = new TreeViewColumn();
			    	cell = new CellRendererText();
				tvcTitle.Title = "Dir";
				tvcTitle.Visible = false;
				tvcTitle.PackStart(cell, true);
			    	tvcTitle.AddAttribute (cell, "text", 10);
				tv.AppendColumn(tvcTitle);
																	    
			    	left.Add (tv);

	            		// right side - description and stuff
		            	VBox DescrVBox = new VBox (false, 0);
        		    	DescrVBox.Visible = false;
	        		top.Add2 (DescrVBox);
		
				//Labels
        		    	labelDashboard = new Label ("Dashboard");
        		    	DescrVBox.PackStart (labelDashboard);
			    	// Starts with the bundled picture; UpdateSelectedTitleImage swaps in the
			    	// cached image of the selected title.
			    	pix  = new Gdk.Pixbuf ((System.Reflection.Assembly) null, "xbgmsharp.png");
		            	image = new Gtk.Image (pix);
		            	DescrVBox.PackStart (image);
		            	Frame title = new Frame (" Selected Title ");				
				title.BorderWidth = 3;
		            	DescrVBox.PackStart (title);
			    	// Captions go in column 0 and values in column 1; on_List_selection fills the
			    	// ID, space, slack and path values.
			    	Table table = new Table (4,2,true);
		            	table.Homogeneous = true;
				title.Add (table);
			    		Label labelXbe = new Label ("ID: ");
		            		labelXbe.SetAlignment (1, 1);
		            		table.Attach (labelXbe, 0, 1, 0, 1);
			    		Label labelSpace = new Label ("Space:  ");
		            		labelSpace.SetAlignment (1, 2);
		            		table.Attach (labelSpace, 0, 1, 1, 2);
			    		Label labelSlack = new Label ("Slack:  ");
		            		labelSlack.SetAlignment (1, 3);
		            		table.Attach (labelSlack, 0, 1, 2, 3);
			    		Label labelPath = new Label ("Path:  ");
		            		labelPath.SetAlignment (1, 4);
		            		table.Attach (labelPath, 0, 1, 3, 4);

			    		labelIDresult=new Label ("");
				    	labelIDresult.SetAlignment (0, 1);
        		    		table.Attach (labelIDresult, 1, 2, 0, 1);
			    		labelSpaceresult=new Label ("");
				    	labelSpaceresult.SetAlignment (0, 2);
        		    		table.Attach (labelSpaceresult, 1, 2, 1, 2);
				    	labelSlackresult=new Label ("");
				    	labelSlackresult.SetAlignment (0, 3);
        		    		table.Attach (labelSlackresult, 1, 2, 2, 3);
			    		labelPathresult=new Label ("");
				    	labelPathresult.SetAlignment (0, 4);
        		    		table.Attach (labelPathresult, 1, 2, 3, 4);

		            	// These totals are set by updateSummary and decreased by UpdateDeleteInfo
		            	// when a title is deleted.
		            	Frame alltitles = new Frame (" All Titles ");
		            	alltitles.BorderWidth = 3;
		            	DescrVBox.PackStart (alltitles);
			    	Table tablealltitles = new Table (6,2,true);
		            	alltitles.Add (tablealltitles);
			    		Label labelAlltitles = new Label ("Titles:  ");
		            		labelAlltitles.SetAlignment (1, 1);
		            		tablealltitles.Attach (labelAlltitles, 0, 1, 0, 1);
			    		Label labelAllfiles = new Label ("Files:  ");
		            		labelAllfiles.SetAlignment (1, 2);
		            		tablealltitles.Attach (labelAllfiles, 0, 1, 1, 2);
			    		Label labelAllfolders = new Label ("Folders:  ");
		            		labelAllfolders.SetAlignment (1, 3);
		            		tablealltitles.Attach (labelAllfolders, 0, 1, 2, 3);
			    		Label labelAllsize = new Label ("Size:  ");
		            		labelAllsize.SetAlignment (1, 4);
		            		tablealltitles.Attach (labelAllsize, 0, 1, 3, 4);
			    		Label labelAllspace = new Label ("Space:  ");
		            		labelAllspace.SetAlignment (1, 5);
		            		tablealltitles.Attach (labelAllspace, 0, 1, 4, 5);
			    		Label LabelAllslack = new Label ("Slack:  ");
		            		LabelAllslack.SetAlignment (1, 6);
		            		tablealltitles.Attach (LabelAllslack, 0, 1, 5, 6);

			    		labelAlltitlesResult=new Label ("");
				    	labelAlltitlesResult.SetAlignment (0, 1);
        		    		tablealltitles.Attach (labelAlltitlesResult, 1, 2, 0, 1);
			    		labelAllfilesResult=new Label ("");
				    	labelAllfilesResult.SetAlignment (0, 2);
        		    		tablealltitles.Attach (labelAllfilesResult, 1, 2, 1, 2);
				    	labelAllfoldersResult=new Label ("");
				    	labelAllfoldersResult.SetAlignment (0, 3);
        		    		tablealltitles.Attach (labelAllfoldersResult, 1, 2, 2, 3);
			    		labelAllsizeResult=new Label ("");
				    	labelAllsizeResult.SetAlignment (0, 4);
        		    		tablealltitles.Attach (labelAllsizeResult, 1, 2, 3, 4);
				    	labelAllspaceResult=new Label ("");
				    	labelAllspaceResult.SetAlignment (0, 5);
        		    		tablealltitles.Attach (labelAllspaceResult, 1, 2, 4, 5);
			    		labelAllslackResult=new Label ("");
				    	labelAllslackResult.SetAlignment (0, 6);
        		    		tablealltitles.Attach (labelAllslackResult, 1, 2, 5, 6);  

		            	// Filled by updateLabelResults after a scan, or by updateLabelResultsDash
		            	// when the dashboard check fails.
		            	Frame freespace = new Frame (" Free Drive space ");
		            	freespace.BorderWidth = 3;
		            	DescrVBox.PackStart (freespace);
			    	Table tablefreespace = new Table (3,1,true);
		            	freespace.Add (tablefreespace);
			    		Label labelC = new Label ("C:  ");
		            		labelC.SetAlignment (1, 1);
		            		tablefreespace.Attach (labelC, 0, 1, 0, 1);
			    		Label labelE = new Label ("E:  ");
		            		labelE.SetAlignment (1, 2);
		            		tablefreespace.Attach (labelE, 0, 1, 1, 2);
			    		Label labelF = new Label ("F:  ");
		            		labelF.SetAlignment (1, 3);
		            		tablefreespace.Attach (labelF, 0, 1, 2, 3);
			    		// Kept as a field, unlike the other captions, because its visibility
			    		// follows the active connection.
			    		DriveG = new Label ("G:  ");
		            		DriveG.SetAlignment (1, 4);
		            		tablefreespace.Attach (DriveG, 0, 1, 3, 4);

			    		labelResultDriveC=new Label ("");
				    	labelResultDriveC.SetAlignment (0, 1);
        		    		tablefreespace.Attach(labelResultDriveC, 1, 2, 0, 1);
			    		labelResultDriveE=new Label ("");
				    	labelResultDriveE.SetAlignment (0, 2);
        		    		tablefreespace.Attach (labelResultDriveE, 1, 2, 1, 2);
				    	labelResultDriveF=new Label ("");
				    	labelResultDriveF.SetAlignment (0, 3);	
        		    		tablefreespace.Attach (labelResultDriveF, 1, 2, 2, 3);
			    		labelResultDriveG=new Label ("");
				    	labelResultDriveG.SetAlignment (0, 4);
        		    		tablefreespace.Attach (labelResultDriveG, 1, 2, 3, 4);

				// Download Icon Titles
				DLicons = new CheckButton ();
        		    	DLicons.Label = "Download icons";
        		    	DLicons.Active = true;
			    	DescrVBox.PackStart (DLicons, false, false, 0);

        		    	// Load Iso main page
        		    	VBox IsoVBox = new VBox (false, 0);
        		    	MyBook.Add (IsoVBox);
				MyBook.SetTabLabelText (IsoVBox, "Load ISO");
		
				Toolbar IsoToolbar = MyTB.CreateISOToolbar ();
				IsoVBox.PackStart (IsoToolbar, false, false, 0);
			    		            
				VPaned vpaned = new VPaned();
				vpaned.Position = 290;
				IsoVBox.PackStart (vpaned, true, true, 0);
				vpaned.BorderWidth = 0;			    

				ScrolledWindow IsoTreeview = new ScrolledWindow ();
        			vpaned.Add (IsoTreeview);
	
	            		// Column layout, all text: 0 title, 1 size as "N MB", 2 game folder, 3
	            		// file name, 4 region, 5 main folder, 6 files, 7 folders, 8 full path, 9
	            		// total bytes, 10 connection name. RefreshBatchInfo parses columns 1 and
	            		// 6, and ExtractXiso sums column 9.
	            		store2 = new ListStore(  typeof (string), typeof (string),typeof (string),
 	                                                 typeof (string), typeof (string), typeof (string),
                        	                         typeof (string), typeof (string), typeof (string),
							 typeof (string), typeof (string));

				tv2 = new TreeView (store2);
			    	tv2.HeadersVisible = true;
				// A selection change copies the selected row into the size labels, the three
				// entries and the combo.
				tv2.Selection.Changed += new  EventHandler(on_ISOList_selection);
		        	tv2.ButtonPressEvent += new ButtonPressEventHandler(OnTreeviewUploadISOButtonPressEvent);
		        	tv2.PopupMenu += new PopupMenuHandler(PopupMenuIsoCb);
				TreeViewColumn tvcIsoTitle = new TreeViewColumn();
			    	CellRendererText ciso = new CellRendererText();
				tvcIsoTitle.Title = "XBE Title";
				tvcIsoTitle.Resizable = true;
				// Every sortable header of this list sorts by column 0.
				tvcIsoTitle.SortColumnId = 0;
				tvcIsoTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcIsoTitle.PackStart(ciso, true);
			    	tvcIsoTitle.AddAttribute (ciso, "text", 0);
				tv2.AppendColumn(tvcIsoTitle);

				tvcIsoTitle = new TreeViewColumn();
			    	ciso = new CellRendererText();
				tvcIsoTitle.Title = "Size";
				tvcIsoTitle.Resizable = true;
				tvcIsoTitle.SortColumnId = 0;
				tvcIsoTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcIsoTitle.PackStart(ciso, true);
			    	tvcIsoTitle.AddAttribute (ciso, "text", 1);
				tv2.AppendColumn(tvcIsoTitle);
						    
				tvcIsoTitle = new TreeViewColumn();
			    	ciso = new CellRendererText();
				tvcIsoTitle.Title = "Game Folder";
				tvcIsoTitle.Resizable = true;
				tvcIsoTitle.SortColumnId = 0;
				tvcIsoTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcIsoTitle.PackStart(ciso, true);
			    	tvcIsoTitle.AddAttribute (ciso, "text", 2);
				tv2.AppendColumn(tvcIsoTitle);

				tvcIsoTitle = new TreeViewColumn();
			    	ciso = new CellRendererText();
				tvcIsoTitle.Title = "Filename";
				tvcIsoTitle.Resizable = true;
				tvcIsoTitle.SortColumnId = 0;
				tvcIsoTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcIsoTitle.PackStart(ciso, true);
			    	tvcIsoTitle.AddAttribute (ciso, "text", 3);
				tv2.AppendColumn(tvcIsoTitle);

				tvcIsoTitle = new TreeViewColumn();
			    	ciso = new CellRendererText();
				tvcIsoTitle.Title = "Region";
				tvcIsoTitle.Resizable = true;
				tvcIsoTitle.SortColumnId = 0;
				tvcIsoTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcIsoTitle.PackStart(ciso, true);
			    	tvcIsoTitle.AddAttribute (ciso, "text", 4);
				tv2.AppendColumn(tvcIsoTitle);

				tvcIsoTitle = new TreeViewColumn();
			    	ciso = new CellRendererText();
				tvcIsoTitle.Title = "Xbox Folder";
				tvcIsoTitle.Visible = true;
				tvcIsoTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcIsoTitle.PackStart(ciso, true);
			    	tvcIsoTitle.AddAttribute (ciso, "text", 5);
				tv2.AppendColumn(tvcIsoTitle);
						
				tvcIsoTitle = new TreeViewColumn();
			    	ciso = new CellRendererText();
				tvcIsoTitle.Title = "files";
				tvcIsoTitle.Visible = false;
				tvcIsoTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcIsoTitle.PackStart(ciso, true);
			    	tvcIsoTitle.AddAttribute (ciso, "text", 6);
				tv2.AppendColumn(tvcIsoTitle);
									    
				tvcIsoTitle = new TreeViewColumn();
			    	ciso = new CellRendererText();
				tvcIsoTitle.Title = "folders";
				tvcIsoTitle.Visible = false;
				tvcIsoTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcIsoTitle.PackStart(ciso, true);
			    	tvcIsoTitle.AddAttribute (ciso, "text", 7);
				tv2.AppendColumn(tvcIsoTitle);

				tvcIsoTitle = new TreeViewColumn();
			    	ciso = new CellRendererText();
				tvcIsoTitle.Title = "xisofullfilename";
				tvcIsoTitle.Visible = false;
				tvcIsoTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcIsoTitle.PackStart(ciso, true);
			    	tvcIsoTitle.AddAttribute (ciso, "text", 8);
				tv2.AppendColumn(tvcIsoTitle);

				tvcIsoTitle = new TreeViewColumn();
			    	ciso = new CellRendererText();
				tvcIsoTitle.Title = "iso.totfilesize";
				tvcIsoTitle.Visible = false;
				tvcIsoTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcIsoTitle.PackStart(ciso, true);
			    	tvcIsoTitle.AddAttribute (ciso, "text", 9);
				tv2.AppendColumn(tvcIsoTitle);
									    
				tvcIsoTitle = new TreeViewColumn();
			    	ciso = new CellRendererText();
				tvcIsoTitle.Title = "Xbox Connection";
				tvcIsoTitle.Visible = true;
				tvcIsoTitle.Sizing = TreeViewColumnSizing.Autosize;
			    	tvcIsoTitle.PackStart(ciso, true);
			    	tvcIsoTitle.AddAttribute(ciso, "text", 10);
				tv2.AppendColumn(tvcIsoTitle);
						    
				IsoTreeview.Add(tv2);			    		
			    		            
			    	HBox hbox = new HBox (false, 0);
				vpaned.Add (hbox);

				Frame Transfert = new Frame (" Transfert Options ");
				Transfert.BorderWidth = 5;
				hbox.PackStart (Transfert,true,true,5);

				VBox TransfertVbox = new VBox (false, 0);
				TransfertVbox.BorderWidth = 5;

				HBox hbox1 = new HBox (false, 0);				
			    	Label label1 = new Label();
			    		label1.Text = "Size:";
			    		hbox1.PackStart(label1,false,true,5);
			    	labelR1 = new Label();
			    		labelR1.Text ="R1";
			    		hbox1.PackStart(labelR1,false,true,5);
			    	Label label2 = new Label();
			    		label2.Text ="Files:";
			    		hbox1.PackStart(label2,false,true,5);
			    	labelR2 = new Label();
			    		labelR2.Text ="R2";
			    		hbox1.PackStart(labelR2,false,true,5);
			    	Label label3 = new Label();
			    		label3.Text ="Folders:";
			    		hbox1.PackStart(label3,false,true,5);
			    	labelR3 = new Label();
			    		labelR3.Text ="R3";
			    		hbox1.PackStart(labelR3,false,true,5);			    		
			    		TransfertVbox.PackStart(hbox1,true,true,0);
			    	
			    	HBox hbox2 = new HBox (false, 0);
			    	Label labelgamexbe = new Label();
			    		labelgamexbe.Text ="New Title:";
			    		hbox2.PackStart(labelgamexbe,false,false,5);
			    	// Pressing Enter writes the entry text into column 0 of each selected batch
			    	// row; MaxLength 42 limits the title length.
			    	Entrygamexbe = new Entry ();
			    		Entrygamexbe.Text = "xbename";
			   		Entrygamexbe.Activated += new EventHandler(OnEntrygamexbeActivated);
	        			tooltips.SetTip (Entrygamexbe," Press Enter to valid ", "");
			    		Entrygamexbe.MaxLength = 42;
			    		Entrygamexbe.WidthRequest = 255;
			    		hbox2.PackStart(Entrygamexbe,false,false,10);
			    		TransfertVbox.PackStart(hbox2,true,true,0);

			     	HBox hbox3 = new HBox (false, 0);
			    	Label labelxboxdir = new Label();
			    		labelxboxdir.Text ="Main Folder:";
			    		hbox3.PackStart(labelxboxdir,false,false,5);
			    	Entryxboxdir = new Entry ();
			    		Entryxboxdir.Text = "xboxdir";
             				// Pressing Enter writes the text into column 5 of each selected row.
             				Entryxboxdir.Activated += new EventHandler(OnEntryxboxdirActivated);
	        			tooltips.SetTip (Entryxboxdir," (Evolution-X: 'E', XBMC: 'E:', Avalaunch: 'E:') Press Enter to valid", "");
			    		Entryxboxdir.WidthRequest = 255;
			    		hbox3.PackStart(Entryxboxdir,false,false,10);
			     		TransfertVbox.PackStart(hbox3,true,true,0);

			     	HBox hbox4 = new HBox (false, 0);
			    	Label labelgamedir = new Label ();
			    		labelgamedir.Text ="Game Folder:";
			    		hbox4.PackStart(labelgamedir,false,false,5);
			    	Entrygamedir = new Entry ();
			    		Entrygamedir.Text = "gamedir";
						   		// Pressing Enter writes the text into column 2 of each selected
						   		// row; MaxLength 42 limits the folder name.
						   		Entrygamedir.Activated += new EventHandler(OnEntrygamedirActivated);
	        			tooltips.SetTip (Entrygamedir," Press Enter to valid ", "");
			    		Entrygamedir.MaxLength = 42;
			    		Entrygamedir.WidthRequest = 255;
			    		hbox4.PackStart(Entrygamedir,false,false,10);
			    	Label labelXboxsCombo = new Label();
			    		labelXboxsCombo.Text ="To Xbox:";
			    		hbox4.PackStart(labelXboxsCombo,false,false,5);
   					// Stays hidden until an image is opened; GenerateXboxsConnectionCombo fills it
   					// from the configured connections.
   					XboxsConnectionCombo = new Gtk.ComboBox();
			    		hbox4.PackStart(XboxsConnectionCombo,false,false,10);
			    		TransfertVbox.PackStart(hbox4,false,false,0);
			     	
				Transfert.Add(TransfertVbox);

				Frame batchiso = new Frame (" Batch Info ");
				batchiso.BorderWidth = 5;
				hbox.PackStart (batchiso,false,true,5);

				VBox BatchisoVbox = new VBox (false, 0);
				batchiso.Add (BatchisoVbox);

			    	Table tablebatchiso = new Table (3,2,true);
		            	tablebatchiso.Homogeneous = true;
				BatchisoVbox.PackStart (tablebatchiso,true,true,5);
			    		Label nbbatchentry = new Label("Batch Entry: ");
		            		nbbatchentry.SetAlignment (1, 1);
		            		tablebatchiso.Attach (nbbatchentry, 0, 1, 0, 1);
			    		Label nbbatchsize = new Label("Batch Size: ");
		            		nbbatchsize.SetAlignment (1,2);
		            		tablebatchiso.Attach (nbbatchsize, 0, 1, 1, 2);
			    		Label nbbatchfiles = new Label("Batch Files: ");
		            		nbbatchfiles.SetAlignment (1, 3);
		            		tablebatchiso.Attach (nbbatchfiles, 0, 1, 2, 3);

			    		// Placeholder texts until RefreshBatchInfo writes the real counts.
			    		labelnbbatchentry =new Label ("nbBatchEntry");
				    	labelnbbatchentry.SetAlignment (0, 1);
        		    		tablebatchiso.Attach (labelnbbatchentry, 1, 2, 0, 1);
			    		labelnbbatchsize =new Label ("nbBatchSize");
				    	labelnbbatchsize.SetAlignment (0, 2);
        		    		tablebatchiso.Attach (labelnbbatchsize, 1, 2, 1, 2);
				    	labelnbbatchfiles =new Label ("nbBatchFiles");
				    	labelnbbatchfiles.SetAlignment (0, 3);
        		    		tablebatchiso.Attach (labelnbbatchfiles, 1, 2, 2, 3);			  
				// Read by OnToolbarUploadISOClicked after a finished batch.
				halticons = new CheckButton ();
        		    	halticons.Label = "Shutdown XBOX After Transfert";
				halticons.Active = false;
			    	BatchisoVbox.PackStart(halticons,true,true,5);

        		    	// Log view
        		    	VBox LogVBox = new VBox (false, 0);
        		    	MyBook.Add (LogVBox);
				MyBook.SetTabLabelText (LogVBox, "Log view");
		
				Toolbar LogToolbar = MyTB.CreateLogToolbar ();
				LogVBox.PackStart (LogToolbar, false, false, 0);
			    	
				Frame log = new Frame (" Log Messages ");
				log.BorderWidth = 4;
				LogVBox.PackStart(log,true,true,0);
							    		            
				ScrolledWindow logwindow = new ScrolledWindow ();
				logwindow.Show ();
        			log.Add (logwindow);

				// Read-only view; text only reaches it through the AppendText methods.
				textview = new TextView();
				buf = textview.Buffer;
				textview.Editable = false;
	   			logwindow.Add(textview);

			    	// Created empty so that the handlers can test Count before any title has been
			    	// selected.
			    	CurrentGame  = new ArrayList ();
			
				//
			    	// The statusbar
			    	//
				statusbar = new Statusbar ();
			    	// Every status message in this class is pushed with context id 1.
			    	statusbar.Push (1, "Welsano# ready.");
			    	statusbar.Homogeneous = false;
			    	statuslabelconnexion = new Label (" My Xbox ");	   
			    	// The label sits in an EventBox because a plain Label has no window of its own
			    	// to receive button presses.
			    	EventBox statuslabelconnexionevent = new EventBox();
			    	statuslabelconnexionevent.Add (statuslabelconnexion);
				statuslabelconnexionevent.ButtonPressEvent += new ButtonPressEventHandler(OnLabelButtonPressEvent);		    
			    	tooltips.SetTip (statuslabelconnexionevent," Select Active Connection ", "");
			    	statusbar.PackStart(statuslabelconnexionevent,false,false,0);
				// Shows the stock No icon until OnLine reports a live connection.
				OnLineStatusImg = new Gtk.Image (Stock.No,IconSize.SmallToolbar);
			    	statusbar.PackStart(OnLineStatusImg,false,false,0);
			    	MyVBox.PackStart(statusbar, false, false, 0);
						    
		    }
		    catch (Exception e) {
			Console.WriteLine (e.Message);
		}

		// ShowAll makes every child visible, so the entries, the combo and the dashboard label can
		// only be hidden after it.
		ShowAll ();
		this.Present ();

		iso = new XisoInfoClass();

		AppendText("WELSANO# "+VERSION+" "+WELCOME);

		// Uses the active index read before the widgets were built.
		statuslabelconnexion.Text = config.xboxs[ac].name;
		DriveG.Visible = config.xboxs[ac].Gdrive;
		labelResultDriveG.Visible = config.xboxs[ac].Gdrive;
		Entrygamexbe.Hide();
		Entrygamedir.Hide();
		Entryxboxdir.Hide();
		labelDashboard.Hide();
		XboxsConnectionCombo.Hide();
	   } // End constructor here!!!
	     
	   void OnMyWindowDelete (object o, DeleteEventArgs args) {

        	// Quit stops the GTK loop, and Environment.Exit ends the process even if the worker
        	// thread is still running.
        	Application.Quit ();
		System.Environment.Exit(0);
	   }

	///////////////////////////////////////////////////////////////////////////
	// Main toolbar part
	///////////////////////////////////////////////////////////////////////////
	public void OnToolbarPrefClicked () {
		// The dialog works on its own config; it is adopted only when the dialog returns OK.
		PrefGladeDialog MyPrefGlade = new PrefGladeDialog ();
        	if ((int) ResponseType.Ok == MyPrefGlade.Run()) {
            		config = MyPrefGlade.config;
			// Same steps as in the constructor: mark the default connection active, then refresh
			// the status label and the G drive visibility from it.
			config.SetDefaultToActive();
			int ac = config.GetIndexActive();
			statuslabelconnexion.Text = config.xboxs[ac].name;
			DriveG.Visible = config.xboxs[ac].Gdrive;
			labelResultDriveG.Visible = config.xboxs[ac].Gdrive;

            		// Hands the new object to FtpToXbox so that both sides keep sharing one
            		// config.
            		ftpToXbox.config = config;
		}
        	MyPrefGlade = null;
	}

	public void OnToolbarXBMCClicked () {
	    try {
		// Sends a command that does not need a selected title; on failure the error is shown in a
		// popup and no log line is written.
		ftpToXbox.ActionNotOnGame(FtpToXbox.Action.xbmc);
		AppendText("Xbox Media Center Start");
	    } catch (Exception e) {
		Console.WriteLine("Exception (in MyWindow): " + e.Message);
		popup.Error(e.Message);
	    }
	}

	public void OnToolbarShutdownClicked () {
	    try {
		ftpToXbox.ActionNotOnGame(FtpToXbox.Action.shutdown);
		AppendText("Xbox Shutdown");
	    } catch (Exception e) {
		Console.WriteLine("Exception (in MyWindow::OnToolbarShutdownClicked): " + e.Message);
		popup.Error(e.Message);
	    }
 	}

	public void OnToolbarRestartClicked () {
	    try {
	    	ftpToXbox.ActionNotOnGame(FtpToXbox.Action.reboot);
		AppendText("Xbox Reboot");
	    } catch (Exception e) {
		Console.WriteLine("Exception (in MyWindow::OnToolbarRestartClicked): " + e.Message);
		popup.Error(e.Message);
	    }
 	}

	public void OnToolbarAboutClicked () {
	    // The dialog is run modally and closed as soon as Run returns.
	    AboutDialog MyAD = new AboutDialog (this, VERSION);
	    Console.WriteLine("Got AboutDialog");
	    MyAD.Run ();
	    MyAD.Close();
	    MyAD = null;	
 	}

	/// <summary>
	/// Tries the title cache first when it is enabled; only if that yields no titles does it check
	/// the dashboard and start a background scan.
	/// </summary>
	public void OnToolbarScanTitlesClicked () {
	    
		// Clears the list before either path fills it again, so repeated scans don't duplicate
		// rows.
		store.Clear();
		if (config.cachetitles) {
	    	 	Console.WriteLine("Use cache, parse it...");
		    	AppendText("Use cache to list Xbox Game");
		    	ftpToXbox.GetTitlesCached();
		    	// The cache counts as a hit only with at least one title and a non-null info list;
		    	// then the summary is filled directly and no thread is started.
		    	if ((Convert.ToInt32(ftpToXbox.gameSummary.nbTitles) >=1) && ((ftpToXbox.gameSummary.info != null))) {
			    	updateSummary(ftpToXbox.gameSummary);
			    	return;
		    	} else
			    	Console.WriteLine("Use cache but NOT Found launch FTP");
		}

		// Reached when caching is off or the cache produced no titles.
		if ((Convert.ToInt32(ftpToXbox.gameSummary.nbTitles) <1) || (config.cachetitles == false)) {
		    try {
			labelDashboard.Visible = true;
	    		// If the dashboard check fails, whatever free-space values came back are shown,
	    		// the error appears in a popup, the message goes into the dashboard label and no
	    		// thread is started.
	    		if (ftpToXbox.CheckDashboard() == false)
		    		{updateLabelResultsDash(ftpToXbox.Rootspace); popup.Error(ftpToXbox.MsgError);
				labelDashboard.Text = ftpToXbox.Msg; return;}
	    		labelDashboard.Text =  ftpToXbox.Msg;
			
		    } catch (Exception e) {
			Console.WriteLine("Exception (in MyWindow::OnToolbarScanTitlesClicked): " + e.Message);
			popup.Error(e.Message);
			return;
		    }
		    // main_notify is replaced on every scan and created before Start, so EventFtpThread
		    // always finds it once the worker is running.
		    System.Threading.ThreadStart ftp_start = new System.Threading.ThreadStart(Ftp_Thread);
		    ftp_worker = new System.Threading.Thread(ftp_start);
		    main_notify = new ThreadNotify (new ReadyEvent (UpdateSummaryThread));
		    ftp_worker.Start();
		}
	}

	/// <summary>
	/// May be raised from the worker thread, so it touches no widgets and only asks the main loop
	/// to run UpdateSummaryThread.
	/// </summary>
	public void EventFtpThread(object sender, EventArgs args)
	{
		Console.WriteLine("In EventFtpThread");
		main_notify.WakeupMain ();
	}

	/// <summary>
	/// Runs on the main loop and maps the current FtpToXbox action to a status message; on ready it
	/// fills the lists, on error it shows a popup, and it always refreshes the online icon.
	/// </summary>
	private void UpdateSummaryThread()
	{
	    	Console.WriteLine("In UpdateSummaryThread");
		if (ftpToXbox.action == FtpToXbox.Action.image)
	    		{statusbar.Push (1, "Getting Images....");}
		else if (ftpToXbox.action == FtpToXbox.Action.scan)
	    		{statusbar.Push (1, "Scanning Titles....");}
		else if (ftpToXbox.action == FtpToXbox.Action.allfreespace)
	    		{statusbar.Push (1, "Getting FreeSpace for all Drive....");}
		else if (ftpToXbox.action == FtpToXbox.Action.freespace)
	    		{statusbar.Push (1, "Getting FreeSpace for Game Drive....");}
		else if (ftpToXbox.action == FtpToXbox.Action.refresh)
	    		{statusbar.Push (1, "Refreshing Game Menu....");}
		else if (ftpToXbox.action == FtpToXbox.Action.connect) {
		    	int ac = config.GetIndexActive();
	    		statusbar.Push (1, "Connecting to " + config.xboxs[ac].name + " with IP " + config.xboxs[ac].ip + "....");
		}
		else if (ftpToXbox.action == FtpToXbox.Action.ready) {
	    		statusbar.Push (1, "WELSANO# Ready.");
	    		// Done is cleared by Ftp_Thread at the start of each scan, so the lists are filled
	    		// once per scan even when ready is seen on several wake-ups.
	    		if (((ftpToXbox.gameSummary.nbTitles != 0 && ftpToXbox.Rootspace  != null) && (ftpToXbox.Done == false))) {
		      		updateSummary(ftpToXbox.gameSummary);
		      		updateLabelResults(ftpToXbox.Rootspace);
		      		ftpToXbox.Done = true;
	    		}
	    		LogMsg(ftpToXbox.Msg);
        	}
		else if (ftpToXbox.action == FtpToXbox.Action.error) {
	    		statusbar.Push (1, "WELSANO# Error.");
	    		popup.Error(ftpToXbox.MsgError);
	    		// Resetting the action to ready keeps a later wake-up from showing the same error
	    		// popup again.
	    		ftpToXbox.action = FtpToXbox.Action.ready;
		}
	    	OnLine(ftpToXbox.Online);
	    	// Draws the new status before returning by handling the GTK events already queued.
	    	while (Application.EventsPending ()) 
	        	Application.RunIteration ();
        }

	// This method is run in a worker thread
	private void Ftp_Thread() {
	    try {
          	Console.WriteLine("In Ftp_Thread");
          	// Clearing Done allows UpdateSummaryThread to fill the lists for this scan; In_Thread
          	// tells FtpToXbox that it is running on the worker.
          	ftpToXbox.Done = false;
          	ftpToXbox.In_Thread = true;
	    	// Reads the icon checkbox from the worker thread and passes its state to the network
	    	// scan.
	    	ftpToXbox.GetTitles(DLicons.Active); // Worker process - ftp, scan,images...
          	ftp_worker.Abort();
          	ftpToXbox.In_Thread = false;
		// Both the normal path and the exception path leave Online false and the action on ready,
		// so later wake-ups show the ready state and the offline icon.
		ftpToXbox.Online = false;
		ftpToXbox.action = FtpToXbox.Action.ready;
          	Console.WriteLine("End Ftp_Thread");
            } catch (Exception e) {
                // Exceptions from the scan only reach the console; the user sees the state that
                // UpdateSummaryThread shows next.
                Console.WriteLine("Exception (in MyWindow::Ftp_Thread): " + e.Message);
		ftpToXbox.Online = false;
		ftpToXbox.action = FtpToXbox.Action.ready;
            	ftp_worker.Abort();
          	ftpToXbox.In_Thread = false;
            }	
	}

	public void OnToolbarLaunchClicked(){

	    // Needs a selected title; the four CurrentGame entries are printed and the whole list goes
	    // to LaunchGame.
	    if (CurrentGame.Count != 0)
	    {
	    	Console.WriteLine(CurrentGame[0]);
		Console.WriteLine(CurrentGame[1]);
		Console.WriteLine(CurrentGame[2]);
		Console.WriteLine(CurrentGame[3]);
	    	if (ftpToXbox.LaunchGame(CurrentGame)) {
                	// Feedback is given only when LaunchGame returns true.
                	popup.Info(CurrentGame[0] + " Launched");
			AppendText(CurrentGame[0] + " Launched");
			}
	    }
	}

	/// <summary>
	/// Wraps the method in the EventHandler signature so that the title menu can call it.
	/// </summary>
	public void OnToolbarLaunchClicked(object o,EventArgs args){OnToolbarLaunchClicked();}

	public void OnToolbarDeleteClicked(){
	    if (CurrentGame.Count != 0) {
	    	Console.WriteLine(CurrentGame[2]);
	    	// The dialog shows the title in CurrentGame[0]; its action value picks whether save
	    	// data are deleted as well.
	    	DeleteDialog MyDD = new DeleteDialog(CurrentGame[0].ToString());
            	int response = MyDD.Run();
		Console.WriteLine("Got DeleteDialog");
		
		if (MyDD.action == 1) {deletesave = false;}
		if (MyDD.action == 2) {deletesave = true;}
		if (MyDD.action == 3) {deletesave = true;}
		MyDD.Close();
            	MyDD = null;
           	// Thanks to the short-circuit, DeleteGame runs only when the dialog returned OK; on
           	// success the row is removed and the totals are reduced.
           	if (response == (int) ResponseType.Ok && ftpToXbox.DeleteGame(CurrentGame, deletesave)){
			AppendText("Game " +CurrentGame[0].ToString() + " deleted");
			UpdateDeleteInfo(CurrentGame[0].ToString()); }
	    }
	}
	
	/// <summary>
	/// EventHandler wrapper used by the title menu.
	/// </summary>
	private void OnToolbarDeleteClicked(object o,EventArgs args){OnToolbarDeleteClicked();}

	public void OnToolbarRenameClicked(){
	   if (CurrentGame.Count != 0) {
	    	// The dialog starts with the current title; the new name is read before the dialog is
	    	// closed.
	    	RenameDialog MyRG = new RenameDialog(CurrentGame[0].ToString());
            	int response = MyRG.Run();
		Console.WriteLine("Got RenameDialog");
		string newname = MyRG.Game;
		Console.WriteLine("New name: "+newname);
		MyRG.Close();
            	MyRG = null;
           	if (response == (int) ResponseType.Ok) {
			// RenameGame runs only on OK; the list row keeps its old title until the next scan.
			if (ftpToXbox.RenameGame(CurrentGame, newname))
			AppendText("Game " +CurrentGame[0].ToString() + " rename to " +newname);
			} 
	    }
	}
	
	/// <summary>
	/// EventHandler wrapper used by the title menu.
	/// </summary>
	private void OnToolbarRenameClicked(object o,EventArgs args){OnToolbarRenameClicked();}

	public void OnToolbarExportClicked(){	
	   // Requires a selected title, even though the export writes every row of the list.
	   if (CurrentGame.Count != 0) {
		MyChooserDialog MyCD = new MyChooserDialog(this);	        		
		ResponseType res = MyCD.SaveAsDialog("Export Game List to Html.", true);
		MyCD.Hide();
	    	if (res == ResponseType.Ok && MyCD.FileName.Length != 0) {
			Console.WriteLine(MyCD.FileName);

			Welsano.Additional.ExportGladeDialog MyED = new Welsano.Additional.ExportGladeDialog(this);
			// The dialog returns one flag per column, deciding which columns go into the HTML
			// file.
			bool[] columns = MyED.Run();
			MyED.Close();
			// Positions the shared iter on the first row so the exporter can walk the whole list.
			store.GetIterFirst(out iter);
			ExportTo ExportHtml = new ExportTo(popup, store, iter, columns);
			ExportHtml.HTML(MyCD.FileName);
			ExportHtml = null;
		}
		MyCD.Close();
		MyCD = null;
	}	
   
 	}

	//
	// Load Iso method OnToolbar...
	//
	public void OnToolbarOpenISOClicked() {
        
		MyChooserDialog MyCD = new MyChooserDialog(this);

		ResponseType res = MyCD.OpenFileDialog("Choose a ISO file.");
		Console.WriteLine ("FileChooserDialog filename = '{0}'", MyCD.FileName);  
     	
	    	if (res == ResponseType.Ok && MyCD.FileName.Length != 0)
	    	{
			// Setting xbe to true selects upload mode in ExtractXiso; the counters are zeroed
			// before getfileiniso fills them.
			iso.xisofilename = MyCD.FileName;
			MyCD.Hide();
	    		iso.xbe = true;
	    		iso.Nbfiles = 0;
	    		iso.Nbdir = 0;
	    		iso.totfilesize = 0;
            		// A read failure shows ErrMsg together with the exception text, and no row is
            		// added.
            		try { iso.getfileiniso(); }
            		catch (Exception e) {
            			Console.WriteLine("Exception (in MyWindow::OnToolbarOpenISOClicked): " + e.Message);
            			popup.Error("Error: Unable to open/read iso file:\n" + iso.ErrMsg + "\n" + e.Message);
            			MyCD.Close();
            			return;
            		}
	    		// This "N MB" text also becomes column 1 of the new row, which RefreshBatchInfo
	    		// parses by its first space-separated token.
	    		labelR1.Text = iso.isosize.ToString() +" MB";
	    		labelR2.Text = iso.Nbfiles.ToString();
	    		labelR3.Text = iso.Nbdir.ToString();
			Entrygamexbe.Text = iso.GameName;
			string[] actxboxdir;
			// The main folder defaults to the first directory of the active connection.
			actxboxdir = config.GetDirectoryActive();
			Entryxboxdir.Text = actxboxdir[0];
			Entrygamedir.Text = iso.GameFolder;
			GenerateXboxsConnectionCombo();
			string[] addinfo = null;
			// Region codes map as follows: 1 to NTSC, 2 to JP, 4 to PAL, and any other value to
			// Mix.
			if (iso.GameRegion == 1)
			{
				string[] ninfo = {iso.GameName,labelR1.Text,iso.GameFolder,System.IO.Path.GetFileName(iso.xisofilename),"NTSC",
						  Entryxboxdir.Text,iso.Nbfiles.ToString(),iso.Nbdir.ToString(),
						  iso.xisofilename,iso.totfilesize.ToString(),config.GetNameActive()};
                 		addinfo = ninfo;
			}
			else if (iso.GameRegion == 2)
			{
				string[] ninfo = { iso.GameName,labelR1.Text,iso.GameFolder,System.IO.Path.GetFileName(iso.xisofilename),"JP",
						   Entryxboxdir.Text,iso.Nbfiles.ToString(),iso.Nbdir.ToString(),
						   iso.xisofilename,iso.totfilesize.ToString(),config.GetNameActive()};
                 		addinfo = ninfo;
			}
			else if (iso.GameRegion == 4)
			{
				string[] ninfo = { iso.GameName,labelR1.Text,iso.GameFolder,System.IO.Path.GetFileName(iso.xisofilename),"PAL",
						   Entryxboxdir.Text,iso.Nbfiles.ToString(),iso.Nbdir.ToString(),
						   iso.xisofilename,iso.totfilesize.ToString(),config.GetNameActive()};				
                 		addinfo = ninfo;
			}
			else
			{
				string[] ninfo = { iso.GameName,labelR1.Text,iso.GameFolder,System.IO.Path.GetFileName(iso.xisofilename),"Mix",
						   Entryxboxdir.Text,iso.Nbfiles.ToString(),iso.Nbdir.ToString(),
						   iso.xisofilename,iso.totfilesize.ToString(),config.GetNameActive()};
                 		addinfo = ninfo;
			}
			
			// The row is appended first, so RefreshBatchInfo already counts it in the batch
			// totals.
			AddISOInfoToRow(addinfo);
			RefreshBatchInfo();
			
			// The entries and combo become visible now that there is a row to edit.
			Entrygamexbe.Visible = true;
			Entryxboxdir.Visible = true;
			Entrygamedir.Visible = true;

			XboxsConnectionCombo.Visible = true;
			XboxsConnectionCombo.Show();
			addinfo = null;
	    	}
		MyCD.Close();
		MyCD = null;
	}
	
	public void OnToolbarUploadISOClicked() {

		// iter2 is placed on the first row; in upload mode ExtractXiso walks from there to the end
		// of the batch.
		store2.GetIterFirst(out iter2);
		if ( store2.IterIsValid (iter2) ) {
	     		// A false result means the user cancelled or there was an error; then no refresh
	     		// and no shutdown are sent.
	     		if (ExtractXiso() == false) {Console.WriteLine("Extraction cancelled!");}
	     		else {
	        	// A failed refresh only shows an error; the optional shutdown is still attempted.
	        	try {ftpToXbox.ActionNotOnGame(FtpToXbox.Action.refresh);}
	    		catch (Exception e) {Console.WriteLine("Exception (in MyWindow::OnToolbarUploadISOClicked): " + e.Message);popup.Error(e.Message);}
	    		if (halticons.Active) {ftpToXbox.ActionNotOnGame(FtpToXbox.Action.shutdown);}
	     		Console.WriteLine("End UploadISO");
	     		AppendText(buf,"End Upload xISO");}
		} else {AppendText(buf,"You need to select an xISO file."); popup.Info("You need to select an xISO file.");}
	    		
	    	
	}

	public void OnToolbarExtractISOClicked() {
        
		MyChooserDialog MyCD = new MyChooserDialog(this);

		ResponseType res = MyCD.OpenFileDialog("Choose a ISO file.");
		Console.WriteLine ("FileChooserDialog filename = '{0}'", MyCD.FileName);  
			
	    	if (res == ResponseType.Ok && MyCD.FileName.Length != 0) {

			// The image path is saved before the same dialog object is reused to choose the
			// directory.
			string myxisofilename = MyCD.FileName;
			MyCD.Close();		
			MyCD.SelectDirDialog("Choose a Destination Directory.");
			Console.WriteLine ("DirChooserDialog filename = '{0}'", MyCD.FileName);  
			string mydestination = MyCD.FileName;
			MyCD.Hide();
		
	    		// An empty destination ends the action without reading the image.
	    		if (mydestination.Length != 0) {

				string tocurrentdir;
				string tocurrentfile;
				Console.WriteLine("File : [" + myxisofilename+ "] Dir: [" +mydestination+"]");
				
				// The working directory is saved here and restored once the extraction has
				// finished.
				tocurrentdir = Directory.GetCurrentDirectory();
	    			iso.xisofilename = myxisofilename;
	    			iso.GameRootFolder= mydestination;
	    			// Setting xbe to false selects the local extraction branch of ExtractXiso.
	    			iso.xbe = false;
	    			iso.Nbfiles = 0;
	    			iso.totfilesize = 0;
            			try { iso.getfileiniso(); }
            			catch (Exception e) {
            				Console.WriteLine("Exception (in MyWindow::OnToolbarExtractISOClicked): " + e.Message);
            				popup.Error("Error: Unable to open/read iso file:\n" + iso.ErrMsg + "\n" + e.Message);
            				// Puts the object back into upload mode before leaving, so later
            				// opened images behave as before.
            				iso.xbe = true;
            				MyCD.Close();
            				return;
            			}
				tocurrentfile = System.IO.Path.GetFileName(myxisofilename);
				// The game folder is the file name up to its last dot, e.g. "game.iso" becomes
				// "game".
				tocurrentfile = tocurrentfile.Substring(0,System.IO.Path.GetFileName(myxisofilename).LastIndexOf('.'));
	    			iso.GameFolder = tocurrentfile;
				tocurrentfile = null;
				
	    			// The result is not checked; the working directory and the image fields are
	    			// reset whether or not the user cancelled.
	    			ExtractXiso();
                		Directory.SetCurrentDirectory(tocurrentdir);
				tocurrentdir = null;
			 	// Clears the image fields and returns to upload mode for later opens.
			 	iso.xisofilename = iso.GameRootFolder = iso.GameName = iso.GameFolder = null;
			 	iso.xbe = true;
			}
		}
		MyCD.Close();		
		MyCD = null;
	}
	
	public void OnToolbarUploadDirClicked() {
		// Only constructs the dialog with the config and this window.
		UploadDirGladeDialog MyUD = new UploadDirGladeDialog(config,this);
	}


	public void OnToolbarClearBatchClicked() {
		store2.Clear();
		// On an empty store RefreshBatchInfo writes 0, "0 MB" and 0.
		RefreshBatchInfo();
		this.labelR1.Text = "0";
		this.labelR2.Text = "0";
		this.labelR3.Text = "0";
		Entrygamexbe.Text = "";
		Entryxboxdir.Text = "";
		Entrygamedir.Text = "";
		Entrygamexbe.Hide();
		Entrygamedir.Hide();
		Entryxboxdir.Hide();
		XboxsConnectionCombo.Hide();
     	}

	public void OnToolbarClearLogClicked() {
	  	textview.Buffer.Clear();
     	}

	public void OnToolbarSaveLogClicked() {
		MyChooserDialog MyCD = new MyChooserDialog(this);	        		
		// Opens a save-as chooser; the file is written only when the user confirms OK and the name
		// is not empty.
		ResponseType res = MyCD.SaveAsDialog("Export Log view to Text.", false);
		MyCD.Hide();
	    	if (res == ResponseType.Ok && MyCD.FileName.Length != 0) {
			Console.WriteLine(MyCD.FileName);
			
			StreamWriter logfile = null;
			try {
				// If the file cannot be created, the error goes only to the console and no popup
				// is shown.
				logfile = new StreamWriter(MyCD.FileName);
			} catch (Exception e) {
				Console.WriteLine("Error: Unable to create output log file. " + e.Message);
				return;
			}
			
			// Writes the whole log buffer in one call.
			logfile.WriteLine(textview.Buffer.Text);
			logfile.Close();
			logfile = null;
			Console.WriteLine("Outputting log to file done.");

                	popup.Info("Log message save to file \n" + System.IO.Path.GetFileName(MyCD.FileName));
			AppendText("Log message save to file " + System.IO.Path.GetFileName(MyCD.FileName));
		}
		MyCD.Close();
		MyCD = null;
     	}

	// ####################################################################   
	// Track Text into TextView
	// ####################################################################  
	private void AppendText(string text) {
        	// Writes to the log view's buffer.
        	AppendText (buf, text);
    	}
	
	/// <summary>
	/// Each call moves the insert mark to the end and adds one line "[time] &gt;&gt; text"; null or
	/// empty text adds just a line break.
	/// </summary>
	public void AppendTextWithoutScroll (TextBuffer buffer, string text) {
        TextIter iter;
	buffer.MoveMark(buf.InsertMark,buffer.EndIter);
        if( text != null && !text.Equals(""))
            {iter = buffer.EndIter;
            buffer.Insert(ref iter, "["+DateTime.Now.ToShortTimeString()+"] >> " + text);}
        iter = buffer.EndIter;
        buffer.Insert(ref iter, "\n");
    	}
    	
	public void AppendText (TextBuffer buffer, string text) {
        // Pumping pending events makes the new line appear even while a long operation is running
        // on the main thread.
        AppendTextWithoutScroll(buffer, text);

	while (Application.EventsPending()) Application.RunIteration();
	}

	/// <summary>
	/// Runs a progress dialog in one of two modes set by iso.xbe: the whole batch from iter2
	/// onward, or one image extracted into GameRootFolder. Returns false when the dialog reports a
	/// cancel.
	/// </summary>
	private bool ExtractXiso() {
	    
	    ProgressDialog MyPD = new ProgressDialog(config);
	    double tmpbatchfilesize = 0;
	    if (iso.xbe)
	    {
			// The dialog receives store2 with iter2 on the first row and takes the batch from
			// there.
			MyPD.xISOAdd(store2,iter2);
			tmpbatchfilesize = Convert.ToDouble((string)store2.GetValue (iter2, 9));
			// Adds column 9 of every remaining row to the total, e.g. rows holding 1000 and 2500
			// give 3500 bytes.
			while (store2.IterNext (ref iter2)) {tmpbatchfilesize = tmpbatchfilesize + Convert.ToDouble((string)store2.GetValue (iter2, 9));}
	    	// Parses the entry count from the label RefreshBatchInfo wrote, so that method has to
	    	// have run after the last change to the batch.
	    	MyPD.UpdateStatBatchXisos(tmpbatchfilesize,Convert.ToDouble(labelnbbatchentry.Text),false);  	 
        	MyPD.SelectXisoInBatchXisos(false);
	    }
	    else
            	MyPD.UpdateXiso (iso.xisofilename,iso.GameRootFolder,iso.GameFolder,iso.Nbfiles,iso.totfilesize,true,iso.xisocompat);
	    
	    // Timestamps are taken just before and after the modal Run, so the elapsed time covers the
	    // whole transfer.
	    DateTime x = DateTime.Now;
        
	    MyPD.Run();
	    DateTime y = DateTime.Now;
	    MyPD.Close();
        
        
	    // The TimeSpan text is cut at its last dot below, e.g. "00:01:23.4567890" becomes
	    // "00:01:23".
	    string elapsedTime = (y - x).ToString();
        if (iso.xbe)
	    {
	    	if (MyPD.IsCancel != true) {
	    	// The byte total divided by 1024 is formatted with "####", giving whole kilobytes; the
	    	// speed comes from the same total divided by the tick difference.
	    	popup.Info("Task completed successfully." + "\n\nTotal xISO: "
                        + labelnbbatchentry.Text + "\nFiles transferred: "
                        + labelnbbatchfiles.Text + "\nTotal bytes transferred: "
                        + (tmpbatchfilesize/1024).ToString("####") + " Kb" + "\nElapsed time: "
                        + elapsedTime.Substring(0,elapsedTime.LastIndexOf('.'))
                        + "\nAverage speed: "
                        + ((9765*tmpbatchfilesize)/(y.Ticks - x.Ticks)).ToString(".##") + " kb/s");
		}
	    } else {
		    // Single-image summary built from the image's byte total and file count.
		    if (MyPD.IsCancel != true)
		    	popup.Info("Task completed successfully." + "\n\nTotal bytes transferred: "
                        + (iso.totfilesize/1024) + " KB" + "\nFiles Transferred: "
                        + iso.Nbfiles +"\nElapsed time: "
                        + elapsedTime.Substring(0, elapsedTime.LastIndexOf('.')) + "\nAverage speed: "
                        + (9765 * iso.totfilesize) / (y.Ticks - x.Ticks) + " kb/s");
		}

	    // On cancel a reboot hint is shown and false is returned, so OnToolbarUploadISOClicked
	    // skips the refresh and the shutdown.
	    if (MyPD.IsCancel == true) {
		popup.Info("You cancelled the operation or there has been an error.\n\nYou will need to reboot the XBOX if your dashboard is Avalaunch.");
		elapsedTime = null;
		MyPD = null;
		System.GC.Collect();
			Console.WriteLine("Aborted xISO extraction.\n");
		return false;
	    }
	    
	    elapsedTime = null;
	    MyPD = null;
	    System.GC.Collect();
		Console.WriteLine("End Extract xISO\n");
		return true;    
        }

	/// <summary>
	/// ConnectBefore lets this handler run before the TreeView's own button handling; button 3
	/// opens the title menu and other buttons only log.
	/// </summary>
	[GLib.ConnectBefore]
        public void OnTreeviewButtonPressEvent (object o, ButtonPressEventArgs args) {
		Gdk.EventButton eb = args.Event;
		Console.WriteLine("Button click");
		switch (eb.Button) {
		  case 3:
		    PopupMenuGame(eb);
		    break;
		  case 1:
		    Console.WriteLine("First click");
		    break;
		  default:
		    break;
		}
	}

	/// <summary>
	/// Shared by the title menu and the connection menu; both rebuild it on every popup.
	/// </summary>
	private Menu menu = null;
	private ListStore store = null;
	private ListStore store2 = null;
	/// <summary>
	/// Built on first use and reused for later popups.
	/// </summary>
	private Menu menuiso = null;
	public Gtk.ComboBox XboxsConnectionCombo = null;

	/// <summary>
	/// Menu items: Execute launches, Edit renames and Delete deletes, each acting on CurrentGame.
	/// </summary>
	private void PopupMenuGame (Gdk.EventButton ev) {
	  	Console.WriteLine("Popup Menu Game!");
		menu = null;
		if (menu == null)
		{
	    		menu = new Menu();
	    		AccelGroup myaccel = new AccelGroup();
	    		ImageMenuItem itm = new ImageMenuItem(Stock.Execute, myaccel);
		     	itm.Activated += new EventHandler (OnToolbarLaunchClicked);
	    		menu.Append(itm);

	    		itm = new ImageMenuItem("Edit", myaccel);
            		pix = new Gdk.Pixbuf ((System.Reflection.Assembly) null, "edit.png");
	    		new Gtk.Image (pix);
	    		itm.Image = new Gtk.Image (pix);
		   	itm.Activated += new EventHandler (OnToolbarRenameClicked);
	    		menu.Append(itm);

	    		itm = new ImageMenuItem(Stock.Delete, myaccel);
		    	itm.Activated += new EventHandler (OnToolbarDeleteClicked);
	    		menu.Append(itm);
		}

		menu.ShowAll();
        	// A null event comes from the keyboard path; then button 0 and time 0 are passed to
        	// Popup.
        	menu.Popup ((Widget) null, (Widget) null, null, ev != null ? ev.Button : 0,
                        ev != null ? ev.Time : 0);
	}
	
	/// <summary>
	/// Keyboard menu key on the title list; there is no mouse event to pass.
	/// </summary>
	private void PopupMenuCb(object obj, PopupMenuArgs args) {
	  	Console.WriteLine("Popup Menu Game Cb!");
		PopupMenuGame(null);
	}

	/// <summary>
	/// Runs before the TreeView's own button handling; button 3 opens the batch menu.
	/// </summary>
	[GLib.ConnectBefore]
        public void OnTreeviewUploadISOButtonPressEvent (object o, ButtonPressEventArgs args) {
		Gdk.EventButton eb = args.Event;
		Console.WriteLine("Button click");
		switch (eb.Button) {
		  case 3:
		    PopupMenuIso(eb);
		    break;
		  case 1:
		    Console.WriteLine("First click");
		    break;
		  default:
		    break;
		}
	}

	private void PopupMenuIso (Gdk.EventButton ev) {
	    	Console.WriteLine("Popup Menu Iso!");
	    	menu = null;
		if (menuiso == null)
		{
	    		menuiso = new Menu();
	    		AccelGroup myaccel = new AccelGroup();
	    		// The batch menu holds one item, which clears the whole batch.
	    		ImageMenuItem itm = new ImageMenuItem(Gtk.Stock.Clear, myaccel);
	    		itm.Activated += new EventHandler(OnToolbarClearBatchClicked);
	    		menuiso.Append(itm);	
		}	
		menuiso.ShowAll();
        	menuiso.Popup ((Widget) null, (Widget) null, null, ev != null ? ev.Button : 0,
                        ev != null ? ev.Time : 0);
	}

	public void OnToolbarClearBatchClicked(object o, EventArgs args){OnToolbarClearBatchClicked();}

    	/// <summary>
    	/// Keyboard menu key on the batch list.
    	/// </summary>
    	private void PopupMenuIsoCb(object obj, PopupMenuArgs args) {
	  	Console.WriteLine("Popup Menu Iso Called!");
		PopupMenuIso(null);
	}

    	/// <summary>
    	/// Expects eleven values in store column order with args[1] parsable as Int64; any failure
    	/// is logged and that row is skipped.
    	/// </summary>
    	public void AddTextToRow(params string[] args)
    	{
        	try {iter = store.AppendValues (args[0],Convert.ToInt64(args[1]),args[2],args[3],
                                             args[4],args[5],args[6],args[7],
                                             args[8],args[9],args[10]);
                	tv.Model = store;}
        	catch (Exception e)
            	{Console.WriteLine("Error In MyWindow::AddTextToRow\n{0}", e.Message);AppendText(e.Message);}
    	}

	public void AddISOInfoToRow(params string[] args)
	    {    
		    // Values are stored in the order given as store2 columns; iter2 ends up on the new
		    // row.
		    iter2 = store2.AppendValues(args);
		    tv2.Model = store2; 			    
	    }

	/// <summary>
	/// Sums over all batch rows: count, size from the first token of column 1 and files from column
	/// 6. E.g. rows "650 MB"/1200 and "300 MB"/800 give 2, "950 MB" and 2000.
	/// </summary>
	public void RefreshBatchInfo() {
		int nbtotentry = 0;
		int nbtotsize = 0;
		int nbtotfiles = 0;
		string smallstr;
		string[] value;

		if (store2.GetIterFirst(out iter2))
		{
		nbtotentry++;
		smallstr = (string)store2.GetValue(iter2, 1);
		value = smallstr.Split(' ');
		// int.Parse requires the size text to start with a whole number before the first space.
		nbtotsize = int.Parse(value[0]);
		nbtotfiles = int.Parse((string)store2.GetValue(iter2, 6));
		Console.WriteLine(value[0].ToString()+"  "+(string)store2.GetValue(iter2, 6)+"  "+(string)store2.GetValue(iter2, 7));
		while (store2.IterNext(ref iter2))
		    {
		    Console.WriteLine((string)store2.GetValue(iter2, 1) +"  "+(string)store2.GetValue(iter2, 6)+"  "+(string)store2.GetValue(iter2, 7));
		    nbtotentry++;
		    smallstr = (string)store2.GetValue(iter2, 1);
		    value = smallstr.Split(' ');
		    nbtotsize = ( int.Parse(value[0]) + nbtotsize);
		    nbtotfiles = (int.Parse((string)store2.GetValue(iter2, 6)) + nbtotfiles);
		    }
		
		}
		this.labelnbbatchentry.Text = nbtotentry.ToString();
		this.labelnbbatchsize.Text = nbtotsize.ToString()+" MB";
		this.labelnbbatchfiles.Text = nbtotfiles.ToString();
		smallstr = null;
		value = null;
	}

	private void OnEntrygamexbeActivated (object o, EventArgs args) {
	
		store2.GetIterFirst(out iter2);
		// The first row is checked separately because IterNext moves past it; each selected row
		// gets the entry text in column 0.
		if (tv2.Selection.IterIsSelected(iter2)) {store2.SetValue (iter2,0, this.Entrygamexbe.Text.ToString());}
			while (store2.IterNext(ref iter2)){ if (tv2.Selection.IterIsSelected(iter2)) {
				store2.SetValue (iter2,0, this.Entrygamexbe.Text.ToString());
			}}
        }
	
	/// <summary>
	/// Same walk as the title entry, writing the game folder into column 2 of each selected row.
	/// </summary>
	private void OnEntrygamedirActivated (object o, EventArgs args) {
		store2.GetIterFirst(out iter2);
		if (tv2.Selection.IterIsSelected(iter2)) {store2.SetValue (iter2,2, this.Entrygamedir.Text.ToString());}
			while (store2.IterNext(ref iter2)){ if (tv2.Selection.IterIsSelected(iter2)) {
				store2.SetValue (iter2,2, this.Entrygamedir.Text.ToString());
			}}
        }
	
	/// <summary>
	/// Same walk, writing the main folder into column 5 of each selected row.
	/// </summary>
	private void OnEntryxboxdirActivated (object o, EventArgs args) {
	
		store2.GetIterFirst(out iter2);
		if (tv2.Selection.IterIsSelected(iter2)) {store2.SetValue (iter2,5, this.Entryxboxdir.Text.ToString());}
			while (store2.IterNext(ref iter2)){ if (tv2.Selection.IterIsSelected(iter2)) {
				store2.SetValue (iter2,5, this.Entryxboxdir.Text.ToString());
			}}
        }

	private void on_ISOList_selection(object o, EventArgs args) {
	
		// Every row is checked; when several are selected, the last one decides what the labels
		// and entries show.
		store2.GetIterFirst(out iter2);
		if (tv2.Selection.IterIsSelected(iter2))
		{
			
			labelR1.Text = (string)store2.GetValue(iter2, 1);
	    		labelR2.Text = (string)store2.GetValue(iter2, 6);
	    		labelR3.Text = (string)store2.GetValue(iter2, 7);
	    		Entrygamexbe.Text = (string)store2.GetValue(iter2, 0);
	    		Entryxboxdir.Text = (string)store2.GetValue(iter2, 5);
	    		Entrygamedir.Text = (string)store2.GetValue(iter2, 2);
	    		// The combo is rebuilt for each selected row so that it lists the current
	    		// connections.
	    		GenerateXboxsConnectionCombo();
        		Console.WriteLine((string)store2.GetValue(iter2, 1) + " " + (string)store2.GetValue(iter2, 7) + " " + (string)store2.GetValue(iter2, 6));
		}
			while (store2.IterNext(ref iter2))
			{
				if (tv2.Selection.IterIsSelected(iter2))
				{
					labelR1.Text = (string)store2.GetValue(iter2, 1);
			    		labelR2.Text = (string)store2.GetValue(iter2, 6);
			    		labelR3.Text = (string)store2.GetValue(iter2, 7);	    	
			    		Entrygamexbe.Text = (string)store2.GetValue(iter2, 0);
			    		Entryxboxdir.Text = (string)store2.GetValue(iter2, 5);
			    		Entrygamedir.Text = (string)store2.GetValue(iter2, 2);
					GenerateXboxsConnectionCombo();
			        	Console.WriteLine((string)store2.GetValue(iter2, 1) + " " + (string)store2.GetValue(iter2, 7) + " " + (string)store2.GetValue(iter2, 6));
				}
			}
	}

	// Return selection
	private void on_List_selection(object o, EventArgs args) {
	    	TreeIter iter;
	    	TreeModel model;
	    	// GetSelected returns only one row; nothing changes when the selection becomes empty.
	    	if (((TreeSelection) o).GetSelected (out model, out iter))
        	{
            		// First column is title
		    	// Get cover /titleimage/ID/ from Title
		    	string s = (string) model.GetValue (iter, 0);
		    	labelIDresult.Text= (string) model.GetValue (iter, 6);
			labelSpaceresult.Text = (string) model.GetValue (iter, 7) + " MB";
			labelSlackresult.Text = (string) model.GetValue (iter, 8) + " MB";
		    	Console.WriteLine("Result selection: " + s);
		    	// Column 6, the ID, names the cached image file.
		    	UpdateSelectedTitleImage((string) model.GetValue (iter, 6));
		    	//Clear all info CurrentGame before using it
		    	if (CurrentGame != null) { CurrentGame.Clear(); }
		    
		    	// Order matters: title, XBE from column 9, dir from column 10, then ID; the other
		    	// handlers read these positions.
		    	CurrentGame.Add(s);
		    	CurrentGame.Add((string) model.GetValue (iter, 9));
		    	CurrentGame.Add((string) model.GetValue (iter, 10));
		    	CurrentGame.Add(labelIDresult.Text);
			// Cuts the dir one character before its last '/' and takes the parent, e.g. "x/yy/zz/"
			// becomes "x/yy/z" and then "x/yy".
			labelPathresult.Text=System.IO.Path.GetDirectoryName(CurrentGame[2].ToString().Substring(0,CurrentGame[2].ToString().LastIndexOf('/')-1));
			Console.WriteLine("Nb info in CurrentGame: "+CurrentGame.Count);
		    	Console.WriteLine("==> {0},{1},{2},{3}",CurrentGame[0],CurrentGame[1],CurrentGame[2],CurrentGame[3]);
        	}
	}
     
	/// <summary>
	/// Logs the file name and rethrows the GException for the caller to handle.
	/// </summary>
	private static Gdk.Pixbuf GetPixbufFromFile (string filename) {
		try {
	    		Gdk.Pixbuf pix = new Gdk.Pixbuf (filename);
	    		return pix;
		} catch (GLib.GException e) {
	    		Console.WriteLine ("Error: Cannot Open image file: {0}", filename);
	    		throw e;
		}
    	}
	
	/// <summary>
	/// Does nothing unless icon download is checked; a missing or unreadable image is reported in
	/// the log and the old picture stays.
	/// </summary>
	public void UpdateSelectedTitleImage(string id) {
	    if (DLicons.Active) {
		try {
			// The path is relative to the working directory, e.g. an id of 123 gives
			// "titleimage/123.bmp".
			Gdk.Pixbuf pix = GetPixbufFromFile("titleimage"+System.IO.Path.DirectorySeparatorChar+id+".bmp");
			image.Pixbuf = pix;
			
		} catch (Exception e) {
		    Console.WriteLine("Error: Unable to open cache icon file:\n" + e.Message);
		    AppendText (e.Message);
		}
	    }
	}


	/// <summary>
	/// Writes the totals and then adds one list row per title.
	/// </summary>
	public void updateSummary(Parser.Summary s) {
	    
		labelAlltitlesResult.Text = s.nbTitles.ToString();
		labelAllfilesResult.Text = s.totnbFiles.ToString();
		labelAllfoldersResult.Text = s.totnbFolders.ToString();
		labelAllsizeResult.Text = s.totSizeMb;
		labelAllspaceResult.Text = s.totSpaceMb;
		labelAllslackResult.Text = s.slackMb;
	    	updateGameInformation(s.info);
	}

	// Games information
	private void updateGameInformation(ArrayList info) {

		// Sorting by title is set before the rows are added, so they appear in ascending order.
		store.SetSortColumnId (0, SortType.Ascending);		
		Console.WriteLine("Number of games: "+info.Count);
		// Each entry has to be a string array that fits AddTextToRow's eleven-column layout.
		foreach (string[] ss in info) {
			AddTextToRow(ss);
	    	} 
	}

	/// <summary>
	/// Each entry is split on single spaces; token 24 is compared with a drive name and token 26 is
	/// shown as its free space. A G: entry makes the G row visible whatever the config says.
	/// </summary>
	private void updateLabelResults(string[] rootspace) {

	    	foreach (string re in rootspace)
		{
			string[] strsplit;
			strsplit = re.Split(' ');
	    		if ((strsplit[24] == "C:"))
				labelResultDriveC.Text = strsplit[26].ToString() + " MB";
	    		else if ((strsplit[24] == "E:"))
				labelResultDriveE.Text = strsplit[26].ToString() + " MB";	    
	    		else if ((strsplit[24] == "F:"))
				labelResultDriveF.Text = strsplit[26].ToString() + " MB";
	    		else if ((strsplit[24] == "G:"))
	    		{
				labelResultDriveG.Text = strsplit[26].ToString() + " MB";
				labelResultDriveG.Visible = true;
				DriveG.Visible = true;
		    	}
		strsplit = null;
		}
        }
	
	/// <summary>
	/// Entries are read in the order C, E, F, G. A value that doesn't end in "B" is parsed as bytes
	/// and shifted right by 20, e.g. 5368709120 becomes 5120 MB; others are shown as they are.
	/// Exceptions are only printed.
	/// </summary>
	private void updateLabelResultsDash(string[] rootspace) {
	    try {
		int ac = config.GetIndexActive();

		if (rootspace[0].EndsWith("B") != true) {
			long tmp = Convert.ToInt64(rootspace[0]);
		    	tmp >>= 20;
		    	labelResultDriveC.Text=tmp.ToString() + " MB";
		} else labelResultDriveC.Text=rootspace[0].ToString();
		
		if (rootspace[1].EndsWith("B") != true) {
			long tmp = Convert.ToInt64(rootspace[1]);
		    	tmp >>= 20;
		    	labelResultDriveE.Text=tmp.ToString() + " MB";
		} else labelResultDriveE.Text=rootspace[1].ToString();

		if (rootspace[2].EndsWith("B") != true)	{
			long tmp = Convert.ToInt64(rootspace[2]);
		    	tmp >>= 20;
		    	labelResultDriveF.Text=tmp.ToString() + " MB";
		} else labelResultDriveF.Text=rootspace[2].ToString();

		// The G value is read and shown only when the active connection has a G drive.
		if (config.xboxs[ac].Gdrive) {
		    	labelResultDriveG.Visible = true;
		    	DriveG.Visible = true;
			if (rootspace[3].EndsWith("B") != true) {
				long tmp = Convert.ToInt64(rootspace[3]);
	    			tmp >>= 20;
	    			labelResultDriveG.Text=tmp.ToString() + " MB";
			} else labelResultDriveG.Text=rootspace[3].ToString();
		}
	    } catch (Exception e) {Console.WriteLine("In updateLabelResultsDash {0}",e.Message);}
	}

	/// <summary>
	/// Adapter with the signature of the loggerViews delegate.
	/// </summary>
	private void LogMsg(string msg) {
		AppendText (msg);
	}
	
	[GLib.ConnectBefore]
    	private void OnLabelButtonPressEvent (object o, ButtonPressEventArgs args) {
		// Runs before the EventBox's own handling; button 3 opens the connection menu.
		Gdk.EventButton eb = args.Event;
		Console.WriteLine("Button OnLabelButtonPressEvent click!");
		switch (eb.Button) {
		  case 3:
		    PopupConnexion(eb);
		    break;
		  case 1:
		    Console.WriteLine("First OnLabelButtonPressEvent click!");
		    break;
		  default:
		    break;
		}
	}

	/// <summary>
	/// Rebuilt on every popup from the current config, with one item per connection.
	/// </summary>
	private void PopupConnexion (Gdk.EventButton ev) {
	  	Console.WriteLine("In PopupPopupConnexion!");
	this.menu=null;

		if (this.menu == null) {
		
	    		this.menu = new Menu();
	    		AccelGroup myaccel = new AccelGroup();
			for (int i = 0; i < config.xboxs.Length; i++) {
				// The active connection gets an Apply icon; the others are plain items.
				if (config.xboxs[i].active == true) {
				    	ImageMenuItem itm = new ImageMenuItem(config.xboxs[i].name, myaccel);
                	     			itm.Image = new Gtk.Image(Gtk.Stock.Apply, Gtk.IconSize.Menu);
				     	itm.Activated += new EventHandler (OnSwichActiveConnectionClicked);
	    				this.menu.Append(itm);
				} else {
				    	MenuItem itm = new MenuItem(config.xboxs[i].name);
				     	itm.Activated += new EventHandler (OnSwichActiveConnectionClicked);
	    				this.menu.Append(itm);
				}
			}
		}

		menu.ShowAll();
        	menu.Popup ((Widget) null, (Widget) null, null, ev != null ? ev.Button : 0,
                        ev != null ? ev.Time : 0);
	}

	private void OnSwichActiveConnectionClicked (object o, EventArgs args) {
		
		Console.WriteLine("In OnSwichActiveConnectionClicked!");
		string ns = null;
		// Reads the text of the item's child label, which holds the connection name.
		if (o is MenuItem) {ns = ((Gtk.Label)(o as MenuItem).Child).Text;}
		if (ns != null) {
			this.statuslabelconnexion.Text = ns;
			// Every connection is cleared and each one whose name matches is set active, so
			// duplicate names all become active; the status label shows the name even if nothing
			// matches.
			for ( int i = 0; i < config.xboxs.Length; i++) {
				config.xboxs[i].active = false;
				if (config.xboxs[i].name.Equals(ns)) {
					config.xboxs[i].active = true;
				    	DriveG.Visible = config.xboxs[i].Gdrive;
				    	labelResultDriveG.Visible = config.xboxs[i].Gdrive;
				}
			}
			Console.WriteLine("ActiveConnection: {0}", ns);
		}

    	}
    	
    	/// <summary>
    	/// Shows the stock Yes icon when online and the stock No icon otherwise.
    	/// </summary>
    	private void OnLine(bool online) {
		Console.WriteLine("In OnLine :"+online);
		if (online)
			this.OnLineStatusImg.Stock = Gtk.Stock.Yes;
		else
			this.OnLineStatusImg.Stock = Gtk.Stock.No;

    	}

    	private void GenerateXboxsConnectionCombo() {
		// Clear drops the old cell renderers; a new model and one text renderer are set, and the
		// names are added in config order with none active.
		this.XboxsConnectionCombo.Clear();
		Gtk.ListStore comboModel = new Gtk.ListStore(typeof(string));
		this.XboxsConnectionCombo.Model = comboModel;
        	CellRendererText cellR = new CellRendererText();
        	XboxsConnectionCombo.PackStart(cellR, true);
        	XboxsConnectionCombo.AddAttribute(cellR, "text", 0);
   		for (int i=0; i < config.xboxs.Length; i ++){
        		XboxsConnectionCombo.AppendText(config.xboxs[i].name);
       		} 
    		// Selecting a connection copies its name into the selected batch rows.
    		XboxsConnectionCombo.Changed += new EventHandler (OnConnectionComboActivated);
    	}

	private void OnConnectionComboActivated (object o, EventArgs args) {
		// Reads the name of the active entry and writes it into column 10 of each selected batch
		// row.
		this.XboxsConnectionCombo.GetActiveIter(out xboxsiter);
		Console.WriteLine(this.XboxsConnectionCombo.Model.GetValue (xboxsiter,0).ToString());
		store2.GetIterFirst(out iter2);
			if (tv2.Selection.IterIsSelected(iter2)) {store2.SetValue (iter2,10, this.XboxsConnectionCombo.Model.GetValue (xboxsiter,0).ToString());}
				while (store2.IterNext(ref iter2)){ if (tv2.Selection.IterIsSelected(iter2)) {
						store2.SetValue (iter2,10, this.XboxsConnectionCombo.Model.GetValue (xboxsiter,0).ToString());
				}}
        }
    		
    	/// <summary>
    	/// Looks for rows whose title equals the deleted game, subtracts their counts from the
    	/// totals and removes them.
    	/// </summary>
    	private void UpdateDeleteInfo(string game) {
		TreeIter iter;
		store.GetIterFirst(out iter);
		string name = (string) store.GetValue(iter,0);

		// The size, space and slack totals read "N MB"; only the number before the space is used.
		string[] tmpsize = labelAllsizeResult.Text.Split(' ');
		string[] tmpspace = labelAllspaceResult.Text.Split(' ');
		string[] tmpslack = labelAllslackResult.Text.Split(' ');
        
		// First one
		if (game.Equals(name))
		    	{
			// The title count drops by one for each matching row.
			labelAlltitlesResult.Text = labelAll(labelAlltitlesResult.Text,1);
			labelAllfilesResult.Text = labelAll(labelAllfilesResult.Text,(string) store.GetValue(iter,3));
			labelAllfoldersResult.Text = labelAll(labelAllfoldersResult.Text,(string) store.GetValue(iter,4));
			// Size column 1 holds a long, so the long overload is used here.
			labelAllsizeResult.Text = labelAll(tmpsize[0],(long) store.GetValue(iter,1))+" MB";
			labelAllspaceResult.Text = labelAll(tmpspace[0],(string) store.GetValue(iter,7))+" MB";
			labelAllslackResult.Text = labelAll(tmpslack[0],(string) store.GetValue(iter,8))+" MB";
			// The matching first row is removed before the walk continues with IterNext.
			store.Remove(ref iter);
			} 
		while (store.IterNext(ref iter)){
			name = (string) store.GetValue(iter,0);
			if (game.Equals(name))
		    	{
			labelAlltitlesResult.Text = labelAll(labelAlltitlesResult.Text,1);
			labelAllfilesResult.Text = labelAll(labelAllfilesResult.Text,(string) store.GetValue(iter,3));
			labelAllfoldersResult.Text = labelAll(labelAllfoldersResult.Text,(string) store.GetValue(iter,4));
			labelAllsizeResult.Text = labelAll(tmpsize[0],(long) store.GetValue(iter,1))+" MB";
			labelAllspaceResult.Text = labelAll(tmpspace[0],(string) store.GetValue(iter,7))+" MB";
			labelAllslackResult.Text = labelAll(tmpslack[0],(string) store.GetValue(iter,8))+" MB";
			store.Remove(ref iter);
			} 
		}	
    	}
    		
   	/// <summary>
   	/// Both arguments must be whole-number text, e.g. "120" and "20" give "100".
   	/// </summary>
   	private string labelAll(string nb1,string nb2) {
		return (System.Convert.ToInt32(nb1) - System.Convert.ToInt32(nb2)).ToString();
    	}
	
   	/// <summary>
   	/// Subtracts the long value of size column 1 from the parsed total, e.g. "4096" minus 512 gives
   	/// "3584".
   	/// </summary>
   	private string labelAll(string nb1,long nb2) {
		return (System.Convert.ToInt64(nb1) - nb2).ToString();
    	}
	}
}
