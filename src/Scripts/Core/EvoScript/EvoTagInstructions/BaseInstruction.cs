/*
 * Provides shared parsing and state access for every script instruction. Subclasses split their
 * statement into keyWords and override Process. The helpers here resolve species names (species,
 * speciesl, speciesr, attacker) relative to the invocation parameters, read integers from literals
 * or named species properties, and write property values back. Both reads and writes accept a
 * property name wrapped in braces, which is how buffed properties are passed through. Unknown
 * species or property names throw rather than returning a default.
 */
using Evo;
using System.Collections.Generic;
using Core.API;

namespace Core.EvoScript
{
    public class BaseInstruction
    {
        public string statement;
        /// <summary>
        /// Filled by subclass constructors; the base constructor leaves it null.
        /// </summary>
        protected List<string> keyWords;
        /// <summary>
        /// Base class which processes all evo-dsl statements 
        /// </summary>
        /// <param name="statement">Input string Evo-DSL statement</param>
        public BaseInstruction(string statement)
        {
            this.statement = statement;
        }

        /// <summary>
        /// Empty default; ActionInstruction and InvocationInstruction call it before doing their
        /// own work.
        /// </summary>
        public virtual void Process(IEvoTagParam tagParam, string tagName, string scriptName)
        {

        }

        /// <summary>
        /// Accepts a literal or a property name: 2 gives 2, while population reads
        /// species.Population.
        /// </summary>
        public int GetValue(IEvoTagParam parameters, ISpecies species, string valueString)
        {
            int val;
            if (!int.TryParse(valueString, out val))
            {
                val = GetValueFromProperty(parameters, species, valueString);
            }
            return val;
        }

        /// <summary>
        /// Only literal integers are allowed here, because there is no species to read a property
        /// from.
        /// </summary>
        public int GetValueFromWH(IEvoTagParam parameters, string valueString)
        {
            int val;
            if (!int.TryParse(valueString, out val))
            {
                throw new System.Exception("Has to be a constant int value");
            }
            return val;
        }

        public int GetValueFromProperty(IEvoTagParam parameters, ISpecies species, string propertyName)
        {
            // Strips one pair of braces, so {buffedpopulation} becomes buffedpopulation. An empty
            // name fails on the index check.
            if (propertyName[0] == '{' && propertyName[propertyName.Length - 1] == '}')
            {
                propertyName = propertyName.Substring(1, propertyName.Length - 2);
            }
            return GetValueForSpecies(species, propertyName);
        }

        public ISpecies GetSpeciesFromText(IEvoTagParam parameters, string speciesName)
        {
            switch (speciesName)
            {
                case "species":
                    return parameters.species;
                case "speciesl":
                    return parameters.species.GetSpeciesToLeft();
                case "speciesr":
                    return parameters.species.GetSpeciesToRight();
                case "attacker":
                    // The as cast yields null for non-attack parameters, so attacker then fails
                    // with a NullReferenceException instead of the invalid-name exception.
                    EvoTagParamAttack attack = parameters as EvoTagParamAttack;
                    return attack.attacker;
                default:
                    throw new System.Exception(speciesName + " : Invalid species name");
            }
        }

        /// <summary>
        /// Names are exact and case-sensitive. food reads food on the population, FatTissue reads
        /// the FatTissue container, and any other name throws.
        /// </summary>
        private int GetValueForSpecies(ISpecies species, string propertyName)
        {
            switch (propertyName)
            {
                //species variable
                case "bodysize":
                    return species.BodySize;
                case "buffedbodysize":
                    return species.BuffedBodySize;
                case "population":
                    return species.Population;
                case "buffedpopulation":
                    return species.BuffedPopulation;
                case "defense":
                    return species.Defense;
                case "attack":
                    return species.Attack;
                case "food":
                    return species.GetFoodOnPopulation();
                case "FatTissue":
                    return species.GetFoodOnContainer("FatTissue");
                default:
                    throw new System.Exception(propertyName + " is invalid ");
            }
        }

        public void SetPropertyValue(IEvoTagParam parameters, string speciesName, string propertyName, int value, string tagName, string scriptName)
        {
            // Same brace stripping as GetValueFromProperty, so BUFF and DEBUFF can pass wrapped
            // names to both.
            if (propertyName[0] == '{' && propertyName[propertyName.Length - 1] == '}')
            {
                propertyName = propertyName.Substring(1, propertyName.Length - 2);
            }
            ISpecies updatedSpecies;
            // Resolves the species the same way GetSpeciesFromText does, but an unknown name
            // throws a generic exception.
            switch (speciesName)
            {
                case "species":
                    updatedSpecies = parameters.species;
                    break;
                case "speciesl":
                    updatedSpecies = parameters.species.GetSpeciesToLeft();
                    break;
                case "speciesr":
                    updatedSpecies = parameters.species.GetSpeciesToRight();
                    break;
                case "attacker":
                    EvoTagParamAttack attack = parameters as EvoTagParamAttack;
                    updatedSpecies = attack.attacker;
                    break;
                default:
                    throw new System.Exception("Code should never reach here");
            }
            SetValueForSpecies(parameters, updatedSpecies, propertyName, value, tagName, scriptName);
        }

        private void SetValueForSpecies(IEvoTagParam parameters, ISpecies species, string propertyName, int value, string tagName, string scriptName)
        {
            switch (propertyName)
            {
                case "bodysize":
                    // Body size changes apply only within 0 to MaximumBodySize inclusive. Values
                    // outside that range are silently dropped and fire no tag event.
                    if (value >= 0 && value <= EvoManager.Instance.EvoAPI.MaximumBodySize)
                    {
                        species.UpdateBodySize(value, scriptName);
                        if (EvoManager.Instance.EvoAPI.onTagTriggered != null)
                            EvoManager.Instance.EvoAPI.onTagTriggered(tagName, scriptName, species);
                    }
                    break;
                case "buffedbodysize":
                    // Buffed values, defense and attack are assigned directly, with no range check
                    // and no tag event.
                    species.BuffedBodySize = value;
                    break;
                case "population":
                    if (value >= 0 && value <= EvoManager.Instance.EvoAPI.MaximumPopulation)
                    {
                        IPlayer player = EvoManager.Instance.EvoAPI.GetPlayerWithSpecies(species);
                        species.UpdatePopulation(value, scriptName);
                        if (EvoManager.Instance.EvoAPI.onTagTriggered != null)
                            EvoManager.Instance.EvoAPI.onTagTriggered(tagName, scriptName, species);
                        if (parameters is EvoTagParamPopulation)
                        {
                            EvoTagParamPopulation paramPopulation = (EvoTagParamPopulation)parameters;
                            // Each change records an amount of 1 as Fertile whatever its size, so
                            // going from 2 to 4 still records 1.
                            paramPopulation.GroupStateChangeInfo.Add(new SpeciesStatChangeInfo(player,species, 1, SpeciesStatChangeType.Fertile));
                        }
                    }
                    break;
                case "buffedpopulation":
                    species.BuffedPopulation = value;
                    break;
                case "defense":
                    species.Defense = value;
                    break;
                case "attack":
                    species.Attack = value;
                    break;
                case "food":
                    // Food can only be moved through the ADD, FEED and REMOVE actions.
                    throw new System.Exception("Food can't be increased or decrased, it can be added or removed");
                default:
                    throw new System.Exception(propertyName + " is invalid");
            }
        }
    }
}
