/*
 * Keeps a list of Container and Item entries with one selection, and turns it into GBPVRUiElement
 * render lists for list, details, icon, filmstrip, covers or numbered-button (MMC) views. Each
 * view reads its layout from skin placements the first time it renders. setItemList stores
 * containers ahead of items, and one combined index addresses both; key and click handlers move
 * that index (or, in MMC mode, a ten-entry page plus a button slot) and report picks through
 * CommandCallback. Clicks are hit-tested against clickableRegions, which only a render fills, so
 * GetRenderList must run before OnUiClick or OnUiDoubleClick.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml;
using GBPVR.Public;

namespace GBPVRX2.UiSupport
{
	// A UiList is basically a state machine that provides different views of a list of items. 
	// It is more oriented towards a GUI/Controller pairing. It expects that the UiTask marshalls
	// key entry from the controller to it.
	//
	// This is useful for implementing DVR type interfaces where there is a list and detail
	// sections. Such a design could have two UiLists, ne for the list and one for the
	// details. This class is provided to avoid the need for uses to code their own. 
	// It also ensures a consistant user experience a cross plugins.

	// UiList has been written to support typical behaviours of a list interface. It has been written
	// such that minimal rendering is performed. With a controller the only way to initiate a render is
	// via GetRenderList.This return a list of GBPVRUiElement objects which can be converted into 
	// a GBPVRRenderList. The thinking here is that we use the controller to handle animations and handle
	// key requests.
	// The list may contain objects of either type Item or Container. To allow maximum flexibility
	// Item and Container classes contain a properties Hashmap.
	//
	// Additional functionality provided by a UiList include
	// - render view (listview, detailsview, iconview, filmstripview)

	public class UiList {
		/// <summary>
		/// Required callback. ActivateItem receives the picked entry on Enter, on a digit key or
		/// button click in MMC mode, or on a double-click. ExitLeft is called outside MMC mode when
		/// navigation leaves the list: Left at the edge, Up in filmstrip, or Home in icon view.
		/// Only OnUiDoubleClick checks the callback for null before calling it.
		/// </summary>
		public interface CommandCallback {
			void ActivateItem(object o);
			void ExitLeft();
		}
		/// <summary>
		/// Optional extra interface on the same callback object. Whenever a key or click changes
		/// selectedIndex, and after setItemList on a non-empty list, UiList tests `callback is
		/// CommandCallback2` and passes the newly selected entry to SelectedItem.
		/// </summary>
		public interface CommandCallback2 {
			void SelectedItem(object o);
		}

		public class Item {
			public Hashtable properties = new Hashtable();
			public void AddProperty(string name, object value) {
				properties[name] = value;
			}
		}
		/// <summary>
		/// Same shape as Item. The only difference is that setItemList files containers into their
		/// own list, and that list always comes first in the combined index order.
		/// </summary>
		public class Container {
			public Hashtable properties = new Hashtable();
			public void AddProperty(string name, object value) {
				properties[name] = value;
			}
		}

		/// <summary>
		/// May be null. The key handlers then skip the mapped LIBRARY_PAGE_UP / LIBRARY_PAGE_DOWN
		/// stage and interpret raw key codes only.
		/// </summary>
		private KeyCommandHelper keyHelper;
		/// <summary>
		/// The skin's backing XML. Every view's lazy initialisation reads its attributes from
		/// /settings/Placements/Placement nodes in this document.
		/// </summary>
		XmlDocument skinDocument;
		Image backgroundPicture;
		Image foregroundImage;
		SkinHelper skinHelper;
		public RectangleF position;
		/// <summary>
		/// Created only when the skin defines a ListBackground image. It is drawn at the
		/// constructor's position rectangle, not at a placement rect, and every view except MMC
		/// adds it first so it sits under the entries.
		/// </summary>
		public GBPVRUiElement backgroundUiElement;
		public GBPVRUiElement uiElement;
		/// <summary>
		/// These three stay null unless the skin defines the matching composite image.
		/// GetRenderList and OnUiClick test each one for null before using it.
		/// </summary>
		public GBPVRUiElement itemPosElement;
		public GBPVRUiElement scrollUpElement;
		public GBPVRUiElement scrollDownElement;
		CommandCallback callback;

		/// <summary>
		/// The combined index i maps to containerList[i] when i &lt; containerList.Count, and
		/// otherwise to itemList[i - containerList.Count]. For example, with 2 containers and 3
		/// items, index 3 is itemList[1] and index 4 is the last entry.
		/// </summary>
		ArrayList itemList = new ArrayList();
		ArrayList containerList = new ArrayList();

		object selectedObject = null;

		/// <summary>
		/// Index into the combined container-then-item order, used by every view except MMC. After
		/// suggestSelectionIndex on an empty list it can be -1.
		/// </summary>
		int selectedIndex = 0;
		/// <summary>
		/// Chooses between the Selected and SelectedInactive skin images for the highlighted entry.
		/// Entries that are not highlighted always use the Normal image.
		/// </summary>
		bool active = false;
		string noItemsMessage;
		public string name;
		/// <summary>
		/// Rebuilt at the start of every view render. It maps each drawn rectangle to a combined
		/// index, or to a slot number 0 to 11 in MMC view, and it stays null until the first
		/// render.
		/// </summary>
		private Hashtable clickableRegions;

		/// <summary>
		/// When true, getSelectedItemIndex and getSelectedItem use the MMC page and slot instead of
		/// selectedIndex, ExitLeft is no longer called, and setViewMode is ignored.
		/// </summary>
		bool mmcMode = false;

		GBPVRUiElement noItemsElement;

		private SkinHelper2 skinHelper2;

		// Visiblyity

		bool visible = true;

		/// <summary>
		/// Static, so it affects every UiList. Once cleared, Ctrl+Left and Ctrl+Right are left
		/// unhandled by the list, details and icon handlers instead of paging. Nothing in this
		/// class sets the flag back to true.
		/// </summary>
		public static void DisableSkipForPageUpDown() {
			useSkipKeysForPageUpDown = false;
		}
		// setMMCMode(bool) must be called once to configure this list as MMC style.
		// ViewMode is automatically set
		public void setMMCMode(bool mmcMode) {
			// viewMode becomes MODE_MMC_BUTTONS whatever argument is passed. The argument only
			// sets the mmcMode flag.
			this.mmcMode = mmcMode;
			viewMode = ViewMode.MODE_MMC_BUTTONS;
		}
		/// <summary>
		/// GetRenderList has a builder for every value. OnKeyDown has no case for MODE_COVERS, so
		/// in covers view only its generic Enter fallback responds to keys.
		/// </summary>
		public enum ViewMode {
			MODE_LIST, MODE_DETAILS, MODE_ICON, MODE_FILMSTRIP, 
			MODE_MMC_BUTTONS, 
			MODE_COVERS
		}

		/// <summary>
		/// Holds the no-items text drawn last. The shared no-items image is cleared and redrawn
		/// only when the current message differs from it.
		/// </summary>
		String lastNoItemMessage = "force difference";

		/// <summary>
		/// Cleared when the skin's ListBackground placement carries a forceView attribute.
		/// setViewMode then returns without changing anything.
		/// </summary>
		private bool allowModeChange = true;

		/// <summary>
		/// Field initialisers have already set viewMode to MODE_DETAILS. A forceView value other
		/// than ICON, DETAILS, FILMSTRIP or LIST therefore keeps details view, but mode changes
		/// stay locked. skinHelper2 must be stored before getBackingDocument is read from it.
		/// </summary>
		public UiList(SkinHelper2 skinHelper2, String name, RectangleF position, CommandCallback callback, KeyCommandHelper keyHelper) {

			this.name = name;
			this.position = position;
			this.callback = callback;


			this.skinHelper2 = skinHelper2;
			this.keyHelper = keyHelper;

			skinDocument = skinHelper2.getBackingDocument();

			if (!skinHelper2.isNamedImageEmpty("ListBackground")) {
				Image image = skinHelper2.getNamedImage("ListBackground", new Hashtable());
				backgroundUiElement = new GBPVRUiElement("list background", position, image);
			}

            XmlNode listBackgroundNode = skinDocument.SelectSingleNode( "/settings/Placements/Placement[@name=\"ListBackground\"]");
			if (listBackgroundNode != null && listBackgroundNode.Attributes.GetNamedItem("forceView") != null) {
				allowModeChange = false;
				string forceView = listBackgroundNode.Attributes.GetNamedItem("forceView").InnerText;
				if (forceView != null){
					if (forceView.Equals("ICON")) {
						viewMode = ViewMode.MODE_ICON;
					}
					else if (forceView.Equals("DETAILS")) {
						viewMode = ViewMode.MODE_DETAILS;
					}
					else if (forceView.Equals("FILMSTRIP")) {
						viewMode = ViewMode.MODE_FILMSTRIP;
					}
					else if (forceView.Equals("LIST")) {
						viewMode = ViewMode.MODE_LIST;
					}
				}
			}

			// Each optional element gets its image from a fresh, empty argument table.
			// ListPositionInfo is redrawn later in GetRenderList with @positionText when the
			// position text changes.
			if (skinHelper2.checkCompositeImageDefined("ListPositionInfo")) {
				Hashtable args1 = new Hashtable();
				itemPosElement = new GBPVRUiElement("item pos info", skinHelper2.getPlacementRect("ListPositionInfo"), skinHelper2.getNamedImage("ListPositionInfo", args1));
			}

			if (skinHelper2.checkCompositeImageDefined("ListScrollUp")) {
				Hashtable args1 = new Hashtable();
				scrollUpElement = new GBPVRUiElement("scroll up", skinHelper2.getPlacementRect("ListScrollUp"), skinHelper2.getNamedImage("ListScrollUp", args1));
			}

			if (skinHelper2.checkCompositeImageDefined("ListScrollDown")) {
				Hashtable args1 = new Hashtable();
				scrollDownElement = new GBPVRUiElement("scroll down", skinHelper2.getPlacementRect("ListScrollDown"), skinHelper2.getNamedImage("ListScrollDown", args1));
            }

		}

		/// <summary>
		/// Resets only the cached entry elements to fully opaque. Background, no-items, MMC button
		/// and position elements keep their current alpha until GetRenderList sets every returned
		/// element to 255.
		/// </summary>
		public void AboutToBecomeVisible() {
			foreach(GBPVRUiElement el in itemUiCache.Values) {
				el.alpha = 255;
            }
		}
		public void setVisible(bool visible) {
			this.visible = visible;
		}
		public bool isVisible() {
			return visible;
		}

		/// <summary>
		/// In MMC mode the result is page start plus slot. Slot 9 is the previous-page button, so
		/// slot 10 (the "0" key) stands for the page's tenth entry. For example, page start 20 and
		/// slot 4 give 24, and slot 10 gives 29.
		/// </summary>
		public int getSelectedItemIndex() { 
			if (mmcMode) {
				int index = mmcViewVisibleIndex + mmcViewScreenIndex;
				if (mmcViewScreenIndex == 10) {
					index = mmcViewVisibleIndex + 9;
				}
				return index;
			}
			return selectedIndex;
		}
		/// <summary>
		/// In MMC mode, a slot past the end of the list falls through to the selectedIndex lookup
		/// below. That lookup needs at least one entry: with both lists empty the itemList access
		/// is out of range and ArrayList throws.
		/// </summary>
		public object getSelectedItem() {
			if (mmcMode) {
				int index = mmcViewVisibleIndex + mmcViewScreenIndex;
				if (mmcViewScreenIndex == 10) {
					index = mmcViewVisibleIndex + 9;
				}
				object slotObject = null;
				if (index < containerList.Count) {
					slotObject = containerList[index];
				} else if (index - containerList.Count < itemList.Count) {
					slotObject = itemList[index- containerList.Count];
				}
				if (slotObject != null) return slotObject;
			}

			object o = null;
			if (selectedIndex < containerList.Count) {
				o = containerList[selectedIndex];
			}
			else {
				o = itemList[selectedIndex-containerList.Count];
			}
			return o;
		}

		/// <summary>
		/// Objects that are neither Item nor Container are dropped. Each type keeps its relative
		/// order, and containers end up ahead of items. The caller's list is copied into new
		/// ArrayLists, every view's scroll window and the MMC page and slot are reset, and the
		/// first entry, if any, is reported to CommandCallback2. The image cache is left alone; its
		/// keys come from property contents, so stale entries age out.
		/// </summary>
		public void setItemList(ArrayList itemList) {
			selectedIndex = 0;
			this.containerList = new ArrayList();
			this.itemList = new ArrayList();			
			foreach (Object obj in itemList) {
				if (obj is Item) {
					this.itemList.Add(obj);
				} else if (obj is Container) {
					this.containerList.Add(obj);
				}
			}
			selectedIndex = 0;
			listViewVisibleIndex = 0;
			iconViewVisibleIndex = 0;
			filmstripViewVisibleIndex = 0;
			detailsViewVisibleIndex = 0;
			mmcViewVisibleIndex = 0;
			mmcViewScreenIndex = 0;
			if (callback is CommandCallback2) {
				if (selectedIndex >= 0 && selectedIndex < containerList.Count + itemList.Count) {
					if (selectedIndex < containerList.Count) {
						selectedObject = containerList[selectedIndex];
					}
					else {
						selectedObject = itemList[selectedIndex-containerList.Count];
					}
					((CommandCallback2)callback).SelectedItem(selectedObject);
				}
			}
		}
		/// <summary>
		/// Returns a fresh list whose order is the combined index order, containers first, so
		/// positions in it match selectedIndex.
		/// </summary>
		public ArrayList getItemList() {
			ArrayList list = new ArrayList();
			list.AddRange(containerList);
			list.AddRange(itemList);
			return list;
		}

		public int getContainerCount() {
			return containerList.Count;
		}
		public void Activate() {
			active = true;
		}
		public void Deactivate() {
			active = false;
		}



		bool initialisedIconView = false;
		bool initialisedMMCView = false;
		bool initialisedListView = false;
		bool initialisedDetailsView = false;
		bool initialisedFilmstripView = false;
		bool initialisedCoversView = false;
		/// <summary>
		/// On the first call this reads loc, spacing and rows from the ListView placement using the
		/// invariant culture. Each call then scrolls the window so selectedIndex is visible, lays
		/// rows out at y + row * spacing, and records each row's rectangle in clickableRegions. The
		/// placement node and its loc, spacing and rows attributes must exist.
		/// </summary>
		public ArrayList GetRenderListForListView() {
			// initialise any relevant fields
			if (!initialisedListView) {
				// default attributes
				initialisedListView = true;
				string placementName = "/settings/Placements/Placement[@name=\"ListView\"]";
				Logger.Verbose("loading " + placementName);
				XmlNode placementNode = skinDocument.SelectSingleNode(placementName);

				// loc is split at its first comma and both halves are trimmed. For example, "100,
				// 50" gives x 100 and y 50.
				string location = placementNode.Attributes.GetNamedItem("loc").InnerText;
				float x = Single.Parse(location.Substring(0, location.IndexOf(",")).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				float y = Single.Parse(location.Substring(location.IndexOf(",")+1).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				listViewLocation = new PointF(x, y);
				listViewSpacing = Single.Parse(placementNode.Attributes.GetNamedItem("spacing").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
			
				listViewRows = Int32.Parse(placementNode.Attributes.GetNamedItem("rows").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
			}

			// Replacing the table here means a click can only hit rows drawn by the latest render.
			clickableRegions = new Hashtable();
			ArrayList retUiElements = new ArrayList();

			// add a list background
			if (backgroundUiElement != null) {
				retUiElements.Add(backgroundUiElement);
			}
			if (containerList.Count == 0 && itemList.Count == 0) {
				// if we dont have another image to draw for this change int othe render list then we will never draw it.
				// this could be the cause for the original black out problem. Came about because the containerList had changed
				// but not the itemList

					// no items yet noItemsMessage has changed
				Hashtable args1 = new Hashtable();
				args1["@noItemsMessage"] = noItemsMessage;
				// The no-items element is shared by every view. It is created once, and later
				// message changes are redrawn onto its existing bitmap, with forceRefresh set so
				// the new pixels are picked up.
				if (noItemsElement == null) {
					noItemsElement = new GBPVRUiElement("no items messge", skinHelper2.getPlacementRect("NoItemsMessage"), skinHelper2.getNamedImage("NoItemsMessage", args1));
				}
				else if (lastNoItemMessage != noItemsMessage) {
					Graphics g = Graphics.FromImage(noItemsElement.image);
					g.Clear(System.Drawing.Color.Transparent);
					g.Dispose();
					skinHelper2.getNamedImage(noItemsElement.image, "NoItemsMessage", args1);
					noItemsElement.forceRefresh = true;
				}
				lastNoItemMessage = noItemsMessage;
				retUiElements.Add(noItemsElement);
			}
			else {
				// Scrolls so the selection is the last visible row. For example, with 8 rows,
				// window start 0 and selectedIndex 10, 0 + 8 <= 10, so the window start becomes 3
				// and rows 3 to 10 show.
				if (listViewVisibleIndex + listViewRows <= selectedIndex) {
					listViewVisibleIndex = selectedIndex -listViewRows + 1;
				}
				if (selectedIndex < listViewVisibleIndex) {
					listViewVisibleIndex = selectedIndex;
				}

				// Stops early when fewer entries remain than rows, so a short list draws only its
				// own rows.
				for (int index = 0; index < listViewRows; index++) {
					if (listViewVisibleIndex + index >= itemList.Count + containerList.Count) {
						break;
					}
					object o;
					if (listViewVisibleIndex + index < containerList.Count) {
						o = containerList[listViewVisibleIndex + index];
					}
					else {
						o = itemList[listViewVisibleIndex + index - containerList.Count];
					}
					bool selected = false;
					if (listViewVisibleIndex + index == selectedIndex) {
						selected = true;
					}
					Hashtable args1 = null;
					String imageName = "";
					if (o is Item) {
						Item item = (Item)o;
						// These writes go into the entry's own properties table, so the skin sees
						// the type and image name as arguments, and both become part of the cache
						// key below.
						item.properties["OBJECT_TYPE"] = "Item";
						if (selected && active) {
							imageName = "ListViewSelectedItem";
						}
						else if (selected && !active) {
							imageName = "ListViewSelectedInactiveItem";
						}
						else {
							imageName = "ListViewNormalItem";
						}
						item.properties["OBJECT_IMAGE"] = imageName;
						args1 = item.properties;
					}
					else if (o is Container) {
						Container cont = (Container)o;
						cont.properties["OBJECT_TYPE"] = "Container";
						if (selected && active) {
							imageName = "ListViewSelectedFolder";
						}
						else if (selected && !active) {
							imageName = "ListViewSelectedInactiveFolder";
						}
						else {
							imageName = "ListViewNormalFolder";
						}
						cont.properties["OBJECT_IMAGE"] = imageName;
						args1 = cont.properties;
					}

					// The key includes every property, the selection flag and the view mode. The
					// same entry therefore gets a separate cached element when highlighted, when
					// not highlighted, and in each view.
					string hashCode = GetHashString(args1,selected); // http://msdn2.microsoft.com/en-us/library/system.object.gethashcode.aspx

					float x = listViewLocation.X;
					float y = listViewLocation.Y;
					SizeF size = skinHelper2.getPlacementRect("ListView").Size;
					GBPVRUiElement cachedImage = null;
					// Cache hit: the element is moved to this row's position and to the front of
					// the aging list, marking it most recently used.
					if (itemUiCache.ContainsKey(hashCode)) {
						cachedImage = (GBPVRUiElement)itemUiCache[hashCode];
						RectangleF rect = new RectangleF(x,y+index*listViewSpacing,size.Width,size.Height);
						cachedImage.SetRect(rect);
						itemUiCacheAging.Remove(cachedImage);
						itemUiCacheAging.Insert(0,cachedImage);
					}
					else {
						RectangleF rect = new RectangleF(x,y+index*listViewSpacing,size.Width,size.Height);
						Size size1 = skinHelper2.getNamedImagePixelSize(imageName);
						// Recycling starts only when the aging list already holds more than
						// VISIBLE_CACHE_MAXITEMS elements, so the cache grows to 41 and then stays
						// at 41. The tail element is unlinked from all three cache structures and
						// its bitmap is reused. A new image is built only if the skin image's
						// pixel size no longer matches.
						if (itemUiCacheAging.Count > VISIBLE_CACHE_MAXITEMS) {
							cachedImage = (GBPVRUiElement)itemUiCacheAging[itemUiCacheAging.Count-1];
							string hashKey = (string)itemUiElementHashMap[cachedImage];
							itemUiCache.Remove(hashKey);
							itemUiElementHashMap.Remove(cachedImage);
							itemUiCacheAging.RemoveAt(itemUiCacheAging.Count-1);
							cachedImage.SetRect(rect);
							if (size1 != cachedImage.image.Size) {
								// just in case image size has changed, lets redo the whole image
								Logger.Verbose("image size changed from cached image....recreating new cached image");
								cachedImage.image = skinHelper2.getNamedImage(imageName,args1);
							}
							else {
								Graphics g = Graphics.FromImage(cachedImage.image);
								g.Clear(System.Drawing.Color.Transparent);
								g.Dispose();
								Logger.Verbose("Redrawing image....");
								skinHelper2.getNamedImage(cachedImage.image,imageName,args1);
								
							}
							cachedImage.forceRefresh = true;
						}
						else {
							Image image = null;
							Logger.Verbose("drawing image....");
							image = skinHelper2.getNamedImage(imageName,args1);
							cachedImage = new GBPVRUiElement("ui-list-item:"+hashCode+":"+imageName, rect, image);
						}
						// All three structures must stay in step: itemUiCache maps key to element,
						// itemUiCacheAging orders elements newest first, and itemUiElementHashMap
						// maps element back to key so eviction can find the key to remove.
						itemUiCache[hashCode] = cachedImage;
						itemUiCacheAging.Insert(0,cachedImage);
						itemUiElementHashMap[cachedImage] = hashCode;
					}

					cachedImage.alpha = 255;
					retUiElements.Add(cachedImage);

					// RectangleF is a struct, so the key stores this row's rectangle as it is now.
					// The value is the entry's combined index, which OnUiClick copies into
					// selectedIndex.
					clickableRegions.Add(cachedImage.rect, listViewVisibleIndex+index);
				}
			}

			return retUiElements;
		}
		/// <summary>
		/// Only stored. It is drawn at the next render that finds the list empty, and redrawn then
		/// only if it differs from the message drawn last.
		/// </summary>
		public void setNoItemsMessage(String message) {
			noItemsMessage = message;
		}

		public ViewMode getViewMode() {
			return viewMode;
		}

		/// <summary>
		/// Ignored when the skin forces a view or in MMC mode. Otherwise it re-runs
		/// suggestSelectionIndex with the current selection so the new view's scroll window is
		/// aligned with it.
		/// </summary>
		public void setViewMode(ViewMode mode) {
			if (!allowModeChange) return;
			if (!mmcMode){
				viewMode = mode;
				suggestSelectionIndex(selectedIndex);
			}
		}

		/// <summary>
		/// Clamps the index into 0..count-1; with an empty list this leaves selectedIndex at -1.
		/// Each case moves only the current view's window, and returns untouched if that view has
		/// not rendered yet, because its rows and columns are still unread; its builder aligns the
		/// window on first render. Any exception from the window arithmetic is caught and ignored.
		/// </summary>
		public void suggestSelectionIndex(int index) {
			if (index < 0) index = 0;
			if (index < itemList.Count + containerList.Count) {
				selectedIndex = index;
			}
			else {
				selectedIndex = itemList.Count + containerList.Count - 1;
			}
			try {
				switch(viewMode) {
					case ViewMode.MODE_LIST:
						if (!initialisedListView) return;
						if (selectedIndex < listViewVisibleIndex) {
							listViewVisibleIndex = selectedIndex;
						}
						if (selectedIndex >= listViewVisibleIndex + listViewRows) {
							listViewVisibleIndex = selectedIndex-(listViewRows-1);
						}
						break;
					case ViewMode.MODE_DETAILS:
						if (!initialisedDetailsView) return;
						if (selectedIndex < detailsViewVisibleIndex) {
							detailsViewVisibleIndex = selectedIndex;
						}
						if (selectedIndex >= detailsViewVisibleIndex + detailsViewRows) {
							detailsViewVisibleIndex = selectedIndex-(detailsViewRows-1);
						}
						break;
					case ViewMode.MODE_ICON:
						if (!initialisedIconView) return;
						if (selectedIndex < iconViewVisibleIndex) {
							// Icon windows always start on a row boundary. For example, with 4
							// columns, 3 rows, window 0 and selectedIndex 13, 13 >= 12, so the
							// start becomes 12 and then steps back two rows to 4, showing 4 to 15
							// with 13 on the last row.
							iconViewVisibleIndex = (selectedIndex/iconViewColumns)*iconViewColumns;
						}
						if (selectedIndex >= iconViewVisibleIndex + (iconViewColumns*iconViewRows)) {
							iconViewVisibleIndex = (selectedIndex/iconViewColumns)*iconViewColumns;
							for (int i = 0; i < iconViewRows-1; i++) {
								if (iconViewVisibleIndex >= iconViewColumns) {
									iconViewVisibleIndex -= iconViewColumns;
								}
							}
						}
						break;
					case ViewMode.MODE_MMC_BUTTONS:
						if (!initialisedMMCView || selectedIndex < 0) return;
						// MMC pages hold ten entries, so the page start is the multiple of ten
						// that contains the index. An empty list keeps its page and slot.
						if (selectedIndex >= mmcViewVisibleIndex + 10 || selectedIndex < mmcViewVisibleIndex) {
							// Example: selectedIndex 23 makes the loop try page starts 0, 10 and
							// 20, and stop at 20.
							mmcViewVisibleIndex = 0;
							while (selectedIndex >= mmcViewVisibleIndex + 10 || selectedIndex < mmcViewVisibleIndex) {
								mmcViewVisibleIndex += 10;
							}
						}
						// Slot is the position within the page, except that position 9 moves to
						// slot 10, because slot 9 is the previous-page button. For example, index
						// 29 gives page 20 and slot 10.
						this.mmcViewScreenIndex = selectedIndex%10;
						if (mmcViewScreenIndex == 9) mmcViewScreenIndex = 10;
						break;
					case ViewMode.MODE_FILMSTRIP:
						if (!initialisedFilmstripView) return;
						if (selectedIndex < filmstripViewVisibleIndex) {
							filmstripViewVisibleIndex = selectedIndex;
						}
						// Filmstrip scrolls one entry at a time. For example, with 3 columns,
						// window 0 and selectedIndex 5, the start becomes 3 and entries 3 to 5
						// show.
						if (selectedIndex >= filmstripViewVisibleIndex + filmstripColumns) {
							filmstripViewVisibleIndex = selectedIndex-(filmstripColumns-1);
						}
						break;
				}
			}
			catch(Exception){}
		}



		/// <summary>
		/// Works like the list view but reads the DetailsView placement and the DetailsView images.
		/// Its page keys move by rows - 1 instead of rows.
		/// </summary>
		public ArrayList GetRenderListForDetailsView() {
			// initialise any relevant fields
			if (!initialisedDetailsView) {
				// default attributes
				initialisedDetailsView = true;
				string placementName = "/settings/Placements/Placement[@name=\"DetailsView\"]";
				Logger.Verbose("loading " + placementName);
				XmlNode placementNode = skinDocument.SelectSingleNode(placementName);

				string location = placementNode.Attributes.GetNamedItem("loc").InnerText;
				float x = Single.Parse(location.Substring(0, location.IndexOf(",")).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				float y = Single.Parse(location.Substring(location.IndexOf(",")+1).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				detailsViewLocation = new PointF(x, y);
				detailsViewSpacing = Single.Parse(placementNode.Attributes.GetNamedItem("spacing").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
			
				detailsViewRows = Int32.Parse(placementNode.Attributes.GetNamedItem("rows").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
			}

			clickableRegions = new Hashtable();
			ArrayList retUiElements = new ArrayList();

			// add a list background
			if (backgroundUiElement != null) {
				retUiElements.Add(backgroundUiElement);
			}
			if (containerList.Count == 0 && itemList.Count == 0) {
				// if we dont have another image to draw for this change int othe render list then we will never draw it.
				// this could be the cause for the original black out problem. Came about because the containerList had changed
				// but not the itemList

					// no items yet noItemsMessage has changed
				Hashtable args1 = new Hashtable();
				args1["@noItemsMessage"] = noItemsMessage;
				if (noItemsElement == null) {
					noItemsElement = new GBPVRUiElement("no items messge", skinHelper2.getPlacementRect("NoItemsMessage"), skinHelper2.getNamedImage("NoItemsMessage", args1));
				}
				else if (lastNoItemMessage != noItemsMessage) {
					Graphics g = Graphics.FromImage(noItemsElement.image);
					g.Clear(System.Drawing.Color.Transparent);
					g.Dispose();
					skinHelper2.getNamedImage(noItemsElement.image, "NoItemsMessage", args1);
					noItemsElement.forceRefresh = true;
				}
				lastNoItemMessage = noItemsMessage;
				retUiElements.Add(noItemsElement);
			}
			else {
				if (detailsViewVisibleIndex + detailsViewRows <= selectedIndex) {
					detailsViewVisibleIndex = selectedIndex -detailsViewRows + 1;
				}
				if (selectedIndex < detailsViewVisibleIndex) {
					detailsViewVisibleIndex = selectedIndex;
				}

				Logger.Verbose("selectedIndex = " + selectedIndex + "     detailsViewVisibleIndex = " + detailsViewVisibleIndex);

				// Keeps the window start from going negative before the rows are indexed.
				if (detailsViewVisibleIndex < 0) {
					detailsViewVisibleIndex = 0;
				}

				for (int index = 0; index < detailsViewRows; index++) {
					if (detailsViewVisibleIndex + index >= itemList.Count + containerList.Count) {
						break;
					}
					// Prevent stray exceptions if inex goes out of bounds. The problem is that screen is 'blacked out', but we don;t crash.


					object o;
					if (detailsViewVisibleIndex + index < containerList.Count) {
						o = containerList[detailsViewVisibleIndex + index];
					}
					else {
						o = itemList[detailsViewVisibleIndex + index - containerList.Count];
					}
					bool selected = false;
					if (detailsViewVisibleIndex + index == selectedIndex) {
						selected = true;
					}
					Hashtable args1 = null;
					String imageName = "";
					if (o is Item) {
						Item item = (Item)o;
						item.properties["OBJECT_TYPE"] = "Item";
						if (selected && active) {
							imageName = "DetailsViewSelectedItem";
						}
						else if (selected && !active) {
							imageName = "DetailsViewSelectedInactiveItem";
						}
						else {
							imageName = "DetailsViewNormalItem";
						}
						item.properties["OBJECT_IMAGE"] = imageName;
						args1 = item.properties;
					}
					else if (o is Container) {
						Container cont = (Container)o;
						cont.properties["OBJECT_TYPE"] = "Container";
						if (selected && active) {
							imageName = "DetailsViewSelectedFolder";
						}
						else if (selected && !active) {
							imageName = "DetailsViewSelectedInactiveFolder";
						}
						else {
							imageName = "DetailsViewNormalFolder";
						}
						cont.properties["OBJECT_IMAGE"] = imageName;
						args1 = cont.properties;
					}

					string hashCode = GetHashString(args1,selected); // http://msdn2.microsoft.com/en-us/library/system.object.gethashcode.aspx

					float x = detailsViewLocation.X;
					float y = detailsViewLocation.Y;
					SizeF size = skinHelper2.getPlacementRect("DetailsView").Size;

					GBPVRUiElement cachedImage = null;
					if (itemUiCache.ContainsKey(hashCode)) {
						cachedImage = (GBPVRUiElement)itemUiCache[hashCode];
						RectangleF rect = new RectangleF(x,y+index*detailsViewSpacing,size.Width, size.Height);
						cachedImage.SetRect(rect);
						itemUiCacheAging.Remove(cachedImage);
						itemUiCacheAging.Insert(0,cachedImage);
					}
					else {
						RectangleF rect = new RectangleF(x,y+index*detailsViewSpacing,size.Width, size.Height);
						Size size1 = skinHelper2.getNamedImagePixelSize(imageName);
						if (itemUiCacheAging.Count > VISIBLE_CACHE_MAXITEMS) {
							cachedImage = (GBPVRUiElement)itemUiCacheAging[itemUiCacheAging.Count-1];
							string hashKey = (string)itemUiElementHashMap[cachedImage];
							itemUiCache.Remove(hashKey);
							itemUiElementHashMap.Remove(cachedImage);
							itemUiCacheAging.RemoveAt(itemUiCacheAging.Count-1);
							cachedImage.SetRect(rect);
							if (size1 != cachedImage.image.Size) {
								// just in case image size has changed, lets redo the whole image
								Logger.Verbose("image size changed from cached image....recreating new cached image");
								cachedImage.image = skinHelper2.getNamedImage(imageName,args1);
							}
							else {
								Graphics g = Graphics.FromImage(cachedImage.image);
								g.Clear(System.Drawing.Color.Transparent);
								g.Dispose();
								Logger.Verbose("Redrawing image....");
								skinHelper2.getNamedImage(cachedImage.image,imageName,args1);
								
							}
							cachedImage.forceRefresh = true;
						}
						else {
							Image image = null;
							Logger.Verbose("drawing image....");
							image = skinHelper2.getNamedImage(imageName,args1);
							cachedImage = new GBPVRUiElement("ui-list-item:"+hashCode+":"+imageName, rect, image);
						}
						itemUiCache[hashCode] = cachedImage;
						itemUiCacheAging.Insert(0,cachedImage);
						itemUiElementHashMap[cachedImage] = hashCode;
					}

					cachedImage.alpha = 255;
					retUiElements.Add(cachedImage);

					clickableRegions.Add(cachedImage.rect, detailsViewVisibleIndex+index);
				}

			}

			return retUiElements;
		}



		/// <summary>
		/// Lays entries out row by row in a rows x columns grid from the IconView placement. Each
		/// cell is at x + column * horizontalSpacing, y + row * verticalSpacing. rows and columns
		/// are parsed without the invariant culture, while loc and the spacings use it. The window
		/// is not adjusted here; the key handlers and suggestSelectionIndex keep
		/// iconViewVisibleIndex on a row boundary.
		/// </summary>
		public ArrayList GetRenderListForIconView() {
			// initialise any relevant fields
			if (!initialisedIconView) {
				// default attributes
				initialisedIconView = true;
				string placementName = "/settings/Placements/Placement[@name=\"IconView\"]";
				Logger.Verbose("loading " + placementName);
				XmlNode placementNode = skinDocument.SelectSingleNode(placementName);

				string location = placementNode.Attributes.GetNamedItem("loc").InnerText;
				float x = Single.Parse(location.Substring(0, location.IndexOf(",")).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				float y = Single.Parse(location.Substring(location.IndexOf(",")+1).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				iconViewLocation = new PointF(x, y);

				iconViewRows = Int32.Parse(placementNode.Attributes.GetNamedItem("rows").InnerText);
				
				iconViewColumns = Int32.Parse(placementNode.Attributes.GetNamedItem("columns").InnerText);

				iconViewHorizontalSpacing = Single.Parse(placementNode.Attributes.GetNamedItem("horizontalSpacing").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
				iconViewVerticalSpacing = Single.Parse(placementNode.Attributes.GetNamedItem("verticalSpacing").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
			}

			clickableRegions = new Hashtable();
			ArrayList retUiElements = new ArrayList();

			// add a list background
			if (backgroundUiElement != null) {
				retUiElements.Add(backgroundUiElement);
			}
			if (containerList.Count == 0 && itemList.Count == 0) {
				// if we dont have another image to draw for this change int othe render list then we will never draw it.
				// this could be the cause for the original black out problem. Came about because the containerList had changed
				// but not the itemList

					// no items yet noItemsMessage has changed
				Hashtable args1 = new Hashtable();
				args1["@noItemsMessage"] = noItemsMessage;
				if (noItemsElement == null) {
					noItemsElement = new GBPVRUiElement("no items messge", skinHelper2.getPlacementRect("NoItemsMessage"), skinHelper2.getNamedImage("NoItemsMessage", args1));
				}
				else if (lastNoItemMessage != noItemsMessage) {
					Graphics g = Graphics.FromImage(noItemsElement.image);
					g.Clear(System.Drawing.Color.Transparent);
					g.Dispose();
					skinHelper2.getNamedImage(noItemsElement.image, "NoItemsMessage", args1);
					noItemsElement.forceRefresh = true;
				}
				lastNoItemMessage = noItemsMessage;
				retUiElements.Add(noItemsElement);
			}
			else {
				int index = iconViewVisibleIndex; // this can go up to (itemList.Count+containerList.Count)-1;
				int column = 0;
				int row = 0;
        		// Walks from the window start in row-major order and stops when the grid is full
        		// or the list ends, whichever comes first.
        		while (row < iconViewRows && index < containerList.Count + itemList.Count) {
					object o;
					if (index < containerList.Count) {
						o = containerList[index];
					}
					else {
						o = itemList[index-containerList.Count];
					}
					bool selected = false;
					// The grid position recomputes the same value as index, so the highlighted
					// cell is the one whose combined index equals selectedIndex.
					if (iconViewVisibleIndex + row * iconViewColumns + column == selectedIndex) {
						selected = true;
					}
					Hashtable args1 = null;
					String imageName = "";
					if (o is Item) {
						Item item = (Item)o;
						item.properties["OBJECT_TYPE"] = "Item";
						if (selected && active) {
							imageName = "IconViewSelectedItem";
						}
						else if (selected && !active) {
							imageName = "IconViewSelectedInactiveItem";
						}
						else {
							imageName = "IconViewNormalItem";
						}
						item.properties["OBJECT_IMAGE"] = imageName;
						args1 = item.properties;
					}
					else {
						Container cont = (Container)o;
						cont.properties["OBJECT_TYPE"] = "Container";
						if (selected && active) {
							imageName = "IconViewSelectedFolder";
						}
						else if (selected && !active) {
							imageName = "IconViewSelectedInactiveFolder";
						}
						else {
							imageName = "IconViewNormalFolder";
						}
						cont.properties["OBJECT_IMAGE"] = imageName;
						args1 = cont.properties;
					}

					string hashCode = GetHashString(args1,selected); // http://msdn2.microsoft.com/en-us/library/system.object.gethashcode.aspx

					float x = iconViewLocation.X;
					float y = iconViewLocation.Y;
					SizeF size = skinHelper2.getPlacementRect("IconView").Size;

					GBPVRUiElement cachedImage = null;
					if (itemUiCache.ContainsKey(hashCode)) {
						cachedImage = (GBPVRUiElement)itemUiCache[hashCode];
						RectangleF rect = new RectangleF(x+column*iconViewHorizontalSpacing,y+row*iconViewVerticalSpacing,size.Width,size.Height);
						cachedImage.SetRect(rect);
						itemUiCacheAging.Remove(cachedImage);
						itemUiCacheAging.Insert(0,cachedImage);
					}
					else {
						RectangleF rect = new RectangleF(x+column*iconViewHorizontalSpacing,y+row*iconViewVerticalSpacing,size.Width,size.Height);
						Size size1 = skinHelper2.getNamedImagePixelSize(imageName);
						if (itemUiCacheAging.Count > VISIBLE_CACHE_MAXITEMS) {
							cachedImage = (GBPVRUiElement)itemUiCacheAging[itemUiCacheAging.Count-1];
							string hashKey = (string)itemUiElementHashMap[cachedImage];
							itemUiCache.Remove(hashKey);
							itemUiElementHashMap.Remove(cachedImage);
							itemUiCacheAging.RemoveAt(itemUiCacheAging.Count-1);
							cachedImage.SetRect(rect);
							if (size1 != cachedImage.image.Size) {
								// just in case image size has changed, lets redo the whole image
								Logger.Verbose("image size changed from cached image....recreating new cached image");
								cachedImage.image = skinHelper2.getNamedImage(imageName,args1);
							}
							else {
								Graphics g = Graphics.FromImage(cachedImage.image);
								g.Clear(System.Drawing.Color.Transparent);
								g.Dispose();
								Logger.Verbose("Redrawing image....");
								skinHelper2.getNamedImage(cachedImage.image,imageName,args1);
								
							}
							cachedImage.forceRefresh = true;
						}
						else {
							Image image = null;
							Logger.Verbose("drawing image....");
							image = skinHelper2.getNamedImage(imageName,args1);
							cachedImage = new GBPVRUiElement("ui-list-item:"+hashCode+":"+imageName, rect, image);
						}
						// A FORCE_RERENDER flag is removed before the key is recomputed, so the
						// fresh element replaces the old one under the entry's own key.
						if (args1.ContainsKey("FORCE_RERENDER")) {
							args1.Remove("FORCE_RERENDER");
						}
						// On a miss the lookup key still contained FORCE_RERENDER, which is why a
						// flagged entry misses the cache and is drawn afresh even when an
						// unflagged copy exists.
						hashCode = GetHashString(args1,selected);

						// add to hash for cache
						itemUiCache[hashCode] = cachedImage;
						itemUiCacheAging.Insert(0,cachedImage);
						itemUiElementHashMap[cachedImage] = hashCode;

					}

					cachedImage.alpha = 255;
					retUiElements.Add(cachedImage);

					clickableRegions.Add(cachedImage.rect, iconViewVisibleIndex+(row*iconViewColumns)+column);

					index++;
					column++;
					if (column == iconViewColumns) {
						row++;
						column = 0;
					}

				}
			}
			// Only writes a verbose log line for each returned element's alpha.
			foreach(GBPVRUiElement element in retUiElements) {
				Logger.Verbose("AddingListItem: alpha = " + element.alpha);
			}

			return retUiElements;
		}

		/// <summary>
		/// Draws one horizontal row of filmstripColumns entries that scrolls one entry at a time,
		/// plus a FilmstripSelectedPreview element for the highlighted entry. Cells advance x by
		/// spacing and keep the placement's y. The preview is built once and then redrawn in place
		/// only when the selected entry's property string changes.
		/// </summary>
		public ArrayList GetRenderListForFilmstripView() {
			// initialise any relevant fields
			if (!initialisedFilmstripView) {
				// default attributes
				initialisedFilmstripView = true;
				string placementName = "/settings/Placements/Placement[@name=\"FilmstripView\"]";
				Logger.Verbose("loading " + placementName);
				XmlNode placementNode = skinDocument.SelectSingleNode(placementName);

				string location = placementNode.Attributes.GetNamedItem("loc").InnerText;
				float x = Single.Parse(location.Substring(0, location.IndexOf(",")).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				float y = Single.Parse(location.Substring(location.IndexOf(",")+1).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				filmstripViewLocation = new PointF(x, y);
				
				filmstripColumns = Int32.Parse(placementNode.Attributes.GetNamedItem("columns").InnerText);

				filmstripViewSpacing = Single.Parse(placementNode.Attributes.GetNamedItem("spacing").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
			}

			clickableRegions = new Hashtable();
			ArrayList retUiElements = new ArrayList();

			// add a list background
			if (backgroundUiElement != null) {
				retUiElements.Add(backgroundUiElement);
			}
			int itemCount = (itemList.Count + containerList.Count);
			if (itemCount == 0) {
				// if we dont have another image to draw for this change int othe render list then we will never draw it.
				// this could be the cause for the original black out problem. Came about because the containerList had changed
				// but not the itemList

					// no items yet noItemsMessage has changed
				Hashtable args1 = new Hashtable();
				args1["@noItemsMessage"] = noItemsMessage;
				if (noItemsElement == null) {
					noItemsElement = new GBPVRUiElement("no items messge", skinHelper2.getPlacementRect("NoItemsMessage"), skinHelper2.getNamedImage("NoItemsMessage", args1));
				}
				else if (lastNoItemMessage != noItemsMessage) {
					Graphics g = Graphics.FromImage(noItemsElement.image);
					g.Clear(System.Drawing.Color.Transparent);
					g.Dispose();
					skinHelper2.getNamedImage(noItemsElement.image, "NoItemsMessage", args1);
					noItemsElement.forceRefresh = true;
				}
				lastNoItemMessage = noItemsMessage;
				retUiElements.Add(noItemsElement);
			}
			else {
				if (selectedIndex < filmstripViewVisibleIndex) {
					filmstripViewVisibleIndex = selectedIndex;
				}
				if (selectedIndex >= filmstripViewVisibleIndex + filmstripColumns) {
					filmstripViewVisibleIndex = selectedIndex-(filmstripColumns-1);
				}
				// End of the visible range. It is exclusive and never beyond the last entry.
				int visibleToIndex = filmstripViewVisibleIndex + filmstripColumns;
				if (visibleToIndex > itemCount) {
					visibleToIndex = itemCount;
				}

				Hashtable args;
				// The preview takes its arguments from the selected entry, so selectedIndex must
				// be in range here. The non-empty branch guarantees that only as long as
				// selectedIndex was not left stale.
				if (selectedIndex >= containerList.Count) {
					Item item = (Item)itemList[selectedIndex-containerList.Count];
					args = item.properties;
				}
				else {
					Container container = (Container)containerList[selectedIndex];
					args = container.properties;
				}
				if (filmstripPreviewElement == null) {
					filmstripPreviewElement = new GBPVRUiElement("film strip preview image", skinHelper2.getPlacementRect("FilmstripSelectedPreview"), skinHelper2.getNamedImage("FilmstripSelectedPreview", args));
					// The preview key is built with selected=false and before the loop below
					// rewrites OBJECT_IMAGE in the same table, so it reflects the values left by
					// the previous render.
					lastFilmstripPreviewImageHash = GetHashString(args,false);
				}
				else {
					string newHash = GetHashString(args,false);
					if (newHash != lastFilmstripPreviewImageHash) {
						lastFilmstripPreviewImageHash = newHash;
						Graphics g = Graphics.FromImage(filmstripPreviewElement.image);
						g.Clear(System.Drawing.Color.Transparent);
						g.Dispose();
						skinHelper2.getNamedImage(filmstripPreviewElement.image, "FilmstripSelectedPreview", args);
						filmstripPreviewElement.forceRefresh = true;
					}
				}
				retUiElements.Add(filmstripPreviewElement);

				float x = filmstripViewLocation.X;

				for (int index = filmstripViewVisibleIndex; index < visibleToIndex; index++) {
					int listIndex = index;
					object o;
					if (listIndex < containerList.Count) {
						o = containerList[listIndex];
					}
					else {
						o = itemList[listIndex - containerList.Count];
					}
					bool selected = false;
					if (listIndex == selectedIndex) {
						selected = true;
					}
					Hashtable args1 = null;
					String imageName = "";
					if (o is Item) {
						Item item = (Item)o;
						item.properties["OBJECT_TYPE"] = "Item";
						if (selected && active) {
							imageName = "FilmstripViewSelectedItem";
						}
						else if (selected && !active) {
							imageName = "FilmstripViewSelectedInactiveItem";
						}
						else {
							imageName = "FilmstripViewNormalItem";
						}
						item.properties["OBJECT_IMAGE"] = imageName;
						args1 = item.properties;
					}
					else if (o is Container) {
						Container cont = (Container)o;
						cont.properties["OBJECT_TYPE"] = "Container";
						if (selected && active) {
							imageName = "FilmstripViewSelectedFolder";
						}
						else if (selected && !active) {
							imageName = "FilmstripViewSelectedInactiveFolder";
						}
						else {
							imageName = "FilmstripViewNormalFolder";
						}
						cont.properties["OBJECT_IMAGE"] = imageName;
						args1 = cont.properties;
					}

					string hashCode = GetHashString(args1,selected); // http://msdn2.microsoft.com/en-us/library/system.object.gethashcode.aspx

					
					float fy = filmstripViewLocation.Y;
					SizeF size = skinHelper2.getPlacementRect("FilmstripView").Size;

					GBPVRUiElement cachedImage = null;
					if (itemUiCache.ContainsKey(hashCode)) {
						cachedImage = (GBPVRUiElement)itemUiCache[hashCode];
						RectangleF rect = new RectangleF(x,fy,size.Width,size.Height);
						cachedImage.SetRect(rect);
						itemUiCacheAging.Remove(cachedImage);
						itemUiCacheAging.Insert(0,cachedImage);
					}
					else {
						RectangleF rect = new RectangleF(x,fy,size.Width,size.Height);
						Size size1 = skinHelper2.getNamedImagePixelSize(imageName);
						if (itemUiCacheAging.Count > VISIBLE_CACHE_MAXITEMS) {
							cachedImage = (GBPVRUiElement)itemUiCacheAging[itemUiCacheAging.Count-1];
							string hashKey = (string)itemUiElementHashMap[cachedImage];
							itemUiCache.Remove(hashKey);
							itemUiElementHashMap.Remove(cachedImage);
							itemUiCacheAging.RemoveAt(itemUiCacheAging.Count-1);
							cachedImage.SetRect(rect);
							if (size1 != cachedImage.image.Size) {
								// just in case image size has changed, lets redo the whole image
								Logger.Verbose("image size changed from cached image....recreating new cached image");
								cachedImage.image = skinHelper2.getNamedImage(imageName,args1);
							}
							else {
								Graphics g = Graphics.FromImage(cachedImage.image);
								g.Clear(System.Drawing.Color.Transparent);
								g.Dispose();
								Logger.Verbose("Redrawing image....");
								skinHelper2.getNamedImage(cachedImage.image,imageName,args1);
								
							}
							cachedImage.forceRefresh = true;
						}
						else {
							Image image = null;
							Logger.Verbose("drawing image....");
							image = skinHelper2.getNamedImage(imageName,args1);
							cachedImage = new GBPVRUiElement("ui-list-item:"+hashCode+":"+imageName, rect, image);
						}
						itemUiCache[hashCode] = cachedImage;
						itemUiCacheAging.Insert(0,cachedImage);
						itemUiElementHashMap[cachedImage] = hashCode;
					}

					cachedImage.alpha = 255;
					retUiElements.Add(cachedImage);

					// The clickable value is the combined index itself, so a click selects that
					// entry directly.
					clickableRegions.Add(cachedImage.rect, listIndex);

					x += filmstripViewSpacing;

					listIndex++;
					if (listIndex == itemCount) break;
				}

			}

			return retUiElements;
		}


		/// <summary>
		/// Covers needs loc, columns and spacing on the CoversView placement, read into its own
		/// fields. Only the scroll window is shared with the filmstrip view.
		/// </summary>
		public ArrayList GetRenderListForCoversView() {
			string placementName;
			XmlNode placementNode;
			string location;
			float x,y;
			// initialise any relevant fields
			if (!initialisedCoversView) {
				// default attributes
				initialisedCoversView = true;
				placementName = "/settings/Placements/Placement[@name=\"CoversView\"]";
				Logger.Verbose("loading " + placementName);
				placementNode = skinDocument.SelectSingleNode(placementName);

				location = placementNode.Attributes.GetNamedItem("loc").InnerText;
				x = Single.Parse(location.Substring(0, location.IndexOf(",")).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				y = Single.Parse(location.Substring(location.IndexOf(",")+1).Trim(),System.Globalization.NumberFormatInfo.InvariantInfo);
				coversViewLocation = new PointF(x, y);
				
				coversColumns = Int32.Parse(placementNode.Attributes.GetNamedItem("columns").InnerText);

				coversViewSpacing = Single.Parse(placementNode.Attributes.GetNamedItem("spacing").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
			}

			clickableRegions = new Hashtable();
			ArrayList retUiElements = new ArrayList();

			// add a list background
			if (backgroundUiElement != null) {
				retUiElements.Add(backgroundUiElement);
			}
			int itemCount = (itemList.Count + containerList.Count);
			if (itemCount == 0) {
				// if we dont have another image to draw for this change int othe render list then we will never draw it.
				// this could be the cause for the original black out problem. Came about because the containerList had changed
				// but not the itemList

					// no items yet noItemsMessage has changed
				Hashtable args1 = new Hashtable();
				args1["@noItemsMessage"] = noItemsMessage;
				if (noItemsElement == null) {
					noItemsElement = new GBPVRUiElement("no items messge", skinHelper2.getPlacementRect("NoItemsMessage"), skinHelper2.getNamedImage("NoItemsMessage", args1));
				}
				else if (lastNoItemMessage != noItemsMessage) {
					Graphics g = Graphics.FromImage(noItemsElement.image);
					g.Clear(System.Drawing.Color.Transparent);
					g.Dispose();
					skinHelper2.getNamedImage(noItemsElement.image, "NoItemsMessage", args1);
					noItemsElement.forceRefresh = true;
				}
				lastNoItemMessage = noItemsMessage;
				retUiElements.Add(noItemsElement);
			}
			else {
				if (selectedIndex < filmstripViewVisibleIndex) {
					filmstripViewVisibleIndex = selectedIndex;
				}
				if (selectedIndex >= filmstripViewVisibleIndex + coversColumns) {
					filmstripViewVisibleIndex = selectedIndex-(coversColumns-1);
				}
				int visibleToIndex = filmstripViewVisibleIndex + coversColumns;
				if (visibleToIndex > itemCount) {
					visibleToIndex = itemCount;
				}

				Hashtable args;
				if (selectedIndex >= containerList.Count) {
					Item item = (Item)itemList[selectedIndex-containerList.Count];
					args = item.properties;
				}
				else {
					Container container = (Container)containerList[selectedIndex];
					args = container.properties;
				}

				// Resets x, which earlier held the parsed loc value, to the row's left edge before
				// cells are placed.
				x = coversViewLocation.X;

				for (int index = filmstripViewVisibleIndex; index < visibleToIndex; index++) {
					int listIndex = index;
					object o;
					if (listIndex < containerList.Count) {
						o = containerList[listIndex];
					}
					else {
						o = itemList[listIndex - containerList.Count];
					}
					bool selected = false;
					if (listIndex == selectedIndex) {
						selected = true;
					}
					Hashtable args1 = null;
					String imageName = "";
					if (o is Item) {
						Item item = (Item)o;
						item.properties["OBJECT_TYPE"] = "Item";
						if (selected && active) {
							imageName = "CoversViewSelectedItem";
						}
						else if (selected && !active) {
							imageName = "CoversViewSelectedInactiveItem";
						}
						else {
							imageName = "CoversViewNormalItem";
						}
						item.properties["OBJECT_IMAGE"] = imageName;
						args1 = item.properties;
					}
					else if (o is Container) {
						Container cont = (Container)o;
						cont.properties["OBJECT_TYPE"] = "Container";
						if (selected && active) {
							imageName = "CoversViewSelectedFolder";
						}
						else if (selected && !active) {
							imageName = "CoversViewSelectedInactiveFolder";
						}
						else {
							imageName = "CoversViewNormalFolder";
						}
						cont.properties["OBJECT_IMAGE"] = imageName;
						args1 = cont.properties;
					}

					string hashCode = GetHashString(args1,selected); // http://msdn2.microsoft.com/en-us/library/system.object.gethashcode.aspx

					
					float fy = coversViewLocation.Y;
					SizeF size = skinHelper2.getPlacementRect("CoversView").Size;

					GBPVRUiElement cachedImage = null;
					if (itemUiCache.ContainsKey(hashCode)) {
						cachedImage = (GBPVRUiElement)itemUiCache[hashCode];
						RectangleF rect = new RectangleF(x,fy,size.Width,size.Height);
						cachedImage.SetRect(rect);
						itemUiCacheAging.Remove(cachedImage);
						itemUiCacheAging.Insert(0,cachedImage);
					}
					else {
						RectangleF rect = new RectangleF(x,fy,size.Width,size.Height);
						Size size1 = skinHelper2.getNamedImagePixelSize(imageName);
						if (itemUiCacheAging.Count > VISIBLE_CACHE_MAXITEMS) {
							cachedImage = (GBPVRUiElement)itemUiCacheAging[itemUiCacheAging.Count-1];
							string hashKey = (string)itemUiElementHashMap[cachedImage];
							itemUiCache.Remove(hashKey);
							itemUiElementHashMap.Remove(cachedImage);
							itemUiCacheAging.RemoveAt(itemUiCacheAging.Count-1);
							cachedImage.SetRect(rect);
							if (size1 != cachedImage.image.Size) {
								// just in case image size has changed, lets redo the whole image
								Logger.Verbose("image size changed from cached image....recreating new cached image");
								cachedImage.image = skinHelper2.getNamedImage(imageName,args1);
							}
							else {
								Graphics g = Graphics.FromImage(cachedImage.image);
								g.Clear(System.Drawing.Color.Transparent);
								g.Dispose();
								Logger.Verbose("Redrawing image....");
								skinHelper2.getNamedImage(cachedImage.image,imageName,args1);
								
							}
							cachedImage.forceRefresh = true;
						}
						else {
							Image image = null;
							Logger.Verbose("drawing image....");
							image = skinHelper2.getNamedImage(imageName,args1);
							cachedImage = new GBPVRUiElement("ui-list-item:"+hashCode+":"+imageName, rect, image);
						}
						itemUiCache[hashCode] = cachedImage;
						itemUiCacheAging.Insert(0,cachedImage);
						itemUiElementHashMap[cachedImage] = hashCode;
					}

					cachedImage.alpha = 255;
					retUiElements.Add(cachedImage);

					clickableRegions.Add(cachedImage.rect, listIndex);

					// Each cell moves right by the covers spacing; y stays fixed at the
					// placement's y.
					x += coversViewSpacing;

					listIndex++;
					if (listIndex == itemCount) break;
				}

			}

			return retUiElements;
		}	


		/// <summary>
		/// Navigation arrow and empty-slot images, loaded once from core image files during MMC
		/// initialisation. emptyImage fills any slot that has no thumbnail or preview image.
		/// </summary>
		Image mmcPrevInactiveImage, mmcPrevActiveImage, mmcNextInactiveImage, mmcNextActiveImage, emptyImage;

		GBPVRUiElement selectedButtonElement;
		PointF buttonOrigin;
		float buttonXOffset;
		float buttonYOffset;
		/// <summary>
		/// One fixed element per slot, twelve in all, reused on every render. inactiveButtonHash
		/// holds the argument string drawn last in each slot, so a slot is redrawn only when its
		/// content changes.
		/// </summary>
		ArrayList inactiveButtonElements;
		ArrayList inactiveButtonHash;

		/// <summary>
		/// Draws a 4-row by 3-column keypad of twelve slots over one ten-entry page that starts at
		/// mmcViewVisibleIndex. Slot 9 is previous page and slot 11 is next page. Every other slot
		/// shows one entry, or an empty button past the end of the list. The highlighted slot is
		/// drawn through a separate selected element appended last, so it covers its normal button.
		/// Each slot's rectangle maps to its slot number in clickableRegions.
		/// </summary>
		public ArrayList GetRenderListForMMCView() {
			// initialise any relevant fields
			if (!initialisedMMCView) {
				// default attributes
				SizeF buttonSize = skinHelper2.getNamedImageRelativeSize("MMCButtonNormal");
				buttonOrigin = skinHelper2.getPlacementPos("MMCButtonOrigin");
				XmlNode buttonOriginNode = skinHelper2.getPlacementNode("MMCButtonOrigin");
				// offsetX and offsetY are the column and row pitch of the button grid, both
				// measured from MMCButtonOrigin.
				buttonXOffset = Single.Parse(buttonOriginNode.Attributes.GetNamedItem("offsetX").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
				buttonYOffset = Single.Parse(buttonOriginNode.Attributes.GetNamedItem("offsetY").InnerText, System.Globalization.NumberFormatInfo.InvariantInfo);
				inactiveButtonElements = new ArrayList();
				inactiveButtonHash = new ArrayList();
				// Slot i sits in row i/3 and column i%3. For example, slot 10 is row 3, column 1.
				for (int i = 0; i < 12; i++) {
					int row = i/3;
					int column = i%3;
					
					Hashtable args1 = new Hashtable();
					inactiveButtonElements.Add(new GBPVRUiElement("MMC Button"+i, new RectangleF(buttonOrigin.X + column*buttonXOffset, buttonOrigin.Y + row*buttonYOffset, buttonSize.Width,buttonSize.Height), skinHelper2.getNamedImage("MMCButtonNormal", args1)));
					
					inactiveButtonHash.Add("");
				}
				
				mmcPrevInactiveImage = skinHelper2.loadImageFromFile("..\\_CoreImages\\menu_left_no.png");
				mmcPrevActiveImage = skinHelper2.loadImageFromFile("..\\_CoreImages\\menu_left_go.png");
				mmcNextInactiveImage = skinHelper2.loadImageFromFile("..\\_CoreImages\\menu_right_no.png");
				mmcNextActiveImage = skinHelper2.loadImageFromFile("..\\_CoreImages\\menu_right_go.png");
				
				emptyImage = skinHelper2.loadImageFromFile("..\\_CoreImages\\empty-icon.png");

				// Starts with an empty rectangle. Each render moves it onto the highlighted slot's
				// button with SetRect.
				selectedButtonElement = new GBPVRUiElement("MMC Button Selected", new RectangleF(), skinHelper2.getNamedImage("MMCButtonSelected", new Hashtable()));

				initialisedMMCView = true;
			}

			clickableRegions = new Hashtable();
			ArrayList retUiElements = new ArrayList();

			int count = 0;
			// vCount is the entry shown in the current slot. The continue statements below skip
			// its increment after slots 8 and 10. For example, with page start 20, slots 0 to 8
			// show entries 20 to 28, slot 10 shows 29, and slots 9 and 11 show no entry.
			int vCount = mmcViewVisibleIndex;
			foreach(GBPVRUiElement buttonUiElement in inactiveButtonElements) {
				object o = null;
				if (vCount < containerList.Count) {
					o = containerList[vCount];
				}
				else if (vCount - containerList.Count < itemList.Count) {
					o = itemList[vCount - containerList.Count];
				}
				// Key labels follow a phone keypad: slots 0 to 8 show "1" to "9", slot 9 "*", slot
				// 10 "0" and slot 11 "#".
				String key = Convert.ToString(count+1);
				if (count == 9) key = "*";
				else if (count == 11) key = "#";
				else if (count == 10) key = "0";

				Hashtable args = null;
				// Empty slots and both navigation slots get a fresh table, so nothing is written
				// into an entry's properties for them. The previous-page slot is always drawn with
				// the active arrow.
				if (o == null || ( count == 9 || count == 11)) {
					args = new Hashtable();
					if (count == 9) {
						args["@previewImageDesc"] = "prev active";
						args["@previewImage"] = mmcPrevActiveImage;
						args["@thumbnail"] = mmcPrevActiveImage;
					}
					else if (count == 11) {
						args["@previewImageDesc"] = "next inactive";
						args["@previewImage"] = mmcNextInactiveImage;
						args["@thumbnail"] = mmcNextInactiveImage;
						// Next page is drawn active when MMCViewPageDown would page, that is
						// when the next page holds an entry. For example, with page start 0 and
						// 11 entries, 10 < 11 is true.
						if ((mmcViewVisibleIndex + 10) < (containerList.Count+itemList.Count)) {
							args["@previewImageDesc"] = "next active";
							args["@previewImage"] = mmcNextActiveImage;
							args["@thumbnail"] = mmcNextActiveImage;
						}
					}
				}
				else if (o is Item) {
					Item item = (Item)o;
					args = item.properties;
				}
				else if (o is Container) {
					Container container = (Container)o;
					args = container.properties;
				}
				// For real entries this writes @buttonNumber into the entry's own properties. If
				// the same entry appears in another slot on a later page, its label is overwritten
				// there.
				args["@buttonNumber"] = key;
				if (o == null) {
					args["@name"] = "";
				}
				if (count == 9) {
					args["@name"] = "Previous Page";
				}
				else if (count == 11) {
					args["@name"] = "Next Page";
				}

				// Each of @thumbnail and @previewImage falls back to the other, and then to
				// emptyImage, so the skin image always receives both keys.
				if (!args.ContainsKey("@thumbnail") && args.ContainsKey("@previewImage")) {
					args["@thumbnail"] = args["@previewImage"];
				}
				if (!args.ContainsKey("@previewImage") && args.ContainsKey("@thumbnail")) {
					args["@previewImage"] = args["@thumbnail"];
				}
				if (!args.ContainsKey("@previewImage")) {
					args["@previewImage"] = emptyImage;
				}
				if (!args.ContainsKey("@thumbnail")) {
					args["@thumbnail"] = emptyImage;
				}


				// Values are concatenated in Hashtable enumeration order. Image values contribute
				// only their type name through ToString, so for the navigation slots the
				// @previewImageDesc text is what makes the prev and next states give different
				// keys.
				String hashCode = "";
				foreach (Object arg in args.Values) {
					hashCode += arg.ToString();						
				}

				bool forceRedraw = false;
				if (args.ContainsKey("FORCE_RERENDER")) {
					forceRedraw = true;
				}

				// we only need to redraw inactive unehaligted items. When we do redraw them, after drawing
				// the inactive, we must then draw an inactive ontop of it so that we can redraw items.
				// this sucks, but It is architected so that you only need to redraw buttons. You do not
				// need to put the problem of 'redrawing' or refreshing a button into the UiList space.
				if (((string)(inactiveButtonHash[count]) != hashCode)||forceRedraw) {

					if (forceRedraw) {
						args.Remove("FORCE_RERENDER");
					}
					GBPVRUiElement buttonToReDraw = (GBPVRUiElement)inactiveButtonElements[count];
					Graphics g = Graphics.FromImage(buttonToReDraw.image);
					g.Clear(System.Drawing.Color.Transparent);
					g.Dispose();
					skinHelper2.getNamedImage(buttonToReDraw.image, "MMCButtonNormal", args);
					buttonToReDraw.forceRefresh = true;
					inactiveButtonHash[count] = hashCode;
				}
				
				// The highlighted slot's normal button is left out of the returned list and
				// covered by the selected element. Its rectangle is still recorded, so it stays
				// clickable. The selected image is redrawn only when its argument string changes.
				if (count == mmcViewScreenIndex) {
					selectedButtonElement.SetRect(buttonUiElement.rect);
					if (selectedButtonHash != hashCode) {
						selectedButtonHash = hashCode;
						Graphics g = Graphics.FromImage(selectedButtonElement.image);
						g.Clear(System.Drawing.Color.Transparent);
						g.Dispose();
						skinHelper2.getNamedImage(selectedButtonElement.image, "MMCButtonSelected", args);
						selectedButtonElement.forceRefresh = true;
					}
					clickableRegions.Add(buttonUiElement.rect, count);
				}
				else {
					retUiElements.Add(buttonUiElement);
					clickableRegions.Add(buttonUiElement.rect, count);
				}

				count++;
				if (count == 9) continue;
				if (count == 11) continue;
				vCount++;
			}

			retUiElements.Add(selectedButtonElement);
			return retUiElements;
		}

		/// <summary>
		/// Returns an empty list while hidden. Otherwise it dispatches on viewMode and, outside MMC
		/// mode, appends the position text and scroll elements. Position text is selectedIndex + 1
		/// over the entry count; for example, index 4 of 12 shows "5/12", and it is redrawn only
		/// when that text changes. Every returned element is set fully opaque.
		/// </summary>
		public ArrayList GetRenderList() {
			Logger.Verbose("UiList.GetRenderList()");
			if (!visible) return new ArrayList();
			ArrayList temp = null;

			switch(viewMode) {
				case ViewMode.MODE_LIST:
					temp = GetRenderListForListView();
					break;
				case ViewMode.MODE_DETAILS:
					temp = GetRenderListForDetailsView();
					break;
				case ViewMode.MODE_ICON:
					temp = GetRenderListForIconView();
					break;
				case ViewMode.MODE_FILMSTRIP:
					temp = GetRenderListForFilmstripView();
					break;
				case ViewMode.MODE_MMC_BUTTONS:
					temp = GetRenderListForMMCView();
					break;
				case ViewMode.MODE_COVERS:
					temp = GetRenderListForCoversView();
					break;
			}
			// Every ViewMode value has a builder above, so this list-view fallback is reached only
			// if viewMode holds a value outside the enum.
			if (temp == null) { // something has gone wrong...display listview
				temp = GetRenderListForListView();
			}

			if (viewMode != ViewMode.MODE_MMC_BUTTONS) {
				String s = Convert.ToString(selectedIndex+1) + "/" + (itemList.Count + containerList.Count);
				if (itemPosElement != null) {
					if (lastItemPosHash != s) {
						Graphics g = Graphics.FromImage(itemPosElement.image);
						g.Clear(System.Drawing.Color.Transparent);
						g.Dispose();
						lastItemPosHash = s;
						Hashtable args1 = new Hashtable();
						args1["@positionText"] = s;
						skinHelper2.getNamedImage(itemPosElement.image, "ListPositionInfo", args1);
						itemPosElement.forceRefresh = true;
					}
					temp.Add(itemPosElement);
				}


				if (scrollUpElement != null) {
					temp.Add(scrollUpElement);
				}

				if (scrollDownElement != null) {
					temp.Add(scrollDownElement);
				}
			}

			foreach(GBPVRUiElement element in temp) {
				element.alpha = 255;
			}

			return temp;
		}

		/// <summary>
		/// Moves a full page of listViewRows. For example, with 8 rows and selectedIndex 3, the
		/// index becomes -5 and is clamped to 0. The scroll window follows at the next render.
		/// </summary>
		private void ListViewPageUp() {
			selectedIndex -= listViewRows;
			if (selectedIndex < 0) selectedIndex = 0;
		}
		/// <summary>
		/// Clamps to the last entry. With an empty list that clamp gives -1.
		/// </summary>
		private void ListViewPageDown() {
			selectedIndex += listViewRows;
			if (selectedIndex > containerList.Count +itemList.Count - 1) {
				selectedIndex = containerList.Count +itemList.Count - 1;
			}
		}
		/// <summary>
		/// Two stages. keyHelper first maps the key to LIBRARY_PAGE_UP or LIBRARY_PAGE_DOWN;
		/// otherwise raw key codes are checked. Right without Ctrl is reported as handled without
		/// moving anything. Unmatched keys return false, so OnKeyDown's Enter fallback can still
		/// run.
		/// </summary>
		public bool OnKeyDownListView(KeyEventArgs e) {
			bool handled = true;
			if (keyHelper == null) {
				handled = false;
			}
			else {
				handled = true;
				string key = null;
				if ((key = keyHelper.KeyMapping(e)) != null) {
					switch(key) {
						case "LIBRARY_PAGE_UP":
							ListViewPageUp();
							break;
						case "LIBRARY_PAGE_DOWN":
							ListViewPageDown();
							break;
						default:
							handled = false;
							break;
					}
				}
				else {
					handled = false;
				}
			}
			if (!handled) {
				handled = true;

				switch (e.KeyCode) {
					case Keys.Up:
						if (selectedIndex <= 0) break;
						selectedIndex--;
						break;
					case Keys.Down:
						if (selectedIndex >= (containerList.Count+itemList.Count) - 1) break;
						selectedIndex++;
						break;
					case Keys.Left: // for page up
						if (e.Control) {
							if (useSkipKeysForPageUpDown) {
								ListViewPageUp();
								break;
							}
							else {
								handled = false;
							}
						}
						else if (!mmcMode) {
							callback.ExitLeft();
						}
						break;
					case Keys.Right: // for page Down
						if (!e.Control) {
							break;
						}
						else if (useSkipKeysForPageUpDown) {
							ListViewPageDown();
						}
						else {
							handled = false;
						}
						break;
					case Keys.PageUp:
						ListViewPageUp();
						break;
					case Keys.PageDown:
						ListViewPageDown();
						break;
					default:
						handled = false;
						break;
				}
			}
			return handled;
		}
		private static bool useSkipKeysForPageUpDown = true;
		/// <summary>
		/// Details pages move by rows - 1. For example, with 8 rows, PageUp from index 20 goes to
		/// 13.
		/// </summary>
		private void DetailsViewPageUp() {
			selectedIndex -= detailsViewRows - 1;
			if (selectedIndex < 0) selectedIndex = 0;
		}
		private void DetailsViewPageDown() {
			selectedIndex += detailsViewRows - 1;
			if (selectedIndex > containerList.Count +itemList.Count - 1) {
				selectedIndex = containerList.Count +itemList.Count - 1;
			}
		}
		/// <summary>
		/// Reverses only the items; containers keep their order and stay first. selectedIndex is
		/// not changed, so it now points at whatever entry occupies that position. For example,
		/// with 1 container and items A, B, C, index 1 is A before and C after.
		/// </summary>
		public void ToggleListOrder() {
			ArrayList tempList = new ArrayList();
			for (int i = itemList.Count-1; i >= 0; i--) {
				tempList.Add(itemList[i]);
			}
			itemList = tempList;
		}
		/// <summary>
		/// Same two stages as the list view. Details view adds Ctrl+R to reverse the items and
		/// Ctrl+G / Ctrl+B as page up and page down.
		/// </summary>
		public bool OnKeyDownDetailsView(KeyEventArgs e) {
			bool handled = true;
			if (keyHelper == null) {
				handled = false;
			}
			else {
				handled = true;
				string key = null;
				if ((key = keyHelper.KeyMapping(e)) != null) {
					switch(key) {
						case "LIBRARY_PAGE_UP":
							DetailsViewPageUp();
							break;
						case "LIBRARY_PAGE_DOWN":
							DetailsViewPageDown();
							break;
						default:
							handled = false;
							break;
					}
				}
				else {
					handled = false;
				}
				
			}
			if (!handled) {
				handled = true;

				switch (e.KeyCode) {
					case Keys.Up:
						if (selectedIndex <= 0) break;
						selectedIndex--;
						break;
					case Keys.Down:
						if (selectedIndex >= (containerList.Count+itemList.Count) - 1) break;
						selectedIndex++;
						break;
					case Keys.PageUp:
						DetailsViewPageUp();
						break;
					case Keys.PageDown:
						DetailsViewPageDown();
						break;
					case Keys.R:
						if (!e.Control) break;
						ToggleListOrder();
						break;
					case Keys.G:
						if (!e.Control) break;
						DetailsViewPageUp();
						break;
					case Keys.B:
						if (!e.Control) break;
						DetailsViewPageDown();
						break;
					case Keys.Right:
						if (!e.Control) break;
						if (useSkipKeysForPageUpDown) {
							DetailsViewPageDown();
						}
						else {
							handled = false;
						}
						break;
					case Keys.Left:
						if (e.Control) {
							if (useSkipKeysForPageUpDown) {
								DetailsViewPageUp();
							}
							else {
								handled = false;
							}
						}
						else if (!mmcMode) {
							callback.ExitLeft();
						}
						break;
					default:
						handled = false;
						break;
				}
			}
			return handled;
		}
		/// <summary>
		/// Moves up iconViewRows rows, dropping to 0 once less than a row remains, and then aligns
		/// the window to the selection's row. For example, with 4 columns, 3 rows and index 13: 9,
		/// 5, 1, and the window starts at 0.
		/// </summary>
		private void IconViewPageUp() {
			for (int i = 0; i < iconViewRows; i++) {
				if (selectedIndex >= iconViewColumns) {
					selectedIndex -= iconViewColumns;
				}
				else {
					selectedIndex = 0;
				}
			}
			iconViewVisibleIndex = (selectedIndex/iconViewColumns)*iconViewColumns;
		}
		/// <summary>
		/// Moves down iconViewRows rows, stopping at the last entry. The window is then placed so
		/// the selection sits on its last row. For example, with 4 columns, 3 rows, 20 entries and
		/// index 5: 9, 13, 17; the window start is 16 - 8 = 8, showing 8 to 19.
		/// </summary>
		private void IconViewPageDown() {
			for (int i = 0; i < iconViewRows; i++) {
				if (selectedIndex < containerList.Count +itemList.Count - iconViewColumns) {
					selectedIndex += iconViewColumns;
				}
				else {
					selectedIndex = containerList.Count +itemList.Count - 1;
				}
			}
			iconViewVisibleIndex = (selectedIndex/iconViewColumns)*iconViewColumns;

			// extra code to make it position the cursor on the last row of the previous page view
			iconViewVisibleIndex = iconViewVisibleIndex - (iconViewColumns*(iconViewRows-1));
			if (iconViewVisibleIndex < 0) iconViewVisibleIndex = 0;
		}
		/// <summary>
		/// Arrow keys move within the grid and scroll the window one row when the selection leaves
		/// it. Left in the first column, and Home, call ExitLeft outside MMC mode. Down moves only
		/// when a whole row of entries lies below, and Right stops at the last column or the last
		/// entry.
		/// </summary>
		public bool OnKeyDownIconView(KeyEventArgs e) {
			int itemCount = containerList.Count +itemList.Count;
			bool handled = false;
			if (keyHelper == null) {
				handled = false;
			}
			else {
				handled = true;
				string key = null;
				if ((key = keyHelper.KeyMapping(e)) != null) {
					switch(key) {
						case "LIBRARY_PAGE_UP":
							IconViewPageUp();
							break;
						case "LIBRARY_PAGE_DOWN":
							IconViewPageDown();
							break;
						default:
							handled = false;
							break;
					}
				}
				else {
					handled = false;
				}
			}
			if (!handled) {
				handled = true;

				switch (e.KeyCode) {
					case Keys.Up:
						// Up moves only from the second row on, because selectedIndex + 1 >
						// columns holds exactly when the index is at least one full row.
						if (selectedIndex+1 > iconViewColumns) selectedIndex -= iconViewColumns;

						if (selectedIndex < iconViewVisibleIndex) {
							iconViewVisibleIndex -= iconViewColumns;
						}
						break;
					case Keys.Down:
						if (selectedIndex < itemCount - iconViewColumns) selectedIndex += iconViewColumns;

						if (selectedIndex >= iconViewVisibleIndex + (iconViewRows * iconViewColumns)) {
							iconViewVisibleIndex += iconViewColumns;
						}
						break;
					
					case Keys.PageUp:
						IconViewPageUp();
						break;
					case Keys.PageDown:
						IconViewPageDown();
						break;
					case Keys.R:
						if (!e.Control) break;
						ToggleListOrder();
						break;
					case Keys.Home:
						if (!mmcMode) callback.ExitLeft();
						break;
					case Keys.Right:
						if (e.Control) {
							if (useSkipKeysForPageUpDown) {
								IconViewPageDown();
							}
							else {
								handled = false;
							}
						}
						else if (((selectedIndex % iconViewColumns) < iconViewColumns-1) && selectedIndex < itemCount - 1) {
							selectedIndex++;
						}				
						break;
					case Keys.Left:
						if (e.Control) {
							if (useSkipKeysForPageUpDown) {
								IconViewPageUp();
							}
							else {
								handled = false;
							}
						}
						else if ((selectedIndex % iconViewColumns) == 0) {
							if (!mmcMode) callback.ExitLeft();
						}
						else if (selectedIndex > 0) {
							selectedIndex--;
						}
						break;
					case Keys.End:
					default:
						handled = false;
						break;
				}
				
			}
			return handled;
		}
		/// <summary>
		/// On the first page this pages nowhere. If the callback is a BaseButtonListUiTask, it is
		/// sent Escape instead. Otherwise the page start moves back ten and is clamped at zero. The
		/// slot index is kept.
		/// </summary>
		private void MMCViewPageUp() {
			if (mmcViewVisibleIndex == 0) {
				if (callback is BaseButtonListUiTask) {
					((BaseButtonListUiTask)callback).OnKeyDown(new KeyEventArgs(Keys.Escape));
				}
				return;
			}
			if (mmcViewVisibleIndex > 0) {
				mmcViewVisibleIndex -= 10;
			}
			if (mmcViewVisibleIndex < 0) {
				mmcViewVisibleIndex = 0;
			}
		}
		/// <summary>
		/// Advances only when the next page starts before the end of the list. For example, with 11
		/// entries, page 0 advances to 10, but page 10 does not advance.
		/// </summary>
		private void MMCViewPageDown() {
			if ((mmcViewVisibleIndex + 10) < (itemList.Count + containerList.Count)) {
				mmcViewVisibleIndex += 10;
			}
		}

		/// <summary>
		/// Navigation moves the slot within the 4 x 3 grid; row and column are taken from the slot
		/// before any change. Up and Down move by 3 and Left and Right by 1, each bounded by the
		/// grid edges, and Ctrl+Left / Ctrl+Right page. Home returns to the main menu through the
		/// plugin helper. selectedIndex is never changed here, so OnKeyDown sends no SelectedItem
		/// for MMC moves.
		/// </summary>
		public bool OnKeyDownMMCView(KeyEventArgs e) {
			int containerCount = containerList.Count;
			int itemCount = itemList.Count;
			bool handled = false;
			if (keyHelper == null) {
				handled = false;
			}
			else {
				handled = true;
				string key = null;
				if ((key = keyHelper.KeyMapping(e)) != null) {
					switch(key) {
						case "LIBRARY_PAGE_UP":
							MMCViewPageUp();
							break;
						case "LIBRARY_PAGE_DOWN":
							MMCViewPageDown();
							break;
						default:
							handled = false;
							break;
					}
				}
				else {
					handled = false;
				}
			}
				int index = mmcViewScreenIndex;
				int row = index/3;
				int column = index%3;
			if (!handled) {
				handled = true;
				switch (e.KeyCode) {
					case Keys.Home:
						PluginHelperFactory.getPluginHelper().ReturnToMainMenu();
						break;
                    case Keys.D0:
                    case Keys.D1:
                    case Keys.D2:
					case Keys.D3:
					case Keys.D4:
					case Keys.D5:
					case Keys.D6:
					case Keys.D7:
					case Keys.D8:
					case Keys.D9:
						// D1 to D9 become slots 0 to 8, since the key's value minus D0 minus 1
						// gives 0 to 8. For D0 the same formula gives -1, and adding 11 gives slot
						// 10. A digit activates the slot's entry at once if one exists.
						int value = e.KeyValue-(int)Keys.D0-1;
						if (e.KeyCode == Keys.D0) {
							value +=11; // e.g. 10-1 should be 10
						}
						this.mmcViewScreenIndex = value;
						int applicationIndex = mmcViewVisibleIndex + mmcViewScreenIndex;
						if (mmcViewScreenIndex == 10) {
							applicationIndex = mmcViewVisibleIndex + 9;
						}
						object o = null;
						if (applicationIndex < containerList.Count) {
							o = containerList[applicationIndex];
						}
						else if (applicationIndex - containerList.Count < itemList.Count) {
							o = itemList[applicationIndex - containerList.Count];
						}
						if (o != null) {
							selectedObject = o;
							callback.ActivateItem(o);
						}
						break;
					case Keys.Up:
						if (row <= 0) break;
						mmcViewScreenIndex -= 3;
						break;
					case Keys.Down:
						if (row >= 3) break;
						mmcViewScreenIndex+=3;
						break;
					case Keys.Next:
						MMCViewPageDown();
						break;
					case Keys.Prior:
						MMCViewPageUp();
						break;
					case Keys.Left:
						if (e.Control) {
							MMCViewPageUp();
							break;
						}
						if (column <= 0) break;
						mmcViewScreenIndex--;
						break;
					case Keys.Right:
						if (e.Control) {
							MMCViewPageDown();
							break;
						}
						if (column >= 2) break;
						mmcViewScreenIndex++;
						break;
					// Enter on the navigation slots pages instead of activating. Because this
					// branch always reports handled, OnKeyDown's generic Enter fallback never runs
					// in MMC view.
					case Keys.Enter:
						if (mmcViewScreenIndex == 9) {
							MMCViewPageUp();
							break;
						}
						else if (mmcViewScreenIndex == 11) {
							MMCViewPageDown();
							break;
						}

						int i = mmcViewVisibleIndex + mmcViewScreenIndex;
						if (mmcViewScreenIndex == 10) {
							i = mmcViewVisibleIndex + 9;
						}

						object slotObject = null;
						if (i < containerList.Count) {
							slotObject = containerList[i];
						} else if (i - containerList.Count < itemList.Count) {
							slotObject = itemList[i- containerList.Count];
						}
						if (slotObject != null) {
							selectedObject = slotObject;
							callback.ActivateItem(slotObject);
						}
						break;
					case Keys.End:
					case Keys.Select:
					case Keys.Print:
					case Keys.Execute:
					case Keys.Snapshot:
					case Keys.Insert:
					case Keys.Delete:
					case Keys.Help:
					default:
						handled = false;
						break;
				}
			}
			return handled;
		}
		/// <summary>
		/// Filmstrip has no keyHelper stage and handles only Left, Right and Up. Up always leaves
		/// the list outside MMC mode, and Left leaves it only from the first entry.
		/// </summary>
		public bool OnKeyDownFilmstripView(KeyEventArgs e) {
			bool handled = true;
			switch (e.KeyCode) {
				case Keys.Up:
					if (!mmcMode)
						callback.ExitLeft();
					break;
				case Keys.Left:
					if (selectedIndex > 0)
						selectedIndex--;
					else if (!mmcMode)
						callback.ExitLeft();
					break;
				case Keys.Right:
					if (selectedIndex < containerList.Count + itemList.Count-1)
						selectedIndex++;
					break;
				default:
					handled = false;
					break;
			}
			return handled;
		}
		/// <summary>
		/// Dispatches to the current view's handler. If the handler changed selectedIndex, the new
		/// entry is sent to CommandCallback2. If the handler left the key unhandled, Enter
		/// activates the selected entry. Covers view has no handler case, so only Enter does
		/// anything there.
		/// </summary>
		public bool OnKeyDown(KeyEventArgs e) {
			Logger.Verbose("OnKeyDown");
			int index = selectedIndex;

			bool handled = false;
			switch(viewMode) {
				case ViewMode.MODE_LIST:
					handled = OnKeyDownListView(e);
					break;
				case ViewMode.MODE_DETAILS:
					handled = OnKeyDownDetailsView(e);
					break;
				case ViewMode.MODE_ICON:
					handled = OnKeyDownIconView(e);
					break;
				case ViewMode.MODE_FILMSTRIP:
					handled = OnKeyDownFilmstripView(e);
					break;
				case ViewMode.MODE_MMC_BUTTONS:
					handled = OnKeyDownMMCView(e);
					break;
			}

			if (index != selectedIndex) {
				if (callback is CommandCallback2) {
					if (selectedIndex >= 0 && selectedIndex < containerList.Count + itemList.Count) {
						if (selectedIndex < containerList.Count) {
							selectedObject = containerList[selectedIndex];
						}
						else {
							selectedObject = itemList[selectedIndex-containerList.Count];
						}
						((CommandCallback2)callback).SelectedItem(selectedObject);
					}
				}
                
			}

			if (!handled) {
				handled = true;
				switch (e.KeyCode) {
					case Keys.Enter:
						if (selectedIndex >= 0 && selectedIndex < containerList.Count + itemList.Count) {
							if (selectedIndex < containerList.Count) {
								selectedObject = containerList[selectedIndex];
							}
							else {
								selectedObject = itemList[selectedIndex-containerList.Count];
							}
							callback.ActivateItem(selectedObject);
						}
						break;
					default:
						handled = false;
						break;
				}
			}
			return handled;
		}
		// this method allows a clientUiTask/controller to just pass the click location to the uiList object
		// which determines if an item has been clicked.
		public bool OnUiClick(PointF location) {
			Logger.Verbose("OnUiClick " + location.X + "," + location.Y);

			int index = selectedIndex;

			if (viewMode == ViewMode.MODE_MMC_BUTTONS) {
				foreach (RectangleF rectangle in clickableRegions.Keys) {
					if (location.X >= rectangle.X && location.X <= rectangle.X + rectangle.Width &&
						location.Y >= rectangle.Y && location.Y <= rectangle.Y + rectangle.Height) {
						mmcViewScreenIndex = (int)clickableRegions[rectangle];
						// buttons 9 and 11 are the previous and next page buttons

						if (mmcViewScreenIndex == 9) {
							MMCViewPageUp();
							return true;
						}
						else if (mmcViewScreenIndex == 11) {
							MMCViewPageDown();
							return true;
						}
						int i = mmcViewVisibleIndex + mmcViewScreenIndex;
						if (mmcViewScreenIndex == 10) {
							i = mmcViewVisibleIndex + 9;
						}
						object o = null;
						if (i < containerList.Count) {
							o = containerList[i];
						} else if (i - containerList.Count < itemList.Count) {
							o = itemList[i- containerList.Count];
						}
						if (o != null) {
							selectedObject = o;
							callback.ActivateItem(o);
						}
						return true;
					}
				}
			}

			bool ret = false;
			if (clickableRegions != null) {
				foreach(RectangleF rectangle in clickableRegions.Keys) {
					if (location.X >= rectangle.X && location.X <= rectangle.X + rectangle.Width &&
						location.Y >= rectangle.Y && location.Y <= rectangle.Y + rectangle.Height) {
						selectedIndex = (int)clickableRegions[rectangle];
						ret = true;
						break;
					}
				}
			}

			if (scrollDownElement != null) {
				RectangleF scrollDownRect = scrollDownElement.rect;
				if (location.X >= scrollDownRect.X && location.X <= scrollDownRect.X + scrollDownRect.Width &&
					location.Y >= scrollDownRect.Y && location.Y <= scrollDownRect.Y + scrollDownRect.Height) {
					// Going through OnKeyDown uses the current view's paging and also sends
					// SelectedItem, so a moved selection may be reported both there and below.
					OnKeyDown(new KeyEventArgs(Keys.PageDown));
					ret = true;
				}
			}
			if (scrollUpElement != null) {
				RectangleF scrollUpRect = scrollUpElement.rect;
				if (location.X >= scrollUpRect.X && location.X <= scrollUpRect.X + scrollUpRect.Width &&
					location.Y >= scrollUpRect.Y && location.Y <= scrollUpRect.Y + scrollUpRect.Height) {
					OnKeyDown(new KeyEventArgs(Keys.PageUp));
					ret = true;
				}
			}

			if (index != selectedIndex) {
				if (callback is CommandCallback2) {
					if (selectedIndex >= 0 && selectedIndex < containerList.Count + itemList.Count) {
						if (selectedIndex < containerList.Count) {
							selectedObject = containerList[selectedIndex];
						}
						else {
							selectedObject = itemList[selectedIndex-containerList.Count];
						}
						((CommandCallback2)callback).SelectedItem(selectedObject);
					}
				}

			}
			
			return ret;
		}
		
		/// <summary>
		/// Only checks that the point lies inside some drawn region, then activates the entry at
		/// the current selectedIndex, not the region's own index. A preceding single click through
		/// OnUiClick is what puts the clicked entry there.
		/// </summary>
		public bool OnUiDoubleClick(PointF location) {
			Logger.Verbose("OnUiDoubleClick " + location.X + "," + location.Y);

			if (clickableRegions == null) return false;

			foreach(RectangleF rectangle in clickableRegions.Keys) {
				if (location.X >= rectangle.X && location.X <= rectangle.X + rectangle.Width &&
					location.Y >= rectangle.Y && location.Y <= rectangle.Y + rectangle.Height) {
					if (selectedIndex >= 0 && selectedIndex < containerList.Count + itemList.Count) {
						if (selectedIndex < containerList.Count) {
							selectedObject = containerList[selectedIndex];
						}
						else {
							selectedObject = itemList[selectedIndex-containerList.Count];
						}

						if (callback != null) {
							callback.ActivateItem(selectedObject);
						}
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Builds "key:value~" for each pair in Hashtable enumeration order, then adds "::SELECTED"
		/// when highlighted and the view mode name. For example, a table with only
		/// OBJECT_TYPE=Item, highlighted in details view, gives
		/// "OBJECT_TYPE:Item~::SELECTED::MODE_DETAILS". Keys must be strings or the cast in the
		/// foreach throws.
		/// </summary>
		private string GetHashString(Hashtable args, bool selected) {
			string hashCode = "";
			foreach (string item in args.Keys) {
				hashCode += item + ":" + args[item] + "~";
			}
			if (selected) {
				hashCode += "::SELECTED";
			}
			hashCode += "::" + viewMode.ToString();
			return hashCode;
		}

		/// <summary>
		/// Frees the skin helper's resources, then gathers every element this list holds (cached
		/// entries, fixed elements, filmstrip preview and MMC buttons) and hands them to the plugin
		/// helper in one call. The selected MMC button is added only when the button list was
		/// built.
		/// </summary>
		public void Dispose() {
			skinHelper2.DisposeResources();
			ArrayList elements = new ArrayList();
			foreach (GBPVRUiElement element in itemUiCache.Values) {
				elements.Add(element);
			}
			if (backgroundUiElement != null) {
				elements.Add(backgroundUiElement);
			}
			if (noItemsElement != null) {
				elements.Add(noItemsElement);
			}
			if (uiElement != null) {
				elements.Add(uiElement);
			}
			if (itemPosElement != null) {
				elements.Add(itemPosElement);
			}
			if (filmstripPreviewElement != null) {
				elements.Add(filmstripPreviewElement);
			}
			if (scrollUpElement != null) {
				elements.Add(scrollUpElement);
			}
			if (scrollDownElement != null) {
				elements.Add(scrollDownElement);
			}
			if (inactiveButtonElements != null) {
				foreach (GBPVRUiElement element in inactiveButtonElements) {
					elements.Add(element);
				}
				if (selectedButtonElement != null) {
					elements.Add(selectedButtonElement);
				}
			}
			PluginHelperFactory.getPluginHelper().DisposeResources(elements);
		}


		// A bit more complex this time
		//
		// Each list item is stored in this hash. as items are used they are moved to the front of the aging
		// queue. It the itemUiCacheAging queue reaches the max items number a UiElement is removed from the
		// tail, and the image redrawn on it. this UiElement is then put at the front of the queue.
		//
		// This allows for items just off the screen to remain cached.
		//
		Hashtable itemUiCache = new Hashtable();
		ArrayList itemUiCacheAging = new ArrayList();
		/// <summary>
		/// Reverse map from element to cache key. Eviction uses it to find which itemUiCache key to
		/// remove for the element at the tail.
		/// </summary>
		Hashtable itemUiElementHashMap = new Hashtable();
		/// <summary>
		/// Eviction begins once the aging list holds more than this many elements, so up to 41
		/// entry elements are kept.
		/// </summary>
		private const int VISIBLE_CACHE_MAXITEMS = 40;
		/// <summary>
		/// Initial view, in place before the constructor body runs. A forceView in the skin or
		/// setMMCMode may replace it.
		/// </summary>
		ViewMode viewMode = ViewMode.MODE_DETAILS;

		PointF filmstripViewLocation;
		int filmstripViewVisibleIndex;
		float filmstripViewSpacing;
		/// <summary>
		/// Default used until the FilmstripView placement is read on the first filmstrip render.
		/// </summary>
		int filmstripColumns = 3;
		GBPVRUiElement filmstripPreviewElement;
		/// <summary>
		/// Argument string behind the filmstrip preview image as last drawn. The preview is redrawn
		/// only when the selected entry's string differs from it.
		/// </summary>
		string lastFilmstripPreviewImageHash="";


		PointF coversViewLocation;
		int coversViewVisibleIndex;
		float coversViewSpacing;
		/// <summary>
		/// Default used until the CoversView placement is read. The covers window start is kept in
		/// filmstripViewVisibleIndex.
		/// </summary>
		int coversColumns = 3;

		/// <summary>
		/// Argument strings last drawn on the selected MMC button and on the position element. Each
		/// image is redrawn only when its new string differs.
		/// </summary>
		string selectedButtonHash = "";
		String lastItemPosHash = "";


		// this is the list to render
		int listViewRows;
		PointF listViewLocation;
		float listViewSpacing;
		/// <summary>
		/// Start of the list-view window. setItemList resets it, and the list render and
		/// suggestSelectionIndex move it so selectedIndex stays within listViewRows of it.
		/// </summary>
		int listViewVisibleIndex = 0;

		
		int detailsViewRows;
		PointF detailsViewLocation;
		float detailsViewSpacing;
		int detailsViewVisibleIndex = 0;

		
		// IconView
		int iconViewRows;
		int iconViewColumns;
		PointF iconViewLocation;
		float iconViewHorizontalSpacing;
		float iconViewVerticalSpacing;
		/// <summary>
		/// Start of the icon window, kept a multiple of iconViewColumns by the page and selection
		/// logic.
		/// </summary>
		int iconViewVisibleIndex = 0;

		
		// MMC View
		int mmcViewRows;
		int mmcViewColumns;
		PointF mmcViewLocation;
		float mmcViewHorizontalSpacing;
		float mmcViewVerticalSpacing;
		/// <summary>
		/// Combined index of the first entry on the current MMC page. It is always a multiple of
		/// ten.
		/// </summary>
		int mmcViewVisibleIndex = 0;
		/// <summary>
		/// Highlighted button slot, 0 to 11. Slot 9 is previous page and slot 11 is next page, and
		/// slot 10 stands for the page's tenth entry.
		/// </summary>
		int mmcViewScreenIndex = 0;

		// button handling
		bool animating = false;
		int previousButtonIndex = 0;
		int selectedButtonIndex = 0;
		int visibleIndex = 0;
	}
}
