using System.Collections.Generic;
using UnityEngine;

namespace Evo.PlaySpace
{
    /// <summary>
    /// One trait slot on a species badge, holding its trait type, its mesh, and the food pips
    /// placed on it.
    /// </summary>
    public class PSTrait : MonoBehaviour
    {
        public BadgeTraitMeshes BadgeTraitMeshes;

        public MeshFilter MeshFilter;
        public List<GameObject> TraitPips;
        public Transform TraitBoxChild;
        public TraitSlotSelectable TraitSlotSelectable;
        public MeshRenderer MeshRenderer;

        [HideInInspector] public List<FoodPip> FoodPipsOnTrait = new List<FoodPip>();
        [HideInInspector] public string TraitType = string.Empty;
        int _foodDisplaying;

        /// <summary>
        /// The counter and the list are cleared without disabling any pips.
        /// </summary>
        public void Reset()
        {
            TraitType = string.Empty;
            _foodDisplaying = 0;
            FoodPipsOnTrait.Clear();
        }

        public void SetTraitType(string traitType, PlayerPosInPlaySpace playerPos)
        {
            TraitType = traitType;
            MeshFilter.mesh = BadgeTraitMeshes.GetMesh(traitType, playerPos);
            MeshRenderer.enabled = true;
        }

        /// <summary>
        /// Only the mesh changes. TraitType is kept, so HasTrait and GetTraitSlot still see the
        /// stored type.
        /// </summary>
        public void SetTraitTypeTemporarily(string traitType, PlayerPosInPlaySpace playerPos)
        {
            MeshFilter.mesh = BadgeTraitMeshes.GetMesh(traitType, playerPos);
            MeshRenderer.enabled = true;
        }

        //When species has FatTissue, all TraitPips can contain an extra food pip
        public void SetFatTissueMeshEqualToFood()
        {
            SetFatTissueMesh(_foodDisplaying);
        }

        public void SetFatTissueMesh(int value)
        {
            // Meshes are indexed by amount minus one, so 2 food selects FatTissueTraitMeshes[1].
            // Zero or less falls back to TraitMeshes[6].
            if (value > 0)
            {
                MeshFilter.mesh = BadgeTraitMeshes.FatTissueTraitMeshes[value - 1];
            }
            else
            {
                MeshFilter.mesh = BadgeTraitMeshes.TraitMeshes[6];
            }
        }

        //returns the trait pip child that food should be added on
        public Transform AddFoodOnTrait()
        {
            // The count is advanced before indexing, so the first food maps to index 0. For these
            // three traits the index wraps modulo TraitPips.Count: with 2 pips, the third food
            // returns TraitPips[0]. All other traits put food on TraitBoxChild.
            _foodDisplaying += 1;

            //Traits like CoOperation and Trampling don't have traitPips until they have food
            //map the index back into the traitPips array by subtracting one initially
            if (TraitType == "FatTissue" ||
                TraitType == "CoOperation" ||
                TraitType == "Trampling")
            {
                //My Mesh Rig is setup so that 2 is the max amount of traitPips required
                //This means when Tall Tusk is removed (max food 4) if the index overflows back into populated traits
                int idx = (_foodDisplaying - 1) % TraitPips.Count;
                return TraitPips[idx].transform;
            }

            return TraitBoxChild;
        }

        public FoodPip RemoveFoodFromTrait()
        {
            //should never reach zero but just in case
            if (_foodDisplaying == 0)
            {
                Debug.LogWarning(" Removing food from trait when there is no food");
            }

            // The last added pip is removed first. FoodPipsOnTrait must stay in step with the
            // counter.
            FoodPip fp = FoodPipsOnTrait[_foodDisplaying - 1];
            FoodPipsOnTrait.RemoveAt(_foodDisplaying - 1);
            _foodDisplaying -= 1;

            return fp;
        }

        public void ClearFoodCounter()
        {
            _foodDisplaying = 0;
        }

        public void DecrementFoodCounter(int amount)
        {
            _foodDisplaying -= amount;
        }

        //used when hiding trait to keep from possible hover
        public void DisableHoverState()
        {
            TraitSlotSelectable.OnHoverOut();
        }
    }
}
