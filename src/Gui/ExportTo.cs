/*
 * Writes the rows of a ListStore, from a given iterator to the last row, into an HTML table. Only
 * the columns whose flag is set are kept, and store column i is taken to be the one named by
 * header i. Success and failure go to the console and to the Messages popup. A null flag array
 * exports nothing.
 */
using System;
using System.IO;
using System.Web;
using Gtk;
using Welsano.Core;

namespace Welsano.Gui
{
	/// <summary>
	///	Writes MyGui's title list (its ListStore) with the chosen columns
	/// </summary>
	public class ExportTo
	{
		/// <summary>
		/// Header texts, where entry i names store column i and flag columns[i], so this order must
		/// match the store's column order.
		/// </summary>
		private static string[] names = {"Title", "Size MB", "Folder", "Files", "Folders", "Region", "ID", "Space", "Slack", "XBE", "Dir"};
		private Messages popup;
		private ListStore store;
		private TreeIter iter;
		private bool[] columns;

		public ExportTo(Messages popup, ListStore store, TreeIter iter, bool[] columns)
		{
			this.popup = popup;
			this.store = store;
			this.iter = iter;
			this.columns = columns;
		}

		/// <summary>
		///	An HTML page with a table of the titles from iter to the end; nothing when no columns (export cancelled)
		/// </summary>
		public void HTML(string file)
		{
			if (columns == null)
			{
				Console.WriteLine("ExportTo: no columns, nothing exported");
				return;
			}
			StreamWriter sw = null;
			try
			{
				sw = new StreamWriter(file);
				sw.WriteLine("<html>\n<head>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");
				sw.WriteLine("<title>WELSANO# game list</title>\n</head>\n<body>\n<h1>Xbox game list</h1>");
				sw.WriteLine("<table border=\"1\" cellspacing=\"0\" cellpadding=\"3\">");
				sw.Write("<tr>");
				// Bounded by both arrays, so a shorter flag array drops the later columns and a
				// longer one is cut at 11.
				for (int i = 0; i < names.Length && i < columns.Length; i++)
					if (columns[i])
						sw.Write("<th>" + names[i] + "</th>");
				sw.WriteLine("</tr>");

				int count = 0;
				TreeIter row = iter;
				// An invalid starting iterator still writes the header row and footer, with a
				// count of 0.
				if (store.IterIsValid(row))
				{
					do
					{
						sw.Write("<tr>");
						for (int i = 0; i < names.Length && i < columns.Length; i++)
							if (columns[i])
							{
								object value = store.GetValue(row, i);
								// Null cells become empty cells, and HtmlEncode keeps titles
								// containing < or & from breaking the markup.
								sw.Write("<td>" + HttpUtility.HtmlEncode(value == null ? "" : value.ToString()) + "</td>");
							}
						sw.WriteLine("</tr>");
						count++;
					}
					while (store.IterNext(ref row));
				}
				sw.WriteLine("</table>\n<p>" + count + " titles, exported by WELSANO# on " + DateTime.Now.ToString() + "</p>\n</body>\n</html>");
				sw.Close();
				// Nulled so that an exception thrown by the popup below does not make the catch
				// close the writer a second time.
				sw = null;
				Console.WriteLine("ExportTo: {0} titles to {1}", count, file);
				popup.Info("Game list exported to " + file);
			}
			catch (Exception e)
			{
				if (sw != null)
					sw.Close();
				Console.WriteLine("Error (in ExportTo::HTML): " + e.Message);
				popup.Info("Error: unable to export the game list to " + file + ":\n" + e.Message);
			}
		}
	}
}
