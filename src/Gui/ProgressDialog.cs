/*
 * Shows a modal GTK progress dialog while an XisoExtractClass extracts one ISO or a batch of ISOs
 * on a worker thread, either to local disk or over FTP. Callers fill the Xiso and Batch structs
 * through UpdateXiso or UpdateStatBatchXisos, xISOAdd, SelectXisoInBatchXisos and the FTP setters,
 * then call Run, which starts progress_Thread and blocks in the dialog loop. The extractor raises
 * EventUpdated from the worker, and the handler wakes the GTK main loop through a ThreadNotify.
 * The main loop then runs UpdateProgressBarThread, which reads the extractor's counters and
 * redraws the labels and bars. The dialog is hidden on finish, failure or Cancel, which ends Run,
 * and the caller then reads IsCancel.
 */
namespace Welsano.Gui {
    using Gtk;
    using Gdk;
    using System;
    using System.IO;
    using System.Threading;
    using Welsano.Xiso;

    public class ProgressDialog {
        private Dialog dialog;
        private Thread progress_worker;
        private ThreadNotify main_notify;
        /// <summary>
        /// initTime (in ticks) and DtStartNow are both taken at the end of the constructor, so
        /// speed and elapsed time are measured from dialog creation rather than from Run.
        /// </summary>
        private long initTime;
        DateTime DtStartNow;
        /// <summary>
        /// These structs are written by the setters before Run and by progress_Thread during the
        /// batch, and read by UpdateProgressBarThread; being fields, member assignments on them
        /// change them in place.
        /// </summary>
        public Batch batchstruct;
        public Xiso xisostruct;
        /// <summary>
        /// Cursor into GameList: xISOAdd moves it while summing file counts, and
        /// SelectXisoInBatchXisos moves it to pick each ISO in turn.
        /// </summary>
        private TreeIter GameListRow;

        private Label labelFilename = null;
        private Label labelISOname = null;
        private Label labelFileremain = null;
        private Label labelIsoremain = null;
        private Label labelSpeed = null;
        private Label labelElapstime = null;
        private ProgressBar Progress = null;
        private ProgressBar ISOProgress = null;
        private ProgressBar TOTISOProgress = null;
        /// <summary>
        /// Set by Dialog_Cancel, and by progress_Thread when extraction fails with anything other
        /// than a thread abort, so the caller treats failures like a cancel.
        /// </summary>
        public bool IsCancel = false;
        private ListStore GameList = null;
        
        private XisoExtractClass iso = null;
        private Config config = null;

        public ProgressDialog(Config config) {
            this.config = config;
            dialog = new Dialog ();
            dialog.Title = "Progress";
            dialog.Modal = true;
            dialog.DestroyWithParent = true;
            dialog.TypeHint = Gdk.WindowTypeHint.Dialog;
            dialog.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            dialog.Decorated = true;
            dialog.BorderWidth = 3;
            dialog.VBox.BorderWidth = 5;
            dialog.HasSeparator = false;
            dialog.Icon = new Pixbuf (null, "xbgmicon.png");

            // Progress info
            Frame frameProgress = new Frame (" xISO Progress ");
            
            VBox boxProgress = new VBox (false, 2);

            HBox boxProgress2 = new HBox (false, 2);
            boxProgress2.BorderWidth=5;
            boxProgress.PackStart (boxProgress2);

            Table tableProgress2 = new Table (5, 3, false);
            boxProgress2.PackStart (tableProgress2);
            tableProgress2.ColumnSpacing = 4;
            tableProgress2.RowSpacing = 4;
            Label label1 = null;
            
            label1 = new Label ("File Progress:");
            label1.SetAlignment (1, 1);
            tableProgress2.Attach (label1, 0, 1, 0, 1);
            Progress = new ProgressBar ();
            Progress.HeightRequest = 15;
            Progress.WidthRequest = 330;
            Progress.Fraction = 0.0;
            Progress.Text = "Waiting";
            tableProgress2.Attach (Progress, 1, 2, 0, 1);

            label1 = new Label ("ISO Progress:");
            label1.SetAlignment (1, 2);
            tableProgress2.Attach (label1, 0, 1, 1, 2);
            ISOProgress = new ProgressBar ();
            ISOProgress.HeightRequest = 15;
            ISOProgress.WidthRequest = 330;
            ISOProgress.Fraction = 0.0;
            ISOProgress.Text = "Waiting";
            tableProgress2.Attach (ISOProgress, 1, 2, 1, 2);

            
            label1 = new Label ("Total Progress:");
            label1.SetAlignment (1, 3);
            tableProgress2.Attach (label1, 0, 1, 2, 3);
            TOTISOProgress = new ProgressBar ();
            TOTISOProgress.HeightRequest = 15;
            TOTISOProgress.WidthRequest = 330;
            TOTISOProgress.Fraction = 0.0;
            TOTISOProgress.Text = "Waiting";            
            tableProgress2.Attach (TOTISOProgress, 1, 2, 2, 3);


            label1 = new Label ("Current ISO:");
            label1.SetAlignment (1, 4);
            tableProgress2.Attach (label1, 0, 1, 3, 4);
            labelISOname = new Label ();
            labelISOname.Text = "ISO_name";
            labelISOname.SetAlignment (0, 5);
            tableProgress2.Attach (labelISOname, 1, 2, 3, 4);

            label1 = new Label ("Current File:");
            label1.SetAlignment (1, 5);
            tableProgress2.Attach (label1, 0, 1, 4, 5);
            labelFilename = new Label ();
            labelFilename.Text = "File_name";
            labelFilename.SetAlignment (0, 6);
            tableProgress2.Attach (labelFilename, 1, 2, 4, 5);

            // Info
            Frame frameInfo = new Frame (" Info ");
            frameInfo.BorderWidth=8;

            HBox boxInfo = new HBox (false, 2);
            boxInfo.BorderWidth=3;

            Table ProgressTable = new Table (3, 3, false);
            boxInfo.PackStart (ProgressTable);
            ProgressTable.ColumnSpacing = 3;
            ProgressTable.RowSpacing = 3;
            label1 = new Label ("Files Remaining:");
            label1.SetAlignment (1, 1);
            ProgressTable.Attach (label1, 0, 1, 0, 1);
            labelFileremain = new Label ();
            labelFileremain.Text = "File_remaining";
            labelFileremain.SetAlignment (0, 2);
            ProgressTable.Attach (labelFileremain, 1, 2, 0, 1);
            label1 = new Label ("ISOs Remaining:");
            label1.SetAlignment (1, 2);
            ProgressTable.Attach (label1, 0, 1, 1, 2);
            labelIsoremain = new Label ();
            labelIsoremain.Text = "Iso_remaining";
            labelIsoremain.SetAlignment (0, 3);
            ProgressTable.Attach (labelIsoremain, 1, 2, 1, 2);

            Table ProgressGlobalTable = new Table (3, 3, false);
            boxInfo.PackStart (ProgressGlobalTable);
            ProgressGlobalTable.ColumnSpacing = 3;
            ProgressGlobalTable.RowSpacing = 3;
            label1 = new Label ("Average speed:");
            label1.SetAlignment (1, 1);
            ProgressGlobalTable.Attach (label1, 0, 1, 0, 1);
            labelSpeed = new Label ();
            labelSpeed.Text = "Average_speed";
            labelSpeed.SetAlignment (0, 2);
            ProgressGlobalTable.Attach (labelSpeed, 1, 2, 0, 1);
            label1 = new Label ("Elapsed time:");
            label1.SetAlignment (1, 2);
            ProgressGlobalTable.Attach (label1, 0, 1, 1, 2);
            labelElapstime = new Label ();
            labelElapstime.Text = "elapsed_time";
            labelElapstime.SetAlignment (0, 3);
            ProgressGlobalTable.Attach (labelElapstime, 1, 2, 1, 2);
            
            frameInfo.Add (boxInfo);
            boxProgress.PackStart (frameInfo);

            frameProgress.Add (boxProgress) ;
            dialog.VBox.PackStart (frameProgress, true, true, 0);

            Button cancelbutton = null;
                
            cancelbutton = new Button (Stock.Cancel);
            cancelbutton.Clicked += Dialog_Cancel;
            dialog.ActionArea.PackStart (cancelbutton, true, true, 0);

            initTime = DateTime.Now.Ticks;
            DtStartNow = DateTime.Now;
            dialog.ShowAll ();
            
            iso = new XisoExtractClass();
            // The extractor raises this event from the worker thread, and the handler only wakes
            // the main loop, so the widgets are touched only by UpdateProgressBarThread on the GTK
            // thread.
            iso.EventUpdated += new EventHandler(EventXisoThread);
            xisostruct = new Xiso();
            batchstruct = new Batch();
            
        }

    private void EventXisoThread(object sender, EventArgs args){
        // main_notify is created in Run, so updates are routed only once Run has been called.
        main_notify.WakeupMain();                 
    }
    
	/// <summary>
	/// Runs on the GTK main thread each time the worker wakes it. Any exception while reading the
	/// extractor's counters hides the dialog and aborts the worker through Close.
	/// </summary>
	private void UpdateProgressBarThread(){
        labelISOname.Text = xisostruct.ISOFileName;
        try{
            if (iso.currentfile != null) labelFilename.Text = iso.currentfile;
            labelIsoremain.Text = (batchstruct.totbatchxisos-batchstruct.nbxisoentry).ToString();
            // Per-file fields are used only once the extractor reports a current file; before
            // that, the file bar shows a preparing message.
            if (iso.currentfile != null)
            {
                // progress_Thread reduces totbatchnbfiles by each finished ISO's file count, so
                // subtracting the files sent in the current ISO gives the files left in the whole
                // batch. With 300 files in total and 100 in the first ISO, it shows 260 after 40
                // are sent, and counts down from 200 during the second ISO.
                labelFileremain.Text = (batchstruct.totbatchnbfiles-iso.sendfile).ToString();
                Progress.Fraction = iso.sendsize / iso.totsendsize;
                // The "#%" format rounds to a whole percent, so 0.456 shows as 46%.
                Progress.Text = string.Format("{0}", (iso.sendsize / iso.totsendsize).ToString ("#%"));

                // Multiplies the bytes sent for this ISO by 9765 and divides by the ticks elapsed
                // since dialog creation. For example, 1,024,000 bytes after 10,000,000 ticks gives
                // about 999.9.
                labelSpeed.Text = string.Format("{0}", (9765 * iso.sendsizefile / (DateTime.Now.Ticks - initTime)).ToString(".##")) + " kb/s";
                TimeSpan TmDt = DtStartNow - DateTime.Now;
                // DtStartNow minus now is negative, so Duration() turns it into the positive
                // elapsed time; 1 h 5 min 7 s shows as 1:05:07.
                TimeSpan DtDuration = TmDt.Duration();
                labelElapstime.Text = string.Format("{0}:{1:00}:{2:00}", DtDuration.Hours, DtDuration.Minutes, DtDuration.Seconds);
            }else Progress.Text = string.Format("Preparing tranfert...");
            // The ISO bar is the bytes sent of this ISO over its total size. The Total bar is the
            // bytes sent across the batch over the batch total set by UpdateStatBatchXisos or
            // UpdateXiso.
            ISOProgress.Fraction = iso.sendsizefile / xisostruct.totsizefile;
            ISOProgress.Text = string.Format("{0}", (iso.sendsizefile / xisostruct.totsizefile).ToString("#.#%"));
            TOTISOProgress.Fraction = iso.Batchsendsizefile / batchstruct.totbatchxisofiles;
            TOTISOProgress.Text = string.Format("{0}", (iso.Batchsendsizefile / batchstruct.totbatchxisofiles).ToString("#.#%"));
            
            string mode = "";
            // Local disk takes precedence over the extractor's actionftp flag, and the title reads
            // like "Progress [45.6%] [2/3]     FTP".
            if (xisostruct.hdd) mode = "Local";
            else if (iso.actionftp) mode = "BOOST MODE FTP";
            else mode = "FTP";
            dialog.Title = string.Format("Progress [{0}] [{1}/{2}]     {3}", (iso.Batchsendsizefile / batchstruct.totbatchxisofiles).ToString("#.#%"), batchstruct.nbxisoentry, batchstruct.totbatchxisos, mode);
            
            System.Console.WriteLine("\n-----------\n" +
                "mytotbatchxisofiles==>" + iso.Batchsendsizefile +
                "\niso.sendsizefile==>" + iso.sendsizefile +
                "\n%==>"+iso.sendsizefile / xisostruct.totsizefile +
                "\nTot %==>" + iso.Batchsendsizefile / batchstruct.totbatchxisofiles + "\n-----------\n");
        } catch (Exception e) {Console.WriteLine ("Exception: (In ProgressDialog::UpdateProgressBarThread):\n" + e.Message + "\nSilently ignoring and killing the dialog.");Close();}
	}

    private void Dialog_Cancel(object o, EventArgs args){
        // docontinue is cleared on the extractor and IsCancel is set before hiding, because hiding
        // the dialog makes dialog.Run return to the caller, which reads IsCancel.
        iso.docontinue = false;
        IsCancel = true;
        dialog.Hide ();
    }
    
	/// <summary>
	/// Sets up a batch: totxisofiles is the byte total for the Total bar, nbxisoentry is the number
	/// of ISOs the worker loops over, and extractto selects local extraction. The current entry
	/// counter starts at 1 for the first ISO.
	/// </summary>
	public void UpdateStatBatchXisos(double totxisofiles, double nbxisoentry,bool extractto){
        batchstruct.totbatchxisofiles = totxisofiles; 
        //yet no method to find the real amount of bytes
        batchstruct.totbatchxisos = nbxisoentry;
        xisostruct.hdd=extractto;
        batchstruct.nbxisoentry=1;
        System.Console.WriteLine ("- xisostruct.totbatchxisofiles"+batchstruct.totbatchxisofiles+"- xisostruct.totbatchxisos"+batchstruct.totbatchxisos+"- nbxisoentry"+batchstruct.nbxisoentry+"-batchstruct.totbatchnbfiles"+batchstruct.totbatchnbfiles);
    }
	/// <summary>
	/// Sets up a single ISO: it stores the ISO's paths and sizes, resets the extractor's per-ISO
	/// counters, and makes the batch totals equal to this one ISO, so the ISO and Total bars move
	/// together.
	/// </summary>
	public void UpdateXiso(string xisofile, string xboxdir, string gamedir, double maxfiles, long sizefiles,bool extractto,bool xisocompat){
        xisostruct.xisofilename = xisofile; 
        xisostruct.totisofile = maxfiles;
        xisostruct.totsizefile = sizefiles;
        xisostruct.ISOFileName = Path.GetFileName(xisofile);
        xisostruct.xboxdir = xboxdir;
        xisostruct.gamedir = gamedir;
        xisostruct.hdd=extractto;
        
        iso.Nbfiles = (int) maxfiles;
        iso.xisocompat = xisocompat;
        iso.sendfile = 0;
        iso.totsendsize = 0;
        labelFilename.Text = "Preparing tranfert...";
        
        batchstruct.totbatchxisofiles = sizefiles;
        batchstruct.totbatchnbfiles = maxfiles;
        batchstruct.totbatchxisos = 1;
        batchstruct.nbxisoentry=1;
    }
    /// <summary>
    /// Loads one GameList row into xisostruct and the extractor. Column 8 is the ISO path, 9 its
    /// size as text, 5 the Xbox directory, 2 the game directory, 6 the file count as text, and 10 a
    /// name looked up in config for the FTP settings. With next false it starts from the first row;
    /// with next true it advances GameListRow, and if no row follows, nothing is changed.
    /// </summary>
    public void SelectXisoInBatchXisos(bool next){
        
        if(!next){
            if (GameList.GetIterFirst (out GameListRow)) {
                xisostruct.xisofilename = (string) GameList.GetValue (GameListRow, 8);
                xisostruct.totsizefile = Convert.ToDouble((string) GameList.GetValue (GameListRow, 9));
                xisostruct.ISOFileName=Path.GetFileName((string) GameList.GetValue (GameListRow, 8));
                // Ensures the directory ends with "/", so "E:/Games" becomes "E:/Games/".
                if (!GameList.GetValue (GameListRow, 5).ToString().EndsWith("/")) xisostruct.xboxdir = GameList.GetValue (GameListRow, 5) + "/"; else xisostruct.xboxdir = (string) GameList.GetValue (GameListRow, 5);
                xisostruct.gamedir = (string) GameList.GetValue (GameListRow, 2);
                iso.Nbfiles = (int) Convert.ToDouble((string) GameList.GetValue (GameListRow, 6));
                
                int Index = config.GetIndexByName((string) GameList.GetValue (GameListRow, 10));
                UpdateFTPinfo2(Index, xisostruct.xboxdir);
                iso.sendfile = 0;
                iso.totsendsize = 0;
                labelFilename.Text = "Preparing tranfert...";
            }
        }else if (GameList.IterNext (ref GameListRow)) {
            xisostruct.xisofilename = (string) GameList.GetValue (GameListRow, 8);
            xisostruct.totsizefile = Convert.ToDouble((string) GameList.GetValue (GameListRow, 9));
            xisostruct.ISOFileName=Path.GetFileName((string) GameList.GetValue (GameListRow, 8));
            if (!GameList.GetValue (GameListRow, 5).ToString().EndsWith("/")) xisostruct.xboxdir = GameList.GetValue (GameListRow, 5) + "/"; else xisostruct.xboxdir = (string) GameList.GetValue (GameListRow, 5);
            xisostruct.gamedir = (string) GameList.GetValue (GameListRow, 2);
            iso.Nbfiles = (int) Convert.ToDouble((string) GameList.GetValue (GameListRow, 6));
            
            int Index = config.GetIndexByName((string) GameList.GetValue (GameListRow, 10));
            UpdateFTPinfo2(Index, xisostruct.xboxdir);
            iso.sendfile = 0;
            iso.totsendsize = 0;
            // progress_Thread calls this branch, so the label is set through
            // Gtk.Application.Invoke to run on the GTK thread, whereas the first branch sets it
            // directly.
            Gtk.Application.Invoke (delegate { labelFilename.Text = "Preparing tranfert for next iso..."; });
        }
    }
	/// <summary>
	/// Copies one configured Xbox's address, port and credentials into FTPiso, together with the
	/// target directory. It matches UpdateFTPinfo2 except that it reads the passed config instead
	/// of the stored one.
	/// </summary>
	public void UpdateFTPinfo(Config config,int Index,string dir){
        xisostruct.FTPiso.IP = config.xboxs[Index].ip;
        xisostruct.FTPiso.port = config.xboxs[Index].port;
        xisostruct.FTPiso.dir = dir;
        xisostruct.FTPiso.user = config.xboxs[Index].username;
        xisostruct.FTPiso.pass = config.xboxs[Index].password;
    }
	public void UpdateFTPinfo2(int Index,string dir){
        xisostruct.FTPiso.IP = config.xboxs[Index].ip;
        xisostruct.FTPiso.port = config.xboxs[Index].port;
        xisostruct.FTPiso.dir = dir;
        xisostruct.FTPiso.user = config.xboxs[Index].username;
        xisostruct.FTPiso.pass = config.xboxs[Index].password;
    }
	/// <summary>
	/// Keeps the store and starting row for SelectXisoInBatchXisos, and sums column 6 (file count)
	/// over that row and every row after it into totbatchnbfiles. Rows before iterargs are not
	/// counted. It moves GameListRow to the end of the list, but SelectXisoInBatchXisos(false)
	/// restarts from GetIterFirst.
	/// </summary>
	public void xISOAdd (ListStore storeargs,TreeIter iterargs) {
        GameList = storeargs;
        GameListRow = iterargs;
        Console.WriteLine ("First iter "+(string) GameList.GetValue (GameListRow, 8)+" = "+GameList.GetValue (GameListRow, 5)+" = "+GameList.GetValue (GameListRow, 2)+" = "+GameList.GetValue (GameListRow, 6)+" = "+GameList.GetValue (GameListRow, 9)+" = "+GameList.GetValue (GameListRow, 10));
        batchstruct.totbatchnbfiles = Convert.ToDouble(GameList.GetValue (GameListRow, 6));
        
        while (GameList.IterNext (ref GameListRow)) {
            Console.WriteLine ("Second iter "+(string) GameList.GetValue (GameListRow, 8)+" = "+GameList.GetValue (GameListRow, 5)+" = "+GameList.GetValue (GameListRow, 2)+" = "+GameList.GetValue (GameListRow, 6)+" = "+GameList.GetValue (GameListRow, 9)+" = "+GameList.GetValue (GameListRow, 10));
            batchstruct.totbatchnbfiles += Convert.ToDouble(GameList.GetValue (GameListRow, 6));
        }
    }

	public void Run() {
        ThreadStart workerStart = new ThreadStart (progress_Thread);
		progress_worker = new Thread (workerStart);
        // main_notify is set before the worker starts, so the first EventUpdated from the worker
        // already finds it.
        main_notify = new ThreadNotify(new ReadyEvent(UpdateProgressBarThread));
		progress_worker.Start ();

        // Blocks in the modal loop until the dialog is hidden by Cancel, by Close or by the
        // worker.
        dialog.Run ();
    }
    
	/// <summary>
	/// Hides the dialog, aborts the worker, and drops the references to config, extractor and list.
	/// If anything throws, for example when Run never started a worker, the dialog is still hidden.
	/// </summary>
	public void Close() {
        try{
            dialog.Hide ();
            // a cancelled transfer stops here, before its extractor goes
            progress_worker.Abort ();
            config = null;
            iso = null;
            GameList = null;
            System.GC.Collect();
	   } catch (Exception e) {
            Console.WriteLine ("Exception (In ProgressDialog::Close):\n" + e.Message);
            dialog.Hide ();
        }
	}
    
	/// <summary>
	/// Extracts the ISO already loaded in xisostruct, then, for each further ISO, loads the next
	/// GameList row and extracts it. With totbatchxisos at 3, the loop runs for i = 1 and 2, so
	/// nbxisoentry goes to 2 and then 3.
	/// </summary>
	private void progress_Thread() {
		try {
            // The local-disk choice must be copied onto the extractor before DoBackgroundWork
            // runs.
            if (xisostruct.hdd) iso.hdd = true;
            iso.DoBackgroundWork(xisostruct.xisofilename,xisostruct.xboxdir,xisostruct.gamedir,xisostruct.FTPiso.IP,xisostruct.FTPiso.port,xisostruct.FTPiso.user,xisostruct.FTPiso.pass,xisostruct.FTPiso.dir);
            // Removes this ISO's files from the batch count that labelFileremain subtracts from.
            batchstruct.totbatchnbfiles -= iso.Nbfiles;
            for (int i=1;i < (int) batchstruct.totbatchxisos;i++){

                SelectXisoInBatchXisos(true);
                batchstruct.nbxisoentry++;
                iso.DoBackgroundWork(xisostruct.xisofilename,xisostruct.xboxdir,xisostruct.gamedir,xisostruct.FTPiso.IP,xisostruct.FTPiso.port,xisostruct.FTPiso.user,xisostruct.FTPiso.pass,xisostruct.FTPiso.dir);
                batchstruct.totbatchnbfiles -= iso.Nbfiles;
                
            }
            // Aborting its own thread raises ThreadAbortException here, so control passes to the
            // catch block, which hides the dialog and leaves IsCancel false.
            progress_worker.Abort ();
            dialog.Hide ();
            System.Console.WriteLine ("End progress_Thread");
        } catch (Exception e) {
            Console.WriteLine ("Exception (In ProgressDialog::progress_Thread):\n" + e.Message );
            if (!(e is ThreadAbortException)) IsCancel = true;
            // GTK widgets are touched only on the main thread, so the hide goes through
            // Gtk.Application.Invoke.
            Gtk.Application.Invoke (delegate { dialog.Hide (); });
            progress_worker.Abort ();
            throw e;
        }
    }
    
    public struct Batch {
        public double totbatchxisos; //Nb of Real ISO
        // mean that a xbg file is composed of more than one iso file
        // and we count only the real iso (containt FATX data not chunk no fatx)
        public double mytotbatchxisofiles;//yet the real file size
        public double totbatchxisofiles; // Amount to extract
        public double totbatchnbfiles; // Nb of files inside ISOs
        /// <summary>
        /// 1-based number of the ISO in progress; the title shows it against totbatchxisos, and
        /// ISOs Remaining is totbatchxisos minus this.
        /// </summary>
        public int nbxisoentry;
    }
    
    /// <summary>
    /// Settings of the ISO in progress: totsizefile is the byte denominator of the ISO bar, and
    /// FTPiso is the FTP target passed to every DoBackgroundWork call.
    /// </summary>
    public struct Xiso {
        public string xisofilename;
        public double totsizefile;
        public double totisofile;
        public double xisos;
        public string ISOFileName;
        public string xboxdir;
        public string gamedir;
        public bool hdd; //Find if extraction to local disk instead of ftp
        public FTP FTPiso;
        public struct FTP {
            public string IP;
            public int port;
            public string dir;
            public string user;
            public string pass;
        }
    }
    }
}
