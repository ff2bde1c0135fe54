using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GBPVR.Public;
using GBPVRX2.UiSupport;

namespace Tests {
	// The plug-in's screen, as the host hands it to a UiList; it records what the list tells it.
	class Screen : BaseButtonListUiTask, UiList.CommandCallback, UiList.CommandCallback2 {
		public List<string> calls = new List<string>();
		public void ActivateItem(object o) { calls.Add("activate " + UiListHelpers.Name(o)); }
		public void ExitLeft() { calls.Add("exit"); }
		public void SelectedItem(object o) { calls.Add("selected " + UiListHelpers.Name(o)); }
		public override void OnKeyDown(KeyEventArgs e) { calls.Add("host " + e.KeyData); }
	}

	static class UiListHelpers {
		public static readonly string SkinFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "skin", "Default", "skin.xml");

		// A list of the given containers (F0, F1, ...) then items (E0, E1, ...), F7 and F8 mapped to paging.
		public static UiList MakeList(Screen screen, int containers, int items, UiList.ViewMode view, string skinFile = null) {
			Hashtable mapping = new Hashtable();
			mapping[Keys.F7] = "LIBRARY_PAGE_UP";
			mapping[Keys.F8] = "LIBRARY_PAGE_DOWN";
			UiList list = new UiList(new SkinHelper2(skinFile ?? SkinFile), "test", new RectangleF(40, 60, 640, 440), screen, new KeyCommandHelper(mapping));
			list.setItemList(Entries(containers, items));
			list.setViewMode(view);
			list.Activate();
			return list;
		}

		public static ArrayList Entries(int containers, int items) {
			ArrayList entries = new ArrayList();
			for (int i = 0; i < items; i++) {
				UiList.Item item = new UiList.Item();
				item.AddProperty("@name", "E" + i);
				entries.Add(item);
			}
			for (int i = 0; i < containers; i++) {
				UiList.Container container = new UiList.Container();
				container.AddProperty("@name", "F" + i);
				entries.Add(container);
			}
			return entries;
		}

		public static string Name(object entry) {
			return (string)(entry is UiList.Item ? ((UiList.Item)entry).properties : ((UiList.Container)entry).properties)["@name"];
		}

		// The rendered element drawn for the entry of the given name.
		public static GBPVRUiElement ElementOf(ArrayList render, string name) {
			foreach (GBPVRUiElement element in render) {
				if (element.name.StartsWith("ui-list-item:") && element.name.Contains("@name:" + name + "~")) return element;
			}
			return null;
		}

		public static UiList Press(this UiList list, params Keys[] keys) {
			foreach (Keys key in keys) list.OnKeyDown(new KeyEventArgs(key));
			return list;
		}

		// What the host stand-ins write to standard output while the action runs.
		public static string Output(Action action) {
			StringWriter writer = new StringWriter();
			TextWriter old = Console.Out;
			Console.SetOut(writer);
			try { action(); } finally { Console.SetOut(old); }
			return writer.ToString();
		}

		public static bool SamePixels(Image a, Image b) {
			Bitmap x = (Bitmap)a, y = (Bitmap)b;
			if (x.Size != y.Size) return false;
			for (int i = 0; i < x.Width; i++) {
				for (int j = 0; j < x.Height; j++) {
					if (x.GetPixel(i, j) != y.GetPixel(i, j)) return false;
				}
			}
			return true;
		}
	}
}
