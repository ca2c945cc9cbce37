using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;



/// <summary>
/// Serializable so each portrait slot can be wired up in the inspector.
/// </summary>
[Serializable]
public class BackgroundMatchmakerPlayer
{
    public ColorAvatar PlayerAvatar;
    public TextMeshProUGUI PlayerName;
    public RectTransform ScaleableTransform;
    public Animator PlayerAnimator;
}

/// <summary>
/// Cycles through Off, Searching and two countdown views, driven from Update. While IsTransitioning
/// is set, new transitions and reactions to the player count wait.
/// </summary>
public class BackgroundMatchmaker : MonoBehaviour
{
    public bool InGym;
    public float CountdownCurrentTime, CountdownSetTime;
    public bool WaitingForAutoClose;
    public Animator BackgroundMatchmakerAnimator;
    public TextMeshProUGUI CountdownTimeText;

    public PlayerAvatarManager AvatarManager;

    public enum BackgroundMatchmakerStates
    {
        Off,
        Searching,
        CountingDownExpanded,
        CountingDownMinimized
    }

    public RectTransform MainCanvasTransform;

    public BackgroundMatchmakerStates BackgroundMatchmakerStatus;
    public bool AllPlayersFound;


    //expanded mode objects
    public GameObject UIMaskGameObject;
    public RectTransform CompassParent, MorphableParchment, ExpandedContentsTransform, CloseButtonTransform, CountdownTransform, SearchingTransform;
    public BackgroundMatchmakerPlayer[] BackgroundMatchmakerPlayers;

    /// <summary>
    /// PlayersInRoom counts the local player, so 1 means alone. CachedPlayersInRoom is the count
    /// the view last reacted to, and Update compares the two.
    /// </summary>
    public int PlayersInRoom, CachedPlayersInRoom;
    public bool IsFocused, RolledOut, IsTransitioning, IsExpanded;
    private bool _hasStartedGame;

    public Vector2 MinimizedParentPosition, ExpandedParentPosition, MinimizedParchmentSize, ExpandedParchmentSize;

    private void Start()
    {
        if (InGym)
        {
            SetInitialSearchingState();
        }
    }

    /// <summary>
    /// Zero scales hide the expanded contents until a transition animates them in. The parchment
    /// starts 0 wide and 80 high.
    /// </summary>
    public void SetInitialSearchingState()
    {
        //enable the UI mask for the expanded screen
        UIMaskGameObject.SetActive(true);

        //set our state
        BackgroundMatchmakerStatus = BackgroundMatchmakerStates.Searching; //at this point, we haven't found any players so we tell the window to do its thing until at least one player joins, then it will expand

        //set value of PlayersInRoom, CachedPlayersInRoom to 1 because there isn't anyone in the room yet
        PlayersInRoom = 1;
        CachedPlayersInRoom = PlayersInRoom;

        //set our contraction states
        ExpandedContentsTransform.localScale = Vector3.zero;
        CloseButtonTransform.localScale = Vector3.zero;
        CountdownTransform.localScale = Vector3.zero;
        SearchingTransform.localScale = Vector3.zero;
        MorphableParchment.sizeDelta = new Vector2(0f, 80f);
    }

    /// <summary>
    /// Mouse hover and touch press both drive IsFocused, each only on devices that support it.
    /// </summary>
    public void OnHoverOver()
    {
        if (Input.mousePresent) HoverOver();
    }

    public void OnHoverOut()
    {
        if (Input.mousePresent) HoverOut();
    }

    public void OnPointerDown()
    {
        if (Input.touchSupported) HoverOver();
    }

    public void OnPointerUp()
    {
        if (Input.touchSupported) HoverOut();
    }

    private void HoverOver()
    {
        if (!IsFocused) IsFocused = true;
    }

    private void HoverOut()
    {
        if (IsFocused) IsFocused = false;
    }
    //Open and close / open / expand functions

    public void ManuallyContractWindow()
    {
        if (!IsTransitioning) StartCoroutine(ContractView(false));
    }

    /// <summary>
    /// Expanding needs at least one other player in the room.
    /// </summary>
    public void ManuallyExpandWindow()
    {
        if (!IsTransitioning)
        {
            if (PlayersInRoom > 1) StartCoroutine(ExpandView());
        }
    }

    /// <summary>
    /// Each coroutine started here copies PlayersInRoom into the cache, so a change is handled
    /// once.
    /// </summary>
    void PlayersInRoomChanged()
    {
        switch (BackgroundMatchmakerStatus)
        {
            case BackgroundMatchmakerStates.Searching: //room was searching but something changed
                if (PlayersInRoom > 1)
                {
                    //room is no longer searching and went to countdown mode
                    StartCoroutine(ExpandView());
                    // The auto close fires 2 s after expansion starts, and ExpandView takes 1.2 s.
                    // The expanded view therefore shows for about 0.8 s unless contracted first.
                    StartCoroutine(ExpansionAutoClose());
                    WaitingForAutoClose = true;
                }
                break;
            case BackgroundMatchmakerStates.CountingDownExpanded: //room was counting down
                if (PlayersInRoom <= 1)
                {
                    //room is no longer counting down and is back to normal
                    StartCoroutine(ContractView(true));
                }
                break;
            case BackgroundMatchmakerStates.CountingDownMinimized:
                if (PlayersInRoom <= 1)
                {
                    StartCoroutine(MinimizedCountdownToSearching());
                }
                break;
                
        }
    }

    private IEnumerator ExpansionAutoClose()
    {
        // A ContractView that has already run clears WaitingForAutoClose, which cancels this
        // close.
        yield return new WaitForSeconds(2);
        if (WaitingForAutoClose)
        {
            //window has sat here for a bit so close it up again
            StartCoroutine(ContractView(false));
        }
    }

    IEnumerator RollOut()
    {
        //expand, then go text mode (by animation key)
        IsTransitioning = true;
        // IsTransitioning stays set for the 0.6 s, so Update does not start RollIn mid-animation.
        BackgroundMatchmakerAnimator.Play("SearchingParchmentIntro");
        yield return new WaitForSeconds(.6f);
        RolledOut = true;
        IsTransitioning = false;
        yield return null;
    }

    IEnumerator RollIn()
    {
        //go compass, then contract (by animation key)
        IsTransitioning = true;
        BackgroundMatchmakerAnimator.Play("SearchingParchmentOutro");
        yield return new WaitForSeconds(.5f);
        RolledOut = false;
        IsTransitioning = false;
        yield return null;
    }

    IEnumerator ExpandView()
    {
        //move object first, then expand it and show all components
        IsTransitioning = true;

        //close the parchment if it's open
        RolledOut = false;

        //cache this for locking
        CachedPlayersInRoom = PlayersInRoom;

        // Half the canvas width less 314. A 1920-wide canvas gives (646, -250).
        ExpandedParentPosition = new Vector2(MainCanvasTransform.rect.width / 2 - 64-250, -250);

        CompassParent.DOAnchorPos(ExpandedParentPosition, .5f);
        BackgroundMatchmakerAnimator.Play("ExpandedViewNoParchment");

        yield return new WaitForSeconds(1.2f);

        BackgroundMatchmakerStatus = BackgroundMatchmakerStates.CountingDownExpanded;
        IsTransitioning = false;
        IsExpanded = true;
        yield return null;
    }

    IEnumerator MinimizedCountdownToSearching()
    {
        //give the search parchment and move the object back to cover the game contents
        IsTransitioning = true;

        //close the parchment if it's open
        RolledOut = false;

        //cache this for locking
        CachedPlayersInRoom = PlayersInRoom;

        BackgroundMatchmakerAnimator.Play("StartingInOutro");

        yield return new WaitForSeconds(.5f);

        BackgroundMatchmakerStatus = BackgroundMatchmakerStates.Searching;
        IsTransitioning = false;
        IsExpanded = false;
        yield return null;
    }

    /// <summary>
    /// The delay is used when the count drops during the expanded countdown.
    /// </summary>
    IEnumerator ContractView(bool delay)
    {
        if (delay == true)
        {
            yield return new WaitForSeconds(1);
        }
        WaitingForAutoClose = false;
        IsTransitioning = true;

        //close the parchment if it's open
        RolledOut = false;

        //cache this for locking
        CachedPlayersInRoom = PlayersInRoom;

        //move the object back, then contract it back to a small compass icon
        CompassParent.DOAnchorPos(MinimizedParentPosition, .5f);
         

        // This is decided by the count after the delay. A player rejoining in the meantime leads
        // to the minimized countdown instead of searching.
        if (PlayersInRoom > 1)
        {
            //other players in room, show a countdown and minimized view
            BackgroundMatchmakerAnimator.Play("CollapsedViewStartingIn");
            yield return new WaitForSeconds(1f);
            BackgroundMatchmakerStatus = BackgroundMatchmakerStates.CountingDownMinimized;
            IsTransitioning = false;
        }
        else
        {
            //no other players, go back to searching
            BackgroundMatchmakerAnimator.Play("CollapsedViewToCompass");
            yield return new WaitForSeconds(1f);

            BackgroundMatchmakerStatus = BackgroundMatchmakerStates.Searching;
            IsTransitioning = false;
        }
        IsExpanded = false;
        yield return null;
    }

    /// <summary>
    /// backgroundPlayerIndex picks the portrait slot and systemPlayerIndex picks the player's data.
    /// Only the first other player waits 1 s.
    /// </summary>
    IEnumerator PopulatePlayerPortrait(int backgroundPlayerIndex, int systemPlayerIndex, bool delay)
    {
        if (delay == true)
        {
            yield return new WaitForSeconds(1);
        }
        if (InGym)
        {
            BackgroundMatchmakerPlayers[backgroundPlayerIndex].PlayerName.SetText("Gym player " +systemPlayerIndex);
            BackgroundMatchmakerPlayers[backgroundPlayerIndex].PlayerAvatar.SetAvatar(AvatarManager.GetAvatarSprite(systemPlayerIndex), AvatarManager.GetPrimaryColor(systemPlayerIndex), AvatarManager.GetSecondaryColor(systemPlayerIndex));
            BackgroundMatchmakerPlayers[backgroundPlayerIndex].PlayerAnimator.Play("RevealPlayer");
        }
        else
        {
            //we're in a real match
            BackgroundMatchmakerPlayers[backgroundPlayerIndex].PlayerName.SetText(PlatformManager.Instance.MatchNames[systemPlayerIndex]);
            BackgroundMatchmakerPlayers[backgroundPlayerIndex].PlayerAvatar.SetAvatar(AvatarManager.GetAvatarSprite(PlatformManager.Instance.MatchAvatars[systemPlayerIndex]), AvatarManager.GetPrimaryColor(PlatformManager.Instance.MatchColors[systemPlayerIndex]), AvatarManager.GetSecondaryColor(PlatformManager.Instance.MatchColors[systemPlayerIndex]));
            BackgroundMatchmakerPlayers[backgroundPlayerIndex].PlayerAnimator.Play("RevealPlayer");
        }
    }

    IEnumerator RemovePlayerPortrait(int backgroundPlayerIndex)
    {
        BackgroundMatchmakerPlayers[backgroundPlayerIndex].PlayerAnimator.Play("HidePlayer");
        yield return null;
    }

    void Update()
    {
        //we don't care about anything below here if we're off
        if (!InGym) //tester
        {
            // Outside the gym the view is forced Off every frame while not in the matchmaker. In
            // the gym only SetInitialSearchingState turns it on.
            if (!PlatformManager.Instance.InMatchmaker) //actual code
            {
                BackgroundMatchmakerStatus = BackgroundMatchmakerStates.Off;
            }
        }
        if (BackgroundMatchmakerStatus == BackgroundMatchmakerStates.Off) return;

        //inputs for our various states

        if (InGym)
        {
            //DEBUG STUFF JUST FOR THE GYM
            if (Input.GetKeyDown(KeyCode.KeypadPlus))
            {
                //debug adding a player
                if (PlayersInRoom < 4)
                {
                    PlayersInRoom++;
                    // A count of 2 fills slot 0 with player 1. The cap of 4 reaches slot 2, so
                    // three portrait slots are needed.
                    StartCoroutine(PopulatePlayerPortrait(PlayersInRoom - 2, PlayersInRoom - 1, PlayersInRoom == 2)); //populate player index two first, it might be season 2, 3 or 4)
                }
            }
            if (Input.GetKeyDown(KeyCode.KeypadMinus))
            {
                //debug removing a player
                if (PlayersInRoom > 1)
                {
                    PlayersInRoom--;
                    // Hides the slot that was filled when the count was one higher, so dropping
                    // from 3 to 2 hides slot 1.
                    StartCoroutine(RemovePlayerPortrait(PlayersInRoom - 1)); //pass -1 into array because first player index is 0, but our first guy to check is index 1
                }
            }
        }
        else
        {
            //not the gym, let's populate players
            if (PlatformManager.Instance.IsInGame)
            {
                if (BackgroundMatchmakerStatus == BackgroundMatchmakerStates.CountingDownExpanded || BackgroundMatchmakerStatus == BackgroundMatchmakerStates.CountingDownMinimized)
                {
                    // Whole seconds left, rounded up and never below 0, so 2.1 s remaining shows
                    // 3.
                    CountdownTimeText.text = Mathf.Max(Mathf.CeilToInt((PlatformManager.Instance.TimeToStart - Time.time)), 0).ToString();
                }

                // _hasStartedGame makes the reload happen only once.
                if (PlatformManager.Instance.HasMatchStarted && !_hasStartedGame)
                {
                    //we have started already, we can move towards the gate
                    BackgroundMatchmakerStatus = BackgroundMatchmakerStates.Off;
                    _hasStartedGame = true;
                    PlatformManager.Instance.SelectedSequenceType = EvoSequence.SequenceType.None;
                    PlatformManager.Instance.ReloadPlaySpace();
                }
                else if (!PlatformManager.Instance.HasMatchStarted)
                {
                    //otherwise, let's populate players whenever player count changes
                    if (PlayersInRoom != PlatformManager.Instance.PlayersInRoom)
                    {
                        if (PlayersInRoom < PlatformManager.Instance.PlayersInRoom)
                        {
                            //we're missing players in here and rechecking player names
                            while (PlayersInRoom != PlatformManager.Instance.PlayersInRoom)
                            {
                                // This loops so several joins in one frame each get a portrait.
                                // Only the step to 2 players is delayed.
                                PlayersInRoom++;
                                StartCoroutine(PopulatePlayerPortrait(PlayersInRoom - 2, PlayersInRoom - 1, PlayersInRoom == 2)); //populate player index two first, it might be season 2, 3 or 4)
                            }
                        }
                        else
                        {
                            //we have more players, so disconnect the extras
                            while (PlayersInRoom != PlatformManager.Instance.PlayersInRoom)
                            {
                                PlayersInRoom--;
                                StartCoroutine(RemovePlayerPortrait(PlayersInRoom - 1)); //pass -1 into array because first player index is 0, but our first guy to check is index 1
                            }
                        }
                    }
                }
            }
        }

        // The parchment follows focus only while searching and not mid-animation.
        if (BackgroundMatchmakerStatus == BackgroundMatchmakerStates.Searching)
        {
            if(IsTransitioning == true)
            {
                return;
            }
            if (RolledOut == true)
            {
                if (!IsFocused)
                {
                    StartCoroutine(RollIn());
                }
            }
            else
            {
                if (IsFocused)
                {
                    StartCoroutine(RollOut());
                }
            }

            
        }
        //handle changes in number of players
        if (CachedPlayersInRoom != PlayersInRoom)
        {
            // A count change that arrives mid-transition is left for a later frame, when it still
            // differs from the cache.
            if (IsTransitioning == true)
            {
                return;
            }
            else
            {
                PlayersInRoomChanged();
            }
            
        }
    }
}
