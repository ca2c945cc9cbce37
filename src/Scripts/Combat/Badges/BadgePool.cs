/*
 * Recycles PSSpecies badges. Awake instantiates 20 inactive copies of BadgePrefab.
 * GetSpeciesFromPool takes the most recently stored one, creating one when empty, and leaves it
 * inactive for the caller to activate. AddSpeciesToPool resets and deactivates a returned badge
 * before storing it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Evo.PlaySpace
{
    public class BadgePool : MonoBehaviour
    {
        public GameObject BadgePrefab;

        private const int _initialSpeciesPoolCount = 20;
        private List<PSSpecies> SpeciesList = new List<PSSpecies>();

        private void Awake()
        {
            AddNewSpeciesToPool(_initialSpeciesPoolCount);
        }

        public PSSpecies GetSpeciesFromPool()
        {
            if (SpeciesList.Count == 0)
            {
                AddNewSpeciesToPool(1);
            }

            // Takes from the end, so the last badge returned is the first handed out again.
            PSSpecies species = SpeciesList[SpeciesList.Count - 1];
            SpeciesList.RemoveAt(SpeciesList.Count - 1);

            return species;
        }

        public void AddSpeciesToPool(PSSpecies species)
        {
            species.Reset();
            species.gameObject.SetActive(false);
            SpeciesList.Add(species);
        }

        private void AddNewSpeciesToPool(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Instances are created without a parent.
                GameObject gO = Instantiate(BadgePrefab);
                gO.SetActive(false);
                SpeciesList.Add(gO.GetComponent<PSSpecies>());
            }
        }
    }
}
