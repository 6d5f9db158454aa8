/*
 * Lets the user pick a local folder and an Xbox connection, then copies the folder tree over FTP
 * into a remote folder, logging each step in the dialog. The dialog works both run modally through
 * Run and merely shown. The running and uploading flags decide whether Close destroys it and
 * whether it may be closed. Upload and UploadDir are static and take a Logger, so the copy needs
 * no dialog.
 */
using System;
using System.IO;
using Gtk;
using Glade;
using EnterpriseDT.Net.Ftp;
using Welsano.Core;

namespace Welsano.Gui
{
	/// <summary>
	///	Upload a local folder, its files and subfolders, into a folder of an Xbox
	/// </summary>
	public class UploadDirGladeDialog
	{
		private Config config;
		/// <summary>
		/// True during an upload; it blocks closing the window and stops the Close response from
		/// destroying it.
		/// </summary>
		private bool uploading = false;
		/// <summary>
		/// True while Run is in its modal loop, so OnResponse leaves the response to Run's caller.
		/// </summary>
		private bool running = false;

		#pragma warning disable 169, 649
		[Widget] Dialog uploaddirdialog;
		[Widget] FileChooserButton uploadlocal;
		[Widget] ComboBox uploadcombo;
		[Widget] Entry uploadxboxdir;
		[Widget] Button uploadbutton;
		[Widget] TextView uploadtextview;
		#pragma warning restore 169, 649

		public UploadDirGladeDialog(Config config, Gtk.Window parent)
		{
			this.config = config;
			Glade.XML gxml = new Glade.XML(null, "xbgmgui.glade", "uploaddirdialog", null);
			gxml.Autoconnect(this);
			uploaddirdialog.TransientFor = parent;
			uploaddirdialog.DeleteEvent += new DeleteEventHandler(OnDelete);
			uploaddirdialog.Response += new ResponseHandler(OnResponse);

			uploadlocal.SetCurrentFolder(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
			for (int i = 0; i < config.xboxs.Length; i++)
				uploadcombo.AppendText(config.xboxs[i].name);
			uploadcombo.Active = config.GetIndexActive();
			uploadxboxdir.Text = config.GetDirectoryActive()[0];
			uploaddirdialog.ShowAll();
		}

		public int Run()
		{
			running = true;
			int response = uploaddirdialog.Run();
			running = false;
			uploaddirdialog.Hide();
			return response;
		}

		public void Close()
		{
			uploaddirdialog.Destroy();
		}

		// Shown without Run (MyWindow): Close destroys it; never while uploading
		private void OnResponse(object o, ResponseArgs args)
		{
			if (!running && !uploading && args.ResponseId == ResponseType.Close)
				uploaddirdialog.Destroy();
		}

		[GLib.ConnectBefore]
		private void OnDelete(object o, DeleteEventArgs args)
		{
			// Returning true from this before-handler stops the default destroy, so the window
			// cannot be closed while uploading.
			args.RetVal = uploading;
		}

		private void OnComboChanged(object o, EventArgs args)
		{
			// Takes the first comma-separated folder of the chosen connection; for example,
			// F:/,G:/Games/ gives F:/.
			if (uploadcombo.Active >= 0)
				uploadxboxdir.Text = config.xboxs[uploadcombo.Active].dir.Split(',')[0];
		}

		private void OnUploadClicked(object o, EventArgs args)
		{
			string localdir = uploadlocal.Filename;
			if (localdir == null || localdir.Length == 0 || uploadcombo.Active < 0)
			{
				Log("Choose a local folder and an Xbox first.");
				return;
			}
			uploading = true;
			uploadbutton.Sensitive = false;
			uploaddirdialog.SetResponseSensitive(ResponseType.Close, false);
			try
			{
				Upload(config, uploadcombo.Active, localdir, uploadxboxdir.Text, new Logger(Log));
				Log("Upload done.");
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception (in UploadDirGladeDialog::OnUploadClicked): " + e.Message);
				Log("Upload failed: " + e.Message);
			}
			// Restored after success or failure alike, since the catch above does not rethrow.
			uploading = false;
			uploadbutton.Sensitive = true;
			uploaddirdialog.SetResponseSensitive(ResponseType.Close, true);
		}

		// One line into the text view, drawn at once
		private void Log(string msg)
		{
			TextBuffer buf = uploadtextview.Buffer;
			TextIter end = buf.EndIter;
			buf.Insert(ref end, msg + "\n");
			uploadtextview.ScrollToMark(buf.InsertMark, 0, false, 0, 0);
			// Pumps pending GTK events so each line is drawn and the dialog keeps responding while
			// the upload runs on the GUI thread.
			while (Gtk.Application.EventsPending())
				Gtk.Application.RunIteration();
		}

		/// <summary>
		///	Sends localdir as xboxdir/(name of localdir) to the Xbox config.xboxs[index]
		/// </summary>
		public static void Upload(Config config, int index, string localdir, string xboxdir, Logger log)
		{
			Config.Xbox xbox = config.xboxs[index];
			FTPClient ftp = null;
			try
			{
				log("Connecting to " + xbox.name + " (" + xbox.ip + ":" + xbox.port + ")");
				ftp = new FTPClient(xbox.ip, xbox.port);
				ftp.Login(xbox.username, xbox.password);
				ftp.TransferType = FTPTransferType.BINARY;
				// Trailing separators are stripped because Path.GetFileName of a path ending in
				// one is empty, which would lose the folder's name.
				UploadDir(ftp, localdir.TrimEnd(Path.DirectorySeparatorChar), xboxdir, log);
				ftp.QuitXbox();
			}
			catch (Exception e)
			{
				log("Error: " + e.Message);
				if (ftp != null)
				{
					try { ftp.QuitXbox(); }
					catch (Exception) {}
				}
				// Rethrown after a best-effort disconnect so the caller sees the failure; an error
				// from the quit itself is dropped so it cannot replace the first one.
				throw;
			}
		}

		private static void UploadDir(FTPClient ftp, string localdir, string xboxdir, Logger log)
		{
			// For example, localdir /home/u/Game with xboxdir F:/Games/ gives F:/Games/Game.
			string remote = xboxdir.TrimEnd('/', '\\') + "/" + Path.GetFileName(localdir);
			log("Folder " + remote);
			try
			{
				// A failing MKD, such as for a folder that already exists, is only logged, so the
				// files are still put into that folder.
				ftp.Mkdir(remote);
			}
			catch (FTPException e)
			{
				log("Folder " + remote + ": " + e.Message.Trim());
			}
			foreach (string file in Directory.GetFiles(localdir))
			{
				log("File " + remote + "/" + Path.GetFileName(file));
				ftp.Put(file, remote + "/" + Path.GetFileName(file));
			}
			foreach (string dir in Directory.GetDirectories(localdir))
				UploadDir(ftp, dir, remote, log);
		}
	}
}
