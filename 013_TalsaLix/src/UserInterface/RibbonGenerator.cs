/*
 * Builds the custom-UI XML that PowerPoint loads for this add-in and returns it as a string: one
 * custom tab of groups, buttons and menus, plus extra items on three built-in context menus.
 * Create assembles the tree top-down, and the private helpers each create an element in the
 * parent's document, set its id and attributes, append it to that parent and return it so children
 * can be added. Most attributes name callback methods that PowerPoint calls by name at runtime for
 * labels, images, visibility, enabled state and clicks. Create also writes
 * ControlModule.PowerPointVersion as a side effect before it picks the tab label.
 */
using System.Windows.Controls;
using TalsaLix;
using System.IO;
using System.Xml;
using System.Globalization;

namespace TalsaLix.UserInterface
{
	internal static class RibbonGenerator
	{
		/// <summary>
		/// Creates an XML structure that defines the button placement and actions in PowerPoint.
		/// </summary>
		public static string Create()
		{
			// Every element must belong to this one document; the helpers reach it through
			// parent.OwnerDocument, so each parent passed to them must already come from here.
			XmlDocument doc = new XmlDocument();

			XmlElement customUI = doc.CreateElement("customUI");
			customUI.SetAttribute("xmlns", "http://schemas.microsoft.com/office/2009/07/customui");
			// onLoad names the callback PowerPoint invokes once when it loads this markup.
			customUI.SetAttribute("onLoad", "onRibbonLoad");
			doc.AppendChild(customUI);

			XmlElement ribbon = doc.CreateElement("ribbon");
			// With startFromScratch false the built-in tabs stay, and the custom tab is added
			// alongside them.
			ribbon.SetAttribute("startFromScratch", "false");
			customUI.AppendChild(ribbon);

			XmlElement tabs, tab, group;
			tabs = doc.CreateElement("tabs");
			ribbon.AppendChild(tabs);

			tab = doc.CreateElement("tab");
			tab.SetAttribute("id", "Main.Tab");
			double version=16;
            // TryParse assigns its out value even on failure, setting it to 0, so the initial 16
            // does not survive an unparsable string and the switch below then falls to
            // POWERPOINT_UNKNOWN.
            double.TryParse(ControlModule.powerPointApp.Version, NumberStyles.Float, CultureInfo.InvariantCulture, out version);
            // The cast drops the fraction, so "16.0" gives 16 and POWERPOINT_2016, "15.0" gives
            // 2013, and a major version with no case here, such as 13, maps to POWERPOINT_UNKNOWN.
            switch ((int)version)
			{
				case 11:
					ControlModule.PowerPointVersion = ControlModule.PowerPointVersionEnum.POWERPOINT_2003;break;
				case 12:
					ControlModule.PowerPointVersion = ControlModule.PowerPointVersionEnum.POWERPOINT_2007; break;
				case 14:
					ControlModule.PowerPointVersion = ControlModule.PowerPointVersionEnum.POWERPOINT_2010; break;
				case 15:
					ControlModule.PowerPointVersion = ControlModule.PowerPointVersionEnum.POWERPOINT_2013; break;
				case 16:
					ControlModule.PowerPointVersion = ControlModule.PowerPointVersionEnum.POWERPOINT_2016; break;
				default:
					ControlModule.PowerPointVersion = ControlModule.PowerPointVersionEnum.POWERPOINT_UNKNOWN;break;
			}

			// Only the 2010 and 2013 versions get the tab label in upper case; every other value,
			// unknown included, keeps the label as written.
			switch(ControlModule.PowerPointVersion)
			{
				case ControlModule.PowerPointVersionEnum.POWERPOINT_2010:
				case ControlModule.PowerPointVersionEnum.POWERPOINT_2013:
					tab.SetAttribute("label", "EchoPoll".ToUpper()); break;
				default:
					tab.SetAttribute("label", "EchoPoll"); break;
			}
			
			tab.SetAttribute("getVisible", "callbackGetVisible");
			tabs.AppendChild(tab);

			// Groups show on the tab in the order they are appended here: account, question
			// creation, session, then the general group.
			group = createGroup(tab, "Account.Group", Translations.Account);

			// Both label and tip are null, so this button gets its text and screentip from
			// callbacks instead of fixed strings.
			createButton(group, "Login.Button", null, null);
			createButton(group, "Account.Button", Translations.Profile, null);

			group = createGroup(tab, "Create.Group", Translations.Questions);
			// The headers and menu buttons that follow are appended inside this menu in order, so
			// each header sits above the buttons listed after it.
			XmlElement addNew = createMenu(group, "Insert.Menu", Translations.AddNew, Translations.AddNewTip);

			createHeader(addNew, "Questions.Header", Translations.Questions);
			createMenuButton(addNew, "MultipleChoice.Button", Translations.MultipleChoice, Translations.MultipleChoiceTip);
			createMenuButton(addNew, "MultipleResponse.Button", Translations.MultipleSelect, Translations.MultipleSelectTip);
			createMenuButton(addNew, "ShortAnswer.Button", Translations.ShortAnswer, Translations.ShortAnswerTip);
			createMenuButton(addNew, "TrueFalse.Button", Translations.TrueFalse, Translations.TrueFalseTip);
			createMenuButton(addNew, "NumericResponse.Button", Translations.NumericResponse, Translations.NumericResponseTip); 

			createHeader(addNew, "Ice_Breaker.Header", Translations.IceBreakers);
			// Where the same string is passed twice, the label doubles as the screentip.
			createMenuButton(addNew, "HotSpot.Button", BelriDex.Translations.HotSpot, BelriDex.Translations.HotSpot);
			createMenuButton(addNew, "WordCloud.Button", BelriDex.Translations.Wordcloud, BelriDex.Translations.WordcloudTip);

			createHeader(addNew, "Information.Header", Translations.Information);
			createMenuButton(addNew, "ParticipantLeader.Button", Translations.ParticipantLeaderBoard, Translations.ParticipantLeaderBoard);
			createMenuButton(addNew, "TeamMVP.Button", Translations.TeamMVPs, Translations.TeamMVPs);
			createMenuButton(addNew, "TeamLeader.Button", Translations.TeamLeaderBoard, Translations.TeamLeaderBoard);
			createMenuButton(addNew, "JoinSlide.Button", Translations.JoinSlide, Translations.JoinSlideTip);
			// The toggle is appended to the group, not to the addNew menu, so it shows as a
			// separate large control beside the menu.
			createToggleButton(group, "TaskPane.Button", Translations.Options, Translations.OptionsTip);

		
			group = createGroup(tab, "Connect.Group", Translations.Session);
			createButton(group, "Receivers.Button", "Receiver", "Enable or disable receiver connections.");
			createButton(group, "Connect.Button", Translations.Start, Translations.StartTip);
			createButton(group, "Simulate.Button", Translations.Simulate, Translations.SimulateTip);
			createButton(group, "Disconnect.Button", Translations.End, Translations.EndTip);
			createButton(group, "Participants.Button", Translations.Participants, Translations.ParticipantsTip);
			createButton(group, "Responses.Button", Translations.Responses, Translations.Responses);
			createButton(group, "Chat.Button", Translations.Chat, Translations.ChatTip);
			// A dynamicMenu has no fixed children; its items are requested through the getContent
			// callback set a few lines below.
			XmlElement sessionOptions = createDynamicMenu(group, "Reports.Menu", Translations.Reports, Translations.ReportsTip);

			group = createGroup(tab, "Software.Group", "EchoPoll");
			// group now refers to the new group, but sessionOptions still holds the Reports menu
			// already appended to the session group, so the attribute lands on that menu.
			sessionOptions.SetAttribute("getContent", "callbackGetMenuContent");
			
			createButton(group, "Settings.Button", Translations.Preferences, Translations.PreferencesTip);
			// A null tip makes baseCreateButton fall back to the screentip callback.
			createButton(group, "Help.Button", "Help", null);
			createButton(group, "Feedback.Button", BelriDex.Translations.Feedback, null);
			createButton(group, "About.Button", Translations.About, Translations.AboutTip);
			// The debug button is added only when the debug-mode setting is on at the moment the
			// markup is built.
			if (PelvoZo.SystemSettings.DebugMode)
				createButton(group, "Debug.Button", "Debug", null);

			// contextMenus is a sibling of ribbon under customUI, not part of the tab.
			XmlElement CMO = doc.CreateElement("contextMenus");
			customUI.AppendChild(CMO);

			// idMso selects an existing built-in context menu, and the buttons below are added to
			// it.
			XmlElement shapeGroupCM = doc.CreateElement("contextMenu");
			shapeGroupCM.SetAttribute("idMso", "ContextMenuObjectsGroup");
			CMO.AppendChild(shapeGroupCM);
			// The three context menus share labels but each gets its own pair of ids, since every
			// control id in the markup has to be distinct.
			createMenuButton( shapeGroupCM, "SaveGroupPosition.MenuItem", Translations.SavePosition, Translations.SavePosition);
			createMenuButton( shapeGroupCM, "ClearGroupPosition.MenuItem", Translations.ClearPosition, Translations.ClearPosition);

			XmlElement freeFormosContextMenu = doc.CreateElement("contextMenu");
			freeFormosContextMenu.SetAttribute("idMso", "ContextMenuShapeFreeform");
			CMO.AppendChild(freeFormosContextMenu);
			createMenuButton(freeFormosContextMenu, "SaveFreeformPosition.MenuItem", Translations.SavePosition, Translations.SavePosition);
			createMenuButton(freeFormosContextMenu, "ClearFreeformPosition.MenuItem", Translations.ClearPosition, Translations.ClearPosition);

			XmlElement shapeContextMenu = doc.CreateElement("contextMenu");
			shapeContextMenu.SetAttribute("idMso", "ContextMenuShape");
			CMO.AppendChild(shapeContextMenu);
			createMenuButton(shapeContextMenu, "SaveShapePosition.MenuItem", Translations.SavePosition, Translations.SavePosition);
			createMenuButton(shapeContextMenu, "ClearShapePosition.MenuItem", Translations.ClearPosition, Translations.ClearPosition);

            // No XML declaration was added to the document, so the returned string starts directly
            // with the customUI element.
            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);
            doc.WriteTo(xw);
            return sw.ToString();
		}

		/// <summary>
		/// Groups carry getVisible and getImage callbacks, so their visibility and image are
		/// decided at runtime, while the label stays fixed.
		/// </summary>
		private static XmlElement createGroup(XmlElement parent, string id, string label)
		{
			XmlElement group = parent.OwnerDocument.CreateElement("group");
			group.SetAttribute("id", id);
			group.SetAttribute("label", label);
			group.SetAttribute("getVisible", "callbackGetVisible");
			group.SetAttribute("getImage", "callbackGetImage");
			parent.AppendChild(group);
			return group;
		}

		/// <summary>
		/// A box stacks its children; the vertical style places them one above the other inside a
		/// group.
		/// </summary>
		private static XmlElement createBox(XmlElement parent, string id)
		{
			XmlElement box = parent.OwnerDocument.CreateElement("box");
			box.SetAttribute("id", id);
			box.SetAttribute("boxStyle", "vertical");
			parent.AppendChild(box);
			return box;
		}

		/// <summary>
		/// Produces a large ribbon button whose image comes from the image callback; label and tip
		/// fall back to callbacks when null.
		/// </summary>
		private static XmlElement createButton(XmlElement parent, string id, string label, string tip)
		{
			XmlElement button = baseCreateButton( parent, id, label, tip);
			button.SetAttribute("getImage", "callbackGetImage");
			button.SetAttribute("size", "large");
			return button;
		}
		/// <summary>
		/// Shared by createButton and createSmallButton, which differ only in size; it appends the
		/// button to parent before relorvonia it.
		/// </summary>
		private static XmlElement baseCreateButton(XmlElement parent, string id, string label, string tip)
		{
			XmlElement button = parent.OwnerDocument.CreateElement("button");
			button.SetAttribute("id", id);
			if (label == null)
				button.SetAttribute("getLabel", "callbackGetLabel");
			else
				button.SetAttribute("label", label);

			if (tip == null)
				button.SetAttribute("getScreentip", "callbackGetScreenTip");
			else
				button.SetAttribute("screentip", tip);

            button.SetAttribute("onAction", "callbackOnAction");
			button.SetAttribute("getVisible", "callbackGetVisible");
			button.SetAttribute("getEnabled", "callbackGetEnabled");
			parent.AppendChild(button);
			return button;
		}


		/// <summary>
		/// A normal size gives the smaller ribbon button form that fits several to a column.
		/// </summary>
		private static XmlElement createSmallButton(XmlElement parent, string id, string label, string tip)
		{
			XmlElement button = baseCreateButton(parent, id, label, tip);
			button.SetAttribute("getImage", "callbackGetImage");
			button.SetAttribute("size", "normal");
			return button;
		}

		/// <summary>
		/// Builds a button for use inside a menu or context menu, so it sets no size; unlike
		/// baseCreateButton, the tip is always written as a fixed screentip with no callback
		/// fallback.
		/// </summary>
		private static XmlElement createMenuButton(XmlElement parent, string id, string label, string tip)
		{
			XmlElement button = parent.OwnerDocument.CreateElement("button");
			button.SetAttribute("id", id);
			if (label == null)
                button.SetAttribute("getLabel", "callbackGetLabel");
            else
                button.SetAttribute("label", label);
			button.SetAttribute("screentip", tip);			
			button.SetAttribute("onAction", "callbackOnAction");
			button.SetAttribute("getVisible", "callbackGetVisible");
			button.SetAttribute("getEnabled", "callbackGetEnabled");
			button.SetAttribute("getImage", "callbackGetImage");
			parent.AppendChild(button);
			return button;
		}

		/// <summary>
		/// A plain dividing line between menu items.
		/// </summary>
		private static XmlElement createSeparator(XmlElement parent, string id)
		{
			XmlElement separator = parent.OwnerDocument.CreateElement("menuSeparator");
			separator.SetAttribute("id", id);
			parent.AppendChild(separator);
			return separator;
		}

		/// <summary>
		/// Same element as createSeparator, but the title attribute turns the divider into a titled
		/// heading within the menu.
		/// </summary>
		private static XmlElement createHeader(XmlElement parent, string id, string headerText)
		{
			XmlElement separator = parent.OwnerDocument.CreateElement("menuSeparator");
			separator.SetAttribute("id", id);
			separator.SetAttribute("title", headerText);
			parent.AppendChild(separator);
			return separator;
		}

		/// <summary>
		/// A large drop-down menu whose children are appended by the caller; like createMenuButton,
		/// the tip is written as a fixed screentip.
		/// </summary>
		private static XmlElement createMenu(XmlElement parent, string id, string label, string tip)
		{
			XmlElement split = parent.OwnerDocument.CreateElement("menu");
			split.SetAttribute("id", id);
			if (label == null)
				split.SetAttribute("getLabel", "callbackGetLabel");
			else
				split.SetAttribute("label", label);
			split.SetAttribute("screentip", tip);
			split.SetAttribute("getVisible", "callbackGetVisible");
			split.SetAttribute("getEnabled", "callbackGetEnabled");
			split.SetAttribute("getImage", "callbackGetImage");
			split.SetAttribute("size", "large");
			parent.AppendChild(split);
			return split;
		}

		/// <summary>
		/// Unlike createMenu, the caller must also set getContent, because a dynamicMenu gets its
		/// items from a callback rather than from child elements.
		/// </summary>
		private static XmlElement createDynamicMenu(XmlElement parent, string id, string label, string tip)
		{
			XmlElement split = parent.OwnerDocument.CreateElement("dynamicMenu");
			split.SetAttribute("id", id);
			if (label == null)
				split.SetAttribute("getLabel", "callbackGetLabel");
			else
				split.SetAttribute("label", label);

			// A null tip sends the screentip to the callback, matching baseCreateButton.
			if (tip != null)
				split.SetAttribute("screentip", tip);
			else
				split.SetAttribute("getScreentip", "callbackGetScreenTip");

			split.SetAttribute("getVisible", "callbackGetVisible");
			split.SetAttribute("getEnabled", "callbackGetEnabled");
			split.SetAttribute("getImage", "callbackGetImage");
			split.SetAttribute("size", "large");
			parent.AppendChild(split);
			return split;
		}

		/// <summary>
		/// Static text on the ribbon, with no action or enabled-state callback.
		/// </summary>
		private static XmlElement createLabel(XmlElement parent, string id, string label)
		{
			XmlElement elem = parent.OwnerDocument.CreateElement("labelControl");
			elem.SetAttribute("id", id);
			if (label == null)
				elem.SetAttribute("getLabel", "callbackGetLabel");
			else
				elem.SetAttribute("label", label);
			elem.SetAttribute("getVisible", "callbackGetVisible");
			parent.AppendChild(elem);
			return elem;
		}

		/// <summary>
		/// Builds a dropDown control whose item count, ids, labels and selected index all come from
		/// callbacks, so the item list can change between refreshes.
		/// </summary>
		private static XmlElement createComboBox(XmlElement parent, string id, string label, string tip)
		{
			XmlElement combo = parent.OwnerDocument.CreateElement("dropDown");
			combo.SetAttribute("id", id);
			// A null or empty tip leaves no screentip at all, and no callback is set in its place.
			if (!string.IsNullOrEmpty(tip))
				combo.SetAttribute("screentip", tip);
			combo.SetAttribute("getItemID", "callbackGetListItemId");
			combo.SetAttribute("getItemCount", "callbackGetListCount");
			combo.SetAttribute("getItemLabel", "callbackGetListItemLabel");
			combo.SetAttribute("getSelectedItemIndex", "callbackGetSelected");
			combo.SetAttribute("getEnabled", "callbackGetEnabled");
			combo.SetAttribute("onAction", "callbackOnSelectionChanged");
			// sizeString fixes the control's width to that of the sample text, not to its current
			// contents.
			combo.SetAttribute("sizeString", "WWWWW");
			parent.AppendChild(combo);
			return combo;
		}

		/// <summary>
		/// A fixed item appended under a list control, with its label fixed or supplied by
		/// callback.
		/// </summary>
		private static XmlElement createComboBoxItem(XmlElement parent, string id, string label)
		{
			XmlElement item = parent.OwnerDocument.CreateElement("item");
			item.SetAttribute("id", id);
			if (label == null)
                item.SetAttribute("getLabel", "callbackGetLabel");
            else
                item.SetAttribute("label", label);
			parent.AppendChild(item);
			return item;
		}

		/// <summary>
		/// The pressed state is read through getPressed, and clicks go to callbackOnToggle rather
		/// than callbackOnAction, so toggles are handled apart from plain buttons.
		/// </summary>
		private static XmlElement createToggleButton(XmlElement parent, string id, string label, string tip)
		{
			XmlElement button = parent.OwnerDocument.CreateElement("toggleButton");
			button.SetAttribute("id", id);
			if (label == null)
                button.SetAttribute("getLabel", "callbackGetLabel");
            else
                button.SetAttribute("label", label);
			button.SetAttribute("screentip", tip);
			button.SetAttribute("onAction", "callbackOnToggle");
			button.SetAttribute("getVisible", "callbackGetVisible");
			button.SetAttribute("getPressed", "callbackGetPressed");
			button.SetAttribute("getEnabled", "callbackGetEnabled");
			button.SetAttribute("getImage", "callbackGetImage");
			button.SetAttribute("size", "large");
			parent.AppendChild(button);
			return button;
		}
	}
}
