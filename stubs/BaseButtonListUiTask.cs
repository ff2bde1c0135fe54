// Stand-in for the PVR host's button-list screen, which a plug-in's screen derives from.
using System;
using System.Windows.Forms;

namespace GBPVR.Public {
	public class BaseButtonListUiTask {
		public virtual void OnKeyDown(KeyEventArgs e) {
			Console.WriteLine("host: button list OnKeyDown " + e.KeyData);
		}
	}
}
