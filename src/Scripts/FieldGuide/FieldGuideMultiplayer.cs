/*
 * Drives a multiplayer setup page where the player fills a row of player slots, either by dragging
 * AI opponents from four difficulty pages of personality tiles or by dragging platform friends
 * from a paged friend grid, then sends invites and opens a private lobby. Awake wires every AI
 * tile and slot back to this page. Update refreshes the slots each frame and builds friend tiles
 * as the platform friend list grows. Tiles report hover and drag events here, and a drag targets
 * the next free slot. Filled slots stay packed from index 0. An options dialog edits turn time,
 * simultaneous play and biome, and saves them only when it is closed after a change.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

using SimpleJSON;

using DG.Tweening;

using DarkTonic.MasterAudio;

using I2.Loc;

using Core.API;

namespace Evo.FieldGuide
{
	/// <summary>
	/// Extends FieldGuideScrollPage, which supplies Parent, elementGroup, subAvatars and
	/// UpdateOpacity used below.
	/// </summary>
	public class FieldGuideMultiplayer : FieldGuideScrollPage
	{
		#region Public Variables

		public Button 	FriendsButton 				= null;
		public Button AIButton            			= null;
		/// <summary>
		/// Only one of FriendTab and AITab is active at a time; OnTabClick switches between them.
		/// </summary>
		public RectTransform FriendTab            	= null;
		/// <summary>
		/// The template is hidden in Awake and cloned once per friend in Update. Its anchored
		/// position is the top-left origin of the friend grid. The clone's draggable sits on a
		/// child, and that child's parent object is what gets positioned.
		/// </summary>
		public GameObject FriendTemplate        	= null;
		/// <summary>
		/// Slid horizontally by PAGE_WIDTH - 30 per friend page, which matches the page spacing
		/// used when friend tiles are laid out.
		/// </summary>
		public RectTransform FriendContainer    	= null;
		public Button FriendLeftButton            	= null;
		public Button FriendRightButton            	= null;
		public RectTransform AITab                	= null;
		/// <summary>
		/// Slid horizontally by PAGE_WIDTH per AI page, for pages 0 through EXPERT_PAGE.
		/// </summary>
		public RectTransform 	AIContainer     	= null;
		public Button AILeftButton         			= null;
		public Button AIRightButton     			= null;

		public RectTransform OptionsDialog			= null;
		public TMP_Dropdown OptionsTime				= null;
		/// <summary>
		/// The toggle's x position is moved to OPTIONS_ON or OPTIONS_OFF to show whether
		/// simultaneous play is on.
		/// </summary>
		public Image OptionsSimulPlayToggle			= null;
		public Localize OptionsSimulPlayLabel		= null;
		public Image OptionsBiomeLabel				= null;
		
		public Button PlayNowButton                	= null;

		/// <summary>
		/// DragBox follows the pointer during a drag and shows DragAvatar. DragAnimator receives
		/// the ScaleUp and ScaleDown triggers from OnDrag.
		/// </summary>
		public RectTransform DragBox                = null;
		public Animator DragAnimator                = null;
		public ColorAvatar DragAvatar               = null;

		/// <summary>
		/// In each difficulty list, a tile's position picks its personality through
		/// GetPersonalityIndex, so the list order matters. EasyPersonalities also lends its expand
		/// boxes to friend tiles and needs at least six entries.
		/// </summary>
		public List<FieldGuideAIDraggable> EasyPersonalities = new List<FieldGuideAIDraggable>();
		public List<FieldGuideAIDraggable> MediumPersonalities = new List<FieldGuideAIDraggable>();
		public List<FieldGuideAIDraggable> HardPersonalities = new List<FieldGuideAIDraggable>();
		public List<FieldGuideAIDraggable> ExpertPersonalities = new List<FieldGuideAIDraggable>();
		/// <summary>
		/// The player slots. The first _playerCount entries are filled. PlayNowClick copies them by
		/// index into the private lobby's slots.
		/// </summary>
		public List<FieldGuidePlayerDroppable> SelectedPersonalities = new List<FieldGuidePlayerDroppable>();

		/// <summary>
		/// These eight lists are parallel and indexed by friend index % 6, so each needs six
		/// entries, one per grid cell. Friends in the same cell on different pages share the same
		/// UI references.
		/// </summary>
		public List<Image> FriendDividers           = new List<Image>();
		public List<ColorAvatar> FriendAvatars      = new List<ColorAvatar>();
		public List<TextMeshProUGUI> FriendNames    = new List<TextMeshProUGUI>();
		public List<Image> FriendStatusPaints       = new List<Image>();
		public List<TextMeshProUGUI> FriendStatuses = new List<TextMeshProUGUI>();
		public List<TextMeshProUGUI> FriendRanks    = new List<TextMeshProUGUI>();
		public List<TextMeshProUGUI> FriendWins     = new List<TextMeshProUGUI>();
		public List<TextMeshProUGUI> FriendElos     = new List<TextMeshProUGUI>();

		/// <summary>
		/// Chosen by difficulty in GetLargePaint and GetSmallPaint.
		/// </summary>
		public Sprite EasyLargePaint                = null;
		public Sprite MediumLargePaint              = null;
		public Sprite HardLargePaint                = null;
		public Sprite ExpertLargePaint              = null;
		public Sprite EasySmallPaint                = null;
		public Sprite MediumSmallPaint              = null;
		public Sprite HardSmallPaint                = null;
		public Sprite ExpertSmallPaint              = null;
		public Sprite HostSmallPaint                = null;
		public Sprite HumanSmallPaint               = null;
		/// <summary>
		/// Chosen by online and busy state in GetStatusPaint.
		/// </summary>
		public Sprite OnlinePaint                   = null;
		public Sprite BusyPaint                     = null;
		public Sprite OfflinePaint                  = null;
		public Sprite DesertBiome					= null;
		public Sprite PastoralBiome					= null;
		public Sprite JungleBiome					= null;
		#endregion
		#region Private Variables
		
		/// <summary>
		/// Cast with as, so it is null when Parent is not a FieldGuideOnlineScroll. PlayNowClick
		/// and BackClick depend on it.
		/// </summary>
		private FieldGuideOnlineScroll _parent      = null;
		private Canvas _canvas                      = null;
		/// <summary>
		/// True while the drag box is more than DRAG_SCALE_DISTANCE_X world units left of the first
		/// slot. OnDrag fires animator triggers only when this value flips.
		/// </summary>
		private bool _dragScale                     = true;
		private GameObject _dragObject              = null;
		private FieldGuideAIDraggable _currentAIDraggable = null;
		private FieldGuideFriendDraggable _currentFriendDraggable = null;
		private FieldGuidePlayerDroppable _currentDroppable = null;
		/// <summary>
		/// Friend tiles created so far. The list only grows, and tile f shows friend f from the
		/// platform friend list.
		/// </summary>
		private List<FieldGuideFriendDraggable> _currentFriends = new List<FieldGuideFriendDraggable>{};
		/// <summary>
		/// Option handlers ignore calls until Awake has finished.
		/// </summary>
		private bool _initialized                   = false;
		private bool _hovering                      = false;
		private bool _dragging                      = false;
		private int _dragID                         = 0;
		/// <summary>
		/// World x of slot 0, captured once in Awake, and used as the reference point for drag
		/// scaling.
		/// </summary>
		private float _dragXDistance                = 0;
		/// <summary>
		/// Count of filled slots, kept between 0 and SelectedPersonalities.Count.
		/// </summary>
		private int _playerCount                    = 0;

		private float _lastInteractionTime          = -10.0f;
		private Sprite _aiOn						= null;
		private Sprite _aiOff						= null;
		private Sprite _friendsOn					= null;
		private Sprite _friendsOff					= null;
		
		private const float TWEEN_TIME              = 0.5f;
		/// <summary>
		/// Width of an AI page. Friend pages use PAGE_WIDTH - 30, which is 570.
		/// </summary>
		private const int PAGE_WIDTH                = 600;
		/// <summary>
		/// Index of the last AI page, so AI paging cycles through pages 0 to 3.
		/// </summary>
		private const int EXPERT_PAGE				= 3;
		/// <summary>
		/// Friend tiles sit 190 apart horizontally and 210 apart vertically, in a 3 by 2 grid,
		/// which gives six tiles per page.
		/// </summary>
		private const int BUTTON_WIDTH              = 190;
		private const int BUTTON_HEIGHT             = 210;
		private const int GRID_WIDTH                = 3;
		private const int GRID_HEIGHT               = 2;
		
		/// <summary>
		/// Horizontal distance in world units that the drag box must move left of slot 0 before it
		/// scales.
		/// </summary>
		private const float DRAG_SCALE_DISTANCE_X   = 9.0f;

		private const string AI_EASY_TYPE           = "AI_Easy";
		private const string AI_MEDIUM_TYPE         = "AI_Medium";
		private const string AI_HARD_TYPE           = "AI_Hard";
		private const string AI_EXPER_TYPE          = "AI_Expert";
		
		private const string AI_CARNIVORE_DESCRIPTION  	= "AI_Carnivore_Description";
		private const string AI_DEFENSE_DESCRIPTION 	= "AI_Defender_Description";
		private const string AI_EASY_DESCRIPTION    	= "AI_Beginner_Description";
		private const string AI_GLUTTON_DESCRIPTION  	= "AI_Glutton_Description";
		private const string AI_HARD_DESCRIPTION    	= "AI_Advanced_Description";
		private const string AI_MEDIUM_DESCRIPTION  	= "AI_Intermediate_Description";
		private const string AI_PROLIFERATOR_DESCRIPTION = "AI_Proliferator_Description";
		private const string AI_SCAVENGER_DESCRIPTION = "AI_Scavenger_Description";

		/// <summary>
		/// Anchored x positions of the simultaneous-play toggle knob.
		/// </summary>
		private const int OPTIONS_ON				= 15;
		private const int OPTIONS_OFF				= -15;
		/// <summary>
		/// Turn times in seconds. ASYNC uses -1 in place of a duration.
		/// </summary>
		private const int ONE_MINUTE				= 60;
		private const int FIVE_MINUTES				= 300;
		private const int ASYNC						= -1;

		private const string TURN_TIME_ONE_MINUTE	= "Turn_Time_One_Minute";
		private const string TURN_TIME_FIVE_MINUTE	= "Turn_Time_Five_Minute";
		private const string TURN_TIME_ASYNC		= "Turn_Time_Async";
		private const string OPTION_SIMUL_PLAY		= "Option_Simul_Play";
		private const string OPTION_TURN_ORDER		= "Option_Turn_Order";
		
		private const string HUMAN_ONLINE           = "Multiplayer_Online";
		private const string HUMAN_BUSY             = "Multiplayer_Busy";
		private const string HUMAN_OFFLINE          = "Multiplayer_Offline";
		private const string DRAG_DOWN              = "ScaleDown";
		private const string DRAG_UP                = "ScaleUp";
		private const string FRIEND_ONLINE          = "Friend_Online";
		private const string FRIEND_BUSY            = "Friend_Busy";
		private const string FRIEND_OFFLINE         = "Friend_Offline";

		private const string BIOME_SELECT			= "Biome_";

		private const string ON_REMOVE              = "OnRemove";

		private const string IMAGE_PATH      		= "Image_Path";

		private const string PLAYER_SELECT_SFX	    = "Player Slot";
		private const string PLAYER_REMOVE_SFX	    = "Player Subtract";
		#endregion

		private bool _aiTab;
		/// <summary>
		/// Saved settings are loaded from PlatformManager only on the first OpenOptions. Later
		/// openings keep the values edited here.
		/// </summary>
		private bool _optionsInitialized;
		/// <summary>
		/// Reset on every OpenOptions. CloseOptions saves settings only when this is set.
		/// </summary>
		private bool _optionsChanged;

		private int _turnTime;
		private bool _simulPlayOn;
		private Biome _biome;

		/// <summary>
		/// _aiPage ranges from 0 to EXPERT_PAGE, and _friendPage ranges from 0 to (friend tiles -
		/// 1) / 6.
		/// </summary>
		private int _aiPage;
		private int _friendPage;
		/// <summary>
		/// Rebuilt on each PlayNowClick with one entry per active slot.
		/// </summary>
		private List<string> _sentInvites = new List<string>{};

		private Vector2 _friendPos;

		private RectTransform _optionSimulPlayTransform;
		
		#region Monobehaviours
		private void Awake()
		{
			// The canvas's world camera is used in OnDrag to convert pointer positions.
			_canvas = GetComponentInParent<Canvas>();
			elementGroup = GetComponent<CanvasGroup>();
			// Collects avatars in children, including inactive ones, into the base list. Update
			// rebuilds this list when friend tiles are added.
			GetComponentsInChildren(true, subAvatars);
			_parent = Parent as FieldGuideOnlineScroll;
			_dragObject = DragBox.gameObject;
			// Requires at least one slot. Its world x becomes the reference for drag scaling.
			_dragXDistance = SelectedPersonalities[0].transform.position.x;
			DragAvatar.Initialize();
			FriendTemplate.gameObject.SetActive(false);
			_friendPos = (FriendTemplate.transform as RectTransform).anchoredPosition;;

			// The dropdown gets two localized entries. Index 0 is one minute and index 1 is five
			// minutes, and OnOptionsTurnTimeChanged maps these indices to seconds.
			OptionsTime.ClearOptions();
			OptionsTime.AddOptions(new List<TMP_Dropdown.OptionData>()
			{
				new TMP_Dropdown.OptionData()
				{
					text = LocalizationManager.GetTermTranslation(TURN_TIME_ONE_MINUTE)
				},
				new TMP_Dropdown.OptionData()
				{
					text = LocalizationManager.GetTermTranslation(TURN_TIME_FIVE_MINUTE)
				}
			});
			_optionSimulPlayTransform = OptionsSimulPlayToggle.rectTransform;

			// The translation of the IMAGE_PATH term is inserted into the resource path. This lets
			// each language supply its own toggle art.
			_aiOff = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Toggle_AI_Off");
			_aiOn = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Toggle_AI_On");
			_friendsOff = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Toggle_Friends_Off");
			_friendsOn = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Toggle_Friends_On");

			// The Play Now button gets localized default and hover sprites from the same path
			// scheme.
			PlayNowButton.image.sprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Invite_Default");
			PlayNowButton.spriteState = new SpriteState() { highlightedSprite = Resources.Load<Sprite>("UI/Buttons/" + LocalizationManager.GetTermTranslation(IMAGE_PATH) + "Menu/Button_Invite_Hover") };

			// A tile's list position sets its personality. Positions 0 to 5 map to Balanced
			// through Scavenger, and anything beyond falls back to Balanced.
			for(int e = 0; e < EasyPersonalities.Count; e++)
			{
				EasyPersonalities[e].MPParent = this;
				EasyPersonalities[e].Personality = GetPersonalityIndex(e);
				EasyPersonalities[e].Difficulty = AIDifficulty.Beginner;
				EasyPersonalities[e].InitializeDraggable();
			}
			for(int m = 0; m < MediumPersonalities.Count; m++)
			{
				MediumPersonalities[m].MPParent = this;
				MediumPersonalities[m].Personality = GetPersonalityIndex(m);
				MediumPersonalities[m].Difficulty = AIDifficulty.Intermediate;
				MediumPersonalities[m].InitializeDraggable();
			}
			for(int h = 0; h < HardPersonalities.Count; h++)
			{
				HardPersonalities[h].MPParent = this;
				HardPersonalities[h].Personality = GetPersonalityIndex(h);
				HardPersonalities[h].Difficulty = AIDifficulty.Advanced;
				HardPersonalities[h].InitializeDraggable();
			}
			for(int xpt = 0; xpt < ExpertPersonalities.Count; xpt++)
			{
				ExpertPersonalities[xpt].MPParent = this;
				ExpertPersonalities[xpt].Personality = GetPersonalityIndex(xpt);
				ExpertPersonalities[xpt].Difficulty = AIDifficulty.Expert;
				ExpertPersonalities[xpt].InitializeDraggable();
			}
			// Each slot learns its own list index and reports back to this page.
			for(int s = 0; s < SelectedPersonalities.Count; s++)
			{
				SelectedPersonalities[s].PlayerIndex = s;
				SelectedPersonalities[s].Interactable = true;
				SelectedPersonalities[s].MPParent = this;
			}

			_initialized = true;
		}

		private void Update()
		{
			// Opacity handling is done by the base page.
			UpdateOpacity();

			for(int s = 0; s < SelectedPersonalities.Count; s++)
			{
				SelectedPersonalities[s].UpdateDroppable();
			}

			// Each tile is told whether its index still has a friend. When the friend list
			// shrinks, extra tiles remain but receive false.
			for(int f = 0; f < _currentFriends.Count; f++)
			{
				_currentFriends[f].UpdateDraggable(f < PlatformManager.Instance.Friends.Count);
			}

			// New tiles are made only for friends beyond the current tile count.
			if(_currentFriends.Count < PlatformManager.Instance.Friends.Count)
			{
				for(int f = _currentFriends.Count; f < PlatformManager.Instance.Friends.Count; f++)
				{
					FieldGuideFriendDraggable current = Instantiate(FriendTemplate).GetComponentInChildren<FieldGuideFriendDraggable>(true);
					GameObject currentParent = current.transform.parent.gameObject;
					
					_currentFriends.Add(current);
					currentParent.SetActive(true);
					current.Parent = this;
					// f % 6 maps the friend onto one of the six grid cells. Each tile borrows the
					// expand box and UI pieces assigned to that cell.
					current.ExpandBox = EasyPersonalities[f % 6].ExpandBox;
					current.ExpandAnimator = EasyPersonalities[f % 6].ExpandAnimator;
					current.FriendDivider = FriendDividers[f % 6];
					current.FriendAvatar = FriendAvatars[f % 6];
					current.FriendName = FriendNames[f % 6];
					current.FriendStatusPaint = FriendStatusPaints[f % 6];
					current.FriendStatus = FriendStatuses[f % 6];
					current.FriendRank = FriendRanks[f % 6];
					current.FriendWins = FriendWins[f % 6];
					current.FriendElo = FriendElos[f % 6];

					current.InitializeDraggable(f);
					// With worldPositionStays false, the clone keeps its local layout under the
					// template's parent.
					currentParent.transform.SetParent(FriendTemplate.transform.parent, false);
					(currentParent.transform as RectTransform).anchoredPosition3D = new Vector3(_friendPos.x + BUTTON_WIDTH * (f % GRID_WIDTH) + (PAGE_WIDTH - 30) * (int)(f / (GRID_WIDTH * GRID_HEIGHT)), 
                                                                                                _friendPos.y - BUTTON_HEIGHT * (f % (GRID_WIDTH * GRID_HEIGHT) < GRID_WIDTH ? 0 : 1), 
                                                                                                0.0f);
					currentParent.transform.localScale = Vector3.one;
				}
				
				// Rebuilt so that the avatars of the new tiles are included in the base list.
				subAvatars.Clear();
				GetComponentsInChildren(true, subAvatars);
			}

			// Arrows are shown only when the friends do not fit on one six-tile page.
			FriendLeftButton.gameObject.SetActive(_currentFriends.Count > (GRID_WIDTH * GRID_HEIGHT));
			FriendRightButton.gameObject.SetActive(_currentFriends.Count > (GRID_WIDTH * GRID_HEIGHT));
		}
		#endregion

		#region Event Handlers
		public void OnTabClick(bool aiTab)
		{
			_aiTab = aiTab;
			// Swaps both toggle sprites so that the selected tab's button shows its on state.
			FriendsButton.image.sprite = _aiTab ? _friendsOff : _friendsOn;
            AIButton.image.sprite = _aiTab ? _aiOn : _aiOff;
            FriendTab.gameObject.SetActive(!_aiTab);
            AITab.gameObject.SetActive(_aiTab);
		}

		#region Arrows
		public void OnAILeftClick()
		{
			// Wraps from page 0 to the last AI page. The container moves to -600 times the page,
			// so page 2 sits at x = -1200.
			if((_aiPage - 1) >= 0)
			{
				_aiPage--;
			}
			else
			{
				_aiPage = EXPERT_PAGE;
			}

			Tween moveLeft = AIContainer.DOAnchorPosX(-PAGE_WIDTH * _aiPage, TWEEN_TIME);
		}

		public void OnAIRightClick()
		{
			// Wraps from page 3 back to page 0.
			if((_aiPage + 1) < (EXPERT_PAGE + 1))
			{
				_aiPage++;
			}
			else
			{
				_aiPage = 0;
			}

			Tween moveRight = AIContainer.DOAnchorPosX(-PAGE_WIDTH * _aiPage, TWEEN_TIME);
		}

		public void OnFriendLeftClick()
		{
			// The condition holds when _friendPage is at least 1. Otherwise the page wraps to the
			// last one, (count - 1) / 6. For example, 13 friends wrap to page 2. With no friends,
			// C# integer division gives -1 / 6 = 0, so the page stays at 0.
			if((_friendPage - 1) * (GRID_WIDTH * GRID_HEIGHT) >= 0)
			{
				_friendPage--;
			}
			else
			{
				_friendPage = (_currentFriends.Count - 1) / (GRID_WIDTH * GRID_HEIGHT);
			}

			Tween moveLeft = FriendContainer.DOAnchorPosX(-(PAGE_WIDTH - 30) * _friendPage, TWEEN_TIME);
		}

		public void OnFriendRightClick()
		{
			// Advances only when the next page's first index exists. For example, with 12 friends
			// on page 1, 2 * 6 = 12 is not below 12, so the page wraps to 0.
			if((_friendPage + 1) * (GRID_WIDTH * GRID_HEIGHT) < _currentFriends.Count)
			{
				_friendPage++;
			}
			else
			{
				_friendPage = 0;
			}

			Tween moveRight = FriendContainer.DOAnchorPosX(-(PAGE_WIDTH - 30) * _friendPage, TWEEN_TIME);
		}
		#endregion

		#region Droppable
		/// <summary>
		/// Appends the friend at friendIndex in the platform friend list to the next free slot. The
		/// call is ignored when all slots are full or when the friend's ID already matches a filled
		/// slot.
		/// </summary>
		public void AddFriend(int friendIndex)
		{
			if(_playerCount < SelectedPersonalities.Count)
			{
				for(int p = 0; p < _playerCount; p++)
				{
					if(SelectedPersonalities[p].FriendID.Equals(PlatformManager.Instance.Friends[friendIndex].PlayFabID))
					{
						return;
					}
				}
				_lastInteractionTime = Time.time;
				MasterAudio.PlaySoundAndForget(PLAYER_SELECT_SFX);
				SelectedPersonalities[_playerCount].Human = true;
				SelectedPersonalities[_playerCount].FriendID = PlatformManager.Instance.Friends[friendIndex].PlayFabID;
				SelectedPersonalities[_playerCount].ActivateDroppable();
				SelectedPersonalities[_playerCount].Action.Play();
				_playerCount++;

				if(_playerCount > 0)
				{
					EnablePlayNowButton();
				}
			}
		}

		/// <summary>
		/// Overwrites an already filled slot without changing the count. The duplicate check covers
		/// every filled slot, including the target slot, so dropping a friend onto their own slot
		/// does nothing.
		/// </summary>
		public void ReplaceFriend(int index, int friendIndex)
		{
			if(_playerCount > 0 && index < _playerCount)
			{
				for(int p = 0; p < _playerCount; p++)
				{
					if(SelectedPersonalities[p].FriendID.Equals(PlatformManager.Instance.Friends[friendIndex].PlayFabID))
					{
						return;
					}
				}
				_lastInteractionTime = Time.time;
				MasterAudio.PlaySoundAndForget(PLAYER_SELECT_SFX);
				SelectedPersonalities[index].Human = true;
				SelectedPersonalities[index].FriendID = PlatformManager.Instance.Friends[friendIndex].PlayFabID;
				SelectedPersonalities[index].ActivateDroppable();
				SelectedPersonalities[index].Action.Play();
			}
		}

		/// <summary>
		/// No duplicate check is made, so the same AI can fill several slots. FriendID keeps
		/// whatever value the slot last held.
		/// </summary>
		public void AddAI(AIDifficulty difficulty, AIPersonality personality)
		{
			if(_playerCount < SelectedPersonalities.Count)
			{
				_lastInteractionTime = Time.time;
				MasterAudio.PlaySoundAndForget(PLAYER_SELECT_SFX);
				SelectedPersonalities[_playerCount].Human = false;
				SelectedPersonalities[_playerCount].Difficulty = difficulty;
				SelectedPersonalities[_playerCount].Personality = personality;
				SelectedPersonalities[_playerCount].ActivateDroppable();
				SelectedPersonalities[_playerCount].Action.Play();
				_playerCount++;

				if(_playerCount > 0)
				{
					EnablePlayNowButton();
				}
			}
		}

		/// <summary>
		/// Overwrites a filled slot with an AI. The index must be below _playerCount.
		/// </summary>
		public void ReplaceAI(int index, AIDifficulty difficulty, AIPersonality personality)
		{
			if(_playerCount > 0 && index < _playerCount)
			{
				_lastInteractionTime = Time.time;
				MasterAudio.PlaySoundAndForget(PLAYER_SELECT_SFX);
				SelectedPersonalities[index].Human = false;
				SelectedPersonalities[index].Difficulty = difficulty;
				SelectedPersonalities[index].Personality = personality;
				SelectedPersonalities[index].ActivateDroppable();
				SelectedPersonalities[index].Action.Play();
			}
		}

		/// <summary>
		/// Removes a slot and shifts the later slots down to keep filled slots packed. For example,
		/// with 4 filled and index 1 removed, slot 1 takes slot 2, slot 2 takes slot 3, slot 3 is
		/// deactivated, and the count becomes 3.
		/// </summary>
		public void RemovePlayer(int index)
		{
			if(_playerCount > 0 && index < _playerCount)
			{
				_lastInteractionTime = Time.time;
				MasterAudio.PlaySoundAndForget(PLAYER_REMOVE_SFX);

				for(int s = index + 1; s < _playerCount; s++)
				{
					SelectedPersonalities[s-1].Human = SelectedPersonalities[s].Human;
					SelectedPersonalities[s-1].FriendID = SelectedPersonalities[s].FriendID;
					SelectedPersonalities[s-1].Difficulty = SelectedPersonalities[s].Difficulty;
					SelectedPersonalities[s-1].Personality = SelectedPersonalities[s].Personality;
					SelectedPersonalities[s-1].ActivateDroppable();
					if(SelectedPersonalities[s-1].RemoveAnimator != null)
					{
						SelectedPersonalities[s-1].RemoveAnimator.SetTrigger(ON_REMOVE);
					}
				}

				// Post-decrement, so the index is computed from the old count. With a count of 4,
				// slot 3 is deactivated and the count becomes 3.
				SelectedPersonalities[_playerCount-- -1].DeactivateDroppable();

				if(_playerCount <= 0)
				{
					DisablePlayNowButton();
				}
			}
		}
		#endregion

		#region Draggable
		public bool IsHovering
		{
			get { return _hovering; }
		}

		/// <summary>
		/// Ignored during a drag so that the tile being dragged stays current. This overload leaves
		/// _currentFriendDraggable as it was.
		/// </summary>
		public void OnHoverOver(FieldGuideAIDraggable current)
		{
			if(!_dragging)
			{
				_lastInteractionTime = Time.time;
				_hovering = true;
				_currentAIDraggable = current;
			}
		}

		/// <summary>
		/// Clears the AI reference, so OnBeginDrag, which checks the AI reference first, picks the
		/// friend.
		/// </summary>
		public void OnHoverOver(FieldGuideFriendDraggable current)
		{
			if(!_dragging)
			{
				_lastInteractionTime = Time.time;
				_hovering = true;
				_currentFriendDraggable = current;
				_currentAIDraggable = null;
			}
		}

		/// <summary>
		/// Only during a drag does this notify the hovered tile and drop the reference. Outside a
		/// drag, the reference is kept for the next drag start.
		/// </summary>
		public void OnHoverOut()
		{
			_lastInteractionTime = Time.time;
			if(_dragging && _currentAIDraggable != null)
			{
				_currentAIDraggable.HoverOut();
				_currentAIDraggable = null;
			}
			else if(_dragging && _currentFriendDraggable != null)
			{
				_currentFriendDraggable.HoverOut();
				_currentFriendDraggable = null;
			}
			_hovering = false;
		}

		public bool IsDragging
		{
			get { return _dragging; }
		}

		public int DragID
		{
			get { return _dragID; }
		}

		/// <summary>
		/// The dragged avatar is copied before OnHoverOut, which clears the tile reference because
		/// _dragging is already set. OnDrag then places the box at the pointer. When all slots are
		/// full, no droppable is targeted and OnEndDrag only hides the box.
		/// </summary>
		public void OnBeginDrag(PointerEventData dragData)
		{
			_lastInteractionTime = Time.time;
			_dragging = true;
			_dragID = dragData.pointerId;
			_dragObject.SetActive(true);
			
			if(_currentAIDraggable != null)
			{
				// Avatar sprite index 0 is used for AI tiles.
				DragAvatar.SetAvatar(Parent.Manager.PlayerAvatars.GetAIAvatarSprite(_currentAIDraggable.Difficulty, _currentAIDraggable.Personality, 0),
                                        Parent.Manager.PlayerAvatars.GetAIPrimaryColor(_currentAIDraggable.Difficulty, _currentAIDraggable.Personality),
                                        Parent.Manager.PlayerAvatars.GetAISecondaryColor(_currentAIDraggable.Difficulty, _currentAIDraggable.Personality));
				DragAvatar.Offline = false;
				DragAvatar.Busy = false;
			}
			else if(_currentFriendDraggable != null)
			{
				DragAvatar.SetAvatar(Parent.Manager.PlayerAvatars.GetAvatarSprite(PlatformManager.Instance.Friends[_currentFriendDraggable.FriendIndex].PlayerAvatar),
                                        Parent.Manager.PlayerAvatars.GetPrimaryColor(PlatformManager.Instance.Friends[_currentFriendDraggable.FriendIndex].PlayerColor),
                                        Parent.Manager.PlayerAvatars.GetSecondaryColor(PlatformManager.Instance.Friends[_currentFriendDraggable.FriendIndex].PlayerColor));
				// The friend's online and busy flags carry over to the dragged avatar.
				DragAvatar.Offline = !PlatformManager.Instance.Friends[_currentFriendDraggable.FriendIndex].Online;
				DragAvatar.Busy = PlatformManager.Instance.Friends[_currentFriendDraggable.FriendIndex].Busy;
			}

			OnHoverOut();
			OnDrag(dragData);

			if(_playerCount < SelectedPersonalities.Count)
			{
				_currentDroppable = SelectedPersonalities[_playerCount];
				_currentDroppable.OnBeginDrag();
			}

			_dragScale = true;
		}

		public void OnDrag(PointerEventData dragData)
		{
			_lastInteractionTime = Time.time;

			Vector3 movePerv;
			// The box moves only when the screen point converts to a world point on the DragBox
			// plane.
			if(RectTransformUtility.ScreenPointToWorldPointInRectangle(DragBox, dragData.position, _canvas.worldCamera, out movePerv))
			{
				DragBox.position = movePerv;
				bool down = _dragScale;
				// For example, with slot 0 at x = 12 and the box at x = 2, 10 > 9 gives true, so
				// ScaleUp fires. The opposite trigger is reset so that a pending one cannot fire
				// after it.
				_dragScale = _dragXDistance - DragBox.position.x > DRAG_SCALE_DISTANCE_X;
				if(down != _dragScale)
				{
					DragAnimator.ResetTrigger(_dragScale ? DRAG_DOWN : DRAG_UP);
					DragAnimator.SetTrigger(_dragScale ? DRAG_UP : DRAG_DOWN);
				}
			}
		}

		public void OnEndDrag()
		{
			_lastInteractionTime = Time.time;
			_dragging = false;
			_dragObject.SetActive(false);
			// The targeted slot decides what happens on release. The reference is then dropped.
			if(_currentDroppable != null)
			{
				_currentDroppable.OnEndDrag();
			}
			_currentDroppable = null;
		}

		private void EnablePlayNowButton()
		{
			PlayNowButton.gameObject.SetActive(true);
		}

		private void DisablePlayNowButton()
		{
			PlayNowButton.gameObject.SetActive(false);
		}

		/// <summary>
		/// Each active slot is copied into the lobby slot at the same index. Invites hold the
		/// friend ID for humans and "AI|&lt;difficulty&gt;|&lt;personality&gt;" for AI, using enum
		/// names, such as "AI|Expert|Glutton". The lobby is then marked as hosted and opened.
		/// </summary>
		public void PlayNowClick()
		{
			_sentInvites.Clear();
			for(int p = 0; p < SelectedPersonalities.Count; p++)
			{
				if(SelectedPersonalities[p].IsActive)
				{
					_parent.PrivateLobby.SelectedPersonalities[p].Human = SelectedPersonalities[p].Human;
					_parent.PrivateLobby.SelectedPersonalities[p].FriendID = SelectedPersonalities[p].FriendID;
					_parent.PrivateLobby.SelectedPersonalities[p].Difficulty = SelectedPersonalities[p].Difficulty;
					_parent.PrivateLobby.SelectedPersonalities[p].Personality = SelectedPersonalities[p].Personality;
					_parent.PrivateLobby.SelectedPersonalities[p].ActivateDroppable();
					_sentInvites.Add(SelectedPersonalities[p].Human ? SelectedPersonalities[p].FriendID : "AI|" + SelectedPersonalities[p].Difficulty + "|" + SelectedPersonalities[p].Personality);
				}
			}

			PlatformManager.Instance.SendPrivateGameInvite(_sentInvites);
			_parent.PrivateLobby.IsHost = true;
			_parent.PrivateLobby.Initialized = true;
			_parent.OpenPrivateLobby();
		}

		#endregion
		#region Options
		public void OnOptionsTurnTimeChanged(int index)
		{
			if(!_initialized)
			{
				return;
			}
			// Index 0 maps to 60 seconds, 1 to 300 and 2 to -1. Any other index leaves both the
			// value and the change flag untouched.
			switch(index)
			{
				case 0:
					_turnTime = ONE_MINUTE;
					_optionsChanged = true;
					break;
				case 1:
					_turnTime = FIVE_MINUTES;
					_optionsChanged = true;
					break;
				case 2:
					_turnTime = ASYNC;
					_optionsChanged = true;
					break;
				default:
					break;
			}
		}

		public void OnOptionsSimulPlayClick()
		{
			if(!_initialized)
			{
				return;
			}
			// Flips the setting, moves the knob to x = 15 or -15, and swaps the label term.
			_simulPlayOn = !_simulPlayOn;
			_optionSimulPlayTransform.anchoredPosition = new Vector2(_simulPlayOn ? OPTIONS_ON : OPTIONS_OFF, _optionSimulPlayTransform.anchoredPosition.y);
			OptionsSimulPlayLabel.SetTerm(_simulPlayOn ? OPTION_SIMUL_PLAY : OPTION_TURN_ORDER);
			_optionsChanged = true;
		}

		public void OnOptionBiomeLeftClick()
		{
			// Treats biomes as values 0 to N-1 and wraps from 0 to the last. With three values, 0
			// becomes 2.
			_biome = (Biome)((int)_biome == 0 ? System.Enum.GetValues(typeof(Biome)).Length - 1 : (int)_biome - 1);
			OptionsBiomeLabel.sprite = GetOptionBiome(_biome);
			_optionsChanged = true;
		}

		public void OnOptionBiomeRightClick()
		{
			// Wraps from the last biome back to 0.
			_biome = (Biome)((int)_biome == (System.Enum.GetValues(typeof(Biome)).Length - 1) ? 0 : (int)_biome + 1);
			OptionsBiomeLabel.sprite = GetOptionBiome(_biome);
			_optionsChanged = true;
		}

		public void OpenOptions()
		{
			// The dropdown shows index 1 only for 300 seconds, and any other saved time shows
			// index 0.
			if(!_optionsInitialized)
			{
				_optionsInitialized = true;
				_turnTime = PlatformManager.Instance.OptionTurnTime;
				_simulPlayOn = PlatformManager.Instance.OptionsSimulPlay;
				_biome = (Biome)PlatformManager.Instance.OptionsBiome;
				OptionsTime.value = _turnTime == FIVE_MINUTES ? 1 : 0;
				_optionSimulPlayTransform.anchoredPosition = new Vector2(_simulPlayOn ? OPTIONS_ON : OPTIONS_OFF, _optionSimulPlayTransform.anchoredPosition.y);
				OptionsSimulPlayLabel.SetTerm(_simulPlayOn ? OPTION_SIMUL_PLAY : OPTION_TURN_ORDER);
				OptionsBiomeLabel.sprite = GetOptionBiome(_biome);
			}
			// Reset after loading, because setting the dropdown value can fire
			// OnOptionsTurnTimeChanged and would otherwise count as a change.
			_optionsChanged = false;
			OptionsDialog.gameObject.SetActive(true);
		}

		public void CloseOptions()
		{
			if(_optionsChanged)
			{
				// Saves only when something changed. The other arguments are fixed at false, false
				// and 0.
				PlatformManager.Instance.SetCustomPlayerSettings(_turnTime, _simulPlayOn, false, false, (int)_biome, 0);
			}
			OptionsDialog.gameObject.SetActive(false);
		}
		#endregion
		#region Utility Functions
		/// <summary>
		/// Maps a tile's list position to a personality. Out-of-range positions give Balanced.
		/// </summary>
		public AIPersonality GetPersonalityIndex(int index)
		{
			switch(index)
			{
				case 0:
					return AIPersonality.Balanced;
				case 1:
					return AIPersonality.Carnivore;
				case 2:
					return AIPersonality.Defender;
				case 3:
					return AIPersonality.Glutton;
				case 4:
					return AIPersonality.Proliferator;
				case 5:
					return AIPersonality.Scavenger;
				default:
					return AIPersonality.Balanced;
			}
		}

		public string GetNameKey(AIDifficulty difficulty, AIPersonality personality)
		{
			// Builds names like "AI_Expert_Glutton_Name" from the enum names.
			return "AI_" + difficulty.ToString() + "_" + personality.ToString() + "_Name";
		}

		public string GetDescriptionKey(AIDifficulty difficulty, AIPersonality personality)
		{
			// Only Balanced varies by difficulty, and Advanced shares its description with Expert.
			switch(personality)
			{
				case AIPersonality.Carnivore:
					return AI_CARNIVORE_DESCRIPTION;
				case AIPersonality.Balanced:
					switch(difficulty)
					{
						case AIDifficulty.Beginner:
							return AI_EASY_DESCRIPTION;
						case AIDifficulty.Intermediate:
							return AI_MEDIUM_DESCRIPTION;
						case AIDifficulty.Advanced:
						case AIDifficulty.Expert:
							return AI_HARD_DESCRIPTION;
						default:
							return AI_EASY_DESCRIPTION;
					}
				case AIPersonality.Defender:
					return AI_DEFENSE_DESCRIPTION;
				case AIPersonality.Glutton:
					return AI_GLUTTON_DESCRIPTION;
				case AIPersonality.Proliferator:
					return AI_PROLIFERATOR_DESCRIPTION;
				case AIPersonality.Scavenger:
					return AI_SCAVENGER_DESCRIPTION;
				default:
					return AI_EASY_DESCRIPTION;
			}
		}

		public string GetTypeKey(bool human, bool online, bool busy, AIDifficulty difficulty)
		{
			if(human)
			{
				// Online takes precedence over busy. A human is shown offline only when neither
				// flag is set.
				return online ? HUMAN_ONLINE : busy ? HUMAN_BUSY : HUMAN_OFFLINE;
			}
			else
			{
				switch(difficulty)
				{
					case AIDifficulty.Beginner:
						return AI_EASY_TYPE;
					case AIDifficulty.Intermediate:
						return AI_MEDIUM_TYPE;
					case AIDifficulty.Advanced:
						return AI_HARD_TYPE;
					case AIDifficulty.Expert:
						return AI_EXPER_TYPE;
					default:
						return AI_EASY_TYPE;
				}
			}
		}

		public Sprite GetLargePaint(AIDifficulty difficulty)
		{
			switch(difficulty)
			{
				case AIDifficulty.Beginner:
					return EasyLargePaint;
				case AIDifficulty.Intermediate:
					return MediumLargePaint;
				case AIDifficulty.Advanced:
					return HardLargePaint;
				case AIDifficulty.Expert:
					return ExpertLargePaint;
				default:
					return EasyLargePaint;
			}
		}

		/// <summary>
		/// Human players always get HumanSmallPaint, whatever the difficulty.
		/// </summary>
		public Sprite GetSmallPaint(bool human, AIDifficulty difficulty)
		{
			if(human)
			{
				return HumanSmallPaint;
			}
			switch(difficulty)
			{
				case AIDifficulty.Beginner:
					return EasySmallPaint;
				case AIDifficulty.Intermediate:
					return MediumSmallPaint;
				case AIDifficulty.Advanced:
					return HardSmallPaint;
				case AIDifficulty.Expert:
					return ExpertSmallPaint;
				default:
					return EasySmallPaint;
			}
		}

		public string GetStatusKey(bool online, bool busy)
		{
			// Online takes precedence over busy, as in GetTypeKey.
			return online ? FRIEND_ONLINE : busy ? FRIEND_BUSY : FRIEND_OFFLINE;
		}

		public Sprite GetStatusPaint(bool online, bool busy)
		{
			return online ? OnlinePaint : busy ? BusyPaint : OfflinePaint;
		}

		public Sprite GetOptionBiome(Biome biome)
		{
			switch(biome)
			{
				case Biome.Desert:
					return DesertBiome;
				case Biome.Pastoral:
					return PastoralBiome;
				case Biome.Jungle:
					return JungleBiome;
			}

			// Biomes without a case fall back to the desert sprite.
			return DesertBiome;
		}

		public void BackClick()
		{
			_parent.OpenMain();
		}
		#endregion
		#region FieldGuideScrollPage Functions

		/// <summary>
		/// Opening and closing this page require no extra work here.
		/// </summary>
		public override void OnOpenPage()
		{
		}

		public override void OnClosePage()
		{
		}
		#endregion
		#endregion
	}
}
