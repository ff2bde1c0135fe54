/*
 * Drives UiList the way its host does: each test builds a list with MakeList, feeds it keys,
 * clicks and selection requests, calls GetRenderList and checks the elements' names, rectangles,
 * identity and pixels, and the calls the Screen recorded. Positions come from the test skin: the
 * list rectangle is (40, 60, 640, 440) and entries start at (50, 70). Test parallelization is off
 * for the assembly because tests change static state, such as UiList's skip-key switch, and
 * redirect Console.Out.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using GBPVR.Public;
using GBPVRX2.UiSupport;
using Xunit;
using static System.Windows.Forms.Keys;
using static GBPVRX2.UiSupport.UiList.ViewMode;
using static Tests.UiListHelpers;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
	public class UiListTests {
		/// <summary>
		/// xUnit makes a new instance for each test, so each test starts with an empty call record.
		/// Several tests still clear it after MakeList, because setItemList already reports the
		/// first entry.
		/// </summary>
		Screen screen = new Screen();

		/// <summary>
		/// Names in the list's own order.
		/// </summary>
		static string[] Names(ArrayList entries) {
			return entries.Cast<object>().Select(Name).ToArray();
		}

		static GBPVRUiElement At(ArrayList render, int index) {
			return (GBPVRUiElement)render[index];
		}

		[Fact]
		public void SkinBuildsTheListElementsAndCanForceTheView() {
			// The rectangles of the position text and the two scroll arrows come from the list
			// placements in skin.xml.
			UiList list = MakeList(screen, 0, 2, MODE_LIST);
			Assert.NotNull(list.backgroundUiElement);
			Assert.Equal(new RectangleF(560, 470, 100, 24), list.itemPosElement.rect);
			Assert.Equal(new RectangleF(660, 70, 24, 24), list.scrollUpElement.rect);
			Assert.Equal(new RectangleF(660, 440, 24, 24), list.scrollDownElement.rect);
			Assert.Equal(MODE_LIST, list.getViewMode());

			// A copy of the skin that forces the icon view on the ListBackground placement and
			// drops the position and scroll images, so those three elements stay null.
			XmlDocument skin = new XmlDocument();
			skin.Load(SkinFile);
			((XmlElement)skin.SelectSingleNode("//Placement[@name='ListBackground']")).SetAttribute("forceView", "ICON");
			foreach (string name in new[] { "ListPositionInfo", "ListScrollUp", "ListScrollDown" }) {
				XmlNode node = skin.SelectSingleNode("//CompositeImage[@name='" + name + "']");
				node.ParentNode.RemoveChild(node);
			}
			string file = Path.GetTempFileName();
			skin.Save(file);
			UiList forced = MakeList(screen, 0, 2, MODE_LIST, file);
			Assert.Equal(MODE_ICON, forced.getViewMode());
			Assert.Null(forced.itemPosElement);
			Assert.Null(forced.scrollUpElement);
			Assert.Null(forced.scrollDownElement);
			// With no decorations, two entries render as three elements; element 1, the selected
			// E0, uses the icon view's image.
			ArrayList render = forced.GetRenderList();
			Assert.Equal(3, render.Count);
			Assert.EndsWith(":IconViewSelectedItem", At(render, 1).name);
			File.Delete(file);
		}

		[Fact]
		public void SetItemListPutsContainersFirstDropsOtherTypesAndReportsTheFirstEntry() {
			UiList list = MakeList(screen, 0, 0, MODE_LIST);
			ArrayList entries = Entries(2, 2);
			// A string is neither an Item nor a Container, so setItemList drops it, and the two
			// containers move ahead of the items.
			entries.Insert(1, "not an entry");
			list.setItemList(entries);
			Assert.Equal(new[] { "F0", "F1", "E0", "E1" }, Names(list.getItemList()));
			Assert.Equal(2, list.getContainerCount());
			// MakeList with no entries records nothing, so the only call is setItemList reporting
			// F0.
			Assert.Equal(new[] { "selected F0" }, screen.calls);
			Assert.Equal("F0", Name(list.getSelectedItem()));
			// Two Downs from F0 pass F1 and reach index 2, the first item.
			list.Press(Down, Down);
			Assert.Equal(2, list.getSelectedItemIndex());
			Assert.Equal("E0", Name(list.getSelectedItem()));
		}

		[Fact]
		public void ListViewRendersTheSelectedEntryFromTheSkin() {
			UiList list = MakeList(screen, 1, 3, MODE_LIST);
			// Down moves from F0 to E0 in the second row. Rows are 30 high on a 34-pixel step, so
			// y = 70 + 34 = 104.
			list.Press(Down);
			ArrayList render = list.GetRenderList();
			GBPVRUiElement selected = ElementOf(render, "E0");
			Assert.EndsWith(":ListViewSelectedItem", selected.name);
			Assert.Equal(new RectangleF(50, 104, 400, 30), selected.rect);
			Assert.EndsWith(":ListViewNormalFolder", ElementOf(render, "F0").name);
			// The element's image is drawn at the size of its rectangle.
			Assert.Equal(new Size(400, 30), selected.image.Size);
		}

		[Fact]
		public void ListViewScrollsJustEnoughToKeepTheSelectionOnScreen() {
			UiList list = MakeList(screen, 0, 12, MODE_LIST);
			list.GetRenderList();
			// Eight rows fit, from y 70 to 70 + 7 * 34. After nine Downs E9 is selected; the list
			// scrolls only until E9 sits on the last row, so E2 is on the first row and E1 is not
			// drawn.
			list.Press(Down, Down, Down, Down, Down, Down, Down, Down, Down);
			ArrayList render = list.GetRenderList();
			Assert.Equal(new RectangleF(50, 70, 400, 30), At(render, 1).rect);
			Assert.Equal(new RectangleF(50, 70 + 7 * 34, 400, 30), ElementOf(render, "E9").rect);
			Assert.Equal(new RectangleF(50, 70, 400, 30), ElementOf(render, "E2").rect);
			Assert.Null(ElementOf(render, "E1"));
			// Eight Ups select E1, one above the top row, so the list scrolls back by one and E1
			// becomes the first row.
			list.Press(Up, Up, Up, Up, Up, Up, Up, Up);
			Assert.Equal(new RectangleF(50, 70, 400, 30), ElementOf(list.GetRenderList(), "E1").rect);
		}

		[Fact]
		public void DetailsViewRendersItsPlacementAndPagesByRowsLessOne() {
			UiList list = MakeList(screen, 0, 20, MODE_DETAILS);
			list.GetRenderList();
			// Details rows are 40 high on a 44 step and six fit. PageDown moves by five, one less
			// than the rows: from 0 to 5.
			list.Press(PageDown);
			Assert.Equal(5, list.getSelectedItemIndex());
			GBPVRUiElement selected = ElementOf(list.GetRenderList(), "E5");
			Assert.EndsWith(":DetailsViewSelectedItem", selected.name);
			Assert.Equal(new RectangleF(50, 70 + 5 * 44, 600, 40), selected.rect);
			// F8, mapped to LIBRARY_PAGE_DOWN, and Control+B each page down by five: 5, 10, 15.
			// E15 lands on the last row, so the first row holds E10.
			list.Press(F8, Control | B);
			Assert.Equal(15, list.getSelectedItemIndex());
			Assert.Equal(new RectangleF(50, 70 + 5 * 44, 600, 40), ElementOf(list.GetRenderList(), "E15").rect);
			// PageUp, F7 and Control+G page back 15, 10, 5, 0; the last PageUp stays at 0.
			list.Press(PageUp, F7, Control | G, PageUp);
			Assert.Equal(0, list.getSelectedItemIndex());
		}

		[Fact]
		public void IconViewLaysEntriesOutInRows() {
			UiList list = MakeList(screen, 0, 14, MODE_ICON);
			list.GetRenderList();
			// Four columns of 110-pixel cells on a 120 step. Right then Down gives 0, 1, 5; E5 is
			// column 1, row 1: x = 50 + 120 = 170, y = 70 + 120 = 190.
			list.Press(Right, Down);
			ArrayList render = list.GetRenderList();
			// Twelve entry elements, E0 to E11, fill three rows, plus four other elements; E12
			// would start a fourth row, below the screen.
			Assert.Equal(16, render.Count);
			GBPVRUiElement selected = ElementOf(render, "E5");
			Assert.EndsWith(":IconViewSelectedItem", selected.name);
			Assert.Equal(new RectangleF(170, 190, 110, 110), selected.rect);
			Assert.Equal(new RectangleF(410, 310, 110, 110), ElementOf(render, "E11").rect);
			Assert.Null(ElementOf(render, "E12"));
		}

		[Fact]
		public void IconViewMovesOnlyWhereARowExistsAndLeavesFromTheFirstColumn() {
			UiList list = MakeList(screen, 0, 14, MODE_ICON);
			list.GetRenderList();
			// From index 0, Up finds no row above, and Left in the first column calls ExitLeft.
			// The earlier call is setItemList reporting E0.
			list.Press(Up, Left);
			Assert.Equal(0, list.getSelectedItemIndex());
			Assert.Equal(new[] { "selected E0", "exit" }, screen.calls);
			// Right, Right reaches 2; Up from the top row stays there.
			list.Press(Right, Right, Up);
			Assert.Equal(2, list.getSelectedItemIndex());
			// Down goes 2, 6, 10. A further Down would be 14, past the last entry 13, so the
			// selection stays at 10.
			list.Press(Down, Down, Down);
			Assert.Equal(10, list.getSelectedItemIndex());
			// Left to 9, Down to 13, which is column 1, row 3. The view scrolls by one row, so row
			// 3 draws at y 310.
			list.Press(Left, Down);
			Assert.Equal(13, list.getSelectedItemIndex());
			Assert.Equal(new RectangleF(170, 310, 110, 110), ElementOf(list.GetRenderList(), "E13").rect);
			// Right from the last entry stays at 13; Up then goes to 9.
			list.Press(Right, Up);
			Assert.Equal(9, list.getSelectedItemIndex());
		}

		[Fact]
		public void IconViewForcedRedrawReplacesTheCachedElement() {
			UiList list = MakeList(screen, 0, 3, MODE_ICON);
			GBPVRUiElement old = At(list.GetRenderList(), 2);
			UiList.Item item = (UiList.Item)list.getItemList()[1];
			// FORCE_RERENDER on E1 makes the next render build a new element for it and remove the
			// property, so the render after that reuses the new element.
			item.AddProperty("FORCE_RERENDER", true);
			GBPVRUiElement fresh = At(list.GetRenderList(), 2);
			Assert.NotSame(old, fresh);
			Assert.False(item.properties.ContainsKey("FORCE_RERENDER"));
			Assert.Same(fresh, At(list.GetRenderList(), 2));
		}

		[Fact]
		public void FilmstripShowsAPreviewOfTheSelectionAndLeavesUpOrLeft() {
			UiList list = MakeList(screen, 0, 8, MODE_FILMSTRIP);
			// The preview is element 1, placed at the skin's preview rectangle; the strip below it
			// holds 110x150 cells on a 120 step.
			ArrayList render = list.GetRenderList();
			GBPVRUiElement preview = At(render, 1);
			Assert.Equal("film strip preview image", preview.name);
			Assert.Equal(new RectangleF(50, 70, 300, 240), preview.rect);
			// Copies the preview's pixels, because the element's own image is redrawn in place.
			Bitmap before = new Bitmap(preview.image);
			// Five Rights select E5. Five cells fit, so E5 takes the last cell, x = 50 + 4 * 120 =
			// 530, and E1 takes the first.
			list.Press(Right, Right, Right, Right, Right);
			render = list.GetRenderList();
			Assert.Equal(new RectangleF(50 + 4 * 120, 330, 110, 150), ElementOf(render, "E5").rect);
			Assert.Equal(new RectangleF(50, 330, 110, 150), ElementOf(render, "E1").rect);
			// The same preview element stays in use; its image changed, and forceRefresh tells the
			// renderer so.
			Assert.True(preview.forceRefresh);
			Assert.False(SamePixels(before, preview.image));
			screen.calls.Clear();
			// From index 0, both Up and Left call ExitLeft.
			list.suggestSelectionIndex(0);
			list.Press(Up, Left);
			Assert.Equal(new[] { "exit", "exit" }, screen.calls);
		}

		[Fact]
		public void CoversViewUsesTheCoversPlacement() {
			UiList list = MakeList(screen, 1, 6, MODE_COVERS);
			// Covers cells are 110x160 on a 130 step at y 200, four to a screen: F0, E0, E1, E2.
			// E3 is off screen.
			ArrayList render = list.GetRenderList();
			Assert.EndsWith(":CoversViewSelectedFolder", ElementOf(render, "F0").name);
			Assert.Equal(new RectangleF(50, 200, 110, 160), ElementOf(render, "F0").rect);
			Assert.Equal(new RectangleF(180, 200, 110, 160), ElementOf(render, "E0").rect);
			Assert.Null(ElementOf(render, "E3"));
			// Index 6 is E5, since F0 takes index 0. It goes to the last cell, x = 50 + 3 * 130 =
			// 440.
			list.suggestSelectionIndex(6);
			Assert.Equal(new RectangleF(440, 200, 110, 160), ElementOf(list.GetRenderList(), "E5").rect);
			// One list showing both views keeps each at its own placement, in either order.
			list.setViewMode(MODE_FILMSTRIP);
			// After the switch to the filmstrip, E5 draws on the 120 step: 410 = 50 + 3 * 120.
			// Going the other way, from the filmstrip's last cell, puts E5 back at the covers'
			// 440.
			Assert.Equal(new RectangleF(410, 330, 110, 150), ElementOf(list.GetRenderList(), "E5").rect);
			UiList other = MakeList(screen, 0, 6, MODE_FILMSTRIP);
			other.suggestSelectionIndex(5);
			Assert.Equal(new RectangleF(530, 330, 110, 150), ElementOf(other.GetRenderList(), "E5").rect);
			other.setViewMode(MODE_COVERS);
			Assert.Equal(new RectangleF(440, 200, 110, 160), ElementOf(other.GetRenderList(), "E5").rect);
		}

		[Fact]
		public void MmcDigitsEnterAndClicksActivateEntries() {
			UiList list = MakeList(screen, 0, 25, MODE_LIST);
			list.setMMCMode(true);
			// In MMC mode the buttons are 170x90. Element 10 is the next-page button and element
			// 11 the highlight, which sits on the first button at (100, 80) while E0 is selected.
			ArrayList render = list.GetRenderList();
			Assert.Equal(12, render.Count);
			Assert.Equal(new RectangleF(460, 380, 170, 90), At(render, 10).rect);
			Assert.Equal("MMC Button Selected", At(render, 11).name);
			Assert.Equal(new RectangleF(100, 80, 170, 90), At(render, 11).rect);
			screen.calls.Clear();
			// After D3 and D0 the selection is index 9. The five activations from these keys and
			// the two clicks are checked below, in order.
			list.Press(D3, D0);
			Assert.Equal(9, list.getSelectedItemIndex());
			list.Press(Enter, Right, Enter, D1);
			list.GetRenderList();
			list.OnUiClick(new PointF(185, 425));
			list.GetRenderList();
			list.OnUiClick(new PointF(365, 225));
			Assert.Equal(new[] { "activate E2", "activate E9", "activate E9", "activate E10", "activate E4" }, screen.calls);
		}

		[Fact]
		public void MmcNextPageButtonIsActiveWhenTheNextPageHoldsAnEntry() {
			// Renders the next-page button for a list of count entries. With 11 or 12 entries the
			// next page holds an entry and the button looks the same; with 10 it holds none and
			// the button differs, which fits pages of ten.
			Func<int, Image> nextButton = count => {
				UiList list = MakeList(screen, 0, count, MODE_LIST);
				list.setMMCMode(true);
				return At(list.GetRenderList(), 10).image;
			};
			Assert.True(SamePixels(nextButton(12), nextButton(11)));
			Assert.False(SamePixels(nextButton(10), nextButton(11)));
		}

		[Fact]
		public void MmcPagingReturnsHomeAndEscapesFromTheFirstPage() {
			UiList list = MakeList(screen, 0, 25, MODE_LIST);
			list.setMMCMode(true);
			list.GetRenderList();
			screen.calls.Clear();
			// 25 entries make three pages. Three Nexts stop on the last page, where D5 activates
			// E24. Control+Left goes back to the middle page, where D5 gives E14. One Prior
			// reaches the first page, and the next Prior is passed to the host as Escape.
			list.Press(Next, Next, Next, D5, Control | Left, D5, Prior, Prior);
			Assert.Equal(new[] { "activate E24", "activate E14", "host Escape" }, screen.calls);
			// Home makes the list ask the host to return to the main menu, which the host helper
			// writes to standard output.
			Assert.Contains("host: ReturnToMainMenu", Output(() => list.Press(Home)));
		}

		[Fact]
		public void ListViewKeysMovePageActivateAndLeave() {
			UiList list = MakeList(screen, 0, 20, MODE_LIST);
			list.GetRenderList();
			screen.calls.Clear();
			// From E0: Up stays, Down goes to 1, then PageDown, F8, Control+Right and Control+Left
			// move by eight: 9, 17, 19 (clamped to the last), 11. F7 goes to 3, PageUp clamps at
			// 0, Enter activates E0 and Left exits.
			list.Press(Up, Down, PageDown, F8, Control | Right, Control | Left, F7, PageUp, Enter, Left);
			// Right in the list view moves nothing but is still reported as handled.
			Assert.True(list.OnKeyDown(new System.Windows.Forms.KeyEventArgs(Right)));
			Assert.Equal(new[] { "selected E1", "selected E9", "selected E17", "selected E19", "selected E11", "selected E3",
				"selected E0", "activate E0", "exit" }, screen.calls);
		}

		[Fact]
		public void DisabledSkipKeysLeaveCtrlArrowsUnhandled() {
			UiList list = MakeList(screen, 0, 20, MODE_DETAILS);
			list.GetRenderList();
			try {
				// While switched off, Control+Right and Control+Left return false and leave the
				// selection at 0.
				UiList.DisableSkipForPageUpDown();
				Assert.False(list.OnKeyDown(new System.Windows.Forms.KeyEventArgs(Control | Right)));
				Assert.False(list.OnKeyDown(new System.Windows.Forms.KeyEventArgs(Control | Left)));
				Assert.Equal(0, list.getSelectedItemIndex());
			}
			finally {
				// The switch is static and stays off, so it is turned back on through reflection;
				// other tests rely on Control+arrows paging.
				typeof(UiList).GetField("useSkipKeysForPageUpDown", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			}
		}

		[Fact]
		public void ClicksSelectAndPageAndDoubleClicksActivate() {
			UiList list = MakeList(screen, 0, 20, MODE_LIST);
			list.GetRenderList();
			screen.calls.Clear();
			// The point lies inside row 2, y 138 to 168. A click there selects E2 and returns
			// true; a double click there activates it.
			Assert.True(list.OnUiClick(new PointF(60, 70 + 2 * 34 + 5)));
			Assert.True(list.OnUiDoubleClick(new PointF(60, 70 + 2 * 34 + 5)));
			Assert.Equal(new[] { "selected E2", "activate E2" }, screen.calls);
			// (670, 450) lies in the scroll-down element at (660, 440, 24, 24), which pages down
			// by eight: from 2 to 10.
			Assert.True(list.OnUiClick(new PointF(670, 450)));
			Assert.Equal(10, list.getSelectedItemIndex());
			Assert.Equal("selected E10", screen.calls.Last());
			// A point outside every element returns false for both kinds of click.
			Assert.False(list.OnUiClick(new PointF(5, 5)));
			Assert.False(list.OnUiDoubleClick(new PointF(5, 5)));
		}

		[Fact]
		public void EmptyListShowsTheNoItemsMessageAndRedrawsItInPlace() {
			UiList list = MakeList(screen, 0, 0, MODE_LIST);
			list.setNoItemsMessage("Nothing here");
			// Element 1 is the message, placed at (50, 200, 600, 40).
			GBPVRUiElement message = At(list.GetRenderList(), 1);
			Assert.Equal(new RectangleF(50, 200, 600, 40), message.rect);
			Image image = message.image;
			// Rendering again with the same message leaves forceRefresh false.
			list.GetRenderList();
			Assert.False(message.forceRefresh);
			// A new message is redrawn into the same element and image and raises forceRefresh;
			// its pixels match the composite drawn with @noItemsMessage set to the new text.
			list.setNoItemsMessage("Still nothing");
			Assert.Same(message, At(list.GetRenderList(), 1));
			Assert.Same(image, message.image);
			Assert.True(message.forceRefresh);
			Image expected = new SkinHelper2(SkinFile).getNamedImage("NoItemsMessage", new Hashtable { { "@noItemsMessage", "Still nothing" } });
			Assert.True(SamePixels(expected, image));
		}

		[Fact]
		public void PositionTextReadsSelectionOfCountAndIsRedrawnOnlyWhenItChanges() {
			UiList list = MakeList(screen, 0, 17, MODE_DETAILS);
			// The position text is the one-based selection over the count: index 2 of 17 reads
			// 3/17.
			list.suggestSelectionIndex(2);
			ArrayList render = list.GetRenderList();
			Assert.Contains(list.itemPosElement, render.Cast<object>());
			Assert.Contains(list.scrollDownElement, render.Cast<object>());
			Image expected = new SkinHelper2(SkinFile).getNamedImage("ListPositionInfo", new Hashtable { { "@positionText", "3/17" } });
			Assert.True(SamePixels(expected, list.itemPosElement.image));
			// With forceRefresh lowered by hand, an unchanged position leaves it low; Down changes
			// the text to 4/17 and raises it.
			list.itemPosElement.forceRefresh = false;
			list.GetRenderList();
			Assert.False(list.itemPosElement.forceRefresh);
			list.Press(Down).GetRenderList();
			Assert.True(list.itemPosElement.forceRefresh);
			// In MMC mode the position and scroll elements are left out of the render.
			list.setMMCMode(true);
			render = list.GetRenderList();
			Assert.DoesNotContain(list.itemPosElement, render.Cast<object>());
			Assert.DoesNotContain(list.scrollUpElement, render.Cast<object>());
		}

		[Fact]
		public void SuggestedSelectionIsClampedAndEachViewScrollsToIt() {
			UiList list = MakeList(screen, 0, 17, MODE_LIST);
			list.GetRenderList();
			// 100 clamps to 16, the last index, and E16 lands on the last of the eight rows. -3
			// clamps to 0.
			list.suggestSelectionIndex(100);
			Assert.Equal(16, list.getSelectedItemIndex());
			Assert.Equal(new RectangleF(50, 70 + 7 * 34, 400, 30), ElementOf(list.GetRenderList(), "E16").rect);
			list.suggestSelectionIndex(-3);
			Assert.Equal(0, list.getSelectedItemIndex());
			list.setViewMode(MODE_ICON);
			Assert.Equal(MODE_ICON, list.getViewMode());
			list.GetRenderList();
			// In the icon view, 14 is column 2, row 3. Rows 1 to 3 show, so E14 draws on row 2 at
			// (290, 310).
			list.suggestSelectionIndex(14);
			Assert.Equal(new RectangleF(290, 310, 110, 110), ElementOf(list.GetRenderList(), "E14").rect);
			list.setMMCMode(true);
			list.GetRenderList();
			list.suggestSelectionIndex(13);
			Assert.Equal(13, list.getSelectedItemIndex());
			list.suggestSelectionIndex(9);
			Assert.Equal("E9", Name(list.getSelectedItem()));
			// While MMC mode is on, setViewMode leaves the view at MODE_MMC_BUTTONS.
			list.setViewMode(MODE_LIST);
			Assert.Equal(MODE_MMC_BUTTONS, list.getViewMode());
			// An empty MMC list accepts a suggested 0 and reports 0.
			UiList empty = MakeList(screen, 0, 0, MODE_LIST);
			empty.setMMCMode(true);
			empty.GetRenderList();
			empty.suggestSelectionIndex(0);
			Assert.Equal(0, empty.getSelectedItemIndex());
		}

		[Fact]
		public void ToggleListOrderReversesItemsAndKeepsContainersFirst() {
			UiList list = MakeList(screen, 1, 3, MODE_DETAILS);
			list.GetRenderList();
			// Control+R reverses the three items, and F0 stays first.
			list.Press(Control | R);
			Assert.Equal(new[] { "F0", "E2", "E1", "E0" }, Names(list.getItemList()));
			list.setViewMode(MODE_ICON);
			list.GetRenderList();
			// After Control+R and R the items are back in their original order.
			list.Press(Control | R, R);
			Assert.Equal(new[] { "F0", "E0", "E1", "E2" }, Names(list.getItemList()));
		}

		[Fact]
		public void HiddenListRendersNothingAndInactiveListDrawsSelectedInactive() {
			UiList list = MakeList(screen, 0, 3, MODE_LIST);
			// A hidden list renders no element.
			list.setVisible(false);
			Assert.False(list.isVisible());
			Assert.Empty(list.GetRenderList());
			list.setVisible(true);
			// When the list is deactivated, the selected entry uses the inactive image.
			list.Deactivate();
			GBPVRUiElement inactive = ElementOf(list.GetRenderList(), "E0");
			Assert.EndsWith(":ListViewSelectedInactiveItem", inactive.name);
			inactive.alpha = 0;
			// AboutToBecomeVisible sets the cached elements' alpha back to 255.
			list.AboutToBecomeVisible();
			Assert.Equal(255, inactive.alpha);
			list.Activate();
			Assert.EndsWith(":ListViewSelectedItem", ElementOf(list.GetRenderList(), "E0").name);
		}

		[Fact]
		public void DisposeReleasesSkinResourcesAndHandsEveryElementToTheHost() {
			UiList list = MakeList(screen, 0, 3, MODE_LIST);
			GBPVRUiElement item = ElementOf(list.GetRenderList(), "E1");
			// The list view and then the MMC view are rendered, so the list holds elements from
			// both.
			list.setMMCMode(true);
			list.GetRenderList();
			// Dispose makes the skin dispose the five images it loaded and hands twenty elements
			// to the host, which disposes their images. Reading Width on a disposed Image throws
			// ArgumentException.
			string output = Output(list.Dispose);
			Assert.Contains("host: skin DisposeResources 5 images", output);
			Assert.Contains("host: DisposeResources 20 elements", output);
			Assert.Throws<ArgumentException>(() => item.image.Width);
		}

		[Fact]
		public void CachedElementsAreReusedAndPast40TheOldestIsRedrawn() {
			UiList list = MakeList(screen, 0, 60, MODE_LIST);
			ArrayList first = list.GetRenderList();
			GBPVRUiElement oldest = ElementOf(first, "E0");
			// A second render reuses E1's element rather than building a new one.
			Assert.Same(ElementOf(first, "E1"), ElementOf(list.GetRenderList(), "E1"));
			// Each PageDown moves by eight, and the selection ends on the last row. Five pages
			// reach selection 40 and show E33 to E40, so E0 to E40 all have elements and E0's is
			// untouched.
			for (int page = 0; page < 5; page++) {
				list.Press(PageDown).GetRenderList();
			}
			Assert.False(oldest.forceRefresh);
			// The sixth page, at selection 48, shows E41 to E48. E41 takes over E0's element,
			// which moves to the first row and is redrawn with E41's properties as a normal item.
			list.Press(PageDown);
			Assert.Same(oldest, At(list.GetRenderList(), 1));
			Assert.True(oldest.forceRefresh);
			Assert.Equal(new RectangleF(50, 70, 400, 30), oldest.rect);
			Image expected = new SkinHelper2(SkinFile).getNamedImage("ListViewNormalItem", ((UiList.Item)list.getItemList()[41]).properties);
			Assert.True(SamePixels(expected, oldest.image));
		}
	}
}
