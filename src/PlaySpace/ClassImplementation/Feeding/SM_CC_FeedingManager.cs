/*
 * Data holders for starvation results: per player, which species went extinct and how, which lost
 * population and which cards were dealt.
 */
using System.Collections.Generic;
using Core.API;
using UnityEngine;

public class SpeciesExtinctionInfo
{
    public IPlayer Player;
    public ISpecies Species;
    public int SpeciesIndex;
    public ExtinctionType ExtinctionType;
    public IPlayer PreyPlayer;
    public ISpecies PreySpecies;
}

public class PlayerStarvationInfo
{
    public IPlayer Player;
    public List<SpeciesExtinctionInfo> ExtinctSpeciesList = new List<SpeciesExtinctionInfo>();
    public List<Core.EvoScript.SpeciesStatChangeInfo> PopLossSpeciesList = new List<Core.EvoScript.SpeciesStatChangeInfo>();
    public List<CardDealingInfo> CardList = new List<CardDealingInfo>();

    /// <summary>
    /// Replaces the field-initialised empty lists with the passed ones, so a null argument leaves
    /// that list null.
    /// </summary>
    public PlayerStarvationInfo(IPlayer player, List<SpeciesExtinctionInfo> extinctList, List<Core.EvoScript.SpeciesStatChangeInfo> popLossList, List<CardDealingInfo> cardList)
    {
        Player = player;
        ExtinctSpeciesList = extinctList;
        PopLossSpeciesList = popLossList;
        CardList = cardList;
    }
}
