/*
 * Runs FtpToXbox, SaveXml, the ISO upload and the zip and log helpers against an Xbox fixture that
 * serves a chosen dashboard's FTP dialect from a local folder. Games lays out the shared drive
 * contents. x.Said and x.Printed show which commands reached the server, and x.Exists and x.Root
 * let each test inspect its drives. Every test runs in its own WorkDir because the title cache,
 * title images and save zips are written relative to the working folder.
 */
using System;
using System.Collections;
using System.IO;
using Welsano.Core;
using Welsano.Xiso;
using Xunit;

namespace Welsano.Tests
{
	/* FtpToXbox's jobs against the stand-in Xbox (stubs/xbox) */
	public class FtpToXboxTests
	{
		/// <summary>
		/// Fixed content whose bytes are compared after fetches and restores.
		/// </summary>
		static byte[] Image = Build.Data("TitleImage.bmp", 500);
		static byte[] Save = Build.Data("save.dat", 700);

		/// <summary>
		/// Two titles on F:, an empty G:/Games, and title and user data for both IDs. Only Halo has
		/// a title name, a named profile and a nested save folder. An XBMC executable is also
		/// added.
		/// </summary>
		static void Games(Xbox x)
		{
			x.File("F:/Halo/default.xbe", Build.Xbe(0x4d530004, "Halo", 1));
			x.File("F:/Halo/media/a.bin", Build.Data("a.bin", 20000));
			x.File("F:/Zelda/default.xbe", Build.Xbe(0x0000abcd, "Zelda", 4));
			Directory.CreateDirectory(Path.Combine(x.Root, "G:/Games"));
			x.File("E:/TDATA/4d530004/TitleImage.bmp", Image);
			x.File("E:/TDATA/0000abcd/x.dat", Save);
			x.File("E:/UDATA/4d530004/TitleMeta.xbx", System.Text.Encoding.Unicode.GetBytes("\uFEFFTitleName=Halo\r\n"));
			x.File("E:/UDATA/4d530004/0001/SaveMeta.xbx", System.Text.Encoding.Unicode.GetBytes("\uFEFFName=Profile One\r\n"));
			x.File("E:/UDATA/4d530004/0001/save.dat", Save);
			x.File("E:/UDATA/4d530004/0001/maps/deep.dat", Save);
			x.File("E:/UDATA/0000abcd/0002/save.dat", Save);
			x.File("E:/XBMC/default.xbe", Build.Xbe(0x0facfac0, "XBMC", 7));
		}

		/// <summary>
		/// A fresh list per call, holding name, executable, folder and title ID.
		/// </summary>
		static ArrayList Halo()
		{
			return new ArrayList(new string[] { "Halo", "default.xbe", "F:/Halo/", "4d530004" });
		}

		[Fact]
		public void AvalaunchIsCheckedAndGivesFreeSpacePerDrive()
		{
			using (new WorkDir())
			using (Xbox x = new Xbox("avalaunch"))
			{
				ArrayList views = new ArrayList();
				// views receives the root listing as a string array, one line per drive.
				FtpToXbox ftp = x.Ftp(x.Config("xbox"), new Shown(), views);
				Assert.True(ftp.CheckDashboard());
				Assert.Equal("Dashboard: Avalaunch", ftp.Msg);
				string[] drives = (string[]) views[0];
				// These are the token positions SaveFreeSpaceActive reads; index 2 being F: shows
				// the drives come in the order C, E, F.
				Assert.Equal("C:", drives[0].Split(' ')[24]);
				Assert.Equal("500", drives[0].Split(' ')[26]);
				Assert.Equal("F:", drives[2].Split(' ')[24]);
			}
		}

		[Theory]
		[InlineData("xbmc", "XBMC", "8192 MB")]
		[InlineData("unleashx", "UnleashX", "8589934592")]
		public void OtherDashboardsAreToldAndGiveFreeSpace(string dashboard, string name, string freeF)
		{
			using (new WorkDir())
			using (Xbox x = new Xbox(dashboard))
			{
				FtpToXbox ftp = x.Ftp(x.Config("xbox"), new Shown(), new ArrayList());
				Assert.False(ftp.CheckDashboard());
				Assert.Equal("Dashboard: " + name, ftp.Msg);
				Assert.Equal("This feature requires Avalaunch\nYour Dashboard: " + name + ".", ftp.MsgError);
				// XBMC reports megabytes as text and UnleashX reports raw bytes: 8589934592 is
				// 8192 × 1024 × 1024.
				Assert.Equal(freeF, ftp.Rootspace[2]);
			}
		}

		[Fact]
		public void TitlesAreScannedCachedAndTheirImagesFetched()
		{
			using (new WorkDir())
			using (Xbox x = new Xbox("avalaunch"))
			{
				Games(x);
				ArrayList views = new ArrayList();
				FtpToXbox ftp = x.Ftp(x.Config("xbox"), new Shown(), views);
				ftp.GetTitles(true);
				Assert.Equal(2, ftp.gameSummary.nbTitles);
				// The eleven fields follow the export column order. Halo has 2 files and 1 folder
				// (media), and its size shows as 0 MB.
				Assert.Equal(new string[] { "Halo", "0", "Halo", "2", "1", "NTSC", "4d530004", "0", "0", "default.xbe", "F:/Halo/" }, (string[]) ftp.gameSummary.info[0]);
				Assert.Equal(new string[] { "Zelda", "PAL", "0000abcd" }, new string[] { ((string[]) ftp.gameSummary.info[1])[0], ((string[]) ftp.gameSummary.info[1])[5], ((string[]) ftp.gameSummary.info[1])[6] });
				// 3 files in all: Halo's two plus Zelda's executable.
				Assert.Equal(3, ftp.gameSummary.totnbFiles);
				// Only Halo has a TitleImage.bmp, which is saved locally under its title ID.
				Assert.Equal(Image, File.ReadAllBytes("titleimage/4d530004.bmp"));
				Assert.Single(views);
				// titles.txt holds one line per scanned title, which GetTitlesCached below reads
				// back.
				Assert.Equal(2, File.ReadAllLines("titles.txt").Length);

				ftp.GetTitlesCached();
				Assert.Equal(2, ftp.gameSummary.nbTitles);
				Assert.Equal("Zelda", ((string[]) ftp.gameSummary.info[1])[0]);
			}
		}

		[Fact]
		public void TitleIsLaunchedRenamedAndDeletedWithOrWithoutItsSaves()
		{
			using (new WorkDir())
			using (Xbox x = new Xbox("avalaunch"))
			{
				Games(x);
				FtpToXbox ftp = x.Ftp(x.Config("xbox"), new Shown(), new ArrayList());
				Assert.True(ftp.LaunchGame(Halo()));
				// Avalaunch launches the title by the executable's full path.
				Assert.True(x.Said("LAUNCH F:/Halo/default.xbe"));

				Assert.True(ftp.RenameGame(Halo(), "Halo Combat Evolved"));
				ftp.GetTitles(false);
				// A rescan shows the new name, so the rename reached the Xbox.
				Assert.Equal("Halo Combat Evolved", ((string[]) ftp.gameSummary.info[0])[0]);

				// With false, only the game folder is removed; its user data stays.
				Assert.True(ftp.DeleteGame(Halo(), false));
				Assert.False(x.Exists("F:/Halo"));
				Assert.True(x.Exists("E:/UDATA/4d530004"));
				// A second delete of the missing folder reports false.
				Assert.False(ftp.DeleteGame(Halo(), false));
				// With true, that ID's UDATA and TDATA folders are also removed, while Halo's
				// TDATA is left as it was.
				ftp.DeleteGame(new ArrayList(new string[] { "Zelda", "default.xbe", "F:/Zelda/", "0000abcd" }), true);
				Assert.False(x.Exists("F:/Zelda"));
				Assert.False(x.Exists("E:/UDATA/0000abcd"));
				Assert.False(x.Exists("E:/TDATA/0000abcd"));
				Assert.True(x.Exists("E:/TDATA/4d530004"));
			}
		}

		[Fact]
		public void ShutdownRebootAndRefreshReachTheXbox()
		{
			using (new WorkDir())
			using (Xbox x = new Xbox("avalaunch"))
			{
				FtpToXbox ftp = x.Ftp(x.Config("xbox"), new Shown(), new ArrayList());
				ftp.ActionNotOnGame(FtpToXbox.Action.shutdown);
				ftp.ActionNotOnGame(FtpToXbox.Action.reboot);
				ftp.ActionNotOnGame(FtpToXbox.Action.refresh);
				// Each action reaches the server as its own command.
				Assert.True(x.Said("SHUTDOWN") && x.Said("REBOOT") && x.Said("REFRESH"));
			}
		}

		/// <summary>
		/// Under Avalaunch the executable is launched; under XBMC a .xbe is run with RUNXBE and a
		/// .py with RUNSCRIPT. The command depends on the detected dashboard, so CheckDashboard is
		/// called before the action.
		/// </summary>
		[Theory]
		[InlineData("avalaunch", "E:/XBMC/default.xbe", "LAUNCH E:/XBMC/default.xbe")]
		[InlineData("xbmc", "E:/XBMC/default.xbe", "RUNXBE E:/XBMC/default.xbe")]
		[InlineData("xbmc", "E:/XBMC/default.py", "RUNSCRIPT E:/XBMC/default.py")]
		public void XbmcIsStartedTheWayTheDashboardTakes(string dashboard, string xbmc, string said)
		{
			using (new WorkDir())
			using (Xbox x = new Xbox(dashboard))
			{
				Games(x);
				x.File("E:/XBMC/default.py", new byte[1]);
				Welsano.Config config = x.Config("xbox");
				config.xboxs[0].xbmc = xbmc;
				FtpToXbox ftp = x.Ftp(config, new Shown(), new ArrayList());
				ftp.CheckDashboard();
				ftp.ActionNotOnGame(FtpToXbox.Action.xbmc);
				Assert.True(x.Said(said));
			}
		}

		[Fact]
		public void SavesAreListedAndBackedUpAndTheirListKept()
		{
			using (WorkDir work = new WorkDir())
			using (Xbox x = new Xbox("avalaunch"))
			{
				Games(x);
				FtpToXbox ftp = x.Ftp(x.Config("xbox"), new Shown(), new ArrayList());
				ftp.GetListSaveGame();
				Assert.Equal(2, ftp.MySaveInfo.Length);
				// The test does not rely on scan order and picks each save by its ID.
				SaveInfo halo = ftp.MySaveInfo[0].Id == "4d530004" ? ftp.MySaveInfo[0] : ftp.MySaveInfo[1];
				SaveInfo zelda = ftp.MySaveInfo[0].Id == "4d530004" ? ftp.MySaveInfo[1] : ftp.MySaveInfo[0];
				Assert.Equal("Halo", halo.Name);
				Assert.Equal(new object[] { "0001", "Profile One" }, halo.Profil.ToArray());
				// Without TitleMeta.xbx, the name falls back to the ID plus a note.
				Assert.Equal("0000abcd No TitleMeta.xbx", zelda.Name);

				ftp.BackupAllSaveGame(ftp.MySaveInfo);
				// saves resolves inside the WorkDir, so backups land relative to the working
				// folder.
				Assert.Equal(Path.Combine(work.Path, "saves"), Path.GetFullPath("saves"));
				Assert.True(File.Exists("saves/4d530004.zip") && File.Exists("saves/0000abcd.zip"));

				SaveXml save = new SaveXml();
				save.SaveAll(ftp.MySaveInfo);
				save.SaveOpen();
				SaveInfo[] kept = save.GetAllXboxGame();
				save.SaveClose();
				Assert.Equal(2, kept.Length);
				Assert.Equal(new object[] { "0001", "Profile One" }, kept[0].Id == "4d530004" ? kept[0].Profil.ToArray() : kept[1].Profil.ToArray());
				// RemoveOne persists the shorter list, as the reopened file shows.
				save.RemoveOne(kept, "0000abcd");
				save.SaveOpen();
				kept = save.GetAllXboxGame();
				save.SaveClose();
				Assert.Single(kept);
				Assert.Equal("Halo", kept[0].Name);
			}
		}

		[Fact]
		public void InThreadModeTheLastEventOfASavesScanOrBackupSeesReady()
		{
			using (new WorkDir())
			using (Xbox x = new Xbox("avalaunch"))
			{
				Games(x);
				FtpToXbox ftp = x.Ftp(x.Config("xbox"), new Shown(), new ArrayList());
				ArrayList seen = new ArrayList();
				// Records the action and whether MySaveInfo is set at each event.
				ftp.EventUpdated += delegate { seen.Add(ftp.action.ToString() + " " + (ftp.MySaveInfo != null)); };
				ftp.In_Thread = true;
				ftp.GetListSaveGame();
				// The final event is ready, and by then the scan result is already assigned.
				Assert.Equal("ready True", seen[seen.Count - 1]);
				Assert.Equal(2, ftp.MySaveInfo.Length);
				seen.Clear();
				ftp.BackupAllSaveGame(ftp.MySaveInfo);
				Assert.Contains("getbackup True", (string[]) seen.ToArray(typeof (string)));
				Assert.Equal("ready True", seen[seen.Count - 1]);
			}
		}

		[Fact]
		public void TheLogGetsTheCommandsAndRepliesOfAScan()
		{
			using (new WorkDir())
			using (Xbox x = new Xbox("avalaunch"))
			{
				Games(x);
				FtpToXbox ftp = x.Ftp(x.Config("xbox"), new Shown(), new ArrayList());
				ArrayList log = new ArrayList();
				ftp.loggerViews += delegate(string msg) { log.Add(msg); };
				ftp.GetTitles(false);
				Assert.Single(log);
				// One log entry holds both the command and the multi-line reply with its 200-
				// prefixed lines.
				Assert.Contains("SITE TITLES F:/", (string) log[0]);
				Assert.Contains("200-F:/Halo/default.xbe", (string) log[0]);
			}
		}

		[Fact]
		public void ASaveIsBackedUpDeletedAndPushedBack()
		{
			using (new WorkDir())
			using (Xbox x = new Xbox("avalaunch"))
			{
				Games(x);
				FtpToXbox ftp = x.Ftp(x.Config("xbox"), new Shown(), new ArrayList());
				ftp.BackupOneSaveGame("4d530004");
				Assert.True(File.Exists("saves/4d530004.zip"));

				// Deleting one profile keeps the title's TitleMeta.xbx.
				Assert.True(ftp.DeleteSaveGame("4d530004", "0001", true));
				Assert.False(x.Exists("E:/UDATA/4d530004/0001"));
				Assert.True(x.Exists("E:/UDATA/4d530004/TitleMeta.xbx"));
				// A null profile removes the whole title: both UDATA and TDATA go.
				Assert.True(ftp.DeleteSaveGame("4d530004", null, false));
				Assert.False(x.Exists("E:/UDATA/4d530004"));
				Assert.False(x.Exists("E:/TDATA/4d530004"));
				Assert.False(ftp.DeleteSaveGame("4d530004", null, false));

				// Pushing restores from saves/4d530004.zip, including the nested folders and
				// TitleMeta.xbx, and removes the unpacked folder afterwards.
				ftp.PushOneSaveGame("4d530004");
				Assert.Equal(Save, File.ReadAllBytes(Path.Combine(x.Root, "E:/UDATA/4d530004/0001/save.dat")));
				Assert.Equal(Save, File.ReadAllBytes(Path.Combine(x.Root, "E:/UDATA/4d530004/0001/maps/deep.dat")));
				Assert.True(x.Exists("E:/UDATA/4d530004/TitleMeta.xbx"));
				Assert.False(Directory.Exists("saves/4d530004"));
			}
		}

		[Fact]
		public void ImagesOfABatchAreUploadedToTheXboxInBoostMode()
		{
			using (WorkDir work = new WorkDir())
			using (Xbox x = new Xbox("avalaunch"))
			{
				string iso = XisoTests.Image(work);
				XisoExtractClass upload = new XisoExtractClass();
				upload.DoBackgroundWork(iso, "F:/", "Test Game", "127.0.0.1", x.Port, "xbox", "xbox", "F:/");
				Assert.True(upload.actionftp);
				// The server prints one BOOST line per upload with its file count.
				Assert.True(x.Said("BOOST 3 files"));
				Assert.Equal(XisoTests.Xbe, File.ReadAllBytes(Path.Combine(x.Root, "F:/Test Game/default.xbe")));
				Assert.Equal(XisoTests.Intro, File.ReadAllBytes(Path.Combine(x.Root, "F:/Test Game/media/intro.bik")));
				Assert.Equal(XisoTests.Readme, File.ReadAllBytes(Path.Combine(x.Root, "F:/Test Game/readme.txt")));

				// the next image of a batch, through the same upload
				upload.DoBackgroundWork(iso, "G:/Games/", "Second", "127.0.0.1", x.Port, "xbox", "xbox", "G:/Games/");
				// The second print may arrive later, so the loop waits at most 50 × 100 ms = 5 s
				// for it.
				for (int i = 0; i < 50 && x.Printed.Count < 2; i++) System.Threading.Thread.Sleep(100);
				Assert.Equal(new object[] { "BOOST 3 files", "BOOST 3 files" }, x.Printed.ToArray());
				Assert.Equal(XisoTests.Intro, File.ReadAllBytes(Path.Combine(x.Root, "G:/Games/Second/media/intro.bik")));
				// Batchsendsizefile counts the bytes of both uploads together: twice the three
				// files' sizes.
				Assert.Equal(2 * (XisoTests.Intro.Length + XisoTests.Readme.Length + XisoTests.Xbe.Length), upload.Batchsendsizefile);
			}
		}

		[Fact]
		public void AWrongPasswordIsToldAndDoesNotHang()
		{
			using (new WorkDir())
			using (Xbox x = new Xbox("avalaunch"))
			{
				FtpToXbox ftp = x.Ftp(x.Config("wrong"), new Shown(), new ArrayList());
				DateTime start = DateTime.Now;
				Exception e = Assert.Throws<Exception>(delegate { ftp.CheckDashboard(); });
				Assert.StartsWith("Can't connect to Xbox:\n", e.Message);
				// The server's 530 reply is kept in the message.
				Assert.Contains("530", e.Message);
				// After a failed login, LaunchGame returns false rather than throwing.
				Assert.False(ftp.LaunchGame(Halo()));
				// Both calls together stay under 10 s.
				Assert.True((DateTime.Now - start).TotalSeconds < 10);

				// a scan in the window's thread is told why it stopped
				ftp.In_Thread = true;
				e = Assert.Throws<Exception>(delegate { ftp.GetTitles(false); });
				Assert.StartsWith("Can't connect to Xbox:\n", e.Message);
			}
		}

		[Fact]
		public void AConnectionThatCannotBeMadeIsTold()
		{
			using (new WorkDir())
			{
				Build.Config();
				Welsano.Config config = new Welsano.Config();
				config.SetDefaultToActive();
				FtpToXbox ftp = new FtpToXbox(ref config, new Shown());
				// No Xbox fixture runs here, and the failure carries the same prefix.
				Exception e = Assert.Throws<Exception>(delegate { ftp.GetTitles(false); });
				Assert.StartsWith("Can't connect to Xbox:\n", e.Message);
			}
		}

		[Fact]
		public void ASaveZipWithAFileAtItsRootIsExtracted()
		{
			using (WorkDir work = new WorkDir())
			{
				ICSharpCode.SharpZipLib.Zip.ZipOutputStream zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(File.Create("4d530004.zip"));
				foreach (string name in new string[] { "TitleMeta.xbx", "4d530004/0001/save.dat" })
				{
					zip.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(name));
					zip.Write(Save, 0, Save.Length);
				}
				zip.Close();
				// The asserts show entries land relative to the working folder: the root-level
				// TitleMeta.xbx at the top, and the nested save under 4d530004/0001.
				Zip.Extract("4d530004.zip", "4d530004", true);
				Assert.Equal(Save, File.ReadAllBytes("4d530004/0001/save.dat"));
				Assert.Equal(Save, File.ReadAllBytes("TitleMeta.xbx"));
			}
		}

		[Fact]
		public void TheLogIsClosedWithWhatWasLeftInItsWriter()
		{
			FtpLogger logger = new FtpLogger();
			logger.Init();
			logger.logWriter.Write("220 Xbox ready");
			// The test passes when Close completes with unflushed text still in logWriter.
			logger.Close();
		}
	}
}
