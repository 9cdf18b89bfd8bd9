/*
 * Gathers the string identifiers for the ribbon tab, groups, buttons, menus, labels and
 * separators, together with the names of ribbon callback methods and section headers. Keeping them
 * as constants gives every reference one shared spelling. Because they are internal const fields,
 * the values are fixed at compile time and visible only within this assembly.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Xml.Schema;
using TalsaLix;
using Microsoft.Office.Core;
using ValvoTia;
using PelvoZo;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using Size = System.Drawing.Size;

namespace TalsaLix.UserInterface
{
    internal static class RibbonConstants
    {
        #region Ribbon Control IDs

        /// <summary>
        /// Most ids follow a "Name.Kind" pattern, such as "Login.Button" for a button or
        /// "Create.Group" for a group.
        /// </summary>
        public const string MAIN_TAB = "Main.Tab";
        public const string ACCOUNT = "Account.Group";
        public const string CREATE_GROUP = "Create.Group";
        public const string CONNECT_GROUP = "Connect.Group";
        public const string SOFTWARE_GROUP = "Software.Group";
        public const string RESULTS_GROUP = "Results.Group";

        public const string LOGIN_BUTTON = "Login.Button";
        public const string CONNECT_BUTTON = "Connect.Button";
        public const string SIMULATE_BUTTON = "Simulate.Button";
        public const string RECEIVERS_BUTTON = "Receivers.Button";
        public const string DISCONNECT_BUTTON = "Disconnect.Button";
        public const string INSERT_MENU = "Insert.Menu";
        public const string MULTIPLE_CHOICE_BUTTON = "MultipleChoice.Button";
        public const string MULTIPLE_RESPONSE_BUTTON = "MultipleResponse.Button";
        public const string SHORT_ANSWER_BUTTON = "ShortAnswer.Button";
        public const string TRUE_FALSE_BUTTON = "TrueFalse.Button";
        public const string WORDCLOUD_BUTTON = "WordCloud.Button";
        public const string NUMERIC_RESPONSE_BUTTON = "NumericResponse.Button";
        public const string HOTSPOT_BUTTON = "HotSpot.Button";
        public const string PARTICIPANT_LEADER_BUTTON = "ParticipantLeader.Button";
        public const string TEAM_LEADER_BUTTON = "TeamLeader.Button";
        public const string TEAM_MVP_BUTTON = "TeamMVP.Button";
        public const string JOIN_SLIDE_BUTTON = "JoinSlide.Button";
        public const string VERTICAL_BUTTON = "VerticalChart.Button";
        /// <summary>
        /// The value reads "ResponseOnly", singular, so a search for the plural constant name won't
        /// find the string.
        /// </summary>
        public const string RESPONSES_ONLY_BUTTON = "ResponseOnly.Button";
        public const string TASKPANE_BUTTON = "TaskPane.Button";
        public const string ACCOUNT_BUTTON = "Account.Button";
        public const string PARTICIPANTS_BUTTON = "Participants.Button";
        public const string RESPONSES_BUTTON = "Responses.Button";
        public const string REPORTS_MENU = "Reports.Menu";
        public const string SETTINGS_BUTTON = "Settings.Button";
        public const string HELP_BUTTON = "Help.Button";
        public const string FEEDBACK_BUTTON = "Feedback.Button";
        public const string ABOUT_BUTTON = "About.Button";
        public const string DEBUG_BUTTON = "Debug.Button";
        public const string CHAT_BUTTON = "Chat.Button";

        public const string USER_LABEL = "User.Label";
        public const string SESSION_LABEL = "Session.Label";

        /// <summary>
        /// Unlike its neighbours, this value ends with a period, so an exact comparison must
        /// include that character.
        /// </summary>
        public const string COURSE_BUTTON = "Course.Button.";
        public const string SESSION_BUTTON = "Session.Button";
        public const string LEADERBOARD_SEPARATOR = "Leaderboard.Separator";
        public const string SPECIALSLIDE_SEPARATOR = "SpecialSlide.Separator";

        /// <summary>
        /// These values carry no dotted suffix. They match the names Office uses for its built-in
        /// context menus, which ribbon XML can extend by referring to them through idMso.
        /// </summary>
        public const string CONTEXT_MENU_GROUP = "ContextMenuObjectsGroup";
        public const string CONTEXT_MENU_FREEFORM = "ContextMenuShapeFreeform";
        public const string CONTEXT_MENU_SHAPE = "ContextMenuShape";
        public const string CONTEXT_MENU_PICTURE = "ContextMenuPicture";
        public const string CONTEXT_MENU_SLIDESHOW = "ContextMenuSlideShow";

        /// <summary>
        /// Save and clear items come in pairs, one pair each for groups, freeforms and shapes,
        /// which matches the three context menus above other than picture and slideshow.
        /// </summary>
        public const string SAVE_GROUP_POSITION_MENU = "SaveGroupPosition.MenuItem";
        public const string CLEAR_GROUP_POSITION_MENU = "ClearGroupPosition.MenuItem";
        public const string SAVE_FREEFORM_POSITION_MENU = "SaveFreeformPosition.MenuItem";
        public const string CLEAR_FREEFORM_POSITION_MENU = "ClearFreeformPosition.MenuItem";
        public const string SAVE_SHAPE_POSITION_MENU = "SaveShapePosition.MenuItem";
        public const string CLEAR_SHAPE_POSITION_MENU = "ClearShapePosition.MenuItem";

        #endregion

        #region Callback Function Names

        /// <summary>
        /// Each name must equal a method that the ribbon can call on the callback object. Office
        /// looks the method up by name when it loads or refreshes the ribbon, so a mismatch is not
        /// caught at compile time and shows up only at run time.
        /// </summary>
        public const string GET_VISIBLE_CALLBACK = "callbackGetVisible";
        public const string GET_ENABLED_CALLBACK = "callbackGetEnabled";
        public const string GET_PRESSED_CALLBACK = "callbackGetPressed";
        public const string GET_SELECTED_CALLBACK = "callbackGetSelected";
        public const string ON_SELECTION_CHANGED = "callbackOnSelectionChanged";

        /// <summary>
        /// The list callbacks work together: Office first asks for the item count, then requests a
        /// label and an id for each index from zero up to the count minus one.
        /// </summary>
        public const string GET_LIST_COUNT = "callbackGetListCount";
        public const string GET_LIST_ITEM_LABEL = "callbackGetListItemLabel";
        public const string GET_LIST_ITEM_ID = "callbackGetListItemId";
        public const string GET_IMAGE_CALLBACK = "callbackGetImage";
        public const string GET_LABEL_CALLBACK = "callbackGetLabel";
        public const string GET_SCREENTIP_CALLBACK = "callbackGetScreenTip";
        public const string ON_ACTION_CALLBACK = "callbackOnAction";
        public const string ON_TOGGLE_CALLBACK = "callbackOnToggle";
        /// <summary>
        /// A dynamic menu's content callback returns the menu's items as a ribbon XML string, built
        /// at run time rather than fixed in the ribbon markup.
        /// </summary>
        public const string GET_MENU_CONTENT_CALLBACK = "callbackGetMenuContent";

        /// <summary>
        /// The header values keep the "Name.Kind" pattern, but the ice-breaker value uses an
        /// underscore inside its name.
        /// </summary>
        public const string QUESTIONS_HEADER = "Questions.Header";
        public const string ICE_BREAKER_HEADER = "Ice_Breaker.Header";
        public const string INFORMATION_HEADER = "Information.Header";

        #endregion

    }
}
