/*
 * Holds one title's listing data, with sizes in MB. Xbe and Directory split path at its last
 * slash, so F:/Games/X/default.xbe gives default.xbe and F:/Games/X/.
 */
using System;

namespace Welsano.Core {
[System.Serializable] public struct GameInfo
{
  public string name;
  public string id;
  public long size;
  public long space;
  public string path;
  public string region;
  public long nbFolders;
  public long nbFiles;
	
	public string SizeMB() { return size.ToString(); }
  
  public string SpaceMB() { return space.ToString(); }
	
	public string Xbe() { return path.Substring(path.LastIndexOf('/')+1); }
	
	public string Directory() { return path.Substring(0,path.LastIndexOf('/')+1); } 

}
}
