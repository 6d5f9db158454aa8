/*
 * Scans an Xbox disc image and fills public fields with file and directory counts, total file size
 * and image size. It also reads title ID, game name, folder name, region and title image from
 * executables whose names end in efault.xbe. Callers set xisofilename and the xbe and xisocompat
 * flags, then call getfileiniso. That method checks the header block, walks the directory tree
 * recursively through countfileiniso and, when xbe is set, hands matching files to ParseXBE. All
 * three share xisoReader and each starts its reads with an absolute seek; header problems are
 * reported through ErrMsg and the console.
 */
using System;
using System.Text;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace Welsano.Xiso
{
   internal class XisoInfoClass
   {
        /// <summary>
        /// One directory entry. ltable and rtable give the left and right subtree entries in 4-byte
        /// units from the start of the entry's table, and 0 ends the walk on that side. sector and
        /// size locate the file or subdirectory table, and bit 0x10 of attribs marks a directory.
        /// </summary>
        public struct dirent
		{
			public long ltable;
			public long rtable;
			public long sector;
			public long size;
			public int attribs;
			public int fnamelen;
			public string fname;
		}
        
      private FileStream xisofs;
      private StreamReader xisoReader;

      //flag to indicate that this is "xbe" file type
      public bool xbe;   	
      //flag vars to indicate if this is "xisocompat" file type
      public bool xisocompat;  	

	  // id var for character limit (50)
      public string Title_ID;   	
    //Var for XISO filename 
      public string xisofilename;

    //here include all the variables can be counted one time only for a xiso
	public int    Nbfiles;
	/// <summary>
	/// Nbfiles, Nbdir and totfilesize only grow, and getfileiniso does not reset them, so scanning
	/// a second image with the same instance adds to the first totals.
	/// </summary>
	public int    Nbdir;
    public string GameName;
   	public string GameRootFolder; //aka XBOX
   	public string GameFolder;
   	public int    GameRegion;     //GAME_REGION_US
   	/// <summary>
   	/// isosize ends up in whole mebibytes and isosizebytes in kibibytes: a 7,838,695,424-byte image
   	/// gives 7475 and 7,654,976.
   	/// </summary>
   	public long   isosize = 0;
	public long   isosizebytes = 0;
	public long   totfilesize = 0; //the sum of all files in the xiso
    public string ErrMsg;

      
      public XisoInfoClass ()
		{
		}  


     public void getfileiniso () 										// ISO scanning routine
	{	
		
        Console.WriteLine("Start of ISO information");
		xisofs = new FileStream(xisofilename, FileMode.Open, FileAccess.Read);
		xisoReader = new StreamReader(xisofs);
		
			long tempsize; 
	
			try 
			{
			// Seeking to the end inside try is the only guarded probe of the stream. On failure
			// the method sets ErrMsg and returns with all counts untouched.
			xisoReader.BaseStream.Seek(0,System.IO.SeekOrigin.End);
			} catch (Exception ex)
			{
		        Console.WriteLine ("Exception: {0}", ex.ToString());
				Console.WriteLine("Can't read xISO! It is most probably corrupted!");
				ErrMsg = "Can't read xISO! It is most probably corrupted!";
				return;
			}
			
			xisoReader.BaseStream.Seek(65536,System.IO.SeekOrigin.Begin);
			
			byte[] MagicHeader= new byte[20]; 									// there is a header of 20 octet at the beginning of file header
			int sizeread = xisoReader.BaseStream.Read(MagicHeader, 0, (MagicHeader.Length) );
			// A file of 65536 bytes or less reads nothing here, so the checks and the tree walk
			// are skipped but the size fields are still filled in.
			if (sizeread != 0)
			{
				string ourString = System.Text.Encoding.ASCII.GetString (MagicHeader,0,  20); 			// then we put the header in ourString to verify it
				MagicHeader = null;
				if (!ourString.Equals("MICROSOFT*XBOX*MEDIA"))
				{
				  Console.WriteLine("Error file doesnt appear to be a xbox iso image.");
				  ErrMsg = "Error file does not appear to be a xbox iso image.";
				  return;
				}
				
				byte[] rseek= new byte[4];											// there is 4 octet for the sector of the root directory tree
				sizeread = xisoReader.BaseStream.Read(rseek, 0, 4);
				long sector= (long)(rseek[3] << 24) |(long)(rseek[2] << 16) |(long)(rseek[1] << 8) |(long)(rseek[0] << 0);
				Console.WriteLine("Sector root directory ["+sector+"]");
				
				rseek =  new byte[4];												// the size of the root  ... in octet then  
				sizeread = xisoReader.BaseStream.Read(rseek, 0, 4);
				int rsize= (rseek[3] << 24) |(rseek[2] << 16) |(rseek[1] << 8) |(rseek[0] << 0);
				Console.WriteLine("Size root directory ["+rsize+"]");
				
				xisoReader.BaseStream.Seek(8,System.IO.SeekOrigin.Current);
				
				// After 20 + 4 + 4 + 8 bytes, skipping 1992 more lands at 65536 + 2028. The second
				// magic check therefore covers the last 20 bytes of the 2048-byte block that
				// starts at 65536.
				xisoReader.BaseStream.Seek(1992, System.IO.SeekOrigin.Current);
				rseek = new byte[20];
				sizeread = xisoReader.BaseStream.Read(rseek, 0, rseek.Length);
				ourString = System.Text.Encoding.ASCII.GetString(rseek, 0, rseek.Length);
				if(!ourString.Equals("MICROSOFT*XBOX*MEDIA"))
				{
					Console.WriteLine("Error possible corruption");
					ErrMsg = "Error possible corruption";
					return;
				}	
				
				rseek = null;
				ourString = null;
				
				countfileiniso(sector*2048, sector);
			}
			isosizebytes = xisoReader.BaseStream.Length / 1024;
			isosize = xisoReader.BaseStream.Length;
			isosize = tempsize = isosize>>20;									// convert the size into Meg
			
			Console.WriteLine("End of archive size:"+isosize+" file:"+Nbfiles+" nbdir:"+Nbdir);
			xisoReader.Close(); 													// we close our iso
			xisofs.Close();
			xisoReader = null;
			xisofs = null; 	
            GC.Collect(); 		
	}
    

   /// <summary>
   /// Reads one entry at offset and counts it. If it is a directory, it recurses into that
   /// directory's own table; it then recurses into the right and left subtrees of the current
   /// table, with dtable as the sector of that table.
   /// </summary>
   void countfileiniso(long offset, long dtable)
   {
      dirent cur = new dirent();
      
      xisoReader.BaseStream.Seek(offset,System.IO.SeekOrigin.Begin);				// seek then read 2 octet for the current root offset
      Console.WriteLine("Next Offset ["+offset+"]");
      
      byte[] root= new byte[2];											// 2 octet for root 
      int sizeread = xisoReader.BaseStream.Read(root, 0, root.Length);
      // Entry fields are little-endian: two 16-bit subtree offsets, a 32-bit sector and size, one
      // attribute byte, one name-length byte, then the ASCII name.
      cur.ltable= (uint)(root[1] << 8) |(uint)(root[0] << 0);
      Console.WriteLine("ltable offset ["+cur.ltable+"]");					// display result
      
      sizeread = xisoReader.BaseStream.Read(root, 0, root.Length);				// etc ...
      cur.rtable= (uint)(root[1] << 8) |(uint)(root[0] << 0);
      Console.WriteLine("rtable offset ["+cur.rtable+"]");
      
      
      root = new byte[4];
      sizeread = xisoReader.BaseStream.Read(root, 0, root.Length);
      cur.sector= (root[3] << 24) |(root[2] << 16) |(root[1] << 8) |(root[0] << 0);
      Console.WriteLine("Sector of file ["+cur.sector+"]");

      sizeread = xisoReader.BaseStream.Read(root, 0, root.Length);
      cur.size= (root[3] << 24) |(root[2] << 16) |(root[1] << 8) |(root[0] << 0);
      Console.WriteLine("Size of file ["+cur.size+"]");						// display result
      
      
      root = new byte[1];
      sizeread = xisoReader.BaseStream.Read(root, 0, root.Length);
      cur.attribs= (root[0] << 0);
      Console.WriteLine("file attributes ["+cur.attribs+"]");
      
      sizeread = xisoReader.BaseStream.Read(root, 0, root.Length);
      cur.fnamelen= root[0];
      Console.WriteLine("length of filename ["+cur.fnamelen+"]");
      
      root = new byte[cur.fnamelen];
      sizeread = xisoReader.BaseStream.Read(root, 0, root.Length);
      
      cur.fname = System.Text.Encoding.ASCII.GetString(root, 0, cur.fnamelen);
      Console.WriteLine("Filename ["+cur.fname+"]\n");
      
      // Fix for buggy XISO's (those created with XISO <=1.0.11)
	// Right or Left subtree entry is not aligned to a multiple of 512 properly
	// We basicly need to set the offset to the begin of the right subtree
	// and then find file not meeting the alignment which is /not/ 0x0000 0000
	// or MAX_UINT as they are earlier picked up within this function
	// this is done by parsing the data tree's
      if(xisocompat)
      {
         Console.WriteLine("isocompat\n\n");
         // When an entry has a right subtree, the six bytes after its name are read. If they fold
         // to uint.MaxValue, rtable is rebuilt by rounding cpos up within the table. Example: cpos
         // 30 bytes past dtable*2048 gives 30 / 4 / 512, which rounds up to 1, so rtable is 512
         // and the right subtree is read at dtable*2048 + 2048.
         if (cur.rtable != 0)
         {
            long cpos = xisoReader.BaseStream.Position;
            Console.WriteLine("current cpos [{0}]", cpos);
            byte[] tempor = new byte[6];
            sizeread = xisoReader.BaseStream.Read (tempor, 0, tempor.Length);
            ulong nextword = (uint)(tempor[5] << 8) |(uint)(tempor[4] << 0) | (uint)(tempor[3] << 24) |(uint)(tempor[2] << 16) |(uint)(tempor[1] << 8) |(uint)(tempor[0] << 0);

            if( nextword == uint.MaxValue)
            {
               // round up to next 512 byte aligned pos to nicely compute the offset
               double diff = cpos - dtable * 2048;
               int divdiff = (int)Math.Ceiling( ((diff / 4.0) / 512.0) );
               cur.rtable = divdiff * 512;
            }
            // Every later read in this method and in the methods it calls starts with an absolute
            // Seek, so the position left here is not used.
            xisoReader.BaseStream.Seek(cpos,System.IO.SeekOrigin.Current);
            Console.WriteLine("new cpos [{0}]", cpos);
         }
      }
           
      root = null;
      // A directory's own table, at sector*2048, is walked before the current table's subtrees,
      // with that sector as the new table base.
      if ((cur.attribs & 0x10) != 0)
      {
         Nbdir++;
         countfileiniso(cur.sector*2048, cur.sector);
      } else {
         // When xbe is set, a file whose name ends in efault.xbe is passed to ParseXBE. Both
         // "default.xbe" and "Default.xbe" match, and each match overwrites the title fields.
         Nbfiles++;
         totfilesize += cur.size;
         
         //parsing for xbe file
         if( (xbe != false ) && cur.fname.EndsWith("efault.xbe"))
            ParseXBE(cur);
      }
      
      //here if it is a directory, then we continue on readind the iso
      if (cur.rtable != 0)
      {
					// Subtree offsets count 4-byte units from the table start: with dtable 264 and
					// rtable 5, the next entry is read at 264*2048 + 20 = 540692.
					countfileiniso(dtable*2048 + cur.rtable*4, dtable);
      }
      if (cur.ltable != 0)
      {
					countfileiniso(dtable*2048 + cur.ltable*4, dtable);
      }     
      
   }
    
	//*******************************************************************************************
	//* Subroutine to parse the default.xbe file 
	//*******************************************************************************************
	void ParseXBE(dirent cur)
	{
		long title_id_value;
		long start;
		// Copies the whole executable into a MemoryStream, then reads fields at fixed offsets. The
		// word at 280 gives the start of the block that holds title ID, name and region, and the
		// section table is scanned for the title image and title info sections.
		xisoReader.BaseStream.Seek(cur.sector*2048,System.IO.SeekOrigin.Begin);
		
		int chunksize = 4096;
		byte[] chunk = new byte[chunksize];
		
		// The copy goes in 4096-byte chunks plus a shorter last one: a size of 10000 reads 4096,
		// 4096, then 1808.
		int ourbread = (int)cur.size;
		
		MemoryStream buf = new MemoryStream(ourbread);
		
		while(ourbread > 0)
		{
			if(ourbread > chunksize)
			{
				  ourbread -= chunksize;
				  xisoReader.BaseStream.Read(chunk,0, chunk.Length);
				  buf.Write(chunk,0, chunk.Length);
			} else {
				  xisoReader.BaseStream.Read(chunk,0, ourbread);
				  buf.Write(chunk,0, ourbread);
				  ourbread -= ourbread;
			}
		}		
    	
		buf.Seek(280,System.IO.SeekOrigin.Begin);
		
		byte[] start_buffer = new byte[4];
		buf.Read(start_buffer,0, start_buffer.Length);
		// Only the low two bytes of the word at 280 form start, so start is always below 65536.
		start = (start_buffer[1] << 8) |(start_buffer[0] << 0);
			
		Console.WriteLine ("certificate offset: [" +start+"]");
			
		//GameID = CertificateStartAddress + 0x8
    	buf.Seek(start,System.IO.SeekOrigin.Begin);
		
		buf.Seek(8,System.IO.SeekOrigin.Current);	
        
		byte[]TitleID_word = new byte[4];		
        buf.Read(TitleID_word,0, TitleID_word.Length);
        
        
        // The ID is printed in lowercase hex. A 7-digit result such as "abcdef1" for 0x0ABCDEF1
        // gets one leading zero to become "0abcdef1", and any length other than 8 gets exactly one
        // zero.
        title_id_value = ((long)TitleID_word[3] << 24) |((long)TitleID_word[2] << 16) |(long)(TitleID_word[1] << 8) |(long)(TitleID_word[0] << 0);
		// this will put the Title ID in Hex form
		Title_ID = String.Format("{0:x}",title_id_value);
		
		//See if the string has a length of 7 in case we havs a 6 digit title id (001100000) with leading zero
		if (Title_ID.Length != 8)
			Title_ID = "0"+Title_ID;
		
		Console.WriteLine ("Title ID: ["+title_id_value+"] In Hex: ["+Title_ID+"]");
	
		//Game name
    	buf.Seek(start,System.IO.SeekOrigin.Begin);
		buf.Seek(12,System.IO.SeekOrigin.Current);	
        
		byte[]game_name_text = new byte[80];		
        buf.Read(game_name_text,0, game_name_text.Length);
		
		// The 80 name bytes are decoded as UTF-16 into 40 chars, then converted to ASCII, which
		// turns non-ASCII chars into '?'. GameName keeps that text minus trailing NULs. GameFolder
		// also has every punctuation char, '?' included, replaced by a space, so "Foo: Bar" gives
		// the folder "Foo  Bar".
		Encoding unicode = System.Text.Encoding.Unicode;
		Encoding a = System.Text.Encoding.ASCII;
	
		string unicodeString = unicode.GetString(game_name_text);
		
		byte[] unicode_bytes = unicode.GetBytes(unicodeString);
		byte[] a_bytes = Encoding.Convert(unicode, a, unicode_bytes);
		
		char[] a_chars = new char[a.GetCharCount(a_bytes,0,a_bytes.Length)];
		a.GetChars(a_bytes,0,a_bytes.Length, a_chars, 0);
		
		char[] good_chars = new char[a.GetCharCount(a_bytes,0,a_bytes.Length)];
		
		for (int x=0; x < a_chars.Length; x++ )
		{
			if(!char.IsPunctuation(a_chars[x]))
	 			good_chars[x] = a_chars[x];
			else 
				good_chars[x] = ' ';
			Console.WriteLine(char.IsPunctuation(a_chars[x])+"[" + a_chars[x] + "]");
		}
		
		GameName = new string(a_chars).TrimEnd('\0');
		GameFolder = new string(good_chars).TrimEnd('\0');
		
		Console.WriteLine("Game Name: ["+GameName+"]");
		
		
		//Game Region Stuff
		buf.Seek(start,System.IO.SeekOrigin.Begin);
		buf.Seek(160,System.IO.SeekOrigin.Current);	
        
		byte[] gr = new byte[2];
		buf.Read(gr,0, gr.Length);
		GameRegion = (gr[1] << 8) |(gr[0] << 0);
		Console.WriteLine("Game Region: ["+GameRegion+"]");
		
	      
		unicode = null;
		a = null;
		unicodeString = null;
		start_buffer = null;
		a_bytes = unicode_bytes = null;
		good_chars = null;
		a_chars = null;
		
		
		//Section headers: look for the title image and the title info
		buf.Seek(284,System.IO.SeekOrigin.Begin);
		// The section count at 284, the header table address at 288 and the base address at 260
		// are 32-bit little-endian words. Addresses become buffer offsets by subtracting the base.
		byte[] word = new byte[4];
		buf.Read(word,0, word.Length);
		uint Number_of_Sections = ((uint)word[3] << 24) |((uint)word[2] << 16) |((uint)word[1] << 8) |((uint)word[0] << 0);
		Console.WriteLine("Number_of_Sections: ["+Number_of_Sections+"]");
		
		buf.Seek(288,System.IO.SeekOrigin.Begin);
		word = new byte[4];
		buf.Read(word,0, word.Length);
		uint Section_Headers_Address = ((uint)word[3] << 24) |((uint)word[2] << 16) |((uint)word[1] << 8) |((uint)word[0] << 0);
		Console.WriteLine("Section_Headers_Address: ["+Section_Headers_Address+"]");
		
		//Lets get the base address
		buf.Seek(260,System.IO.SeekOrigin.Begin);
		word = new byte[4];
		buf.Read(word,0, word.Length);
		uint Base_Address = ((uint)word[3] << 24) |((uint)word[2] << 16) |((uint)word[1] << 8) |((uint)word[0] << 0);
		Console.WriteLine("Base Address: ["+Base_Address+"]");
		
		// Each pass reads the header at Section_Headers_Address minus base and then advances 0x38
		// bytes. Only headers with flag bit 0x08 are examined: after 8 skipped bytes, their raw
		// address, raw size and name address are read.
		for(int i=0; i<Number_of_Sections; i++)
		{
			buf.Seek((long)(Section_Headers_Address - Base_Address),System.IO.SeekOrigin.Begin);
			word = new byte[4];
			buf.Read(word,0, word.Length);
			uint Section_Flags = ((uint)word[3] << 24) |((uint)word[2] << 16) |((uint)word[1] << 8) |((uint)word[0] << 0);
			Console.WriteLine("Section_Flags: ["+Section_Flags+"]");
			
			if ((Section_Flags & 0x08) != 0)
			{
				Console.WriteLine(" Section_Headers_Address in Section : ["+(Section_Headers_Address - Base_Address)+"]");
				buf.Seek(8,System.IO.SeekOrigin.Current);
				
				word = new byte[4];
				buf.Read(word,0, word.Length);
				uint Raw_Address = ((uint)word[3] << 24) |((uint)word[2] << 16) |((uint)word[1] << 8) |((uint)word[0] << 0);
				Console.WriteLine(" Raw Address: ["+Raw_Address+"]");
				
				word = new byte[4];
				buf.Read(word,0, word.Length);
				uint Raw_Size = ((uint)word[3] << 24) |((uint)word[2] << 16) |((uint)word[1] << 8) |((uint)word[0] << 0);
				Console.WriteLine(" Raw Size: ["+Raw_Size+"]");
				
				word = new byte[4];
				buf.Read(word,0, word.Length);
				uint Section_Name_Address = ((uint)word[3] << 24) |((uint)word[2] << 16) |((uint)word[1] << 8) |((uint)word[0] << 0);
				Console.WriteLine(" Section Name Address: ["+Section_Name_Address+"]");
				
				buf.Seek((long)(Section_Name_Address - Base_Address),System.IO.SeekOrigin.Begin);
				byte[] bn = new byte[9];
				buf.Read(bn,0, bn.Length);
				// Exactly 9 name bytes are compared: "$$XTIMAGE" must match exactly, while
				// "$$XTINFO", one byte shorter, is tested as a prefix.
				string str = System.Text.Encoding.ASCII.GetString(bn,0, bn.Length);
				Console.WriteLine(" Section Name: [" + str + "]");
				
				if(str.Equals("$$XTIMAGE"))
				{
					buf.Seek(Raw_Address,System.IO.SeekOrigin.Begin);
					byte[] image = new byte[Raw_Size];
					buf.Read(image,0, image.Length);
					
					Console.WriteLine("Saving XPR to file: "+xisofilename+".xpr");
					
					// The raw image section is written to xisofilename plus ".xpr", the name
					// Freeimage.Convert opens when given the same xisofilename.
					FileStream fs = new FileStream(xisofilename+".xpr", FileMode.Create);
					StreamWriter xprimg = new StreamWriter(fs);
					xprimg.BaseStream.Write(image,0, image.Length);
					xprimg.BaseStream.Close();
					fs.Close();
				} else
				if(str.StartsWith("$$XTINFO"))
				{
					buf.Seek(Raw_Address,System.IO.SeekOrigin.Begin);
					byte[] metadata = new byte[Raw_Size];
					buf.Read(metadata,0, metadata.Length);
					
					string metastr = System.Text.Encoding.Unicode.GetString(metadata,0, metadata.Length);
					Console.WriteLine("$$XTINFO: [" + metastr + "]\n");
					
					// Only the text after the last '=' is kept, minus trailing newlines, so
					// "...=Foo Bar\n" yields "Foo Bar". If it differs from GameName, it replaces
					// both GameName and GameFolder, and the folder name then keeps its
					// punctuation.
					string MetaArr = metastr.Substring(metastr.LastIndexOf('=')+1).TrimEnd('\n');
					Console.WriteLine("$$XTINFO GameName: [" + MetaArr + "]\n");
					
					if(!GameName.Equals(MetaArr))
					{
						GameName = MetaArr;
						GameFolder = MetaArr;
					}
					
					metastr = null;
					MetaArr = null;
				}
				
				str = null;
			}
			
			Section_Headers_Address += 0x38;
		}
		
		word = null;
		buf.Close();
		buf = null;
	}

	//**********************************************
	//* compares two byte arrays                   */
	//**********************************************
      public static bool CompareByteArrays(byte[] data1, byte[] data2)
      {
		// Two null arrays count as equal and a single null as unequal. Otherwise the lengths and
		// then every byte must match, and the loop stops at the first difference.
		if( data1==null && data2==null )
	 	return true;
	  
	 	if ( data1==null || data2==null)
	 	return false;
		 
	 	if ( data1.Length != data2.Length)
	 	return false;
	  
	 	for(int index=0; index<data1.Length; index++)
	 	{
	  		if(data1[index] != data2[index])
			   return false; 
	 	}	  
	 
	 	return true;	  
      }          

   }
}	
