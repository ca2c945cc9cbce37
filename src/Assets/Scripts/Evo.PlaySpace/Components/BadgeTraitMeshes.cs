using System;
using Core.API;
using UnityEngine;

namespace Evo.PlaySpace
{
    /// <summary>
    /// The meshes a trait slot of a species badge shows: one per trait, in Core.API.CardType order
    /// (TraitMeshes[(int)CardType - 1], so Fat Tissue is 6 and Hidden is the last), plus the Fat Tissue
    /// meshes holding 1, 2, ... food and the mesh of an empty slot.
    /// </summary>
    public class BadgeTraitMeshes : ScriptableObject
    {
        public Mesh[] TraitMeshes;
        public Mesh[] FatTissueTraitMeshes;
        public Mesh EmptyTraitMesh;

        // One set of meshes serves every seat: the badge container turns them with the seat.
        public Mesh GetMesh(string traitType, PlayerPosInPlaySpace playerPos)
        {
            // A null or empty trait type means the slot holds no trait, so no CardType parse is
            // attempted.
            if (string.IsNullOrEmpty(traitType))
            {
                return EmptyTraitMesh;
            }

            // Enum.Parse throws ArgumentException for a name that is not a CardType member, and
            // the name must match in case.
            CardType cardType = (CardType)Enum.Parse(typeof(CardType), traitType);
            return TraitMeshes[(int)cardType - 1];
        }
    }
}
