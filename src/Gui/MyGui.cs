/*
 * Builds and drives the main window of a tool that manages an Xbox over FTP. The window holds a
 * game title list, a batch of xISO images to upload or extract, and save games on the Xbox and on
 * the PC. CreateGui loads the widget tree from a Glade description. Toolbar, popup-menu and
 * selection handlers pass the user's choices to one FtpToXbox instance, which shares the active
 * Config. Long FTP jobs run on the worker thread kept in ftp_worker, and each EventUpdated wakes a
 * ThreadNotify that runs UpdateSummaryThread on the GTK thread. That method reads the shared
 * action, Done, Msg and result fields and fills the views, while AppendText logs and pumps pending
 * GTK events so the window keeps repainting during blocking calls.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Timers;
using Welsano.Additional;
using Gtk;
using Gdk;
using Glade;
using GLib;
using Welsano.Core;
using Welsano.Xiso;
using Parser = Welsano.Core.Parser;

namespace Welsano.Gui
{

    /// <summary>
    /// Main window object; its own base window is a shell, and all visible widgets belong to the
    /// Glade-built window1, which dialogs use as their parent through window1.Toplevel.
    /// </summary>
    public class MyGui : Gtk.Window
    {
        const string VERSION = "0.9.1.0-26_devglade";
        const string NAME = "WELSANO#";
        const string WELCOME = ", Copyright (C) 2004-2006 J. Doe <jdoe@mail.example>. \nIf you have any questions, comments, or suggestions about this program, please feel free to email them to me. \nYou can always find out the latest news about WELSANO# from the official website at http://welsano.example/.\nWELSANO# comes with ABSOLUTELY NO WARRANTY; for details, see the COPYING file. \nThis is free software, and you are welcome to redistribute it under certain conditions; for details, see the COPYING file\n";
        /// <summary>
        /// Details of the title picked in treeview1, filled by on_List_selection in a fixed order:
        /// 0 title, 1 XBE, 2 Dir column, 3 ID; launch, rename and delete read these positions, and
        /// an empty list means nothing is selected.
        /// </summary>
        public ArrayList CurrentGame;
        /// <summary>
        /// Holds the list of Xbox connections; exactly which entry is active is decided by
        /// SetDefaultToActive/GetIndexActive and by OnSwichActiveConnectionClicked, and most status
        /// and drive-G labels are driven from the active entry.
        /// </summary>
        public Config config;
        /// <summary>
        /// Single FTP front end shared by the GUI thread and the worker threads; its action, Done,
        /// Online, In_Thread, Msg, MsgError, Rootspace, gameSummary and MySaveInfo fields are the
        /// hand-off area read by UpdateSummaryThread.
        /// </summary>
        public FtpToXbox ftpToXbox;
        private Popup popup;
        /// <summary>
        /// One ISO reader reused for both the upload batch and PC extraction; its xbe flag selects
        /// which of the two modes ExtractXiso runs, so every path that clears it sets it back to
        /// true afterwards.
        /// </summary>
        private XisoInfoClass iso;
        private CheckEnvOs checkenvos;
        /// <summary>
        /// Holds the thread of whichever scan, save-list or backup job started last; each start
        /// replaces it, and the thread bodies refer to it by this field.
        /// </summary>
        private System.Threading.Thread ftp_worker;
        /// <summary>
        /// Recreated with each worker so that WakeupMain from EventFtpThread schedules
        /// UpdateSummaryThread on the GTK main loop; it stays null until the first worker starts.
        /// </summary>
        private ThreadNotify main_notify;
        /// <summary>
        /// Save games shown in the Xbox or PC save tree, replaced by updateBackupInformation after
        /// an Xbox scan or by OnToolbarScanPCSaveClicked after reading the local XML; backup and PC
        /// deletion work on this array.
        /// </summary>
        public SaveInfo[] SaveInfos;
        /// <summary>
        /// Remembers the last delete-dialog choice between calls; a dialog action other than 1, 2
        /// or 3 leaves the previous value in force.
        /// </summary>
        private bool deletesave = false;


        // Widget from Glade
        #pragma warning disable 169, 649
        [Widget] Gtk.Window window1;
        [Widget] Gtk.Image logo;
        [Widget] Gtk.Image xisologo;
        [Widget] HBox transfertopionhbox;
        [Widget] TreeView treeview1;
        [Widget] TreeView treeview2;
        [Widget] TreeView treeview3;
        [Widget] TreeView treeview4;
        [Widget] Label labelDashboard;
        [Widget] Label labelIDresult;
        [Widget] Label labelSpaceresult;
        [Widget] Label labelSlackresult;
        [Widget] Label labelPathresult;
        [Widget] Label labelAlltitlesResult;
        [Widget] Label labelAllfilesResult;
        [Widget] Label labelAllfoldersResult;
        [Widget] Label labelAllspaceResult;
        [Widget] Label labelAllslackResult;
        [Widget] Label labelAllsizeResult;
        [Widget] Label labelAllFreespaceResult;
        [Widget] Label labelResultDriveC;
        [Widget] Label labelResultDriveE;
        [Widget] Label labelResultDriveF;
        [Widget] Label labelResultDriveG;
        [Widget] Label DriveG;
        [Widget] CheckButton DLicons;
        [Widget] Label labelR1;
        [Widget] Label labelR2;
        [Widget] Label labelR3;
        [Widget] Entry Entrygamexbe; 
        [Widget] Entry Entrygamedir;
        [Widget] Entry Entryxboxdir;
        [Widget] Label labelnbbatchentry;
        [Widget] Label labelnbbatchsize;
        [Widget] Label labelnbbatchfiles;
        [Widget] CheckButton halticons;
        [Widget] CheckButton rungame;
        [Widget] ComboBox XboxsConnectionCombo; 
        [Widget] Button Get;
        [Widget] Button Push;
        [Widget] Button Del;
        [Widget] Label savename;
        [Widget] Label nbsavegame;
        [Widget] Label idsavegame;
        [Widget] Label dirsavegame;
        [Widget] Label localsavename;
        [Widget] Label localnbsavegame;
        [Widget] Label localidsavegame;
        [Widget] Label localdirsavegame;
        [Widget] TextView textview;
        [Widget] TextBuffer buf;
        [Widget] Toolbar Toptoolbar;
        [Widget] Toolbar Gametoolbar;
        [Widget] Toolbar ISOtoolbar;
        [Widget] Toolbar Logtoolbar;
        [Widget] Toolbar Xboxtoolbar;
        [Widget] Toolbar PCtoolbar;
        [Widget] Statusbar statusbar;
        [Widget] EventBox eventbox;
        #pragma warning restore 169, 649

        // Custom Widget
        private Label statuslabelconnexion;
        private Gtk.Image OnLineStatusImg;

        // Game list (t1)
        private Menu menu;
        private ListStore store;
        /// <summary>
        /// Shared cursor for the title list; AddTextToRow leaves it on the last appended row and
        /// OnToolbarExportClicked resets it to the first row before export.
        /// </summary>
        private TreeIter iter;
        private Pixbuf pix;

        // ISO list (t2)
        private ListStore store2;
        /// <summary>
        /// Shared cursor into the ISO batch store; AddISOInfoToRow sets it to the new row, while
        /// RefreshBatchInfo and ExtractXiso walk it forward with IterNext, so it ends past the last
        /// row after either runs.
        /// </summary>
        private TreeIter iter2;

        // Xbox saves (t3)
        private TreeStore store3;
        private TreeIter iter3;

        // PC saves (t4)
        private TreeStore store4;
        private TreeIter iter4;

        public Tooltips tooltips;

        /// <summary>
        /// The base title is only for the outer shell; CreateGui must run before Popup, FtpToXbox
        /// and the status-label writes because they all use widgets it assigns. Any exception is
        /// only written to the console, so a failed start leaves a partly built window.
        /// </summary>
        public MyGui() : base("MyGui")
        {
            try
            {
                System.Console.WriteLine(NAME + VERSION);
                checkenvos = new CheckEnvOs();
                config = new Config();
                // Ensures one connection is marked active before its index is used to fill the
                // status label and drive-G visibility below.
                config.SetDefaultToActive();
                int index=config.GetIndexActive();

                CreateGui();
                popup = new Popup((Gtk.Window)window1.Toplevel);
                // The Popup is passed so FtpToXbox can show its own error and info dialogs over
                // the main window.
                ftpToXbox = new FtpToXbox(ref config, popup);
                // The four subscriptions connect FtpToXbox back to this window: free-space
                // results, progress events for the worker thread, log text, and the online
                // indicator.
                ftpToXbox.notifyViews += new Notifier(updateLabelResults); // Notify Observer
                ftpToXbox.EventUpdated += new EventHandler(EventFtpThread); // Raise Event
                ftpToXbox.loggerViews += new Logger(LogMsg); // Log Observer
                ftpToXbox.StatusViews += new UpdateStatus(OnLine); // Connection Status

                CurrentGame = new ArrayList();
                iso = new XisoInfoClass();

                AppendText("WELSANO# " + VERSION + " " + WELCOME);
                statuslabelconnexion.Text = config.xboxs[index].name;
                // Drive G labels exist only for connections flagged with Gdrive; the same two
                // visibility lines recur wherever the active connection changes.
                DriveG.Visible=config.xboxs[index].Gdrive;
                labelResultDriveG.Visible=config.xboxs[index].Gdrive;
            
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Glade MyGui Init error: " + e.Message);
            }
        }

        public void CreateGui()
        {
            // Glade
            try
            {
                // Loads the window1 subtree of the Glade description; with no assembly given, the
                // file is looked up as a resource of the running assembly, and every widget field
                // below is fetched by its Glade id.
                Glade.XML gxml = new Glade.XML (null, "xbgmgui.glade", "window1", null);

                window1 = (Gtk.Window) gxml["window1"];
                logo = (Gtk.Image) gxml["logo"];
                xisologo = (Gtk.Image) gxml["xisologo"];
                

                // The transfer-options box has Glade id hbox9; it is hidden after ShowAll and
                // shown again only when an ISO row is selected.
                transfertopionhbox = (HBox) gxml["hbox9"];

                labelDashboard = (Label) gxml["labelDashboard"];
                labelIDresult = (Label) gxml["labelIDresult"];
                labelSpaceresult = (Label) gxml["labelSpaceresult"];
                labelSlackresult = (Label) gxml["labelSlackresult"];
                labelPathresult = (Label) gxml["labelPathresult"];
                labelAlltitlesResult = (Label) gxml["labelAlltitlesResult"];
                labelAllfilesResult = (Label) gxml["labelAllfilesResult"];
                labelAllfoldersResult = (Label) gxml["labelAllfoldersResult"];
                labelAllspaceResult = (Label) gxml["labelAllspaceResult"];
                labelAllslackResult = (Label) gxml["labelAllslackResult"];
                labelAllsizeResult = (Label) gxml["labelAllsizeResult"];
                labelAllFreespaceResult = (Label) gxml["labelAllFreespaceResult"];
                labelResultDriveC = (Label) gxml["labelResultDriveC"];
                labelResultDriveE = (Label) gxml["labelResultDriveE"];
                labelResultDriveF = (Label) gxml["labelResultDriveF"];
                labelResultDriveG = (Label) gxml["labelResultDriveG"];
                DriveG = (Label) gxml["DriveG"];

                DLicons = (CheckButton)gxml["DLicons"];
                Del = (Button) gxml["Del"];
                Push= (Button) gxml["Push"];
                Get = (Button) gxml["Get"];

                labelR1 = (Label) gxml["labelR1"];
                labelR2 = (Label) gxml["labelR2"];
                labelR3 = (Label) gxml["labelR3"];
                Entrygamexbe = (Entry) gxml["Entrygamexbe"];
                Entrygamedir = (Entry) gxml["Entrygamedir"];
                Entryxboxdir = (Entry) gxml["Entryxboxdir"];
                labelnbbatchentry = (Label) gxml["labelnbbatchentry"];
                labelnbbatchsize = (Label) gxml["labelnbbatchsize"];
                labelnbbatchfiles = (Label) gxml["labelnbbatchfiles"];
                halticons = (CheckButton) gxml["halticons"];
                rungame = (CheckButton) gxml["rungame"];
                
                savename = (Label) gxml["savename"];
                nbsavegame= (Label) gxml["nbsavegame"];
                idsavegame = (Label) gxml["idsavegame"];
                dirsavegame = (Label) gxml["dirsavegame"];
                localsavename = (Label) gxml["localsavename"];
                localnbsavegame = (Label) gxml["localnbsavegame"];
                localidsavegame = (Label) gxml["localidsavegame"];
                localdirsavegame = (Label) gxml["localdirsavegame"];

                // Toolbar ids toolbar1 to toolbar7 map to the named fields here, with toolbar5 not
                // used; MyToolbar then fills each with its buttons and callbacks.
                Toptoolbar = (Toolbar) gxml["toolbar1"];
                Gametoolbar = (Toolbar) gxml["toolbar2"];
                ISOtoolbar = (Toolbar) gxml["toolbar3"];
                Logtoolbar = (Toolbar) gxml["toolbar4"];
                Xboxtoolbar = (Toolbar)gxml["toolbar6"];
                PCtoolbar = (Toolbar) gxml["toolbar7"];
                
                statusbar = (Statusbar) gxml["statusbar1"];

                textview = (TextView) gxml["textview"];

                treeview1 = (TreeView) gxml["treeview1"];
                treeview2 = (TreeView) gxml["treeview2"];
                treeview3 = (TreeView) gxml["treeview3"];
                treeview4 = (TreeView) gxml["treeview4"];

                XboxsConnectionCombo= (ComboBox) gxml["XboxsConnectionCombo"];

                // Wires the signal handlers named in the Glade description to methods of this
                // object by name, which is how handlers with no subscription in this file, such as
                // the entry and button-press handlers, get called.
                gxml.Autoconnect (this);

                // Added to Glade
                treeview1.Selection.Changed += new EventHandler(on_List_selection);
                // Selection handlers are added in code, one per tree view, so picking a row
                // refreshes the detail labels and entries of that tab.
                treeview2.Selection.Changed += new EventHandler(on_ISOList_selection);
                treeview3.Selection.Changed += new EventHandler(on_XboxSaveGame_selection);
                treeview4.Selection.Changed += new EventHandler(on_PCSaveGame_selection);
                
                

                window1.Title = NAME + " " + VERSION;
                // Icon and logo pixbufs are also loaded as assembly resources; the same default
                // logo is restored after a game is deleted.
                window1.Icon = new Gdk.Pixbuf(null,"xbgmicon.png");
                pix = new Gdk.Pixbuf(null,"xbgmsharp.png");
                logo.FromPixbuf = pix;

                tooltips=new Tooltips();

                // toolbar
                MyToolbar createtoolbar = new MyToolbar(this);
                createtoolbar.CreateTopToolbar(Toptoolbar);
                createtoolbar.CreateGameToolbar(Gametoolbar);
                createtoolbar.CreateISOToolbar(ISOtoolbar);
                createtoolbar.CreateLogToolbar(Logtoolbar);
                createtoolbar.CreateSaveXboxToolbar(Xboxtoolbar);
                createtoolbar.CreateSavePcToolbar(PCtoolbar);

                // Treeview1 title list
                store = new ListStore(typeof (string), 
                    typeof (long), 
                    typeof (string), 
                    typeof (long),
                    typeof (long),
                    typeof (string),
                    typeof (string),
                    typeof (string),
                    typeof (string),
                    typeof (string),
                    typeof (string)
                    );
                treeview1.Model = store;

                string[] mynames = {"Title", "Size MB", "Folder", "Files", "Folders", "Region", "ID","Space","Slack","XBE","Dir"};
                // Bound is inclusive, so i runs 0 to 10 and matches the eleven store columns one
                // to one.
                for (int i=0; i <= 10; i++)
                {
                    TreeViewColumn col = new TreeViewColumn ();

                    CellRendererText cell = new CellRendererText ();
                    col.Title = mynames[i];
                    col.Resizable = true;

                    // Hide columns
                    if ((i == 2) || (i >=6 && i!=10))
                            col.Visible=false;

                    if (i==2)
                        col.MinWidth = 200;
                    else if (i==0)
                        col.MinWidth = 100;
                    else
                        col.MinWidth = 5;

                    // Order is when click on column titl
                    if (i==10 || i<=6)
                        col.SortColumnId = i;
                    else
                        col.SortColumnId = 0;

                    col.Sizing=TreeViewColumnSizing.Autosize;

                    col.PackStart (cell, true);
                    col.AddAttribute (cell, "text", i);
                    treeview1.AppendColumn (col);
                }
                mynames=null;

                // Convert Iso Tab
                store2 = new ListStore (typeof (string), 
                    typeof (string), 
                    typeof (string), 
                    typeof (string),
                    typeof (string),
                    typeof (string),
                    typeof (string),
                    typeof (string),
                    typeof (string),
                    typeof (string),
                    typeof (string),
                    typeof (bool));
                treeview2.Model = store2;

                string[] iconvmynames = { "XBE Title", "Size", "Game Folder", "Filename", "Region", "Xbox Folder", "files","folders", "xisofullfilename", "iso.totfilesize", "Xbox Connection", "XISO <= v1.10"};
                for (int i=0; i<=11; i++)
                {
                    TreeViewColumn col = treeview2.AppendColumn (iconvmynames[i], new CellRendererText (), "text", i);
                    col.Resizable = true;

                    // Columns 6 to 9 (file count, folder count, full file name, total byte size)
                    // are hidden but read by RefreshBatchInfo, ExtractXiso and the ISO icon
                    // lookup.
                    if (i>=6 && i<=9)
                        col.Visible=false;
                    
                    // Every column sorts by the XBE title.
                    col.SortColumnId = 0;

                    col.Sizing=TreeViewColumnSizing.Autosize;

                }
                iconvmynames=null;
                // XBOX Save treeview3

                store3 = new TreeStore(  typeof (string),  
                    typeof (string), 
                    typeof (string),
                    typeof (string));
                
                treeview3.Model = store3;
                string[] saveinfomynames = {"Name", "Nb", "Id", "Dir"};
                for (int i=0; i <= 3; i++)
                {
                    TreeViewColumn col = new TreeViewColumn ();

                    CellRendererText cell = new CellRendererText ();
                    col.Title = saveinfomynames[i];
                    col.Resizable = true;

                    // Hide columns
                    if (i>=1)
                            col.Visible=false;

                    col.SortColumnId = 0;

                    col.PackStart (cell, true);
                    col.AddAttribute (cell, "text", i);
                    treeview3.AppendColumn (col);
                }
                saveinfomynames=null;
                // Expanding here affects an empty store; AddSaveInfoToRow expands again after rows
                // are added.
                treeview3.ExpandAll();

                // PC Save treeview4

                store4 = new TreeStore(  typeof (string),  
                    typeof (string), 
                    typeof (string),
                    typeof (string));

                treeview4.Model = store4;
                string[] saveinfomynames2 = {"Name", "Nb", "Id", "Dir"};
                for (int i=0; i <= 3; i++)
                {
                    TreeViewColumn col = treeview4.AppendColumn (saveinfomynames2[i], new CellRendererText (), "text", i);
                    if (i>=1)
                            col.Visible=false;
                }
                saveinfomynames2=null;
                treeview4.ExpandAll();


                // Log buffer used by every AppendText call; it must be set before the constructor
                // logs its welcome text.
                buf = textview.Buffer;
                statusbar.Push(1,"Welsano# ready.");
                statusbar.Homogeneous = false;

                statuslabelconnexion = new Label(" My Xbox ");
                statuslabelconnexion.Text = " My Xbox ";

                //Statusbar don't send event, so pakcing the Label in a EventBox
                eventbox = new EventBox();
                eventbox.Add(statuslabelconnexion);
                eventbox.ButtonPressEvent += new ButtonPressEventHandler(OnLabelButtonPressEvent);
                tooltips.SetTip(eventbox,
                    " Select Active Connection ","");
                statusbar.PackStart(eventbox,false,false,0);


                // Starts in the offline state; OnLine switches the stock icon as FtpToXbox reports
                // its connection status.
                OnLineStatusImg=new Gtk.Image(Gtk.Stock.No,IconSize.SmallToolbar);
                statusbar.PackStart(OnLineStatusImg,false,false,0);

                // ShowAll would reveal everything, so the transfer options and dashboard label are
                // hidden right after it and shown later by ISO selection and by the first FTP
                // scan.
                window1.ShowAll();
                transfertopionhbox.Visible=false;
                labelDashboard.Visible=false;

                
                

            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error (in Gladegui::MyGui::CreateGui): " + e.Message);
            }
        }

        //
        // Menu
        //
        /// <summary>
        ///		EventClick Quit ToolBar button
        /// </summary>
        public void OnMyWindowDelete (object o, DeleteEventArgs args) 
        {
            // Setting RetVal to true stops GTK's default destroy of the window; the main loop has
            // already been asked to quit.
            Application.Quit ();
            args.RetVal = true;
        }


        //
        // Toolbar
        //
        /// <summary>
        ///		EventClick About ToolBar button
        /// </summary>
        public void OnToolbarAboutClicked()
        {
            // The dialog is modal through Run; its response value is not used, and the dialog is
            // closed whatever button ended it.
            AboutDialog about = new AboutDialog((Gtk.Window)window1.Toplevel,VERSION);
            System.Console.WriteLine("Got AboutDialog");
            int response = about.Run();
            about.Close();
            about=null;
        }

        public void OnToolbarPrefClicked()
        {
            // The preferences dialog works on its own Config; only an OK response replaces this
            // window's config, and the status label and drive-G labels are refreshed from its
            // active entry.
            PrefGladeDialog pref = new PrefGladeDialog();
            if (pref.Run()== (int) ResponseType.Ok)
            {
                this.config=pref.config;
                config.SetDefaultToActive();
                int index=config.GetIndexActive();
                statuslabelconnexion.Text = config.xboxs[index].name;
                DriveG.Visible=config.xboxs[index].Gdrive;
                labelResultDriveG.Visible=config.xboxs[index].Gdrive;
                // FtpToXbox keeps its own Config reference, so it has to be pointed at the new
                // object or it would keep using the old connection list.
                ftpToXbox.config=this.config;
            }

            pref.Close();
            pref=null;


        }

        /// <summary>
        ///		EventClick Xbox Media Center
        /// </summary>
        public void OnToolbarXBMCClicked()
        {
            try
            {
                // The dashboard label keeps the text Dashboard until a title scan replaces it with
                // the result of CheckDashboard, so that text means the dashboard has not been
                // checked yet.
                if (labelDashboard.Text.Equals("Dashboard"))
                {
                    popup.Error("You need to check your dashboard first.\nUse Scan Titles.");
                    return;
                }

                // Runs the request synchronously on the GUI thread; failures from the FTP layer
                // surface as exceptions shown in an error popup.
                ftpToXbox.ActionNotOnGame(FtpToXbox.Action.xbmc);
                AppendText("Xbox Media Center Start");
            }
            catch(Exception e)
            {
                System.Console.WriteLine("Exception (in Gladegui::OnToolbarXBMCClicked): " + e.Message);
                popup.Error(e.Message);
            }
        }

        /// <summary>
        ///		EventClick Shutdown Xbox ToolBar button
        /// </summary>
        public void OnToolbarShutdownClicked()
        {
            try
            {
                // Same pattern as the XBMC action but without the dashboard check.
                ftpToXbox.ActionNotOnGame(FtpToXbox.Action.shutdown);
                AppendText("Xbox Shutdown");
            }
			catch(Exception e)
            {
                System.Console.WriteLine("Exception (in Gladegui::OnToolbarShutdownClicked): " + e.Message);
                popup.Error(e.Message);
            }
        }

        /// <summary>
        ///		EventClick Restart Xbox ToolBar button
        /// </summary>
        public void OnToolbarRestartClicked()
        {
            try
            {
                ftpToXbox.ActionNotOnGame(FtpToXbox.Action.reboot);
                AppendText("Xbox Reboot");
            }
			catch(Exception e)
            {
                System.Console.WriteLine("Exception (in Gladegui::OnToolbarRestartClicked): " + e.Message);
                popup.Error(e.Message);
            }
        }

        /// <summary>
        ///		EventClick Scan Titles ToolBar button
        /// </summary>
        public void OnToolbarScanTitlesClicked()
        {
            //Clear store
            store.Clear();
            
            // Use cache
            if (config.cachetitles)
            {
                System.Console.WriteLine("Use cache, parse it...");
                AppendText("Use cache to list Xbox Game");
                // With caching on, the cached list is used only when it has at least one title and
                // an info list; otherwise the code falls through to the FTP scan.
                ftpToXbox.GetTitlesCached();
                if ((Convert.ToInt32(ftpToXbox.gameSummary.nbTitles) < 1) || 
                    (ftpToXbox.gameSummary.info == null))
                {
                    System.Console.WriteLine("Use cache but NOT Found launch FTP");
                }
                else
                {
                    updateSummary(ftpToXbox.gameSummary);
                    // Free space for the cached case comes from values saved in the config for the
                    // active connection, not from the Xbox.
                    updateLabelResultsDash (config.GetFreeSpaceActive());
                    return;
                }
            }


            // Use FTP
            if (((Convert.ToInt32(ftpToXbox.gameSummary.nbTitles) < 1 ) || (!(config.cachetitles))))
            {
                try
                {
                    labelDashboard.Visible=true;
                    // Runs on the GUI thread before the worker starts; on failure it still shows
                    // any root free-space values it obtained, then reports MsgError and stops
                    // without starting a scan.
                    if (!ftpToXbox.CheckDashboard())
                    {
                        if (ftpToXbox.Rootspace!=null)
                        {
                            updateLabelResultsDash (ftpToXbox.Rootspace);
                        }

                        popup.Error(ftpToXbox.MsgError);
                        labelDashboard.Text=ftpToXbox.Msg;
                        return;
                    }
                    else
                    {
                        labelDashboard.Text=ftpToXbox.Msg;
                    }


                }
                catch(Exception e)
                {
                    System.Console.WriteLine("Exception (in Gladegui::OnToolbarScanTitlesClicked): " + e.Message);
                    popup.Error(e.Message);
                    return;
                }

                // The worker runs Ftp_Thread; the ThreadNotify must exist before Start so progress
                // events from the worker can wake the GUI thread.
                ThreadStart ts = new ThreadStart(Ftp_Thread);
 
                this.ftp_worker = new System.Threading.Thread(ts);
                this.main_notify = new ThreadNotify(new ReadyEvent(UpdateSummaryThread));
                ftp_worker.Start();
            }
        }

        /// <summary>
        /// 		Raising event
        /// </summary>
        public void EventFtpThread(object sender,EventArgs args)
        {
            System.Console.WriteLine("In EventFtpThread");
            // Called from the thread that raised EventUpdated; WakeupMain only queues
            // UpdateSummaryThread on the GTK main loop, so widgets are never touched from the
            // worker.
            this.main_notify.WakeupMain();
        }

        /// <summary>
        /// 		Scan Title and Save in thread thread
        /// </summary>
        private void UpdateSummaryThread()
        {
            // Runs on the GTK thread after each worker event and maps the current FtpToXbox action
            // to a status bar message; only the ready and error actions do more than that.
            System.Console.WriteLine("In UpdateSummaryThread");

            if (ftpToXbox.action == FtpToXbox.Action.image)
            {
                statusbar.Push(1,"Getting Images....");
            }
            else if (ftpToXbox.action == FtpToXbox.Action.scan)
            {
                statusbar.Push(1,"Scanning Titles....");
            }
            else if (ftpToXbox.action == FtpToXbox.Action.allfreespace)
            {
                statusbar.Push(1,"Getting FreeSpace for all Drive....");
            }
            else if (ftpToXbox.action == FtpToXbox.Action.freespace)
            {
                statusbar.Push(1,"Getting FreeSpace for Game Drive....");
            }
            else if (ftpToXbox.action == FtpToXbox.Action.refresh)
            {
                statusbar.Push(1,"Refreshing Game Menu....");
            }
            else if (ftpToXbox.action == FtpToXbox.Action.getbackup)
            {
                statusbar.Push(1,"Getting All Xbox backup....");
            }
            else if (ftpToXbox.action == FtpToXbox.Action.scanbackup)
            {
                statusbar.Push(1,"Scanning Xbox backup....");
            }
            else if (ftpToXbox.action == FtpToXbox.Action.connect)
            {
                int index=config.GetIndexActive();
                statusbar.Push(1,"Connecting to "+config.xboxs[index].name+" with IP "+config.xboxs[index].ip+"....");
            }

            else if (ftpToXbox.action == FtpToXbox.Action.ready)
            {
                statusbar.Push(1,"WELSANO# Ready.");
    
                // Title results are applied once per job: Done is cleared when a scan starts and
                // set here, so later ready events do not add the same rows again; a scan whose
                // nbTitles is 0 or whose Rootspace is null falls to the save-info branch.
                if ((ftpToXbox.gameSummary.nbTitles != 0) && 
                    (ftpToXbox.Rootspace != null) && 
                    (!ftpToXbox.Done))
                {
					updateSummary(ftpToXbox.gameSummary);
					updateLabelResults(ftpToXbox.Rootspace);
                    ftpToXbox.Done=true;
                }
                else if ((ftpToXbox.MySaveInfo !=null) && (!ftpToXbox.Done))
                {
                    updateBackupInformation(ftpToXbox.MySaveInfo);
                    ftpToXbox.Done=true;
                }
                
                LogMsg(ftpToXbox.Msg);

            }
            else if (ftpToXbox.action == FtpToXbox.Action.error)
            {
                statusbar.Push(1,"WELSANO# Error.");
                popup.Error(ftpToXbox.MsgError);
                // Resets the action so the error popup is not shown again on the next wake-up.
                ftpToXbox.action=FtpToXbox.Action.ready;
            }
            
            OnLine(ftpToXbox.Online);

			// Drains pending GTK events so status bar and list updates are painted before control
			// returns to the main loop.
			while(Gtk.Application.EventsPending())
			{
				Gtk.Application.RunIteration();
			}
        }

        /// <summary>
        ///		FTP thread and get information from xbox (title etc...)
        /// </summary>
        private void Ftp_Thread()
        {
            try
            {
                System.Console.WriteLine("In Ftp_Thread");
                // Done is cleared so UpdateSummaryThread applies this scan's results once; DLicons
                // decides whether title images are downloaded along with the list.
                ftpToXbox.Done=false;
                ftpToXbox.In_Thread=true;
                ftpToXbox.GetTitles(DLicons.Active);
                ftp_worker.Abort();
                ftpToXbox.In_Thread = false;
                ftpToXbox.Online=false;
                ftpToXbox.action=FtpToXbox.Action.ready;
                System.Console.WriteLine("End Ftp_Thread");
            }
			catch(Exception e)
            {
                System.Console.WriteLine("Exception (in Gladegui::Ftp_Thread): " + e.Message);
                // The catch sets Online, action and In_Thread back to their idle values.
                ftpToXbox.Online = false;
                ftpToXbox.action=FtpToXbox.Action.ready;
                ftpToXbox.In_Thread = false;
                ftp_worker.Abort();
            }

        }

        /// <summary>
        ///		EventClick Launch Game ToolBar button
        /// </summary>
        public void OnToolbarLaunchClicked()
        {
            // Does nothing when no title is selected; otherwise CurrentGame is the four-entry list
            // built by on_List_selection.
            if (CurrentGame.Count!=0)
            {
                System.Console.WriteLine(CurrentGame[0]);
                System.Console.WriteLine(CurrentGame[1]);
                System.Console.WriteLine(CurrentGame[2]);
                System.Console.WriteLine(CurrentGame[3]);

                if (ftpToXbox.LaunchGame(CurrentGame))
                {
                    popup.Info(CurrentGame[0]+" Launched");
                    AppendText(CurrentGame[0]+" Launched");
                }
            }
        }
        /// <summary>
        /// EventHandler-shaped overload so the same launch can be hooked to a popup menu item.
        /// </summary>
        public void OnToolbarLaunchClicked(object o, EventArgs args)
        {
            OnToolbarLaunchClicked();
        }

        /// <summary>
        ///		EventClick Delete Game ToolBar button
        /// </summary>
        public void OnToolbarDeleteClicked()
        {
            if (CurrentGame.Count!=0)
            {
                System.Console.WriteLine(CurrentGame[2]);
                // The dialog exposes an action code: 1 keeps the game's saves, 2 and 3 delete them
                // with the game.
                DeleteDialog mydelete = new DeleteDialog(CurrentGame[0].ToString());
                int response = mydelete.Run();
                System.Console.WriteLine("Got DeleteDialog");
                if (mydelete.action==1) deletesave=false;
                if (mydelete.action==2) deletesave=true;
                if (mydelete.action==3) deletesave=true;

                mydelete.Close();
                mydelete=null;

                // Deletion runs only on an OK response and only if FtpToXbox reports success;
                // UpdateDeleteInfo then relies on the deleted row still being the selection in
                // treeview1.
                if ((response==(int) ResponseType.Ok) && (ftpToXbox.DeleteGame(CurrentGame,deletesave)))
                {
                    AppendText("Game "+CurrentGame[0].ToString()+" deleted");
                    UpdateDeleteInfo();
                }
            }
        }
        private void OnToolbarDeleteClicked(object o, EventArgs args)
        {
            OnToolbarDeleteClicked();
        }

        /// <summary>
        ///		EventClick Rename Game ToolBar button
        /// </summary>
        public void OnToolbarRenameClicked()
        {
            if (CurrentGame.Count!=0)
            {
                // The dialog starts with the current title; its Game property holds the edited
                // name read after Run.
                RenameDialog dialog = new RenameDialog(CurrentGame[0].ToString());
                int response = dialog.Run();
                System.Console.WriteLine("Got RenameDialog");
                string gamename=dialog.Game;
                System.Console.WriteLine("New name: "+gamename);
                dialog.Close();
                dialog=null;

                // Only the log is updated on success; the row in the title list keeps its old
                // title.
                if ((response==(int) ResponseType.Ok) && (ftpToXbox.RenameGame(CurrentGame,gamename)))
                {
                    AppendText("Game "+CurrentGame[0].ToString()+" rename to "+gamename);
                }
            }
        }
        private void OnToolbarRenameClicked(object o, EventArgs args)
        {
            OnToolbarRenameClicked();
        }

        /// <summary>
        /// Export the game list to file
        /// </summary>
        public void OnToolbarExportClicked()
        {

            // Export is offered only when the list has a first row; that iterator is passed to
            // ExportTo as the starting row.
            store.GetIterFirst(out iter);
            if (store.IterIsValid (iter))
            {
                MyChooserDialog savechooser = new MyChooserDialog((Gtk.Window)window1.Toplevel);
                ResponseType response = savechooser.SaveAsDialog("Export Game List to Html.",true);    // Call the save dialog
                savechooser.Hide();
                if ((response == ResponseType.Ok) && (savechooser.FileName.Length != 0))
                {
                    System.Console.WriteLine(savechooser.FileName);                 
                    ExportGladeDialog exportdialog = new ExportGladeDialog((Gtk.Window)window1.Toplevel);
                    
                    // Options
                    bool[] resp=exportdialog.Run();
                    exportdialog.Close();

                    ExportTo export = new ExportTo(popup,store,iter,resp);
                    export.HTML(savechooser.FileName);
                    export=null;
                    exportdialog=null;
                }
                savechooser.Close();
                savechooser=null;
            }
        }

        /// <summary>
        ///		EventClick Open ISO ToolBar button
        /// </summary>
        public void OnToolbarOpenISOClicked()
        {

            try
            {
                // Reads an ISO picked by the user and appends it as a new batch row; the chooser's
                // checkbox gives the compatibility flag stored in iso and in column 11.
                MyChooserDialog filechooser = new MyChooserDialog((Gtk.Window)window1.Toplevel);
                ResponseType response = filechooser.OpenFileDialog("Choose a ISO file.");
                System.Console.WriteLine("FileChooserDialog filename = '{0}'", filechooser.FileName);
                if ((response == ResponseType.Ok) && (filechooser.FileName.Length != 0))
                {

                    iso.xisofilename = filechooser.FileName;
                    iso.xisocompat=filechooser.xisocompatCheckBox.Active;

                    filechooser.Hide();

                    //Locals
                    iso.xbe = true;
                    iso.Nbfiles = 0;
                    iso.Nbdir = 0;
                    iso.totfilesize = 0;

                    iso.getfileiniso();

                    // The size label text, for example "700 MB", is also stored as column 1 of the
                    // new row; RefreshBatchInfo relies on the number coming before the first
                    // space.
                    labelR1.Text = iso.isosize.ToString() + " MB";
                    labelR2.Text = iso.Nbfiles.ToString();
                    labelR3.Text = iso.Nbdir.ToString();

                    Entrygamexbe.Text = iso.GameName;
                    string[] mydir=config.GetDirectoryActive();
                    // The Xbox folder defaults to the first directory configured for the active
                    // connection.
                    Entryxboxdir.Text = mydir[0];
                    Entrygamedir.Text = iso.GameFolder;

                    GenerateXboxsConnectionCombo();

                    // XBE Title=0 ; Size=1 ; Game Folder=2 ; Filename=3 ; Region=4 ; Xbox Folder=5
                    // Nb files=6 ; Nb folders=7 ; Full Filename=8 ; Total Filesize=9 ; Xbox Connection=10
                    string[] addinfo =  new String[11];
                    // Region codes map as 1 to NTSC, 2 to JP and 4 to PAL; any other value,
                    // including a combination such as 5, is shown as Mix.
                    if (iso.GameRegion == 1) {
                        addinfo = new string[] {iso.GameName,labelR1.Text,iso.GameFolder,
                            System.IO.Path.GetFileName(iso.xisofilename),"NTSC",Entryxboxdir.Text,iso.Nbfiles.ToString(),
                            iso.Nbdir.ToString(),iso.xisofilename,iso.totfilesize.ToString(),config.GetNameActive()};
                    } else if (iso.GameRegion == 2) {
                        addinfo = new string[] {iso.GameName,labelR1.Text,iso.GameFolder,
                            System.IO.Path.GetFileName(iso.xisofilename),"JP",Entryxboxdir.Text,iso.Nbfiles.ToString(),
                            iso.Nbdir.ToString(),iso.xisofilename,iso.totfilesize.ToString(),config.GetNameActive()};
                    } else if (iso.GameRegion == 4) {
                        addinfo = new string[] {iso.GameName,labelR1.Text,iso.GameFolder,
                            System.IO.Path.GetFileName(iso.xisofilename),"PAL",Entryxboxdir.Text,iso.Nbfiles.ToString(),
                            iso.Nbdir.ToString(),iso.xisofilename,iso.totfilesize.ToString(),config.GetNameActive()};
                    } else {
                        addinfo = new string[] {iso.GameName,labelR1.Text,iso.GameFolder,
                            System.IO.Path.GetFileName(iso.xisofilename),"Mix",Entryxboxdir.Text,iso.Nbfiles.ToString(),
                            iso.Nbdir.ToString(),iso.xisofilename,iso.totfilesize.ToString(),config.GetNameActive()};
                    }

                    // Appends the row, which also moves iter2 to it, and then recomputes the batch
                    // totals.
                    AddISOInfoToRow(addinfo);
                    RefreshBatchInfo();

                    //Icon from xbe
                    if ( (Enum.GetName(typeof(PlatformID), Environment.OSVersion.Platform)).StartsWith("Win"))
                    {
                        try {
                            Freeimage freeimage = new Freeimage(checkenvos.bindir);
                            freeimage.Convert(iso.xisofilename,checkenvos.workingdir);
                            Gdk.Pixbuf xisoicon=GetPixbufFromFile(iso.xisofilename + ".bmp");
                            xisologo.Pixbuf  = xisoicon;
                            xisoicon=null;
                        }
                        catch (Exception e) {
                            System.Console.WriteLine("Exception (in Gladegui::OnToolbarOpenISOClicked::Freeimage): " + e.Message);
                            System.Console.WriteLine("Error: Unable to open xbe icon file:\n" + e.Message);
                            AppendText(e.Message);
                        }
                        // The converter may change the current directory, so it is restored to the
                        // working directory that relative paths like titleimage and saves depend
                        // on.
                        Directory.SetCurrentDirectory(checkenvos.workingdir);
                    }
                    
                    addinfo=null;
                }

                filechooser.Close();
                filechooser=null;

                // Focus moves to the batch list so the newly added row can be selected with the
                // keyboard.
                treeview2.IsFocus=true;
            }
            catch(Exception e)
            {
                System.Console.WriteLine("Exception (in Gladegui::OnToolbarOpenISOClicked): " + e.Message);
                popup.Error("Error: Unable to open/read iso file:\n"+iso.ErrMsg+"\n"+ e.Message);
                AppendText(iso.ErrMsg+"\n"+e.Message);
            }
        }

        /// <summary>
        ///		EventClick ISO Convert ToolBar button
        /// </summary>
        public void OnToolbarUploadISOClicked()
        {

            // Uploads every row of the batch, not only the selected one: ExtractXiso walks from
            // the first row to the end, and an empty batch only shows a hint.
            store2.GetIterFirst (out iter2);
            if (store2.IterIsValid (iter2))
            {
                // Cancel or error stops here, so no refresh, shutdown or launch is sent after a
                // failed transfer.
                if (!ExtractXiso())
                {
                    System.Console.WriteLine("Extraction cancelled!");
                    return;
                }
    
                // Refresh Gamelist
                try
                {
                    // Asks the Xbox side to refresh its game menu; a failure is reported but the
                    // remaining steps still run.
                    ftpToXbox.ActionNotOnGame(FtpToXbox.Action.refresh);
                }
                catch(Exception e)
                {
                    System.Console.WriteLine("Exception (in Gladegui::OnToolbarUploadISOClicked): " + e.Message);
                    popup.Error(e.Message);
                }


                // Shutdown Xbox
                if (halticons.Active)
                {
                    ftpToXbox.ActionNotOnGame(FtpToXbox.Action.shutdown);
                    popup.Info("Xbox Shutdown");
                    AppendText("Xbox Shutdown");
                }

                //Like XISOConvert 0.3
                if ( rungame.Active)
                {
                    // Builds the launch path from the selected row: Xbox folder "E:/Games" and
                    // game folder "Halo" give "E:/Games/Halo/default.xbe"; with no selection both
                    // values are null and nothing is launched.
                    string xboxdir = GetSelectedISOListInfo(true);
                    string pcdir = GetSelectedISOListInfo(false);
                    string mygame = null;

                    if ( (xboxdir!=null) && (pcdir!=null))
                    {

                        System.Console.WriteLine("[{0}]/[{1}]/default.xbe", xboxdir, pcdir);
                        mygame = xboxdir + "/" + pcdir + "/default.xbe";


                        ftpToXbox.LaunchGame(mygame);                    
                        popup.Info("Game Launched");
                        AppendText("Game Launched");


                    }
                
                    mygame=null;
                    pcdir=null;
                    xboxdir=null;
                
                }

                Console.WriteLine("End UploadISO");

                AppendText(buf,"End Upload xISO");
            }
            else
            {
                AppendText(buf,"You need to select an xISO file.");
                popup.Info("You need to select an xISO file.");
            }
        }

        /// <summary>
        ///		EventClick Extract ISO ToolBar button
        /// </summary>
        public void OnToolbarExtractISOClicked()
        {
            // Extracts an ISO to a PC folder instead of the Xbox: one chooser picks the file, then
            // the same chooser picks the destination directory.
            MyChooserDialog filechooser = new MyChooserDialog((Gtk.Window)window1.Toplevel);
            ResponseType response = filechooser.OpenFileDialog("Choose a ISO file.");
            System.Console.WriteLine("FileChooserDialog filename = '{0}'", filechooser.FileName);

            if ((response == ResponseType.Ok) && (filechooser.FileName.Length != 0))
            {
                //
                // Open ISO file
                //
                string filename=filechooser.FileName;
                
                filechooser.Close();

                //
                // Choose Destination
                //
                filechooser.SelectDirDialog("Choose a Destination Directory.");
                System.Console.WriteLine("DirChooserDialog filename = '{0}'", filechooser.FileName);
                string dirname=filechooser.FileName;

                filechooser.Hide();

                // An empty directory name means the directory choice was cancelled, and nothing is
                // extracted.
                if (dirname.Length != 0)
                {
                    System.Console.WriteLine("File : ["+filename+"] Dir: ["+dirname+"]");

                    iso.xisocompat=filechooser.xisocompatCheckBox.Active;
                    iso.xisofilename = filename;
                    iso.GameRootFolder = dirname;
                    // xbe false puts ExtractXiso in the single-image PC mode that uses
                    // iso.GameRootFolder and iso.GameFolder.
                    iso.xbe = false;
                    
                    //Locals
                    iso.Nbfiles = 0;
                    iso.totfilesize = 0;

                    try
                    {
                        // Reads the image to fill the counts; on failure xbe is set back to true
                        // so the upload mode stays the default.
                        iso.getfileiniso();
                    }
                    catch(Exception e)
                    {
                        System.Console.WriteLine("Exception (in Gladegui::OnToolbarExtractISOClicked): " + e.Message);
                        popup.Error("Error: Unable to open/read iso file:\n"+iso.ErrMsg+"\n"+ e.Message);
                        AppendText(iso.ErrMsg+"\n"+e.Message);
                        iso.xbe=true;
                        filechooser.Close();
                        return;
                    }

                    string game=System.IO.Path.GetFileName(filename);
                    // The game folder is the file name up to its last dot, so "Halo.iso" gives
                    // "Halo" and "a.b.iso" gives "a.b".
                    game=game.Substring(0,System.IO.Path.GetFileName(filename).LastIndexOf('.'));
                    iso.GameFolder=game;
                    game=null;
                    // Convert ISO
                    ExtractXiso();
                    


                    // Afterwards the working directory is restored and the iso fields are cleared
                    // so the next batch upload does not see this extraction's paths.
                    Directory.SetCurrentDirectory(checkenvos.workingdir);
                    iso.GameFolder=null;
                    iso.GameName=null;
                    iso.GameRootFolder=null;
                    iso.xisofilename=null;
                    iso.xbe=true;

                }
            }
            filechooser.Close();
            filechooser=null;
        }



        public void OnToolbarUploadDirClicked()
        {
            // The directory upload dialog gets the shared config and runs modally; a collection is
            // forced after it closes.
            UploadDirGladeDialog uploaddir = new UploadDirGladeDialog(config,(Gtk.Window)window1.Toplevel);
            uploaddir.Run();
            uploaddir.Close();
            uploaddir=null;
            System.GC.Collect();
        }

        /// <summary>
        ///		EventClick Clear batch ToolBar button
        /// </summary>
        public void OnToolbarClearBatchClicked()
        {
            //Clear
            store2.Clear();                
            // With the store empty, RefreshBatchInfo writes 0 entries, "0 MB" and 0 files.
            RefreshBatchInfo();

            labelR1.Text = "0";
            labelR2.Text = "0";
            labelR3.Text = "0";

            Entrygamexbe.Text = "";
            Entryxboxdir.Text = "";
            Entrygamedir.Text = "";

            //Hide buttons
            transfertopionhbox.HideAll();

        }

        // PC Save game

        /// <summary>
        ///		EventClick Scan Xbox Save ToolBar button
        /// </summary>
        public void OnToolbarScanSaveClicked(object o, EventArgs args)
        {
            // Clears the Xbox save tree and starts Ftp_SaveThread; results come back through
            // UpdateSummaryThread and updateBackupInformation.
            try
            {
                System.Console.WriteLine("OnToolbarScanSaveClicked");

                store3.Clear();

                ThreadStart ts = new ThreadStart(Ftp_SaveThread);
                this.ftp_worker = new System.Threading.Thread(ts);
                this.main_notify = new ThreadNotify(new ReadyEvent(UpdateSummaryThread));
                ftp_worker.Start();

            }
            catch(Exception e)
            {
                System.Console.WriteLine("Exception (in Gladegui::OnToolbarScanSaveClicked): " + e.Message);
            }
        }

        /// <summary>
        ///		FTP thread and get the save game list from xbox
        /// </summary>
        private void Ftp_SaveThread()
        {
            try
            {
                System.Console.WriteLine("In Ftp_SaveThread");
                ftpToXbox.Done=false;
                // Clearing Rootspace makes UpdateSummaryThread take the save-info branch instead
                // of the title branch.
                ftpToXbox.Rootspace=null;
                ftpToXbox.In_Thread=true;
                ftpToXbox.GetListSaveGame();
                ftp_worker.Abort();
                ftpToXbox.In_Thread = false;
                ftpToXbox.Online=false;
                ftpToXbox.action=FtpToXbox.Action.ready;
                System.Console.WriteLine("End Ftp_SaveThread");
            }
			catch(Exception e)
            {
                System.Console.WriteLine("Exception (in Gladegui::Ftp_SaveThread): " + e.Message);
                ftpToXbox.Online = false;
                ftpToXbox.action=FtpToXbox.Action.ready;
                ftpToXbox.In_Thread = false;
                ftp_worker.Abort();
            }

        }


        /// <summary>
        ///		EventClick Backup Xbox Save ToolBar button
        /// </summary>
        public void OnToolbarBackupSaveClicked(object o, EventArgs args)
        {
            // A backup needs a save list from a previous scan; with SaveInfos null nothing
            // happens.
            try
            {
                if (SaveInfos == null) return;

                System.Console.WriteLine("OnToolbarBackupSaveClicked");
                // Save Tree to file
                SaveXml save=new SaveXml();
                // The current save list is written to the local XML first, so the PC side can list
                // it later through OnToolbarScanPCSaveClicked.
                save.SaveAll(SaveInfos);

                ThreadStart ts = new ThreadStart(Ftp_BackupThread);
                this.ftp_worker = new System.Threading.Thread(ts);
                this.main_notify = new ThreadNotify(new ReadyEvent(UpdateSummaryThread));
                ftp_worker.Start();

            }
            catch(Exception e)
            {
                System.Console.WriteLine("Exception (in Gladegui::OnToolbarBackupSaveClicked): " + e.Message);
            }
        }

        /// <summary>
        ///		FTP thread and backup all save games from xbox
        /// </summary>
        private void Ftp_BackupThread()
        {
            try
            {
                System.Console.WriteLine("In Ftp_BackupThread");
                // Done is set to true here so UpdateSummaryThread does not redisplay titles or
                // save lists when the backup reports ready.
                ftpToXbox.Done=true;
                ftpToXbox.In_Thread=true;
                ftpToXbox.BackupAllSaveGame(SaveInfos);
                ftp_worker.Abort();
                ftpToXbox.In_Thread = false;
                ftpToXbox.Online=false;
                ftpToXbox.action=FtpToXbox.Action.ready;
                System.Console.WriteLine("End Ftp_BackupThread");
            }
			catch(Exception e)
            {
                System.Console.WriteLine("Exception (in Gladegui::Ftp_BackupThread): " + e.Message);
                ftpToXbox.Online = false;
                ftpToXbox.action=FtpToXbox.Action.ready;
                ftpToXbox.In_Thread = false;
                ftp_worker.Abort();
            }

        }


        /// <summary>
        ///		EventClick Scan PC Save over PC Save Manager ToolBar button
        /// </summary>
        public void OnToolbarScanPCSaveClicked(object o, EventArgs args)
        {
            try
            {

                System.Console.WriteLine("OnToolbarScanPCSaveClicked");

                // Reads the locally stored save list, replaces SaveInfos with it and rebuilds the
                // PC tree; later PC deletions edit this same array.
                SaveXml save=new SaveXml();
                save.SaveOpen();
                SaveInfos=save.GetAllXboxGame();
                save.SaveClose();

                store4.Clear();


                AddSaveInfoToRow(iter4,store4,treeview4);

            }
            catch(Exception e)
            {
                System.Console.WriteLine("Exception (in Gladegui::OnToolbarScanPCSaveClicked): " + e.Message);
            }
        }


        /// <summary>
        /// 	Get or Push selected item
        /// </summary>
        public void OnToolbarGetClicked(object o, EventArgs args)
        {
            System.Console.WriteLine("Got OnToolbarGetClicked (From Xbox to PC)");
            // Copies the selected Xbox save to the PC; the title ID in column 2 identifies it, so
            // a profile row sends its parent game's ID.
            FindItAddIt(treeview3,true);           
        }

        public void OnToolbarPushClicked(object o, EventArgs args)
        {
            System.Console.WriteLine("Got OnToolbarPushClicked (From Local to Xbox)");
            FindItAddIt(treeview4,false);           
        }

        /// <summary>
        /// Shared by Get and Push: with nothing selected it does nothing, and any exception is only
        /// written to the console.
        /// </summary>
        private void FindItAddIt(TreeView mytreeview, bool fromxbox)
        {
            try
            {
                TreeIter iter;
                TreeModel model;
                if (mytreeview.Selection.GetSelected (out model, out iter))
                {
                    System.Console.WriteLine(model.GetValue (iter,0)+" "+model.GetValue (iter,1)+" "+model.GetValue (iter,2));

                    if (fromxbox)
                    {
                        ftpToXbox.BackupOneSaveGame(((string)model.GetValue (iter,2)));
                    }
                    else
                    {
                        ftpToXbox.PushOneSaveGame(((string)model.GetValue (iter,2)));
                    }
                }

            }
            catch(Exception e)
            {
                System.Console.WriteLine("In FindItAddIt {0}",e.Message);
            }
        }


        /// <summary>
        /// 	Delete selected item
        /// </summary>
        public void OnToolbarDelPCSaveClicked(object o, EventArgs args)
        {
            System.Console.WriteLine("Got OnToolbarDelPCSaveClicked");
            FindItRemoveIt(store4,treeview4,false);
        }
        
        public void OnToolbarDelXboxSaveClicked(object o, EventArgs args)
        {
            System.Console.WriteLine("Got OnToolbarDelXboxSaveClicked");
            FindItRemoveIt(store3,treeview3,true);
        }

        private void FindItRemoveIt(TreeStore mystore,TreeView mytreeview, bool fromxbox)
        {
            try
            {
                TreeIter iter;
                TreeModel model;
                if (mytreeview.Selection.GetSelected (out model, out iter))
                {
                    System.Console.WriteLine(model.GetValue (iter,0)+" "+model.GetValue (iter,1)+" "+model.GetValue (iter,2));
                    string myarg=null;
                    bool profil;
                    // Depth 0 is a whole save game and deleting it takes all its profiles; a
                    // deeper row is one profile, whose directory from column 3 is passed on.
                    if (mystore.IterDepth(iter) == 0)
                    {
                        myarg="save game\n"+model.GetValue (iter,0)+" and all is profil(s)";
                        profil=false;
                    }
                    else
                    {
                        myarg="profil\n"+model.GetValue (iter,0);
                        profil=true;
                    }
                    if (RemoveSaveGame(myarg,(string)model.GetValue (iter,2), (string)model.GetValue (iter,3),fromxbox,profil))
                    {
                        // The row leaves the tree only after the delete was confirmed and
                        // succeeded.
                        mystore.Remove(ref iter);
                    }

                }

            }
            catch(Exception e)
            {
                System.Console.WriteLine("In FindItRemoveIt {0}",e.Message);
            }
        }

        /// <summary>
        /// Returns true only when the user confirms and the delete succeeds; for the Xbox the FTP
        /// call decides, while on the PC it edits SaveInfos and the local files.
        /// </summary>
        private bool RemoveSaveGame(string game,string id, string saveprofil, bool fromxbox, bool profil)
        {
            try
            {
                string myquestion=null;
                if (fromxbox)
                {
                    myquestion = "Are you sure you want to delete the "+game+" from xbox ?";
                }
                else
                {
                    myquestion = "Are you sure you want to delete the "+game+" ?";
                }

                if (popup.Question(myquestion))
                {
                    if (fromxbox)
                    {
                        if (!ftpToXbox.DeleteSaveGame(id,saveprofil,profil)) return false;
                    }
                    else
                    {
                        SaveXml save=new SaveXml();
                        if (profil)
                        {
                            save.RemoveOne(SaveInfos, saveprofil);
                        }
                        else
                        {
                            // Removing a whole PC save deletes saves/<id>.zip relative to the
                            // current directory, then drops the entry from SaveInfos; for ID ABC
                            // the file is saves/ABC.zip.
                            File.Delete("saves"+System.IO.Path.DirectorySeparatorChar+id+".zip");
                            save.RemoveOne(SaveInfos, id);
                        }
                        save=null;
                    }



                    AppendText(game+" deleted");

                    return true; 
                }
                else
                {
                    myquestion=null;
                    return false;
                }
            }
            catch(Exception e)
            {
                System.Console.WriteLine("In RemoveSaveGame {0}",e.Message);
                return false;
            }
        }


        /// <summary>
        ///		Left Popup Menu for store 1
        /// </summary>
        /// 
        [GLib.ConnectBefore]
        public void OnTreeviewButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            Gdk.EventButton e = args.Event;
            System.Console.WriteLine("Button click");
            switch (e.Button)
            {
                case 3:PopupMenuGame(e); break;
                case 1: System.Console.WriteLine("First click"); break;
                default: break;
            }
        }
        
        private void PopupMenuGame(Gdk.EventButton ev)
        {
            System.Console.WriteLine("Popup Menu Game!");

            // The menu is rebuilt on every call, so its items always point at the current
            // handlers.
            menu=null;
            if (menu == null) {
                menu = new Menu ();
                AccelGroup ag = new AccelGroup();


                ImageMenuItem launch3 = new ImageMenuItem(Gtk.Stock.Execute, ag);
                // Menu items reuse the toolbar overloads, which act on CurrentGame, the row
                // selected in the list.
                launch3.Activated += new EventHandler(OnToolbarLaunchClicked);
                menu.Append (launch3);
                
                ImageMenuItem editgame3 = new ImageMenuItem("Edit", ag);
                pix = new Gdk.Pixbuf(null,"edit.png");
                editgame3.Image = new Gtk.Image (pix);
                editgame3.Activated += new EventHandler(OnToolbarRenameClicked);
                menu.Append (editgame3);

                ImageMenuItem removegame3 = new ImageMenuItem(Gtk.Stock.Delete, ag);
                removegame3.Activated += new EventHandler(OnToolbarDeleteClicked);
                menu.Append (removegame3);

            }

            menu.ShowAll();
            // When no event is given, button and time 0 are passed to Popup.
            menu.Popup(null,null,null, (ev==null) ? 0 : ev.Button, (ev==null) ? 0 : ev.Time);

        }

        private void PopupMenuCb(object o, PopupMenuArgs args)
        {
           System.Console.WriteLine("Popup Menu Game Cb!");
           PopupMenuGame(null);
        }

        

        /// <summary>
        ///		Selection on store 1
        /// </summary>
        private void on_List_selection(object o, EventArgs args)
        {
            TreeIter iter;
            // Copies the selected row into the detail labels and CurrentGame; space and slack are
            // stored without a unit, so " MB" is added here.
            if ( ((TreeSelection) o).GetSelected (out iter)) 
            {
                string title = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 0);
                labelIDresult.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 6);
                labelSpaceresult.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 7)+" MB";
                labelSlackresult.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 8)+" MB";
                System.Console.WriteLine("Result selection: "+title);
                UpdateSelectedTitleImage ((string)((TreeSelection) o).TreeView.Model.GetValue(iter, 6));

                // The list is cleared and refilled in the fixed order title, XBE, Dir, ID.
                if (CurrentGame!=null) CurrentGame.Clear();
                CurrentGame.Add (title);
                CurrentGame.Add ((string)((TreeSelection) o).TreeView.Model.GetValue(iter, 9));
                CurrentGame.Add ((string)((TreeSelection) o).TreeView.Model.GetValue(iter, 10));
                CurrentGame.Add (labelIDresult.Text);
                // Path label from the Dir column: a value such as "/E/Games/Halo/" is cut before
                // the character preceding its last slash, giving "/E/Games/Hal", whose directory
                // part is "/E/Games".
                labelPathresult.Text=System.IO.Path.GetDirectoryName(CurrentGame[2].ToString().Substring(0,CurrentGame[2].ToString().LastIndexOf('/')-1));

                System.Console.WriteLine("Nb info in CurrentGame: "+CurrentGame.Count);
                System.Console.WriteLine("==> {0},{1},{2},{3}",
                    CurrentGame[0],
                    CurrentGame[1],
                    CurrentGame[2],
                    CurrentGame[3]);
            }
        }


        /// <summary>
        ///		PixBuf from file
        /// </summary>
        static private Gdk.Pixbuf GetPixbufFromFile(string filename)
        {
            try
            {
                // Loads from a file path; GLib errors are logged with the file name and rethrown
                // for the caller's own handling.
                return new Gdk.Pixbuf (filename);
            }
            catch(GLib.GException e)
            {
                System.Console.WriteLine("Error: Cannot Open image file: {0}", filename);
                throw e;
            }
        }

        /// <summary>
        ///		Update Titles Image
        /// </summary>
        public void UpdateSelectedTitleImage(string id)
        {
            // Title images are looked up only when DLicons is checked, as titleimage/<ID>.bmp
            // relative to the current directory.
            if (DLicons.Active)
            {
                try
                {
                    Gdk.Pixbuf logoicon=GetPixbufFromFile("titleimage"+System.IO.Path.DirectorySeparatorChar+id+".bmp");
                    logo.Pixbuf=logoicon;
                    logoicon=null;
                }
                catch(Exception e)
                {
                    System.Console.WriteLine("Error: Unable to open cache icon file:\n"+e.Message);
                    AppendText(e.Message);
                }
            }
        }

        /// <summary>
        ///		Right Popup Menu for store 2
        /// </summary>
        [GLib.ConnectBefore]
        public void OnTreeviewUploadISOButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            Gdk.EventButton e = args.Event;
            System.Console.WriteLine("Button click");
            switch (e.Button)
            {
                case 3:PopupMenuIso(e); break;
                case 1: System.Console.WriteLine("First click"); break;
                default: break;
            }
        }

        private void PopupMenuIso(Gdk.EventButton ev)
        {
            System.Console.WriteLine("Popup Menu Iso!");

            menu=null;
            if (menu == null) {
                menu = new Menu ();
                AccelGroup ag = new AccelGroup();

                ImageMenuItem removexiso = new ImageMenuItem(Gtk.Stock.Delete, ag);
                removexiso.Activated += new EventHandler(OnToolbarDeleteXisoClicked);
                menu.Append (removexiso);

                ImageMenuItem clearbatch = new ImageMenuItem(Gtk.Stock.Clear, ag);
                clearbatch.Activated += new EventHandler(OnToolbarClearBatchClicked);
                menu.Append (clearbatch);
            }

            menu.ShowAll();
            menu.Popup(null,null,null, (ev==null) ? 0 : ev.Button, (ev==null) ? 0 : ev.Time);
        }

        /// <summary>
        /// Removes the selected batch row and recomputes the totals; with nothing selected it does
        /// nothing.
        /// </summary>
        public void OnToolbarDeleteXisoClicked(object o, EventArgs args)
        {
            TreeIter iter;
            TreeModel model;
            if (treeview2.Selection.GetSelected (out model, out iter))
            {
                store2.GetPath(iter);
                store2.Remove(ref iter);
                RefreshBatchInfo();
            }
        }

        public void OnToolbarClearBatchClicked(object o, EventArgs args)
        {
            OnToolbarClearBatchClicked();
        }

        private void PopupMenuIsoCb(object o, PopupMenuArgs args)
        {
           System.Console.WriteLine("Popup Menu Iso Called!");
           PopupMenuIso(null);
        }

        //
        // PC Save game
        //

        /// <summary>
        ///		EventClick selected from store 3
        /// </summary>
        private void on_XboxSaveGame_selection(object o, EventArgs args)
        {
            TreeIter iter;
            // Copies all four columns of the selected Xbox save row into the labels; for a game
            // row the directory column is null.
            if ( ((TreeSelection) o).GetSelected (out iter)) 
            {
                savename.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 0);
                nbsavegame.Text= (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 1);
                idsavegame.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 2);
                dirsavegame.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 3);
                    
                System.Console.WriteLine(((string)((TreeSelection) o).TreeView.Model.GetValue(iter, 0))+ " " +
                (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 1)+ " " +
                (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 2));
            }
         }

        /// <summary>
        ///		EventClick selected from store 4
        /// </summary>
        private void on_PCSaveGame_selection(object o, EventArgs args)
        {
            TreeIter iter;
            // The PC side mirrors the Xbox handler, filling the local labels.
            if ( ((TreeSelection) o).GetSelected (out iter)) 
            {
                localsavename.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 0);
                localnbsavegame.Text= (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 1);
                localidsavegame.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 2);
                localdirsavegame.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 3);

                System.Console.WriteLine((string)((TreeSelection) o).TreeView.Model.GetValue(iter, 0) + " " +
                (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 1) + " " +
                (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 2));
            }
         }

        //
        // Convert ISO tab
        // 
        public void RefreshBatchInfo()
        {
            // Adds up the batch: entry count, megabytes taken from the text before the first space
            // in column 1, and file counts from column 6. Rows "700 MB"/1200 and "350 MB"/400 give
            // 2 entries, "1050 MB" and 1600 files.
            int mynbbatchentry = 0;
            int mynbbatchsize=0;
            int mynbbatchfiles=0;
            string tmp;
            string[] mynb;

            // An empty store skips the loop, so all three labels show zero.
            if (store2.GetIterFirst (out iter2))
            {

                mynbbatchentry=mynbbatchentry+1;
                tmp=(string)store2.GetValue(iter2,1);
                mynb=tmp.Split(' ');
                mynbbatchsize=int.Parse(mynb[0]);
                mynbbatchfiles=int.Parse(((string)store2.GetValue(iter2,6)));
                System.Console.WriteLine(mynb[0].ToString()+"  "+((string)store2.GetValue(iter2,6))+"  "+((string)store2.GetValue(iter2,7)));

                while(store2.IterNext(ref iter2))
                {
                    System.Console.WriteLine(((string)store2.GetValue(iter2,1))+"  "+((string)store2.GetValue(iter2,6))+"  "+((string)store2.GetValue(iter2,7)));

                    mynbbatchentry=mynbbatchentry+1;
                    tmp=(string)store2.GetValue(iter2,1);
                    mynb=tmp.Split(' ');
                    mynbbatchsize=int.Parse(mynb[0])+mynbbatchsize;

                    mynbbatchfiles=int.Parse(((string)store2.GetValue(iter2,6)))+mynbbatchfiles;
                }
            }
            labelnbbatchentry.Text = mynbbatchentry.ToString();
            labelnbbatchsize.Text = mynbbatchsize.ToString() + " MB";
            labelnbbatchfiles.Text = mynbbatchfiles.ToString();
            tmp=null;
            mynb=null;
        }

        // Entry have been Activate or leave
        private void OnEntrygamexbeActivated (object o, EventArgs args)
        {
            OnEntry(0);
        }
        private void OnEntrygamexbeFocus (object o, FocusOutEventArgs args)
        {
            OnEntry(0);
        }
        private void OnEntrygamedirActivated (object o, EventArgs args)
        {
            OnEntry(2);
        }
        private void OnEntrygamedirFocus (object o, FocusOutEventArgs args)
        {
            OnEntry(2);
        }
        private void OnEntryxboxdirActivated (object o, EventArgs args)
        {
            OnEntry(5);
        }
        private void OnEntryxboxdirFocus (object o, FocusOutEventArgs args)
        {
            OnEntry(5);
        }
        /// <summary>
        /// Writes an edited entry back to the selected batch row; the argument is the column to
        /// update: 0 XBE title, 2 game folder, 5 Xbox folder.
        /// </summary>
        private void OnEntry(int i)
        {
            TreeIter iter;
            TreeModel model;
            if (treeview2.Selection.GetSelected (out model, out iter))
            {
                if (i==0)
                {
                    model.SetValue(iter,0,Entrygamexbe.Text.ToString());
                }
                else if (i==2)
                {
                    model.SetValue(iter,2,Entrygamedir.Text.ToString());
                }
                else if (i==5)
                {
                    model.SetValue(iter,5,Entryxboxdir.Text.ToString());
                }
            }
        }


        /// <summary>
        ///		EventClick selected from ISO list store 2
        /// </summary>
        private void on_ISOList_selection(object o, EventArgs args) 
        {
            // Shows the selected batch row in the labels and entries and rebuilds the connection
            // combo with the active connection preselected.
            TreeIter iter;
            if ( ((TreeSelection) o).GetSelected (out iter)) 
            {
                labelR1.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 1);
                labelR2.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 6);
                labelR3.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 7);
                
                Entrygamexbe.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 0);
                Entryxboxdir.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 5);
                Entrygamedir.Text = (string)((TreeSelection) o).TreeView.Model.GetValue(iter, 2);

                GenerateXboxsConnectionCombo();

                // Icon from extracted xbe
                if ( (Enum.GetName(typeof(PlatformID), Environment.OSVersion.Platform)).StartsWith("Win"))
                {
                    try 
                    {
                        // Reloads the icon produced during ISO opening, named after the full ISO
                        // path in column 8 with ".bmp" added.
                        Gdk.Pixbuf xisoicon = GetPixbufFromFile((string)((TreeSelection) o).TreeView.Model.GetValue(iter, 8) + ".bmp");
                        xisologo.Pixbuf = xisoicon ;
                        xisoicon=null;
                    }
                    catch (Exception e) {
                        System.Console.WriteLine("Error: Unable to open xbe icon file:\n"+e.Message);
                        AppendText(e.Message);
                    }
                }

                System.Console.WriteLine(((string)((TreeSelection) o).TreeView.Model.GetValue(iter, 1)) 
                +" "+((string)((TreeSelection) o).TreeView.Model.GetValue(iter, 7))
                +" "+((string)((TreeSelection) o).TreeView.Model.GetValue(iter, 6)));
            }
            // The transfer options are shown after any selection change, including one that leaves
            // no row selected.
            transfertopionhbox.Visible=true;
            transfertopionhbox.ShowAll();
        }

        /// <summary>
        ///		ISO Name or Path
        ///		bool xboxdir = True : Getdirectory from xboxdir
        ///		bool xboxdir = False: Getdirectory from hostdir
        /// </summary>
        private string GetSelectedISOListInfo(bool xboxdir)
        {
            // Returns column 5 (Xbox folder) or column 2 (game folder) of the selected batch row,
            // or null when nothing is selected.
            TreeIter iter;
            if ( treeview2.Selection.GetSelected (out iter))
            {
                if  (xboxdir) 
                {
                    return (string) treeview2.Model.GetValue(iter, 5);
                }
                else
                {
                    return (string) treeview2.Model.GetValue(iter, 2);
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the progress dialog for either the whole upload batch (iso.xbe true) or one PC
        /// extraction, then reports totals; returns false when the dialog reports cancellation.
        /// </summary>
        private bool ExtractXiso()
        {
            ProgressDialog  myprogress = new ProgressDialog (config);

            double totalsizeupload=0;

            if (iso.xbe)
            {
                // The dialog receives the store and iter2, expected to point at the first row as
                // set by the caller.
                myprogress.xISOAdd(store2,iter2);
           
                // Get total files size
                // XBE Title=0 ; Size=1 ; Game Folder=2 ; Filename=3 ; Region=4 ; Xbox Folder=5
                // Nb files=6 ; Nb folders=7 ; Full Filename=8 ; Total Filesize=9 ; Xbox Connection=10
                totalsizeupload=Convert.ToDouble((string)store2.GetValue(iter2,9));
                while(store2.IterNext(ref iter2))
                {
                    totalsizeupload=totalsizeupload+Convert.ToDouble((string)store2.GetValue(iter2,9));
                }

                myprogress.UpdateStatBatchXisos(totalsizeupload,Convert.ToDouble(labelnbbatchentry.Text),false);
                myprogress.SelectXisoInBatchXisos(false);
            }
            else
            {
                myprogress.UpdateXiso(iso.xisofilename, iso.GameRootFolder, iso.GameFolder, iso.Nbfiles, iso.totfilesize, true,iso.xisocompat);
            
            }
            
            // Times only the modal Run call, so the elapsed time covers the transfer itself.
            DateTime tbegin = System.DateTime.Now;
            myprogress.Run();
            DateTime tend = System.DateTime.Now;
            myprogress.Close();
            // TimeSpan text is cut at its last dot to drop fractions, so "00:01:23.4560000" prints
            // as "00:01:23".
            string tres=(tend-tbegin).ToString();

            if (iso.xbe)
            {
                if(!myprogress.IsCancel)
                {
                    // Speed uses 10000000 ticks per second divided by 1024 (integer 9765);
                    // 102400000 bytes in 100000000 ticks gives about 9999 kb/s.
                    popup.Info("Task completed successfully.\n\n"+
                    "Total xISO: "+labelnbbatchentry.Text+"\n"+
                    "Files transferred: "+labelnbbatchfiles.Text+"\n"+
                    "Total bytes transferred: " + ((totalsizeupload)/1024).ToString("####") + " Kb"+"\n"+
                    "Elapsed time: "+tres.Substring(0,tres.LastIndexOf('.'))+"\n"+
                    "Average speed: " + (((10000000/1024)*totalsizeupload)/(tend.Ticks-tbegin.Ticks)).ToString(".##") + " kb/s");
                }
            }
            else                
            {
                if (!myprogress.IsCancel)
                {
                    popup.Info( "Task completed successfully.\n\n"+
                    "Total bytes transferred: " + ((iso.totfilesize)/1024) + " KB"+"\n"+
                    "Files Transferred: " + iso.Nbfiles+"\n"+
                    "Elapsed time: "+ tres.Substring(0,tres.LastIndexOf('.'))+"\n"+
                    "Average speed: " + (((10000000/1024)*iso.totfilesize)/(tend.Ticks-tbegin.Ticks))+" kb/s");
                }
            }

               
            // Both outcomes drop the dialog and force a collection; only the return value and
            // message differ.
            if (myprogress.IsCancel)
            {
                popup.Info("You cancelled the operation or there has been an error.\n\n"+
                "You will need to reboot the XBOX if your dashboard is Avalaunch.");
            
                tres=null;
                myprogress=null;
                System.GC.Collect();
                System.Console.WriteLine("Aborted xISO extraction.\n");
                return false;
            }
            else
            {
                tres=null;
                myprogress=null;
                System.GC.Collect();
                System.Console.WriteLine("End Extract xISO\n");
                return true;
            }
        }

        // Adding row in GameList treeview
        /// <summary>
        ///		Add a game title in the list store 1
        /// </summary>
        public void AddTextToRow(params string[] args)
        {
            // Appends one title row in store column order; fields 1, 3 and 4 must parse as
            // integers, and a row that fails to convert is logged and skipped.
            try
            {
                // XBE Title=0 ; Size=1 ; Game Folder=2 ; Files=3 ; Folders=4 ; Region=5 
                //   ID=6 ; Space=7 Slack=8 XBE=9 Dir=10
                iter = store.AppendValues (args[0],
                Convert.ToInt64(args[1]), args[2], Convert.ToInt64(args[3]), Convert.ToInt64(args[4]),
                args[5], args[6], args[7], args[8], args[9], args[10]);
                treeview1.Model = store;
            }
            catch(Exception e)
            {
                System.Console.WriteLine("Error In Gladegui::AddTextToRow\n{0}",e.Message);
                AppendText(e.Message);
            }
        }

        /// <summary>
        ///		Add a ISO (and info) in the list store 2
        /// </summary>
        public void AddISOInfoToRow(params string[] args)
        {
            // Appends one batch row from the eleven strings in column order, with the current
            // iso.xisocompat as the twelfth value; iter2 ends on the new row.
            iter2 = store2.AppendValues (args[0], args[1], args[2], args[3], args[4], args[5],
                args[6], args[7], args[8], args[9], args[10],iso.xisocompat);
                treeview2.Model = store2;
        }

        /// <summary>
        ///		Add a Save Game (and save profil) in the list store 
        /// </summary>
        public void AddSaveInfoToRow(TreeIter myiter,TreeStore mystore, TreeView mytreeview)
        {
            // Profiles are stored in pairs, directory then name, so a list of 4 entries gives a
            // parent row with count "2" and two children; saves with no profiles get count "0".
            if (SaveInfos!=null)
            {
                for (int i=0;i<SaveInfos.Length;i++)
                {
                    if ((SaveInfos[i].profil!=null) && (SaveInfos[i].profil.Count!=0))
                    {
                        myiter = mystore.AppendValues (SaveInfos[i].Name,(SaveInfos[i].profil.Count/2).ToString(),SaveInfos[i].Id,null);
                        for (int j=0;j<SaveInfos[i].profil.Count;j=j+2)
                        {
                            mystore.AppendValues (myiter,SaveInfos[i].profil[j+1].ToString(),(SaveInfos[i].profil.Count/2).ToString(),SaveInfos[i].Id,SaveInfos[i].profil[j].ToString());
                        }
                    }
                    else
                    {
                        myiter = mystore.AppendValues (SaveInfos[i].Name,"0",SaveInfos[i].Id,null);
                    }

                    mytreeview.Model = mystore;
                }
                mytreeview.ExpandAll();
            }
            // Sorting by name is applied even when SaveInfos is null.
            mystore.SetSortColumnId(0,SortType.Ascending);


        }

        [GLib.ConnectBefore]
        private void OnLabelButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            Gdk.EventButton e = args.Event;
            System.Console.WriteLine("Button OnLabelButtonPressEvent click!");
            switch (e.Button)
            {
                case 3:PopupConnexion(e); break;
                case 1: System.Console.WriteLine("First OnLabelButtonPressEvent click!"); break;
                default: break;
            }
        }

        private void PopupConnexion(Gdk.EventButton ev)
        {
            System.Console.WriteLine("In PopupPopupConnexion!");
            menu=null;
            

            if (menu == null) {
                menu = new Menu ();
                AccelGroup ag = new AccelGroup();

                // Lists every configured connection; the active one gets a check icon, and every
                // item shares one handler that works out the choice from the item's label text.
                for (int i=0; i<config.xboxs.Length; i++)
                {
                    if (config.xboxs[i].active)
                    {
                        ImageMenuItem labelconnexion = new ImageMenuItem(config.xboxs[i].name, ag);
                        labelconnexion.Image = new Gtk.Image(Gtk.Stock.Apply, IconSize.Menu);
                        labelconnexion.Activated += new EventHandler(OnSwichActiveConnectionClicked);
                        menu.Append (labelconnexion);
                    }
                    else
                    {
                        MenuItem labelconnexion = new MenuItem(config.xboxs[i].name);
                        labelconnexion.Activated += new EventHandler(OnSwichActiveConnectionClicked);
                        menu.Append (labelconnexion);
                    }
                }
            }

            menu.ShowAll();
            menu.Popup(null,null,null, (ev==null) ? 0 : ev.Button, (ev==null) ? 0 : ev.Time);
        }

        private void OnSwichActiveConnectionClicked(object o, EventArgs args)
        {

            System.Console.WriteLine("In OnSwichActiveConnectionClicked!");

            string name=null;
            if (o is MenuItem)
            {
                // Both item kinds use a label child, so the connection name is read back from that
                // label.
                name=((Label) ((MenuItem) o).Child).Text;
            }

            if (name!=null)
            {
                statuslabelconnexion.Text = name;
                // Marks active each connection whose name equals the chosen one and clears all
                // others, refreshing drive-G visibility for the match.
                for (int i=0; i<config.xboxs.Length; i++)
                {
                    config.xboxs[i].active = false;
                    if (config.xboxs[i].name.Equals(name))
                    {
                        config.xboxs[i].active = true;
                        DriveG.Visible=config.xboxs[i].Gdrive;
                        labelResultDriveG.Visible=config.xboxs[i].Gdrive;
                    }
                }
                
                System.Console.WriteLine("ActiveConnection: {0}",name);
            }
        }

        private void OnLine (bool online)
        {
            System.Console.WriteLine("In OnLine :"+online);
            // Sets the status bar icon to the stock yes or no image, depending on the flag from
            // FtpToXbox or the worker state.
            if (online)
            {
                OnLineStatusImg.Stock=Gtk.Stock.Yes;
            }
            else
            {
                OnLineStatusImg.Stock=Gtk.Stock.No;
            }

        }
        /// <summary>
        ///	Clear Log Output
        ///	</summary>
        public void OnToolbarClearLogClicked()
        {
            // Clears only the on-screen log; saved files are untouched.
            textview.Buffer.Clear();
        }

        /// <summary>
        ///	Save Log Output
        ///	</summary>
        public void OnToolbarSaveLogClicked()
        {
            MyChooserDialog savechooser = new MyChooserDialog((Gtk.Window)window1.Toplevel);
            // The second argument of SaveAsDialog is false here but true for the HTML export.
            ResponseType response = savechooser.SaveAsDialog("Export Log view to Text.",false);    // Call the save dialog
            savechooser.Hide();
            if ((response == ResponseType.Ok) && (savechooser.FileName.Length != 0))
            {
                System.Console.WriteLine(savechooser.FileName);
                StreamWriter sw = null;
                try {
                    // If the file cannot be created, the error goes only to the console and the
                    // dialog is not closed by this method.
                    sw = new StreamWriter(savechooser.FileName);
                }
                catch (Exception e) {
                    System.Console.WriteLine("Error: Unable to create output log file. " + e.Message);
                    return;
                }

                // Writes the whole log buffer in one call, then confirms with a popup and a log
                // line.
                sw.WriteLine(textview.Buffer.Text);
                sw.Close ();
                sw=null;
                System.Console.WriteLine("Outputting log to file done.");
                popup.Info("Log message save to file \n"+System.IO.Path.GetFileName(savechooser.FileName));
                AppendText("Log message save to file "+System.IO.Path.GetFileName(savechooser.FileName));
            }
            savechooser.Close();
            savechooser=null;
        }

        // FtpToXbox Callbacks
        private void LogMsg(string msg)
        {
            AppendText(msg);
        }

        private void AppendText(string text)
        {
            AppendText(buf,text);
        }
        public void AppendTextWithoutScroll(Gtk.TextBuffer buffer, string text)
        {
            // Moves the insert mark to the end of the buffer
            buffer.MoveMark(buf.InsertMark, buffer.EndIter);

            // Adds text if there is text to add
            if ( text != null && !text.Equals(""))
            {
                TextIter iterEndBuffer=buffer.EndIter;
                // Each entry starts with a short time stamp, as in "[14:05] >> text"; null or
                // empty text adds only a line break.
                buffer.Insert(ref iterEndBuffer, "["+System.DateTime.Now.ToShortTimeString()+"] >> " +text);
            }

            // Ends the line
            TextIter iterEndBufferm=buffer.EndIter;
			buffer.Insert(ref iterEndBufferm, "\n");
        }
        public void AppendText(Gtk.TextBuffer buffer, string text)
        {
            AppendTextWithoutScroll(buffer,text);
			// Pumping pending events after each line lets the log repaint during long synchronous
			// FTP calls, and it also means other handlers can run before this call returns.
			while(Gtk.Application.EventsPending())
			{
				Gtk.Application.RunIteration();
			}
        }

        public void updateSummary(Parser.Summary s)
        {
            // Copies the totals of a summary into the labels; the size, space and slack totals are
            // already formatted strings.
            labelAlltitlesResult.Text = s.nbTitles.ToString();
            labelAllfilesResult.Text = s.totnbFiles.ToString();
            labelAllfoldersResult.Text = s.totnbFolders.ToString();
            labelAllsizeResult.Text = s.totSizeMb;
            labelAllspaceResult.Text = s.totSpaceMb;
            labelAllslackResult.Text = s.slackMb;

            updateGameInformation(s.info);

        }

        private void updateGameInformation(ArrayList info)
        {
                // Sorting is set before rows are added; each info entry must be a string array
                // with the eleven fields of AddTextToRow.
                store.SetSortColumnId(0,SortType.Ascending);
                System.Console.WriteLine("Number of games: "+info.Count);
				
				foreach(string[] fetch in info) 
				{
                    AddTextToRow(fetch);
				}
        }

        private void updateLabelResults(string[] rootspace)
        {
            int index=config.GetIndexActive();
            // Each root free-space line is split on single spaces; token 24 is read as the drive
            // name and token 26 as the free megabytes, so the lines need a fixed spacing layout.
            foreach (string ritem in rootspace)
            {
                string[] items=ritem.Split(' ');
                if (items[24].Equals("C:"))
                {
                    labelResultDriveC.Text = items[26].ToString() + " MB";
                }
                else if (items[24].Equals("E:"))
                {
                    labelResultDriveE.Text = items[26].ToString() + " MB";
                }
                else if (items[24].Equals("F:"))
                {
                    labelResultDriveF.Text = items[26].ToString() + " MB";
                }
                else if (items[24].Equals("G:"))
                {
                    // Drive G is shown only when the active connection has Gdrive set, otherwise
                    // its labels are hidden.
                    if (config.xboxs[index].Gdrive)
                    {
                        labelResultDriveG.Text = items[26].ToString() + " MB";
                        labelResultDriveG.Visible=true;
                        DriveG.Visible=true;
                    }
                    else
                    {
                        labelResultDriveG.Visible=false;
                        DriveG.Visible=false;
                    }
                }
                items=null;
            }

            // The parsed lines are saved in the config so a cached scan can show free space
            // without connecting.
            config.SaveFreeSpaceActive(rootspace);
        }
        private void updateLabelResultsDash(string[] rootspace)
        {
            // Expects four values for C, E, F and G; plain byte counts are shifted right by 20, so
            // 5368709120 becomes 5120 MB, while values already ending in B are shown unchanged.
            if (rootspace == null) return;

            try
            {
                int index=config.GetIndexActive();
                // C:
                if (!rootspace[0].EndsWith("B"))
                {
                    long num = Convert.ToInt64 (rootspace[0]);
                    num =  num >> 20; // Bytes to MB
                    labelResultDriveC.Text = num.ToString() + " MB";
                }
                else
                {
                    labelResultDriveC.Text = rootspace[0].ToString();
                }

                // E:
                if (!rootspace[1].EndsWith("B"))
                {
                    long num = Convert.ToInt64 (rootspace[1]);
                    num =  num >> 20; // Bytes to MB
                    labelResultDriveE.Text = num.ToString() + " MB";
                }
                else
                {
                    labelResultDriveE.Text = rootspace[1].ToString();
                }

                // F:
                if (!rootspace[2].EndsWith("B"))
                {
                    long num = Convert.ToInt64 (rootspace[2]);
                    num =  num >> 20; // Bytes to MB
                    labelResultDriveF.Text = num.ToString() + " MB";
                }
                else
                {
                    labelResultDriveF.Text = rootspace[2].ToString();
                }

                // G:
                if (config.xboxs[index].Gdrive)
                {
                    labelResultDriveG.Visible=true;
                    DriveG.Visible=true;

                    if (!rootspace[3].EndsWith("B"))
                    {
                        long num = Convert.ToInt64 (rootspace[3]);
                        num =  num >> 20; // Bytes to MB
                        labelResultDriveG.Text = num.ToString() + " MB";
                    }
                    else
                    {
                        labelResultDriveG.Text = rootspace[3].ToString();
                    }
                }
                else
                {
                    labelResultDriveG.Visible=false;
                    DriveG.Visible=false;
                }
            }
            catch(Exception e)
            {
                System.Console.WriteLine("In updateLabelResultsDash {0}",e.Message);
            }

        }

        /// <summary>
        /// Subtracts the deleted game from the totals using its row: one title, its file, folder
        /// and size counts, and its space and slack; "12000 MB" minus 700 gives "11300 MB".
        /// </summary>
        private void UpdateDeleteInfo()
        {
            TreeIter iter;
			TreeModel model;

            // Unit suffixes are split off so only the number before the first space is subtracted.
            string[] labelallsizesplit=labelAllsizeResult.Text.Split(' ');
            string[] labelallspacesplit=labelAllspaceResult.Text.Split(' ');
            string[] labelallslacksplit=labelAllslackResult.Text.Split(' ');

            if (treeview1.Selection.GetSelected (out model, out iter))
			{
                labelAlltitlesResult.Text=labelAll(labelAlltitlesResult.Text,1);
                labelAllfilesResult.Text=labelAll(labelAllfilesResult.Text,(long)model.GetValue (iter,3));
                labelAllfoldersResult.Text=labelAll(labelAllfoldersResult.Text,(long)model.GetValue (iter,4));

                labelAllsizeResult.Text=labelAll(labelallsizesplit[0],(long)model.GetValue (iter,1))+" MB";
                labelAllspaceResult.Text=labelAll(labelallspacesplit[0],(string)model.GetValue (iter,7))+" MB";
                labelAllslackResult.Text=labelAll(labelallslacksplit[0],(string)model.GetValue (iter,8))+" MB";

                store.GetPath(iter);
                store.Remove(ref iter);
			}

            labelIDresult.Text="";
            labelSpaceresult.Text="";
            labelSlackresult.Text="";
            labelPathresult.Text="";
            pix = new Gdk.Pixbuf(null,"xbgmsharp.png");
            logo.Pixbuf = pix;

            // update labelResult
            ftpToXbox.CheckDashboard();
            System.GC.Collect();
        }
        /// <summary>
        /// Text overload for space and slack, which are stored as text in the title list; both
        /// sides parse as 32-bit integers.
        /// </summary>
        private string labelAll(string nb1, string nb2)
        {
            return (Convert.ToInt32(nb1)-Convert.ToInt32(nb2)).ToString();
        }
        /// <summary>
        /// Long overload for the numeric columns; the label side is parsed as a 64-bit integer.
        /// </summary>
        private string labelAll(string nb1, long nb2)
        {
            return (Convert.ToInt64(nb1)-nb2).ToString();
        }

        private void updateBackupInformation(SaveInfo[] MySaveInfo)
        {
            // Keeps the scanned list for later backup and PC deletion, then fills the Xbox save
            // tree.
            SaveInfos=MySaveInfo;
            System.Console.WriteLine("in updateBackupInformation");
            AddSaveInfoToRow(iter3,store3,treeview3);
        }

        /// <summary>
        ///		XBox available connection Combo
        /// </summary>
        private void GenerateXboxsConnectionCombo()
        {
            // remove previous combobox
            XboxsConnectionCombo.Changed -= new EventHandler(OnConnectionComboActivated);
            // The combo's model is cast to a ListStore and cleared before the connection names are
            // added again.
            Gtk.ListStore store =(Gtk.ListStore) XboxsConnectionCombo.Model ;
            store.Clear();

            int myactive=config.GetIndexActive();
            // Add available connection

            for (int i=0; i<config.xboxs.Length; i++)
            {
                XboxsConnectionCombo.AppendText(config.xboxs[i].name);

                // The active connection becomes the combo's selection.
                if (myactive == i)
                    XboxsConnectionCombo.Active = i;
            }

            XboxsConnectionCombo.Changed += new EventHandler(OnConnectionComboActivated);
            
        }
        /// <summary>
        /// Writes the chosen connection name into column 10 of the selected batch row, so each ISO
        /// can target its own Xbox.
        /// </summary>
        private void OnConnectionComboActivated(object o, EventArgs args)
        {
            TreeIter iter;
            XboxsConnectionCombo.GetActiveIter(out iter);

            // Select connection info on Menu
			Console.WriteLine(XboxsConnectionCombo.Model.GetValue (iter,0).ToString());

            TreeIter mytreeiter;
            TreeModel model;
            if (treeview2.Selection.GetSelected (out model, out mytreeiter))
            {
                model.SetValue(mytreeiter,10,XboxsConnectionCombo.Model.GetValue (iter,0).ToString());
            }

        }

    }
}
