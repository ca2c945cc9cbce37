/*
 * Loads a rule set's EvoScripts and drives phase transitions through them. SetupGame must run
 * first: it creates a fresh EvoApi on EvoManager, subscribes to its phase event, reads the card
 * type list, feeding order, per-card trait scripts and the three phase scripts, and stores the
 * state that StartGame later hands to the API. When the API announces a phase, the food-card,
 * trait-play and feeding phases run their phase scripts' ONSTART/ONEND tags over every species
 * before the phase is activated; other phases are activated directly.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System;
using Core.EvoScript;
using Core.EvoScript.Deck;
using Core.API;
using Evo;
using EvoLogger;

namespace Core.EvoScript
{
    public class EvoScriptController : IEvoScriptController
    {
        private DeckParser _deckparser;

        private List<PhaseScript> phaseScripts;

        private List<string> _cardTypes;
        public List<string> cardTypes { get { return _cardTypes; } }

        /// <summary>
        /// Keyed by position in the FeedingOrder file, starting at 1.
        /// </summary>
        private Dictionary<int, FeedingOrder> feedingOrder;

        private EvoTagManager _tagManager;
        GameState _startState;

        private const string ON_START = "ONSTART";
        private const string ON_END = "ONEND";
        private const string PHASE_FOOD_CARD = "FoodCardPhase";
        private const string PHASE_TRAIT_PLAY = "TraitPlayPhase";
        private const string PHASE_FEEDING = "FeedingPhase";

        private const string CARD_TYPES = "/CardTypes";
        private const string FEEDING_ORDER = "/FeedingOrder";

        private const string STRING_POPULATION = "Population";
        private const string STRING_OPTIONAL = "optional";
        private const string CHARACTER_EQUAL = "=";
        private const string EXTENSION_TXT = ".txt";

        #region SETUP
        private void InitializeVariables()
        {
            // Each SetupGame call starts from a new feeding order, tag manager and API.
            feedingOrder = new Dictionary<int, FeedingOrder>();

            _tagManager = new EvoTagManager();

            // The API must exist before RegisterEvents, which subscribes to this new instance.
            Evo.EvoManager.Instance.EvoAPI = new EvoApi();

            RegisterEvents();
        }
        private void LoadEvoScripts(string ruleSet)
        {
            // Card types are read first because the feeding order is validated against them and
            // trait scripts are loaded one per card type.
            DefineCardTypes(ruleSet);

            LoadFeedingOrder(ruleSet);

            LoadTraitEvos(ruleSet);

            LoadPhaseEvos(ruleSet);
        }

        #endregion

        public void SetupGame(GameState stateToLoad)
        {
            InitializeVariables();
            LoadEvoScripts(stateToLoad.RuleSet);

            // Stored only; nothing starts until StartGame passes it to the API.
            _startState = stateToLoad;
        }

        public void StartGame()
        {
            // Requires SetupGame first, since _startState is unset before then.
            EvoManager.Instance.EvoAPI.StartGame(_startState);

        }

        public void RegisterEvents()
        {
            EvoManager.Instance.EvoAPI.onNewPhaseAvailable += OnNewPhaseAvailable;
        }

        public void DisableEvents()
        {
            EvoManager.Instance.EvoAPI.onNewPhaseAvailable -= OnNewPhaseAvailable;
        }

        public void OnNewPhaseAvailable(Phase newPhase)
        {
            switch (newPhase)
            {
                case Phase.FOOD_CARD:
                    FoodCardAvailable();
                    break;
                case Phase.TRAIT_PLAY:
                    TraitPlayAvailable();
                    break;
                case Phase.FEEDING:
                    FeedingAvailable();
                    break;
                default:
                    // Phases without script tags are activated immediately.
                    EvoManager.Instance.EvoAPI.ChangeActivePhase(newPhase);
                    break;
            }
        }

        public List<CardState> LoadDeck(string deckRule)
        {
            // Expects the first word "deck" and uses the last word as the file name, so "deck =
            // Standard" loads DeckData/Standard; a rule starting otherwise throws.
            string[] strArr = deckRule.Split(' ');
            if (strArr[0] != "deck")
            {
                throw new System.Exception("deck not defined properly in game rules");
            }
            string fileToLoad = strArr[strArr.Length - 1];
            _deckparser = new DeckParser(fileToLoad);
            List<CardState> cards = _deckparser.CardsInDeck();
            return cards;
        }

        #region PHASE_SETUP
        private void InvokePhaseTagForAllPlayers(string phaseName, string tagName)
        {
            List<Core.API.IPlayer> players = EvoManager.Instance.EvoAPI.Players;
            List<ISpecies> allSpecies = new List<ISpecies>();
            // Species are gathered player by player in list order, so phase tags see them in that
            // order.
            for (int i = 0; i < players.Count; i++)
            {
                for (int j = 0; j < players[i].AllSpecies.Count; j++)
                {
                    allSpecies.Add(players[i].AllSpecies[j]);
                }
            }
            InvokePhaseTag(phaseName, tagName, allSpecies);
        }

        private void FoodCardAvailable()
        {
            InvokePhaseTagForAllPlayers(PHASE_FOOD_CARD, ON_START);

            EvoManager.Instance.EvoAPI.ChangeActivePhase(Phase.FOOD_CARD);
        }

        private void TraitPlayAvailable()
        {
            // For the reload formats the end and start tags are skipped and only the active phase
            // changes, so no phase script tags run.
            bool reload = EvoManager.Instance.EvoAPI.GetCurrentGameFormat() == GameFormat.SP_Reload || EvoManager.Instance.EvoAPI.GetCurrentGameFormat() == GameFormat.Sequence_Reload || EvoManager.Instance.EvoAPI.GetCurrentGameFormat() == GameFormat.Scenario_Reload || EvoManager.Instance.EvoAPI.GetCurrentGameFormat() == GameFormat.MP_Reload;

            if (!reload)
            {
                // Sequence: food-card ONEND tags, the tag-triggered event, then trait-play ONSTART
                // tags; FeedingAvailable instead raises its event before the trait-play ONEND
                // tags.
                InvokePhaseTagForAllPlayers(PHASE_FOOD_CARD, ON_END);
                RaiseTagTriggeredEvent(ON_END, PHASE_FOOD_CARD, null);
                InvokePhaseTagForAllPlayers(PHASE_TRAIT_PLAY, ON_START);
            }

            EvoManager.Instance.EvoAPI.ChangeActivePhase(Phase.TRAIT_PLAY);
        }

        private void FeedingAvailable()
        {
            bool reload = EvoManager.Instance.EvoAPI.GetCurrentGameFormat() == GameFormat.SP_Reload || EvoManager.Instance.EvoAPI.GetCurrentGameFormat() == GameFormat.Sequence_Reload || EvoManager.Instance.EvoAPI.GetCurrentGameFormat() == GameFormat.Scenario_Reload || EvoManager.Instance.EvoAPI.GetCurrentGameFormat() == GameFormat.MP_Reload;

            if (!reload)
            {
                RaiseTagTriggeredEvent(ON_END, PHASE_TRAIT_PLAY, null);
                InvokePhaseTagForAllPlayers(PHASE_TRAIT_PLAY, ON_END);
                InvokePhaseTagForAllPlayers(PHASE_FEEDING, ON_START);
            }
            EvoManager.Instance.EvoAPI.ChangeActivePhase(Phase.FEEDING);
        }

        private void RaiseTagTriggeredEvent(string startOrEnd, string phase, ISpecies species)
        {
            // The event is raised only when it has subscribers.
            if (Evo.EvoManager.Instance.EvoAPI.onTagTriggered != null)
                Evo.EvoManager.Instance.EvoAPI.onTagTriggered(startOrEnd, phase, null);
        }


        private void LoadPhaseEvos(string ruleSet)
        {
            // Replaced on every load, so phase scripts from an earlier SetupGame are discarded.
            phaseScripts = new List<PhaseScript>();
            LoadPhaseEvo(ruleSet, PHASE_FOOD_CARD);
            LoadPhaseEvo(ruleSet, PHASE_TRAIT_PLAY);
            LoadPhaseEvo(ruleSet, PHASE_FEEDING);
        }

        private void LoadPhaseEvo(string ruleSet, string phaseName)
        {
            // Phase scripts live at EvoScripts/<ruleSet>/<phaseName>, without an extension, as
            // Resources.Load requires.
            string path = Constants.EvoScriptsFolder + ruleSet + "/" + phaseName;

            StreamReader reader = new StreamReader(new MemoryStream((Resources.Load(path) as TextAsset).bytes));

            phaseScripts.Add(new PhaseScript(phaseName, reader));

            reader.Close();
        }

        public void InvokePhaseTag(string phase, string tagName, List<ISpecies> allSpecies)
        {
            // Every phase script whose name equals the phase is invoked, not just the first.
            for (int i = 0; i < phaseScripts.Count; i++)
            {
                if (phase.Equals(phaseScripts[i].name))
                {
                    phaseScripts[i].InvokeTag(tagName, allSpecies);
                }
            }
        }

        public void InvokeTag(string tagName, IEvoTagParam parameters)
        {
            _tagManager.InvokeTag(tagName, parameters);
        }
        #endregion



        private void LoadTraitEvos(string ruleSet)
        {
            List<Script> scripts = new List<Script>();
            for (int i = 0; i < _cardTypes.Count; i++)
            {
                // Trait scripts are looked up by card type under EvoScripts/cards/, independent of
                // the rule set.
                string path = Constants.TraitScriptsFolder + _cardTypes[i];
                StreamReader reader = new StreamReader(new MemoryStream((Resources.Load(path) as TextAsset).bytes));
                string script = reader.ReadToEnd();
                // Each Script is handed the shared tag manager, which InvokeTag and
                // GetTraitFoodCapacity query later.
                scripts.Add(new Script(cardTypes[i], script, _tagManager));

                reader.Close();
            }
        }


        #region CARD_TYPE_SETUP
        private void DefineCardTypes(string ruleSet)
        {
            _cardTypes = new List<string>();
            string path = Constants.EvoScriptsFolder + ruleSet + CARD_TYPES;

            StreamReader cardTypesReader = new StreamReader(new MemoryStream((Resources.Load(path) as TextAsset).bytes));
            // One card type per line, kept verbatim, in file order.
            while (cardTypesReader.Peek() > 0)
            {
                string cardType = cardTypesReader.ReadLine();
                _cardTypes.Add(cardType);
            }
            cardTypesReader.Close();
        }
        #endregion

        #region FEEDING_ORDER_SETUP

        private void LoadFeedingOrder(string ruleSet)
        {
            string path = Constants.EvoScriptsFolder + ruleSet + FEEDING_ORDER;
            StreamReader feedingOrderReader = new StreamReader(new MemoryStream((Resources.Load(path) as TextAsset).bytes));

            // Numbering starts at 1 and advances only for valid lines, so keys stay consecutive
            // even when invalid lines are logged and skipped.
            int counter = 1;

            while (feedingOrderReader.Peek() > 0)
            {
                string feedingOrderLine = feedingOrderReader.ReadLine();
                FeedingOrder order = ValidFeedingOrder(feedingOrderLine);

                if (order != null)
                {
                    feedingOrder[counter++] = order;
                }
                else
                {
                    EvoLog.LogError("Invalid Food Container");
                }
            }
        }

        private FeedingOrder ValidFeedingOrder(string line)
        {
            // The literal "Population" is always accepted as mandatory, even if it is not a card
            // type.
            if (line == STRING_POPULATION)
            {
                return new FeedingOrder(line, true);
            }

            List<string> words = new List<string>(line.Split(' '));
            // A lone card type is mandatory; exactly three words "Name = optional" make that card
            // type optional; any other shape yields null.
            if (words.Count == 1 && _cardTypes.Contains(words[0]))
            {
                return new FeedingOrder(words[0], true);
            }
            else if (words.Count == 3)
            {
                if (words[1] == CHARACTER_EQUAL && words[2] == STRING_OPTIONAL && _cardTypes.Contains(words[0]))
                {
                    return new FeedingOrder(words[0], false);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public Dictionary<int, FeedingOrder> GetFeedingOrderDictionary()
        {
            return feedingOrder;
        }

        public int GetFeedingOrder(string foodContainer)
        {
            foreach (int i in feedingOrder.Keys)
            {
                if (feedingOrder[i].name == foodContainer)
                {
                    return i;
                }
            }
            // Returns -1 when no entry has that name.
            return -1;
        }
        #endregion

        public int GetTraitFoodCapacity(string traitName, IEvoTagParam parameters)
        {
            return _tagManager.GetFoodCapacity(traitName, parameters);
        }

        public bool IsFeedingMandatory(string foodContainerName)
        {
            // The container must be in the feeding order: an unknown name gives key -1, and the
            // dictionary lookup throws KeyNotFoundException.
            return feedingOrder[GetFeedingOrder(foodContainerName)].isMandatory;
        }
    }
}
