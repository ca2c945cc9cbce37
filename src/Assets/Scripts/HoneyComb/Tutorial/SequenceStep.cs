using System.Collections.Generic;
using UnityEngine;

namespace EvoSequence
{
	/// <summary>
	/// Data for one tutorial step. All fields are plain public values read by other code.
	/// </summary>
	[System.Serializable]
	public class SequenceStep :  ScriptableObject
	{
		/// <summary>
		/// Whether or not this sequence step has demo specific language.
		/// If it does, it will load the non-demo lines when not in demo.
		/// </summary>
		public bool 						HasDemoSpecificLanguage;

		/// <summary>
		/// Each index of TextLines correlate with a line that the guide should speak.
		/// before switching to the next line.
		/// </summary>
		public List<string>					TextLines;

		public List<string>					DemoLines;

		/// <summary>
		/// Each index correlate with the TextLines, this is the time we add.
		/// It will ALWAYS be 0 for the first line.
		/// </summary>
		public List<float>					TextDelays;

		/// <summary>
		/// What expression to show when the guide initially exhibits this step.
		/// </summary>
		public GuideExpression				ShownExpression;

		public bool							IsGuideCenter;
		public bool							IsGuideCenterOnFailure;

		public bool							HasCondition;
		/// <summary>
		/// Will advance a certain amount of time
		/// </summary>
		public bool							AdvanceOnTimer;
		public float						TimeToAdvance;
		
		/// <summary>
		/// Will advance on a phase change, moving to the next step after a phase change
		/// </summary>
		public bool							AdvanceOnPhaseChange;
		public bool							AdvanceOnUIReadyForPhase;
		public bool 						AdvanceOnRoundChange;

		/// <summary>
		/// Allows the user to confirm that the pond is in the state that they wish.
		/// </summary>
		public bool 						EnableConfirmButton;
		/// <summary>
		/// Allows the user to undo commands made in this step / current phase
		/// </summary>
		public bool							EnableUndoButton;

		/// <summary>
		/// Whether or not to evaluate when the user presses confirm.
		/// </summary>
		public bool							EvaluateConditionOnConfirm;

		/// <summary>
		/// Sets the amount of actions allowed to be equal to the number of cards left in the hands
		/// </summary>
		public bool							ActionsAllowedEqualsHandSize;

		/// <summary>
		/// The amount of actions to allow when the confirm is clicked.
		/// If ActionsAllowedEqualsHandSize is set to true, this value will be ignored.
		/// </summary>
		public int							NumberOfActionsAllowed;

		/// <summary>
		/// What conditions must be met before showing the guide pressed positive text.
		/// </summary>
		public List<ISequenceCondition>		Conditions;

		
		/// <summary>
		/// Whether or not to clear the stack that keeps track of what actions that the player can undo
		/// </summary>
		public bool							ClearUndoStackOnCompletion;

		/// <summary>
		/// Whether or not to tell the TraitPlayManager that the trait play is done if on trait playing phase.
		/// </summary>
		public bool							EndTraitPlayOnCompletion;

		/// <summary>
		/// Whether or not step should cause phase progression to halt when it is reached.
		/// </summary>
		public bool							HaltPhaseProgression;

		/// <summary>
		/// Show this expression when the user gets something incorrect
		/// </summary>
		public GuideExpression				FailExpression;

		public float						FailTimeAdvance;

		public int							StepsToUndoOnFailure;

		/// <summary>
		/// Whether or not to have an animation for this step
		/// </summary>
		public bool							HasAnimation;

		public bool							HasArrowAnimation;
		public Vector2 						ArrowAnchorMin;
		public Vector2 						ArrowAnchorMax;
		public Vector3 						ArrowPosition;
		public Vector2 						ArrowSize;
		public float 						ArrowRotation;

		public bool							HasCardAnimation;
		public float						CardAnimationDelay;
		public string						CardAnimationTrigger;

		public bool							HasCircleAnimation;
		public Vector2 						CircleAnchorMin;
		public Vector2 						CircleAnchorMax;
		public Vector3 						CirclePosition;
		public Vector2 						CircleSize;

		public bool							HasCrossOutAnimation;
		public Vector2 						CrossOutAnchorMin;
		public Vector2 						CrossOutAnchorMax;
		public Vector3 						CrossOutPosition;
		public Vector2 						CrossOutSize;

		/// <summary>
		/// The delay before the fx plays
		/// </summary>
		public float						DelayBeforeFX;

		public bool							HasGlowAnimation;

		public bool							HasBadgeGlowAnimation;
		public bool							HasBodySizeGlowAnimation;
		public bool							HasNewSpeciesGlowAnimation;

		public TutorialFX					HasFX;
		public bool							HasPopulationGlowAnimation;
		public bool							HasTraitGlowAnimation;


		public bool							HasOption;
		public List<string>					OptionTexts;
		public List<string>					OptionDemo;
		public List<int>					OptionSequenceToLoad;
		public List<bool>					OptionLoadImmediate;

		public bool							HasTextInput;

		public bool							HasTooltip;
		public string						TooltipText;
		public Vector2						TooltipBoxAnchoredPosition;
		public Vector2						TooltipArrowAnchoredPosition;
		public float 						TooltipArrowRotation;


		public bool							HasFeedingArrowAnimation;
		public bool							HasFoodArrowAnimation;

		public bool							OverrideButtons;

		/// <summary>
		/// Replaces null lists with empty ones and keeps existing contents, so readers can iterate
		/// them without null checks. It runs on every enable, including freshly created assets.
		/// </summary>
		public void OnEnable()
		{
			if (TextLines == null)
			{
				TextLines = new List<string>();
			}

			if (DemoLines == null)
			{
				DemoLines = new List<string>();
			}

			if (TextDelays == null)
			{
				TextDelays = new List<float>();
			}

			if (Conditions == null)
			{
				Conditions = new List<ISequenceCondition>();
			}
			
			if (OptionTexts == null)
			{
				OptionTexts = new List<string>();
			}
			
			if (OptionDemo == null)
			{
				OptionDemo = new List<string>();
			}
			
			if (OptionSequenceToLoad == null)
			{
				OptionSequenceToLoad = new List<int>();
			}

			if (OptionLoadImmediate == null)
			{
				OptionLoadImmediate = new List<bool>();
			}

			// Applied on every enable, so the step stays out of the hierarchy and inspector
			// whatever flags were saved.
			hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
		}
	}
}
