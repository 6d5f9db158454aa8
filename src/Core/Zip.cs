/*
 * Extracts a zip archive entry by entry. In full mode each file is written at its stored relative
 * path under the current directory, and entries that resolve outside it are skipped. Otherwise
 * every file goes flat into dir under its bare name. Directory-only entries, whose file name is
 * empty, are skipped in both modes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Welsano.Core
{
	/// <summary>
	/// ZIP decompress Class.
	/// </summary>

	public class Zip
		{
		
		public Zip()
			{
			}

public static void Extract(string args, string dir, bool full) {
  ZipInputStream s = null;
  // A missing or unreadable archive is only reported; the method returns without throwing.
  try { s = new ZipInputStream(File.OpenRead(args)); }
  catch (Exception e) { 
  Console.WriteLine("Error: Unable to open cache zip image file."); 
  Console.WriteLine(e.Message); 
  return; }
  Console.WriteLine("Zip:" + args);
  // Created in both modes, although full mode writes relative to the current directory instead.
  Directory.CreateDirectory(dir);
  ZipEntry theEntry;
  while ((theEntry = s.GetNextEntry()) != null)
  {
      Console.WriteLine(theEntry.Name);
      string directoryName = null;
      string fileName = null;
      try { 
      directoryName = Path.GetDirectoryName(theEntry.Name); 
      fileName = Path.GetFileName(theEntry.Name); 
		  // Also cuts at a backslash, so entries stored with Windows separators flatten to their
		  // last name part on any platform.
		  fileName = fileName.Substring(fileName.LastIndexOf("\\")+1);
		  Console.WriteLine(dir+Path.DirectorySeparatorChar+fileName);
      }
      catch (Exception e) { 
      Console.WriteLine("Error: Unable to open zip file. Zip File is corrupt " + e.Message); 
      return; }
      if(fileName != String.Empty && full != false) {
      if (!IsUnderCurrentDirectory(Path.Combine(directoryName, fileName))) {
      Console.WriteLine("Error: Skipping zip entry outside of the working directory: " + theEntry.Name);
      continue; }
      if (directoryName.Length != 0) Directory.CreateDirectory(directoryName); 
      CreateFile(Path.Combine(directoryName, fileName), s); }
      else if(fileName != String.Empty) {      
      CreateFile(dir + Path.DirectorySeparatorChar + fileName, s); } 
  		directoryName = null;
		  fileName = null;
  }
  s.Close();
  s = null;
}

private static bool IsUnderCurrentDirectory(string path) {
  string baseDir = Path.GetFullPath(Directory.GetCurrentDirectory());
  // The trailing separator stops a sibling such as /home/ab from matching the base /home/a.
  if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())) { baseDir += Path.DirectorySeparatorChar; }
  return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.Ordinal);
}

private static void CreateFile(String filename, ZipInputStream input) {
  // File.Create overwrites an existing file; the loop copies the current entry in 2048-byte chunks
  // until Read returns 0 at the end of the entry.
  FileStream output = File.Create(filename);
  int size = 2048;
  byte[] data = new byte[2048];
  while (true)
  {
      size = input.Read(data, 0, data.Length);
      if (size > 0) 
      { output.Write(data, 0, size); } 
      else { break; }
  }
  output.Close();
  output = null;
}
	}
}
