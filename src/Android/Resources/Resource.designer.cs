// Lists the app's resource ids (as aapt would generate them).
namespace GARRITIX.Android
{
	public partial class Resource
	{
		public partial class Color
		{
			public const int fill_color = 0x7f060000;
			public const int page_color = 0x7f060001;
			public const int vk_blue_main = 0x7f060002;
		}
		public partial class Drawable
		{
			public const int button_pause = 0x7f020000;
			public const int camera_50 = 0x7f020001;
			public const int dislikes_subscribe = 0x7f020002;
			public const int error_saving_icon = 0x7f020003;
			public const int ic_action_add = 0x7f020004;
			public const int ic_search = 0x7f020005;
			public const int ic_share_night = 0x7f020006;
			public const int intro_genres = 0x7f020007;
			public const int intro_info = 0x7f020008;
			public const int intro_logo = 0x7f020009;
			public const int intro_player = 0x7f02000a;
			public const int intro_share = 0x7f02000b;
			public const int likes_subscribe = 0x7f02000c;
			public const int lusher_test_menu_icon = 0x7f02000d;
			public const int music = 0x7f02000e;
			public const int musicApp24 = 0x7f02000f;
			public const int navabout = 0x7f020010;
			public const int navaudio = 0x7f020011;
			public const int navsettings = 0x7f020012;
			public const int no_artist_image = 0x7f020013;
			public const int pausebutton = 0x7f020014;
			public const int playbutton = 0x7f020015;
			public const int select_circle_border = 0x7f020016;
		}
		public partial class Id
		{
			public const int action_is_completed_toast_iv = 0x7f0a0000;
			public const int action_is_completed_toast_tv = 0x7f0a0001;
			public const int activityTitle = 0x7f0a0002;
			public const int btnAdd = 0x7f0a0003;
			public const int btnControl = 0x7f0a0004;
			public const int btnDislike = 0x7f0a0005;
			public const int btnForward = 0x7f0a0006;
			public const int btnLike = 0x7f0a0007;
			public const int btnRepeat = 0x7f0a0008;
			public const int btnRewind = 0x7f0a0009;
			public const int btnShare = 0x7f0a000a;
			public const int checkMark = 0x7f0a000b;
			public const int content = 0x7f0a000c;
			public const int drawer_layout = 0x7f0a000d;
			public const int genresList = 0x7f0a000e;
			public const int imFriend_bottom = 0x7f0a000f;
			public const int Indicator = 0x7f0a0010;
			public const int itemText = 0x7f0a0011;
			public const int iv_artist = 0x7f0a0012;
			public const int ivBlack = 0x7f0a0013;
			public const int ivBlue = 0x7f0a0014;
			public const int ivBrown = 0x7f0a0015;
			public const int ivGreen = 0x7f0a0016;
			public const int ivGrey = 0x7f0a0017;
			public const int ivInstructionIcon = 0x7f0a0018;
			public const int ivInstructionsGif = 0x7f0a0019;
			public const int ivItem = 0x7f0a001a;
			public const int ivPurple = 0x7f0a001b;
			public const int ivRed = 0x7f0a001c;
			public const int ivSplash = 0x7f0a001d;
			public const int ivYellow = 0x7f0a001e;
			public const int lastfm_icon = 0x7f0a001f;
			public const int left_drawer = 0x7f0a0020;
			public const int LinearLayout1 = 0x7f0a0021;
			public const int lv_result = 0x7f0a0022;
			public const int lvFriends = 0x7f0a0023;
			public const int lvSongs = 0x7f0a0024;
			public const int menuButton = 0x7f0a0025;
			public const int myLinearLayout = 0x7f0a0026;
			public const int okButton = 0x7f0a0027;
			public const int Pager = 0x7f0a0028;
			public const int pb_searching = 0x7f0a0029;
			public const int pbLoading = 0x7f0a002a;
			public const int pbSearching = 0x7f0a002b;
			public const int rlBack = 0x7f0a002c;
			public const int rlPlayer = 0x7f0a002d;
			public const int search_view = 0x7f0a002e;
			public const int seekbar = 0x7f0a002f;
			public const int toolBar = 0x7f0a0030;
			public const int toolbar = 0x7f0a0031;
			public const int toolbarContent = 0x7f0a0032;
			public const int tv_items_count = 0x7f0a0033;
			public const int tv_summary = 0x7f0a0034;
			public const int tvArtist = 0x7f0a0035;
			public const int tvCopyright = 0x7f0a0036;
			public const int tvDevelopersSite = 0x7f0a0037;
			public const int tvFirend_bottom = 0x7f0a0038;
			public const int tvHowToUse = 0x7f0a0039;
			public const int tvInstructionText = 0x7f0a003a;
			public const int tvInstructionTitle = 0x7f0a003b;
			public const int tvItemName = 0x7f0a003c;
			public const int tvNoAudio = 0x7f0a003d;
			public const int tvSendEmail = 0x7f0a003e;
			public const int tvSkip = 0x7f0a003f;
			public const int tvSongName = 0x7f0a0040;
			public const int tvSummary = 0x7f0a0041;
			public const int tvTime = 0x7f0a0042;
			public const int tvTitle = 0x7f0a0043;
			public const int tvVersion = 0x7f0a0044;
			public const int vpInfo = 0x7f0a0045;
			public const int webview = 0x7f0a0046;
		}
		public partial class Layout
		{
			public const int AboutActivityContent = 0x7f030000;
			public const int action_is_completed_toast = 0x7f030001;
			public const int activity_choose_friend = 0x7f030002;
			public const int activity_player = 0x7f030003;
			public const int activity_search_layout = 0x7f030004;
			public const int chooseGenres_itemlayout = 0x7f030005;
			public const int chooseGenreslayout = 0x7f030006;
			public const int fragment_about_layout = 0x7f030007;
			public const int fragment_artist_photo_layout = 0x7f030008;
			public const int fragment_songs = 0x7f030009;
			public const int InstructionFragment = 0x7f03000a;
			public const int InstructionFragmentGif = 0x7f03000b;
			public const int InstructionsActivity = 0x7f03000c;
			public const int listview_side_menu_item = 0x7f03000d;
			public const int listview_song_item = 0x7f03000e;
			public const int LusherTestLayout = 0x7f03000f;
			public const int MainActivity = 0x7f030010;
			public const int newtones_toolbar = 0x7f030011;
			public const int player_toolbar_content = 0x7f030012;
			public const int PopupLayout = 0x7f030013;
			public const int song_item_count_layout = 0x7f030014;
			public const int tollbarLayout = 0x7f030015;
		}
		public partial class Menu
		{
			public const int share_menu = 0x7f0d0000;
		}
		public partial class String
		{
			public const int post_on_wall = 0x7f070000;
			public const int send_to_friend = 0x7f070001;
		}
		public partial class Style
		{
			public const int SideMenuStyle = 0x7f0b0000;
			public const int Theme_Splash = 0x7f0b0001;
		}
	}
}
