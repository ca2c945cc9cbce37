/*
 * Groups tags by name and runs each tag registered under a name, in the order they were added.
 * InvokeTag passes one parameter object through all matching tags. GetFoodCapacity asks a single
 * feeding-capacity tag for a number.
 */
using Evo;
using System.Collections.Generic;
using UnityEngine;

namespace Core.EvoScript
{
    public class EvoTagManager : IEvoTagManager
    {
        Dictionary<string, List<EvoTag>> _tagDictionary;

        private const string FEEDING_CAPACITY = "FEEDINGCAPACITY";

        public EvoTagManager()
        {
            _tagDictionary = new Dictionary<string, List<EvoTag>>();
        }

        /// <summary>
        /// A new name starts a one-element list, and an existing name has the tag appended, so
        /// adding the same tag twice makes it run twice.
        /// </summary>
        public void AddTag(EvoTag tag)
        {
            List<EvoTag> tags;
            if (_tagDictionary.ContainsKey(tag.Name))
            {
                tags = _tagDictionary[tag.Name];
                tags.Add(tag);
            }
            else
            {
                tags = new List<EvoTag> { tag };
            }
            _tagDictionary[tag.Name] = tags;
        }

        public void InvokeTag(string tagName, IEvoTagParam parameters)
        {
            Core.API.ISpecies cachedSpecies = parameters.species;
            if (_tagDictionary.ContainsKey(tagName))
            {
                List<EvoTag> invokableTags = _tagDictionary[tagName];
                for (int i = 0; i < invokableTags.Count; i++)
                {
                    // The species is put back before each tag, so a tag that replaces it cannot
                    // change what later tags receive.
                    if (parameters is EvoTagParamFeeding)
                    {
                        parameters.species = cachedSpecies;
                    }
                    
                    invokableTags[i].OnInvoked(parameters);
                }
            }
        }

        public int GetFoodCapacity(string scriptName, IEvoTagParam parameters)
        {
            if (_tagDictionary.ContainsKey(FEEDING_CAPACITY) && parameters != null && !string.IsNullOrEmpty(scriptName))
            {
                List<EvoTag> evoTags = _tagDictionary[FEEDING_CAPACITY];
                for (int i = 0; i < evoTags.Count; i++)
                {
                    // The first tag from the named script wins, and only if the species has that
                    // script's trait.
                    if (evoTags[i].scriptName == scriptName && parameters.species.HasTrait(scriptName))
                    {
                        return evoTags[i].GetFoodCapacity(parameters);
                    }
                }
                throw new System.Exception(scriptName + "doesn't have a [" + FEEDING_CAPACITY + "] tag");
            }
            // Reached when no feeding-capacity tag was added, parameters is null, or scriptName is
            // null or empty.
            throw new System.Exception("Such a tag doesn't exist in any of the scripts but was still invoked or invalid parameters");
        }
    }
}
