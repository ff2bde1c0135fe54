// Stand-in for the PVR host's skin reader and image composer. A skin is one XML file:
//   /settings/Placements/Placement     name, loc="x,y", size="w,h" and the attributes a view reads
//   /settings/CompositeImages/CompositeImage   name, size="w,h"; its children draw in order:
//     DrawText  text, loc, size, fontSize, color: a text starting with @ names a key of args
//     DrawImage image, loc, size: image names a key of args that holds an Image
// Relative sizes and pixel sizes are one and the same here.
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;

namespace GBPVR.Public {
	public class SkinHelper2 {
		XmlDocument document = new XmlDocument();
		string skinFolder;
		ArrayList loadedImages = new ArrayList();

		public SkinHelper2(string skinFile) {
			document.Load(skinFile);
			skinFolder = Path.GetDirectoryName(Path.GetFullPath(skinFile));
		}

		public XmlDocument getBackingDocument() {
			return document;
		}

		XmlNode getCompositeImageNode(string name) {
			return document.SelectSingleNode("/settings/CompositeImages/CompositeImage[@name=\"" + name + "\"]");
		}

		public bool checkCompositeImageDefined(string name) {
			return getCompositeImageNode(name) != null;
		}

		public bool isNamedImageEmpty(string name) {
			XmlNode node = getCompositeImageNode(name);
			return node == null || !node.HasChildNodes;
		}

		public Size getNamedImagePixelSize(string name) {
			return Size.Round(getNamedImageRelativeSize(name));
		}

		public SizeF getNamedImageRelativeSize(string name) {
			return new SizeF(parsePair(getCompositeImageNode(name), "size"));
		}

		public Image getNamedImage(string name, Hashtable args) {
			Size size = getNamedImagePixelSize(name);
			Image image = new Bitmap(size.Width, size.Height);
			getNamedImage(image, name, args);
			return image;
		}

		// Draws the composite image over what the target already holds.
		public void getNamedImage(Image target, string name, Hashtable args) {
			using (Graphics g = Graphics.FromImage(target)) {
				foreach (XmlNode child in getCompositeImageNode(name).ChildNodes) {
					if (child.NodeType != XmlNodeType.Element) continue;
					RectangleF rect = new RectangleF(parsePair(child, "loc"), new SizeF(parsePair(child, "size")));
					if (child.Name == "DrawText") {
						string text = child.Attributes["text"].Value;
						if (text.StartsWith("@")) {
							text = Convert.ToString(args[text]);
						}
						float fontSize = Single.Parse(child.Attributes["fontSize"].Value, CultureInfo.InvariantCulture);
						using (Font font = new Font(FontFamily.GenericSansSerif, fontSize, GraphicsUnit.Pixel))
						using (Brush brush = new SolidBrush(Color.FromName(child.Attributes["color"].Value))) {
							g.DrawString(text, font, brush, rect);
						}
					}
					else if (child.Name == "DrawImage") {
						Image image = args[child.Attributes["image"].Value] as Image;
						if (image != null) {
							g.DrawImage(image, rect);
						}
					}
				}
			}
		}

		public XmlNode getPlacementNode(string name) {
			return document.SelectSingleNode("/settings/Placements/Placement[@name=\"" + name + "\"]");
		}

		public PointF getPlacementPos(string name) {
			return parsePair(getPlacementNode(name), "loc");
		}

		public RectangleF getPlacementRect(string name) {
			XmlNode node = getPlacementNode(name);
			return new RectangleF(parsePair(node, "loc"), new SizeF(parsePair(node, "size")));
		}

		// path is relative to the skin's folder, with backslashes as separators.
		public Image loadImageFromFile(string path) {
			Image image = Image.FromFile(Path.Combine(skinFolder, path.Replace('\\', Path.DirectorySeparatorChar)));
			loadedImages.Add(image);
			return image;
		}

		public void DisposeResources() {
			Console.WriteLine("host: skin DisposeResources " + loadedImages.Count + " images");
			foreach (Image image in loadedImages) {
				image.Dispose();
			}
			loadedImages.Clear();
		}

		static PointF parsePair(XmlNode node, string attribute) {
			string[] parts = node.Attributes[attribute].Value.Split(',');
			return new PointF(Single.Parse(parts[0], CultureInfo.InvariantCulture), Single.Parse(parts[1], CultureInfo.InvariantCulture));
		}
	}
}
