/*
 * Declares P/Invoke bindings to the native FreeImage library to load, save and unload bitmaps by
 * format code; the enum lists only the BMP and DDS codes the converter uses.
 */
using System.Runtime.InteropServices;
namespace FreeImageAPI 
{
	public enum FIF {
		FIF_BMP = 0,
		FIF_DDS = 24
	}

	public class FreeImage {
		[DllImport("FreeImage.dll", CharSet = CharSet.Ansi)]
        public static extern System.IntPtr FreeImage_Load(FIF format, string filename, int flags);

        [DllImport("FreeImage.dll", CharSet = CharSet.Ansi)]
        public static extern void FreeImage_Unload(System.IntPtr handle);
        
        [DllImport("FreeImage.dll", CharSet = CharSet.Ansi)]
        public static extern bool FreeImage_Save(FIF format, System.IntPtr handle, string filename, int flags);
	}
}
