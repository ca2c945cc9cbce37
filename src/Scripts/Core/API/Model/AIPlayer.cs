/*
 * Extends Player for a computer-controlled seat by passing PlayerType.AI to the base constructor.
 * It keeps the AI's difficulty, its personality and whether it runs on this machine.
 */
using Core;
using UnityEngine;

namespace Core.API
{
    public class AIPlayer : Core.API.Player
    {
        
        public AIPlayer(int playerNum, AIDifficulty difficulty, AIPersonality personality, string name, bool isHostedLocally, EvoApi evoApi)
            : base(playerNum, Core.API.PlayerType.AI, name, evoApi)
        {
            Difficulty = difficulty;
            Personality = personality;
            IsHostedLocally = isHostedLocally;
        } 
        
        AIDifficulty _difficulty;
        public AIDifficulty Difficulty
        {
            get { return _difficulty; }
            // Difficulty and Personality are set once by the constructor, and only this class can
            // change them afterwards.
            private set { _difficulty = value; }
        }
        

        
        AIPersonality _personality;
        public AIPersonality Personality
        {
            get { return _personality; }
            private set { _personality = value; }
        }
        
        
        /// <summary>
        /// The constructor does not set this controller, so it stays null until something assigns
        /// it through the public setter.
        /// </summary>
        AI.IAIController _aiController;
        public AI.IAIController Controller
        {
            get { return _aiController; }
            set { _aiController = value; }
        }
        
		public bool IsHostedLocally;

    } 
}
