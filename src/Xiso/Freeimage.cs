/*
 * Turns the title image stored as "<name>.xpr" into a 128 by 128 "<name>.bmp". Convert reads the
 * first four bytes to pick a path. A DDS file goes straight to the native FreeImage loader. An
 * XPR0 container has its header parsed, and its texture data is wrapped in a newly written DDS
 * header saved as "<name>.dds", which then goes through the same load and save. Both paths delete
 * their intermediate files and pass the bitmap to ResizeBitmap. The constructor and Convert change
 * the process-wide current directory, which affects every relative path resolved afterwards.
 */
using System;
using System.Text;
using FreeImageAPI;
using System.IO;
using System.Drawing;

namespace Welsano.Xiso
{
    public class Freeimage
    {
        /// <summary>
        /// Sets the current directory for the whole process to bindir. Only the XPR0 branch of
        /// Convert switches it again, to its olddir argument.
        /// </summary>
        public Freeimage(string bindir)
        {
			//Change to the alternative file archives
			Directory.SetCurrentDirectory(bindir);

        }
		
		public void Convert(string filename, string olddir)
		{
			Console.WriteLine("\nStart XPR 2 DDS 2 BMP Conversion!"
                + "\nFile: [{0}]\nLib: [{1}]\n", filename, olddir);
			
			//READ the output file
			FileStream xprdata = new FileStream(filename + ".xpr", FileMode.Open, FileAccess.Read);
			StreamReader xprImage = new StreamReader(xprdata);

			// All reads go through BaseStream with explicit byte counts; the StreamReader wrapper
			// itself decodes no text.
			xprImage.BaseStream.Seek(0,System.IO.SeekOrigin.Begin);

			byte[] MagicHeader= new byte[4];
			int sizeread = xprImage.BaseStream.Read(MagicHeader, 0, (MagicHeader.Length));
			string FileType = System.Text.Encoding.ASCII.GetString(MagicHeader,0,MagicHeader.Length);
			
			//Convert only if the output file is a "DDS" Image
			if(FileType.StartsWith("DDS"))
			{
				// Only "DDS" is tested as a prefix, so the fourth magic byte can be anything. Such
				// a file is already loadable by FreeImage and gets no header of its own.
				Console.WriteLine("DDS file format\nConverting to BMP");
				
				// Both streams are closed before FreeImage opens the same file by name and before
				// File.Delete removes it.
				xprImage.Close();
				xprdata.Close();
				
				IntPtr bitmap;
				bitmap = FreeImage.FreeImage_Load(FIF.FIF_DDS, filename + ".xpr", 0);
            	FreeImage.FreeImage_Save(FIF.FIF_BMP, bitmap, filename + ".bmp", 0);
            	FreeImage.FreeImage_Unload(bitmap);

				MagicHeader = null;
				File.Delete(filename + ".xpr");
				ResizeBitmap(filename + ".bmp");

			   	Console.WriteLine("Done DDS 2 BMP Conversion!\n");                
                return;
			} else	
			if(!FileType.Equals("XPR0"))
			{
				// Any magic other than a DDS prefix or exactly "XPR0" ends here without writing a
				// file, and the working directory stays as the constructor left it.
				Console.WriteLine("not an XPR0 file format\nError possible corruption");
                return;
			} else {
				Console.WriteLine("XPR0 magic header");
				
				MagicHeader= new byte[4];
				sizeread = xprImage.BaseStream.Read(MagicHeader, 0, MagicHeader.Length);
				// Each header word is little-endian 32-bit: bytes 00 20 00 00 combine to 0x2000,
				// that is 8192.
				int XPR0_Filesize = (MagicHeader[3] << 24) |(MagicHeader[2] << 16) |(MagicHeader[1] << 8) |(MagicHeader[0] << 0);
				Console.WriteLine("Filesize [" + XPR0_Filesize + "]");
			
	
				MagicHeader= new byte[4];
				sizeread = xprImage.BaseStream.Read(MagicHeader, 0, MagicHeader.Length);
				int XPR0_Headersize = (MagicHeader[3] << 24) |(MagicHeader[2] << 16) |(MagicHeader[1] << 8) |(MagicHeader[0] << 0);
				Console.WriteLine("Headersize [" + XPR0_Headersize + "]");
				
				MagicHeader= new byte[4];
				sizeread = xprImage.BaseStream.Read(MagicHeader, 0, MagicHeader.Length);
				int dwTextureCommon = (MagicHeader[3] << 24) |(MagicHeader[2] << 16) |(MagicHeader[1] << 8) |(MagicHeader[0] << 0);
				Console.WriteLine("dwTextureCommon [" + dwTextureCommon + "]");
				
				MagicHeader= new byte[4];
				sizeread = xprImage.BaseStream.Read(MagicHeader, 0, MagicHeader.Length);
				int dwTextureData = (MagicHeader[3] << 24) |(MagicHeader[2] << 16) |(MagicHeader[1] << 8) |(MagicHeader[0] << 0);
				Console.WriteLine("dwTextureData [" + dwTextureData + "]");
				
				MagicHeader= new byte[4];
				sizeread = xprImage.BaseStream.Read(MagicHeader, 0, MagicHeader.Length);
				int dwTextureLock = (MagicHeader[3] << 24) |(MagicHeader[2] << 16) |(MagicHeader[1] << 8) |(MagicHeader[0] << 0);
				Console.WriteLine("dwTextureLock [" + dwTextureLock + "]");
				
				// The five single-byte fields are only logged; none of them shapes the DDS header
				// written below.
				MagicHeader= new byte[1];
				sizeread = xprImage.BaseStream.Read(MagicHeader, 0, MagicHeader.Length);
				int btTextureMisc1 = MagicHeader[0];
				Console.WriteLine("btTextureMisc1 [" + btTextureMisc1 + "]");
				
				MagicHeader= new byte[1];
				sizeread = xprImage.BaseStream.Read(MagicHeader, 0, MagicHeader.Length);
				int btTextureFormat = MagicHeader[0];
				Console.WriteLine("btTextureFormat [" + btTextureFormat + "]");
				
				MagicHeader= new byte[1];
				sizeread = xprImage.BaseStream.Read(MagicHeader, 0, MagicHeader.Length);
				int btTextureWidth = MagicHeader[0];
				Console.WriteLine("btTextureWidth [" + btTextureWidth + "]");
				
				MagicHeader= new byte[1];
				sizeread = xprImage.BaseStream.Read(MagicHeader, 0, MagicHeader.Length);
				int btTextureHeight = MagicHeader[0];
				Console.WriteLine("btTextureHeight [" + btTextureHeight + "]");
				
				MagicHeader= new byte[1];
				sizeread = xprImage.BaseStream.Read(MagicHeader, 0, MagicHeader.Length);
				int btTextureMisc2 = MagicHeader[0];
				Console.WriteLine("btTextureMisc2 [" + btTextureMisc2 + "]");
				
				
				// Texture data starts at the Headersize offset, counted from the start of the
				// file.
				xprImage.BaseStream.Seek(XPR0_Headersize, System.IO.SeekOrigin.Begin);

	
				MagicHeader= new byte[XPR0_Filesize];
				sizeread = xprImage.BaseStream.Read(MagicHeader, 0, MagicHeader.Length);
	
				FileStream ddsisFile = new FileStream(filename + ".dds", FileMode.Create);
			    BinaryWriter ddsis = new BinaryWriter(ddsisFile);
			    
				// The DDS header is built only from constants: the "DDS " magic, twenty 32-bit
				// words, the "DXT1" code and ten more words. That is 4 + 80 + 4 + 40 = 128 bytes,
				// so the texture data starts at byte 128. BinaryWriter stores each word
				// little-endian and each of these ASCII chars as one byte.
				char[] DDS_mag = new char[4] {'D', 'D', 'S', ' '};
				ddsis.Write(DDS_mag, 0, 4);
				ddsis.Write((UInt32)124);
				ddsis.Write((UInt32)0x81007);
				ddsis.Write((UInt32)128);
				ddsis.Write((UInt32)128);
				ddsis.Write((UInt32)8192);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)32);
				ddsis.Write((UInt32)4);
				char[] DDSD_DXT1 = new char[4] {'D', 'X', 'T', '1'};
				ddsis.Write( DDSD_DXT1, 0, 4);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				ddsis.Write((UInt32)0);
				
				ddsis.BaseStream.Write(MagicHeader,0, MagicHeader.Length);
				
				// All four handles are closed first, so the .dds is complete on disk before
				// FreeImage reads it.
				xprImage.Close();
				xprdata.Close();
				ddsis.Close();
				ddsisFile.Close();
				
				IntPtr bitmap;
				bitmap = FreeImage.FreeImage_Load(FIF.FIF_DDS, filename + ".dds", 0);
            	FreeImage.FreeImage_Save(FIF.FIF_BMP, bitmap, filename + ".bmp", 0);
            	FreeImage.FreeImage_Unload(bitmap);
            	
            	
				MagicHeader = null;
				DDS_mag = null;
				DDSD_DXT1 = null;
				File.Delete(filename + ".xpr");
				File.Delete(filename + ".dds");
				ResizeBitmap(filename + ".bmp");
			   	
			   	
			   	// Only this branch switches back to olddir; the DDS and error branches return with
			   	// the directory still set to bindir.
			   	Console.WriteLine("Done XPR 2 DDS 2 BMP Conversion!\n");
			   	//Change back to the working directory 
				Directory.SetCurrentDirectory(olddir);
            }
		}
        
        /// <summary>
        /// Redraws the bitmap scaled to 128 by 128 pixels in 24-bit RGB and replaces the file
        /// through a temporary copy. For "x.iso.bmp" the copy is "x.iso.bmp1.bmp", which is then
        /// moved over the original name.
        /// </summary>
        private void ResizeBitmap(string filename)
        {
			try 
			{
            	//resize the bmp to 128x128
			Image imgBefore = Image.FromFile(filename);	
            Image imgAfter = new Bitmap(128, 128, System.Drawing.Imaging.PixelFormat.Format24bppRgb);  
        
	            using (Graphics g = Graphics.FromImage(imgAfter))  
                   g.DrawImage(imgBefore, 0, 0, 128, 128);  
        
                imgAfter.Save(filename + "1.bmp", System.Drawing.Imaging.ImageFormat.Bmp);  
                imgAfter.Dispose();
                // imgBefore is disposed before File.Delete, because an Image from Image.FromFile
                // keeps its file open until it is disposed.
                imgBefore.Dispose();
                File.Delete(filename);
                
                File.Move(filename + "1.bmp", filename);
             
            } catch (Exception) {
                // Failures show only on the console. The caller cannot tell, and the unscaled
                // bitmap or the temporary copy may be left behind.
                Console.WriteLine("Error Resizing BMP!\n"); 
                return;
            }
		}
    }
}
