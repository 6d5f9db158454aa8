/*
 * Test helpers for driving the program from outside. WorkDir gives each test its own current
 * folder, and the file builders below write into that folder. Build writes config.xml, XBE bytes,
 * patterned data and xISO images from plain arguments. Xbox starts a Python server process on a
 * free port and hands back a Config and an FtpToXbox that point at it. Shown collects the Info
 * messages that FtpToXbox reports.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Text;
using Welsano;
using Welsano.Core;

// The program works relative to its working folder: one test at a time
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Welsano.Tests
{
	/* A scratch working folder, made current for the test */
	public class WorkDir : IDisposable
	{
		/// <summary>
		/// Absolute path of a new folder under the system temp folder; the GUID in "N" form keeps
		/// parallel or leftover runs apart.
		/// </summary>
		public string Path;
		private string previous;

		public WorkDir()
		{
			// Saved before the switch so that Dispose can restore the process-wide current folder.
			previous = Directory.GetCurrentDirectory();
			Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "xbgm-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path);
			Directory.SetCurrentDirectory(Path);
		}

		/// <summary>
		/// name may hold subfolders, such as "a/b.bin"; their parents are created first, and the
		/// full path is returned for use as an absolute file name.
		/// </summary>
		public string File(string name, byte[] data)
		{
			string file = System.IO.Path.Combine(Path, name);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
			System.IO.File.WriteAllBytes(file, data);
			return file;
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(previous);
			// A folder that cannot be removed is left in temp rather than failing the test.
			try { Directory.Delete(Path, true); } catch (IOException) {}
		}
	}

	/* The messages FtpToXbox would show in the window */
	public class Shown : Messages
	{
		/// <summary>
		/// Messages in the order Info received them.
		/// </summary>
		public ArrayList Infos = new ArrayList();
		public void Info(string msg) { Infos.Add(msg); }
	}

	public static class Build
	{
		/* config.xml with the connections given as "name,ip,port,user,pass,dirs,default" */
		public static void Config(params string[] xboxs)
		{
			StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?>\n<Xbgmsharp>\n<Connection>\n");
			for (int i = 0; i < xboxs.Length; i++)
			{
				// Fields are split on ';', not ',': x[0] name, x[1] ip, x[2] port, x[3] user, x[4]
				// pass, x[5] dirs, x[6] default. The ID is "00" plus the 1-based index, so the
				// second entry gets "002".
				string[] x = xboxs[i].Split(';');
				xml.AppendFormat("<Xbox ID=\"00{0}\" Default=\"{7}\" Name=\"{1}\"><IP>{2}</IP><Port>{3}</Port><User>{4}</User><Pass>{5}</Pass>" +
					"<Directory>{6}</Directory><Xbmc>E:/XBMC/default.xbe</Xbmc><Gdrive>false</Gdrive>" +
					"<Freespace Drive=\"C\">1 MB</Freespace><Freespace Drive=\"E\">2 MB</Freespace><Freespace Drive=\"F\">3 MB</Freespace></Xbox>\n",
					i + 1, x[0], x[1], x[2], x[3], x[4], x[5], x[6]);
			}
			xml.Append("</Connection>\n<Global><CacheTitle>false</CacheTitle><FtpVerbose>true</FtpVerbose><CacheSaveManager>true</CacheSaveManager></Global>\n</Xbgmsharp>\n");
			// Written relative to the current folder, so callers run inside a WorkDir.
			System.IO.File.WriteAllText("config.xml", xml.ToString());
		}

		/* An XBE whose certificate holds the title id, name and region */
		public static byte[] Xbe(uint id, string name, int region)
		{
			byte[] xbe = new byte[0x300];
			Encoding.ASCII.GetBytes("XBEH").CopyTo(xbe, 0);
			// 0x10000 goes at 0x104 and 0x10180 at 0x118; subtracting the first from the second
			// gives file offset 0x180, where the id, name and region are written.
			BitConverter.GetBytes(0x10000).CopyTo(xbe, 0x104);
			BitConverter.GetBytes(0x10000 + 0x180).CopyTo(xbe, 0x118);
			BitConverter.GetBytes(id).CopyTo(xbe, 0x180 + 8);
			// The name is UTF-16, two bytes per character, so "Test Game" takes 18 bytes from
			// 0x18C.
			Encoding.Unicode.GetBytes(name).CopyTo(xbe, 0x180 + 12);
			BitConverter.GetBytes(region).CopyTo(xbe, 0x180 + 0xA0);
			return xbe;
		}

		/* Bytes that tell a file apart by its name */
		public static byte[] Data(string name, int size)
		{
			byte[] data = new byte[size];
			// Each byte is a name character plus i/7, truncated to a byte: for "readme.txt", byte
			// 7 is 't' (116) + 1 = 117.
			for (int i = 0; i < size; i++) data[i] = (byte) (name[i % name.Length] + i / 7);
			return data;
		}

		/* An xISO image: each item is "dir/" for a folder or a path with its bytes, listed in order */
		public static void Xiso(string file, params object[] items)
		{
			ArrayList sectors = new ArrayList();
			// 0x10000/2048*2048 + 2048 = 67584 bytes, or 33 sectors, so the root table starts at
			// sector 33.
			sectors.Add(new byte[0x10000 / 2048 * 2048 + 2048]);   // header sectors
			// The sectors list is filled in image order, and Table reports sector numbers counted
			// from it.
			byte[] root = Table("", items, sectors);
			MemoryStream image = new MemoryStream();
			foreach (byte[] s in sectors) image.Write(s, 0, s.Length);
			byte[] all = image.ToArray();
			byte[] magic = Encoding.ASCII.GetBytes("MICROSOFT*XBOX*MEDIA");
			magic.CopyTo(all, 0x10000);
			// The root table's sector and byte size go 20 and 24 bytes into the header sector at
			// 0x10000.
			BitConverter.GetBytes(BitConverter.ToInt32(root, 0)).CopyTo(all, 0x10000 + 20);
			BitConverter.GetBytes(BitConverter.ToInt32(root, 4)).CopyTo(all, 0x10000 + 24);
			// The second magic starts 2028 bytes in; at 20 bytes long, it ends exactly at the
			// 2048-byte end of the header sector.
			magic.CopyTo(all, 0x10000 + 20 + 4 + 4 + 8 + 1992);
			System.IO.File.WriteAllBytes(file, all);
		}

		/* Writes the directory table of the items under prefix; returns its sector and size */
		private static byte[] Table(string prefix, object[] items, ArrayList sectors)
		{
			ArrayList names = new ArrayList();
			for (int i = 0; i < items.Length; i++)
			{
				string path = items[i] as string;
				if (path == null || !path.StartsWith(prefix)) continue;
				string rest = path.Substring(prefix.Length);
				int slash = rest.IndexOf('/');
				// An item belongs directly under prefix if the rest has no '/' or only a trailing
				// one. Under "" this keeps "default.xbe", "media/" and "readme.txt", but skips
				// "media/intro.bik" and the byte arrays.
				if (rest.Length != 0 && (slash == -1 || slash == rest.Length - 1)) names.Add(i);
			}
			MemoryStream table = new MemoryStream();
			int tablesector = SectorCount(sectors);
			int slot = sectors.Count;
			// The table's sector is taken before any child is added, so a table comes before the
			// data and subtables it lists.
			sectors.Add(null);   // reserved for the table
			for (int n = 0; n < names.Count; n++)
			{
				int i = (int) names[n];
				string path = (string) items[i];
				bool dir = path.EndsWith("/");
				byte[] entry;
				int sector, size;
				if (dir)
				{
					byte[] sub = Table(path, items, sectors);
					sector = BitConverter.ToInt32(sub, 0);
					size = BitConverter.ToInt32(sub, 4);
				}
				else
				{
					byte[] data = (byte[]) items[i + 1];
					sector = SectorCount(sectors);
					size = data.Length;
					// Data is padded to whole sectors: 1500000 bytes take 733 sectors, and 768
					// bytes take one.
					byte[] padded = new byte[(data.Length + 2047) / 2048 * 2048];
					data.CopyTo(padded, 0);
					sectors.Add(padded);
				}
				string fname = path.TrimEnd('/').Substring(prefix.Length);
				// Entries are 14 bytes plus the name, rounded up to 4: "default.xbe" (11 chars)
				// gives 28.
				int length = (14 + fname.Length + 3) / 4 * 4;
				// The right link is the next entry's offset in 4-byte units (7 after a 28-byte
				// first entry); the last entry gets 0.
				int next = (n + 1 < names.Count) ? (int) (table.Length + length) / 4 : 0;
				entry = new byte[length];
				BitConverter.GetBytes((ushort) 0).CopyTo(entry, 0);
				BitConverter.GetBytes((ushort) next).CopyTo(entry, 2);
				BitConverter.GetBytes(sector).CopyTo(entry, 4);
				BitConverter.GetBytes(size).CopyTo(entry, 8);
				// 0x10 marks a folder entry, 0x20 a file.
				entry[12] = (byte) (dir ? 0x10 : 0x20);
				entry[13] = (byte) fname.Length;
				Encoding.ASCII.GetBytes(fname).CopyTo(entry, 14);
				table.Write(entry, 0, entry.Length);
			}
			byte[] t = new byte[(table.Length + 2047) / 2048 * 2048];
			table.ToArray().CopyTo(t, 0);
			sectors[slot] = t;
			byte[] result = new byte[8];
			BitConverter.GetBytes(tablesector).CopyTo(result, 0);
			// The returned size is the table's unpadded length, not its sector-rounded length.
			BitConverter.GetBytes((int) table.Length).CopyTo(result, 4);
			return result;
		}

		private static int SectorCount(ArrayList sectors)
		{
			int count = 0;
			// A reserved null slot counts as one sector.
			foreach (byte[] s in sectors) count += (s == null) ? 1 : s.Length / 2048;
			return count;
		}
	}

	/* The stand-in Xbox (stubs/xbox) on a free port, with its root folder */
	public class Xbox : IDisposable
	{
		public string Root;
		public int Port;
		public ArrayList Printed = ArrayList.Synchronized(new ArrayList());
		private Process server;

		public Xbox(string dashboard)
		{
			Root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "xbox-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Root);
			string script = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/xbox/xbox.py"));
			// The server is started with port 0, and its first output line reports the port it
			// chose.
			ProcessStartInfo start = new ProcessStartInfo("/usr/bin/python3", "\"" + script + "\" --root \"" + Root + "\" --port 0 --dashboard " + dashboard);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			server = Process.Start(start);
			string first = server.StandardOutput.ReadLine();
			// The port is the text after the last ':' of that first line.
			Port = Convert.ToInt32(first.Substring(first.LastIndexOf(':') + 1));
			// A background thread keeps reading output lines into Printed, which is synchronized
			// because Said reads it from the test thread.
			System.Threading.Thread reader = new System.Threading.Thread(delegate() {
				string line;
				while ((line = server.StandardOutput.ReadLine()) != null) Printed.Add(line);
			});
			reader.IsBackground = true;
			reader.Start();
		}

		public string File(string xboxpath, byte[] data)
		{
			string file = System.IO.Path.Combine(Root, xboxpath);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
			System.IO.File.WriteAllBytes(file, data);
			return file;
		}

		public bool Exists(string xboxpath)
		{
			string path = System.IO.Path.Combine(Root, xboxpath);
			return System.IO.File.Exists(path) || Directory.Exists(path);
		}

		/* Waits a little for a line the Xbox prints */
		public bool Said(string line)
		{
			// Polls up to 50 times at 100 ms intervals, about 5 seconds in all.
			for (int i = 0; i < 50 && !Printed.Contains(line); i++) System.Threading.Thread.Sleep(100);
			return Printed.Contains(line);
		}

		/* config.xml in the working folder, pointing at this Xbox */
		public Config Config(string password)
		{
			Build.Config("Stand-in;127.0.0.1;" + Port + ";xbox;" + password + ";F:/,G:/Games/;true");
			Config config = new Config();
			config.SetDefaultToActive();
			return config;
		}

		/* FtpToXbox as the window joins it */
		public FtpToXbox Ftp(Config config, Shown shown, ArrayList views)
		{
			FtpToXbox ftp = new FtpToXbox(ref config, shown);
			// Each root-space array FtpToXbox sends is added to views, so tests can count and
			// inspect them.
			ftp.notifyViews += delegate(string[] rootspace) { views.Add(rootspace); };
			ftp.loggerViews += delegate(string msg) {};
			ftp.StatusViews += delegate(bool online) {};
			return ftp;
		}

		public void Dispose()
		{
			// The process is killed and given up to 5 seconds to exit; InvalidOperationException
			// is ignored.
			try { server.Kill(); server.WaitForExit(5000); } catch (InvalidOperationException) {}
			try { Directory.Delete(Root, true); } catch (IOException) {}
		}
	}
}
