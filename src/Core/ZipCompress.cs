using System;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Welsano.Core
{
	/// <summary>
	/// ZIP SaveManager
	/// </summary>
	 
	class ZipCompress
	{
		
		ZipOutputStream s;
    Crc32 crc;
    
		public ZipCompress()
		{
		}
		
/// <summary>
/// Writes the files directly in dirname, then, through Adddir, the files of every subdirectory,
/// into a new zip at zipname. Each file is read whole into one byte array.
/// </summary>
public void Compress(string dirname, string zipname)
{
	    string[] files = Directory.GetFiles(dirname);
	    string[] dirs = Directory.GetDirectories(dirname);

			crc = new Crc32();
			s = new ZipOutputStream(File.Create(zipname));

			s.SetLevel(6); // 0 - store only to 9 - means best compression


			// Subdirectory files go into the archive before the top-level ones.
			Adddir(dirs);
			foreach (string file in files) {
	
			    //we are gonna add a file to the archive, this file must be in bytes
			    FileStream fs = File.OpenRead(file);
			    byte[] buffer = new byte[fs.Length];
			    
			    fs.Read(buffer, 0, buffer.Length);
			    //Now we must create an entry (a compressed file) with a name 

			    ZipEntry entry = new ZipEntry(file);
			    entry.DateTime = DateTime.Now;

			    entry.Size = fs.Length;
			    fs.Close();

			    //and calculate its crc-32
			    crc.Reset();
			    crc.Update(buffer);
			    // Size and CRC are set before PutNextEntry so the entry header carries them.
			    entry.Crc = crc.Value;
			    s.PutNextEntry(entry);
			    s.Write(buffer, 0, buffer.Length);
			}
			
			s.Finish();
			s.Close();
}
	
public void Adddir(string[] dirnames) {
			    foreach(string dirname in dirnames) {
					string[] files = Directory.GetFiles(dirname);
					foreach (string file in files) {
		
					    //we are gonna add a file to the archive, this file must be in bytes
					    FileStream fs = File.OpenRead(file);
					    byte[] buffer = new byte[fs.Length];
					    
					    fs.Read(buffer, 0, buffer.Length);
					    //Now we must create an entry (a compressed file) with a name 
					
					    ZipEntry entry = new ZipEntry(file);
					    entry.DateTime = DateTime.Now;
					
					    entry.Size = fs.Length;
					    fs.Close();
					
					    //and calculate its crc-32
					    crc.Reset();
					    crc.Update(buffer);
					    entry.Crc = crc.Value;
					    s.PutNextEntry(entry);
					    s.Write(buffer, 0, buffer.Length);
					}
					// Recursion picks up nested folders at any depth.
					Adddir(Directory.GetDirectories(dirname));
			    }

			}
	}
}
