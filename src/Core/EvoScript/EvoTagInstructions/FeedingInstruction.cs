/*
 * Holds a single feeding-capacity term that is read, not processed: FeedingCapacity returns the
 * term as an integer when it parses, otherwise reads it as a property of the parameters' species,
 * and Process always throws.
 */
using System.Collections.Generic;
using UnityEngine;
using Core.API;
using System;

namespace Core.EvoScript
{
    public class FeedingInstruction : BaseInstruction
    {
        public FeedingInstruction(string statement) : base(statement)
        {
            keyWords = new List<string> { statement };
        }

        public override void Process(IEvoTagParam tagParam, string tagName, string scriptName)
        {
            throw new Exception("You can't process FeedingInstruction");
        }
        
        public int FeedingCapacity(IEvoTagParam tagParams)
        {
            int val;

            if (!int.TryParse(keyWords[0], out val))
            {
                ISpecies species = GetSpeciesFromText(tagParams, "species");
                if (species != null)
                {
                    val = GetValueFromProperty(tagParams, species, keyWords[0]);
                }
            }
            // If parsing fails and the species is null, val keeps the 0 that int.TryParse assigns
            // on failure.
            return val;
        }
    }
}
