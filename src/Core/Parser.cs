/*
 * Turns title listings into a Summary of totals plus one row of strings per title. Titles parses a
 * count-suffixed listing string and TitlesCached reads titles.txt. Both pass each line to
 * ParseGame, which adds that title's figures to the shared summary. dir must be set to the scanned
 * root before parsing.
 */
using System;
using System.Collections;
using System.IO;


namespace Welsano.Core
{
	public class Parser 
		{
		
		public string dir;
		/// <summary>
		/// Summary is a struct, but info is a reference, so every returned copy shares the same
		/// list, and a later reinitialising call clears rows held by earlier copies.
		/// </summary>
		[System.Serializable] public struct Summary
		{
			public System.Collections.ArrayList info;
			public long nbTitles;
			public long totnbFiles;
			public long totnbFolders;
			public long totSize;
			public long totSpace;
			
			public Summary(long nbTitles, long totnbFiles, long totnbFolders, long totSize, long totSpace)
			{
				this.info = new System.Collections.ArrayList();
				this.nbTitles=nbTitles;
				this.totnbFiles=totnbFiles;
				this.totnbFolders=totnbFolders;
				this.totSize=totSize;
				this.totSpace=totSpace;
			}
			
			public string totSizeMb{
				 get{ return totSize.ToString() + " Mb"; }
			}
			
			public string totSpaceMb{
				 get{ return totSpace.ToString() + " Mb"; }
			}
			
			public string slackMb{
				 get{ return (totSpace - totSize).ToString() + " Mb"; }
			}
		}
		
		private Parser.Summary summary;
		
		public Parser()
		{
			this.summary.info = new System.Collections.ArrayList();
		}

		/// <summary>
		/// Expects listings as lines|count and parses exactly count lines; with init false, the new
		/// titles add to the current totals.
		/// </summary>
		public Parser.Summary Titles(string listings, bool init) {
			if (init) {
				ReInitializeGameSummary();
			}
			string[] p = listings.Split(new char[]{'|'});
			Console.WriteLine("nb lines:[" + p[1] + "]");
			string[] s = p[0].Split(new char[]{'\n'});
			for (int i = 0; i < Convert.ToInt32(p[1]); i++) { ParseGame(s[i]); }
			p = null; s = null; return summary;
		}
		
		public Parser.Summary TitlesCached()
		{
			this.ReInitializeGameSummary();
			StreamReader sr = null;
		  try { sr = new StreamReader("titles.txt"); }
		  catch (Exception e) 
		  { Console.WriteLine("Warning: Unable to open cache file. "+e.Message); return new Parser.Summary(); }
			string line = null;
			System.Console.WriteLine("Reading cache file.");
			while ((line=sr.ReadLine()) != null) { this.ParseGame(line); }
			try { sr.Close(); sr = null; } catch (IOException) {}
			return this.summary;
		}
		
		private void ReInitializeGameSummary()
		{
			this.summary.nbTitles = this.summary.totSize = this.summary.totSpace = 0;
			this.summary.totnbFolders = this.summary.totnbFiles = 0;
			this.summary.info.Clear();
		}

		private void ParseGame(string game) {
  		summary.nbTitles++;
	  	Console.WriteLine("Reading GameInfo for game #" + summary.nbTitles);
	    // The fields are tab-separated: path, name, size bytes, space bytes, id, folders, files,
	    // an unread field, then region.
	    GameInfo tmpinfo = ParseGameInfo(game.Split(new char[]{'\t'}));
		  summary.totSize += tmpinfo.size; summary.totSpace += tmpinfo.space;
	    summary.totnbFolders += tmpinfo.nbFolders; summary.totnbFiles += tmpinfo.nbFiles;
	    // Takes the part of the path between dir and the separator before default.xbe. With dir
	    // F:/ and path F:/Games/X/default.xbe, IndexOf gives 11 and the length is 11-3-1=7, which
	    // yields Games/X.
	    string tmpstr = tmpinfo.path.Substring(dir.Length, (tmpinfo.path.IndexOf("default.xbe") - dir.Length - 1));
			// Row order: name, size, relative folder, files, folders, region, id, space, slack
			// (space minus size, in MB), xbe name, directory.
			summary.info.Add(new string[] { tmpinfo.name, tmpinfo.SizeMB(), tmpstr, tmpinfo.nbFiles.ToString(), tmpinfo.nbFolders.ToString(), tmpinfo.region, tmpinfo.id,
			                                tmpinfo.SpaceMB(), System.Convert.ToString(tmpinfo.space - tmpinfo.size), tmpinfo.Xbe(), tmpinfo.Directory() });
	    tmpstr = null;
		}

 		private GameInfo ParseGameInfo(string[] gameInfo) {
		  GameInfo temp = new GameInfo();
			temp.name = gameInfo[1]; temp.id = gameInfo[4];
		  temp.size = Convert.ToInt64(gameInfo[2]); temp.space = Convert.ToInt64(gameInfo[3]);
		  // Shifting right by 20 converts bytes to whole MiB with truncation: 5,000,000 bytes
		  // becomes 4.
		  temp.size = temp.size >> 20; temp.space = temp.space >> 20;
		  temp.path = gameInfo[0].ToString();
		  temp.nbFolders = Convert.ToInt64(gameInfo[5]);
		  temp.nbFiles = Convert.ToInt64(gameInfo[6]);
			long region = Convert.ToInt64(gameInfo[8]);
		  // Values outside 1 to 4 map to 0 and therefore to None.
		  switch ((region < 1 || region > 4)?0:region) {
		    case 4: temp.region = "PAL"; break;
		    case 3: temp.region = "Mix"; break;
		    case 1: temp.region = "NTSC"; break;
		    case 2: temp.region = "JP"; break;
		    default: temp.region = "None"; break; }
		  return temp;
		}

	}
}
