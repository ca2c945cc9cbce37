// The PlaySpace scene as its scene file would hold it: GameController with its PlaySpaceController, the table (players'
// badge and card containers, watering hole, food-card spot, deck, arrow), the world-space HUD (end turn, undo, cancel,
// nameplates, dino meeple, phase indicator), the play-space canvas (status bar, tool tip, history, end-game tally,
// settings) and the input objects. Blank art; the badge and card prefabs are inactive templates that the pools copy.
// The table lies in the XZ plane; the camera looks straight down on it from above.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Animations;
using Evo;
using Evo.PlaySpace;
using EvoChat;
using EvoHistory;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zalrevia.PlaySpace;

namespace Evolution.Host
{
    /// <summary>
    /// Builds the PlaySpace scene in code from named GameObjects and components. The GameController
    /// and PlaySpace roots, and the Prefabs holder, are created inactive, so no component on them
    /// is awakened until every reference is wired and every empty serialized field is filled. The
    /// builders also depend on one another's results; Build gives the order that works.
    /// </summary>
    public static class PlaySpaceScene
    {
        /// <summary>
        /// Layer names that Collider passes to LayerMask.NameToLayer, so they must exist among the
        /// project's layers. Cards, badges, the deck, the gems and the trait-slot hovers go on
        /// Selectable. Trait slots, population, body size, the new-species buttons and the
        /// food-card spot go on Droppable. The watering hole is the only object on FoodDroppable.
        /// </summary>
        public const string SelectableLayer = "Selectable", DroppableLayer = "Droppable", FoodDroppableLayer = "FoodDroppable";

        /// <summary>
        /// Seat order is used in two ways. The players mat parses each name into
        /// PlayerPosInPlaySpace, while the nameplates cast the index. Both agree only if the enum
        /// lists Bottom, Left, Top, Right at values 0 to 3. Index 0 (Bottom) is the local player.
        /// The two position arrays below are indexed by the same seat.
        /// </summary>
        public static readonly string[] Seats = { "Bottom", "Left", "Top", "Right" };

        // The card faces by the index CardView.SetCardType gives each trait.
        private static readonly string[] CardFaces =
        {
            "Ambush", "Burrowing", "Blank", "Carnivore", "Climbing", "CoOperation", "DefensiveHerding", "FatTissue", "Fertile",
            "Foraging", "HardShell", "Horns", "Intelligence", "LongNeck", "PackHunting", "Scavenger", "Symbiosis", "WarningCall",
        };

        /// <summary>
        /// World positions of each seat's hand, in Seats order; y = 1 lifts them above the table.
        /// With the camera looking straight down, +z is toward the top of the screen and +x is to
        /// the right. So Bottom (z = -12) sits below the centre, Top (z = 14) above it, and Left
        /// and Right at x = -22 and 22.
        /// </summary>
        private static readonly Vector3[] CardContainerPositions =
        {
            new Vector3(0f, 1f, -12f), new Vector3(-22f, 1f, 9f), new Vector3(0f, 1f, 14f), new Vector3(22f, 1f, 9f),
        };

        /// <summary>
        /// Nameplates by seat. Bottom's is at x = -14, left of the local hand. Left's and Right's
        /// are at z = -5, below their hands at z = 9. Top's is at x = -14, beside its hand at z =
        /// 14.
        /// </summary>
        private static readonly Vector3[] NameplatePositions =
        {
            new Vector3(-14f, 0f, -12f), new Vector3(-22f, 0f, -5f), new Vector3(-14f, 0f, 14f), new Vector3(22f, 0f, -5f),
        };

        // The prefabs' holder: never active, so the templates in it stay out of play while their copies come alive.
        private static GameObject s_prefabs;

        /// <summary>
        /// MainCamera must come first, because BuildMobileUI reads Camera.main. BuildCanvas relies
        /// on earlier results: FoodCardSpot from BuildTable, the badge containers from
        /// BuildPlayersMat, the nameplates from BuildWorldSpaceUI. BuildInput in turn reads the
        /// MobileUI that BuildCanvas made. Calling the builders in another order leaves those
        /// lookups null.
        /// </summary>
        public static void Build()
        {
            // The camera is created active and tagged, so Camera.main can find it during the
            // build.
            Camera camera = MainCamera();
            // The directional light stays outside the PlaySpace root; LightAnimator gets a
            // reference to it in BuildAnimation.
            var light = new GameObject("Directional Light").AddComponent<Light>();

            // Kept inactive until the end of Build, so GameController is not awakened before its
            // PlaySpaceController is set.
            GameObject gameRoot = Inactive("GameController");
            GameController gameController = gameRoot.AddComponent<GameController>();

            // The PlaySpace root stays inactive during the build for the same reason.
            GameObject root = Inactive("PlaySpace");
            // s_prefabs must be set before any builder runs, since Collider, Template,
            // BadgePrefab, CardPrefab and NameTemplatePrefab parent their templates under it. It
            // is never activated.
            s_prefabs = Inactive("Prefabs");
            // The controller and the animator share this root GameObject.
            PlaySpaceController playSpace = root.AddComponent<PlaySpaceController>();
            PlaySpaceAnimator animator = root.AddComponent<PlaySpaceAnimator>();
            // The scene's only link from GameController to the play space.
            gameController.PlaySpaceController = playSpace;

            // BuildAnimation creates the queues, lights and food-card layouts that the later
            // builders do not touch.
            BuildAnimation(root, playSpace, animator, light);
            BuildPlayersMat(root, playSpace);
            BuildTable(root, playSpace);
            BuildWorldSpaceUI(root, playSpace);
            // Runs after BuildWorldSpaceUI, because it is handed the WorldSpaceUI that builder
            // stores on the controller.
            SequenceUI.BuildWorldSpaceParts(playSpace.WorldSpaceUI);
            // Builds the play-space canvas, which reads objects the earlier builders made.
            BuildCanvas(root, playSpace);
            // Effects, timers and avatars hang off the controller as well.
            BuildEffects(root, playSpace);
            // Last, because it reads playSpace.UIController.MobileUI.
            BuildInput(root, playSpace, camera);

            // FillTree only assigns fields that are still null or empty, so every reference the
            // builders set is kept. The prefabs holder is not under root, so it needs a pass of
            // its own.
            Placeholders.FillTree(root);
            // A second pass over templates that BadgePrefab and CardPrefab already filled only
            // reaches what was added since. Fields that are already set are skipped.
            Placeholders.FillTree(s_prefabs);
            // A final score row's rank is an empty slot until the tally gives it its badge
            s_prefabs.transform.Find("EndGameNameTemplate/Rank").GetComponent<Image>().sprite = null;
            // Activating the GameController first, then the PlaySpace, starts their components
            // only after the whole tree is wired and filled.
            gameRoot.SetActive(true);
            root.SetActive(true);
        }

        #region Animation

        /// <summary>
        /// Both queues are shared between the controller and the animator, and both use one
        /// animation database. The light animator gets the scene light plus one spot light for the
        /// table and one per seat.
        /// </summary>
        private static void BuildAnimation(GameObject root, PlaySpaceController playSpace, PlaySpaceAnimator animator, Light light)
        {
            // Loaded from a Resources path; the one database serves both animation queues below.
            var database = Resources.Load<AnimationDatabase>("Animations/AnimationDatabase");
            // The chained assignment gives the controller and the animator the very same
            // AnimationQueue instance, not two copies.
            playSpace.AnimationQueue = animator.AnimationQueue = Child<AnimationQueue>(root, "AnimationQueue");
            playSpace.LocalPlayerAnimationQueue = animator.LocalPlayerAnimationQueue = Child<AnimationQueue>(root, "LocalPlayerAnimationQueue");
            // Both queues share the same database object.
            playSpace.AnimationQueue.Animations = playSpace.LocalPlayerAnimationQueue.Animations = database;
            // The data queues are referenced only by the animator.
            animator.AnimationDataQueue = Child<AnimationDataQueue>(root, "AnimationDataQueue");
            animator.LocalPlayerAnimationDataQueue = Child<AnimationDataQueue>(root, "LocalPlayerAnimationDataQueue");
            playSpace.AnimationSpeedOnInput = Child<AnimationSpeedOnInput>(root, "AnimationSpeedOnInput");

            // The Lights object is a child of the root; its spot lights are its own children.
            LightAnimator lights = Child<LightAnimator>(root, "Lights");
            lights.Light = light;
            lights.SpotLight = Child<Light>(lights.gameObject, "SpotLight");
            // One spot light per seat, in Seats order, named for example SpotLightBottom.
            lights.PlayerSpotLights = Seats.Select(seat => Child<Light>(lights.gameObject, "SpotLight" + seat)).ToList();
            animator.LightAnimator = lights;
            // An empty transform; only its position under the root matters.
            animator.CrockHole = Child<Transform>(root, "CrockHole");

            // Where the food cards of up to four players lie on the watering hole, and where they tuck in
            animator.FoodCardWHLocations = Enumerable.Range(0, Core.API.APIConstants.MAX_PLAYERS).Select(i => CardLocations(i, 0f)).ToList();
            // Entry i lays out i + 1 cards, for i from 0 to MAX_PLAYERS - 1. Both lists have the
            // same shape and differ only in height: the watering-hole layout sits at y = 0.5, the
            // tuck-in layout at y = 0.
            animator.FoodCardTuckInLocations = Enumerable.Range(0, Core.API.APIConstants.MAX_PLAYERS).Select(i => CardLocations(i, -0.5f)).ToList();
        }

        /// <summary>
        /// Lays count + 1 cards in a row along x, starting at 4 and 2.2 apart, at z = 1, all
        /// unrotated. For example, count 2 gives x = 4, 6.2 and 8.4. The height argument is raised
        /// by 0.5.
        /// </summary>
        private static CardLocations CardLocations(int count, float height)
        {
            // Positions and rotations always have the same length, count + 1.
            return new CardLocations
            {
                CardPositions = Enumerable.Range(0, count + 1).Select(i => new Vector3(4f + i * 2.2f, height + 0.5f, 1f)).ToArray(),
                CardRotations = Enumerable.Range(0, count + 1).Select(i => Vector3.zero).ToArray(),
            };
        }

        // An animator controller whose clips send the animation events the game's handlers wait for.
        public static RuntimeAnimatorController Controller(params (string state, float length, (float time, string method)[] events)[] clips)
        {
            // Each tuple becomes one clip named after its state, with that length and one
            // animation event per (time, method) pair. The event's functionName is the method it
            // calls.
            var controller = new RuntimeAnimatorController();
            controller.animationClips = clips.Select(c =>
            {
                // The clip's name is the state name that the game's code plays.
                var clip = new AnimationClip { name = c.state, length = c.length };
                // Events keep their given order; two events at the same time are both added.
                foreach ((float time, string method) e in c.events) clip.AddEvent(new AnimationEvent { time = e.time, functionName = e.method });
                return clip;
            }).ToArray();
            return controller;
        }

        /// <summary>
        /// Lets callers list events inline through params. A clip given no events gets an empty
        /// array, and Controller adds nothing to it.
        /// </summary>
        private static (string, float, (float, string)[]) Clip(string state, float length, params (float, string)[] events) => (state, length, events);

        #endregion

        #region Players' badges and hands

        /// <summary>
        /// One seat object per entry of Seats, each holding a badge container and a card container.
        /// One badge template and one card template serve every seat's pool.
        /// </summary>
        private static void BuildPlayersMat(GameObject root, PlaySpaceController playSpace)
        {
            GameObject mat = Child(root, "PlayersMat");
            playSpace.PlayersMat = mat.transform;
            // Built once under the prefabs holder; every seat's BadgePool copies this same
            // template.
            GameObject badgePrefab = BadgePrefab(root);
            // Likewise one card template for every CardPool.
            GameObject cardPrefab = CardPrefab(root);
            // A single CardPositions asset is shared by all four hands, while badge positions are
            // loaded per seat further down.
            var cardPositions = Resources.Load<CardPositions>("PlaySpace/CardPositions");

            for (int i = 0; i < Seats.Length; i++)
            {
                // Names PlayerBottom, PlayerLeft and so on. BuildMobileUI finds
                // PlayerLeft/BadgeContainer and PlayerRight/BadgeContainer by these exact paths.
                GameObject seat = Child(mat, "Player" + Seats[i]);
                // Enum.Parse throws ArgumentException if PlayerPosInPlaySpace has no member with
                // the seat's name.
                var position = (PlayerPosInPlaySpace)Enum.Parse(typeof(PlayerPosInPlaySpace), Seats[i]);

                // Container, animation handler and pool all live on the one BadgeContainer object.
                GameObject badges = Child(seat, "BadgeContainer");
                BadgeContainer badgeContainer = badges.AddComponent<BadgeContainer>();
                badgeContainer.AnimationHandler = badges.AddComponent<BadgeContainerAnimationHandler>();
                // The handler points back at its container, so the two reference each other.
                badgeContainer.AnimationHandler.BadgeContainer = badgeContainer;
                badgeContainer.BadgePool = badges.AddComponent<BadgePool>();
                badgeContainer.BadgePool.BadgePrefab = badgePrefab;
                // A path per seat, for example PlaySpace/BadgePositionsLeft.
                badgeContainer.BadgePositions = Resources.Load<BadgePositions>("PlaySpace/BadgePositions" + Seats[i]);
                badgeContainer.PlayerPosInPlaySpace = position;
                // Both lists start empty and get one entry per side in the loop below.
                badgeContainer.NewSpeciesButtons = new List<Transform>();
                badgeContainer.NewSpeciesGlows = new List<NewSpeciesGlow>();
                // Left is added before Right, so index 0 of NewSpeciesButtons and of
                // NewSpeciesGlows is the left button and index 1 the right one; the two lists stay
                // paired.
                foreach (string side in new[] { "Left", "Right" })
                {
                    // Both buttons keep the container's origin, since no local position is set.
                    GameObject button = Collider(badges, "NewSpecies" + side, DroppableLayer, new Vector3(1.5f, 0.4f, 2.5f));
                    NewSpeciesDroppable droppable = button.AddComponent<NewSpeciesDroppable>();
                    // The side string picks the SpeciesPosition value the drop target reports.
                    droppable.position = side == "Left" ? Core.API.SpeciesPosition.Left : Core.API.SpeciesPosition.Right;
                    // The glow is on the same object as the drop target, and the container also
                    // lists it.
                    droppable.Glow = button.AddComponent<NewSpeciesGlow>();
                    badgeContainer.NewSpeciesButtons.Add(button.transform);
                    badgeContainer.NewSpeciesGlows.Add(droppable.Glow);
                }

                // Named per seat, for example CardContainerTop.
                GameObject hand = Child(seat, "CardContainer" + Seats[i]);
                // Sets the world position; the seat and mat objects sit at the origin.
                hand.transform.position = CardContainerPositions[i];
                CardContainer cardContainer = hand.AddComponent<CardContainer>();
                cardContainer.AnimationHandler = hand.AddComponent<CardContainerAnimationHandler>();
                cardContainer.CardPool = hand.AddComponent<CardPool>();
                // Each seat has its own pool, but all pools copy the same card template.
                cardContainer.CardPool.CardPrefab = cardPrefab;
                cardContainer.CardPositions = cardPositions;
                // The hand's seat comes from the same parsed value as its badge container.
                cardContainer.PlayerPosition = position;
            }
        }

        // A species badge: PSSpecies with its view, animators, glows and claws; three trait slots above, population on the
        // left and body size on the right below; the middle is the species itself (selectable, and a carnivore's target).
        private static GameObject BadgePrefab(GameObject root)
        {
            // The template lives under the inactive holder. Its 3.2 by 3.2 box on the Selectable
            // layer covers the whole badge, while the trait, population and body-size children add
            // their own boxes.
            GameObject badge = Collider(s_prefabs, "Badge", SelectableLayer, new Vector3(3.2f, 0.2f, 3.2f));
            // PSSpecies is the hub the other parts are linked to below.
            PSSpecies species = badge.AddComponent<PSSpecies>();
            SpeciesAnimator speciesAnimator = badge.AddComponent<SpeciesAnimator>();
            badge.AddComponent<HerbivoreAnimator>();
            badge.AddComponent<CarnivoreAnimator>();
            badge.AddComponent<TraitAnimator>();
            badge.AddComponent<SpeciesView>();
            // The Animator is added without a controller here.
            badge.AddComponent<Animator>();
            badge.AddComponent<SpeciesSelectable>();
            badge.AddComponent<SpeciesDroppable>();
            badge.AddComponent<TraitLocationDebugger>();
            // The animator and the species reference each other.
            speciesAnimator.PSSpecies = species;
            // MAX_TRAITS empty slots, each set to the slot's Pulse animator in the trait loop.
            speciesAnimator.TraitAnimators = new Animator[Core.API.APIConstants.MAX_TRAITS];
            // One null slot. The fill pass keeps the length and puts a child GameObject named
            // ExtinctionParticles0 with a ParticleSystem into it.
            speciesAnimator.ExtinctionParticles = new ParticleSystem[1];

            species.SpeciesAnimator = speciesAnimator;
            // The glow is a child object, and it points back to the species and to the badge's
            // transform.
            species.SpeciesGlow = Child<SpeciesGlow>(badge, "SpeciesGlow");
            species.SpeciesGlow.PSSpecies = species;
            species.SpeciesGlow.SpeciesTransform = badge.transform;
            // Ten null slots. Texture is an asset type for the fill pass, so each slot gets a
            // blank texture named GemFXTextures0 to GemFXTextures9.
            species.SpeciesGlow.GemFXTextures = new Texture[10];
            species.SpeciesClaws = Child<SpeciesClaws>(badge, "SpeciesClaws");
            species.SpeciesClaws.PSSpecies = species;
            // Five claw transforms, Claw0 to Claw4, under the SpeciesClaws child.
            species.SpeciesClaws.ClawTransforms = Enumerable.Range(0, 5).Select(i => Child<Transform>(species.SpeciesClaws.gameObject, "Claw" + i)).ToList();
            // Seven meshes named Ring0 to Ring6, created directly rather than through the fill.
            species.RingMeshes = Enumerable.Range(0, 7).Select(i => new Mesh { name = "Ring" + i }).ToArray();
            // Seven pip transforms directly under the badge.
            species.PopulationPips = Enumerable.Range(0, 7).Select(i => Child<Transform>(badge, "PopulationPip" + i)).ToList();
            // Eleven sprites, Gem0 to Gem10, so index n is the sprite for n.
            species.GemNumbers = Enumerable.Range(0, 11).Select(i => Placeholders.Asset<Sprite>("Gem" + i)).ToList();

            // One mesh per trait in CardType order, the Fat Tissue meshes by food held, and the empty slot
            var traitMeshes = ScriptableObject.CreateInstance<BadgeTraitMeshes>();
            // Enum.GetNames lists the names by their underlying values. Skipping the first leaves
            // out the lowest-valued member, so TraitMeshes[k] is named after the member at
            // position k + 1. One mesh asset (not a copy) is shared by every badge made from this
            // template.
            traitMeshes.TraitMeshes = Enum.GetNames(typeof(Core.API.CardType)).Skip(1).Select(Placeholders.Asset<Mesh>).ToArray();
            // Eight meshes, FatTissue0 to FatTissue7.
            traitMeshes.FatTissueTraitMeshes = Enumerable.Range(0, 8).Select(i => Placeholders.Asset<Mesh>("FatTissue" + i)).ToArray();
            traitMeshes.EmptyTraitMesh = Placeholders.Asset<Mesh>("Empty");
            // Filled slot by slot in the loop, with each entry's glow added in the same order.
            species.Traits = new PSTrait[Core.API.APIConstants.MAX_TRAITS];
            species.TraitGlows = new List<HotSpotGlow>();
            // The slot index i ties together Traits[i], TraitGlows[i], TraitAnimators[i] and the
            // TraitSlot of the droppable and of the selectable.
            for (int i = 0; i < Core.API.APIConstants.MAX_TRAITS; i++)
            {
                // Object names count from 1 (Trait1 and up), while the slot indices stored below
                // count from 0.
                GameObject slot = Collider(badge, "Trait" + (i + 1), DroppableLayer, new Vector3(0.95f, 0.4f, 0.9f));
                // With three slots, i = 0, 1, 2 gives x = -1.05, 0, 1.05, a centred row. z = 1.05
                // puts the row at the top of the badge.
                slot.transform.localPosition = new Vector3((i - 1) * 1.05f, 0.3f, 1.05f);
                PSTrait trait = slot.AddComponent<PSTrait>();
                // The zero-based index the drop target reports.
                slot.AddComponent<TraitDroppable>().TraitSlot = i;
                trait.BadgeTraitMeshes = traitMeshes;
                // Four pip GameObjects per slot, Pip0 to Pip3.
                trait.TraitPips = Enumerable.Range(0, 4).Select(p => Child<Transform>(slot, "Pip" + p).gameObject).ToList();
                // The slot's own box sits on the Droppable layer. This child repeats the same box
                // on the Selectable layer, so one area answers both kinds of hit.
                GameObject hover = Collider(slot, "Slot", SelectableLayer, new Vector3(0.95f, 0.4f, 0.9f));
                trait.TraitSlotSelectable = hover.AddComponent<TraitSlotSelectable>();
                trait.TraitSlotSelectable.TraitSlot = i;
                // Stored in slot order, matching TraitSlot.
                species.Traits[i] = trait;
                // Same index order as Traits.
                species.TraitGlows.Add(Child<HotSpotGlow>(slot, "Glow"));
                // The pulse plays on an object of its own, which TraitAnimator switches off when it ends
                speciesAnimator.TraitAnimators[i] = Child<Animator>(slot, "Pulse");
            }

            // The bottom-left cell: x = -1.05, z = -1.05.
            GameObject population = Collider(badge, "Population", DroppableLayer, new Vector3(1f, 0.4f, 1f));
            population.transform.localPosition = new Vector3(-1.05f, 0.3f, -1.05f);
            population.AddComponent<PopulationDroppable>();
            // As with the trait slots, the droppable cell and a selectable Gem child share one box
            // size.
            Collider(population, "Gem", SelectableLayer, new Vector3(1f, 0.4f, 1f)).AddComponent<PopulationSelectable>();
            species.PopulationChild = population.transform;
            species.PopulationGlow = Child<HotSpotGlow>(population, "Glow");

            // Mirrors population at x = 1.05, the bottom-right cell.
            GameObject bodySize = Collider(badge, "BodySize", DroppableLayer, new Vector3(1f, 0.4f, 1f));
            bodySize.transform.localPosition = new Vector3(1.05f, 0.3f, -1.05f);
            bodySize.AddComponent<BodySizeDroppable>();
            // Same pairing of Droppable cell and Selectable gem.
            Collider(bodySize, "Gem", SelectableLayer, new Vector3(1f, 0.4f, 1f)).AddComponent<BodySizeSelectable>();
            species.BodySizeChild = bodySize.transform;
            species.BodySizeGlow = Child<HotSpotGlow>(bodySize, "Glow");

            // Must run before the lines below: GlowFX, GlowTightFX and RadarFX are still null
            // until this pass gives each a child object.
            Placeholders.FillTree(badge);
            // The glows are off until the game lights them
            species.SpeciesGlow.GlowFX.SetActive(false);
            // Each glow object starts switched off.
            species.SpeciesGlow.GlowTightFX.SetActive(false);
            // Same for the radar effect.
            species.SpeciesGlow.RadarFX.SetActive(false);
            // The end of the game lights up the traits on their slots' meshes
            badge.GetComponent<SpeciesView>().TraitMeshRenderers = species.Traits.Select(t => t.GetComponentInChildren<MeshRenderer>(true)).ToArray();
            // The template is finished; BuildPlayersMat hands it to every pool.
            return badge;
        }

        // A card: CardUI with its view (face material named after the trait, food value text), animator, glow,
        // selectable and draggable. The Animator's clips send the tuck-in and reveal events.
        private static GameObject CardPrefab(GameObject root)
        {
            // A 2.4 by 3.2 box, 0.1 thick, on the Selectable layer, under the inactive holder.
            GameObject card = Collider(s_prefabs, "Card", SelectableLayer, new Vector3(2.4f, 0.1f, 3.2f));
            // The view, animator and glow all sit on the card's own object beside CardUI.
            CardUI cardUI = card.AddComponent<CardUI>();
            cardUI.CardView = card.AddComponent<CardView>();
            cardUI.CardAnimator = card.AddComponent<CardAnimator>();
            cardUI.CardGlow = card.AddComponent<CardGlow>();
            card.AddComponent<CardSelectable>();
            card.AddComponent<CardDraggable>();
            // The animator and the glow both point back at CardUI.
            cardUI.CardAnimator.card = cardUI;
            cardUI.CardGlow.CardUI = cardUI;
            // The Animator lives on the card itself, so its clip events reach the card's
            // components.
            cardUI.CardAnimator.ObjectAnimator = card.AddComponent<Animator>();
            // A new controller is made for this template; copies of the card share it.
            cardUI.CardAnimator.ObjectAnimator.runtimeAnimatorController = CardAnimatorController();

            // One CardData per entry of CardFaces, in that order, each holding the face's name and
            // a blank material named after it.
            cardUI.CardView.cards = CardFaces.Select(face => new CardData { Script = face, FrontCardMaterial = Placeholders.Asset<Material>(face) }).ToList();
            var mesh = Child<MeshRenderer>(card, "CardMesh");
            // Slot 0 is the back material and slot 1 the face material.
            mesh.materials = new[] { Placeholders.Asset<Material>("CardBack"), Placeholders.Asset<Material>("CardFace") };
            cardUI.CardView.cardMesh = mesh;
            // A TextMeshPro child, not a UI text, because the card is not on a canvas.
            cardUI.CardView.FoodValue = Child<TextMeshPro>(card, "FoodValue");

            // Fills what the card's components still leave empty, including the components just
            // added.
            Placeholders.FillTree(card);
            return card;
        }

        /// <summary>
        /// Two clips per seat, eight in all, named Card_WH_Tuck_ and Card_WH_RevealAndHide_ plus
        /// the seat. Each tuck clip lasts 1 s with events at 0.4, 0.6 and 1.0. Bottom's reveal adds
        /// OnFoodCardRevealShowTotal at 0.8. The other reveals send OnFoodCardRevealComplete and
        /// OnComplete together at 1.5.
        /// </summary>
        private static RuntimeAnimatorController CardAnimatorController()
        {
            // Collected as plain tuples, then passed to Controller as its params array.
            var clips = new List<(string, float, (float, string)[])>();
            foreach (string seat in Seats)
            {
                clips.Add(Clip("Card_WH_Tuck_" + seat, 1f, (0.4f, "OnCardTuckInBreach"), (0.6f, "OnPlayWaterBubblesFX"), (1f, "CardTuckInCompleted")));
                // The local player's (Bottom) card shows the round's total, which completes its reveal
                clips.Add(seat == "Bottom"
                    ? Clip("Card_WH_RevealAndHide_Bottom", 1.5f, (0.1f, "OnFoodCardRevealUntuck"), (0.5f, "OnFoodCardRevealFlip"),
                        (0.8f, "OnFoodCardRevealShowTotal"), (1.2f, "OnFoodCardRevealTuck"), (1.5f, "OnFoodCardRevealComplete"))
                    : Clip("Card_WH_RevealAndHide_" + seat, 1.5f, (0.1f, "OnFoodCardRevealUntuck"), (0.5f, "OnFoodCardRevealFlip"),
                        (1.2f, "OnFoodCardRevealTuck"), (1.5f, "OnFoodCardRevealComplete"), (1.5f, "OnComplete")));
            }
            // Turns the eight clips into one controller.
            return Controller(clips.ToArray());
        }

        #endregion

        #region Table

        /// <summary>
        /// Lays the shared pieces along z = 1. The watering hole is centred at x = -2 (5 wide, so
        /// -4.5 to 0.5), the food-card spot at 5 (3.5 to 6.5) and the deck at 10 (8.8 to 11.2), so
        /// their boxes do not overlap.
        /// </summary>
        private static void BuildTable(GameObject root, PlaySpaceController playSpace)
        {
            // The only object on the FoodDroppable layer.
            GameObject hole = Collider(root, "WateringHole", FoodDroppableLayer, new Vector3(5f, 0.4f, 3.5f));
            hole.transform.position = new Vector3(-2f, 0f, 1f);
            PSWateringHole wateringHole = hole.AddComponent<PSWateringHole>();
            hole.AddComponent<WateringHoleDroppable>();
            playSpace.WateringHole = wateringHole;
            // The pip template lives under the inactive holder; the watering hole copies it.
            wateringHole.FloatingPipPrefab = Template<FloatingPip>("FloatingPip");
            // Floating pips get a small sphere collider of radius 0.2, so they can be hit.
            wateringHole.FloatingPipPrefab.AddComponent<SphereCollider>().radius = 0.2f;
            // Food pips get no collider.
            wateringHole.FoodPipPrefab = Template<FoodPip>("FoodPip");
            wateringHole.FoodText = Child<TextMeshPro>(hole, "FoodText");
            // Starts at zero food.
            wateringHole.FoodText.text = "0";
            wateringHole.FoodThisRound = Child<TextMeshPro>(hole, "FoodThisRound");
            // The controller and the watering hole share one DynamicTerrain instance.
            playSpace.DynamicTerrain = wateringHole.DynamicTerrain = Child<DynamicTerrain>(root, "DynamicTerrain");
            // The two lists start empty together.
            playSpace.DynamicTerrain.DynamicPlantsList = new List<Transform>();
            playSpace.DynamicTerrain.DynamicPlantsScalesList = new List<float>();

            GameObject foodCardSpot = Collider(root, "FoodCardSpot", DroppableLayer, new Vector3(3f, 0.4f, 3.5f));
            foodCardSpot.transform.position = new Vector3(5f, 0f, 1f);
            // The spot's drop target, which BuildCanvas later finds by the object's name.
            DiscardDroppable discard = foodCardSpot.AddComponent<DiscardDroppable>();
            // Set explicitly.
            discard.enabled = true;

            GameObject deck = Collider(root, "CardDeck", SelectableLayer, new Vector3(2.4f, 0.01f, 3.2f)); // scaled in height by the cards left
            // Right of the food-card spot, on the same z.
            deck.transform.position = new Vector3(10f, 0f, 1f);
            playSpace.CardDeck = deck.AddComponent<CardDeck>();
            // The deck is both a CardDeck and a selectable.
            deck.AddComponent<CardDeckSelectable>();

            // The arrow, with a head and a target marker as children.
            GameObject arrow = Child(root, "Arrow");
            playSpace.Arrow = arrow.AddComponent<EvoArrow>();
            arrow.AddComponent<ArrowDraggable>();
            // A MeshRenderer child gives the head an object the arrow can move.
            playSpace.Arrow.arrowHead = Child<MeshRenderer>(arrow, "ArrowHead").transform;
            // Dashes come from a template under the inactive holder, not from a child of the
            // arrow.
            playSpace.Arrow.dashPrefab = Template<MeshRenderer>("ArrowDash").transform;
            playSpace.Arrow.dashPrefab.gameObject.AddComponent<ArrowDash>();
            playSpace.Arrow.targetMarker = Child<MeshRenderer>(arrow, "TargetMarker").transform;
            // The target marker starts hidden.
            playSpace.Arrow.targetMarker.gameObject.SetActive(false);
        }

        #endregion

        #region World-space HUD

        /// <summary>
        /// The world-space UI holds the buttons, nameplates, meeple, phase indicator and tooltip
        /// card.
        /// </summary>
        private static void BuildWorldSpaceUI(GameObject root, PlaySpaceController playSpace)
        {
            GameObject hud = Child(root, "WorldSpaceUI");
            WorldSpaceUI ui = hud.AddComponent<WorldSpaceUI>();
            playSpace.WorldSpaceUI = ui;

            // Placed at (14, -9), right of and above the Bottom hand at (0, -12), on the Default
            // layer rather than Selectable.
            GameObject endTurn = Collider(hud, "EndTurnButton", "Default", new Vector3(3f, 0.5f, 1.5f));
            endTurn.transform.position = new Vector3(14f, 0f, -9f);
            ui.EndTurnButton = endTurn.AddComponent<EndTurnButton>();
            ui.EndTurnButton.Animator = endTurn.AddComponent<Animator>();
            // MouseDown and HoverStart send no events. MouseUp sends OnMouseUpComplete at its very
            // end, 0.833 s.
            ui.EndTurnButton.Animator.runtimeAnimatorController = Controller(
                Clip("MouseDown", 0.2f), Clip("HoverStart", 0.2f), Clip("MouseUp", 0.833f, (0.833f, "OnMouseUpComplete")));

            // Placed 4 units left of the end-turn button, on the same row.
            GameObject undo = Collider(hud, "UndoButton", "Default", new Vector3(2f, 0.5f, 1.5f));
            undo.transform.position = new Vector3(10f, 0f, -9f);
            ui.UndoButton = undo.AddComponent<UndoButton>();

            // Child<T> adds an Image before the Button, since Button is a Selectable. The rect
            // flag gives it a RectTransform.
            ui.CancelButton = Child<Button>(hud, "CancelButton", true);
            ui.CancelButton.gameObject.AddComponent<CancelButton>();

            ui.PlayerNameplates = new List<PlaySpaceNameplate>();
            // One nameplate per seat, in Seats order, so PlayerNameplates[i] belongs to seat i.
            for (int i = 0; i < Seats.Length; i++)
            {
                GameObject plate = Child(hud, "Nameplate" + Seats[i]);
                plate.transform.position = NameplatePositions[i];
                PlaySpaceNameplate nameplate = plate.AddComponent<PlaySpaceNameplate>();
                // The position is the cast index, while the badge and card containers use the
                // parsed name; see Seats.
                nameplate.Position = (PlayerPosInPlaySpace)i;
                // Only seat 0, Bottom, is the local player.
                nameplate.IsLocalPlayer = i == 0;
                nameplate.ObjectAnimator = plate.AddComponent<Animator>();
                // A 3 by 1 box on the Default layer, under the nameplate.
                nameplate.NameplateSlider = Collider(plate, "NameplateSlider", "Default", new Vector3(3f, 0.3f, 1f)).AddComponent<NameplateSlider>();
                nameplate.NameplateSlider.PlayerPosition = nameplate.Position;
                // The slider's clips (an online player's introduction slides it in and out) send their end events
                nameplate.NameplateSlider.NameplateSliderAnimator = nameplate.NameplateSlider.gameObject.AddComponent<Animator>();
                // Six clips, Slide_In and Slide_Out for each of Left, Top and Right. Each is 0.5 s
                // long and sends OnCompleteSlideIn or OnCompleteSlideOut at its end. Bottom has
                // none.
                nameplate.NameplateSlider.NameplateSliderAnimator.runtimeAnimatorController = Controller(new[] { "Left", "Top", "Right" }
                    .SelectMany(side => new[] { Clip("NP_" + side + "Slide_In", 0.5f, (0.5f, "OnCompleteSlideIn")), Clip("NP_" + side + "Slide_Out", 0.5f, (0.5f, "OnCompleteSlideOut")) }).ToArray());
                // RectTransform children of a plate that has none itself.
                nameplate.AddFriendButton = Child<AddFriendButton>(plate, "AddFriendButton", true);
                nameplate.PlayerAvatar = Child<ColorAvatar>(plate, "PlayerAvatar", true);
                // The timer's text is a child, and the timer starts hidden.
                nameplate.Timer = Child(plate, "Timer");
                nameplate.TimerText = Child<TextMeshPro>(nameplate.Timer, "TimerText");
                nameplate.Timer.SetActive(false);
                ui.PlayerNameplates.Add(nameplate);
            }
            // Each call creates a new manager, so the HUD, the chat, the matchmaker and the tally
            // each hold their own instance.
            ui.PlayerAvatarManager = AvatarManager();

            // The meeple moves, turns and scales through its own parent, not the whole HUD
            GameObject dinoParent = Child(hud, "DinoMeepleParent");
            // A 1 by 1 by 1 box on the Default layer, under its parent.
            GameObject dino = Collider(dinoParent, "DinoMeeple", "Default", new Vector3(1f, 1f, 1f));
            DinoMeeple dinoMeeple = dino.AddComponent<DinoMeeple>();
            dinoMeeple.ObjectAnimator = dino.AddComponent<Animator>();
            // Two idle choices with equal chances.
            dinoMeeple.IdleAnimationsProbability = new[] { 0.5f, 0.5f };
            // Points the meeple at its parent, which is the object that moves.
            dinoMeeple.ParentTransform = dinoParent.transform;
            ui.DinoMeepleGameObject = dino;

            // The indicator and the banner share the PhaseIndicator object.
            GameObject phase = Child(hud, "PhaseIndicator");
            ui.PhaseIndicatorParent = phase.transform;
            PhaseIndicator indicator = phase.AddComponent<PhaseIndicator>();
            ui.PhaseBanner = Child<Transform>(phase, "PhaseBanner");
            indicator.ObjectAnimator = phase.AddComponent<Animator>();
            // Both clips last 2 s and pull down at 0.3, up at 1.7 and complete at 2. The
            // last-round clip also plays its effect at 0.2, before the pull-down.
            indicator.ObjectAnimator.runtimeAnimatorController = Controller(
                Clip("PhaseAnimation", 2f, (0.3f, "OnPullDown"), (1.7f, "OnPullUp"), (2f, "OnCompletePhaseAnimation")),
                Clip("PhaseAnimationLastRound", 2f, (0.2f, "PlayLastRoundFX"), (0.3f, "OnPullDown"), (1.7f, "OnPullUp"), (2f, "OnCompletePhaseAnimation")));
            // A UI text with a RectTransform under the phase object, with a Localize on the same
            // object.
            ui.PhaseText = Child<TextMeshProUGUI>(phase, "PhaseText", true);
            ui.PhaseLocalization = ui.PhaseText.gameObject.AddComponent<Localize>();
            // The extra-points text sits directly on the HUD.
            ui.ExtraPointsText = Child<TextMeshProUGUI>(hud, "ExtraPointsText", true);
            ui.ExtraPointsLocalize = ui.ExtraPointsText.gameObject.AddComponent<Localize>();
            // A component on its own child object.
            ui.PlayerProgression = Child<PlayerProgression>(hud, "PlayerProgression");

            // A card view like CardPrefab's, with its own blank materials, a glow and a collider.
            // It starts hidden.
            GameObject toolTipCard = Child(hud, "ToolTipCard");
            ui.ToolTipCard = toolTipCard.AddComponent<ToolTipCard>();
            ui.ToolTipCard.CardView = toolTipCard.AddComponent<CardView>();
            // The same face list and order as CardPrefab, so the same index shows the same face.
            ui.ToolTipCard.CardView.cards = CardFaces.Select(face => new CardData { Script = face, FrontCardMaterial = Placeholders.Asset<Material>(face) }).ToList();
            var mesh = Child<MeshRenderer>(toolTipCard, "CardMesh");
            // As on the card: slot 0 back, slot 1 face.
            mesh.materials = new[] { Placeholders.Asset<Material>("CardBack"), Placeholders.Asset<Material>("CardFace") };
            ui.ToolTipCard.CardView.cardMesh = mesh;
            ui.ToolTipCard.CardGlow = toolTipCard.AddComponent<CardGlow>();
            ui.ToolTipCard.BoxCollider = toolTipCard.AddComponent<BoxCollider>();
            // Hidden until shown.
            toolTipCard.SetActive(false);
        }

        #endregion

        #region Canvas

        /// <summary>
        /// Builds the overlay: status bar, tooltip, game-over view, mobile UI, chat, history,
        /// settings, matchmaker, invite dialog, creature creator and end-game tally, all under one
        /// canvas with a RectTransform.
        /// </summary>
        private static void BuildCanvas(GameObject root, PlaySpaceController playSpace)
        {
            // The rect flag makes the cast to RectTransform below valid.
            GameObject canvas = Child(root, "PlaySpaceCanvas", true);
            canvas.AddComponent<Canvas>();
            PlaySpaceUI ui = canvas.AddComponent<PlaySpaceUI>();
            playSpace.UIController = ui;
            // The cast holds only because the canvas was created with a RectTransform.
            ui.CanvasRectTransform = (RectTransform)canvas.transform;
            ui.RatioController = canvas.AddComponent<AspectRatioFitter>();
            // Transform.Find returns null if BuildTable has not made FoodCardSpot yet, and
            // GetComponent then throws NullReferenceException.
            ui.DiscardDroppable = root.transform.Find("FoodCardSpot").GetComponent<DiscardDroppable>();

            // A TextMeshPro child, with a Localize on the same object.
            ui.StatusBarText = Child<TextMeshPro>(canvas, "StatusBar");
            ui.StatusBarLocalization = ui.StatusBarText.gameObject.AddComponent<Localize>();

            // The tooltip's text is its child, and the Localize sits on that text.
            ui.ToolTip = Child<ToolTip>(canvas, "ToolTip", true);
            ui.ToolTip.Text = Child<TextMeshProUGUI>(ui.ToolTip.gameObject, "Text", true);
            ui.ToolTip.Localize = ui.ToolTip.Text.gameObject.AddComponent<Localize>();

            // Hidden until the game ends.
            ui.GameOverView = Child<GameOverView>(canvas, "GameOverView", true);
            ui.GameOverView.gameObject.SetActive(false);
            // Needs PlayersMat from BuildPlayersMat.
            ui.MobileUI = BuildMobileUI(canvas, playSpace);
            // The chat is built before its button, which gets it as ChatMenu.
            ui.PlaySpaceChat = BuildChat(canvas);
            ui.GameHistoryLog = Child<GameHistoryLog>(canvas, "GameHistoryLog", true);
            ui.PlaySpaceChatButton = Child<ChatButton>(canvas, "ChatButton", true);
            ui.PlaySpaceChatButton.ChatMenu = ui.PlaySpaceChat;
            // The Button is added directly to the ChatButton object and routed to its click
            // handler.
            ui.PlaySpaceChatButton.gameObject.AddComponent<Button>().onClick.AddListener(ui.PlaySpaceChatButton.OnChatClick);
            // The unread badge and its count text are children of the button.
            ui.PlaySpaceChatButton.UnreadBadge = Child(ui.PlaySpaceChatButton.gameObject, "UnreadBadge", true);
            ui.PlaySpaceChatButton.UnreadCount = Child<TextMeshProUGUI>(ui.PlaySpaceChatButton.UnreadBadge, "UnreadCount", true);
            ui.PlaySpaceSettingsButton = Child<SettingsButton>(canvas, "SettingsButton", true);
            ui.PlaySpaceSettingsButton.IsPlaySpace = true;
            // The settings panel is built here and only referenced by the button.
            ui.PlaySpaceSettingsButton.SettingsMenu = BuildSettings(canvas);
            // Same wiring as the chat button.
            ui.PlaySpaceSettingsButton.gameObject.AddComponent<Button>().onClick.AddListener(ui.PlaySpaceSettingsButton.OnSettingsClick);
            ui.BackgroundMatchmaker = Child<BackgroundMatchmaker>(canvas, "BackgroundMatchmaker", true);
            // The three other players the background matchmaker shows as they join
            ui.BackgroundMatchmaker.AvatarManager = AvatarManager();
            // Range(2, 3) yields 2, 3 and 4, so the children are named Player2 to Player4.
            ui.BackgroundMatchmaker.BackgroundMatchmakerPlayers = Enumerable.Range(2, 3).Select(n =>
            {
                RectTransform player = Child<RectTransform>(ui.BackgroundMatchmaker.gameObject, "Player" + n, true);
                return new BackgroundMatchmakerPlayer
                {
                    PlayerAvatar = Child<ColorAvatar>(player.gameObject, "PlayerAvatar", true), PlayerName = Child<TextMeshProUGUI>(player.gameObject, "PlayerName", true),
                    ScaleableTransform = player, PlayerAnimator = player.gameObject.AddComponent<Animator>()
                };
            }).ToArray();
            // Accept and Decline route to the dialog's handlers, and the dialog starts hidden.
            ui.InviteDialog = Child<GameInvitationDialog>(canvas, "InviteDialog", true);
            ui.InviteDialog.HostNameText = Child<TextMeshProUGUI>(ui.InviteDialog.gameObject, "HostNameText", true);
            ui.InviteDialog.AcceptButton = Child<Button>(ui.InviteDialog.gameObject, "AcceptButton", true);
            ui.InviteDialog.AcceptButton.onClick.AddListener(ui.InviteDialog.OnAcceptClick);
            ui.InviteDialog.DeclineButton = Child<Button>(ui.InviteDialog.gameObject, "DeclineButton", true);
            ui.InviteDialog.DeclineButton.onClick.AddListener(ui.InviteDialog.OnDeclineClick);
            ui.InviteDialog.gameObject.SetActive(false);
            // Hidden until shown.
            ui.CreatureCreatorUI = Child<CreatureCreatorUI>(canvas, "CreatureCreatorUI", true);
            ui.CreatureCreatorUI.gameObject.SetActive(false);
            // The creatures' sketches and headers that an unlock after the game shows
            var creatures = ui.CreatureCreatorUI.CreatureCreatorManager = ScriptableObject.CreateInstance<CreatureCreatorManager>();
            // For each creature, one sketch, one header and one empty commissioner string are
            // appended, so the three lists grow by the same count.
            for (int i = 0; i < new CreatureCreatorDatabase().CreatureCount; i++)
            {
                // Named CreatureCreator/Sketch0 onward; the headers follow the same pattern.
                creatures.CreatureCreaterImages.Add(Placeholders.Asset<Sprite>("CreatureCreator/Sketch" + i));
                creatures.CreatureCreaterHeader.Add(Placeholders.Asset<Sprite>("CreatureCreator/Header" + i));
                creatures.CreatureCreaterCommissioner.Add(string.Empty);
            }
            // Uses the nameplates from BuildWorldSpaceUI.
            ui.EndGamePipTally = BuildEndGameTally(canvas, playSpace);
        }

        // The settings panel: volumes and speed, Main Menu and Quit with their confirmation; its animator's clips open
        // and close it.
        private static PlaySpaceSettings BuildSettings(GameObject canvas)
        {
            // A RectTransform panel directly under the canvas.
            GameObject panel = Child(canvas, "PlaySpaceSettings", true);
            // Both clips last 0.5 s. Up sends OnMenuOpenStarted and Show at 0, then
            // OnMenuOpenFinished at the end. Down sends OnMenuCloseStarted at 0, then Hide and
            // OnMenuCloseFinished together at the end.
            panel.AddComponent<Animator>().runtimeAnimatorController = Controller(
                Clip("SettingsMenuUp", 0.5f, (0f, "OnMenuOpenStarted"), (0f, "Show"), (0.5f, "OnMenuOpenFinished")),
                Clip("SettingsMenuDown", 0.5f, (0f, "OnMenuCloseStarted"), (0.5f, "Hide"), (0.5f, "OnMenuCloseFinished")));
            // The panel slides on screen with SettingsMenuUp and off it with SettingsMenuDown
            panel.AddComponent<MainMenuScene.OnScreen>().Group = panel.AddComponent<CanvasGroup>();
            // Fully transparent until the open clip runs.
            panel.GetComponent<CanvasGroup>().alpha = 0f;
            // The settings component sits beside the animator on the panel.
            PlaySpaceSettings settings = panel.AddComponent<PlaySpaceSettings>();
            // Main holds the sliders and buttons. Advanced and LeaveConfirm are siblings of Main
            // under the panel.
            settings.MainTransform = Child<RectTransform>(panel, "Main", true);
            GameObject main = settings.MainTransform.gameObject;
            settings.MusicSlider = Child<Slider>(main, "MusicSlider", true);
            // Each control is hooked to its handler here; the sliders and dropdown pass their new
            // value.
            settings.MusicSlider.onValueChanged.AddListener(settings.OnMusicChange);
            settings.SFXSlider = Child<Slider>(main, "SFXSlider", true);
            settings.SFXSlider.onValueChanged.AddListener(settings.OnSFXChange);
            settings.MainMenuButton = Child<Button>(main, "MainMenuButton", true);
            settings.MainMenuButton.onClick.AddListener(settings.OnMainMenuClick);
            settings.QuitButton = Child<Button>(main, "QuitButton", true);
            settings.QuitButton.onClick.AddListener(settings.OnQuitClick);
            settings.AdvancedButton = Child<Button>(main, "AdvancedButton", true);
            settings.AdvancedButton.onClick.AddListener(settings.OnAdvancedClick);
            // The advanced page is built here and hidden below.
            settings.AdvancedTransform = Child<RectTransform>(panel, "Advanced", true);
            GameObject advanced = settings.AdvancedTransform.gameObject;
            settings.SpeedDropdown = Child<Dropdown>(advanced, "SpeedDropdown", true);
            // The caption is a legacy UI Text child named Label.
            settings.SpeedDropdown.captionText = Child<Text>(settings.SpeedDropdown.gameObject, "Label", true);
            // Option 0 is Speed_Normal and option 1 is Speed_Fast. Dropdown passes the chosen
            // index, so OnSpeedChange receives 0 or 1.
            settings.SpeedDropdown.options = new[] { "Speed_Normal", "Speed_Fast" }.Select(term => new Dropdown.OptionData { text = term }).ToList();
            settings.SpeedDropdown.onValueChanged.AddListener(settings.OnSpeedChange);
            // The zoom and quality dropdowns, and the toggle, get no options or listeners here.
            settings.ZoomDropdown = Child<Dropdown>(advanced, "ZoomDropdown", true);
            settings.QualityDropdown = Child<Dropdown>(advanced, "QualityDropdown", true);
            settings.SingleClickToggle = Child<Toggle>(advanced, "SingleClickToggle", true);
            settings.ReturnButton = Child<Button>(advanced, "ReturnButton", true);
            settings.ReturnButton.onClick.AddListener(settings.OnReturnClick);
            // Only Main shows at first.
            settings.AdvancedTransform.gameObject.SetActive(false);
            settings.LeaveConfirm = Child<RectTransform>(panel, "LeaveConfirm", true);
            // The Localize component is on the Message child.
            settings.LeaveMessage = Child<Localize>(settings.LeaveConfirm.gameObject, "Message", true);
            // Neither confirm button is stored; they reach the settings only through their
            // listeners.
            Child<Button>(settings.LeaveConfirm.gameObject, "ConfirmButton", true).onClick.AddListener(settings.OnLeaveConfirm);
            Child<Button>(settings.LeaveConfirm.gameObject, "CancelButton", true).onClick.AddListener(settings.OnLeaveCancel);
            // Hidden until a leave is asked for.
            settings.LeaveConfirm.gameObject.SetActive(false);
            // Lives on the canvas, not inside the panel, and starts hidden.
            settings.ScreenBlocker = Child<RectTransform>(canvas, "ScreenBlocker", true);
            settings.ScreenBlocker.gameObject.SetActive(false);
            return settings;
        }

        /// <summary>
        /// The mobile layout: quick-pan buttons, camera offsets, the badge containers to track, and
        /// the sliders and nameplates for narrow screens.
        /// </summary>
        private static MobileUI BuildMobileUI(GameObject canvas, PlaySpaceController playSpace)
        {
            MobileUI mobile = Child<MobileUI>(canvas, "MobileUI", true);
            // Relies on the seat object names from BuildPlayersMat.
            mobile.LeftBadgeContainer = playSpace.PlayersMat.Find("PlayerLeft/BadgeContainer");
            mobile.RightBadgeContainer = playSpace.PlayersMat.Find("PlayerRight/BadgeContainer");
            // Four buttons, QuickPan0 to QuickPan3, each with a Text child and a Dino child.
            mobile.ZoomedInQuickPanButtons = Enumerable.Range(0, 4).Select(i =>
            {
                RectTransform button = Child<RectTransform>(mobile.gameObject, "QuickPan" + i, true);
                Child<Text>(button.gameObject, "Text", true);
                Child(button.gameObject, "Dino", true);
                // Added directly, so unlike Child<T> no Image comes with it.
                button.gameObject.AddComponent<Button>();
                return button;
            }).ToArray();
            // Six identical offsets of (0, 30, 0), which matches the camera's height.
            mobile.CameraTranslationProfiles = Enumerable.Repeat(new Vector3(0f, 30f, 0f), 6).ToArray();
            // Same six offsets for 4:3 screens.
            mobile.CameraTranslationProfilesFourThree = Enumerable.Repeat(new Vector3(0f, 30f, 0f), 6).ToArray();
            // Needs the camera tagged MainCamera that Build creates first.
            mobile.SceneCamera = Camera.main.transform;
            // A RectTransform template under the inactive holder.
            mobile.ZoomLocationDetectorPrefab = Template<RectTransform>("ZoomLocationDetector").gameObject;
            mobile.NameplateSlider = Child<AspectRatioAdjuster>(mobile.gameObject, "NameplateSlider", true);
            mobile.CardContainerSlider = Child<AspectRatioAdjuster>(mobile.gameObject, "CardContainerSlider", true);
            GameObject others = Child(mobile.gameObject, "OtherNameplatesBase", true);
            // Four texts, OtherNameplate0 to OtherNameplate3, stored nowhere but reachable as
            // children of OtherNameplatesBase.
            for (int i = 0; i < 4; i++) Child<TextMeshProUGUI>(others, "OtherNameplate" + i, true);
            mobile.OtherNameplatesBase = others.transform;
            return mobile;
        }

        // The chat: its menu (the Messages, Chat and Log windows) slides on screen with ChatWindowIn and off it with
        // ChatWindowOut, whose clips tell the chat when they start and end; the chat bubbles stay on the table.
        private static PlaySpaceChat BuildChat(GameObject canvas)
        {
            // The chat panel, its animator and its CanvasGroup.
            GameObject panel = Child(canvas, "PlaySpaceChat", true);
            // The same event layout as the settings clips, with In and Out names.
            panel.AddComponent<Animator>().runtimeAnimatorController = Controller(
                Clip("ChatWindowIn", 0.5f, (0f, "OnMenuOpenStarted"), (0f, "Show"), (0.5f, "OnMenuOpenFinished")),
                Clip("ChatWindowOut", 0.5f, (0f, "OnMenuCloseStarted"), (0.5f, "Hide"), (0.5f, "OnMenuCloseFinished")));
            PlaySpaceChat chat = panel.AddComponent<PlaySpaceChat>();
            // Its own manager, shared below by the chat lines and bubbles.
            chat.AvatarManager = AvatarManager();
            chat.MenuTransform = Child<RectTransform>(panel, "Menu", true);
            // The OnScreen sits on the panel, but the CanvasGroup it drives is on the Menu child.
            panel.AddComponent<MainMenuScene.OnScreen>().Group = chat.MenuTransform.gameObject.AddComponent<CanvasGroup>();
            // The menu starts fully transparent.
            chat.MenuTransform.GetComponent<CanvasGroup>().alpha = 0f;
            // One window per chat state (Messages, Chat, Log), each with its tab button and content
            chat.ChatWindows = Enum.GetNames(typeof(PlaySpaceChat.ChatStates)).Select((state, i) =>
            {
                RectTransform window = Child<RectTransform>(chat.MenuTransform.gameObject, state + "Window", true);
                var tab = Child<Button>(window.gameObject, state + "Tab", true);
                tab.onClick.AddListener(() => chat.SetActiveWindow(i));
                return new ChatWindow { ParentTransform = window, Content = Child<RectTransform>(window.gameObject, "Content", true), TabButton = tab };
            }).ToArray();
            // Messages: the conversations to pick from, and the picked one's panel (hidden until one is picked)
            chat.PrivateSelectPanel = Child(chat.ChatWindows[0].Content.gameObject, "PrivateSelectPanel", true);
            chat.PrivateSelectView = Child<EvoChatSelectView>(chat.PrivateSelectPanel, "PrivateSelectView", true);
            chat.PrivateChatPanel = Child(chat.ChatWindows[0].Content.gameObject, "PrivateChatPanel", true);
            chat.PrivateChatPanel.SetActive(false);
            // The private chat panel is already hidden, so the view inside it is too.
            chat.PrivateChatView = Child<EvoChatView>(chat.PrivateChatPanel, "PrivateChatView", true);
            // Type.GetField with only a name finds public fields alone, so each of these names
            // must be a public field of PlaySpaceChat. Each button is a child of the private chat
            // panel.
            foreach (string button in new[] { "PrivateBack", "PrivateMute", "PrivateSend" })
                typeof(PlaySpaceChat).GetField(button).SetValue(chat, Child<Button>(chat.PrivateChatPanel, button, true));
            // Window 1 shows the game chat.
            chat.GameChatView = Child<EvoChatView>(chat.ChatWindows[1].Content.gameObject, "GameChatView", true);
            // The view's default item is a line with incoming and outgoing templates.
            chat.GameChatView.DefaultItem = ChatLine(chat.GameChatView.gameObject, chat.AvatarManager);
            // The input field sits on the window itself, not in its content.
            chat.GameMessage = Child<TMP_InputField>(chat.ChatWindows[1].ParentTransform.gameObject, "GameMessage", true);
            chat.GameMessage.onEndEdit.AddListener(chat.OnEndGameEdit);
            // Window 2 holds the history view with its scroll rect.
            chat.HistoryView = Child<EvoHistoryView>(chat.ChatWindows[2].Content.gameObject, "HistoryView", true);
            chat.HistoryView.ScrollRect = Child<ScrollRect>(chat.HistoryView.gameObject, "ScrollRect", true);
            // The other players' chat bubbles (Left, Top, Right), shown by an online game
            foreach (string place in new[] { "Left", "Top", "Right" })
            {
                // Three bubbles under the chat panel, each hidden and given an Animator.
                PlaySpaceChatBubble bubble = Child<PlaySpaceChatBubble>(chat.gameObject, "ChatBubble" + place, true);
                bubble.gameObject.SetActive(false);
                bubble.gameObject.AddComponent<Animator>();
                // Every bubble shares the chat's avatar manager.
                bubble.AvatarManager = chat.AvatarManager;
                bubble.Avatar = Child<ColorAvatar>(bubble.gameObject, "Avatar", true);
                bubble.Background = Child<RectTransform>(bubble.gameObject, "Background", true);
                bubble.Message = Child<TextMeshProUGUI>(bubble.Background.gameObject, "Message", true);
                // Appended to the chat's existing ChatBubbles list.
                chat.ChatBubbles.Add(bubble);
            }
            return chat;
        }

        // A chat view's line: the other players' messages in the incoming template, the player's own in the outgoing one
        private static EvoChatLineView ChatLine(GameObject view, PlayerAvatarManager avatars)
        {
            // A line with two children; both templates share the given avatar manager.
            EvoChatLineView line = Child<EvoChatLineView>(view, "Line", true);
            EvoChatLineIncoming incoming = Child<EvoChatLineIncoming>(line.gameObject, "Incoming", true);
            incoming.AvatarManager = avatars;
            // Each template gets its own EasyLayout.
            incoming.Layout = incoming.gameObject.AddComponent<EasyLayout.EasyLayout>();
            EvoChatLineOutgoing outgoing = Child<EvoChatLineOutgoing>(line.gameObject, "Outgoing", true);
            outgoing.AvatarManager = avatars;
            outgoing.Layout = outgoing.gameObject.AddComponent<EasyLayout.EasyLayout>();
            // The two template fields are private instance fields, so they are set by reflection
            // with NonPublic | Instance.
            typeof(EvoChatLineView).GetField("IncomingTemplate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(line, incoming);
            typeof(EvoChatLineView).GetField("OutgoingTemplate", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(line, outgoing);
            return line;
        }

        private static EndGamePipTally BuildEndGameTally(GameObject canvas, PlaySpaceController playSpace)
        {
            // The tally's assets, the menu with its tabs and buttons, and the row template.
            EndGamePipTally tally = Child<EndGamePipTally>(canvas, "EndGamePipTally", true);
            // Its own avatar manager.
            tally.PlayerAvatars = AvatarManager();
            tally.PipstackShader = Placeholders.Asset<Shader>("Pipstack");
            tally.PipstackTextureBase = Placeholders.Asset<Texture2D>("PipstackBase");
            // Fourteen section textures, PipstackSection0 to PipstackSection13.
            tally.SlicedSections = Enumerable.Range(0, 14).Select(i => Placeholders.Asset<Texture2D>("PipstackSection" + i)).ToArray();
            // Three rank sprites, Rank1 to Rank3, so index r - 1 is rank r.
            tally.RankedSprites = Enumerable.Range(1, 3).Select(i => Placeholders.Asset<Sprite>("Rank" + i)).ToArray();
            // Four transfer pips, TransferPip0 to TransferPip3.
            tally.TransferPipSprites = Enumerable.Range(0, 4).Select(i => Placeholders.Asset<Sprite>("TransferPip" + i)).ToArray();
            // Found by the names BuildWorldSpaceUI gave, in Seats order.
            tally.PointsBagsInWorld = Seats.Select(seat => playSpace.WorldSpaceUI.transform.Find("Nameplate" + seat)).ToArray();
            tally.Menu = Child<RectTransform>(tally.gameObject, "Menu", true);
            // The row template is built under the inactive holder, not under the tally.
            tally.EndGameNameTemplatePrefab = NameTemplatePrefab(tally.gameObject);
            // Three content parents under the menu, one per section.
            tally.FinalScoresContentParent = Child<RectTransform>(tally.Menu.gameObject, "FinalScores", true);
            tally.DiscoveriesContentParent = Child<RectTransform>(tally.Menu.gameObject, "Discoveries", true);
            tally.CreatureCreatorContentParent = Child<RectTransform>(tally.Menu.gameObject, "CreatureCreator", true);
            tally.NewGameButton = Child<Button>(tally.Menu.gameObject, "NewGameButton", true);
            // NewGame and MainMenu route to the tally. FF gets no listener here, and Minimize
            // neither.
            tally.NewGameButton.onClick.AddListener(tally.OnRestartGameClick);
            tally.MainMenuButton = Child<Button>(tally.Menu.gameObject, "MainMenuButton", true);
            tally.MainMenuButton.onClick.AddListener(tally.OnMainMenuClick);
            tally.FFButton = Child<Button>(tally.Menu.gameObject, "FFButton", true);
            tally.ShareButton = Child<Button>(tally.Menu.gameObject, "ShareButton", true);
            tally.ShareButton.onClick.AddListener(tally.OnShareClick);
            tally.MinimizeButton = Child<Button>(tally.Menu.gameObject, "MinimizeButton", true);
            tally.FinalScoresTab = Child<EndGameFinalScoresTab>(tally.Menu.gameObject, "FinalScoresTab", true);
            // Each tab points back at the tally, and its added Button calls the tab's handler.
            tally.FinalScoresTab.EndGamePipTally = tally;
            tally.FinalScoresTab.gameObject.AddComponent<Button>().onClick.AddListener(tally.FinalScoresTab.OnButtonClick);
            tally.DiscoveriesTab = Child<EndGameDiscoveriesTab>(tally.Menu.gameObject, "DiscoveriesTab", true);
            tally.DiscoveriesTab.EndGamePipTally = tally;
            tally.DiscoveriesTab.gameObject.AddComponent<Button>().onClick.AddListener(tally.DiscoveriesTab.OnButtonClick);
            // The menu opens when the tally starts; the discoveries show on their tab
            tally.Menu.gameObject.SetActive(false);
            // Hidden until its tab is chosen.
            tally.DiscoveriesContentParent.gameObject.SetActive(false);
            // Runs after the tab's tally and DiscoveriesContentParent are set, since it reads
            // them.
            BuildDiscoveries(tally.DiscoveriesTab);
            return tally;
        }

        // The discoveries tab's index cards (one per rank) and the spots of its discovery pips (each with its tick).
        private static void BuildDiscoveries(EndGameDiscoveriesTab tab)
        {
            // The texts go in the tally's discoveries content, while the spots go under the tab
            // itself.
            GameObject content = tab.EndGamePipTally.DiscoveriesContentParent.gameObject;
            tab.PlayerName = Child<TextMeshProUGUI>(content, "PlayerName", true);
            tab.InfoWins = Child<TextMeshProUGUI>(content, "InfoWins", true);
            tab.InfoElo = Child<TextMeshProUGUI>(content, "InfoElo", true);
            tab.NextDiscoveryText = Child<TextMeshProUGUI>(content, "NextDiscoveryText", true);
            tab.GuidePopUpText = Child<TextMeshProUGUI>(content, "GuidePopUpText", true);
            // Thirty sprites, IndexCard1 to IndexCard30, so list index rank - 1 holds the card for
            // that rank.
            tab.IndexCardsSprites = Enumerable.Range(1, 30).Select(rank => Placeholders.Asset<Sprite>("IndexCard" + rank)).ToList();
            // Four spots per discovery kind, named with the kind and 0 to 3.
            tab.WinToHumanDiscovery = Spots(tab.gameObject, "WinToHuman");
            tab.LoseToHumanDiscovery = Spots(tab.gameObject, "LoseToHuman");
            tab.CurrentRankDiscovery = Spots(tab.gameObject, "CurrentRank");
            tab.NextRankDiscovery = Spots(tab.gameObject, "NextRank");
            // Both templates are under the inactive holder.
            tab.DiscoveryGainPrefab = Template<RectTransform>("DiscoveryGain").GetComponent<RectTransform>();
            tab.DiscoveryLostPrefab = Template<RectTransform>("DiscoveryLost").GetComponent<RectTransform>();
        }

        private static List<RectTransform> Spots(GameObject parent, string name)
        {
            // Spots name0 to name3, each with a Tick child that starts hidden.
            return Enumerable.Range(0, 4).Select(i =>
            {
                RectTransform spot = Child<RectTransform>(parent, name + i, true);
                Child(spot.gameObject, "Tick", true).SetActive(false);
                return spot;
            }).ToList();
        }

        // A row of the final scores: the tally reaches its parts by child index (2 name, 3 avatar, 4 rank, 5 pip stack with
        // its transfer pip, 6-9 the traits, population, meat and plant totals, 10 the equals sign, 11 the total).
        private static GameObject NameTemplatePrefab(GameObject parent)
        {
            // The creation order fixes the child indices: Shadow 0, Background 1, PlayerName 2,
            // Avatar 3, Rank 4, Pipstack 5, Traits 6 to PlantFood 9, EqualsSign 10, Total 11,
            // FoodBagSpawnPoint 12. Inserting or moving a child shifts the indices the tally
            // reads.
            GameObject row = Child(s_prefabs, "EndGameNameTemplate", true);
            Child<Image>(row, "Shadow", true);
            Child<Image>(row, "Background", true);
            Child<Text>(row, "PlayerName", true);
            // The avatar is a plain child holding a ColorAvatar grandchild.
            Child<ColorAvatar>(Child(row, "Avatar", true), "ColorAvatar", true);
            Child<Image>(row, "Rank", true);
            // The Pipstack Image holds a TransferPip child, which gets an Image of its own.
            Child<RectTransform>(Child<Image>(row, "Pipstack", true).gameObject, "TransferPip", true).gameObject.AddComponent<Image>();
            foreach (string total in new[] { "Traits", "Population", "MeatFood", "PlantFood" })
                Child<Text>(Child(row, total, true), "Text", true);
            Child<RectTransform>(row, "EqualsSign", true);
            Child<Text>(Child(row, "Total", true), "Text", true);
            // Created last, so it is child 12, after the indices the tally reads.
            Child<RectTransform>(row, "FoodBagSpawnPoint", true);
            return row;
        }

        #endregion

        #region Effects, avatars, timer, input

        /// <summary>
        /// Effect templates, timers, avatars and the arrow effects, all on the controller.
        /// </summary>
        private static void BuildEffects(GameObject root, PlaySpaceController playSpace)
        {
            playSpace.FXPool = Child<FXPool>(root, "FXPool");
            // Each effect is a template under the inactive holder that the FX pool copies.
            playSpace.FXPool.GemNumberFX = Effect<GemNumberFX>("GemNumberFX");
            // The gem-number effect also gets a particle renderer.
            playSpace.FXPool.GemNumberFX.AddComponent<ParticleSystemRenderer>();
            playSpace.FXPool.StarvationFX = Effect<StarvationFX>("StarvationFX");
            playSpace.FXPool.NewPopFX = Effect<NewPopFX>("NewPopFX");
            playSpace.FXPool.HornsSmashFX = Effect<HornsSmashFX>("HornsSmashFX");
            playSpace.FXPool.TraitPipFX = Effect<TraitPipFX>("TraitPipFX");
            playSpace.FXPool.FoodBagScoreFX = Effect<FoodBagScoreFX>("FoodBagScoreFX");
            playSpace.FXPool.BodySizeModifierFX = Effect<BodySizeModifierFX>("BodySizeModifierFX");
            playSpace.FXPool.BodySizeModifiedTellFX = Effect<BodySizeModifiedTellFX>("BodySizeModifiedTellFX");
            playSpace.TurnTimer = Child<TurnTimer>(root, "TurnTimer");
            playSpace.MusicSync = Child<PlaySpaceMusicSync>(root, "MusicSync");
            // A new SpeciesAvatarManager with blank sprite lists.
            playSpace.SpeciesAvatars = SpeciesAvatars();
            playSpace.AmbushCroc = Child<AmbushAvatar>(root, "AmbushCroc");
            // Each avatar gets an Animator on its own object.
            playSpace.AmbushCroc.AvatarAnimator = playSpace.AmbushCroc.gameObject.AddComponent<Animator>();
            playSpace.IntelligenceMonkey = Child<IntelligenceAvatar>(root, "IntelligenceMonkey");
            playSpace.IntelligenceMonkey.AvatarAnimator = playSpace.IntelligenceMonkey.gameObject.AddComponent<Animator>();
            // Three idle choices at 0.4, 0.3 and 0.3, summing to 1.
            playSpace.IntelligenceMonkey.IdleAnimationsProbability = new[] { 0.4f, 0.3f, 0.3f };
            playSpace.ArrowSpeciesFeedingFX = Child<ParticleSystem>(root, "ArrowSpeciesFeedingFX");
            playSpace.ArrowSpeciesFeedingFX.gameObject.AddComponent<Animator>();
            playSpace.ArrowFoodCardFX = Child<ParticleSystem>(root, "ArrowFoodCardFX");
            playSpace.ArrowFoodCardFX.gameObject.AddComponent<Animator>();
            // An empty transform used only for its position.
            playSpace.MidpointDealTransform = Child<Transform>(root, "MidpointDeal");
        }

        // A particle effect prefab that the FX pool copies: its script and the particle system it plays.
        private static GameObject Effect<T>(string name) where T : SpeciesFXBase
        {
            // The template under the inactive holder, carrying T.
            GameObject effect = Template<T>(name);
            T fx = effect.GetComponent<T>();
            // The one particle system is added to the template itself.
            fx.ParticleSystems = new List<ParticleSystem> { effect.AddComponent<ParticleSystem>() };
            // One second.
            fx.SelfDestructTime = 1f;
            return effect;
        }

        /// <summary>
        /// The drag controller and the input controller on one Input object.
        /// </summary>
        private static void BuildInput(GameObject root, PlaySpaceController playSpace, Camera camera)
        {
            GameObject input = Child(root, "Input");
            DragController drag = input.AddComponent<DragController>();
            drag.MainCamera = camera;
            drag.PlaySpaceController = playSpace;
            playSpace.DragController = drag;
            EvoInputController controller = input.AddComponent<EvoInputController>();
            // The input controller's uiController is the drag controller.
            controller.uiController = drag;
            // Needs BuildCanvas to have set UIController.
            controller.mobileUI = playSpace.UIController.MobileUI;
        }

        /// <summary>
        /// Each list made by Sprites holds this many sprites.
        /// </summary>
        public const int AvatarCount = 12;

        // The players' avatars and colours: blank sprites named after their index.
        public static PlayerAvatarManager AvatarManager()
        {
            // A fresh instance on every call, never shared between callers.
            var manager = ScriptableObject.CreateInstance<PlayerAvatarManager>();
            manager.PlayerSprites = Sprites("Avatar");
            // Eight colours whose red part rises by 0.1: i = 0 gives 0.2 and i = 7 gives 0.9. The
            // secondary colours run from 0.1 to 0.8.
            manager.PrimaryColors = Enumerable.Range(0, 8).Select(i => new Color(0.2f + i * 0.1f, 0.6f, 0.9f)).ToList();
            manager.SecondaryColors = Enumerable.Range(0, 8).Select(i => new Color(0.1f + i * 0.1f, 0.4f, 0.6f)).ToList();
            // The AI opponents' avatars by personality and colours by difficulty (private serialized lists)
            var personalities = Enum.GetValues(typeof(Core.API.AIPersonality)).Cast<Core.API.AIPersonality>().ToList();
            var difficulties = Enum.GetValues(typeof(Core.API.AIDifficulty)).Cast<Core.API.AIDifficulty>().ToList();
            // Every AI colour is white (primary) or black (secondary), one per difficulty.
            var fields = new Dictionary<string, object>
            {
                { "_aiPersonalities", personalities },
                { "_aiSprites1", personalities.Select(p => Placeholders.Asset<Sprite>("AI" + p + "1")).ToList() },
                { "_aiSprites2", personalities.Select(p => Placeholders.Asset<Sprite>("AI" + p + "2")).ToList() },
                { "_aiSprites3", personalities.Select(p => Placeholders.Asset<Sprite>("AI" + p + "3")).ToList() },
                { "_aiDifficulties", difficulties },
                { "_aiPrimaryColors", difficulties.Select(d => Color.white).ToList() },
                { "_aiSecondaryColors", difficulties.Select(d => Color.black).ToList() },
            };
            // Private fields: GetField returns null for a name that does not exist, and SetValue
            // then throws.
            foreach (KeyValuePair<string, object> field in fields)
                typeof(PlayerAvatarManager).GetField(field.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, field.Value);
            // Called by hand after the reflected assignments, as the serializer would after
            // loading.
            manager.OnAfterDeserialize();
            return manager;
        }

        /// <summary>
        /// Nine sprite lists of AvatarCount sprites each.
        /// </summary>
        private static SpeciesAvatarManager SpeciesAvatars()
        {
            var manager = ScriptableObject.CreateInstance<SpeciesAvatarManager>();
            manager.CarnivoreSprites = Sprites("Carnivore");
            manager.CarnivoreVariantOneSprites = Sprites("CarnivoreVariantOne");
            manager.CarnivoreVariantTwoSprites = Sprites("CarnivoreVariantTwo");
            manager.CarnivoreVariantThreeSprites = Sprites("CarnivoreVariantThree");
            manager.OmnivoreSprites = Sprites("Omnivore");
            manager.OmnivoreVariantOneSprites = Sprites("OmnivoreVariantOne");
            manager.OmnivoreVariantTwoSprites = Sprites("OmnivoreVariantTwo");
            manager.OmnivoreVariantThreeSprites = Sprites("OmnivoreVariantThree");
            manager.OutlineSprites = Sprites("Outline");
            return manager;
        }

        /// <summary>
        /// Names run from name0 to name11.
        /// </summary>
        private static List<Sprite> Sprites(string name) =>
            Enumerable.Range(0, AvatarCount).Select(i => Placeholders.Asset<Sprite>(name + i)).ToList();

        /// <summary>
        /// At y = 30, rotated 90 degrees about x, the camera looks down -y, with +z toward the
        /// screen's top and +x to the right.
        /// </summary>
        private static Camera MainCamera()
        {
            var go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.transform.position = new Vector3(0f, 30f, 0f);
            go.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            return go.AddComponent<Camera>();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Created and switched off at once, before anything is attached.
        /// </summary>
        private static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// worldPositionStays false keeps the child's local transform at identity under its parent.
        /// The rect flag creates the object with a RectTransform in place of Transform.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, bool rect = false)
        {
            var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// For Selectable types an Image is added first. Transform and RectTransform return the
        /// object's own transform instead of adding one. Asking for RectTransform without rect =
        /// true fails the cast.
        /// </summary>
        private static T Child<T>(GameObject parent, string name, bool rect = false) where T : Component
        {
            GameObject go = Child(parent, name, rect);
            if (typeof(UnityEngine.UI.Selectable).IsAssignableFrom(typeof(T))) go.AddComponent<Image>();
            return typeof(T) == typeof(Transform) || typeof(T) == typeof(RectTransform) ? (T)(Component)go.transform : go.AddComponent<T>();
        }

        // An object the pointer can hit: a box collider on the given layer.
        private static GameObject Collider(GameObject parent, string name, string layer, Vector3 size)
        {
            // LayerMask.NameToLayer returns -1 for a name that is not a defined layer.
            GameObject go = Child(parent, name);
            go.layer = LayerMask.NameToLayer(layer);
            // The box is centred on the object at its local origin.
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        // A prefab that the game's pools Instantiate: a template kept under the inactive prefabs' holder.
        private static GameObject Template<T>(string name) where T : Component
        {
            // Only a RectTransform template is created with a RectTransform.
            return Child<T>(s_prefabs, name, typeof(T) == typeof(RectTransform)).gameObject;
        }

        #endregion
    }
}
