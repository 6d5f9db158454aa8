/*
 * Reads and writes config.xml, an XML file of Xbox FTP connection entries under Connection plus a
 * Global block of boolean flags. The constructor writes a default file when none exists.
 * ConfigOpen then loads the file into an XmlDocument that every query method reads, so it must be
 * called before them, and ConfigClose releases the read stream. The display and lookup methods
 * walk the children of the first Connection element and read each entry's ID, Default and Name
 * attributes by position. GetFtpConfigForXboxNamed copies the chosen entry's settings into the
 * public fields, and WriteConfig replaces the whole file with caller-supplied text.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace Welsano {

public class ConfigXml
{
  XmlDocument xmldoc;
  FileStream fs;
  // "config.xml"
  private static string XmlFile="config.xml";
  /// <summary>
  /// GetFtpConfigForXboxNamed fills these from the matched entry; they keep their previous values
  /// when no entry matches.
  /// </summary>
  public bool defaut;
  public int id;
  public string ip;
  public int port;
  public string username;
  public string password;
  public string dir;
  public string xbmcdir;
  public bool Gdrive;

 	public ConfigXml()
	  {
	  	// Only a missing file triggers the default; an existing file is not checked or overwritten
	  	// here.
	  	if(!File.Exists(XmlFile)) { 
			  WriteDefaultConfig();
			  }
	 	}

public string Password
     {get {return password;}
      set {password=value;}}
public string User
     {get {return username;}
      set {username=value;}}
public string IP
     {get {return ip;}
      set {ip=value;}}
public string Dir
     {get {return dir;}
	  set {dir=value;}}
public int Port
     {get {return port;}
      set {port=value;}}
public bool UseGdrive
     {get {return Gdrive;}
      set {Gdrive=value;}}
public string XBMCDir
     {get {return xbmcdir;}
      set {xbmcdir=value;}}
public bool Defaut
     {get {return defaut;}
      set {defaut=value;}}

  public void ConfigOpen(){
  // The stream stays open until ConfigClose; FileShare.ReadWrite does not block other openers from
  // writing the file while it is open.
  fs = new FileStream(XmlFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
  xmldoc = new XmlDocument();
  // With a null resolver, external resources such as DTDs are not fetched during loading.
  xmldoc.XmlResolver = null;
  xmldoc.Load(fs);
  }

  public void ConfigClose(){
  fs.Close();
  }

  
  /// <summary>
  /// Assumes at least one Global element and prints every child of the first one with its text.
  /// </summary>
  public void DisplayGlobal()
  {
  XmlNodeList node = xmldoc.GetElementsByTagName("Global");
  Console.WriteLine("Here is the list of Connection: {0}\n",node[0].ChildNodes.Count);
    for(int i = 0; i < node[0].ChildNodes.Count; i++)
  {
    Console.WriteLine("Name: {0}\tValue: {1}", node[0].ChildNodes[i].Name, node[0].ChildNodes[i].InnerText);
    Console.WriteLine();
  }
  }
  
  public void DisplayXbox()
  {
  // Entries are the children of the first Connection element. Attributes are read by index, so
  // each entry needs ID, Default and Name in that order, as the default file writes them.
  XmlNodeList xbox = xmldoc.GetElementsByTagName("Connection");
  Console.WriteLine("Here is the list of Connection: {0}\n", xbox[0].ChildNodes.Count);
  XmlNode child = xbox[0].FirstChild;
    for (int i = 0; i < xbox[0].ChildNodes.Count; i++) {
		XmlAttributeCollection attrcol = child.Attributes;
		Console.Write("Id: {0}\tDefault: {1}\tXboxName: {2}\n", attrcol[0].Value, attrcol[1].Value, attrcol[2].Value);
    if(child.HasChildNodes) {
      Console.WriteLine("In Xbox ChildNodes.Count: {0}",child.ChildNodes.Count);
      for(int j = 0; j < child.ChildNodes.Count; j++) {      
      // Pass element text is masked as four asterisks; every other value prints as stored.
      Console.WriteLine("Name: {0}\tValue: {1}", child.ChildNodes[j].Name, child.ChildNodes[j].Name.Equals("Pass") ? "****" : child.ChildNodes[j].InnerText);
    	}
    } 
    Console.WriteLine();
    child = child.NextSibling;
 	}
  }
  
/// <summary>
/// Returns the value of the last CacheSaveManager element anywhere in the document, or false when
/// there is none. Convert.ToBoolean accepts only true or false text in any case and throws
/// FormatException otherwise. The next two methods follow the same pattern for CacheTitle and
/// FtpVerbose.
/// </summary>
public bool GetGlobalCacheSaveManager()
{
  XmlNodeList node = xmldoc.GetElementsByTagName("CacheSaveManager");
  bool temp=false;
  for(int i = 0; i < node.Count; i++)
	{
    Console.WriteLine("Name: {0}\tValue: {1}", node[i].Name, node[i].InnerText);
		temp=Convert.ToBoolean(node[i].InnerText);
    }
    return(temp);
}

public bool GetGlobalCacheTitle()
{
  XmlNodeList node = xmldoc.GetElementsByTagName("CacheTitle");
  bool temp=false;
  for(int i = 0; i < node.Count; i++)
	{
    Console.WriteLine("Name: {0}\tValue: {1}", node[i].Name, node[i].InnerText);
		temp=Convert.ToBoolean(node[i].InnerText);
    }
    return(temp);
}

public bool GetGlobalFtp()
{
  XmlNodeList node = xmldoc.GetElementsByTagName("FtpVerbose");
  bool temp=false;
  for(int i = 0; i < node.Count; i++)
	{
    Console.WriteLine("Name: {0}\tValue: {1}", node[i].Name, node[i].InnerText);
		temp=Convert.ToBoolean(node[i].InnerText);
    }
    return(temp);
}

  public ArrayList GetAllXboxName() {
  XmlNodeList xbox = xmldoc.GetElementsByTagName("Connection");
  Console.WriteLine("They are {0} Connection.",xbox[0].ChildNodes.Count);
  XmlNode child = xbox[0].FirstChild;
  ArrayList xboxname=new ArrayList();
    for (int i = 0; i < xbox[0].ChildNodes.Count; i++) {
		XmlAttributeCollection attrcol = child.Attributes;
		Console.Write("Id: {0}\tDefault: {1}\tXboxName: {2}", attrcol[0].Value, attrcol[1].Value, attrcol[2].Value);
      // Collects the third attribute, the entry name, in document order.
      xboxname.Add(attrcol[2].Value);
		  Console.WriteLine();
		  child = child.NextSibling;
 	}
    return(xboxname);
  }

  /// <summary>
  /// Returns the name of the first entry whose Default attribute parses as true and that has child
  /// elements. When no entry qualifies, it returns the name of the last entry examined, or an empty
  /// string when Connection has no children.
  /// </summary>
  public string GetDefaultXboxName()
  {

	XmlNodeList xbox = xmldoc.GetElementsByTagName("Connection");
	Console.WriteLine("Here is the list of Connection: {0}\n", xbox[0].ChildNodes.Count);
	XmlNode child = xbox[0].FirstChild;
	bool defaut=false;
	string xboxname=String.Empty;
    for (int i = 0; i < xbox[0].ChildNodes.Count; i++) {
      XmlAttributeCollection attrcol = child.Attributes;
      Console.Write("Id: {0}\tDefault: {1}\tXboxName: {2}\n", attrcol[0].Value, attrcol[1].Value, attrcol[2].Value);
			defaut = Convert.ToBoolean(attrcol[1].Value);
			xboxname = attrcol[2].Value;
      // An entry marked default but without children is passed over, and the search continues.
      if(child.HasChildNodes & (defaut == true)) {
				return(xboxname);
      } 
      Console.WriteLine();
      child = child.NextSibling;
 	}
    return(xboxname);
  }

/// <summary>
/// Scans every entry instead of stopping at the first match, so with duplicate names the last
/// match's values win. Unknown child elements are ignored, and Port and Gdrive text must parse or
/// the conversion throws.
/// </summary>
public void GetFtpConfigForXboxNamed(string xboxname)
  {
  XmlNodeList xbox = xmldoc.GetElementsByTagName("Connection");
  XmlNode child = xbox[0].FirstChild;
    for (int i = 0; i < xbox[0].ChildNodes.Count; i++) {
    XmlAttributeCollection attrcol = child.Attributes;
    if(child.HasChildNodes & attrcol[2].Value.Equals(xboxname)) {
      Console.Write("Id: {0}\tDefault: {1}\tXboxName: {2}\n", attrcol[0].Value, attrcol[1].Value, attrcol[2].Value);
      defaut = Convert.ToBoolean(attrcol[1].Value);
      // The ID attribute must be numeric text; a leading-zero value such as 001 becomes 1.
      id = Convert.ToInt32(attrcol[0].Value);
      for(int j = 0; j < child.ChildNodes.Count; j++) {      
      Console.WriteLine("Name: {0}\tValue: {1}", child.ChildNodes[j].Name, child.ChildNodes[j].Name.Equals("Pass") ? "****" : child.ChildNodes[j].InnerText);
			if(child.ChildNodes[j].Name.Equals("IP")) {
			IP = child.ChildNodes[j].InnerText;
			}
			if(child.ChildNodes[j].Name.Equals("Port")) {
			Port = Convert.ToInt32(child.ChildNodes[j].InnerText);
			}
			if(child.ChildNodes[j].Name.Equals("User")) {
			User = child.ChildNodes[j].InnerText;
			}
			if(child.ChildNodes[j].Name.Equals("Pass")) {
			Password = child.ChildNodes[j].InnerText;
			}
			if(child.ChildNodes[j].Name.Equals("Directory")) {
			Dir = child.ChildNodes[j].InnerText;
			}
      if(child.ChildNodes[j].Name.Equals("Xbmc")) {
			XBMCDir = child.ChildNodes[j].InnerText;
			}
			if(child.ChildNodes[j].Name.Equals("Gdrive")) {
			Gdrive = Convert.ToBoolean(child.ChildNodes[j].InnerText);
			}
  	  }
        
    } 
	  child = child.NextSibling;
 	}
	Console.WriteLine();
 }
  
  /// <summary>
  /// Gathers the text of every child element that carries attributes under the entries with the
  /// given name. In the default file only the Freespace elements have attributes, giving one value
  /// such as 0 MB per drive. Returns null rather than an empty array when nothing is found.
  /// </summary>
  public string[] GetFreeSpace(string xboxname) {
    ArrayList tmpfreespace=new ArrayList();
    XmlNodeList xbox = xmldoc.GetElementsByTagName("Connection");
    XmlNode child = xbox[0].FirstChild;
    for (int i = 0; i < xbox[0].ChildNodes.Count; i++) {
      XmlAttributeCollection attrcol = child.Attributes;
      if(child.HasChildNodes & attrcol[2].Value.Equals(xboxname)) {
        for(int j = 0; j < child.ChildNodes.Count; j++) {      
          Console.WriteLine("Name: {0}\tValue: {1}", child.ChildNodes[j].Name, child.ChildNodes[j].Name.Equals("Pass") ? "****" : child.ChildNodes[j].InnerText);
		      if(child.ChildNodes[j].Attributes.Count != 0) {
            XmlAttributeCollection attrcol2 = child.ChildNodes[j].Attributes;
            // Prints the element's first attribute, which is the drive letter in Freespace
            // elements.
            Console.WriteLine("Drive: {0}\tSpace: {1}", attrcol2[0].Value, child.ChildNodes[j].InnerText);
			      tmpfreespace.Add(child.ChildNodes[j].InnerText);
          }
        }
      }
      Console.WriteLine();
      child = child.NextSibling;
    }
    if(tmpfreespace.Count > 0) { return (string[]) tmpfreespace.ToArray(typeof(string)); }
    return null;
	}
  
public void WriteDefaultConfig() {

// Template for a fresh install: one default entry with FTP settings and three Freespace drives,
// plus the Global flags that the getters above read.
string tmpconf = @"<?xml version=""1.0""?>
<Xbgmsharp>
	<Connection>
		<Xbox ID=""001"" Default=""true"" Name=""My Xbox"">
			<IP>10.0.0.3</IP>
			<Port>21</Port>
			<User>xbox</User>
			<Pass>xbox</Pass>
			<Directory>F:/,G:/Games/</Directory>
			<Xbmc>E:/XBMC/default.xbe</Xbmc>
			<Gdrive>false</Gdrive>
			<Freespace Drive=""C"">0 MB</Freespace>
			<Freespace Drive=""E"">0 MB</Freespace>
			<Freespace Drive=""F"">0 MB</Freespace>
		</Xbox>
	</Connection>
	<Global>
		<CacheTitle>false</CacheTitle>
		<FtpVerbose>true</FtpVerbose>
		<CacheSaveManager>true</CacheSaveManager>
	</Global>
</Xbgmsharp>
";

    // A StreamWriter opened on a path creates or truncates the file, so the template replaces any
    // existing content.
    StreamWriter writer = new StreamWriter(XmlFile);
    writer.Write(tmpconf);
    writer.Flush();
    writer.Close();
    writer = null;
    Console.WriteLine(tmpconf);
    
}

/// <summary>
/// Writes conf verbatim with no XML check, so a later ConfigOpen throws while loading if the text
/// is not well-formed.
/// </summary>
public void WriteConfig(string conf) {
 
    StreamWriter writer = new StreamWriter(XmlFile);
    writer.Write(conf);
    writer.Flush();
    writer.Close();
    writer = null;
    Console.WriteLine("Configuration written to " + XmlFile);
}

  

}
}
