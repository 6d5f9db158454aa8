/*
 * Keeps save.xml, a list of saved games, each with zero or more profiles. For reading, SaveOpen
 * loads the document, after which DisplayGame and GetAllXboxGame walk the children of the first
 * Save element and read attributes by position. Every write method rebuilds the whole file. Save
 * opens a fresh writer and starts the root and Save elements, the caller writes Game elements, and
 * Close ends both elements and closes the file, so Save and Close must be paired around each
 * write.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using Welsano.Core;

namespace Welsano {
public class SaveXml
{
  XmlTextWriter writer;
  XmlDocument xmldoc;
  FileStream fs;
  private static string XmlFile="save.xml";
  public string name;
  public string id;

 	public SaveXml()
	  {
	  	// Builds a one-game sample file only when none exists.
	  	if(!File.Exists(XmlFile)) { 
			  WriteDefaultConfig();
			  }
	 	}

  public void SaveOpen(){
  // The read stream stays open until SaveClose; writes do not use it and go through a new
  // XmlTextWriter instead.
  fs = new FileStream(XmlFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
  xmldoc = new XmlDocument();
  xmldoc.XmlResolver = null;
  xmldoc.Load(fs);
  }

  public void SaveClose(){
  fs.Close();
  }

  public void DisplayGame()
  {
  XmlNodeList node = xmldoc.GetElementsByTagName("Save");
  Console.WriteLine("Here is the list of Save Game: {0}\n",node[0].ChildNodes.Count);
  XmlNode child = node[0].FirstChild;
    for (int i = 0; i < node[0].ChildNodes.Count; i++) {
    	 XmlAttributeCollection attrcol = child.Attributes;
      // Attributes are read by index, so each Game needs ID then Name, and each Profil needs Dir
      // then Name, in that order.
      Console.Write("Id: {0}\tGameName: {1}\n", attrcol[0].Value, attrcol[1].Value);
    if(child.HasChildNodes) {
      Console.WriteLine("In Game ChildNodes.Count: {0}",child.ChildNodes.Count);
      for(int j = 0; j < child.ChildNodes.Count; j++) {      
      attrcol = child.ChildNodes[j].Attributes; 
      Console.WriteLine("Profil_Id: {0}\tProfil_Name: {1}", attrcol[0].Value, attrcol[1].Value);
    	}
    } Console.WriteLine();
    child = child.NextSibling;
 	}
  return;
  }

   /// <summary>
   /// Returns one SaveInfo per child of the first Save element, with profiles flattened into
   /// alternating Dir and Name strings; games without profiles get a null list.
   /// </summary>
   public SaveInfo[] GetAllXboxGame() {
    XmlNodeList xml = xmldoc.GetElementsByTagName("Save");
    XmlNode child = xml[0].FirstChild;
    SaveInfo[] mySaveInfo = new SaveInfo[xml[0].ChildNodes.Count];
    int count=0;
    for(int i = 0 ; i < xml[0].ChildNodes.Count; i++) {
	  	ArrayList tmparray=new ArrayList();
		  XmlAttributeCollection attrcol = child.Attributes;
      if(child.HasChildNodes) {
      for(int j = 0 ; j < child.ChildNodes.Count; j++) {
      XmlAttributeCollection attrcol2 = child.ChildNodes[j].Attributes;
        tmparray.Add(attrcol2[0].Value);
        tmparray.Add(attrcol2[1].Value);
      }} else { tmparray = null; }
		  SaveInfo game = new SaveInfo(attrcol[1].Value,attrcol[0].Value,tmparray);
      // game is never null here, so count ends equal to the number of children and the trimmed
      // copy has the same length.
      if (game != null) { mySaveInfo[count++] = game; }
      child = child.NextSibling;
    }
    SaveInfo[] MyTempSaveInfo = new SaveInfo[count];
    Array.Copy(mySaveInfo, 0 ,MyTempSaveInfo, 0, count);
    mySaveInfo=null;
    return MyTempSaveInfo;
  }

/// <summary>
/// Rewrites the file from the array. profil must hold Dir and Name pairs, because the loop steps by
/// two and reads j+1.
/// </summary>
public void SaveAll(SaveInfo[] MySaveInfo)
{
	  Save();
      for (int i = 0; i < MySaveInfo.Length; i++) {
		writer.WriteStartElement("Game");
		writer.WriteAttributeString("ID",MySaveInfo[i].Id);
		writer.WriteAttributeString("Name",MySaveInfo[i].Name);
		if((MySaveInfo[i].profil != null) && (MySaveInfo[i].profil.Count != 0)) {
			for(int j=0 ; j < MySaveInfo[i].profil.Count; j+=2) {
				writer.WriteStartElement("Profil");
				writer.WriteAttributeString("Dir",MySaveInfo[i].profil[j].ToString());
				writer.WriteAttributeString("Name",MySaveInfo[i].profil[j+1].ToString());
				writer.WriteEndElement();
			}
		}
		writer.WriteEndElement();
		}
	  Close();
}

/// <summary>
/// Rewrites the file without any game whose Id equals id; within the games kept, profiles whose Dir
/// equals id are dropped as well.
/// </summary>
public void RemoveOne(SaveInfo[] MySaveInfo, string id)
{
	  Save();
      for (int i = 0; i < MySaveInfo.Length; i++) {
      	if(!MySaveInfo[i].Id.Equals(id)) {
		writer.WriteStartElement("Game");
		writer.WriteAttributeString("ID",MySaveInfo[i].Id);
		writer.WriteAttributeString("Name",MySaveInfo[i].Name);
		if((MySaveInfo[i].profil != null) && (MySaveInfo[i].profil.Count != 0)) {
			for(int j=0 ; j < MySaveInfo[i].profil.Count; j+=2) {
				if(!MySaveInfo[i].profil[j].Equals(id)) {
				writer.WriteStartElement("Profil");
				writer.WriteAttributeString("Dir",MySaveInfo[i].profil[j].ToString());
				writer.WriteAttributeString("Name",MySaveInfo[i].profil[j+1].ToString());
				writer.WriteEndElement();
				}
			}
		}
		writer.WriteEndElement();
		}
		}
	  Close();
}

public void WriteDefaultConfig() {

    Save();
	  writer.WriteStartElement("Game");
	  writer.WriteAttributeString("ID","001");
	  writer.WriteAttributeString("Name","My Test Game");  
      writer.WriteStartElement("Profil");
	  writer.WriteAttributeString("Dir","0001");
	  writer.WriteAttributeString("Name","My Test Profil 01");
	  writer.WriteEndElement();
	  writer.WriteStartElement("Profil");
	  writer.WriteAttributeString("Dir","0002");
	  writer.WriteAttributeString("Name","My Test Profil 02");
	  writer.WriteEndElement();
	  writer.WriteEndElement();
	  Close();
    
}

public void Save() {
    // Creating the writer truncates save.xml, so the old content is gone before any Game is
    // written.
    writer = new XmlTextWriter(XmlFile, System.Text.Encoding.UTF8);
    writer.Formatting = Formatting.Indented;
    writer.Indentation = 2;
    writer.IndentChar = ' ';
    // Passing true marks the XML declaration as standalone.
    writer.WriteStartDocument(true);
    writer.WriteStartElement("Xbgmsharp");
	writer.WriteStartElement("Save");
}

/// <summary>
/// The two end calls close the Save element and then the root element that Save opened.
/// </summary>
public void Close() {
      writer.WriteEndElement();
      writer.WriteEndElement();
      writer.Flush();
      writer.Close();
}


}
}
