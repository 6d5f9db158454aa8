/*
 * Puts the same sets of tool buttons either into toolbars handed in by a MyGui or into new Toolbar
 * objects for a MyWindow. Every click is routed to the owner's matching OnToolbar method. The
 * constructor used decides the owner: each one sets only one of gui and window, and every click
 * handler checks gui first and otherwise calls window. Tooltips come from the owner's own Tooltips
 * object. The two save toolbars bind straight to MyGui methods and have no MyWindow variant.
 */
using System;
using Gtk;

namespace Welsano.Gui
{
	/// <summary>
	///	Toolbars of the main windows: fills MyGui's Glade toolbars, builds MyWindow's
	/// </summary>
	public class MyToolbar
	{
		/// <summary>
		/// Set only by the MyGui constructor; it stays null for a MyWindow toolbar, and that null
		/// is what the click handlers test.
		/// </summary>
		private MyGui gui;
		/// <summary>
		/// Set only by the MyWindow constructor, and used by every click handler when gui is null.
		/// </summary>
		private MyWindow window;
		/// <summary>
		/// Taken from the owner rather than created here, so all buttons' tips go through the
		/// owner's Tooltips.
		/// </summary>
		private Tooltips tooltips;

		public MyToolbar(MyGui gui)
		{
			this.gui = gui;
			tooltips = gui.tooltips;
		}

		public MyToolbar(MyWindow window)
		{
			this.window = window;
			tooltips = window.tooltips;
		}

		//
		// MyGui: fill the Glade toolbars
		//
		public Toolbar CreateTopToolbar(Toolbar toolbar)
		{
			// Buttons and separators are appended at position -1 in call order, so the order of
			// these lines is the order on screen. The toolbar passed in is returned so callers can
			// use the result directly.
			AddButton(toolbar, Stock.Preferences, "Preferences", "Xbox connections and options", new EventHandler(OnPrefClicked));
			toolbar.Insert(new SeparatorToolItem(), -1);
			AddButton(toolbar, Stock.MediaPlay, "XBMC", "Start Xbox Media Center", new EventHandler(OnXBMCClicked));
			AddButton(toolbar, Stock.Stop, "Shutdown", "Shutdown Xbox", new EventHandler(OnShutdownClicked));
			AddButton(toolbar, Stock.Redo, "Reboot", "Reboot Xbox", new EventHandler(OnRestartClicked));
			toolbar.Insert(new SeparatorToolItem(), -1);
			AddButton(toolbar, Stock.About, "About", "About WELSANO#", new EventHandler(OnAboutClicked));
			return toolbar;
		}

		/// <summary>
		/// Same pattern as the top toolbar: each button's private handler forwards to the owner's
		/// method with the matching name.
		/// </summary>
		public Toolbar CreateGameToolbar(Toolbar toolbar)
		{
			AddButton(toolbar, Stock.Refresh, "Scan Titles", "Scan the titles on the Xbox", new EventHandler(OnScanTitlesClicked));
			toolbar.Insert(new SeparatorToolItem(), -1);
			AddButton(toolbar, Stock.Edit, "Rename", "Rename the selected title", new EventHandler(OnRenameClicked));
			AddButton(toolbar, Stock.Execute, "Launch", "Launch the selected title", new EventHandler(OnLaunchClicked));
			AddButton(toolbar, Stock.Delete, "Delete", "Delete the selected title", new EventHandler(OnDeleteClicked));
			toolbar.Insert(new SeparatorToolItem(), -1);
			AddButton(toolbar, Stock.SaveAs, "Export", "Export the title list to HTML", new EventHandler(OnExportClicked));
			return toolbar;
		}

		public Toolbar CreateISOToolbar(Toolbar toolbar)
		{
			AddButton(toolbar, Stock.Open, "Open ISO", "Add an xISO to the batch", new EventHandler(OnOpenISOClicked));
			AddButton(toolbar, Stock.GotoTop, "Upload ISO", "FTP upload the batch to the Xbox", new EventHandler(OnUploadISOClicked));
			AddButton(toolbar, Stock.GotoFirst, "Extract ISO", "Extract an xISO to a folder", new EventHandler(OnExtractISOClicked));
			AddButton(toolbar, Stock.Directory, "Upload Dir", "FTP upload a folder to the Xbox", new EventHandler(OnUploadDirClicked));
			toolbar.Insert(new SeparatorToolItem(), -1);
			AddButton(toolbar, Stock.Clear, "Clear Batch", "Remove every xISO from the batch", new EventHandler(OnClearBatchClicked));
			return toolbar;
		}

		public Toolbar CreateLogToolbar(Toolbar toolbar)
		{
			AddButton(toolbar, Stock.Clear, "Clear Log", "Clear the log view", new EventHandler(OnClearLogClicked));
			AddButton(toolbar, Stock.SaveAs, "Save Log", "Save the log view to a text file", new EventHandler(OnSaveLogClicked));
			return toolbar;
		}

		/// <summary>
		/// Precondition: the instance must come from the MyGui constructor, because gui is
		/// dereferenced here to bind its handlers directly.
		/// </summary>
		public Toolbar CreateSaveXboxToolbar(Toolbar toolbar)
		{
			AddButton(toolbar, Stock.Refresh, "Scan Saves", "Scan the saves on the Xbox", new EventHandler(gui.OnToolbarScanSaveClicked));
			AddButton(toolbar, Stock.Save, "Backup All", "Back up every Xbox save to the PC", new EventHandler(gui.OnToolbarBackupSaveClicked));
			AddButton(toolbar, Stock.Delete, "Delete", "Delete the selected save from the Xbox", new EventHandler(gui.OnToolbarDelXboxSaveClicked));
			return toolbar;
		}

		public Toolbar CreateSavePcToolbar(Toolbar toolbar)
		{
			AddButton(toolbar, Stock.Refresh, "Scan Saves", "Scan the saves backed up on the PC", new EventHandler(gui.OnToolbarScanPCSaveClicked));
			AddButton(toolbar, Stock.Delete, "Delete", "Delete the selected save from the PC", new EventHandler(gui.OnToolbarDelPCSaveClicked));
			return toolbar;
		}

		//
		// MyWindow: new toolbars
		//
		public Toolbar CreateTopToolbar()
		{
			// The parameterless overloads run the fillers on a fresh Toolbar, so a MyWindow gets
			// the same buttons in the same order as MyGui's toolbars.
			return CreateTopToolbar(new Toolbar());
		}

		public Toolbar CreateGameToolbar()
		{
			return CreateGameToolbar(new Toolbar());
		}

		public Toolbar CreateISOToolbar()
		{
			return CreateISOToolbar(new Toolbar());
		}

		public Toolbar CreateLogToolbar()
		{
			return CreateLogToolbar(new Toolbar());
		}

		/// <summary>
		/// Each button gets a stock icon at small-toolbar size and a text label. It also gets the
		/// tip as its tooltip with empty private text, and has its handler attached before it is
		/// appended at the end.
		/// </summary>
		private void AddButton(Toolbar toolbar, string stock, string label, string tip, EventHandler handler)
		{
			ToolButton button = new ToolButton(new Gtk.Image(stock, IconSize.SmallToolbar), label);
			button.SetTooltip(tooltips, tip, "");
			button.Clicked += handler;
			toolbar.Insert(button, -1);
		}

		//
		// Clicks, to the window that owns the toolbar
		//
		private void OnPrefClicked(object o, EventArgs args)
		{
			// Dispatch rule shared by every handler below: gui wins when set, otherwise window is
			// used. So the owner class needs a public OnToolbar method for each button it can
			// show.
			if (gui != null) gui.OnToolbarPrefClicked(); else window.OnToolbarPrefClicked();
		}

		private void OnXBMCClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarXBMCClicked(); else window.OnToolbarXBMCClicked();
		}

		private void OnShutdownClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarShutdownClicked(); else window.OnToolbarShutdownClicked();
		}

		private void OnRestartClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarRestartClicked(); else window.OnToolbarRestartClicked();
		}

		private void OnAboutClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarAboutClicked(); else window.OnToolbarAboutClicked();
		}

		private void OnScanTitlesClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarScanTitlesClicked(); else window.OnToolbarScanTitlesClicked();
		}

		private void OnRenameClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarRenameClicked(); else window.OnToolbarRenameClicked();
		}

		private void OnLaunchClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarLaunchClicked(); else window.OnToolbarLaunchClicked();
		}

		private void OnDeleteClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarDeleteClicked(); else window.OnToolbarDeleteClicked();
		}

		private void OnExportClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarExportClicked(); else window.OnToolbarExportClicked();
		}

		private void OnOpenISOClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarOpenISOClicked(); else window.OnToolbarOpenISOClicked();
		}

		private void OnUploadISOClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarUploadISOClicked(); else window.OnToolbarUploadISOClicked();
		}

		private void OnExtractISOClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarExtractISOClicked(); else window.OnToolbarExtractISOClicked();
		}

		private void OnUploadDirClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarUploadDirClicked(); else window.OnToolbarUploadDirClicked();
		}

		private void OnClearBatchClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarClearBatchClicked(); else window.OnToolbarClearBatchClicked();
		}

		private void OnClearLogClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarClearLogClicked(); else window.OnToolbarClearLogClicked();
		}

		private void OnSaveLogClicked(object o, EventArgs args)
		{
			if (gui != null) gui.OnToolbarSaveLogClicked(); else window.OnToolbarSaveLogClicked();
		}
	}
}
