// Does the host's part for one UiList: reads entries from standard input, one a line (a line ending
// in / is a container), takes the view and then key names (Down, D3, Control+R) or click:X,Y and
// dclick:X,Y, renders after each input and prints the last render.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GBPVR.Public;
using GBPVRX2.UiSupport;
using NativeUtilities;

namespace Example {
	/// <summary>
	/// Receives the list's callbacks and prints each one with the entry's name, so the output shows
	/// what the list told its screen.
	/// </summary>
	class Screen : BaseButtonListUiTask, UiList.CommandCallback, UiList.CommandCallback2 {
		public void ActivateItem(object o) {
			Console.WriteLine("ActivateItem " + Name(o));
		}
		public void ExitLeft() {
			Console.WriteLine("ExitLeft");
		}
		public void SelectedItem(object o) {
			Console.WriteLine("SelectedItem " + Name(o));
		}
		static object Name(object o) {
			return o is UiList.Item ? ((UiList.Item)o).properties["@name"] : ((UiList.Container)o).properties["@name"];
		}
	}

	class Program {
		static void Main(string[] args) {
			SkinHelper2 skin = new SkinHelper2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin", "Default", "skin.xml"));
			Hashtable mapping = new Hashtable();
			// The list reads F7 and F8 as paging commands through these names.
			mapping[Keys.F7] = "LIBRARY_PAGE_UP";
			mapping[Keys.F8] = "LIBRARY_PAGE_DOWN";
			UiList list = new UiList(skin, "example", new RectangleF(40, 60, 640, 440), new Screen(), new KeyCommandHelper(mapping));

			ArrayList entries = new ArrayList();
			string line;
			while ((line = Console.In.ReadLine()) != null) {
				// Blank or whitespace-only lines add no entry.
				if (line.Trim() == "") continue;
				// "Music/" becomes a container named "Music"; any other line becomes an item.
				if (line.EndsWith("/")) {
					UiList.Container container = new UiList.Container();
					container.AddProperty("@name", line.TrimEnd('/'));
					entries.Add(container);
				}
				else {
					UiList.Item item = new UiList.Item();
					item.AddProperty("@name", line);
					entries.Add(item);
				}
			}
			list.setItemList(entries);
			if (entries.Count == 0) list.setNoItemsMessage("No entries");
			// "details" becomes MODE_DETAILS; "MMC" switches on MMC mode instead of naming a view.
			// An unknown name makes Enum.Parse throw.
			string view = args.Length > 0 ? args[0].ToUpperInvariant() : "LIST";
			if (view == "MMC") list.setMMCMode(true);
			else list.setViewMode((UiList.ViewMode)Enum.Parse(typeof(UiList.ViewMode), "MODE_" + view));

			list.Activate();
			// Rendered once before any input, so with no input arguments this first render is what
			// gets printed.
			ArrayList render = list.GetRenderList();
			for (int i = 1; i < args.Length; i++) {
				if (args[i].StartsWith("click:") || args[i].StartsWith("dclick:")) {
					// "click:12,34" splits to "12" and "34", parsed in the current culture.
					string[] xy = args[i].Substring(args[i].IndexOf(':') + 1).Split(',');
					PointF point = new PointF(Single.Parse(xy[0]), Single.Parse(xy[1]));
					if (args[i].StartsWith("click:")) list.OnUiClick(point);
					else list.OnUiDoubleClick(point);
				}
				else {
					Keys key = Keys.None;
					// "Control+R" becomes Control | R; each part is matched without regard to
					// case.
					foreach (string part in args[i].Split('+')) {
						key |= (Keys)Enum.Parse(typeof(Keys), part, true);
					}
					list.OnKeyDown(new KeyEventArgs(key));
				}
				// Only the render after the last input is kept.
				render = list.GetRenderList();
			}
			foreach (GBPVRUiElement element in render) {
				Console.WriteLine(element.name + " " + element.rect);
			}
			list.Dispose();

			// After the list is gone, a fresh helper cancels a key learning; the test suite
			// expects the printed flag to be 1.
			USBUIRTHelper usbuirt = new USBUIRTHelper();
			usbuirt.CancelLearnKey();
			Console.WriteLine("abortIndicator " + Module1.abortIndicator);
			usbuirt.Dispose();
		}
	}
}
