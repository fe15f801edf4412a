/*
 * Owns the game's UI. It finds every panel and window among its children and keeps the windows in
 * an array indexed by the Window enum. A stack tracks which window is open, and PushWindow and
 * PopWindow change the stack, then show only the top window and dismiss all others. Update passes
 * each frame to that top window alone, so input handling lives in whichever window is on top. The
 * HUD, hotbar and crosshair are not in the array, and the windows themselves show or hide them.
 */
using UnityEngine;
using System.Collections.Generic;
using jalbevik.creatures.items;
using jalbevik.creatures.entity;
using DarkTonic.MasterAudio;
using UnityStandardAssets.ImageEffects;

namespace jalbevik.creatures.client.ui
{
	public class GameUI : MonoBehaviour
	{
		/// <summary>
		/// Must equal the number of Window members, since ShowWindow walks every index below this
		/// count.
		/// </summary>
		private const int NUMBER_OF_WINDOWS = 17;

		[System.NonSerialized]
		public HUD HUD;
		[System.NonSerialized]
		public PlayerInventory Inventory;
		[System.NonSerialized]
		public CraftingGrid Crafting;
		[System.NonSerialized]
		public ChestInventory OtherInventory;
		[System.NonSerialized]
		public Hotbar Hotbar;
		[System.NonSerialized]
		public Crosshair Crosshair;
		[System.NonSerialized]
		public MessageBox MessageBox;
		[System.NonSerialized]
		public DialogBox DialogBox;
		[System.NonSerialized]
		public ToolTip ToolTip;
		[System.NonSerialized]
		public Messages Messages;
		[System.NonSerialized]
		public OnboardingHelperItemDisplay ItemDisplay;
		[System.NonSerialized]
		public OnboardingHelperWorldDisplay WorldDisplay;
		[System.NonSerialized]
		public OnboardingHelperInventoryDisplay InventoryDisplay;
		[System.NonSerialized]
		public InGameHUD InGameHUD;
		private MainMenu MainMenu;
		private NewGameMenu NewGameMenu;
		private LoadGameMenu LoadGameMenu;
		private InGameMenu InGameMenu;
		private Options Options;
		private JoinGame JoinGame;
		private Chat Chat;
		private PlayerList PlayerList;
		private LoadingScreen LoadingScreen;
		[System.NonSerialized]
		public AddEditServer AddEditServer;
		private DirectConnect DirectConnect;
		private HostGameMenu HostGameMenu;
		private Help Help;
		
		
		private CommunityRegistration Signup;
		private CommunityRegistrationComplete SignupComplete;
		
		private UIWindow[] windows;
		
		/// <summary>
		/// Each member's numeric value is its index into windows, so adding or reordering members
		/// means updating NUMBER_OF_WINDOWS and the mapping in Awake.
		/// </summary>
		public enum Window
		{
			InGameHUD,
			MainMenu,
			Options,
			InGameMenu,
			JoinGame,
			NewGame,
			LoadingScreen,
			Chat,
			DirectConnect,
			AddServer,
			HostServer,
			PlayerList,
			Signup,
			SignupComplete,
			Help,
			DialogBox,
			ContinueGame
		}

		/// <summary>
		/// The bottom entry is the first window pushed; the top entry is the one visible and
		/// receiving UIUpdate.
		/// </summary>
		private Stack<Window> windowStack;

		public UnityEngine.UI.Text VersionText;

		[System.NonSerialized]
		public RectTransform CanvasRectTransform;

		public GameObject NameTagPrefab;
		private void Awake()
		{
			// Each lookup needs its component somewhere under this object, and
			// GetComponentInChildren skips inactive objects by default; a window left null here
			// makes ShowWindow throw.
			HUD = GetComponentInChildren<HUD>();
			Hotbar = GetComponentInChildren<Hotbar>();
			Crosshair = GetComponentInChildren<Crosshair>();
			ToolTip = GetComponentInChildren<ToolTip>();
			Messages = GetComponentInChildren<Messages>();
			Inventory = GetComponentInChildren<PlayerInventory>();
			OtherInventory = GetComponentInChildren<ChestInventory>();
			Crafting = GetComponentInChildren<CraftingGrid>();
			MessageBox = GetComponentInChildren<MessageBox>();
			DialogBox = GetComponentInChildren<DialogBox>();
			InGameHUD = GetComponentInChildren<InGameHUD>();
			MainMenu = GetComponentInChildren<MainMenu>();
			NewGameMenu = GetComponentInChildren<NewGameMenu>();
			LoadGameMenu = GetComponentInChildren<LoadGameMenu>();
			InGameMenu = GetComponentInChildren<InGameMenu>();
			Options = GetComponentInChildren<Options>();
			JoinGame = GetComponentInChildren<JoinGame>();
			LoadingScreen = GetComponentInChildren<LoadingScreen>();
			Chat = GetComponentInChildren<Chat>();
			PlayerList = GetComponentInChildren<PlayerList>();
			AddEditServer = GetComponentInChildren<AddEditServer>();
			DirectConnect = GetComponentInChildren<DirectConnect>();
			HostGameMenu = GetComponentInChildren<HostGameMenu>();
			Help = GetComponentInChildren<Help>();
			Signup = GetComponentInChildren<CommunityRegistration>();
			SignupComplete = GetComponentInChildren<CommunityRegistrationComplete>();
			ItemDisplay = GetComponentInChildren<OnboardingHelperItemDisplay>();
			WorldDisplay = GetComponentInChildren<OnboardingHelperWorldDisplay>();
			InventoryDisplay = GetComponentInChildren<OnboardingHelperInventoryDisplay>();

			// All 17 slots are filled. Window.ContinueGame maps to LoadGameMenu and AddServer maps
			// to AddEditServer.
			windows = new UIWindow[NUMBER_OF_WINDOWS];
			windows[(int)Window.InGameHUD] = InGameHUD;
			windows[(int)Window.MainMenu] = MainMenu;
			windows[(int)Window.NewGame] = NewGameMenu;
			windows[(int)Window.ContinueGame] = LoadGameMenu;
			windows[(int)Window.InGameMenu] = InGameMenu;
			windows[(int)Window.Options] = Options;
			windows[(int)Window.JoinGame] = JoinGame;
			windows[(int)Window.LoadingScreen] = LoadingScreen;
			windows[(int)Window.Chat] = Chat;
			windows[(int)Window.PlayerList] = PlayerList;
			windows[(int)Window.DirectConnect] = DirectConnect;
			windows[(int)Window.AddServer] = AddEditServer;
			windows[(int)Window.HostServer] = HostGameMenu;
			windows[(int)Window.Help] = Help;
			windows[(int)Window.Signup] = Signup;
			windows[(int)Window.SignupComplete] = SignupComplete;
			windows[(int)Window.DialogBox] = DialogBox;

			windowStack = new Stack<Window>();
			VersionText.text = App.Version;
			CanvasRectTransform = transform as RectTransform;
		}

		// Use this for initialization
		private void Start()
		{
			// Starts with the message box and HUD hidden without animation, and the main menu as
			// the base of the stack.
			MessageBox.Dismiss(false);
			HUD.Dismiss(false);
			PushWindow(Window.MainMenu, false);
		}

		public float ScaleFactor
		{
			get
			{
				return CanvasRectTransform.localScale.y;
			}
		}
		public Window ActiveWindow
		{
			get
			{
				// An empty stack is reported as the in-game HUD, so Update then drives InGameHUD.
				if (windowStack.Count==0)
				{
					return Window.InGameHUD;
				}
				return windowStack.Peek();
			}
		}

		private void ShowWindow(Window window, bool animated = true)
		{
			// Visits every window on each call, so showing one always dismisses the rest,
			// including ones already hidden.
			for (int i = 0; i < NUMBER_OF_WINDOWS; i++)
			{
				if (i == (int)window)
				{
					windows[i].Show(animated);
				}
				else
				{
					windows[i].Dismiss(animated);
				}
			}
		}

		public void PushWindow(Window window, bool animated = true)
		{
			// Duplicates are allowed; a window pushed twice needs two pops to leave it.
			windowStack.Push(window);
			ShowWindow(window, animated);
		}

		public void PopWindow(bool animated = true)
		{
			// While on the main menu, the last entry is never removed, so the main menu stays as
			// the floor of the stack.
			if (App.CurrentState == App.AppStateType.Menu && windowStack.Count == 1)
				return;
			windowStack.Pop();
			// Peek throws on an empty stack, so a pop expects at least one window beneath. For
			// example, [MainMenu, Options] pops to [MainMenu] and shows MainMenu.
			var active = windowStack.Peek();
			ShowWindow(active, animated);
		}

		private void Update()
		{
			windows[(int)ActiveWindow].UIUpdate();
		}

		#region Sound Assistance
		public static void PlayButtonClickSound()
		{
			MasterAudio.PlaySound("UIClick");
		}

		public static void PlayMenuShowSound()
		{
			// The trailing string picks a named variation within the shared UIMenu sound group, so
			// show and dismiss share one group.
			MasterAudio.PlaySound("UIMenu", 1, 1, 0, "Show");
		}

		public static void PlayMenuDismissSound()
		{
			MasterAudio.PlaySound("UIMenu", 1, 1, 0, "Dismiss");
		}

		public static void PlayItemSelectedSound()
		{
			MasterAudio.PlaySound("UIItem", 1, 1, 0, "Selected");
		}

		public static void PlayItemPlacedSound()
		{
			MasterAudio.PlaySound("UIItem", 1, 1, 0, "Placed");
		}
		#endregion
	}
}
