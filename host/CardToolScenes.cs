// The card-dealing tool scenes: CardDealerPro dealing into four CardHands, CardFanningTest fanning a hand.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Evolution.Host
{
    public static partial class ToolScenes
    {
        /// <summary>
        /// The index into this array is also the number of quarter turns about Y in HandLayout, so
        /// entry 0 gets 0 degrees, 1 gets 90, 2 gets 180 and 3 gets 270, and the hand objects are
        /// named from it.
        /// </summary>
        private static readonly string[] Sides = { "Bottom", "Left", "Top", "Right" };

        // Card layout data as the project's CardPositions assets hold it: a hand's place, its fan, and 1-4 card spots.
        private static CardPositions HandLayout(int side)
        {
            var layout = ScriptableObject.CreateInstance<CardPositions>();
            layout.name = "CardPositions_" + Sides[side];
            // Rotating (0,0,-6) by side*90 about Y puts the hands 6 units from the origin: side 0
            // at (0,0,-6), 1 at (-6,0,0), 2 at (0,0,6) and 3 at (6,0,0).
            layout.CardContainerWorldPosition = Quaternion.Euler(0, side * 90, 0) * new Vector3(0, 0, -6);
            layout.CardContainerWorldRotation = new Vector3(0, side * 90, 0);
            // The X curve runs linearly from -1 at time 0 to 1 at time 1, and the Z curve rises
            // from 0 to 1 at the middle and falls back to 0, an arch across the hand.
            layout.LocalXOffsetCurve = AnimationCurve.Linear(0, -1, 1, 1);
            layout.LocalZOffsetCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            layout.LocalXMaxDistance = 3;
            layout.LocalZMaxDistance = 0.5f;
            layout.MaxCardTiltAngle = 10;
            layout.CardStackingDistance = 0.01f;
            layout.Card1To4Locations = FourCardSpots();
            return layout;
        }

        /// <summary>
        /// Entry k holds k+1 cards spaced 1.2 apart by Row, each turned by -x*3 degrees of yaw; for
        /// three cards x is -1.2, 0, 1.2 and yaw is 3.6, 0, -3.6. Each call builds new arrays, so
        /// the hands and the fan do not share them.
        /// </summary>
        private static CardLocations[] FourCardSpots() => Enumerable.Range(1, 4).Select(count => new CardLocations
        {
            CardPositions = Row(count, 1.2f),
            CardRotations = Row(count, 1.2f).Select(p => new Vector3(0, -p.x * 3, 0)).ToArray()
        }).ToArray();

        internal static void BuildCardDealing()
        {
            Camera();
            Transform prefabs = Prefabs();
            GameObject card = Mesh("Card", prefabs, Vector3.zero);
            // The card lives under the inactive Prefabs root and carries CardLocationInHand, the
            // element type of each hand's CardsInHand list.
            card.AddComponent<CardLocationInHand>();

            var dealerObject = new GameObject("CardDealer");
            // Kept inactive so the dealer's Awake and OnEnable run only at the activation below,
            // after every field has been assigned.
            dealerObject.SetActive(false);
            CardDealerPro dealer = dealerObject.AddComponent<CardDealerPro>();
            dealer.CardPrefab = card;
            dealer.GlobalDealPoint = Empty("GlobalDealPoint", null, new Vector3(0, 3, 0)).transform;
            dealer.TimeToMidDeal = 0.3f;
            dealer.TimeToDestination = 0.3f;
            dealer.CardDealTime = 0.1f;
            dealer.CardsToDeal = 20;
            dealer.CardAdjustDelayTime = 0.1f;
            dealer.CardAdjustTime = 0.2f;
            dealer.CardHands = new CardHand[4];
            // Hand i uses Sides[i] for its name and HandLayout(i), so names and positions stay
            // paired.
            for (int i = 0; i < 4; i++)
            {
                CardHand hand = new GameObject("Hand_" + Sides[i]).AddComponent<CardHand>();
                hand.CardHandLocationData = HandLayout(i);
                hand.DealTransform = Empty("DealTransform", hand.transform, Vector3.zero).transform;
                hand.CardsInHand = new List<CardLocationInHand>();
                dealer.CardHands[i] = hand;
            }
            dealerObject.SetActive(true);
        }

        internal static void BuildCardFanning()
        {
            Camera();
            var fanObject = new GameObject("CardFan");
            fanObject.SetActive(false);
            CardFanningTest fan = fanObject.AddComponent<CardFanningTest>();
            fan.NumberOfCards = 6;
            // The loop bound reads NumberOfCards, so it must be set before the loop; the six cards
            // are children of the fan object.
            for (int i = 0; i < fan.NumberOfCards; i++) fan.CardsInHand.Add(Mesh("Card" + i, fanObject.transform, Vector3.zero));
            fan.MaxX = 3;
            fan.MaxZ = 0.5f;
            fan.MaxAngle = 10;
            fan.FaceUp = true;
            fan.ZCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1), new Keyframe(1, 0));
            fan.CardOffsetCurve = AnimationCurve.Linear(0, -1, 1, 1);
            fan.Card1To4Locations = FourCardSpots();
            fan.TweenTime = 0.25f;
            fanObject.SetActive(true);
            // The button is wired to SortCards on this fan instance and is built after the fan is
            // active.
            Button("SortCards", Canvas("Canvas"), "Sort Cards", fan.SortCards);
        }
    }
}
