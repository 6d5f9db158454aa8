/*
 * Tests the xISO classes against images written by Build.Xiso. XisoInfoClass reads an image's
 * title and totals. XisoExtractClass copies the files out to a folder, and XisoCreateClass writes
 * a new image that XisoInfoClass must accept. Files of zeros check that non-images are refused.
 */
using System;
using System.IO;
using Welsano.Xiso;
using Xunit;

namespace Welsano.Tests
{
	public class XisoTests
	{
		/// <summary>
		/// 1500000 + 3000 + 768 (the XBE) bytes are the expected file total.
		/// </summary>
		public static byte[] Intro = Build.Data("intro.bik", 1500000);
		public static byte[] Readme = Build.Data("readme.txt", 3000);
		public static byte[] Xbe = Build.Xbe(0x4d530004, "Test Game", 4);

		public static string Image(WorkDir work)
		{
			string iso = Path.Combine(work.Path, "game.iso");
			// The layout is 33 header sectors, the root table at 33, the XBE at 34, the media
			// table at 35, intro.bik at 36-768 and readme at 769. That makes 771 sectors or
			// 1579008 bytes, which is 1 after >> 20.
			Build.Xiso(iso, "default.xbe", Xbe, "media/", "media/intro.bik", Intro, "readme.txt", Readme);
			return iso;
		}

		[Fact]
		public void ReadsTitleAndContentOfAnImage()
		{
			using (WorkDir work = new WorkDir())
			{
				XisoInfoClass iso = new XisoInfoClass();
				iso.xisofilename = Image(work);
				iso.xbe = true;
				iso.getfileiniso();
				Assert.Null(iso.ErrMsg);
				Assert.Equal("Test Game", iso.GameName);
				Assert.Equal("Test Game", iso.GameFolder);
				Assert.Equal("4d530004", iso.Title_ID);
				Assert.Equal(4, iso.GameRegion);
				Assert.Equal(3, iso.Nbfiles);
				Assert.Equal(1, iso.Nbdir);
				Assert.Equal(Intro.Length + Readme.Length + Xbe.Length, iso.totfilesize);
				Assert.Equal(new FileInfo(iso.xisofilename).Length >> 20, iso.isosize);
				Assert.Equal(1, iso.isosize);
			}
		}

		[Fact]
		public void AFileThatIsNotAnImageIsRefused()
		{
			using (WorkDir work = new WorkDir())
			{
				XisoInfoClass iso = new XisoInfoClass();
				// All zeros, so the image magic is missing at 0x10000.
				iso.xisofilename = work.File("notes.iso", new byte[0x20000]);
				iso.getfileiniso();
				Assert.Equal("Error file does not appear to be a xbox iso image.", iso.ErrMsg);
				Assert.Equal(0, iso.Nbfiles);
			}
		}

		[Fact]
		public void ANewImageHasTheHeaderThatImagesAreReadBy()
		{
			using (WorkDir work = new WorkDir())
			{
				new XisoCreateClass().calculate(work.Path);
				XisoInfoClass iso = new XisoInfoClass();
				// Where '\' is not a path separator, Path.Combine keeps this as a single file name
				// inside the work folder.
				iso.xisofilename = Path.Combine(work.Path, @"J:\test-xiso.iso");
				iso.getfileiniso();
				Assert.Null(iso.ErrMsg);
			}
		}

		[Fact]
		public void ExtractsAnImageToALocalFolder()
		{
			using (WorkDir work = new WorkDir())
			{
				string iso = Image(work);
				string target = Directory.CreateDirectory(Path.Combine(work.Path, "out")).FullName;
				XisoExtractClass extract = new XisoExtractClass();
				int events = 0;
				extract.EventUpdated += delegate(object o, EventArgs e) { events++; };
				extract.hdd = true;
				// Files land under a "Test Game" folder inside target, each byte-identical to the
				// source data.
				extract.DoBackgroundWork(iso, target, "Test Game", null, 0, null, null, null);
				Directory.SetCurrentDirectory(work.Path);
				Assert.Equal(Xbe, File.ReadAllBytes(Path.Combine(target, "Test Game/default.xbe")));
				Assert.Equal(Intro, File.ReadAllBytes(Path.Combine(target, "Test Game/media/intro.bik")));
				Assert.Equal(Readme, File.ReadAllBytes(Path.Combine(target, "Test Game/readme.txt")));
				Assert.Equal(3, extract.sendfile);
				Assert.Equal(Intro.Length + Readme.Length + Xbe.Length, extract.Batchsendsizefile);
				Assert.True(events > 3);

				// a file that is no image is not taken for an empty one
				string notes = work.File("notes.iso", new byte[0x20000]);
				// The same zero-filled file must throw an IOException instead of extracting
				// nothing.
				Assert.Throws<IOException>(delegate { extract.DoBackgroundWork(notes, target, "Notes", null, 0, null, null, null); });
			}
		}
	}
}
