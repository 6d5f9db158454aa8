/*
 * Edits a copy of the Xbox connection array from a freshly loaded Config in a Glade dialog. A
 * two-column list shows name and IP, selecting a row loads its fields into the entries, and edits
 * write back into the copy. Run repeats the dialog until it is cancelled or the names pass
 * validation. Only on OK does it assign the copy to the config and save it.
 */
using System;
using Gtk;
using Glade;

namespace Welsano.Gui
{
	/// <summary>
	///	Preferences: the Xbox connections and the title cache, saved in config.xml
	/// </summary>
	public class PrefGladeDialog
	{
		public Config config;
		private Config.Xbox[] xboxs;	// the edited copy of config.xboxs
		private ListStore store;
		/// <summary>
		/// Index of the row shown in the entries, which equals its index in xboxs; -1 means none,
		/// and the edit handlers then do nothing.
		/// </summary>
		private int selected = -1;
		/// <summary>
		/// True while code fills the widgets, so the change signals this raises are not taken as
		/// user edits.
		/// </summary>
		private bool loading = false;

		#pragma warning disable 169, 649
		[Widget] Dialog prefdialog;
		[Widget] TreeView preftree;
		[Widget] Entry prefname;
		[Widget] Entry prefip;
		[Widget] Entry prefport;
		[Widget] Entry prefuser;
		[Widget] Entry prefpass;
		[Widget] Entry prefdir;
		[Widget] Entry prefxbmc;
		[Widget] CheckButton prefgdrive;
		[Widget] CheckButton prefdefault;
		[Widget] CheckButton prefcache;
		[Widget] Button prefremove;
		#pragma warning restore 169, 649

		public PrefGladeDialog()
		{
			config = new Config();
			xboxs = (Config.Xbox[]) config.xboxs.Clone();

			Glade.XML gxml = new Glade.XML(null, "xbgmgui.glade", "prefdialog", null);
			gxml.Autoconnect(this);

			store = new ListStore(typeof(string), typeof(string));
			preftree.Model = store;
			preftree.AppendColumn("Name", new CellRendererText(), "text", 0);
			preftree.AppendColumn("IP", new CellRendererText(), "text", 1);
			for (int i = 0; i < xboxs.Length; i++)
				store.AppendValues(xboxs[i].name, xboxs[i].ip);
			preftree.Selection.Changed += new EventHandler(OnSelectionChanged);

			prefcache.Active = config.cachetitles;
			// Selecting row 0 fires OnSelectionChanged, which fills the entries; with no
			// connections nothing is selected and selected stays -1.
			Select(0);
			prefdialog.ShowAll();
		}

		public int Run()
		{
			int response;
			while (true)
			{
				response = prefdialog.Run();
				// Cancel or close leaves at once. OK leaves only when Valid passes; otherwise the
				// dialog runs again with the offending row selected.
				if (response != (int) ResponseType.Ok || Valid())
					break;
			}
			prefdialog.Hide();
			if (response == (int) ResponseType.Ok)
			{
				config.xboxs = xboxs;
				config.cachetitles = prefcache.Active;
				config.Save();
				Console.WriteLine("PrefGladeDialog: config.xml saved, {0} connection(s)", xboxs.Length);
			}
			return response;
		}

		public void Close()
		{
			prefdialog.Destroy();
		}

		// Names must be given and differ: config.xml finds a connection by its name
		private bool Valid()
		{
			// Each name is checked for blankness, then compared exactly and case-sensitively with
			// every earlier name. For example, names A, B, A fail at i=2, and row 2 is selected.
			for (int i = 0; i < xboxs.Length; i++)
			{
				string error = null;
				if (xboxs[i].name.Trim().Length == 0)
					error = "Every Xbox connection needs a name.";
				for (int j = 0; j < i; j++)
					if (xboxs[j].name.Equals(xboxs[i].name))
						error = "Two Xbox connections are named \"" + xboxs[i].name + "\".";
				if (error != null)
				{
					MessageDialog md = new MessageDialog(prefdialog, DialogFlags.Modal, MessageType.Error, ButtonsType.Ok, false, "{0}", error);
					md.Run();
					md.Destroy();
					Select(i);
					return false;
				}
			}
			return true;
		}

		private void Select(int index)
		{
			TreeIter iter;
			if (store.IterNthChild(out iter, index))
				preftree.Selection.SelectIter(iter);
		}

		private void OnSelectionChanged(object o, EventArgs args)
		{
			TreeModel model;
			TreeIter iter;
			if (!preftree.Selection.GetSelected(out model, out iter))
				return;
			selected = store.GetPath(iter).Indices[0];
			loading = true;
			prefname.Text = xboxs[selected].name;
			prefip.Text = xboxs[selected].ip;
			prefport.Text = xboxs[selected].port.ToString();
			prefuser.Text = xboxs[selected].username;
			prefpass.Text = xboxs[selected].password;
			prefdir.Text = xboxs[selected].dir;
			prefxbmc.Text = xboxs[selected].xbmc;
			prefgdrive.Active = xboxs[selected].Gdrive;
			prefdefault.Active = xboxs[selected].defaut;
			// Remove is greyed out for the last connection, matching the guard in OnRemoveClicked.
			prefremove.Sensitive = (xboxs.Length > 1);
			loading = false;
		}

		// An entry or the G: drive button changed: into the selected connection
		private void OnEdited(object o, EventArgs args)
		{
			if (loading || selected < 0)
				return;
			xboxs[selected].name = prefname.Text;
			xboxs[selected].ip = prefip.Text;
			try
			{
				// A port that does not parse keeps the old value while the entry still shows the
				// typed text; for example, typing 21x leaves port 21.
				xboxs[selected].port = Convert.ToInt32(prefport.Text);
			}
			catch (Exception)
			{
				Console.WriteLine("PrefGladeDialog: bad port '{0}', kept {1}", prefport.Text, xboxs[selected].port);
			}
			xboxs[selected].username = prefuser.Text;
			xboxs[selected].password = prefpass.Text;
			xboxs[selected].dir = prefdir.Text;
			xboxs[selected].xbmc = prefxbmc.Text;
			xboxs[selected].Gdrive = prefgdrive.Active;

			TreeIter iter;
			// Keeps the list row in step, so a renamed connection shows its new name and IP at
			// once.
			store.IterNthChild(out iter, selected);
			store.SetValue(iter, 0, xboxs[selected].name);
			store.SetValue(iter, 1, xboxs[selected].ip);
		}

		// Exactly one default: ticking one unticks the others, the default cannot be unticked
		private void OnDefaultToggled(object o, EventArgs args)
		{
			if (loading || selected < 0)
				return;
			// Unticking the default is undone under loading, so the re-tick does not re-enter this
			// handler.
			if (!prefdefault.Active)
			{
				loading = true;
				prefdefault.Active = true;
				loading = false;
				return;
			}
			for (int i = 0; i < xboxs.Length; i++)
				xboxs[i].defaut = (i == selected);
		}

		private void OnAddClicked(object o, EventArgs args)
		{
			Config.Xbox[] more = new Config.Xbox[xboxs.Length + 1];
			xboxs.CopyTo(more, 0);
			int n = xboxs.Length;
			string name = "My Xbox";
			// Picks the first free name: My Xbox, then My Xbox 2, 3 and so on. NameUsed still
			// searches xboxs, which holds every existing name.
			for (int k = 2; NameUsed(name); k++)
				name = "My Xbox " + k;
			more[n].id = n + 1;
			more[n].name = name;
			more[n].ip = "10.0.0.3";
			more[n].port = 21;
			more[n].username = "xbox";
			more[n].password = "xbox";
			more[n].dir = "F:/,G:/Games/";
			more[n].xbmc = "E:/XBMC/default.xbe";
			more[n].freespace = new string[] {"0 MB", "0 MB", "0 MB"};
			xboxs = more;
			store.AppendValues(name, more[n].ip);
			Select(n);
		}

		private bool NameUsed(string name)
		{
			for (int i = 0; i < xboxs.Length; i++)
				if (xboxs[i].name.Equals(name))
					return true;
			return false;
		}

		private void OnRemoveClicked(object o, EventArgs args)
		{
			if (selected < 0 || xboxs.Length <= 1)
				return;
			int gone = selected;
			Config.Xbox[] fewer = new Config.Xbox[xboxs.Length - 1];
			for (int i = 0, j = 0; i < xboxs.Length; i++)
				if (i != gone)
					fewer[j++] = xboxs[i];
			// If the default connection is removed, the first remaining one becomes the default,
			// so a default still exists.
			if (xboxs[gone].defaut)
				fewer[0].defaut = true;
			xboxs = fewer;

			TreeIter iter;
			store.IterNthChild(out iter, gone);
			// Cleared before the row is removed, so that no handler fired meanwhile writes into
			// the shortened array at the old index.
			selected = -1;
			store.Remove(ref iter);
			// Selects the row that moved into the removed one's place, or the new last row; for
			// example, removing row 2 of 3 selects row 1.
			Select(gone < xboxs.Length ? gone : xboxs.Length - 1);
		}
	}
}
