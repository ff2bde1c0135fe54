// Stand-in for the PVR host's plug-in helper: it says on standard output what it was asked.
using System;
using System.Collections;

namespace GBPVR.Public {
	public class PluginHelperFactory {
		static PluginHelper helper = new PluginHelper();

		public static PluginHelper getPluginHelper() {
			return helper;
		}
	}

	public class PluginHelper {
		public void ReturnToMainMenu() {
			Console.WriteLine("host: ReturnToMainMenu");
		}

		// The host frees the images of the elements a plug-in hands back.
		public void DisposeResources(ArrayList elements) {
			Console.WriteLine("host: DisposeResources " + elements.Count + " elements");
			foreach (GBPVRUiElement element in elements) {
				element.image.Dispose();
			}
		}
	}
}
