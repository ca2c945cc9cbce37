/*
 * Parses a phase script, split by exactly one [ONSTART] line and one [ONEND] line, into two
 * PhaseEvoTag objects and runs them against species on request. The constructor reads the whole
 * reader and closes it. InvokeTag picks a parameter type from the script name and tag, and shares
 * one parameter object across all species. It then publishes what that object gathered through the
 * EvoAPI events.
 */
using Core.API;
using Evo;
using System;
using System.Collections.Generic;
using System.IO;

namespace Core.EvoScript
{
    /// <summary>
    /// Only contains ONSTART and ONEND tag
    /// </summary>
    public class PhaseScript
    {
        public string name;
        private List<PhaseEvoTag> tags;

        public PhaseScript(string name, StreamReader reader)
        {
            this.name = name;
            tags = new List<PhaseEvoTag>();
            CheckValidity(name, reader);
        }

        private void CheckValidity(string name, StreamReader reader)
        {
            List<string> lines = new List<string>();
            // Reading stops once Peek reports no further character; the reader is closed
            // afterward, so the caller cannot reuse it.
            while (reader.Peek() > 0)
            {
                lines.Add(reader.ReadLine());
            }
            reader.Close();

            List<string> start = lines.FindAll(s => s == "[ONSTART]");
            List<string> end = lines.FindAll(s => s == "[ONEND]");


            // A missing or duplicated marker fails construction with an exception instead of
            // producing a partial script.
            if (start.Count != 1 || end.Count != 1)
                throw new Exception("There has to be 1 and only 1 ONSTART AND ONEND");

            List<string> startL = new List<string>();
            List<string> endL = new List<string>();

            int endIndex = lines.IndexOf("[ONEND]");
            for (int i = 1; i < endIndex; i++)
            {
                if (lines[i] != Environment.NewLine && lines[i] != string.Empty)
                    startL.Add(lines[i]);
            }
            for (int i = endIndex + 1; i < lines.Count; i++)
            {
                if (lines[i] != Environment.NewLine && lines[i] != string.Empty)
                    endL.Add(lines[i]);
            }

            tags.Add(new PhaseEvoTag("ONSTART", startL, name));
            tags.Add(new PhaseEvoTag("ONEND", endL, name));
        }

        public void InvokeTag(string tagName, List<ISpecies> allSpecies)
        {
            for (int i = 0; i < tags.Count; i++)
            {
                PhaseEvoTag tag = tags[i];
                if (tag.Name.Equals(tagName))
                {
                    // One parameter object serves every species, so whatever OnInvoked records
                    // into it accumulates over the whole list before the event below reports it.
                    EvoTagParamBase param = GetCorrectParameters(tagName);
                    for (int j = 0; j < allSpecies.Count; j++)
                    {
                        ISpecies sp = allSpecies[j];
                        param.species = sp;
                        tag.OnInvoked(param);
                    }

                    if (param is EvoTagParamFeeding)
                    {
                        EvoTagParamFeeding feedingParam = (EvoTagParamFeeding)param;
                        if (EvoManager.Instance.EvoAPI.onSpeciesFoodEvent != null)
                            EvoManager.Instance.EvoAPI.onSpeciesFoodEvent.Invoke(feedingParam.GroupFeedingInfo);
                    }

                    else if (param is EvoTagParamPopulation)
                    {
                        EvoTagParamPopulation populationParam = (EvoTagParamPopulation)param;
                        // The population event is raised only when at least one group state change
                        // was recorded.
                        if (populationParam.GroupStateChangeInfo.Count > 0 && EvoManager.Instance.EvoAPI.onGroupStatChangeEvent != null)
                        {
                            EvoManager.Instance.EvoAPI.onGroupStatChangeEvent.Invoke(populationParam.GroupStateChangeInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only ONSTART of FeedingPhase and ONEND of TraitPlayPhase get specialised parameters;
        /// anything else gets a base parameter with no species, which InvokeTag fills in per
        /// species.
        /// </summary>
        private EvoTagParamBase GetCorrectParameters(string tagName)
        {
            if (tagName == "ONSTART" && name == "FeedingPhase")
                return new EvoTagParamFeeding(tagName, null, FeedingTriggerType.FeedingPhaseScript);
            if (tagName == "ONEND" && name == "TraitPlayPhase")
                return new EvoTagParamPopulation(tagName);
            return new EvoTagParamBase(tagName, (ISpecies)null);
        }
    }
}
