/*
 * Drives the export and folder-upload code directly. ExportTo writes an HTML table of the chosen
 * columns from a ListStore, and UploadDirGladeDialog.Upload copies a local folder tree to the Xbox
 * fixture over FTP.
 */
using System;
using System.Collections;
using System.IO;
using Gtk;
using Welsano.Gui;
using Xunit;

namespace Welsano.Tests
{
	/* The work behind MyGui's export and upload-dir dialogs, without a user */
	public class DialogTests
	{
		[Fact]
		public void TitleListIsExportedWithTheChosenColumnsOnly()
		{
			using (new WorkDir())
			{
				// Eleven columns in export order: title, size, folder, files, folders, region, ID,
				// space, slack, XBE, dir.
				ListStore store = new ListStore(typeof (string), typeof (long), typeof (string), typeof (long), typeof (long), typeof (string),
					typeof (string), typeof (string), typeof (string), typeof (string), typeof (string));
				store.AppendValues("Halo & Co", 2L, "Halo", 10L, 2L, "NTSC", "4d530004", "3", "1", "default.xbe", "F:/Halo/");
				store.AppendValues("Zelda", 1L, "Zelda", 3L, 0L, "PAL", "0000abcd", "1", "0", "default.xbe", "F:/Zelda/");
				TreeIter iter;
				store.GetIterFirst(out iter);
				// Columns 0, 3, 5 and 6 are on, hence the header Title, Files, Region, ID; the dir
				// column is off, so no path appears.
				bool[] columns = { true, false, false, true, false, true, true, false, false, false, false };
				Shown shown = new Shown();

				new ExportTo(shown, store, iter, columns).HTML("games.html");
				string html = File.ReadAllText("games.html");
				Assert.Contains("<tr><th>Title</th><th>Files</th><th>Region</th><th>ID</th></tr>", html);
				// The ampersand in the title must come out as &amp;.
				Assert.Contains("<tr><td>Halo &amp; Co</td><td>10</td><td>NTSC</td><td>4d530004</td></tr>", html);
				Assert.Contains("<tr><td>Zelda</td><td>3</td><td>PAL</td><td>0000abcd</td></tr>", html);
				Assert.DoesNotContain("F:/Halo/", html);
				Assert.Equal("Game list exported to games.html", shown.Infos[0]);

				// The folder named missing does not exist, so writing fails and the error goes to
				// Shown instead of being thrown.
				new ExportTo(shown, store, iter, columns).HTML("missing/games.html");
				Assert.StartsWith("Error", (string) shown.Infos[1]);
			}
		}

		[Fact]
		public void AFolderWithItsSubfoldersIsUploadedToTheXbox()
		{
			using (WorkDir work = new WorkDir())
			using (Xbox x = new Xbox("avalaunch"))
			{
				byte[] xbe = Build.Xbe(0x0facfac0, "Dash", 7);
				byte[] skin = Build.Data("blue.xml", 90000);
				work.File("Apps/Dash/default.xbe", xbe);
				work.File("Apps/Dash/skins/blue.xml", skin);
				// An empty file must still be created on the Xbox.
				work.File("Apps/readme.txt", new byte[0]);
				ArrayList sent = new ArrayList();
				UploadDirGladeDialog.Upload(x.Config("xbox"), 0, Path.Combine(work.Path, "Apps"), "E:/", delegate(string line) { sent.Add(line); });
				Assert.Equal(xbe, File.ReadAllBytes(Path.Combine(x.Root, "E:/Apps/Dash/default.xbe")));
				Assert.Equal(skin, File.ReadAllBytes(Path.Combine(x.Root, "E:/Apps/Dash/skins/blue.xml")));
				Assert.True(x.Exists("E:/Apps/readme.txt"));
				Assert.Contains("File E:/Apps/Dash/skins/blue.xml", (string[]) sent.ToArray(typeof (string)));

				// A failure on the Xbox side reaches the caller as FTPException.
				Assert.Throws<EnterpriseDT.Net.Ftp.FTPException>(delegate {
					UploadDirGladeDialog.Upload(x.Config("xbox"), 0, Path.Combine(work.Path, "Apps"), "Q:/", delegate(string line) { sent.Add(line); });
				});
			}
		}
	}
}
