using System.Collections;
using System.Drawing;
using GBPVR.Public;
using GBPVRX2.UiSupport;
using Xunit;
using static Tests.UiListHelpers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
	public class UiListTests {
		Screen screen = new Screen();

		[Fact]
		public void ListViewRendersTheSelectedEntryFromTheSkin() {
			UiList list = MakeList(screen, 1, 3, UiList.ViewMode.MODE_LIST);
			list.Press(System.Windows.Forms.Keys.Down);
			ArrayList render = list.GetRenderList();
			GBPVRUiElement selected = ElementOf(render, "E0");
			Assert.EndsWith(":ListViewSelectedItem", selected.name);
			Assert.Equal(new RectangleF(50, 104, 400, 30), selected.rect);
			Assert.EndsWith(":ListViewNormalFolder", ElementOf(render, "F0").name);
			Assert.Equal(new Size(400, 30), selected.image.Size);
		}
	}
}
