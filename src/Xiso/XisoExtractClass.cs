/*
 * Extracts the files of an Xbox ISO image, either into local folders or by upload over FTP plus a
 * separate raw TCP data connection. extractiso checks the magic string at 0x10000, reads the root
 * directory sector and walks the directory tables. Each table is a binary tree of entries,
 * traversed node first, then its subfolder, then the right and left children. In HDD mode
 * handlinghdd creates folders and writes each file relative to the current working directory. In
 * FTP mode two walks over the same tree must run in the same order: handlingftplist builds
 * FileDirlist, and after it is sent, handlingftpdata streams the file bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Sockets;
using EnterpriseDT.Net.Ftp;
using System.Collections;

namespace Welsano.Xiso
{
	internal class XisoExtractClass
	{
		private const string HEADERDATA = "MICROSOFT*XBOX*MEDIA";
		private const int HEADERSIZE = 0x14;
		private const int HEADEROFF = 0x10000;

		private const int BUFFERSIZE = 256 * 1024;
				
		/// <summary>
		/// Nbdir grows by one per extracted folder in HDD mode; Nbfiles is never changed here.
		/// </summary>
		public int Nbfiles = 0;
		public int Nbdir = 0;
		
		public string xisofilename = null;
		/// <summary>
		/// Checked only at the start of each handlinghdd call, so a cancel stops the HDD walk at
		/// the next entry, not mid-file.
		/// </summary>
		public bool docontinue = true;
		
		private FTPClient ftp = null;
		private TcpClient client = null;
		private NetworkStream stream = null;
		
		/// <summary>
		/// currentfile, sendsize and totsendsize describe the file in progress, and sendfile and
		/// the size totals accumulate over the run; EventUpdated subscribers read them.
		/// </summary>
		public string currentfile = null;
		public double currentsize = 0;
		public double sendfile = 0;
		public double sendsize = 0;
		public double totsendsize = 0;
		public double sendsizefile = 0;
		public double Batchsendsizefile = 0;
		
		public bool hdd = false;
		public bool actionftp = false;
		public bool xisocompat = false;
		
		public event EventHandler EventUpdated;
		
		private System.IO.FileStream xisofs;
		private System.IO.StreamReader xisoReader;
		
		/// <summary>
		/// Entries are "D,path" strings that set the current remote folder and "F,name,size"
		/// strings for files, in traversal order.
		/// </summary>
		ArrayList FileDirlist = new ArrayList();
		
		/// <summary>
		/// One directory entry: two 16-bit child offsets counted in 4-byte units from the start of
		/// the table, the 32-bit little-endian start sector and byte size, an attribute byte, and
		/// the name length and name.
		/// </summary>
		public struct dirent {
			public  long ltable;
			public long rtable;
			public  long sector;
			public  long size;
			public  int  attribs;
			public  int  fnamelen;
			public  string fname;
		}
		
		public void DoBackgroundWork(string xisofile, string xboxdir, string gamedir, string IP, int port, string user, string pass, string dir)
		{
			// Resets the FTP flag and the entry list so a second run does not resend the previous
			// image's entries; the progress totals are not reset here.
			actionftp = false;
			FileDirlist.Clear();
			extractiso(xisofile, xboxdir, gamedir, IP, port, user, pass, dir);
		}
		
		private void Updated()
		{
			if (EventUpdated != null) EventUpdated(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// In HDD mode the caller must have set hdd, and the game folder is created under xboxdir
		/// and made the working directory before the walk starts.
		/// </summary>
		public void extractiso(string xisofile, string xboxdir, string gamedir, string IP, int port, string user, string pass,string dir)
		{
			xisofilename = xisofile;
			xisofs = new FileStream(xisofile, FileMode.Open, FileAccess.Read);
			
  			xisoReader = new StreamReader(xisofs);
  			
  			sendsize = 0;
  			sendfile = 0;
  			sendsizefile = 0;
			
			if(hdd) {	
				Directory.SetCurrentDirectory(xboxdir);
				Directory.CreateDirectory(gamedir);
				Directory.SetCurrentDirectory(gamedir);
			}
			
			// check if the file is a xbox filesystem 
  			xisoReader.BaseStream.Seek(HEADEROFF, SeekOrigin.Begin);
  			byte[] buffer = new byte[HEADERSIZE];  			
  			int bytesRead = xisoReader.BaseStream.Read(buffer, 0, buffer.Length);
  			if(bytesRead > 0) {
  				string headerdata = System.Text.Encoding.ASCII.GetString(buffer, 0, HEADERSIZE);
	  			buffer = null;
		  		if (!(headerdata.Equals(HEADERDATA))) {
		  			System.Console.WriteLine("Error file doesnt appear to be a xbox iso image");
		  			xisoReader.Close();
		  			throw new IOException("Error file doesnt appear to be a xbox iso image");
		  		}
				// The root sector is the 32-bit little-endian value right after the magic; for
				// bytes 10 02 00 00 it is 0x210, so the root table starts at 0x210 * 0x800.
				byte[] tmpsector = new byte[4];
				bytesRead = xisoReader.BaseStream.Read(tmpsector, 0, 4);  			
				long rootsector = (((int)tmpsector[3]) << 24) + (((int)tmpsector[2]) << 16) + (((int)tmpsector[1]) << 8) + ((int)tmpsector[0]);
		
				tmpsector = new byte[4];
				bytesRead = xisoReader.BaseStream.Read(tmpsector, 0, 4);
				xisoReader.BaseStream.Seek(8, SeekOrigin.Current);
	
	  			// 20 magic bytes plus 4 + 4 + 8 + 1992 skipped bytes bring the reader to 2028
	  			// bytes into the sector, so this second 20-byte read must find the magic again at
	  			// the very end of that 2048-byte sector.
	  			xisoReader.BaseStream.Seek(1992, SeekOrigin.Current);
   				buffer = new byte[HEADERSIZE];  			
  				bytesRead = xisoReader.BaseStream.Read(buffer, 0, buffer.Length);
   				headerdata = System.Text.Encoding.ASCII.GetString(buffer, 0, buffer.Length);
		  		if (!(headerdata.Equals(HEADERDATA))) {
		  			System.Console.WriteLine("Error possible corruption?");
		  			xisoReader.Close();
     				throw new IOException("Error possible corruption?");
  				}            
   				buffer = null;
   				headerdata = null;
   
  				if(hdd) { 
					handlinghdd(rootsector*0x800, (int) rootsector);
					System.IO.Directory.SetCurrentDirectory("..");
  				} else {
  					// The first list entry selects the target folder, and handlingftplist appends
  					// to it with the same base path.
  					FileDirlist.Add("D," + xboxdir + gamedir);
					handlingftplist(rootsector*0x800, (int) rootsector, xboxdir+gamedir, xboxdir+gamedir);
  				}
				
				if(!hdd) {
					try {
						ftp = new FTPClient(IP, port);
						ftp.Login(user, pass);
						ftp.System();       // Before uploading first get the remote system type
						ftp.TransferType = FTPTransferType.BINARY;  // Set binary transfer
						ftp.ConnectMode = FTPConnectMode.ACTIVE;
				
						ftp.Site("FREEROOTSPACEDISABLE");
						ftp.Site("BOOST SUPPORTED");
						// The list's entry count is sent before the list itself, and actionftp
						// records the reply of this command.
						actionftp = ftp.Site("BOOST START UPLOAD "+FileDirlist.Count);
   
      					// The returned number is used as the port of a raw TCP connection that
      					// carries the file bytes of every F entry, back to back.
      					int data_port = ftp.FileList(FileDirlist);
				
						client = new TcpClient(IP, data_port);
		  				stream = client.GetStream();
				
						// The file contents are written in exactly the order of the F entries in
						// FileDirlist, because both walks visit entries in the same order.
						handlingftpdata(rootsector*0x800, (int) rootsector);
				
						byte[] command = new byte[256];
						command = System.Text.Encoding.ASCII.GetBytes("QUIT");
						stream.Write(command, 0, command.Length);
						client.Close();
						ftp.QuitXbox();
						command = null;
						ftp = null;
						client = null;
						stream = null;
					} catch (System.ArgumentNullException e) {
						System.Console.WriteLine("ArgumentNullException: {0}", e);
					} catch (System.Net.Sockets.SocketException e) {
						System.Console.WriteLine("SocketException: {0}", e);
					}
				}
			}
			// The image is closed on both paths, but an exception thrown above leaves xisofs open.
			long isosize = xisofs.Length;
			xisoReader.Close();
			xisofs.Close();
			xisoReader = null;
			xisofs = null;
			GC.Collect();
		}
		
		/// <summary>
		/// offset is the absolute byte position of an entry and dtable the sector of the table
		/// holding it; child offsets are resolved against dtable, e.g. dtable 264 and rtable 5 give
		/// 264*2048 + 20 = 540692.
		/// </summary>
		private void handlinghdd(long offset, long dtable ) {
			
    		if(!docontinue) {
    			System.Console.WriteLine("Cancel");
    			return;
    		}
    
    		dirent cur = new dirent();

  			xisoReader.BaseStream.Seek(offset, SeekOrigin.Begin);

   			byte[] childtableoffset = new byte[2];
			
   			xisoReader.BaseStream.Read(childtableoffset, 0, childtableoffset.Length);
   			cur.ltable = ((((int)childtableoffset[1]) << 8) + ((int)childtableoffset[0]));
  			xisoReader.BaseStream.Read(childtableoffset, 0, childtableoffset.Length);
   			cur.rtable = ((((int)childtableoffset[1]) << 8) + ((int)childtableoffset[0]));
        
   			byte[] tmpdata = new byte[4];
   			xisoReader.BaseStream.Read(tmpdata, 0, 4);
   			cur.sector = (((int)tmpdata[3]) << 24) + (((int)tmpdata[2]) << 16) + (((int)tmpdata[1]) << 8) + ((int)tmpdata[0]);
   			xisoReader.BaseStream.Read(tmpdata, 0, 4);
   			cur.size = (((int)tmpdata[3]) << 24) + (((int)tmpdata[2]) << 16) + (((int)tmpdata[1]) << 8) + ((int)tmpdata[0]);

  			tmpdata = new byte[1];
  			xisoReader.BaseStream.Read(tmpdata, 0, tmpdata.Length);
  			cur.attribs = ((int)tmpdata[0]);
   			xisoReader.BaseStream.Read(tmpdata, 0, tmpdata.Length);
  			cur.fnamelen = ((int)tmpdata[0]);
   			tmpdata = new byte[cur.fnamelen];
   			xisoReader.BaseStream.Read(tmpdata, 0, tmpdata.Length);
		  	cur.fname =  System.Text.Encoding.ASCII.GetString(tmpdata, 0, cur.fnamelen);
  			tmpdata=null;
  			// compat may rewrite rtable before it is used by the right-child step below.
  			compat(ref cur, dtable);
  			// a name with folder parts would be written outside the target folder
  			if (Path.GetFileName(cur.fname) != cur.fname || cur.fname == "." || cur.fname == "..")
  				throw new IOException("Error bad file name in xbox iso image: [" + cur.fname + "]");

  			// Only an attribute byte of exactly 0x10 marks a folder; the walk enters it so files
  			// land inside it, and returns to the parent before visiting siblings.
  			if(cur.fname != null && cur.attribs == 0x10) {
			  		Directory.CreateDirectory(cur.fname);
			  		Directory.SetCurrentDirectory(cur.fname);
    					Nbdir += 1;
    				handlinghdd(cur.sector * 0x800, (int) cur.sector);
    				Directory.SetCurrentDirectory("..");
   			} else {
		  			currentfile = cur.fname + " [" + (cur.size/1024) + " KB]";
		  				// The (int) cast limits the shown total to a 32-bit value.
		  				totsendsize = (int) cur.size;
		  			  	sendsize = 0;
		  			
		  				extracthdd(cur);
	  					sendfile = sendfile+1; 
						sendsizefile = (sendsizefile + cur.size);
						Batchsendsizefile = (Batchsendsizefile + cur.size);
						Updated();
			}
			
  			if(cur.rtable != 0x0)
  			{
      			handlinghdd(dtable*0x800 + ((cur.rtable)*4), dtable);
  			}

  			if(cur.ltable != 0x0)
  			{
      			handlinghdd(dtable*0x800 + (cur.ltable)*4, dtable);
  			}
		}
		
		/// <summary>
		/// Copies cur.size bytes from the entry's start sector into a file named cur.fname in the
		/// current directory, in 4 KB blocks; for 10000 bytes that is two full blocks (8192) and a
		/// final 1808-byte read. Progress is raised after each full block only, and the result is
		/// always true.
		/// </summary>
		private bool extracthdd(dirent cur)
		{
			xisoReader.BaseStream.Seek(cur.sector*0x800, SeekOrigin.Begin);
  
        	FileStream output = null;
  			output = new FileStream(cur.fname, FileMode.Create);
 
  			BinaryWriter writer = new BinaryWriter(output);
    			int blocksize = 4*1024;
   			byte[] blok = new byte[blocksize];

  			long left = cur.size;
  			sendsize = 0;
  			try {
	  			while (left > 0) {
	   				if (left > blocksize) {
	    					left -= blocksize;
	    					sendsize = sendsize+blocksize;
		    			xisoReader.BaseStream.Read(blok, 0, blok.Length);
						writer.Write(blok);
						Updated();
	   				} else {
	   					xisoReader.BaseStream.Read(blok, 0, (int) left);
	   					writer.Write(blok, 0, (int) left);
	   					sendsize = sendsize + left; 
	    					left -= left;
	   				}
	  			}
			} finally {
				// Closing the writer in finally keeps the output handle from staying open when a
				// read or write throws mid-file.
				writer.Close();
  				blok = null;
			}
  			try {
				output.Close();
			} catch (System.IO.IOException) {
			}
			return true;
		}
		
		// Fix for buggy XISO's (those created with XISO <=1.0.11), as XisoInfoClass does:
		// the right subtree entry is not aligned to a multiple of 512
		private void compat(ref dirent cur, long dtable)
		{
			// Acts only when xisocompat is set and the entry has a right child; the reader
			// position is saved and restored so the entry parse is not disturbed.
			if (!xisocompat || cur.rtable == 0) return;
			long cpos = xisoReader.BaseStream.Position;
			byte[] tempor = new byte[6];
			xisoReader.BaseStream.Read(tempor, 0, tempor.Length);
			// The six bytes after the name are ORed into one value; it equals uint.MaxValue when,
			// for example, the first four are all 0xFF.
			ulong nextword = (uint)(tempor[5] << 8) |(uint)(tempor[4] << 0) | (uint)(tempor[3] << 24) |(uint)(tempor[2] << 16) |(uint)(tempor[1] << 8) |(uint)(tempor[0] << 0);
			if (nextword == uint.MaxValue) {
				double diff = cpos - dtable * 2048;
				// The right child is moved to the next 512-unit boundary: with cpos 100 bytes into
				// the table, 100/4 = 25 units, 25/512 rounds up to 1, giving rtable 512, which is
				// 2048 bytes in.
				cur.rtable = (int)Math.Ceiling((diff / 4.0) / 512.0) * 512;
			}
			xisoReader.BaseStream.Seek(cpos, SeekOrigin.Begin);
		}

/* --- End HDD --- !*/

		private void handlingftplist(long offset, long dtable, string fullpath,string oldpath) {
    		dirent cur = new dirent();
    		string FtpFile = null;

  			xisoReader.BaseStream.Seek(offset, SeekOrigin.Begin);

   			byte[] childtableoffset = new byte[2];
			
   			xisoReader.BaseStream.Read(childtableoffset, 0, childtableoffset.Length);
   			cur.ltable = ((((int)childtableoffset[1]) << 8) + ((int)childtableoffset[0]));
  			xisoReader.BaseStream.Read(childtableoffset, 0, childtableoffset.Length);
  			cur.rtable = ((((int)childtableoffset[1]) << 8) + ((int)childtableoffset[0]));
        
   			byte[] tmpdata = new byte[4];
   			xisoReader.BaseStream.Read(tmpdata, 0, 4);
   			cur.sector = (((int)tmpdata[3]) << 24) + (((int)tmpdata[2]) << 16) + (((int)tmpdata[1]) << 8) + ((int)tmpdata[0]);
   			xisoReader.BaseStream.Read(tmpdata, 0, 4);
   			cur.size = (((int)tmpdata[3]) << 24) + (((int)tmpdata[2]) << 16) + (((int)tmpdata[1]) << 8) + ((int)tmpdata[0]);

			tmpdata = new byte[1];
  			xisoReader.BaseStream.Read(tmpdata, 0, tmpdata.Length);
  			cur.attribs = ((int)tmpdata[0]);

			xisoReader.BaseStream.Read(tmpdata, 0, tmpdata.Length);
  			cur.fnamelen = ((int)tmpdata[0]);
  			
   			tmpdata = new byte[cur.fnamelen];
   			xisoReader.BaseStream.Read(tmpdata, 0, tmpdata.Length);
		  	cur.fname =  System.Text.Encoding.ASCII.GetString(tmpdata, 0, cur.fnamelen);

  			tmpdata=null;
  			compat(ref cur, dtable);

  			if(cur.fname != null && cur.attribs == 0x10) {
  				// After the subfolder is listed, a second D entry for the parent is added so the
  				// receiver's current folder is restored before siblings' F entries are handled.
  				oldpath = fullpath;
  				fullpath = fullpath + '\\' + cur.fname;
  				FtpFile = "D," + fullpath;
  				FileDirlist.Add(FtpFile);
    			handlingftplist(cur.sector * 0x800, (int) cur.sector,fullpath,oldpath);
				fullpath = oldpath;
				FtpFile = "D," + fullpath;
				FileDirlist.Add(FtpFile);
 			} else {
 				// F entries carry only the name, so the file goes into the folder set by the
 				// latest D entry.
 				FtpFile = "F," + cur.fname + "," + cur.size;
 				FileDirlist.Add(FtpFile); 				
			}
			
  			if(cur.rtable != 0x0)
  			{
      			handlingftplist(dtable*0x800 + ((cur.rtable)*4), dtable, fullpath, oldpath);
  			}

  			if(cur.ltable != 0x0)
  			{
      			handlingftplist(dtable*0x800 + (cur.ltable)*4, dtable, fullpath, oldpath);
  			}

  			FtpFile = null;
		}



		/// <summary>
		/// Must traverse in the same order as handlingftplist; folders add no bytes, and each
		/// file's data follows the previous file's with no separator.
		/// </summary>
		private void handlingftpdata(long offset, long dtable ) {
    		dirent cur = new dirent();

  			xisoReader.BaseStream.Seek(offset, SeekOrigin.Begin);
 
  			byte[] childtableoffset = new byte[2];
  			
   			xisoReader.BaseStream.Read(childtableoffset, 0, childtableoffset.Length);
  			cur.ltable = ((((int)childtableoffset[1]) << 8) + ((int)childtableoffset[0]));
   			xisoReader.BaseStream.Read(childtableoffset, 0, childtableoffset.Length);
   			cur.rtable = ((((int)childtableoffset[1]) << 8) + ((int)childtableoffset[0]));
        
   			byte[] tmpdata = new byte[4];
   			xisoReader.BaseStream.Read(tmpdata, 0, 4);
   			cur.sector = (((int)tmpdata[3]) << 24) + (((int)tmpdata[2]) << 16) + (((int)tmpdata[1]) << 8) + ((int)tmpdata[0]);
   			xisoReader.BaseStream.Read(tmpdata, 0, 4);
   			cur.size = (((int)tmpdata[3]) << 24) + (((int)tmpdata[2]) << 16) + (((int)tmpdata[1]) << 8) + ((int)tmpdata[0]);

  			tmpdata = new byte[1];
  			xisoReader.BaseStream.Read(tmpdata, 0, tmpdata.Length);
  			cur.attribs = ((int)tmpdata[0]);

   			xisoReader.BaseStream.Read(tmpdata, 0, tmpdata.Length);
  			cur.fnamelen = ((int)tmpdata[0]);

   			tmpdata = new byte[cur.fnamelen];
   			xisoReader.BaseStream.Read(tmpdata, 0, tmpdata.Length);
		  	cur.fname =  System.Text.Encoding.ASCII.GetString(tmpdata, 0, cur.fnamelen);

  			tmpdata=null;
  			compat(ref cur, dtable);

  			if(cur.fname != null && cur.attribs == 0x10) {
    				handlingftpdata(cur.sector * 0x800, (int) cur.sector);
 			} else {
		  			currentfile = cur.fname + " [" + (cur.size/1024) + " KB]";
		  				totsendsize = (int) cur.size;
		  			  	sendsize = 0;
		  			
		  				extractftpdata(cur);
	  					sendfile = sendfile+1; 
						sendsizefile = (sendsizefile + cur.size);
						Batchsendsizefile = (Batchsendsizefile + cur.size);
						Updated();
				}
  			if(cur.rtable != 0x0)
  			{
      			handlingftpdata(dtable*0x800 + ((cur.rtable)*4), dtable);
  			}

  			if(cur.ltable != 0x0)
  			{
      			handlingftpdata(dtable*0x800 + (cur.ltable)*4, dtable);
  			}
		}
		
		/// <summary>
		/// Writes cur.size bytes to the data stream in 4 KB blocks, like extracthdd, and leaves
		/// sendsize at 0 when done, since left has reached zero.
		/// </summary>
		private bool extractftpdata(dirent cur)
		{
			xisoReader.BaseStream.Seek(cur.sector*0x800, SeekOrigin.Begin);

			int blocksize = 4*1024;
			byte[] blok = new byte[blocksize];
			
			long left = cur.size;
			while (left > 0) {
				if (left > blocksize) {
					left -= blocksize;
					sendsize = sendsize+blocksize;
					xisoReader.BaseStream.Read(blok, 0, blok.Length);
					stream.Write(blok, 0, blok.Length);
					Updated();
				} else {
   					xisoReader.BaseStream.Read(blok, 0, (int) left);
   					stream.Write(blok, 0, (int) left);
   					sendsize = sendsize + left; 
   					left -= left;
  				}
  			}
  			sendsize = left;
  			blok = null;
			return true;
		}
		
/* --- End FTP --- !*/
	}
}
