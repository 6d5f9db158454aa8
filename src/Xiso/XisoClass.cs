using System;
using System.Text;
using System.IO;
using System.Collections;

using EnterpriseDT.Net.Ftp;
using System.Net.Sockets;


namespace Xiso
{
	/// <summary>
	/// Reads an Xbox ISO image and walks its directory tree. Files are either written under a local
	/// folder (hdd) or streamed to an FTP server. Counters and game info live in fields and are
	/// never reset between calls.
	/// </summary>
	class XisoClass
	{
		FTPClient ftp = null;
		TcpClient client = null;
		NetworkStream stream = null;
		public long isosize = 0;
		public int Nbfiles = 0;
		public int Nbdir = 0;	
		public string GameName = null;
		public string GameFolder = null;		
		public int GameRegion = 0;
		/// <summary>
		/// Progress messages show send against Nbfiles. Nbfiles is filled by getfileiniso and, in
		/// FTP mode, also by handlingftplist.
		/// </summary>
		private int send = 0;
		public bool hdd = false;

		ArrayList FileDirlist = new ArrayList();
		/// <summary>
		/// The on-disk entry is a 2-byte left offset, 2-byte right offset, 4-byte sector, 4-byte
		/// size, 1-byte attributes, 1-byte name length, then the name: 14 bytes plus the name. pad
		/// is never filled here.
		/// </summary>
		public struct dirent {
			public long ltable;      // Left Table
			public long rtable;      // Right Table
			public long sector;      // Sector on disk
			public long size;        // Size of data
			public int attribs;      // Attributes
			public int fnamelen;     // Filename Length
			public string fname;     // Filename space
			public long pad;  	 // padding
		};


		const string HEADERDATA = "MICROSOFT*XBOX*MEDIA";
		const int HEADERSIZE = 20; // SIZE OFF CHECK ISO IMAGE
		/// <summary>
		/// 65536 = 32 sectors of 2048 bytes, where the volume header starts.
		/// </summary>
		const int HEADEROFF = 65536; 
		const int BUFFERSIZE = 262144;
	
		//The file
		private FileStream xisofs;
		private StreamReader xisoReader;

		/// <summary>
		/// In hdd mode the current directory ends at xboxdir. In FTP mode the remote root is
		/// xboxdir+gamedir with no separator added, so the caller supplies one.
		/// </summary>
		public void extractiso (string xisofile, string xboxdir, string gamedir, string IP, int port, string user, string pass, string dir)  {
  			Console.WriteLine("Start ISO extraction: ["+xisofile+"]");
			xisofs = new FileStream(xisofile, FileMode.Open, FileAccess.Read);
			xisoReader = new StreamReader(xisofs);
		
			// create dir
			if (hdd) {
				Directory.SetCurrentDirectory (xboxdir);
				Directory.CreateDirectory (gamedir); 
				Directory.SetCurrentDirectory (gamedir);			
			}
	
			// seek offset
			xisoReader.BaseStream.Seek(HEADEROFF, SeekOrigin.Begin);
	
			// read header
			byte[] buffer = new byte[HEADERSIZE];
			int read = xisoReader.BaseStream.Read(buffer,0,buffer.Length);
			// A read of 0 means the file ends before 64 KiB; then nothing is extracted and the
			// file is only closed.
			if (read != 0) {
				// Extract header
				string verify = System.Text.Encoding.ASCII.GetString(buffer,0,HEADERSIZE);
				buffer = null;
				if (!verify.Equals(HEADERDATA)) {
					Console.WriteLine("Error file doesnt appear to be a xbox iso image");
					return;
				}
				// get offset root dir
				byte[] bufferoff = new byte[4];
				read = xisoReader.BaseStream.Read(bufferoff,0,4);
				// Sector of the root directory table; its byte position is iOffset*2048. Bytes 21
				// 00 00 00 give sector 33, byte 67584.
				long iOffset = (bufferoff[3]<<24) + (bufferoff[2]<<16) + (bufferoff[1]<<8) + bufferoff[0];		
	
				// get size root dir
				bufferoff = new byte[4];
				read = xisoReader.BaseStream.Read(bufferoff,0,4);
				//PS
				xisoReader.BaseStream.Seek(8, SeekOrigin.Current);
				//PS2
				xisoReader.BaseStream.Seek(1992, SeekOrigin.Current);
		
				// read header2
				byte[] bufferheader2 = new byte[HEADERSIZE];
				// After 20+4+4+8+1992 = 2028 bytes, the second copy of the magic sits at
				// 65536+2028 = 67564, the last 20 bytes of the 2048-byte sector.
				read = xisoReader.BaseStream.Read(bufferheader2,0,bufferheader2.Length);
				string verify2 = System.Text.Encoding.ASCII.GetString(bufferheader2,0,bufferheader2.Length);
				// check header2 ?
				if (!verify2.Equals(HEADERDATA)) {
					Console.WriteLine("Error possible corruption?");
					return;
				}
				// free memory
				bufferheader2 = null;
				verify2 = null;

				// hdd extraction
				if (hdd) {
					// Moving up undoes SetCurrentDirectory(gamedir) above.
					handlinghdd(iOffset*2048, iOffset);
					Directory.SetCurrentDirectory ("..");
				} else {
					// The listing pass must run before the data pass and visit entries in the same
					// order. The data connection carries only raw file bytes, so the receiver can
					// split them only by the sizes in this list.
					FileDirlist.Add("D,"+xboxdir+gamedir);
					handlingftplist(iOffset*2048, iOffset,xboxdir+gamedir,xboxdir+gamedir);	
				}	
				// USING FTP
				if (!hdd) {
            				try {
						Console.WriteLine("Count:"+FileDirlist.Count);
            					// Create the object
            					ftp = new FTPClient(IP, port);
	
        					// Login
            					ftp.Login(user, pass);

  						ftp.System();
  						ftp.TransferType  = FTPTransferType.BINARY;
						ftp.ConnectMode = FTPConnectMode.ACTIVE;
						ftp.Site ("FREEROOTSPACEDISABLE");												
  						ftp.Site ("BOOST SUPPORTED");												
						ftp.Site ("BOOST START UPLOAD "+FileDirlist.Count);										
						// FileList returns the port of the raw data connection opened next.
						int port2 = ftp.FileList (FileDirlist);						
						// TCP connect
						client = new TcpClient(IP, port2);						
						stream = client.GetStream();
	
						// list of files	
						handlingftpdata(iOffset*2048, iOffset);
						// send "end" of transmission
						Byte[] data = new byte[256];
						// GetBytes replaces the 256-byte array, so only the four bytes "QUIT"
						// follow the last file's data.
						data = System.Text.Encoding.ASCII.GetBytes("QUIT");		
						stream.Write(data, 0, data.Length);

						client.Close();
						ftp.QuitXbox();

					    	// free memory
					    	data = null;
						ftp = null;
						client = null;
						stream = null;					    					    	
					}
					catch(ArgumentNullException e) {
		                        	Console.WriteLine("ArgumentNullException: {0}", e);
					}
					catch(SocketException e) {
			                       Console.WriteLine("SocketException: {0}", e);
					}
				}
			} // END READ
			// Get file size
			long len = xisofs.Length;
			xisoReader.Close();
			xisofs.Close();
			xisoReader = null;
			xisofs = null;
			GC.Collect();
		}

		/// <summary>
		/// offset is the entry's byte position and dtable the sector of the directory table holding
		/// it. Child offsets count 4-byte units from that table's start: dtable 33 with rtable 5
		/// gives 33*2048+20 = 67604.
		/// </summary>
		private void handlinghdd(long offset, long dtable)
		{	
			// Info struct
			dirent cur = new dirent();
			// Seek
  			xisoReader.BaseStream.Seek(offset,SeekOrigin.Begin);
			// Read headers
			byte[] bufferdir = new byte[2]; // 2 bytes
			xisoReader.BaseStream.Read(bufferdir,0,bufferdir.Length);
			// 16-bit little-endian; 0 means no subtree on that side.
			cur.ltable = bufferdir[1]<<8 | bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.rtable = bufferdir[1]<<8 | bufferdir[0];
			bufferdir = new byte[4]; // 4 bytes
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.sector = bufferdir[3]<<24 | bufferdir[2]<<16 | bufferdir[1]<<8 | bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.size= bufferdir[3]<<24 | bufferdir[2]<<16 | bufferdir[1]<<8 | bufferdir[0];
			bufferdir = new byte[1]; // 1 byte
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.attribs = bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.fnamelen = bufferdir[0];
	
			// Read filename
			bufferdir = new byte[cur.fnamelen];
  			xisoReader.BaseStream.Read(bufferdir,0,bufferdir.Length);
			cur.fname = System.Text.Encoding.ASCII.GetString(bufferdir,0,cur.fnamelen);
			bufferdir = null;
			// a name with folder parts would be written outside the target folder
			if (Path.GetFileName(cur.fname) != cur.fname || cur.fname == "." || cur.fname == "..")
				throw new IOException("Error bad file name in xbox iso image: ["+cur.fname+"]");

			// Only an attribute byte of exactly 16 counts as a directory; every other value is
			// extracted as a file.
			if (cur.fname != null && cur.attribs == 16) 
			{
				/* If it is a directory then create that directory */
	        			Directory.CreateDirectory(cur.fname);
	        			Directory.SetCurrentDirectory(cur.fname);
				/* Increment number of directory counter */
				Nbdir++;
				// Move to sector and read            
				handlinghdd(cur.sector*2048, cur.sector);
				// extracthdd uses relative names, so the parent directory must be current again
				// before the siblings are visited.
				Directory.SetCurrentDirectory ("..");
			} 
			else     
			{
  			  	// extract
				extracthdd(cur);
				send++;
				Console.WriteLine("Extracting ["+cur.fname+"] "+send+ " of "+Nbfiles);
			}
		   
			// Move to follow the path given byt the Right side of the hierarchy
			if(cur.rtable != 0)
				handlinghdd(dtable*2048 + cur.rtable*4, dtable);
			// Move to follow the path given byt the Left side of the hierarchy
			if(cur.ltable != 0) 
				handlinghdd(dtable*2048 + cur.ltable*4, dtable);
		}

		// Reading and saving is done in blocks of MAXBLOCKSIZE bytes.
		private bool extracthdd(dirent cur) {
			// Seek on iso file
			xisoReader.BaseStream.Seek(cur.sector*2048, SeekOrigin.Begin);
			// Create file on OS
			FileStream file = new FileStream(cur.fname, FileMode.Create);
			BinaryWriter writer = new BinaryWriter(file);
			
			// reading and saving block size
			int MAXBLOCKSIZE = 4096;
			// Create blob space in memory with speed given variable.
			byte[] blob = new byte[MAXBLOCKSIZE];
			// Copied in 4096-byte blocks; a size of 10000 goes as 4096, 4096, 1808. A size of 0
			// leaves an empty file.
			int remain = (int) cur.size;
			IOException exception = null;
			//saving process
			try {
				while (remain > 0) {
					if (remain > MAXBLOCKSIZE) {
						remain-=MAXBLOCKSIZE;
						xisoReader.BaseStream.Read(blob,0,blob.Length);
						writer.Write(blob);
					} 
					else {
						xisoReader.BaseStream.Read(blob,0,remain);
						writer.Write(blob, 0, remain);
						remain-=remain;	
					}
				}
			}
		    	catch (IOException e) {
		        	// The error is held until the file is closed, then rethrown, so the output
		        	// handle is never left open.
		        	exception = e;
		    	} // finally clean time
			finally {
		        	writer.Close();
		        	blob = null;
		    	}
	
			// Close the output file
			try {
				file.Close();
	   		}
	   		catch (IOException) {
				// Close anyway
			} 
			if (exception != null) {
				throw exception;
			}	
			return true;
		}


		/// <summary>
		/// Each directory's contents are bracketed by "D,child" before and "D,parent" after, so
		/// whoever reads the list always knows the current directory. File entries carry only the
		/// name and the decimal byte size.
		/// </summary>
		private void handlingftplist(long offset, long dtable, string fullpath, string oldpath)
		{
			// Info struct
			dirent cur = new dirent();
			// Seek
  			xisoReader.BaseStream.Seek(offset,SeekOrigin.Begin);
			// Read headers
			byte[] bufferdir = new byte[2]; // 2 bytes
			xisoReader.BaseStream.Read(bufferdir,0,bufferdir.Length);
			cur.ltable = bufferdir[1]<<8 | bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.rtable = bufferdir[1]<<8 | bufferdir[0];
			bufferdir = new byte[4]; // 4 bytes
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.sector = bufferdir[3]<<24 | bufferdir[2]<<16 | bufferdir[1]<<8 | bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.size= bufferdir[3]<<24 | bufferdir[2]<<16 | bufferdir[1]<<8 | bufferdir[0];
			bufferdir = new byte[1]; // 1 byte
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.attribs = bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.fnamelen = bufferdir[0];
	
			// Read filename
			bufferdir = new byte[cur.fnamelen];
  			xisoReader.BaseStream.Read(bufferdir,0,bufferdir.Length);
			cur.fname = System.Text.Encoding.ASCII.GetString(bufferdir,0,cur.fnamelen);
			bufferdir = null;

			String savepath = null;
			if (cur.fname != null && cur.attribs == 16) 
			{
				// The parent path is kept so it can be restored and listed again once the subtree
				// is done.
				oldpath = fullpath;
				fullpath = fullpath + "\\" + cur.fname;
				savepath = "D,"+fullpath;
				FileDirlist.Add(savepath);
				/* Increment number of directory counter */
				Nbdir++;
				// Move to sector and read            
				handlingftplist(cur.sector*2048, cur.sector,fullpath,oldpath);
				fullpath = oldpath;
				savepath = "D,"+fullpath;
				FileDirlist.Add(savepath);
			} 
			else     
			{
  			  	// extract
				savepath = "F,"+cur.fname+","+cur.size;
				FileDirlist.Add(savepath);
				Console.WriteLine(savepath);
				Nbfiles++;
			}
		   
			// Move to follow the path given byt the Right side of the hierarchy
			if(cur.rtable != 0)
				handlingftplist(dtable*2048 + cur.rtable*4, dtable,fullpath,oldpath);
			// Move to follow the path given byt the Left side of the hierarchy
			if(cur.ltable != 0) 
				handlingftplist(dtable*2048 + cur.ltable*4, dtable,fullpath,oldpath);
			// free
			savepath = null;
		}
		
		

		
		/// <summary>
		/// Third walk, in the same order as handlingftplist. Only files produce bytes on the data
		/// connection; directories produce none.
		/// </summary>
		private void handlingftpdata(long offset, long dtable)
		{
			// Info struct
			dirent cur = new dirent();
			// Seek
  			xisoReader.BaseStream.Seek(offset,SeekOrigin.Begin);
			// Read headers
			byte[] bufferdir = new byte[2]; // 2 bytes
			xisoReader.BaseStream.Read(bufferdir,0,bufferdir.Length);
			cur.ltable = bufferdir[1]<<8 | bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.rtable = bufferdir[1]<<8 | bufferdir[0];
			bufferdir = new byte[4]; // 4 bytes
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.sector = bufferdir[3]<<24 | bufferdir[2]<<16 | bufferdir[1]<<8 | bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.size= bufferdir[3]<<24 | bufferdir[2]<<16 | bufferdir[1]<<8 | bufferdir[0];
			bufferdir = new byte[1]; // 1 byte
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.attribs = bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.fnamelen = bufferdir[0];
	
			// Read filename
			bufferdir = new byte[cur.fnamelen];
  			xisoReader.BaseStream.Read(bufferdir,0,bufferdir.Length);
			cur.fname = System.Text.Encoding.ASCII.GetString(bufferdir,0,cur.fnamelen);
			bufferdir = null;

			if (cur.fname != null && cur.attribs == 16) 
			{
				// Move to sector and read            
				handlingftpdata(cur.sector*2048, cur.sector);
			} 
			else     
			{
  			  	// extract
				extractftpdata(cur);
				send++;
				Console.WriteLine("Sending ["+cur.fname+"] "+send+ " of "+Nbfiles);
			}
		   
			// Move to follow the path given byt the Right side of the hierarchy
			if(cur.rtable != 0)
				handlingftpdata(dtable*2048 + cur.rtable*4, dtable);
			// Move to follow the path given byt the Left side of the hierarchy
			if(cur.ltable != 0) 
				handlingftpdata(dtable*2048 + cur.ltable*4, dtable);
		}
		

		private bool extractftpdata(dirent cur) {
			// Seek on iso file
			xisoReader.BaseStream.Seek(cur.sector*2048, SeekOrigin.Begin);

			// reading and sending block size
			int MAXBLOCKSIZE = 4096;
			// Create blob space in memory with speed given variable.
			byte[] blob = new byte[MAXBLOCKSIZE];
			int remain = (int) cur.size;
			//sending process
			while (remain > 0) {
				if (remain > MAXBLOCKSIZE) {
					remain-=MAXBLOCKSIZE;
					xisoReader.BaseStream.Read(blob,0,blob.Length);
					stream.Write(blob, 0, blob.Length);	
				} 
				else {
					xisoReader.BaseStream.Read(blob,0,remain);
					stream.Write(blob, 0,remain);
					remain-=remain;	
				}
			}
			blob = null;
			return true;
		}



		/// <summary>
		/// Counts files and directories and, when hdd is false, reads the title from default.xbe.
		/// hdd must be set before this call. isosize ends up in whole MiB.
		/// </summary>
		public void getfileiniso(string xisofile) {
			xisofs = new FileStream(xisofile, FileMode.Open, FileAccess.Read);
			xisoReader = new StreamReader(xisofs);
		
			// seek offset
			xisoReader.BaseStream.Seek(HEADEROFF, SeekOrigin.Begin);
	
			// read header
			byte[] buffer = new byte[HEADERSIZE];
			int read = xisoReader.BaseStream.Read(buffer,0,buffer.Length);
			if (read != 0) {
				// Extract header
				string verify = System.Text.Encoding.ASCII.GetString(buffer,0,HEADERSIZE);
				buffer = null;
				if (!verify.Equals(HEADERDATA)) {
					Console.WriteLine("Error file doesnt appear to be a xbox iso image.");
					return;
				}
				// get offset root dir
				byte[] bufferoff = new byte[4];
				read = xisoReader.BaseStream.Read(bufferoff,0,4);
				long iOffset = (bufferoff[3]<<24) + (bufferoff[2]<<16) + (bufferoff[1]<<8) + bufferoff[0];		
	
				// get size root dir
				bufferoff = new byte[4];
				read = xisoReader.BaseStream.Read(bufferoff,0,4);
				//PS
				xisoReader.BaseStream.Seek(8, SeekOrigin.Current);
				//PS2
				xisoReader.BaseStream.Seek(1992, SeekOrigin.Current);
		
				// read header2
				byte[] bufferheader2 = new byte[HEADERSIZE];
				read = xisoReader.BaseStream.Read(bufferheader2,0,bufferheader2.Length);
				string verify2 = System.Text.Encoding.ASCII.GetString(bufferheader2,0,bufferheader2.Length);
				// check header2 ?
				if (!verify2.Equals(HEADERDATA)) {
					Console.WriteLine("Error possible corruption");
					return;
				}
				// free memory
				bufferheader2 = null;
				verify2 = null;

				// count
				countfileiniso(iOffset*2048, iOffset);
			} // END READ
			// Get file size
			isosize = xisofs.Length;
			// Truncating shift: 7,340,032,000 bytes gives 7000.
			isosize = isosize >> 20; 
			xisoReader.Close();
			xisofs.Close();
			xisoReader = null;
			xisofs = null;
			GC.Collect();
		}

	

		private void countfileiniso(long offset, long dtable)
		{	
			// Info struct
			dirent cur = new dirent();
			// Seek
  			xisoReader.BaseStream.Seek(offset,SeekOrigin.Begin);
			// Read headers
			byte[] bufferdir = new byte[2]; // 2 bytes
			xisoReader.BaseStream.Read(bufferdir,0,bufferdir.Length);
			cur.ltable = bufferdir[1]<<8 | bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.rtable = bufferdir[1]<<8 | bufferdir[0];
			bufferdir = new byte[4]; // 4 bytes
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.sector = bufferdir[3]<<24 | bufferdir[2]<<16 | bufferdir[1]<<8 | bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.size= bufferdir[3]<<24 | bufferdir[2]<<16 | bufferdir[1]<<8 | bufferdir[0];
			bufferdir = new byte[1]; // 1 byte
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.attribs = bufferdir[0];
			xisoReader.BaseStream.Read(bufferdir, 0, bufferdir.Length);
			cur.fnamelen = bufferdir[0];
	
			// Read filename
			bufferdir = new byte[cur.fnamelen];
  			xisoReader.BaseStream.Read(bufferdir,0,bufferdir.Length);
			cur.fname = System.Text.Encoding.ASCII.GetString(bufferdir,0,cur.fnamelen);
			bufferdir = null;

					
			if (cur.attribs == 16) 
			{
				/* Increment number of directory counter */
				Nbdir++;
				// Move to sector and read            
				countfileiniso(cur.sector*2048, cur.sector);
			} 
			else     
			{
				/* Increment number of file counter */
				Nbfiles++;
				// special case to parse default.xbe
				if (!hdd && cur.fname.Equals("default.xbe")) {
					ParseXBE(cur);
				}	
			}
		   
			// Move to follow the path given byt the Right side of the hierarchy
			if(cur.rtable != 0)
				countfileiniso(dtable*2048 + cur.rtable*4, dtable);
			// Move to follow the path given byt the Left side of the hierarchy
			if(cur.ltable != 0) 
				countfileiniso(dtable*2048 + cur.ltable*4, dtable);
		}

		/// <summary>
		/// Loads the whole file into memory (size cast to int). It reads the certificate offset at
		/// 280, the 80-byte UTF-16 title 12 bytes after it, and the region 160 bytes after it.
		/// </summary>
		private void ParseXBE(dirent cur) {
			// Seek on iso file
			xisoReader.BaseStream.Seek(cur.sector*2048, SeekOrigin.Begin);
			// whole file at once
			int MAXBLOCKSIZE = (int) cur.size;
			// Create blob space in memory with speed given variable.
			byte[] blob = new byte[MAXBLOCKSIZE];
			// get blob
			xisoReader.BaseStream.Read(blob,0,blob.Length);
			// Create input stream
			MemoryStream inputStream = new MemoryStream(blob.Length);
			// Save blob to Memory
			inputStream.Write(blob, 0, blob.Length);			

			//offset 280 contains offset wit the game title
			inputStream.Seek(280, SeekOrigin.Begin);
			// read offset
			byte[] bufferoff = new byte[2]; 
			inputStream.Read(bufferoff,0,bufferoff.Length);
			int ioff = bufferoff[1]<<8 | bufferoff[0];

			inputStream.Seek(ioff, SeekOrigin.Begin);
			// Game name is 12 bytes into the certificate header
			inputStream.Seek(12, SeekOrigin.Current);
   
			//read game name
			byte[] bufferext = new byte[80]; 
			inputStream.Read(bufferext,0,bufferext.Length);
			// convert from unicode to ascii
			Encoding unicode = Encoding.Unicode;
			Encoding ascii = Encoding.ASCII;	

			string unicodeString = unicode.GetString(bufferext);
			byte[] unicodeBytes = unicode.GetBytes(unicodeString);
			// The ASCII conversion turns non-ASCII characters into '?', which counts as
			// punctuation and so becomes a space in GameFolder.
			byte[] asciiBytes = Encoding.Convert(unicode, ascii, unicodeBytes);
			char[] asciiChars = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
			ascii.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);

			// Same length as asciiChars; punctuation becomes a space, so "Halo: CE" gives "Halo
			// CE".
			char[] good = new char[ascii.GetCharCount(asciiBytes, 0, asciiBytes.Length)];
			for (int i=0; i< asciiChars.Length;i++) {
				if (Char.IsPunctuation(asciiChars[i]))
					good[i] = ' ';
				else
					good[i] = asciiChars[i];
			}
			// set var
			GameName = new string(asciiChars).TrimEnd('\0');
			GameFolder = new string(good).TrimEnd('\0');

			// game region read
			// Seek offset 'to certificate header'
			inputStream.Seek(ioff, SeekOrigin.Begin);
			// Game region is 160 bytes into the certificate header
			inputStream.Seek(160, SeekOrigin.Current);

			bufferoff = new byte[2]; 
			inputStream.Read(bufferoff,0,bufferoff.Length);
			// Only the low 16 bits of the region are read, little-endian.
			GameRegion = bufferoff[1]<<8 | bufferoff[0];
			// free memory
			bufferoff= null;	
			inputStream.Close();
			inputStream = null;
		}
	}
}
