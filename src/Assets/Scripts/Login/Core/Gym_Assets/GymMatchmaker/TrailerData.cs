using System.Collections.Generic;
using UnityEngine;
using Core.API;
using Evo.PlaySpace;

public class TrailerData : MonoBehaviour {


	/// <summary>
	/// All of these lists are built in Start.
	/// </summary>
	public List<Card> P1Cards, P2Cards;
	public List<ISpecies> P1Species, P2Species;
	public List<PSSpecies> P1Badges, P2Badges;
	public List<CardUI> P1UICards, P2UICards;


	//Used for pre-naming Player and Opponent for the play area prefab
	public IPlayer BottomPlayer, TopPlayer;
	

	// Use this for initialization
	void Start () {

		// Both players are created with id 0.
		BottomPlayer = new Core.API.Player(0, PlayerType.LocalPlayer, "Player");
		TopPlayer = new Core.API.Player(0, PlayerType.AI, "Opponent");
		

			

		//PlayerOne will lead with ambush, opponent with cooperation
		P1Cards = new List<Card>();
		P2Cards = new List<Card>();
		P2Species = new List<ISpecies>();
		P1Species = new List<ISpecies>();

		//leave E
		P1Cards.Add(new Card("Ambush", 2)); //J left-last E+
		P1Cards.Add(new Card("Fertile", 2)); //S left-middle B+
		P1Cards.Add(new Card("PackHunting", 2)); //T left-first E+

		//open space for E+

		

		P1Cards.Add(new Card("LongNeck", 2)); //E right-last B
		//leave E+
		P1Cards.Add(new Card("Carnivore", 2)); //Q right-middle B

	
		//opponent leaves open for a good Cooperation, E+
		P2Cards.Add(new Card("CoOperation", 2)); 
		//opponent leaves open for a good LongNeck, B

		P2Cards.Add(new Card("HardShell", 2));

		
		//completes trees
		P2Cards.Add(new Card("CoOperation", 2)); // K right-first B+-
		P2Cards.Add(new Card("Horns", 2)); //U right-middle B+-
		P2Cards.Add(new Card("Climbing", 2)); //W right-last E+-

        // Three species per side are added and reset in step, so index i exists before it is used.
        for (int i = 0; i < 3; i++) {
			
			P1Species.Add(new Species(Evo.EvoManager.Instance.EvoAPI));
			P1Species[i].ResetSpecies(BottomPlayer);
			P2Species.Add(new Species(Evo.EvoManager.Instance.EvoAPI));
			P2Species[i].ResetSpecies(BottomPlayer);
		}

		P1UICards = new List<CardUI>();
		P2UICards = new List<CardUI>();

		// One null slot per card, so the UI lists line up index for index with P1Cards and
		// P2Cards.
		for (int i = 0; i < P1Cards.Count; i++)
        {
			P1UICards.Add(null);
        }

		for (int i = 0; i < P2Cards.Count; i++)
		{
			P2UICards.Add(null);
		}


	}
}
