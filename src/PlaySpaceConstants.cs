/*
 * Central table of play-space tuning values: positions, scales, durations and delays, colours,
 * shader property names, layer names and indices, and compile-time flags. The const entries are
 * copied into calling code when it compiles, so changing one needs every assembly that uses it
 * rebuilt; the Vector3 and Color32 entries cannot be const and are static fields read at run time
 * instead.
 */
using UnityEngine;

namespace Evo.PlaySpace
{
    public static class PSConstants
    {
        //---- Cards and Hand ------------
        public static Vector3 CARD_DEAL_ANIMATION_POS = new Vector3(-12.5f, 3f, 12.5f);
        /// <summary>
        /// A factor below 1, so it shrinks what it multiplies: 20 times 0.35 gives 7.
        /// </summary>
        public const float CARD_ZOOM_OUT_MULTIPLIER = 0.35f;
        public const float  CARD_DISTANCE_FROM_CAMERA = 29f;
        public const float CARD_DRAG_DISTANCE_FROM_GROUND = 2f;
        public const float CARD_ZOOM_IN_OUT_DURATION = 0.1f;
        /// <summary>
        /// Zero, so adding this offset during a touch drag leaves the Y coordinate unchanged.
        /// </summary>
        public const float CARD_Y_DRAG_OFFSET_FOR_TOUCH = 0;
        public const float ARROW_Y_OFFSET = 2.5f;
        public const float BADGE_Y_OFFSET_FOR_WH_FEEDING = 1.5f;
        public const float BADGE_Y_DROP_HEIGHT = 40f;
        /// <summary>
        /// A count stored as a float; comparing it with an int count still works because the int is
        /// widened to float, so 4 == 4f holds.
        /// </summary>
        public const float BADGES_COUNT_FOR_SCALED_VERSION = 4;
        public const int RAYCAST_LENGTH = 50;
        /// <summary>
        /// Up to four cards meet this limit for the local player; a fifth card is the first to
        /// exceed it.
        /// </summary>
        public const int MAX_CARDS_WITHOUT_OVERLAP_LOCAL_PLAYER = 4;
        public const float BADGE_PARABOLA_MAX_HEIGHT = 0.5f;
        public const float PIP_PARABOLA_MAX_HEIGHT = 0.5f;

        //---- Hotspots  ------------
        public const float HOTSPOT_TRAIT_BLOW_UP_SCALE = 1.25f;
        /// <summary>
        /// At 1.8 this enlarges more than the trait blow-up scale of 1.25 just above it: a size of
        /// 1 becomes 1.8 rather than 1.25.
        /// </summary>
        public const float HOTSPOT_POP_BS_GEMS_BLOW_UP_SCALE = 1.8f;
        public const float HOTSPOT_SCALING_DURATION = 0.25f;
        public const float HOTSPOT_TRANSLATION_X_OFFSET = 0.2f;
        public const float HOTSPOT_TRANSLATION_Y_OFFSET = 0.3f;
        public const float HOTSPOT_TRANSLATION_Z_OFFSET = 0.3f;
        /// <summary>
        /// Against the 0.5 original scale, 0.6 is a 20 percent enlargement, since 0.6 / 0.5 = 1.2.
        /// </summary>
        public const float HOTSPOT_NEW_SPECIES_SCALE = 0.6f;
        public const float HOTSPOT_NEW_SPECIES_ORIGINAL_SCALE = 0.5f;

        //---- FX  ------------
        public static Color32 CARD_GLOW_COLOR_GREEN = new Color32(0, 170, 0, 255);
        /// <summary>
        /// Color32 channels run from 0 to 255, so an alpha of 255 is fully opaque.
        /// </summary>
        public static Color32 CARD_GLOW_COLOR_WHITE = new Color32(255, 255, 255, 255);
        public static Color32 CARD_GLOW_COLOR_RED = new Color32(255, 0, 0, 255);
        public static Color32 CARD_GLOW_COLOR_YELLOW = new Color32(255, 255, 0, 255);

        //---- Feeding ------------
        public const int FOUR_PI = 720; // not exactly but yes
        public const float FEEDING_CARNIVORE_REPEAT_ATTACK_SPEED_MULT = 1.5f;
        public const float EXTINCTION_BY_CARNIVORE_SPEED_MULTIPLIER = 1.25f;
        public const float INTELLIGENT_CARNIVORE_READY_TO_ATTACK_HEIGHT_OFFSET = 1f;
        public const float CARNIVORE_FEEDING_ANIMATION_READY_TO_ATTACK_HEIGHT_OFFSET = 2f;
        public const float AUTO_FEED_SPEED_MULTIPLIER = 1.5f;

        //---- Pips/Food etc ------------
        public const float CARD_DEAL_MID_POINT_DURATION = 0.15f;
        /// <summary>
        /// If a deal runs the mid-point leg and then this leg one after the other, one card travels
        /// for 0.15 + 0.3 = 0.45.
        /// </summary>
        public const float CARD_DEAL_DESTINATION_DURATION = 0.3f;
        public const float DELAY_BETWEEN_CARD_DEALINGS = 0.15f;
        public const float DELAY_BETWEEN_PIPS_FLYING_TO_FOOD_BAG = 0.25f;
        public const float PIPS_FLYING_TO_FOOD_BAG_UPWARD_TWEEN_DURATION = 0.35f;
        public const float PIPS_FLYING_TO_FOOD_BAG_SNAP_DURATION = 0.3f;
        public const float PIP_FLYING_DELAY_BEFORE_SNAP = 0.75f;
        /// <summary>
        /// The normal snap delay and both game-end variants are all 0.75, so they behave alike
        /// until one of them is changed.
        /// </summary>
        public const float PIP_FLYING_DELAY_BEFORE_SNAP_GAME_END_FOOD = 0.75f;
        public const float PIP_FLYING_DELAY_BEFORE_SNAP_GAME_END_TRAIT_POP = 0.75f;
        public const float PIP_INDIVIDUAL_SPEED_MULTIPLIER = 0.75f;
        public const float SCORE_THIS_ROUND_DISPLAY_TIME = 2f; // seconds
        public static Color32 COLOR_GREEN = new Color32(70, 143, 51, 255);
        public static Color32 COLOR_YELLOW = new Color32(255, 250, 101, 255);
        public static Color32 COLOR_RED = new Color32(255, 56, 70, 255);
        public static Color32 PIP_COLOR_SILVER = new Color32(179, 176, 174, 255);
        public static Color32 PIP_COLOR_BRONZE = new Color32(119, 93, 58, 255);
        public const float PIP_NORMAL_SCALE = 0.9f;
        /// <summary>
        /// 0.75 is about 83 percent of the 0.9 normal pip scale, since 0.75 / 0.9 ≈ 0.83.
        /// </summary>
        public const float PIP_ON_TRAIT_SCALE = 0.75f;
        public const float NAMEPLATE_ROUND_END_ADDITIONAL_DISPLAY_TIME = 0.5f; // seconds

        //---- Trait Pulse after Popping Pips ------------
        public const float TRAIT_PULSE_AXIS_OFFSET = 1.25f;
        public const float TRAIT_PULSE_TOP_Z_AXIS_OFFSET = -1.1f;
        public const float TRAIT_PULSE_SCALE = 2f;
        /// <summary>
        /// The parent pulse scale of 2.25 sits just above the trait pulse scale of 2.
        /// </summary>
        public const float TRAIT_PULSE_PARENT_SCALE = 2.25f;
        public const float TRAIT_PULSE_DURATION = 0.15f;
        public const float TRAIT_PULSE_STAY_SCALED_DURATION = 1.1f;

        //---- Popping Trait Hex with Starvation ------------
        public const float POP_LOSS_STARVATION_HIGHLIGHT_OFF_DURATION = 0.5f;
        public const float POP_LOSS_STARVATION_FX_DURATION = 2.5f;
        public const float POP_LOSS_STARVATION_EXTINCTION_DURATION = 1f;
        public const float CARNIVORE_EXTINCTION_BY_HORNS_ANIMATION_Y_OFFSET = 2f;

        //---- Popping Population Hex with Starvation ------------
        public static Color32 COLOR_SILVER_CARD_TIGHT_FX = new Color32(150, 157, 168, 65);

        /// <summary>
        /// The tight-FX silver declared just above has alpha 65, about 25 percent opacity (65 / 255
        /// ≈ 0.25), while this silver is opaque.
        /// </summary>
        public static Color32 COLOR_SILVER = new Color32(120, 127, 138, 255);
        public static Color32 COLOR_BADGE_FEEDING_RED = new Color32(200, 0, 0, 255);
        public static Color32 COLOR_BADGE_FEEDING_RED_TIGHT_FX = new Color32(215, 0, 0, 255);

		/// <summary>
		/// Includes a leading space, so appending it to "Player" yields "Player AI".
		/// </summary>
		public const string SUFFIX_AI = " AI";

		// Shader Properties
		public const string PROPERTY_DISSOLVE = "_DissolveAmount";
        /// <summary>
        /// Shader property names must match the names declared in the shader exactly, leading
        /// underscore and case included.
        /// </summary>
        public const string PROPERTY_BASE_TEXTURE = "_BaseTexture";
        public const string PROPERTY_TRANSPARENCY = "_Transparency";
        public const string PROPERTY_HIGHLIGHTING = "_Highlighting";

        public const float SPECIES_HIGHLIGHT_VALUE = 0.6f;
        public const float CARD_HIGHLIGHT_VALUE = 0.4f;

        //---- Placement ------------
        public const string LAYER_DROPPABLE = "Droppable";
		/// <summary>
		/// These are layer names, unlike the integer layer indices below; a name becomes an index
		/// only through a lookup such as LayerMask.NameToLayer.
		/// </summary>
		public const string LAYER_SELECTABLE = "Selectable";
		public const string LAYER_SELECTED = "Selected";
        public const string LAYER_FOOD_DROPPABLE = "FoodDroppable";
	    /// <summary>
	    /// Index 0 is Unity's built-in Default layer; layer indices run from 0 to 31.
	    /// </summary>
	    public const int LAYER_DEFAULT = 0;
		/// <summary>
		/// As a layer mask bit, layer 21 is 1 &lt;&lt; 21 = 2097152.
		/// </summary>
		public const int LAYER_WORLDLAYER = 21;

        //---- Popping Card and Trait Behaviors ------------

        public const float CARD_TRAIT_PLAY_TRANSLATION_BEFORE_SWIRLING_DURATION = 0.4f;
        public const float CARD_TRAIT_PLAY_TRANSLATION_BEFORE_SWIRLING_OFFSET = 1f;
        public const float CARD_TRAIT_PLAY_SWIRLING_DURATION = 0.7f;
        public const float CARD_TRAIT_PLAY_DELAY_BEFORE_SWIRL = 0.1f;
        public const float CARD_TRAIT_PLAY_ADD_TRAIT_LP_DURATION = 0.25f;
        public const float CARD_TRAIT_PLAY_ADD_TRAIT_SMALLER_SCALE = 0.3f;
        /// <summary>
        /// At 1, multiplying a duration by this leaves it unchanged.
        /// </summary>
        public const float NON_LOCAL_PLAYER_TRAIT_PLAY_SPEED_MULT = 1f;

        public const float COLLECT_TRAIT_PIPS_TRAIT_MOVEMENT_DURATION = 0.5f;
        public const float COLLECT_TRAIT_PIPS_TRAIT_HEIGHT = 2.5f;
        /// <summary>
        /// The pip spawn height of 3 sits 0.5 above the trait height of 2.5.
        /// </summary>
        public const float COLLECT_TRAIT_PIPS_PIP_SPAWN_HEIGHT = 3f;
        public const float COLLECT_TRAIT_PIPS_DELAY_BEFORE_FX_AND_ENABLING_PIP = 0.5f;
        public const float COLLECT_TRAIT_PIPS_FX_HEIGHT = 0.4f;
        public const float COLLECT_TRAIT_PIPS_DELAY_BEFORE_TRAITS_GO_DOWN = 0.5f;
        public const float COLLECT_TRAIT_PIPS_DELAY_BETWEEN_EACH_COLLECTION = 0.2f;

        public const float COLLECT_POPULATION_PIPS_POPULATION_GEM_MOVEMENT_DURATION = 0.5f;
        public const float COLLECT_POPULATION_PIPS_POPULATION_GEM_HEIGHT = 2.5f;
        public const float COLLECT_POPULATION_PIPS_PIP_SPAWN_HEIGHT = 3f;
        public const float COLLECT_POPULATION_PIPS_PIP_BLAST_RADIUS = 0.75f;
        public const float COLLECT_POPULATION_PIPS_FX_HEIGHT = 0.4f;
        public const float COLLECT_POPULATION_PIPS_FX_SCALE = 1.5f;
        public const float COLLECT_POPULATION_PIPS_DELAY_BEFORE_GEMS_GO_DOWN = 0.5f;

        public const float POINTS_COLLECTED_NUMBER_MOVEMENT_Z_VALUE = 50f;
        public const float POINTS_COLLECTED_NUMBER_MOVEMENT_DURATION = 3f;
        public const float POINTS_COLLECTED_NUMBER_FADE_OUT_DURATION = 1f;
        public const float POINTS_COLLECTED_NUMBER_FADE_IN_DURATION = 0.5f;
        public const float POINTS_COLLECTED_TEXT_FADE_OUT_DURATION = 1f;
        public const float POINTS_COLLECTED_TEXT_FADE_IN_DURATION = 0.5f;
        /// <summary>
        /// The text fade-in of 0.5, this hold of 1 and the fade-out of 1 add up to 2.5 when run
        /// back to back.
        /// </summary>
        public const float POINTS_COLLECTED_TEXT_DELAY_BEFORE_FADE_OUT = 1f;

        /// <summary>
        /// Vector3 cannot be a C# const, so this is a static field initialised once when the class
        /// is first used.
        /// </summary>
        public static Vector3 PIP_COLLECTED_FOOD_BAG_FX_POSITION_OFFSET = new Vector3(0f, 0.05f, 0.85f);
        public const float PIP_COLLECTED_FOOD_BAG_ANIMATION_DELAY = 0.2f;
        public const float PIP_COLLECTED_FOOD_BAG_FX_SMALLER_SCALE = 0.25f;
        public const float FOOD_BAG_DELAY_BEFORE_HIDE = 1f;
		
		// Card Animation
		public const string ARROW_ANIMATION = "ArrowUvAnim";

		// Body Size Modifier
        public static Vector3 BODYSIZE_MODIFIED_POSITION_OFFSET = new Vector3(0f, 0.15f, 0f);
        public const float BODYSIZE_MODIFIER_ANIMATION_TOTAL_DURATION = 2.5f;
        public const float BODYSIZE_MODIFIER_ANIMATION_DELAY_BEFORE_FIRE_PLUSES = 1f;
        public const float BODYSIZE_MODIFIER_ANIMATION_DELAY_BETWEEN_PLUSES = 0.1f;
        public const float BODYSIZE_MODIFIER_ANIMATION_DELAY_BEFORE_UPDATE_NUMBER_ON_GEM = 1f;

        // Testing
        public const bool IS_SCOTTS_SPECIAL_MACHINE = false;
        public const bool USE_SPOTLIGHT = true;
        public const bool USE_SPOTLIGHT_SINGLE_PLAYER = false;
        public const float SPOTLIGHT_INTESITY = 14f;
        public const float MAIN_LIGHT_INTENSITY_WHEN_SPOTLIGHT_ON = 0.1f;

        public const bool TURN_BANKING_ON = false;

        public const float NEW_POP_FX_LOCAL_Y_OFFSET = 0.25f;
        public const float NEW_POP_FX_LOCAL_Z_OFFSET = 0.1f;

        public const float TUTORIAL_GUIDE_TEXT_PAPER_TWEEN_DURATION = 0.2f;
        public const float NAMEPLATE_IN_DURATION = 0.5f;
        public const float NAMEPLATE_IN_ANIMATION_STARTING_POSITION = 7f;
        public const float HUD_IN_LEFT_RIGHT_DELAY = 0.3f;
        /// <summary>
        /// Measured from a common start, the left, top and right nameplate delays of 0.5, 0.7 and
        /// 0.9 bring them in left first, then top, then right.
        /// </summary>
        public const float LEFT_NP_DELAY = 0.5f;
        public const float RIGHT_NP_DELAY = 0.9f;
        public const float TOP_NP_DELAY = 0.7f;
        public const float RIGHT_SLIDING_NP_DELAY = 2.4f;
        public const float TOP_SLIDING_NP_DELAY = 1.2f;

        public const float DELAY_BEFORE_AUTO_SWITCH_TO_DISCOVERY_TAB = 5f;
        public const float DELAY_FOR_GUIDE_SPECIES_AVATAR_UNLOCK_BOX_ON_SCREEN = 3f;
        public const float GUIDE_SPECIES_AVATAR_UNLOCK_BOX_APPEAR_DISAPPEAR_DURATION = 0.5f;

        public const float TOOLTIP_INTELLIGENCE_DELAY = 0.25f;
        public const float TOOLTIP_INTELLIGENCE_X_OFFSET = 2f;
        public const float TOOLTIP_INTELLIGENCE_Y_OFFSET = -11f;
        /// <summary>
        /// The zoomed-in Y offset of -55 is five times the -11 used otherwise.
        /// </summary>
        public const float TOOLTIP_INTELLIGENCE_Y_OFFSET_ZOOMED_IN = -55f;

        public const string TOOLTIP_INTELLIGENCE_TERM = "Tooltip_Intelligence";

        public const float TOOL_TIP_SCALE_MULTIPLIER_WHEN_ZOOMED_IN_MOBILE = 1.35f;

    }
}
