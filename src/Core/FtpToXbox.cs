/*
 * Drives a remote console's FTP server through an FTPClient: each public operation opens its own
 * session with Connect, sends SITE commands or transfers files, and ends with Disconnect, which
 * also hands the session log to listeners. Results leave through public fields (Rootspace, Msg,
 * MsgError, gameSummary, MySaveInfo, action), either by direct delegate calls or by the
 * EventUpdated event, depending on In_Thread. CheckDashboard sets dashboard, and the launch and
 * free-space code branches on it later. The save-game methods stage files by changing the
 * process's current directory into local temp and saves folders, so they share process-wide
 * directory state.
 */
using System;
using System.Collections;
using System.IO;
using EnterpriseDT.Net.Ftp;

namespace Welsano.Core
	{
	/* XBOX FTP WRAPPER */

	public class FtpToXbox
		{
		/// <summary>
		/// Holds the reference passed to the constructor; the active entry in config.xboxs supplies
		/// host, port, credentials and launch paths.
		/// </summary>
		public Config config;

		private Messages msg;
		private Parser parser;
		private FtpLogger logger;

		/// <summary>
		/// Current step of the running operation; listeners read it when EventUpdated fires to show
		/// progress or an error.
		/// </summary>
		public Action action;
		public Parser.Summary gameSummary;

		/// <summary>
		/// Free-space lines per drive, filled either from a directory listing or by
		/// GetAllfreeSpace.
		/// </summary>
		public string[] Rootspace;
		public string Msg;
		public string MsgError;

		public bool In_Thread = false;
		public bool Online = false;
		public bool Done = false;

		FTPClient ftp = null;

		public SaveInfo[] MySaveInfo  = null;

		/// <summary>
		/// Position of the active entry in config.xboxs, refreshed by every Connect and reused by
		/// later steps of the same session.
		/// </summary>
		public int Index = -1;

		/// <summary>
		/// Set only by CheckDashboard; until then launch and free-space branches see unknown and
		/// skip dashboard-specific commands.
		/// </summary>
		public Dashboards dashboard = Dashboards.unknown;

		/// <summary>
		/// Progress states written to action; listeners compare against these while an operation
		/// runs.
		/// </summary>
		public enum Action
			{
			ready = 0,
			scan = 1,
			rename = 2,
			delete = 3,
			launch = 4,
			reboot = 5,
			shutdown = 6,
			xbmc = 7,
			image = 8,
			freespace = 9,
			allfreespace = 10,
			format = 11,
			refresh = 12,
			error = 13,
			connect = 14,
			scanbackup = 15,
			getbackup = 16
			}

		public enum Dashboards
			{
			avalaunch = 0,
			xbmc = 1,
			unleachx = 2,
			unknown = 3
			}

		/* THREAD FORK CONTROL */
		public bool InThread
			{
			 set { In_Thread = value; } get { return In_Thread; }
			}
		/* FORK SIGNALS */
		public event EventHandler EventUpdated;
		public event Notifier notifyViews;
		public event Logger loggerViews;
		public event UpdateStatus StatusViews;
		/* FORK NOTIFICATION DAMN DELEGATES!!! */
		public void ChangeLabelResults(String[] rootspace)
			{
			Console.WriteLine("In FtpToXbox::ChangeLabelResults\n");
          // Outside a worker thread the view delegate is called directly; inside one the value is
          // parked in Rootspace and only the parameterless EventUpdated is raised, so listeners
          // must read the field back.
          if (!In_Thread) notifyViews(rootspace);
	       else
		       { Rootspace = rootspace; if (EventUpdated != null) EventUpdated(null, null); }
			}

		public void UpdateStatus(bool online)
			{
			Console.WriteLine("In FtpToXbox::UpdateStatus\n");  
	       // Same split as ChangeLabelResults: direct StatusViews call, or store in Online and
	       // raise EventUpdated.
	       if (!In_Thread) StatusViews(online);
	          else
		       { Online = online; if (EventUpdated != null) EventUpdated(null, null); }
			}
		public void Log()
			{
			Console.WriteLine("In FtpToXbox::Log\n");
	       // Passes on everything the FTP library wrote to the logger during this session, using
	       // the same delegate-or-event split.
	       if (!In_Thread) loggerViews(logger.logIt());
	       else
		       { Msg = logger.logIt(); if (EventUpdated != null) EventUpdated(null, null); }
			// Flushes and closes the log after each session; Connect calls logger.Init to start
			// the next one.
			logger.Flush(); 
			logger.Close();
			}

		public FtpToXbox(ref Config config, Messages msg)
			{
			this.config = config;
			this.msg = msg;

			MsgError = null;
			Rootspace = null;

			parser = new Parser();
			logger = new FtpLogger();

			In_Thread = false;
			Online = false;
			Done = false;
			ftp = null;
			}

		//###########################################################

		private void Connect()
			{
			// Every public operation starts here, so each call runs in its own FTP session.
			try
				{
				logger.Init();
				action = Action.connect;
		      if (InThread && EventUpdated != null) EventUpdated(null, null);
				Index = this.config.GetIndexActive();
				ftp = new FTPClient(this.config.xboxs[Index].ip, this.config.xboxs[Index].port);
				ftp.DebugResponses(true);
				// Routes the library's command and response trace into the logger, which Log later
				// reports.
				ftp.SetLogStream(logger.logWriter);
				ftp.Login(this.config.xboxs[Index].username, this.config.xboxs[Index].password);
				// The SYST reply is discarded here; CheckDashboard asks for it again to detect the
				// dashboard.
				ftp.System();
				this.UpdateStatus(true);
				}
			catch (Exception e)
				{
				Console.WriteLine("Caught exception (in FtpToXbox::Connect): " + e.Message);
				// In a worker thread the failure is also published as action error with MsgError
				// before the rethrow, so an event-driven view sees it even if the exception is
				// swallowed higher up.
				if (In_Thread)
					{
					MsgError = e.Message;
					action = Action.error;
					if (EventUpdated != null) EventUpdated(null, null);
					}
				else
					{
					action = Action.ready;
					}
				// Always rethrows, with the original message after a fixed prefix, so callers
				// never continue with a null ftp.
				throw (new Exception ("Can't connect to Xbox:\n" + e.Message));
				}
			}

		private void Disconnect()
			{
			try
				{
				// Order matters: status goes offline and the log is reported before ftp is
				// cleared, and ftp becomes null only on success, which the callers' "ftp != null"
				// checks rely on to avoid a second Disconnect.
				ftp.QuitXbox();
				this.UpdateStatus(false);
				Log();
				action = Action.ready;
				ftp = null;
				}
			catch (FTPException e)
				{
				Console.WriteLine("Caught exception (in FtpToXbox::Disconnect): " + e.Message);
				// In a worker thread a failed quit is reported through MsgError and the event
				// rather than thrown; otherwise it is thrown and GC.Collect below is skipped.
				if (In_Thread)
					{
					MsgError = e.Message;
					action = Action.error;
					if (EventUpdated != null) EventUpdated(null, null);
					}
				else
					{
					action = Action.ready;
					throw (new Exception ("Error Disconnecting:\n" + e.Message));
					}
				}
			GC.Collect();
			}

		/// <summary>
		/// No try block: a Connect failure or FTP error propagates straight to the caller, and a
		/// failed SITE leaves the session open.
		/// </summary>
		public void FormatDrive (string drive) {
			this.Connect();
		   Console.WriteLine("Format drive " + drive);
			ftp.Site("FORMAT " + drive);
			this.Disconnect ();
		}		
		public void ActionNotOnGame(Action xboxAction)
			{
			try {
				// Forces direct delegate notification for this call, whatever the caller set
				// before.
				In_Thread = false;
				this.Connect(); // throws exception if not successful
				action = xboxAction;
            switch (action)
					{
					case Action.shutdown:
						ftp.Site("SHUTDOWN");
						break;
					case Action.reboot:
						ftp.Site("REBOOT");
						break;
					case Action.xbmc:
						ftp.TransferType = FTPTransferType.BINARY;
						// Sends nothing when dashboard is still unknown. Under Dashboards.xbmc the
						// extension test is case-sensitive, so a path ending in ".XBE" goes to
						// RunScript.
						if (this.dashboard == Dashboards.unleachx || this.dashboard == Dashboards.avalaunch)
							{
							ftp.Site("LAUNCH " + this.config.xboxs[Index].xbmc);
							}
						else if (this.dashboard == Dashboards.xbmc)
							{
							if (Path.GetExtension(this.config.xboxs[Index].xbmc).Equals(".xbe"))
								{
								ftp.Site("RunXBE " + this.config.xboxs[Index].xbmc);
								}
							else
								{
								ftp.Site("RunScript " + this.config.xboxs[Index].xbmc);
								}
							}
						break;
					case Action.refresh:
						ftp.TransferType = FTPTransferType.BINARY;
						ftp.Site("REFRESH");
						break;
					default:
						Console.WriteLine("Invalid Action, has to be shutdown, reboot , refresh or xbmc.");
						break;
					}
            	this.Disconnect();
				}
			catch (Exception e)
				{
				Console.WriteLine("Caught exception (in FtpToXbox::ActionNotOnGame): " + e.Message);
				// Connect failures arrive here with ftp still null, so Disconnect runs only when a
				// session was opened.
				if (ftp != null) this.Disconnect();
				throw (e);
				}
			}
			
		/// <summary>
		/// Reads titles cached from earlier scans for the first active directory without
		/// connecting; the returned string is always "N/A" and the real result is gameSummary.
		/// </summary>
		public string GetTitlesCached()
			{
			String results = "N/A";
			string[] gamedir = this.config.GetDirectoryActive();
			this.parser.dir = gamedir[0];
			this.gameSummary = parser.TitlesCached();
			action = Action.ready;
			return results;
			}

		public String GetTitles(bool getIcons)
			{
			String results = "N/A";
			string[] titles;
			try
				{ this.Connect(); } 
			catch (Exception e)
				{ Console.WriteLine("Caught exception (in FtpToXbox::GetTitles):" + e.Message);
				  if (ftp != null) this.Disconnect(); throw (new Exception (e.Message));
				}
			action = Action.scan;
	       if (InThread && EventUpdated != null) EventUpdated(null, null);			
			ftp.TransferType = FTPTransferType.BINARY;
			string[] gamedir = this.config.GetDirectoryActive();
			// Scans each configured game directory in order; parser.Titles gets true only for the
			// first one, and gameSummary keeps whatever the last call returns.
			for (int i = 0; i < gamedir.Length; i++)
				{
				try
					{
					Console.WriteLine("gamedir: [" + gamedir[i] + "]");
					parser.dir = gamedir[i];
					if (i == 0)
						{
						this.gameSummary = parser.Titles(ftp.GetTitles(gamedir[i]), true);
						}
					else
						{
						action = Action.scan;
				      if (InThread && EventUpdated != null) EventUpdated(null, null);			
						this.gameSummary = parser.Titles(ftp.GetTitles(gamedir[i]), false);
						}

					// With icons requested, each directory pass asks the server to build an image
					// archive, downloads it to local titleimage.zip and unpacks it into a
					// titleimage folder.
					if (getIcons)
						{
						action = Action.image;
				      if (InThread && EventUpdated != null) EventUpdated(null, null);			
						ftp.Site("TITLEIMAGES");
						ftp.Get("titleimage.zip", "/Z:/titleimage.zip");
						Zip.Extract("titleimage.zip", "titleimage", false);
						}
					}
				catch (Exception e2)
					{
					// Any failure in one directory aborts the whole scan: the session is closed
					// and the error is rethrown naming that directory.
					Console.WriteLine("Caught exception (in FtpToXbox::GetTitles):" + e2.Message);
					action = Action.error;
					MsgError = "No Game in directory " + gamedir[i];
		         if (InThread && EventUpdated != null) EventUpdated(null, null);			

					this.Disconnect();
					throw (new Exception (e2.Message + "\nNo Game in directory " + gamedir[i]));
					}
				}
			action = Action.allfreespace;
			// SITE returns false when the server lacks this command; then the free-space listing
			// and ChangeLabelResults are skipped.
			if (ftp.Site("FREEROOTSPACEENABLE"))
				{
				titles = ftp.Dir("/",true);
				ChangeLabelResults(titles);
				titles = null;
				ftp.Site("FREEROOTSPACEDISABLE");
				}
				 
			this.Disconnect();
		   if (InThread && EventUpdated != null) EventUpdated(null, null);			
			return results;
			}
		/// <summary>
		/// game is an ArrayList whose element 2 is the game's remote path and element 3 the id used
		/// under /E:/UDATA/ and /E:/TDATA/. Returns false on connect failure or FTPException,
		/// otherwise true.
		/// </summary>
		public bool DeleteGame(ArrayList game, bool deleteSaveGames)
			{
			try
				{ this.Connect(); }
			catch (Exception e)
				{ Console.WriteLine(e.Message); return false; }

			bool success;
			try
				{
				ftp.TransferType = FTPTransferType.BINARY;
				ftp.Site("FREEROOTSPACEDISABLE ");
				success = ftp.Site("DELTREE " + game[2]);
				// Falls back to removing the directory when DELTREE reports failure.
				if (!success) ftp.Rmdir(game[2].ToString());
				if (deleteSaveGames)
					{
					// Results of the save-data deletes are overwritten and never checked, so a
					// missing save folder does not change the return value.
					success = ftp.Site("DELTREE /E:/UDATA/" + game[3]);
					success = ftp.Site("DELTREE /E:/TDATA/" + game[3]);
					}
				}
			catch (FTPException e2)
				{
				Console.WriteLine("Caught FTP exception: " + e2.Message);
				action = Action.ready;
				this.Disconnect();
				return false;
				}
			this.Disconnect();
			return true;
			}

		/// <summary>
		/// With profil false the whole title folder savegame is removed; with profil true only the
		/// profile subfolder saveprofil inside it. A failed UDATA DELTREE switches both removals to
		/// Rmdir.
		/// </summary>
		public bool DeleteSaveGame(string savegame, string saveprofil, bool profil)
			{
			try
				{ this.Connect(); }
			catch (Exception e)
				{ Console.WriteLine(e.Message); return false; }

			bool success, success2;
			try
				{
				ftp.TransferType = FTPTransferType.BINARY;
				if (!profil)
					{
					success = ftp.Site("DELTREE /E:/UDATA/" + savegame);
					if (success) ftp.Site("DELTREE /E:/TDATA/" + savegame);
					else {
						ftp.Rmdir("/E:/UDATA/" + savegame);
						ftp.Rmdir("/E:/TDATA/" + savegame);
					}
					}
				else
					{
					success2 = ftp.Site("DELTREE /E:/UDATA/" + savegame + "/" + saveprofil);
					if (success2) ftp.Site("DELTREE /E:/TDATA/" + savegame + "/" + saveprofil);
					else 
					{
						ftp.Rmdir("/E:/UDATA/" + savegame + "/" + saveprofil);
						ftp.Rmdir("/E:/TDATA/" + savegame + "/" + saveprofil);
					}
					}
				}
			catch (FTPException e2)
				{
				Console.WriteLine("Caught FTP exception: " + e2.Message);
				action = Action.ready;
				this.Disconnect();
				return false;
				}
			this.Disconnect();
			return true;
			}

		public bool RenameGame(ArrayList game, string newGameName)
			{
			try
				{ this.Connect(); }
			catch (Exception e)
				{ Console.WriteLine(e.Message); return false; }
			ftp.TransferType = FTPTransferType.BINARY;
			// Quotes element 2 plus element 1 as a single path; e.g. "/F:/Games/Foo/" and
			// "default.xbe" send XBERENAME "/F:/Games/Foo/default.xbe" NewName. Both are joined
			// without adding a separator.
			ftp.Site("XBERENAME \"" + game[2] + game[1] + "\" " + newGameName);
			this.Disconnect();
			return true;
			}


		public bool LaunchGame(ArrayList game)
			{
			try
				{ this.Connect();}
			catch (Exception e)
				{ Console.WriteLine(e.Message); return false; }
			ftp.TransferType = FTPTransferType.BINARY;
			ftp.Site("LAUNCH " + game[2] + game[1]);
			this.Disconnect();
			return true;
			}
		/// <summary>
		/// Returns true once connected, whether or not either launch command succeeded.
		/// </summary>
		public bool LaunchGame(string game)
			{
			try
				{ this.Connect(); }
			catch (Exception e)
				{ Console.WriteLine(e.Message); return false; }
			ftp.TransferType = FTPTransferType.BINARY;
			// Tries LAUNCH first and falls back to RunXBE when SITE reports failure.
			if (!ftp.Site("LAUNCH " + game))
				ftp.Site("RunXBE " + game);
			this.Disconnect();
			return true;
			}


		/// <summary>
		/// Returns true only when a listing line's drive matches xboxDir and its free value is at
		/// least size, or when the free-space command is unsupported, which skips the check. No
		/// match returns false. Connect errors propagate.
		/// </summary>
		public bool GetFreeSpace(string xboxDir, uint size)
			{
			bool ok = false;
			this.Connect();
			ftp.TransferType = FTPTransferType.BINARY;
			if (ftp.Site("FREEROOTSPACEENABLE"))
				{
				string[] results = ftp.Dir("/",true);
				foreach (String drives in results)
					{
					// Split on a single space keeps empty entries for runs of spaces, so tokens 24
					// (drive) and 26 (free amount) count those empty entries too.
					String[] values = drives.Split(' ');
					if (values[24].Equals(xboxDir))
						{
						if (size > Convert.ToUInt32(values[26]))
							{
							msg.Info("You don't enough free space on " + xboxDir);
							}
						else
							ok = true;
						}
					}
				results = null;
				ftp.Site("FREEROOTSPACEDISABLE");
				}
			else
				{
				Console.WriteLine("Not using Avalaunch");
				ok = true;
				}
			this.Disconnect();
			return ok;
			}

		/// <summary>
		/// Returns whether FREEROOTSPACEENABLE succeeds; connect or FTP errors are rethrown with
		/// only their message.
		/// </summary>
		public bool CheckIfAvalaunch()
			{
			try
				{
				this.Connect();
				if (!ftp.Site("FREEROOTSPACEENABLE"))
					{
					Console.WriteLine("This feature requires Avalaunch, or a newer version.");
					MsgError = "This feature requires Avalaunch";
					this.Disconnect();
					return false;
					}
				this.Disconnect();
				return true;
				}
			catch (Exception e)
				{
				Console.WriteLine("Caught exception (in FtpToXbox::CheckIfAvalaunch):" + e.Message);
				if (ftp != null) this.Disconnect();
				throw (new Exception (e.Message));
				}
			}

		public bool CheckDashboard()
			{
			try
				{
				this.Connect();
				string systemt = ftp.System();
				// Detection relies on the SYST reply prefix. The old-version test, which also
				// checks the reply's ending, must come before the plain prefix test for the same
				// server, or old versions would be classed as current.
				if (systemt.StartsWith("UNIX emulation by Avalaunch"))
					{
					dashboard = Dashboards.avalaunch;
					Msg = "Dashboard: Avalaunch";
					if (ftp.Site("FREEROOTSPACEENABLE"))
						{
						String[] results = ftp.Dir("/",true);

						ChangeLabelResults(results);
						results = null;
						ftp.Site("FREEROOTSPACEDISABLE");
						}
					}
				else if (systemt.StartsWith("UNIX emulated by FileZilla") || systemt.StartsWith("UNIX emulated by XBMC"))
					{
					dashboard = Dashboards.xbmc;
					Msg = "Dashboard: XBMC";
					// Runs while the session is still open and after dashboard is set, both of
					// which GetAllfreeSpace requires.
					this.GetAllfreeSpace();
					}
				else if (systemt.StartsWith("UNIX emulated by UnleashX") && systemt.EndsWith("0.36.0620A"))
					{
					dashboard = Dashboards.unleachx;
					Msg = "Dashboard: Old UnleashX";
					MsgError = "Your UnleashX version is too old." +((char) 0x0a) + "Please Upgrade it";
					}
				else if (systemt.StartsWith("UNIX emulated by UnleashX"))
					{
					dashboard = Dashboards.unleachx;
					Msg = "Dashboard: UnleashX";
					this.GetAllfreeSpace();
					}
				else
					{
					dashboard = Dashboards.unknown;
					Msg = "Dashboard: " + "Unknown";
					}
				this.Disconnect();
				// Only Dashboards.avalaunch yields true; every other result sets MsgError naming
				// the detected dashboard or saying none was found.
				if (dashboard == Dashboards.avalaunch) return true;
				if (dashboard == Dashboards.unknown)
					{ MsgError = "This feature requires Avalaunch" + ((char) 0x0a) + "Your dashboard cannot be detected."; return false; }
				MsgError = "This feature requires Avalaunch" + ((char) 0x0a) + "Your " + Msg + ".";
				return false;
				}
			catch (Exception e)
				{
				Console.WriteLine("Caught exception (in FtpToXbox::CheckDashboard):" + e.Message);
				if (ftp != null) this.Disconnect();
				throw (new Exception (e.Message));
				}
			}

		/// <summary>
		/// Needs an open session and a detected dashboard; for Dashboards.avalaunch or unknown it
		/// does nothing. On error it closes the session itself, which leaves ftp null so the
		/// caller's catch does not disconnect again.
		/// </summary>
		public void GetAllfreeSpace()
			{
			try
				{
				Console.WriteLine("in FtpToXbox::GetAllfreeSpace");
		       if (dashboard ==Dashboards.xbmc)
			       {
			       string results = ftp.DirFreespace("/");
			       if (results == null)
				       return;
			       string[] drvspace = results.Split(' ');
			       ArrayList res = new ArrayList ();
			       // Each entry joins token k with token k+1 minus its last character; e.g. tokens
			       // "X" and "Y," become "X Y". Tokens 4, 7, 10 and 13 start the four pairs.
			       res.Add (drvspace[4] + " " + drvspace[5].Substring (0, drvspace[5].Length -1));
			       res.Add (drvspace[7] + " " + drvspace[8].Substring (0, drvspace[8].Length -1));
			       res.Add (drvspace[10] + " " + drvspace[11].Substring (0, drvspace[11].Length -1));
			       res.Add (drvspace[13] + " " + drvspace[14].Substring (0, drvspace[14].Length -1));
			       if (res.Count > 0) this.Rootspace = (string[]) res.ToArray (typeof(string));
			       }
		       else if (dashboard ==Dashboards.unleachx)
			       {
			       ArrayList res = new ArrayList ();
			       res.Add (ftp.SiteFreespace("C"));

			       res.Add (ftp.SiteFreespace("E"));
			       res.Add (ftp.SiteFreespace("F"));
			       // Drive G is queried only when the active config entry has Gdrive set.
			       if (this.config.xboxs[Index].Gdrive) res.Add (ftp.SiteFreespace("G"));
			       if (res.Count > 0) this.Rootspace = (string[]) res.ToArray (typeof(string));
			       }
				}
			catch (Exception e)
				{
				Console.WriteLine("Caught exception (in FtpToXbox::GetAllfreeSpace):" + e.Message);
				if (ftp != null) this.Disconnect();
				throw (new Exception (e.Message));
				}
			}

		public void GetListSaveGame()
			{
			try
				{
					string profil = null;
					ArrayList ProfilsList = null;
					SaveInfo savecur;
					
			       this.Connect();
			       action = Action.scanbackup;
			       // Every listed directory under /E:/UDATA/ becomes one SaveInfo, and
			       // GetListSaveProfil relies on the remote working directory staying here.
			       ftp.Chdir("/E:/UDATA/");
			       FTPFile[] results = ftp.DirDetails("");


                    // Sized for the worst case; only the first indsl slots are filled, and the
                    // copy below trims the array.
                    SaveInfo[] savelist = new SaveInfo [results.Length];
			       int indsl = 0;
			      
			       if (!Directory.Exists("temp"))
				       Directory.CreateDirectory("temp");
			       // Changes the process-wide current directory so metadata downloads land in
			       // local temp; it is restored to ".." only on the success path.
			       Directory.SetCurrentDirectory("temp");

			       for (int i = 0; i < results.Length; i++)
			       	{
				       if (results[i].Dir && !results[i].Name.Equals(".."))
					       {
					       if (InThread && EventUpdated != null) EventUpdated(null, null);			
					       try
						       {
						       ftp.Get("TitleMeta.xbx", "/E:/UDATA/" + results[i].Name + "/TitleMeta.xbx");
						       string line = null;
						       profil = null;
						       StreamReader fs = new StreamReader("TitleMeta.xbx");
						       try
							       {
							       while ((line = fs.ReadLine()) != null)
								       {
								       // If several TitleName lines exist, the last one wins; the
								       // name is the text after the final '='.
								       if (line.StartsWith("TitleName"))
									       {
									       profil = line.Substring(line.LastIndexOf('=') + 1);
								       		}
							       		}
						      		}
						       catch (Exception ee)
							       {
							       Console.WriteLine("Exception (in FtpToXbox::GetListSaveGame1):" + ee.Message);
							       }
						       if (profil != null && profil.Length != 0)
							       {
							       // GetListSaveProfil returns a flat list of pairs, profile
							       // folder at even index and its name at the next; the loop
							       // prints them pair by pair.
							       ProfilsList = this.GetListSaveProfil(results[i].Name);
								   for ( int j = 0; j < ProfilsList.Count; j += 2)
								   {
                                     string cname = ProfilsList[j].ToString();
                                     string fname = ProfilsList[j+1].ToString();
									   Console.WriteLine("Profil_Id: [" + cname + "]\tProfil_Name: [" + fname + "]");
								   }
							       }
						       else
							       {								
								   ProfilsList = null;
							       // Without a title name the folder name stands in as the title
							       // and no profile list is kept.
							       profil = results[i].Name;
							       }
						       Console.WriteLine("Dir: [" + results[i].Name + "] \t Game : [" + profil + "]");
						       fs.Close();
						       fs = null;
						       }
					       catch (Exception e)
						       {
						        ProfilsList = null;
						        // When metadata cannot be fetched or read, two specific folder ids
						        // get fixed titles; any other gets its folder name with a marker
						        // suffix.
						        if (results[i].Name.Equals("0facfac0"))
							        profil = "DVD2XBOX";
						        else if (results[i].Name.Equals("53530003"))
							        profil = "Outlaw Volleyball";
						        else
							        profil = results[i].Name + " No TitleMeta.xbx";
						       Console.WriteLine("{In Exception} Dir: [" + results[i].Name + "] \t Game : [" + profil + "]");

						       Console.WriteLine("Exception (in FtpToXbox::GetListSaveGame2):" + e.Message);
						       }
					       savecur = new SaveInfo (profil, results[i].Name, ProfilsList);
					       if (savecur != null)
						       savelist[indsl++] = savecur;
						   ProfilsList = null;
						   profil = null;
					       }
			       	}
				// Publishes the trimmed list; callers read MySaveInfo after this method returns or
				// after the final EventUpdated.
				this.MySaveInfo = new SaveInfo[indsl];
			       Array.Copy (savelist, 0, this.MySaveInfo, 0, indsl);

			       File.Delete("TitleMeta.xbx");

			       Directory.SetCurrentDirectory("..");
				results = null;
				savelist = null;
			       this.Disconnect();
			       if (InThread && EventUpdated != null) EventUpdated(null, null);
				}
			catch (Exception e)
				{
				Console.WriteLine("Caught exception (in FtpToXbox::GetListSaveGame3):" + e.Message);
				if (ftp != null) this.Disconnect();
				throw (new Exception (e.Message));
				}
			}
		/// <summary>
		/// Changes the remote directory relative to the current one, so it expects to run from
		/// /E:/UDATA/, and returns there with "..". SaveMeta.xbx is downloaded into the local
		/// current directory.
		/// </summary>
		public ArrayList GetListSaveProfil(string namedir)
			{
			try
				{
				ftp.Chdir(namedir);
				FTPFile[] results = ftp.DirDetails("");
				ArrayList savelist = new ArrayList ();

				for (int i = 0; i < results.Length; i++)
					{
					if (results[i].Dir && !results[i].Name.Equals(".."))
						{
						try
							{
							ftp.Get("SaveMeta.xbx", "/E:/UDATA/" + namedir + "/" + results[i].Name + "/SaveMeta.xbx");
							string line = null;
							string profil = null;
							StreamReader fs = new StreamReader("SaveMeta.xbx");
							try
								{
								if ((line = fs.ReadLine()) != null)
									{
									// Only the first line of SaveMeta.xbx is read; its text after
									// the last '=' is the profile name.
									profil = line.Substring(line.LastIndexOf('=') + 1);
									}
								}
							catch (Exception hh)
								{
								Console.WriteLine("Exception (in FtpToXbox::GetListSaveProfil1):" + hh.Message);
								}
							// A read failure still adds the folder with a null name; a failed
							// download adds nothing for that folder.
							savelist.Add (results[i].Name);
							savelist.Add (profil);
							fs.Close();
							fs = null;
							}
						catch (Exception h1)
							{
							Console.WriteLine("Exception (in FtpToXbox::GetListSaveProfil2):" + h1.Message);
							}
						// Runs for every folder, including failed downloads; File.Delete does not
						// throw when the file is absent.
						File.Delete("SaveMeta.xbx");
						}
					}
				ftp.Chdir("..");
				results = null;
				return savelist;
				}
			catch (Exception e)
				{
				Console.WriteLine("Caught exception (in FtpToXbox::GetListSaveProfil3):" + e.Message);
				throw (new Exception (e.Message));
				}
			}



		/// <summary>
		/// The parameter shadows the MySaveInfo field. For each entry the remote folder is
		/// downloaded into saves/&lt;Id&gt;, zipped to saves/&lt;Id&gt;.zip, then the unzipped copy
		/// is deleted; local and remote directories step down and back up in lockstep.
		/// </summary>
		public void BackupAllSaveGame(SaveInfo[] MySaveInfo)
			{
			try
				{
				this.Connect();
				ftp.TransferType = FTPTransferType.BINARY;
				this.action = Action.getbackup;

				ftp.Chdir("/E:/UDATA/");

				if (!Directory.Exists("saves"))
					Directory.CreateDirectory("saves");
				Directory.SetCurrentDirectory("saves");


				ZipCompress z = new ZipCompress();

				for (int i = 0; i < MySaveInfo.Length; i++)
					{
					Console.WriteLine(MySaveInfo[i].Id + "\t" + MySaveInfo[i].Id + ".zip");
					if (InThread && EventUpdated != null) EventUpdated(null, null);			

					Directory.CreateDirectory(MySaveInfo[i].Id);
					Directory.SetCurrentDirectory(MySaveInfo[i].Id);
					ftp.Chdir(MySaveInfo[i].Id);
					FTPFile[] results = ftp.DirDetails("");
					// Downloads the listed entries into the local directory entered just above.
					ftp.Mget(results);
					ftp.Chdir("..");
					Console.WriteLine("Compressing " + MySaveInfo[i].Id + ".zip");
					Directory.SetCurrentDirectory("..");
					// Compression runs from saves, after stepping out of the Id folder, so it
					// packs that folder into a zip beside it.
					z.Compress(MySaveInfo[i].Id, MySaveInfo[i].Id + ".zip");
					Directory.Delete(MySaveInfo[i].Id, true);
					results = null;


					}
				z = null;
				Directory.SetCurrentDirectory("..");
				this.Disconnect();
				if (InThread && EventUpdated != null) EventUpdated(null, null);
				}
			catch (Exception e)
				{
				Console.WriteLine("Caught exception (in FtpToXbox::BackupAllSaveGame):" + e.Message);
				if (ftp != null) this.Disconnect();
		          throw (new Exception (e.Message));
				}
			}


		/// <summary>
		/// Same steps as one pass of BackupAllSaveGame, without progress events, leaving
		/// saves/&lt;id&gt;.zip.
		/// </summary>
		public void BackupOneSaveGame(string id)
			{
			try
				{
				this.Connect();
				ftp.TransferType = FTPTransferType.BINARY;
				ftp.Chdir("/E:/UDATA/");

				if (!Directory.Exists("saves"))
					Directory.CreateDirectory("saves");
				Directory.SetCurrentDirectory("saves");
				ZipCompress z = new ZipCompress();
				Directory.CreateDirectory(id);
				Directory.SetCurrentDirectory(id);
				ftp.Chdir(id);
				FTPFile[] results = ftp.DirDetails("");
				ftp.Mget(results);
				results = null;
				ftp.Chdir("..");
				Console.WriteLine("Compressing " + id + ".zip");
				Directory.SetCurrentDirectory("..");
				z.Compress(id, id + ".zip");
				Directory.Delete(id, true);
				z = null;
				Directory.SetCurrentDirectory("..");
				this.Disconnect();
				}
			catch (Exception e)
				{
				Console.WriteLine("Caught exception (in FtpToXbox::BackupOneSaveGame):" + e.Message);
				if (ftp != null) this.Disconnect();
		          throw (new Exception (e.Message));
				}
			}

		/// <summary>
		/// Expects saves/&lt;id&gt;.zip under the current directory; it is unpacked to
		/// saves/&lt;id&gt;, rebuilt remotely as /E:/UDATA/&lt;id&gt; (subfolders first via Adddir,
		/// then top-level files), and the unpacked copy is deleted.
		/// </summary>
		public void PushOneSaveGame(string id)
			{
			try
				{
				this.Connect();
				ftp.TransferType = FTPTransferType.BINARY;

				ftp.Chdir("/E:/UDATA/");
				Directory.SetCurrentDirectory("saves");
				Zip.Extract(id + ".zip", id, true);
				ftp.Mkdir(id);
				ftp.Chdir(id);
				Directory.SetCurrentDirectory(id);
				String[] filelist = Directory.GetFiles(Directory.GetCurrentDirectory());
				String[] dirlist = Directory.GetDirectories(Directory.GetCurrentDirectory());
				// Adddir returns the remote directory to /E:/UDATA/<id>, so the top-level files
				// below upload into the right folder.
				this.Adddir(dirlist);
				foreach (String file in filelist)
					ftp.Put(Path.GetFileName(file), Path.GetFileName(file));
				Directory.SetCurrentDirectory("..");
				Directory.Delete(id, true);
				Directory.SetCurrentDirectory("..");
				filelist = null;
				dirlist = null;
				this.Disconnect();
				}
			catch (Exception e)
				{
				Console.WriteLine("Caught exception (in FtpToXbox::PushOneSaveGame):" + e.Message);
				if (ftp != null) this.Disconnect();
		          throw (new Exception (e.Message));
				}
			}

		/// <summary>
		/// Recursively mirrors local directories onto the server: each gets a remote folder named
		/// after its last path part, its files go in under their bare names, its subfolders are
		/// handled the same way, and a final "..". Remote depth stays in step with the local tree,
		/// and an empty array does nothing.
		/// </summary>
		public void Adddir(string[] dirnames)
			{
			foreach (string dirname in dirnames)
			{
			string[] dirlist = Directory.GetDirectories(dirname);
			string[] filelist = Directory.GetFiles(dirname);
			ftp.Mkdir(Path.GetFileName(dirname));
			ftp.Chdir(Path.GetFileName(dirname));
			foreach (string file in filelist)
				ftp.Put(file, Path.GetFileName(file));
			this.Adddir(dirlist);
			ftp.Chdir("..");
			}
			}
		}
	}
