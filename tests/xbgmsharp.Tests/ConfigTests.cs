/*
 * Exercises Config against config.xml files that Build.Config writes into a fresh WorkDir: picking
 * the active entry, the file created when none exists, a save and reload round trip, and merging
 * free space from a root listing.
 */
using System;
using System.IO;
using Welsano;
using Xunit;

namespace Welsano.Tests
{
	public class ConfigTests
	{
		[Fact]
		public void ReadsTheConnectionsAndTheDefaultOneIsActive()
		{
			using (new WorkDir())
			{
				// Each string is name;ip;port;user;password;directories;default, as the asserts
				// below confirm; only Lan is the default.
				Build.Config("Home;10.0.0.3;21;xbox;xbox;F:/,G:/Games/;false", "Lan;127.0.0.1;2121;user;secret;E:/Games/;true");
				Config config = new Config();
				config.SetDefaultToActive();
				Assert.Equal(2, config.xboxs.Length);
				Assert.Equal(1, config.GetIndexActive());
				Assert.Equal("Lan", config.GetNameActive());
				Assert.Equal(0, config.GetIndexByName("Home"));
				Assert.Equal(-1, config.GetIndexByName("Elsewhere"));
				Assert.Equal(new string[] { "127.0.0.1", "user", "secret" }, new string[] { config.xboxs[1].ip, config.xboxs[1].username, config.xboxs[1].password });
				Assert.Equal(2121, config.xboxs[1].port);
				Assert.Equal(new string[] { "F:/", "G:/Games/" }, config.xboxs[0].dir.Split(','));
				Assert.Equal(new string[] { "E:/Games/" }, config.GetDirectoryActive());
				// The 1, 2 and 3 MB figures are the free space Build.Config gives every entry.
				Assert.Equal(new string[] { "1 MB", "2 MB", "3 MB" }, config.GetFreeSpaceActive());
			}
		}

		[Fact]
		public void WithoutConfigXmlTheDefaultXboxIsWrittenAndRead()
		{
			using (new WorkDir())
			{
				Config config = new Config();
				config.SetDefaultToActive();
				Assert.True(File.Exists("config.xml"));
				Assert.Equal("My Xbox", config.GetNameActive());
				Assert.Equal("10.0.0.3", config.xboxs[0].ip);
				Assert.Equal(new string[] { "F:/", "G:/Games/" }, config.GetDirectoryActive());
				Assert.False(config.cachetitles);
			}
		}

		[Fact]
		public void SavedConnectionsAndOptionsReadBackTheSame()
		{
			using (new WorkDir())
			{
				Build.Config("Home;10.0.0.3;21;xbox;xbox;F:/;true");
				Config config = new Config();
				// Config.Xbox is a struct, so both slots are copies, and changing them leaves
				// config.xboxs[0] untouched.
				Config.Xbox[] xboxs = new Config.Xbox[2];
				xboxs[0] = config.xboxs[0];
				xboxs[0].defaut = false;
				xboxs[1] = config.xboxs[0];
				// The ampersand checks that the Name attribute is escaped on save and restored on
				// read.
				xboxs[1].name = "Lan & Co";
				xboxs[1].ip = "127.0.0.1";
				xboxs[1].port = 2121;
				xboxs[1].Gdrive = true;
				xboxs[1].defaut = true;
				config.xboxs = xboxs;
				config.cachetitles = true;
				config.Save();

				Config read = new Config();
				read.SetDefaultToActive();
				Assert.Equal(2, read.xboxs.Length);
				Assert.Equal("Lan & Co", read.GetNameActive());
				Assert.Equal(2121, read.xboxs[1].port);
				Assert.True(read.xboxs[1].Gdrive);
				Assert.False(read.xboxs[0].Gdrive);
				Assert.True(read.cachetitles);
				Assert.Equal(new string[] { "1 MB", "2 MB", "3 MB" }, read.xboxs[0].freespace);
			}
		}

		[Fact]
		public void FreeSpaceOfTheDrivesFromTheXboxListingIsSaved()
		{
			using (new WorkDir())
			{
				Build.Config("Home;10.0.0.3;21;xbox;xbox;F:/;true");
				Config config = new Config();
				config.SetDefaultToActive();
				// The 23 blanks plus the single spaces put the drive at token 24 and the megabytes
				// at token 26, the positions SaveFreeSpaceActive reads.
				string blanks = new string(' ', 23);
				config.SaveFreeSpaceActive(new string[] {
					"drwxrwxrwx" + blanks + "1 C:  497 0 Jan 01 00:00 C:",
					"drwxrwxrwx" + blanks + "1 F:  8191 0 Jan 01 00:00 F:",
					"drwxrwxrwx" + blanks + "1 Z:  750 0 Jan 01 00:00 Z:" });
				// C and F are replaced, E keeps its 2 MB, and Z, not a known drive, is ignored.
				Assert.Equal(new string[] { "497 MB", "2 MB", "8191 MB" }, config.GetFreeSpaceActive());
				// A new Config rereads config.xml, proving the figures were saved and not only
				// held in memory.
				Config read = new Config();
				read.SetDefaultToActive();
				Assert.Equal(new string[] { "497 MB", "2 MB", "8191 MB" }, read.GetFreeSpaceActive());
			}
		}
	}
}
