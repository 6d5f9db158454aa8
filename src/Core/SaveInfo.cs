/*
 * Read-only properties over one saved game's name, id and profile list. SaveXml fills the list as
 * alternating Dir and Name strings and may leave it null.
 */
using System;
using System.Collections;
using System.Text;

namespace Welsano.Core
{
[System.Serializable] public class SaveInfo
 {
     virtual public string Name
     {
		 get {return name;}
     }

     virtual public string Id
     {
		 get {return id;}
     }

    virtual public ArrayList Profil
     {
		 get {return profil;}
     }	    
 
 		 protected internal string name;
 		 protected internal string id;
 		 protected internal ArrayList profil;

 	public SaveInfo(string name, string id, ArrayList profil)
     {
 		 this.name = name; 
 		 this.id = id;
 		 this.profil = profil;
     }

     /// <summary>
     /// Produces, for example, [Name=My Test Game,Id=001].
     /// </summary>
     public override string ToString(){
     StringBuilder bui = new StringBuilder();
       bui.Append("[").Append("Name=").Append(name).Append(",");
       bui.Append("Id=").Append(id).Append("]");
       return bui.ToString();
     }

 }
}
