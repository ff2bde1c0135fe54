// Stand-in for the PVR host's GBPVRUiElement: one image placed on screen, which the host renders.
using System.Drawing;

namespace GBPVR.Public {
	public class GBPVRUiElement {
		public string name;
		public Image image;
		public RectangleF rect;
		public int alpha = 255;
		// Tells the renderer that the pixels of image changed although the object did not.
		public bool forceRefresh;

		public GBPVRUiElement(string name, RectangleF rect, Image image) {
			this.name = name;
			this.rect = rect;
			this.image = image;
		}

		public void SetRect(RectangleF rect) {
			this.rect = rect;
		}
	}
}
