/*
 * Walks a directory tree, printing each file's size and a per-directory total, then prints the
 * file count and grand total. It then creates a fixed output file, if none exists, holding a 64
 * KiB zero block followed by one 2048-byte header sector. The directory walk and the header writer
 * share only the static counters: the scan results are printed but not written into the output.
 * The totals are static and never reset, so repeated calls keep adding to them.
 */
using System;
using System.IO;

namespace Welsano.Xiso
{
    /// <summary>
    /// Derives from FileSystemInfo, so it must override that type's abstract members, below.
    /// </summary>
    class XisoCreateClass : System.IO.FileSystemInfo
  {
    /// <summary>
    /// Static, so the counters are shared by every instance; the new instance made in calculate
    /// fills the same totals that calculate prints.
    /// </summary>
    static long totsize = 0;
    static long totFilesize = 0;
    /// <summary>
    /// totFilesize and totDirsize are reset after each directory, so they only ever hold one
    /// directory's own files.
    /// </summary>
    static long totDirsize = 0;
    static long totFile = 0;
    private FileStream xisofs;
    private StreamWriter xisoWriter;
    static string fileName = @"J:\test-xiso.iso";
    static string XBGMVERSION = "0.7";
    static int VERSION_LENGTH = 3;
    static string XISO_HEADER_DATA = "MICROSOFT*XBOX*MEDIA";
    static int XISO_HEADER_DATA_LENGTH = 20;
    /// <summary>
    /// The header starts 64 KiB into the file, after the zero block written first.
    /// </summary>
    static int XISO_HEADER_OFFSET = 65536;
    static int XISO_FILE_MODULUS = 65536;
    static int XISO_ROOT_DIRECTORY_SECTOR = 264;
    static int XISO_OPTIMIZED_TAG_OFFSET = 31337;
    static string XISO_OPTIMIZED_TAG = "WELSANO" + XBGMVERSION;
    static int XISO_OPTIMIZED_TAG_LENGTH = 8 + VERSION_LENGTH;
    static int XISO_OPTIMIZED_TAG_LENGTH_MIN = 7;
    static int XISO_ATTRIBUTES_SIZE = 1;
    static int XISO_FILENAME_LENGTH_SIZE = 1;
    static int XISO_TABLE_OFFSET_SIZE = 2;
    static int XISO_SECTOR_OFFSET_SIZE = 4;
    static int XISO_DIRTABLE_SIZE = 4;
    static int XISO_FILESIZE_SIZE = 4;
    static int XISO_DWORD_SIZE = 4;
    static int XISO_FILETIME_SIZE = 8;
    static int XISO_SECTOR_SIZE = 2048;
    /// <summary>
    /// 1992 fills out the header sector: 20 + 4 + 4 + 8 + 1992 + 20 = 2048, matching
    /// XISO_SECTOR_SIZE.
    /// </summary>
    static int XISO_UNUSED_SIZE = 1992;
    static int XISO_FILENAME_OFFSET = 14;
    static int XISO_FILENAME_LENGTH_OFFSET = XISO_FILENAME_OFFSET - 1;
    static int XISO_FILENAME_MAX_CHARS = 255;
    static int XISO_ATTRIBUTE_RO = 1;
    static int XISO_ATTRIBUTE_HID = 2;
    static int XISO_ATTRIBUTE_SYS = 4;
    static int XISO_ATTRIBUTE_DIR = 16;
    static int XISO_ATTRIBUTE_ARC = 32;
    static int XISO_ATTRIBUTE_NOR = 128;
    static int XISO_PAD_BYTE = 255;
    static int XISO_PAD_SHORT = 65535;
    static string XISO_MEDIA_ENABLE = "\u00e8\u00ca\u00fd\u00ff\u00ff\u0085\u00c0}";
    static int XISO_MEDIA_ENABLE_BYTE = 235;
    static int XISO_MEDIA_ENABLE_LENGTH = 8;
    static int XISO_MEDIA_ENABLE_BYTE_POS = 7;
      
     public void calculate (string args)
    {

        // A fresh instance is enough because displayFileInfo only updates static state.
        XisoCreateClass sizer = new XisoCreateClass();
        System.Console.WriteLine();
        sizer.displayFileInfo(args);
        System.Console.WriteLine();
        System.Console.WriteLine("----------------------");
        System.Console.WriteLine("Total File = {0} Size = {1}", totFile, totsize);
        System.Console.WriteLine("----------------------");
     
      
      // An existing file is left untouched, so the header is written only on the first run against
      // this path.
      if(!File.Exists( fileName )) {
            // This local BinaryWriter hides the xisofs field of the same name; the field is not
            // used here.
            BinaryWriter xisofs = new BinaryWriter( File.Open( fileName, FileMode.Create ));
            try {

              byte[] defaultData = new byte[XISO_HEADER_OFFSET];
              xisofs.Write(defaultData, 0, XISO_HEADER_OFFSET);
              // The header text is written twice, at the start and end of the sector.
              xisofs.Write(System.Text.Encoding.ASCII.GetBytes(XISO_HEADER_DATA));
              
              defaultData = new byte[XISO_SECTOR_OFFSET_SIZE];
              xisofs.Write(defaultData, 0, XISO_SECTOR_OFFSET_SIZE);
              
              defaultData = new byte[XISO_DIRTABLE_SIZE];
              xisofs.Write(defaultData, 0, XISO_DIRTABLE_SIZE);
        
          
          DateTime localTime = DateTime.Now;
          // ToFileTime gives a Windows FILETIME, 100-nanosecond ticks since 1601 UTC, and
          // BinaryWriter stores it as 8 little-endian bytes.
          long localStamp = localTime.ToFileTime();  
          xisofs.Write(localStamp);

          defaultData = new byte[XISO_UNUSED_SIZE];
          xisofs.Write(defaultData, 0, XISO_UNUSED_SIZE);
          xisofs.Write(System.Text.Encoding.ASCII.GetBytes(XISO_HEADER_DATA));
            
            } catch(EndOfStreamException caught) {
              System.Console.WriteLine("{0} caught and ignored. Using default values.", caught.GetType().Name); 
            }
            finally {
              // Closing the writer also closes the file stream it wraps.
              xisofs.Close();
            }
        } //if exists
     
    }

   
     protected void displayFileInfo(string path)
          {

        try
        {
          //check whether is valid
          if(!System.IO.Directory.Exists(path)) 
            Console.WriteLine("invalid path");
          else 
          {
            
           
            try
            {
              //cycle and loop to calculate file size in a directory
              string[] files = System.IO.Directory.GetFiles(path);
              for(int i=0;i<files.Length;i++)
              {
                if (System.IO.File.Exists(files[i]))
                {
                  // This path is a file
                  System.IO.FileInfo fi = new System.IO.FileInfo(files[i]);
                  // Each file adds its length to both the grand total and this directory's running
                  // sum.
                  totsize += fi.Length;
                  totFilesize += fi.Length;
                  totFile++;

                  System.Console.WriteLine("FILE: "+ files[i] + " : Size>"+ fi.Length);
                              
                }
              }
              totDirsize += totFilesize;
              System.Console.WriteLine("DIR: "+ path + " : Size>"+ totDirsize);
              // With files of 100 and 50 bytes, DIR prints 150 and both sums drop back to 0, so
              // subdirectory sizes are never included in a parent's figure.
              totFilesize=totDirsize=0;
              
            }
              //catch NotSupportedException
            catch(NotSupportedException e3)
            {  Console.WriteLine("Error1:" + e3.Message); }
            

            try
            {
              //use loop to open subfolder information
              string[] dirs = System.IO.Directory.GetDirectories(path);
              for(int i=0;i<dirs.Length;i++)
              { 
                Console.WriteLine("");Console.WriteLine("DIRECTORY CHANGED:" + dirs[i]);
                // Recursion is depth-first. Each call has its own catch, so an access error in one
                // subdirectory skips only that subtree.
                displayFileInfo(dirs[i]);//subfolder recursion call (take first subdir and call it self) att end o method it recurse folder again
                }
            }
            //catch NotSupportedException
            catch(NotSupportedException e4)
            {Console.WriteLine("Error2:" + e4.Message); }
          }
        }
        //catch UnauthorizedAccessException
        catch(UnauthorizedAccessException e2)
        {  Console.WriteLine("Error:" + e2.Message); }
        
      }

    // Unimplemented abstract methods.
    public override void Delete()
    {
    }

    /// <summary>
    /// Always reports true, whatever path is involved.
    /// </summary>
    public override bool Exists
    { get { return true; } }

    /// <summary>
    /// Returns a fixed string, not the name of any scanned path.
    /// </summary>
    public override string Name
    { get { return ""; } }

  }
}
