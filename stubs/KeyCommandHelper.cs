// Stand-in for the PVR host's key mapping: the keys its creator maps, with their modifiers, to
// command names such as LIBRARY_PAGE_UP.
using System.Collections;
using System.Windows.Forms;

namespace GBPVR.Public {
	public class KeyCommandHelper {
		Hashtable mapping;

		// mapping: Keys (key code and modifiers) to command name.
		public KeyCommandHelper(Hashtable mapping) {
			this.mapping = mapping;
		}

		public string KeyMapping(KeyEventArgs e) {
			return (string)mapping[e.KeyData];
		}
	}
}
