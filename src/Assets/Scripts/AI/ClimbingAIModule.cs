/*
 * Scores the Climbing trait card for an AI player. Each override answers one question from the
 * card-AI framework: body size value, current and potential defense, attack and defense value of
 * playing the card, no-action value, and what it takes for a carnivore to get past Climbing. It
 * answers by checking Climbing, Carnivore and Intelligence on the species involved and on the
 * board. Every tuning weight is read through a *Property accessor that adds the matching field of
 * AIModule.BaseAIModule.ClimbingModule when a base module exists. Board queries go through
 * Evo.EvoManager.Instance.EvoAPI into the one reusable _climbingSpecies list, and most answers
 * differ when AIModule.IsIntermediate is set.
 */
using System.Collections.Generic;
using Core.API;

namespace AI
{
    /// <summary>
    /// Stateless apart from the scratch list, so results depend only on the arguments, AIModule
    /// state and the board at call time.
    /// </summary>
    public sealed class ClimbingAIModule: BaseCardAIModule, ICardAIModule
    {
        /// <summary>
        /// Raw tuning weights; scoring code reads them only through the matching *Property below,
        /// never directly.
        /// </summary>
        public float BodySizeValue;
        public float CarnivoreActive;
        public float CarnivoreWeight;
        public float CompromisedDefenseValue;
        public float DefenseValue;
        public float NoActionValue;
        public float ProbabilityAttack;
        public float TraitValue;

        /// <summary>
        /// Scratch list shared by every method that queries the board. Each use clears it before
        /// the EvoAPI call so that Count reflects only the current query, and its contents are only
        /// meaningful until the next method refills it.
        /// </summary>
        private List<ISpecies> _climbingSpecies = new List<ISpecies>();


        /// <summary>
        /// With a base module, the base module's raw field is added to this one: base 2 and own 0.5
        /// give 2.5, and no base gives 0.5. Only the base's field is read, not its Property, so
        /// offsets stack one level deep.
        /// </summary>
        public float BodySizeValueProperty => AIModule.BaseAIModule == null ? BodySizeValue : AIModule.BaseAIModule.ClimbingModule.BodySizeValue + BodySizeValue;

        public float CarnivoreActiveProperty => AIModule.BaseAIModule == null ? CarnivoreActive : AIModule.BaseAIModule.ClimbingModule.CarnivoreActive + CarnivoreActive;

        public float CarnivoreWeightProperty => AIModule.BaseAIModule == null ? CarnivoreWeight : AIModule.BaseAIModule.ClimbingModule.CarnivoreWeight + CarnivoreWeight;

        public float CompromisedDefenseValueProperty => AIModule.BaseAIModule == null ? CompromisedDefenseValue : AIModule.BaseAIModule.ClimbingModule.CompromisedDefenseValue + CompromisedDefenseValue;

        public float DefenseValueProperty => AIModule.BaseAIModule == null ? DefenseValue : AIModule.BaseAIModule.ClimbingModule.DefenseValue + DefenseValue;

        public float NoActionValueProperty => AIModule.BaseAIModule == null ? NoActionValue : AIModule.BaseAIModule.ClimbingModule.NoActionValue + NoActionValue;

        public float ProbabilityAttackProperty => AIModule.BaseAIModule == null ? ProbabilityAttack : AIModule.BaseAIModule.ClimbingModule.ProbabilityAttack + ProbabilityAttack;

        public float TraitValueProperty => AIModule.BaseAIModule == null ? TraitValue : AIModule.BaseAIModule.ClimbingModule.TraitValue + TraitValue;

        public override string CardType => "Climbing";


        /// <summary>
        /// Only intermediate AI values body size here, and only for a species that has Climbing
        /// face up or face down (HasTrait, not HasFaceUpTrait).
        /// </summary>
        public override float GetBodySizeScore(ISpecies species)
        {
            float score = 0;
            if (AIModule.IsIntermediate)
            {
                if (species.HasTrait("Climbing"))
                {
                    score = BodySizeValueProperty;
                }
            }
            return score;
        }

        /// <summary>
        /// Yields 0 when the prey shows no face-up Climbing, or when the carnivore already has
        /// Climbing or the card in hand is Climbing. Yields 1 when the carnivore has Intelligence.
        /// Otherwise it yields CardsInHand.Count - 1, so a hand of 5 gives 4 and an empty hand
        /// gives -1. addPotentialAttack is not read.
        /// </summary>
        public override int GetCardsToNegateDefense(ISpecies carnivore, ISpecies prey, Card traitInHand, bool addPotentialAttack)
        {
            if (prey.HasFaceUpTrait("Climbing"))
            {
                if (carnivore.HasTrait("Climbing"))
                {
                    return 0;
                }
                if (traitInHand != null && traitInHand.CardType == "Climbing")
                {
                    return 0;
                }

                if (carnivore.HasTrait("Intelligence"))
                {
                    return 1;
                }

                return AIModule.AIPlayer.CardsInHand.Count - 1;
            }

            return 0;
        }

        /// <summary>
        /// Intermediate AI gives the carnivore weight only if at least one species belonging to
        /// another player shows Climbing face up; otherwise 0.
        /// </summary>
        public override float GetCarnivoreTraitWeight(ISpecies species)
        {
            if (AIModule.IsIntermediate)
            {
                _climbingSpecies.Clear();
                Evo.EvoManager.Instance.EvoAPI.GetOtherPlayerSpeciesWithFaceUpTrait("Climbing", AIModule.AIPlayer, _climbingSpecies);

                if (_climbingSpecies.Count > 0)
                {
                    return CarnivoreWeightProperty;
                }
            }
            return 0;
        }

        /// <summary>
        /// Adjacent queries score 0, because Climbing only defends the species itself.
        /// Non-intermediate AI gets the full DefenseValue. Intermediate AI gets
        /// CompromisedDefenseValue instead as soon as any carnivore on the board shows Climbing,
        /// since such a carnivore ignores the defense (see GetDefenseActiveForPrey).
        /// </summary>
        public override float GetCurrentDefenseScore(ISpecies species, bool adjacent)
        {
            if (!adjacent)
            {
                if (species.HasTrait("Climbing"))
                {
                    if (AIModule.IsIntermediate)
                    {
                        _climbingSpecies.Clear();
                        Evo.EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("Climbing", _climbingSpecies);

                        return _climbingSpecies.Count == 0
                            ? DefenseValueProperty
                            : CompromisedDefenseValueProperty;
                    }

                    return DefenseValueProperty;
                }
            }
            return 0;
        }

        /// <summary>
        /// traitInHand is a trait name compared with exact, case-sensitive Equals. Climbing blocks
        /// only if the prey shows it face up and neither the carnivore nor the named trait supplies
        /// Climbing or Intelligence.
        /// </summary>
        public override bool GetDefenseActiveForPrey(ISpecies carnivore, ISpecies prey, string traitInHand)
        {
            if (prey.HasFaceUpTrait("Climbing"))
            {
                if (carnivore.HasTrait("Climbing") || (traitInHand != null && traitInHand.Equals("Climbing")))
                {
                    return false;
                }

                if (carnivore.HasTrait("Intelligence") || (traitInHand != null && traitInHand.Equals("Intelligence")))
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        public override bool IsPotentialAttackTrait()
        {
            return true;
        }

        /// <summary>
        /// rightSide is not read. Intermediate AI returns 0 while any carnivore shows Climbing face
        /// up, because a new climbing species would then not be protected.
        /// </summary>
        public override float GetPotentialDefenseForNewSpecies(bool rightSide)
        {
            if (AIModule.IsIntermediate)
            {            
                _climbingSpecies.Clear();
                Evo.EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("Climbing", _climbingSpecies);

                return _climbingSpecies.Count == 0 ? DefenseValueProperty : 0;
            }
            
            return DefenseValueProperty;
        }

        /// <summary>
        /// attack and defense are not read; Climbing always enables the probability-of-attack
        /// value.
        /// </summary>
        public override bool GetProbabilityAttackEnabled(int attack, int defense)
        {
            return true;
        }

        public override float GetProbabilityAttackValue()
        {
            return ProbabilityAttackProperty;
        }

        /// <summary>
        /// When this is a discard calculation or the AI is not intermediate, the score scales with
        /// the number of species showing Climbing face up. For a discard that count is used as is;
        /// otherwise one is added for the species about to receive the card. With 2 such species
        /// and TraitValue 1.5, a discard scores 3 and a play scores 4.5.
        /// </summary>
        public override float GetTraitAttackScore(Card trait, ISpecies species, bool discardCalculation)
        {
            float attackScore = 0;
            
            if (discardCalculation || !AIModule.IsIntermediate)
            {
                _climbingSpecies.Clear();
                Evo.EvoManager.Instance.EvoAPI.GetAllSpeciesWithFaceUpTrait("Climbing", _climbingSpecies);
                int numSpecies = discardCalculation ? _climbingSpecies.Count : _climbingSpecies.Count + 1;
                attackScore = numSpecies * TraitValueProperty;
            }
            else
            {
                // Here IsIntermediate is always true, since this is the else branch. The card
                // scores only if the species is a carnivore keeping its Carnivore trait, or the AI
                // holds a Carnivore card. A carnivore species also gets CarnivoreActive on top of
                // TraitValue and the carnivore module's maintenance value.
                if ((species.IsCarnivore() && !IsGoingToDiscardTrait(species, "Carnivore")) || (AIModule.AIPlayer.HasCardWithType("Carnivore") && AIModule.IsIntermediate))
                {
                    if (species.IsCarnivore())
                    {
                        attackScore += CarnivoreActiveProperty;
                    }
                    attackScore += TraitValueProperty;
                    attackScore += AIModule.CarnivoreAIModule.EvaluateCarnivoreMaintenance(species, "Climbing", true, false);
                }
            }

            // The base helper is given this module's current non-adjacent defense for the species.
            // When it decides the species is undefended, the attack score is scaled by
            // DefenseLackAttackProperty.
            if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, true, GetCurrentDefenseScore(species, false)))
            {
                attackScore *= AIModule.DefenseLackAttackProperty;
            }
            
            return attackScore;
        }

        /// <summary>
        /// Same undefended check as the attack score, but the raw defense value is scaled by
        /// DefenseLackDefenseProperty instead.
        /// </summary>
        public override float GetTraitDefenseScore(Card trait, ISpecies species, bool discardCalculation)
        {
            float defenseScore = GetTraitDefenseScoreRaw(trait, species, discardCalculation);
            if (ShouldApplyUndefendedMultiplierOnIntermediateAI(species, discardCalculation, true, GetCurrentDefenseScore(species, false)))
            {
                defenseScore *= AIModule.DefenseLackDefenseProperty;
            }
            
            return defenseScore;
        }

        /// <summary>
        /// Intermediate AI gives TraitValue only while no carnivore shows Climbing face up, and 0
        /// otherwise; non-intermediate AI always starts from TraitValue.
        /// </summary>
        protected override float GetTraitDefenseScoreRaw(Card trait, ISpecies species, bool discardCalculation)
        {
            float defenseScore = 0;
            if (AIModule.IsIntermediate)
            {
                _climbingSpecies.Clear();
                Evo.EvoManager.Instance.EvoAPI.GetAllCarnisWithFaceUpTrait("Climbing", _climbingSpecies);
                if (_climbingSpecies.Count == 0)
                {
                     defenseScore = TraitValueProperty;
                }
            }
            else
            {
                defenseScore = TraitValueProperty;
            }

            // Outside discard calculations, the species' existing DefenseScore is subtracted,
            // turning the value into a gain over current defense: TraitValue 3 and current defense
            // 1 give 2. Species the helper treats as undefended keep the full value.
            if (!discardCalculation && !IsSpeciesUndefendedOnIntermediateAI(species))
            {
                defenseScore -= AIModule.GetSpeciesScoresheet(species).DefenseScore;
            }
        
            return defenseScore;
        }
        
        /// <summary>
        /// Intermediate AI only. Climbing is valued as something to hold back only when the AI has
        /// no way to attack: no Carnivore card in hand other than this trait, and no own species
        /// with Carnivore.
        /// </summary>
        public override float GetTraitNoActionScore(Card trait)
        {
            float score = 0;

            if (AIModule.IsIntermediate)
            {
                bool carnivoreCardAvailable = false;
                for (int i = 0; i < AIModule.AIPlayer.CardsInHand.Count; i++)
                {
                    Card card = AIModule.AIPlayer.CardsInHand[i];
                    // The trait being scored is skipped so that it is never counted as its own
                    // carnivore option.
                    if (card != trait)
                    {
                        if (card.CardType == "Carnivore")
                        {
                            carnivoreCardAvailable = true;
                            break;
                        }
                    }
                }

                if (!carnivoreCardAvailable)
                {
                    for (int i = 0; i < AIModule.AIPlayer.AllSpecies.Count; i++)
                    {
                        ISpecies species = AIModule.AIPlayer.AllSpecies[i];
                        if (species.HasTrait("Carnivore"))
                        {
                            carnivoreCardAvailable = true;
                            break;
                        }
                    }
                }

                if (!carnivoreCardAvailable)
                {
                    _climbingSpecies.Clear();
                    Evo.EvoManager.Instance.EvoAPI.GetAllSpeciesWithFaceUpTrait("Climbing", _climbingSpecies);

                    // The board's face-up Climbing count plus one for this card, times
                    // NoActionValue: 2 climbers and a value of 0.5 give 1.5.
                    score = (_climbingSpecies.Count + 1) * NoActionValueProperty;
                }
            }

            return score;
        }
    }
}
