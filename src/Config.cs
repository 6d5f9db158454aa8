/*
 * Loads every Xbox connection and three global flags through ConfigXml in the constructor, and
 * Save rewrites all of config.xml from the in-memory array. The Xbox in use is marked only by the
 * active flags, which SetDefaultToActive copies from the default flags. Every *Active method reads
 * the entry that GetIndexActive picks. SaveFreeSpaceActive merges drive figures into that entry
 * and saves at once.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;

namespace Welsano {

/* Xbox connections and global options, read from and saved to config.xml through ConfigXml */
public class Config
{
  /// <summary>
  /// Positions here are the slots of each freespace array (C, E, F, then G). Save labels slot j
  /// with Drives[j], so a freespace array holds at most four entries.
  /// </summary>
  private static string[] Drives = { "C", "E", "F", "G" };

  /// <summary>
  /// A struct: xboxs[i].field = ... changes the array element in place, while copying an element
  /// out gives separate fields that still share the freespace array.
  /// </summary>
  public struct Xbox
  {
    public int id;
    public bool defaut;
    public bool active;
    public string name;
    public string ip;
    public int port;
    public string username;
    public string password;
    public string dir;
    public string xbmc;
    public bool Gdrive;
    public string[] freespace;   // C, E, F (G) as the drive labels show them: "123 MB"
  }

  public Xbox[] xboxs;
  public bool cachetitles;
  public bool ftpverbose;
  public bool cachesavemanager;

  public Config()
  {
    ConfigXml xml = new ConfigXml();
    xml.ConfigOpen();
    ArrayList names = xml.GetAllXboxName();
    xboxs = new Xbox[names.Count];
    for (int i = 0; i < names.Count; i++) {
      // Loads the named entry into xml's properties, so it must run before the reads below.
      xml.GetFtpConfigForXboxNamed((string) names[i]);
      xboxs[i].id = xml.id;
      xboxs[i].defaut = xml.Defaut;
      xboxs[i].name = (string) names[i];
      xboxs[i].ip = xml.IP;
      xboxs[i].port = xml.Port;
      xboxs[i].username = xml.User;
      xboxs[i].password = xml.Password;
      xboxs[i].dir = xml.Dir;
      xboxs[i].xbmc = xml.XBMCDir;
      xboxs[i].Gdrive = xml.UseGdrive;
      xboxs[i].freespace = xml.GetFreeSpace((string) names[i]);
    }
    cachetitles = xml.GetGlobalCacheTitle();
    ftpverbose = xml.GetGlobalFtp();
    cachesavemanager = xml.GetGlobalCacheSaveManager();
    xml.ConfigClose();
  }

  public void SetDefaultToActive()
  {
    for (int i = 0; i < xboxs.Length; i++) xboxs[i].active = xboxs[i].defaut;
  }

  /// <summary>
  /// The first active entry wins. With none active, or an empty array, it returns 0, and the
  /// getters below then index xboxs[0].
  /// </summary>
  public int GetIndexActive()
  {
    for (int i = 0; i < xboxs.Length; i++) if (xboxs[i].active) return i;
    return 0;
  }

  public int GetIndexByName(string name)
  {
    for (int i = 0; i < xboxs.Length; i++) if (xboxs[i].name.Equals(name)) return i;
    return -1;
  }

  public string GetNameActive()
  {
    return xboxs[GetIndexActive()].name;
  }

  public string[] GetDirectoryActive()
  {
    // Entries are kept as written: "F:/,G:/Games/" gives {"F:/", "G:/Games/"}, and spaces after
    // commas stay in the names.
    return xboxs[GetIndexActive()].dir.Split(',');
  }

  public string[] GetFreeSpaceActive()
  {
    return xboxs[GetIndexActive()].freespace;
  }

  /* rootspace: the drive lines of LIST / (drive at token 24, free MB at token 26) */
  public void SaveFreeSpaceActive(string[] rootspace)
  {
    int index = GetIndexActive();
    string[] freespace = new string[xboxs[index].Gdrive ? 4 : 3];
    for (int i = 0; i < freespace.Length; i++) {
      freespace[i] = "0 MB";
      // Drives missing from the listing keep their previous figure, and slots with no previous
      // value get "0 MB".
      if (xboxs[index].freespace != null && i < xboxs[index].freespace.Length) freespace[i] = xboxs[index].freespace[i];
    }
    foreach (string ritem in rootspace) {
      // Split(' ') keeps the empty strings between repeated spaces, so the positions depend on
      // exact padding: "drwxrwxrwx", 23 spaces, "1 C:  497" puts C: at token 24 and 497 at token
      // 26.
      string[] items = ritem.Split(' ');
      int drive = Array.IndexOf(Drives, items[24].TrimEnd(':'));
      // Unknown drives give -1 and are skipped; G (index 3) is dropped when only three slots
      // exist.
      if (drive >= 0 && drive < freespace.Length) freespace[drive] = items[26] + " MB";
    }
    xboxs[index].freespace = freespace;
    Save();
  }

  /* config.xml in the schema of ConfigXml's default file */
  public void Save()
  {
    StringWriter sw = new StringWriter();
    XmlTextWriter writer = new XmlTextWriter(sw);
    writer.Formatting = Formatting.Indented;
    writer.Indentation = 1;
    writer.IndentChar = '\t';
    writer.WriteProcessingInstruction("xml", "version=\"1.0\"");
    writer.WriteStartElement("Xbgmsharp");
    writer.WriteStartElement("Connection");
    for (int i = 0; i < xboxs.Length; i++) {
      writer.WriteStartElement("Xbox");
      // IDs are renumbered by position ("001", "002", ...), so the id read in the constructor is
      // not written back.
      writer.WriteAttributeString("ID", (i + 1).ToString("000"));
      writer.WriteAttributeString("Default", xboxs[i].defaut ? "true" : "false");
      writer.WriteAttributeString("Name", xboxs[i].name);
      writer.WriteElementString("IP", xboxs[i].ip);
      writer.WriteElementString("Port", xboxs[i].port.ToString());
      writer.WriteElementString("User", xboxs[i].username);
      writer.WriteElementString("Pass", xboxs[i].password);
      writer.WriteElementString("Directory", xboxs[i].dir);
      writer.WriteElementString("Xbmc", xboxs[i].xbmc);
      writer.WriteElementString("Gdrive", xboxs[i].Gdrive ? "true" : "false");
      if (xboxs[i].freespace != null) {
        for (int j = 0; j < xboxs[i].freespace.Length; j++) {
          writer.WriteStartElement("Freespace");
          writer.WriteAttributeString("Drive", Drives[j]);
          writer.WriteString(xboxs[i].freespace[j]);
          writer.WriteEndElement();
        }
      }
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
    writer.WriteStartElement("Global");
    writer.WriteElementString("CacheTitle", cachetitles ? "true" : "false");
    writer.WriteElementString("FtpVerbose", ftpverbose ? "true" : "false");
    writer.WriteElementString("CacheSaveManager", cachesavemanager ? "true" : "false");
    writer.WriteEndElement();
    writer.WriteEndElement();
    writer.Flush();
    writer.Close();
    // The writer was flushed and closed above, so sw holds the complete document before it is
    // handed over.
    new ConfigXml().WriteConfig(sw.ToString() + "\n");
  }
}
}
