/*
 * Picks a per-user working directory from the reported OS platform and version, creates it if
 * needed and makes it the process current directory. Relative files such as config.xml, save.xml
 * and titles.txt elsewhere in the program then resolve there. bindir keeps the directory that was
 * current before the switch.
 */
using System;
using System.IO;

namespace Welsano.Core {

public class CheckEnvOs {
  public string workingdir;
  public string bindir;
  
  public CheckEnvOs() {

	  Console.WriteLine("OSVersion: {0}\nOSVersion.Platform: {1}\nOSVersion.Version: {2}\n",
	  Environment.OSVersion.ToString(),Environment.OSVersion.Platform.ToString(),
	  Environment.OSVersion.Version.ToString());
	
	  workingdir="";
	  bindir=Directory.GetCurrentDirectory();
	
	  if (Environment.OSVersion.Platform.ToString().StartsWith("Win")) {
	  	// Windows versions starting with 5 also load a gtkrc theme file from the current directory
	  	// when one exists; both Windows branches use the same folder under USERPROFILE.
	  	if (Environment.OSVersion.Version.ToString().StartsWith("5")) {
	    Console.WriteLine("Running Windows");
		  if(File.Exists("gtkrc")) {
		  Gtk.Rc.Parse("gtkrc");
		  }
		workingdir= Environment.GetEnvironmentVariable("USERPROFILE")+ "\\xbgmsharp";  
		} else {
	    Console.WriteLine("Running Windows " + Environment.OSVersion.Version.ToString());
		workingdir= Environment.GetEnvironmentVariable("USERPROFILE")+ "\\xbgmsharp";
		}
	  } else if(Environment.OSVersion.ToString().StartsWith("Unix")) {
	  if (Environment.OSVersion.Version.ToString().StartsWith("2.4") | 
	      Environment.OSVersion.Version.ToString().StartsWith("2.6")) {
	    Console.WriteLine("Running Linux kernel 2.4 or 2.6");
		workingdir= Environment.GetEnvironmentVariable("HOME")+"/.xbgmsharp";
	  } else if(Environment.OSVersion.Version.ToString().StartsWith("8.")) { 
	    Console.WriteLine("Running Mac OS X");
		workingdir= Environment.GetEnvironmentVariable("HOME")+"/xbgmsharp";
	  } else {
	    Console.WriteLine("Running Linux kernel " + Environment.OSVersion.Version.ToString());
		workingdir= Environment.GetEnvironmentVariable("HOME")+"/.xbgmsharp";
	  }
	}
	  if (!Directory.Exists(workingdir)) Directory.CreateDirectory(workingdir);
	  Directory.SetCurrentDirectory(workingdir);
	  Console.WriteLine("Working Directory: {0}\n", workingdir);
	}
	  
  }
}
