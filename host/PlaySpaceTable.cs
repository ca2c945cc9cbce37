// The play space as a player sees and touches it: what `screen` shows of the table (read from the game's own view
// objects), short names for the table's objects, and the mouse over the table (the stand-in's mouse position and
// button, Input.Touches' gesture events, OnMouse* messages to the collider under the pointer), so that the game's
// own input code (EvoInputController, DragController) does the selecting and dropping.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Core.API;
using Evo;
using Evo.PlaySpace;
using EvoHistory;
using UnityEngine;

namespace Evolution.Host
{
    public static class PlaySpaceTable
    {
        /// <summary>
        /// This is the collider the pointer is over after the last PointerOver.
        /// </summary>
        private static GameObject s_mouseOver;
        /// <summary>
        /// This is the collider pressed on. It is null from Up until the next Down.
        /// </summary>
        private static GameObject s_mouseDown;

        /// <summary>
        /// A destroyed controller compares equal to null under Unity's overloaded operators without
        /// being a real null reference, so both tests map it to a real null and every caller can
        /// use a plain null check.
        /// </summary>
        private static PlaySpaceController PlaySpace =>
            EvoManager.Instance.PlaySpaceController != null && EvoManager.Instance.PlaySpaceController ? EvoManager.Instance.PlaySpaceController : null;

        public static bool IsShown => PlaySpace != null && PlaySpace.CardContainers != null && EvoManager.Instance.IsGameInitialized;

        #region Screen

        // Players are p1, p2 ... in the game's order; p1's hand is the local player's. Species count from the left.
        public static void Describe(StringBuilder text)
        {
            if (!IsShown) return;
            PlaySpaceController playSpace = PlaySpace;
            EvoApi api = EvoManager.Instance.EvoAPI;
            text.Append("table:\n");
            if (playSpace.UIController.StatusBarText.gameObject.activeInHierarchy)
                text.Append("  status: ").Append(playSpace.UIController.StatusBarText.text).Append('\n');
            // Your move while the views offer you one: your hand takes cards, one of your species glows to be fed, a HUD button is up,
            // or, in the feeding, your turn once the animations are done (the glows come back when the pointer leaves a badge)
            int local = EvoManager.Instance.LocalPlayerIndex;
            // Any one of these view states counts as the local player's move, even while another
            // player is the active player.
            bool yourMove = !playSpace.GetLocalPlayerCardContainer().IsDisabled || Glows(playSpace.BadgeContainers[local])
                || playSpace.WorldSpaceUI.EndTurnButton.gameObject.activeInHierarchy || playSpace.WorldSpaceUI.CancelButton.gameObject.activeInHierarchy
                || api.ActivePhase == Phase.FEEDING && api.CanTakeTurn(api.GetLocalPlayer()) && playSpace.AnimationQueue.IsEmpty() && playSpace.LocalPlayerAnimationQueue.IsEmpty();
            // When no player has that number, no turn line is written.
            IPlayer current = api.Players.FirstOrDefault(p => p.PlayerNum == (yourMove ? local : api.ActivePlayer));
            if (current != null) text.Append("  turn: p").Append(current.PlayerNum + 1).Append(' ').Append(current.PlayerName).Append(yourMove ? " - your move" : string.Empty).Append('\n');
            text.Append("  watering hole: food ").Append(playSpace.WateringHole.FoodText.text);
            if (playSpace.WateringHole.FoodThisRound.gameObject.activeInHierarchy && playSpace.WateringHole.FoodThisRound.text.Length > 0)
                text.Append(", this round ").Append(playSpace.WateringHole.FoodThisRound.text);
            text.Append('\n');

            CardContainer hand = playSpace.GetLocalPlayerCardContainer();
            var inHand = new List<string>();
            var onSpot = new List<string>();
            for (int i = 0; i < hand.Count; i++)
            {
                CardUI card = hand.GetItem(i);
                (card.isSelectedForDiscard ? onSpot : inHand).Add("card" + (i + 1) + " " + Face(card));
            }
            text.Append("  hand: ").Append(inHand.Count > 0 ? string.Join(", ", inHand) : "-").Append('\n');
            if (onSpot.Count > 0) text.Append("  food-card spot: ").Append(string.Join(", ", onSpot)).Append('\n');
            // The others' food cards lie face down on the watering hole until they are revealed at the feeding
            bool revealed = api.ActivePhase != Phase.FOOD_CARD && api.ActivePhase != Phase.TRAIT_PLAY;
            foreach (KeyValuePair<int, CardUI> food in playSpace.FoodCards.Where(f => f.Value != null && f.Value.gameObject.activeInHierarchy))
                text.Append("  food card of p").Append(food.Key + 1).Append(": ")
                    .Append(revealed || food.Key == EvoManager.Instance.LocalPlayerIndex ? Face(food.Value) : "[face down]").Append('\n');

            // Players, CardContainers and BadgeContainers are all indexed by the same player
            // index.
            for (int p = 0; p < playSpace.BadgeContainers.Length; p++)
            {
                IPlayer player = api.Players[p];
                // Nameplates are ordered by UI seat, not by player index, so the index is mapped
                // first.
                PlaySpaceNameplate nameplate = playSpace.WorldSpaceUI.PlayerNameplates[EvoManager.Instance.PlayerToUIIndex(p)];
                text.Append("  p").Append(p + 1).Append(' ').Append(player.PlayerName)
                    .Append(p == EvoManager.Instance.LocalPlayerIndex ? " (you)" : string.Empty)
                    .Append(": score ").Append(nameplate.ScoreValue.text.Length > 0 ? nameplate.ScoreValue.text : "(hidden)")
                    .Append(", cards ").Append(playSpace.CardContainers[p].Count)
                    .Append(nameplate.Timer.activeInHierarchy ? ", timer " + nameplate.TimerText.text : string.Empty).Append('\n');
                BadgeContainer badges = playSpace.BadgeContainers[p];
                for (int s = 0; s < badges.Count; s++)
                {
                    PSSpecies species = badges.GetItem(s);
                    // Hidden slots read "(hidden)" and empty trait names are dropped, so a trait's
                    // place in this list need not equal its trait<T> slot number.
                    var traits = species.Traits.Select((t, slot) => species.IsTraitHidden(slot) ? "(hidden)" : t.TraitType)
                        .Where(t => t.Length > 0).ToList();
                    text.Append("    p").Append(p + 1).Append(".s").Append(s + 1)
                        .Append(": population ").Append(species.GetTotalPopulation())
                        .Append(", body size ").Append(species.GetTotalBodySize())
                        .Append(", food ").Append(species.GetTotalFoodOnPopulation())
                        .Append(", traits ").Append(traits.Count > 0 ? string.Join(" ", traits) : "-")
                        .Append(species.SpeciesGlow.GlowFX.activeInHierarchy ? ", glows" : string.Empty).Append('\n');
                }
            }

            var buttons = new List<string>();
            if (playSpace.WorldSpaceUI.EndTurnButton.gameObject.activeInHierarchy) buttons.Add("endturn");
            if (playSpace.WorldSpaceUI.UndoButton.gameObject.activeInHierarchy) buttons.Add("undo");
            if (playSpace.WorldSpaceUI.CancelButton.gameObject.activeInHierarchy) buttons.Add("cancel");
            text.Append("  buttons: ").Append(buttons.Count > 0 ? string.Join(", ", buttons) : "-").Append('\n');
            if (playSpace.UIController.ToolTip.gameObject.activeInHierarchy && playSpace.UIController.ToolTip.Text.text.Length > 0)
                text.Append("  tooltip: ").Append(playSpace.UIController.ToolTip.Text.text).Append('\n');
            // A played trait's card, shown large while the pointer rests on its slot
            CardView toolTipCard = playSpace.WorldSpaceUI.ToolTipCard.CardView;
            if (toolTipCard.gameObject.activeInHierarchy && toolTipCard.cardMesh.materials.Length > 1)
                text.Append("  tooltip card: [").Append(toolTipCard.cardMesh.materials[1].name).Append("]\n");
            // The end-game tally's rank badges, once its count is done
            var ranks = playSpace.UIController.EndGamePipTally.EndGameNameTemplates
                .Where(n => n.RankingSprite != null && n.RankingSprite.enabled && n.RankingSprite.sprite != null && n.RankingSprite.gameObject.activeInHierarchy)
                .OrderBy(n => n.RankingSprite.sprite.name).Select(n => n.RankingSprite.sprite.name + " " + n.PlayerNameText.text + " " + n.TotalPointsUIText.text).ToList();
            if (ranks.Count > 0) text.Append("  ranking: ").Append(string.Join(", ", ranks)).Append('\n');
            DescribeHistory(playSpace, text);
        }

        private static bool Glows(BadgeContainer badges) =>
            Enumerable.Range(0, badges.Count).Any(s => badges.GetItem(s).SpeciesGlow.GlowFX.activeInHierarchy);

        // In the play space the object lines leave out what the table's lines describe (the players' badges and hands,
        // the food cards, the watering hole, the nameplates, the status bar and the tool tip) and what the game hides by
        // its own means (a disabled canvas); world objects' places and empty texts are left out there too.
        public static bool Hides(Transform t)
        {
            if (!IsShown) return false;
            PlaySpaceController playSpace = PlaySpace;
            // Any object with a disabled Canvas counts as hidden, whatever it is.
            if (t.GetComponent<Canvas>() is Canvas canvas && !canvas.enabled) return true;
            return t == playSpace.PlayersMat || t == playSpace.WateringHole.transform
                || t == playSpace.UIController.StatusBarText.transform || t == playSpace.UIController.ToolTip.transform
                || playSpace.FoodCards.Values.Any(card => card && card.transform == t)
                || playSpace.WorldSpaceUI.PlayerNameplates.Any(nameplate => nameplate && nameplate.transform == t);
        }

        // The log tab of the chat: the history lines GameHistoryLog has added, the latest last.
        private static void DescribeHistory(PlaySpaceController playSpace, StringBuilder text)
        {
            var lines = playSpace.UIController.PlaySpaceChat.HistoryView.DataSource;
            // Only the last six lines are written. For example, with 10 lines, i runs from 4 to 9.
            for (int i = Math.Max(0, lines.Count - 6); i < lines.Count; i++)
            {
                text.Append("  history: ");
                switch (lines[i])
                {
                    case EvoHistory.EvoHistoryTraitPlayLine traitPlay:
                        text.Append("round ").Append(traitPlay.TraitPlayInfo.Round).Append(" trait play: ").Append(string.Join("; ",
                            Enumerable.Range(0, traitPlay.PlayerNames.Count).Select(p => traitPlay.PlayerNames[p] + " " + string.Join(" ", traitPlay.GetPlayerTraits(p)))));
                        break;
                    case EvoHistory.EvoHistoryFoodCardLine foodCard:
                        FoodCardRoundInfo info = foodCard.FoodCardRoundInfo;
                        text.Append("round ").Append(info.Round).Append(" food cards: ")
                            .Append(string.Join(", ", info.FoodCardTypes.Zip(info.FoodCardValues, (type, value) => type + " " + value)))
                            .Append(", watering hole ").Append(info.FoodChangeInWH >= 0 ? "+" : "").Append(info.FoodChangeInWH).Append(" = ").Append(info.TotalFoodInWH);
                        break;
                    case EvoHistory.EvoHistoryFeedingLine feeding:
                        FeedingRoundInfo round = feeding.FeedingRoundInfo;
                        text.Append("round ").Append(round.Round).Append(" feeding: ").Append(string.Join("; ", Enumerable.Range(0, feeding.PlayerNames.Count).Select(p =>
                            feeding.PlayerNames[p] + " food " + round.FoodCollected.ElementAtOrDefault(p) + ", starved " + round.PopulationStarved.ElementAtOrDefault(p)
                            + ", lost to carnivores " + round.PopulationLostToCarnivores.ElementAtOrDefault(p) + ", extinct " + (round.ExtinctSpecies.ElementAtOrDefault(p)?.Snapshots.Count ?? 0))));
                        break;
                }
                text.Append('\n');
            }
        }

        // A card as its view shows it: the face's trait and the food value.
        private static string Face(CardUI card)
        {
            // "?" stands in for a face without a second material or a hidden food value.
            string trait = card.CardView.cardMesh.materials.Length > 1 ? card.CardView.cardMesh.materials[1].name : "?";
            return "[" + trait + " " + (card.CardView.FoodValue.gameObject.activeSelf ? card.CardView.FoodValue.text : "?") + "]";
        }

        #endregion

        #region Names

        // card<N>, foodspot, wateringhole, deck, foodcard (yours on the watering hole), endturn, undo, cancel, p<P>.left / p<P>.right (new species),
        // p<P>.s<S> (a species), p<P>.s<S>.trait<T> / .pop / .size.
        public static GameObject Resolve(string name)
        {
            if (!IsShown) return null;
            PlaySpaceController playSpace = PlaySpace;
            // Names are matched without regard to case.
            string n = name.ToLowerInvariant();
            switch (n)
            {
                case "foodspot": return playSpace.UIController.DiscardDroppable.gameObject;
                case "wateringhole": return playSpace.WateringHole.gameObject;
                case "deck": return playSpace.CardDeck.gameObject;
                case "foodcard": return playSpace.FoodCards.TryGetValue(EvoManager.Instance.LocalPlayerIndex, out CardUI food) && food ? food.gameObject : null;
                case "endturn": return playSpace.WorldSpaceUI.EndTurnButton.gameObject;
                case "undo": return playSpace.WorldSpaceUI.UndoButton.gameObject;
                case "cancel": return playSpace.WorldSpaceUI.CancelButton.gameObject;
            }
            // Exact names are checked first. A bare "card" fails to parse here and then fails the
            // p<P> test, so it gives null.
            if (n.StartsWith("card") && int.TryParse(n.Substring(4), out int c))
            {
                CardContainer hand = playSpace.GetLocalPlayerCardContainer();
                return c >= 1 && c <= hand.Count ? hand.GetItem(c - 1).gameObject : null;
            }
            string[] parts = n.Split('.');
            // Split always yields at least one part, so parts[0] is safe. "p" alone leaves an
            // empty number, which fails to parse.
            if (!parts[0].StartsWith("p") || !int.TryParse(parts[0].Substring(1), out int p) || p < 1 || p > playSpace.BadgeContainers.Length || parts.Length < 2)
                return null;
            BadgeContainer badges = playSpace.BadgeContainers[p - 1];
            // Button 0 of NewSpeciesButtons is the left one and button 1 the right one.
            if (parts[1] == "left" || parts[1] == "right") return badges.NewSpeciesButtons[parts[1] == "left" ? 0 : 1].gameObject;
            if (!parts[1].StartsWith("s") || !int.TryParse(parts[1].Substring(1), out int s) || s < 1 || s > badges.Count) return null;
            PSSpecies species = badges.GetItem(s - 1);
            if (parts.Length == 2) return species.gameObject;
            if (parts[2] == "pop") return species.PopulationChild.gameObject;
            if (parts[2] == "size") return species.BodySizeChild.gameObject;
            // Trait slots are numbered from 1 up to MAX_TRAITS. Parts after the third are not
            // checked.
            if (parts[2].StartsWith("trait") && int.TryParse(parts[2].Substring(5), out int t) && t >= 1 && t <= APIConstants.MAX_TRAITS)
                return species.Traits[t - 1].gameObject;
            return null;
        }

        /// <summary>
        /// Only objects with a Collider outside the UI canvases can be reached by the raycasts in
        /// PointerOver.
        /// </summary>
        public static bool IsWorldObject(GameObject go) =>
            PlaySpace != null && !(go.transform is RectTransform) && go.GetComponent<Collider>() != null;

        #endregion

        #region Mouse

        // A click: the button goes down and up over the object.
        public static void Click(GameObject target, Action<int> frames)
        {
            // Click takes three frames: move, down, up. The move has to come first so that the
            // target is under the pointer when the button goes down.
            Vector2 at = ScreenPoint(target);
            MoveTo(at, frames);
            Down(at, frames);
            Up(at, frames);
        }

        // A drag: down over one object, moved in steps to the other, up over it.
        public static void Drag(GameObject from, GameObject to, Action<int> frames)
        {
            Vector2 start = ScreenPoint(from), end = ScreenPoint(to);
            MoveTo(start, frames);
            Down(start, frames);
            // The gesture drag starts one frame after the button goes down, and each of the five
            // steps gets its own frame so per-frame input code sees the motion.
            IT_Gesture.DraggingStart(new DragInfo(start));
            frames(1);
            for (int i = 1; i <= 5; i++)
            {
                // With i from 1 to 5 the steps reach 20%, 40% and so on up to 100%. The last step
                // lies exactly on the end point, so Up releases over the target.
                Vector2 at = Vector2.Lerp(start, end, i / 5f);
                Input.mousePosition = at;
                IT_Gesture.Dragging(new DragInfo(at));
                PointerOver(at);
                frames(1);
            }
            Up(end, frames);
        }

        // The pointer rests over the object (hover: highlights and tool tips).
        public static void Hover(GameObject target, Action<int> frames)
        {
            MoveTo(ScreenPoint(target), frames);
        }

        private static void MoveTo(Vector2 at, Action<int> frames)
        {
            Input.mousePosition = at;
            PointerOver(at);
            frames(1);
        }

        private static void Down(Vector2 at, Action<int> frames)
        {
            Input.MouseButtonsDown.Add(0);
            IT_Gesture.Mouse1Down(at);
            // The pressed object is whatever the last PointerOver left under the pointer, so a
            // MoveTo or drag step must come before Down.
            s_mouseDown = s_mouseOver;
            if (s_mouseDown != null) s_mouseDown.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
            frames(1);
        }

        private static void Up(Vector2 at, Action<int> frames)
        {
            IT_Gesture.Mouse1Up(at);
            if (s_mouseDown != null)
            {
                s_mouseDown.SendMessage("OnMouseUp", null, SendMessageOptions.DontRequireReceiver);
                // As with Unity's own messages, OnMouseUpAsButton goes only to a collider that is
                // released over the same collider it was pressed on.
                if (s_mouseDown == s_mouseOver) s_mouseDown.SendMessage("OnMouseUpAsButton", null, SendMessageOptions.DontRequireReceiver);
            }
            s_mouseDown = null;
            frames(1);
        }

        // OnMouseEnter/OnMouseExit follow the collider that a ray from the camera through the pointer hits first.
        private static void PointerOver(Vector2 at)
        {
            GameObject over = Physics.Raycast(Camera.main.ScreenPointToRay(at), out RaycastHit hit) ? hit.collider.gameObject : null;
            // Enter and exit are sent only when the collider under the pointer changes, so resting
            // over one object sends OnMouseEnter once.
            if (over == s_mouseOver) return;
            if (s_mouseOver != null) s_mouseOver.SendMessage("OnMouseExit", null, SendMessageOptions.DontRequireReceiver);
            s_mouseOver = over;
            if (over != null) over.SendMessage("OnMouseEnter", null, SendMessageOptions.DontRequireReceiver);
        }

        // Where the object appears on the screen: the top of its collider as the camera projects it, at its centre or,
        // where another object (the next card of a fan) lies over the centre, at the nearest part of it left in sight.
        private static Vector2 ScreenPoint(GameObject target)
        {
            Collider collider = target.GetComponent<Collider>();
            // Without a collider the transform's position is projected. The pointer raycast may
            // then hit nothing there.
            if (collider == null) return Project(target.transform.position);
            Bounds bounds = collider.bounds;
            for (int step = 0; step <= 8; step++)
            {
                // Integer division pairs the steps, so the offsets run 0, +1/4.5, -1/4.5, +2/4.5,
                // -2/4.5 and so on, ending at ±4/4.5 ≈ ±0.89 of the half-width. They alternate
                // right and left, widen outward and never reach the collider's edge.
                float across = (step % 2 == 0 ? -1 : 1) * ((step + 1) / 2) / 4.5f;
                // The offset runs along the world x axis across the top face of the bounds, not
                // along the object's own axes.
                Vector2 at = Project(bounds.center + Vector3.up * bounds.extents.y + Vector3.right * bounds.extents.x * across);
                // The point counts as in sight when the ray hits nothing, or hits the target or
                // one of its children.
                if (!Physics.Raycast(Camera.main.ScreenPointToRay(at), out RaycastHit hit) || Under(hit.collider.transform, target.transform)) return at;
            }
            // Every one of the nine points is covered, so the top centre is used anyway.
            return Project(bounds.center + Vector3.up * bounds.extents.y);
        }

        private static bool Under(Transform t, Transform target) => t != null && (t == target || Under(t.parent, target));

        private static Vector2 Project(Vector3 point)
        {
            // The depth in z is dropped when the point is converted to a Vector2.
            return Camera.main.WorldToScreenPoint(point);
        }

        #endregion
    }
}
