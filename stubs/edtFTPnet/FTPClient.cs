// Stand-in for the edtFTPnet library (EnterpriseDT.Net.Ftp) as this program's copy of it
// had it, with the Xbox extensions (GetTitles, QuitXbox, DirFreespace, SiteFreespace, Mget,
// FileList). Only the members WELSANO# calls; the FTP work itself is done by FluentFTP.
// The Xbox side of the extensions is the dashboard FTP server (stubs/xbox).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using FluentFTP;
using FluentFTP.Exceptions;

namespace EnterpriseDT.Net.Ftp
{
	public enum FTPTransferType { ASCII, BINARY }

	public enum FTPConnectMode { ACTIVE, PASV }

	public class FTPException : Exception
	{
		public FTPException(string message) : base(message) {}
	}

	public class FTPFile
	{
		private string name;
		private bool dir;

		public FTPFile(string name, bool dir)
		{
			this.name = name;
			this.dir = dir;
		}

		public string Name { get { return name; } }
		public bool Dir { get { return dir; } }
	}

	public class FTPClient
	{
		/* The titles cache, read back by Parser.TitlesCached */
		private const string TitlesCache = "titles.txt";

		private FtpClient ftp;
		private bool titlesCached = false;

		public FTPClient(string remoteHost, int controlPort)
		{
			ftp = new FtpClient(remoteHost, controlPort);
			ftp.Config.ConnectTimeout = 15000;
			ftp.Config.ReadTimeout = 15000;
			ftp.Config.DataConnectionType = FtpDataConnectionType.AutoPassive;
			ftp.Config.ListingCustomParser = ParseListLine;
		}

		public void Login(string user, string password)
		{
			ftp.Credentials = new System.Net.NetworkCredential(user, password);
			try { ftp.Connect(); }
			catch (Exception e) { throw new FTPException(Reason(e)); }
		}

		public void DebugResponses(bool on)
		{
			ftp.Config.LogToConsole = on;
		}

		/* Writes each command and reply of the session to log */
		public void SetLogStream(TextWriter log)
		{
			ftp.LegacyLogger = delegate(FtpTraceLevel level, string line) {
				if (!line.StartsWith("Command:") && !line.StartsWith("Response:")) return;
				log.WriteLine(line);
				log.Flush();
			};
		}

		public FTPTransferType TransferType
		{
			set {
				FtpDataType type = (value == FTPTransferType.BINARY) ? FtpDataType.Binary : FtpDataType.ASCII;
				ftp.Config.DownloadDataType = ftp.Config.UploadDataType = type;
			}
		}

		public FTPConnectMode ConnectMode
		{
			set { ftp.Config.DataConnectionType = (value == FTPConnectMode.ACTIVE) ? FtpDataConnectionType.AutoActive : FtpDataConnectionType.AutoPassive; }
		}

		public string System()
		{
			return Command("SYST").Message;
		}

		public bool Site(string command)
		{
			return ftp.Execute("SITE " + command).Success;
		}

		public void Chdir(string dir)
		{
			Command("CWD " + dir);
		}

		public void Mkdir(string dir)
		{
			Command("MKD " + dir);
		}

		public void Rmdir(string dir)
		{
			Command("RMD " + dir);
		}

		public void Get(string localPath, string remoteFile)
		{
			try { Transfer(ftp.DownloadFile(localPath, remoteFile, FtpLocalExists.Overwrite, FtpVerify.None, null), remoteFile); }
			catch (FtpException e) { throw new FTPException(Reason(e)); }
		}

		public void Put(string localPath, string remoteFile)
		{
			try { Transfer(ftp.UploadFile(localPath, remoteFile, FtpRemoteExists.Overwrite, false, FtpVerify.None, null), remoteFile); }
			catch (FtpException e) { throw new FTPException(Reason(e)); }
		}

		/* The lines of the listing as the server sends them */
		public string[] Dir(string dirname, bool full)
		{
			ArrayList lines = new ArrayList();
			foreach (FtpListItem item in List(dirname))
				lines.Add(full ? item.Input : item.Name);
			return (string[]) lines.ToArray(typeof(string));
		}

		public FTPFile[] DirDetails(string dirname)
		{
			ArrayList files = new ArrayList();
			foreach (FtpListItem item in List(dirname))
				files.Add(new FTPFile(item.Name, item.Type == FtpObjectType.Directory));
			return (FTPFile[]) files.ToArray(typeof(FTPFile));
		}

		/* Gets the files and folders of the current remote folder into the current local folder */
		public void Mget(FTPFile[] files)
		{
			foreach (FTPFile file in files)
			{
				if (file.Name.Equals(".") || file.Name.Equals("..")) continue;
				if (!file.Dir)
				{
					Get(file.Name, file.Name);
					continue;
				}
				Directory.CreateDirectory(file.Name);
				Directory.SetCurrentDirectory(file.Name);
				Chdir(file.Name);
				try { Mget(DirDetails("")); }
				finally
				{
					Chdir("..");
					Directory.SetCurrentDirectory("..");
				}
			}
		}

		/* Xbox: one line a title under dir, joined by \n, then | and their count; the titles of
		   every folder scanned in this session are written to titles.txt */
		public string GetTitles(string dir)
		{
			FtpReply reply = Command("SITE TITLES " + dir);
			ArrayList titles = new ArrayList();
			if (reply.InfoMessages != null)
				foreach (string line in reply.InfoMessages.Split('\n'))
				{
					string title = Regex.Replace(line.TrimEnd('\r'), "^[0-9]{3}-", "");
					if (title.Length != 0) titles.Add(title);
				}
			string[] lines = (string[]) titles.ToArray(typeof(string));
			StreamWriter cache = new StreamWriter(TitlesCache, titlesCached);
			titlesCached = true;
			foreach (string line in lines) cache.WriteLine(line);
			cache.Close();
			return String.Join("\n", lines) + "|" + lines.Length;
		}

		/* Xbox (XBMC): the free space of all drives in one line */
		public string DirFreespace(string dirname)
		{
			FtpReply reply = ftp.Execute("SITE DIRFREESPACE " + dirname);
			return reply.Success ? reply.Message : null;
		}

		/* Xbox (UnleashX): the free bytes of one drive */
		public string SiteFreespace(string drive)
		{
			FtpReply reply = ftp.Execute("SITE FREESPACE " + drive);
			return reply.Success ? reply.Message : null;
		}

		/* Xbox (Boost): hands the upload's entries over, returns the port that takes their bytes */
		public int FileList(ArrayList entries)
		{
			foreach (string entry in entries)
				Command("SITE BOOST ENTRY " + entry);
			return Convert.ToInt32(Command("SITE BOOST GO").Message.Trim());
		}

		public void QuitXbox()
		{
			try { ftp.Disconnect(); }
			catch (Exception e) { throw new FTPException(Reason(e)); }
		}

		private FtpReply Command(string command)
		{
			FtpReply reply;
			try { reply = ftp.Execute(command); }
			catch (Exception e) { throw new FTPException(Reason(e)); }
			if (!reply.Success) throw new FTPException(reply.Code + " " + reply.Message);
			return reply;
		}

		private FtpListItem[] List(string dirname)
		{
			try { return ftp.GetListing(dirname, (dirname.Length == 0) ? FtpListOption.ForceList | FtpListOption.NoPath : FtpListOption.ForceList); }
			catch (Exception e) { throw new FTPException(Reason(e)); }
		}

		private void Transfer(FtpStatus status, string remoteFile)
		{
			if (status == FtpStatus.Failed) throw new FTPException("Transfer of " + remoteFile + " failed");
		}

		private static string Reason(Exception e)
		{
			return (e.InnerException != null) ? e.InnerException.Message : e.Message;
		}

		/* A unix listing line: type and rights, links, owner, group, size, month, day, time, name */
		private static FtpListItem ParseListLine(string line, List<FtpCapability> capabilities, FluentFTP.Client.BaseClient.BaseFtpClient client)
		{
			string[] fields = line.Split((char[]) null, 9, StringSplitOptions.RemoveEmptyEntries);
			if (fields.Length < 9) return null;
			long size;
			long.TryParse(fields[4], out size);
			return new FtpListItem(line, fields[8], size, line.StartsWith("d"), DateTime.MinValue);
		}
	}
}
