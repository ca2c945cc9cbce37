/*
 * Scores the Symbiosis trait card for the AI. The overrides compare a species' body size with its
 * right-hand neighbour, because the defense counts as active only when that neighbour is strictly
 * larger. Tuning getters combine each public field with the base module's value when one exists.
 * The overrides then feed body-size, defense, new-species, probability and No Action scores.
 * Intelligence on the attacker, or in hand, is treated as cancelling the defense, and many
 * branches apply only to the intermediate AI.
 */
using Core.API;
using Evo;
using UnityEngine;

namespace AI
{
    public sealed class SymbiosisAIModule : BaseCardAIModule, ICardAIModule
    {
        public float BodySizeActivate;

        public float BodySizeDeactivate;

        public float BodySizeValue;

        public float CardPenalty;

        // The value of this element when applying defense multipliers. Intermediate AI will not value this, since it will be providing defense (replacing a defense trait).
        public float CarnivoreWeight;

        // The value of the defense. This is offset by the card penalty for having to discard a card if the neighbor is smaller.
        public float DefenseValue;

        // The value of the Symbiosis being inactive on the defenseless species.
        public float InactiveTraitPenalty;

        public float NewSpeciesValue;

        // Prefer to play any other card when the score was equal. Since No Action requires a discard of the card, the score received needs to be higher than the No Action.
        public float NoActionValue;

        // Base probability (%) of enhanced defense multipliers when species has Face-down Symbiosis
        public float ProbabilityDefended;

        // The value of having Symbiosis active.
        public float TraitActive;

        // The value of having this trait in general to defend against carnivores, even when inactive.
        public float TraitValue;

        public float BodySizeActivateProperty
        {
            // If there is no base module, the getter returns the field alone; otherwise it returns
            // the base module's value plus this field. The getters below follow the same rule.
            get { return AIModule.BaseAIModule == null ? BodySizeActivate : AIModule.BaseAIModule.SymbiosisModule.BodySizeActivate + BodySizeActivate; }
        }

        public float BodySizeDeactivateProperty
        {
            get { return AIModule.BaseAIModule == null ? BodySizeDeactivate : AIModule.BaseAIModule.SymbiosisModule.BodySizeDeactivate + BodySizeDeactivate; }
        }

        public float BodySizeValueProperty
        {
            get { return AIModule.BaseAIModule == null ? BodySizeValue : AIModule.BaseAIModule.SymbiosisModule.BodySizeValue + BodySizeValue; }
        }

        public float CardPenaltyProperty
        {
            get { return AIModule.BaseAIModule == null ? CardPenalty : AIModule.BaseAIModule.SymbiosisModule.CardPenalty + CardPenalty; }
        }

        public float CarnivoreWeightProperty
        {
            get { return AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.SymbiosisModule.CarnivoreWeight + CarnivoreWeight; }
        }

        public float DefenseValueProperty
        {
            get { return AIModule.BaseAIModule == null ? DefenseValue : AIModule.BaseAIModule.SymbiosisModule.DefenseValue + DefenseValue; }
        }

        public float InactiveTraitPenaltyProperty
        {
            get { return AIModule.BaseAIModule == null ? InactiveTraitPenalty : AIModule.BaseAIModule.SymbiosisModule.InactiveTraitPenalty + InactiveTraitPenalty; }
        }

        public float NewSpeciesValueProperty
        {
            get { return AIModule.BaseAIModule == null ? NewSpeciesValue : AIModule.BaseAIModule.SymbiosisModule.NewSpeciesValue + NewSpeciesValue; }
        }

        public float NoActionValueProperty
        {
            get { return AIModule.BaseAIModule == null ? NoActionValue : AIModule.BaseAIModule.SymbiosisModule.NoActionValue + NoActionValue; }
        }

        public float ProbabilityDefendedProperty
        {
            get { return AIModule.BaseAIModule == null ? ProbabilityDefended : AIModule.BaseAIModule.SymbiosisModule.ProbabilityDefended + ProbabilityDefended; }
        }

        public float TraitActiveProperty
        {
            get { return AIModule.BaseAIModule == null ? TraitActive : AIModule.BaseAIModule.SymbiosisModule.TraitActive + TraitActive; }
        }

        public float TraitValueProperty
        {
            get { return AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.SymbiosisModule.TraitValue + TraitValue; }
        }

        public override string CardType { get { return "Symbiosis"; } }

        /// <summary>
        /// Only the advanced and intermediate AI score body size here; every other level returns 0.
        /// </summary>
        public override float GetBodySizeScore(ISpecies species)
        {
            float score = 0;

            if (AIModule.IsAdvanced || AIModule.IsIntermediate)
            {
                ISpecies speciesToLeft = species.GetSpeciesToLeft();
                ISpecies speciesToRight = species.GetSpeciesToRight();

                if (speciesToLeft != null)
                {
                    // If the AI holds a Symbiosis card, has more than one card, and the left
                    // neighbour has the same body size, growing this species would let that
                    // neighbour's Symbiosis work. The bonus is only given when the neighbour's
                    // defense is at or below the threshold.
                    if (AIModule.AIPlayer.HasCardWithType("Symbiosis") &&
                        AIModule.AIPlayer.CardsInHand.Count > 1 &&
                        speciesToLeft.BodySize == species.BodySize)
                    {
                        float speciesDefense = AIModule.GetSpeciesScoresheet(speciesToLeft).DefenseScore;

                        if (speciesDefense <= AIModule.DefenseThresholdProperty)
                        {
                            score += BodySizeValueProperty;
                        }
                    }
                }

                if (speciesToLeft != null && speciesToLeft.HasTrait("Symbiosis"))
                {
                    // An equal-sized species to the right of a Symbiosis holder is one size step
                    // away from activating it.
                    if (species.BodySize == speciesToLeft.BodySize)
                    {
                        score += BodySizeActivateProperty;
                    }
                }
                else if (species.HasTrait("Symbiosis"))
                {
                    // This applies when the species' own Symbiosis already has a right neighbour
                    // at least one size larger. For example, with sizes 2 and 3 the deactivate
                    // value is added, because growing would lose the gap.
                    if (speciesToRight != null && speciesToRight.BodySize - species.BodySize >= 1)
                    {
                        score += BodySizeDeactivateProperty;
                    }
                }
            }

            return score;
        }

        public override int GetCardsToNegateDefense(ISpecies carnivore, ISpecies prey, Card traitInHand, bool addPotentialAttack)
        {
            ISpecies rightSpecies = prey.GetSpeciesToRight();
            // Defense only exists when Symbiosis is face up and the right neighbour is strictly
            // larger; otherwise no cards are needed to negate it.
            if (prey.HasFaceUpTrait("Symbiosis") && rightSpecies != null && rightSpecies.BodySize > prey.BodySize)
            {
                // The number of cards that the player needs to discard to get ineffective defense is entirely based upon whether or not the
                // attacking species has "Intelligence".  All cards besides Intelligence and the trait currently in play need to be
                // discarded to end up generating ineffective defense against "Symbiosis."
                if (carnivore.HasTrait("Intelligence"))
                {
                    return 1;
                }

                // For example, with 5 cards in hand the result is 4.
                return AIModule.AIPlayer.CardsInHand.Count - 1;
            }

            return 0;
        }

        public override float GetCarnivoreTraitWeight(ISpecies species)
        {
            if (AIModule.IsIntermediate)
            {
                return CarnivoreWeightProperty;
            }

            return 0;
        }

        public override float GetCurrentDefenseScore(ISpecies species, bool adjacent)
        {
            ISpecies rightSpecies = species.GetSpeciesToRight();

            // Adjacent lookups get 0, as does a species whose right neighbour is missing or not
            // larger.
            if (!adjacent && species.HasTrait("Symbiosis") && rightSpecies != null && rightSpecies.BodySize > species.BodySize)
            {
                return DefenseValueProperty;
            }

            return 0;
        }

        public override bool GetDefenseActiveForPrey(ISpecies carnivore, ISpecies prey, string traitInHand)
        {
            ISpecies rightSpecies = prey.GetSpeciesToRight();
            if (prey.HasFaceUpTrait("Symbiosis") && rightSpecies != null && rightSpecies.BodySize > prey.BodySize)
            {
                // Intelligence on the carnivore, or an Intelligence card about to be played, makes
                // the defense inactive. A null trait in hand is treated as not Intelligence.
                if (carnivore.HasTrait("Intelligence") || (traitInHand != null && traitInHand.Equals("Intelligence")))
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public override float GetNewSpeciesScore(bool rightSide)
        {
            // Play on the left side
            if (!rightSide)
            {
                // A new species played on the left sits to the left of the current first species,
                // so that species becomes its right neighbour.
                ISpecies speciesToTheRightOfNewSpecies = AIModule.AIPlayer.AllSpecies[0];
                float speciesToTheRightOfNewSpeciesDefenseScore = AIModule.GetSpeciesScoresheet(speciesToTheRightOfNewSpecies).DefenseScore;

                // Play when an existing species has a body size greater than 1 and its defense score is greater than 0
                // This will guarantee a positive strengthening of defense equation
                if (speciesToTheRightOfNewSpecies != null && AIModule.AIPlayer.HasCardWithType("Symbiosis")
                    && speciesToTheRightOfNewSpecies.BodySize > 1 && speciesToTheRightOfNewSpeciesDefenseScore > 0)
                {
                    return NewSpeciesValueProperty;
                }

                return 0;
            }
            // Play on the right side
            else if (rightSide)
            {
                // A new species played on the right sits after the current last species, which
                // becomes its left neighbour.
                ISpecies speciesToTheLeftOfNewSpecies = AIModule.AIPlayer.AllSpecies[AIModule.AIPlayer.AllSpecies.Count - 1];
                float speciesToTheLeftOfNewSpeciesDefenseScore = AIModule.GetSpeciesScoresheet(speciesToTheLeftOfNewSpecies).DefenseScore;

                // Play a species with Symbiosis and there is a species on the left with a defense score that is not defended
                // This will guarantee a positive strengthening of defense equation
                if (speciesToTheLeftOfNewSpecies != null && speciesToTheLeftOfNewSpecies.HasTrait("Symbiosis")
                  && speciesToTheLeftOfNewSpeciesDefenseScore <= 0)
                {
                    return NewSpeciesValueProperty;
                }

                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Always reports a new species as undefended.
        /// </summary>
        public override bool? GetNewSpeciesUndefendedOverride()
        {
            return true;
        }

        public override float GetPotentialDefenseForNewSpecies(bool rightSide)
        {
            if (AIModule.IsIntermediate)
            {
                if (rightSide)
                {
                    return 0;
                }
                else
                {
                    // An Inactive Symbiosis will need to activate to this minimum body atrribute size.
                    int symbiosisBodyActivationLimit = 1;

                    bool shouldPlayNewSpeciesDefense = false;
                    // The intermediate AI only values left-side play when the first species can
                    // end up larger than the new one. A size of 1 qualifies only with more than 2
                    // cards in hand, and any larger size qualifies outright. For example, size 1
                    // with 2 cards returns 0.
                    if (AIModule.AIPlayer.CardsInHand.Count > 2 && AIModule.AIPlayer.AllSpecies[0].BodySize == symbiosisBodyActivationLimit)
                    {
                        shouldPlayNewSpeciesDefense = true;
                    }
                    else if (AIModule.AIPlayer.AllSpecies[0].BodySize > symbiosisBodyActivationLimit)
                    {
                        shouldPlayNewSpeciesDefense = true;
                    }

                    return shouldPlayNewSpeciesDefense ? DefenseValueProperty : 0;
                }
            }

            // AI levels other than intermediate always get the full defense value, on either side.
            return DefenseValueProperty;
        }

        public override float GetProbabilityFaceDownDefended(ISpecies species, bool leftDefended, bool rightDefended, string traitInHand)
        {
            ISpecies rightSpecies = species.GetSpeciesToRight();
            bool probabilityDefended = false;

            if (rightSpecies != null)
            {
                // A species with face-down traits and a larger right neighbour may be holding
                // Symbiosis. The defended flags and the trait in hand are not consulted.
                probabilityDefended = species.FaceDownTraits > 0 && rightSpecies.BodySize > species.BodySize;
            }

            if (probabilityDefended)
            {
                return ProbabilityDefendedProperty;
            }

            // Otherwise returns 1 rather than the tuned value.
            return 1;
        }

        public override float GetTraitDefenseScore(Card trait, ISpecies species, bool discardCalculation)
        {
            float score = GetTraitDefenseScoreRaw(trait, species, discardCalculation);
            // The current defense passed in is taken from this module's own view with adjacent set
            // to false.
            if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, true, GetCurrentDefenseScore(species, false)))
            {
                score *= AIModule.DefenseLackDefenseProperty;
            }

            return score;
        }

        // This contains the original implementation of the "GetTraitDefenseScore" method so that we may use this value elsewhere.
        protected override float GetTraitDefenseScoreRaw(Card trait, ISpecies species, bool discardCalculation)
        {
            float score = 0f;

            // Non-carnivores always get scored, and carnivores only when they need defense from
            // traits; any other species starts at 0.
            if (!species.HasTrait("Carnivore") || IsCarnivoreAndRequiresDefenseFromTraits(species))
            {
                score = TraitValueProperty;

                ISpecies rightSpecies = species.GetSpeciesToRight();
                // This needs an equal-sized right neighbour, a Symbiosis card in hand, more than
                // one card and defense below the threshold (strictly below, unlike the at-or-below
                // check in the body size score).
                if (rightSpecies != null && AIModule.AIPlayer.HasCardWithType("Symbiosis") &&
                    AIModule.AIPlayer.CardsInHand.Count > 1 &&
                    species.BodySize == rightSpecies.BodySize)
                {
                    float speciesDefense = AIModule.GetSpeciesScoresheet(species).DefenseScore;

                    if (speciesDefense < AIModule.DefenseThresholdProperty)
                    {
                        score += TraitActiveProperty;
                    }
                }

                // On the intermediate AI, a strictly larger right neighbour means the trait would
                // be active immediately, so this bonus can stack with the one above.
                if (AIModule.IsIntermediate && !species.HasTrait("Carnivore") && rightSpecies != null && rightSpecies.BodySize > species.BodySize)
                {
                    score += TraitActiveProperty;
                }
                else if (!AIModule.IsIntermediate && rightSpecies != null)
                {
                    // Other levels pay a card penalty per size step the neighbour would need to
                    // gain. For example, body 3 against a neighbour of 2 gives max(3 + 1 − 2, 0) =
                    // 2 penalties, while a neighbour of 4 or more gives none.
                    score -= (Mathf.Max(species.BodySize + 1 - rightSpecies.BodySize, 0) * CardPenaltyProperty);
                }

                // Outside the food card phase, the intermediate AI adds the inactive value
                // whenever there is no right neighbour or it is not larger.
                if (!EvoManager.Instance.EvoAPI.IsFoodCardPhase() && AIModule.IsIntermediate)
                {
                    if (rightSpecies == null || rightSpecies.BodySize <= species.BodySize)
                    {
                        score += InactiveTraitPenaltyProperty;
                    }
                }
            }

            // The species' existing defense is subtracted so only the gain over current defense
            // counts. This step is skipped for discard calculations and for species the
            // intermediate AI treats as undefended.
            if (!discardCalculation && !IsSpeciesUndefendedOnIntermediateAI(species))
            {
                score -= AIModule.GetSpeciesScoresheet(species).DefenseScore;
            }

            return score;
        }

        public override float GetTraitNoActionScore(Card trait)
        {
            float score = 0;

            if (AIModule.IsIntermediate)
            {
                bool enoughCards = AIModule.AIPlayer.CardsInHand.Count > 1;
                bool hasSpeciesWithSymbiosis = false;

                for (int i = 0; i < AIModule.AIPlayer.AllSpecies.Count; i++)
                {
                    ISpecies species = AIModule.AIPlayer.AllSpecies[i];
                    ISpecies rightSpecies = species.GetSpeciesToRight();
                    if (rightSpecies != null)
                    {
                        // Each pair of the AI's neighbouring species is checked: a larger right
                        // neighbour counts, and an equal one counts when more than one card is in
                        // hand. The search stops at the first match.
                        bool speciesHasSymbiosis = rightSpecies.BodySize > species.BodySize || (enoughCards && rightSpecies.BodySize == species.BodySize);
                        if (speciesHasSymbiosis)
                        {
                            hasSpeciesWithSymbiosis = true;
                            break;
                        }
                    }
                }

                // The No Action bonus is only added when no pair of species meets that check;
                // other AI levels always score 0.
                if (!hasSpeciesWithSymbiosis)
                {
                    score += NoActionValueProperty;
                }
            }

            return score;
        }
    }
}
