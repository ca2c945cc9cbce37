/*
 * Drives the look of one species badge. It pushes a shader float, or a DOTween tween of it, to the
 * per-renderer materials of the avatar, badge, stat gems, traits and number sprites, and it picks
 * which avatar sprite and badge texture to show. Awake caches the sibling PSSpecies component,
 * which SetAvatarAndTextures later queries, so that call needs Awake to have run first.
 * SetAvatarAndTextures caches both the omnivore and carnivore sprites once, so SetCarnivoreTexture
 * and SetOmnivoreTexture can swap between them without asking the avatar library again.
 */
using DG.Tweening;
using Evo;
using Evo.PlaySpace;
using UnityEngine;
using UnityEngine.UI;

namespace Evo.PlaySpace
{
    public class SpeciesView : MonoBehaviour
    {
        public SpriteRenderer AvatarSpriteFront;
        public SpriteRenderer PopulationNumberSpriteRenderer;
        public SpriteRenderer BodySizeNumberSpriteRenderer;
        public MeshRenderer BadgeMeshRenderer;
        public MeshRenderer PopulationMeshRenderer;
        public MeshRenderer BodySizeMeshRenderer;
        public MeshRenderer AvatarMeshRenderer;
        public MeshRenderer[] TraitMeshRenderers;

        public Texture BadgeOmnivoreTexture;
        public Texture BadgeCarnivoreTexture;

        public BadgeExtinctionEvent ExtinctionBadge;
        public MeshRenderer FossilRenderer;
        public GameObject ExtinctionChild;

        
        /// <summary>
        /// Sibling component fetched in Awake; SetAvatarAndTextures reads its traits and species to
        /// choose the starting sprite.
        /// </summary>
        private PSSpecies PSSpecies;
        private const float DISSOLVE_MIN = 0;
        /// <summary>
        /// Avatar index and colour are kept only to look up both sprite variants in
        /// SetAvatarAndTextures.
        /// </summary>
        private int _avatarIndex;
        private int _avatarColor;
        /// <summary>
        /// Filled by SetAvatarAndTextures and null until then, so calling a texture setter earlier
        /// assigns a null sprite.
        /// </summary>
        private Sprite _omnivoreSprite;
        private Sprite _carnivoreSprite;
        private Sprite _currentSprite;


        private void Awake()
        {
            PSSpecies = GetComponent<PSSpecies>();
        }

        /// <summary>
        /// Sets _Transparency and _Highlighting back to 0 on every renderer that
        /// ChangePropertyValueOnMaterial covers, fossil included.
        /// </summary>
        public void ResetTransparency()
        {
            ChangePropertyValueOnMaterial("_Transparency", 0f);
            ChangePropertyValueOnMaterial("_Highlighting", 0f);
        }

        // To be used for single change
        public void ChangePropertyValueOnMaterial(string propertyName, float value)
        {
            // Set species material transparency
            AvatarMeshRenderer.material.SetFloat(propertyName, value);
            // Reading Renderer.material gives each renderer its own material instance, so these
            // writes change this badge only, not other species sharing the asset.
            BadgeMeshRenderer.material.SetFloat(propertyName, value);
            BodySizeMeshRenderer.material.SetFloat(propertyName, value);
            PopulationMeshRenderer.material.SetFloat(propertyName, value);
            // Each trait renderer gets the same value; an empty array simply skips the loop.
            for (int i = 0; i < TraitMeshRenderers.Length; i++)
            {
                TraitMeshRenderers[i].material.SetFloat(propertyName, value);
            }
            AvatarSpriteFront.material.SetFloat(propertyName, value);
            PopulationNumberSpriteRenderer.material.SetFloat(propertyName, value);
            BodySizeNumberSpriteRenderer.material.SetFloat(propertyName, value);
            FossilRenderer.material.SetFloat(propertyName, value);

        }

        // Tween Nothing field on all materials
        public Sequence TweenPropertyValueOnMaterial(string propertyName, float value, float duration)
        {
            // Append starts the first tween and every Join runs alongside it, so all renderers
            // change together and the sequence lasts one duration: for example 0.5 s in total, not
            // 0.5 s per renderer.
            Sequence seq = DOTween.Sequence();
            
            // Set species material transparency
            seq.Append(AvatarMeshRenderer.material.DOFloat(value, propertyName, duration));
            seq.Join(BadgeMeshRenderer.material.DOFloat(value, propertyName, duration));
            seq.Join(BodySizeMeshRenderer.material.DOFloat(value, propertyName, duration));
            seq.Join(PopulationMeshRenderer.material.DOFloat(value, propertyName, duration));

            for (int i = 0; i < TraitMeshRenderers.Length; i++)
            {
                seq.Join(TraitMeshRenderers[i].material.DOFloat(value, propertyName, duration));
            }

            seq.Join(AvatarSpriteFront.material.DOFloat(value, propertyName, duration));
            seq.Join(PopulationNumberSpriteRenderer.material.DOFloat(value, propertyName, duration));
            seq.Join(BodySizeNumberSpriteRenderer.material.DOFloat(value, propertyName, duration));
            seq.Join(FossilRenderer.material.DOFloat(value, propertyName, duration));
            
            // Returned so the caller can chain it into a larger sequence or wait for it to
            // complete.
            return seq;
        }

        /// <summary>
        /// Tweens a single trait renderer; traitIndex must lie within TraitMeshRenderers.
        /// </summary>
        public Tweener TweenPropertyValueOnTraitMaterial(int traitIndex, string propertyName, float value, float duration)
        {
            return TraitMeshRenderers[traitIndex].material.DOFloat(value, propertyName, duration);
        }

        // Tween Nothing field on Population materials
        public Sequence TweenPropertyValueOnPopulationMaterial(string propertyName, float value, float duration)
        {
            // Only the population gem and its number sprite, joined so they move in step.
            Sequence seq = DOTween.Sequence();

            // Set species material transparency
            seq.Append(PopulationMeshRenderer.material.DOFloat(value, propertyName, duration));
            seq.Join(PopulationNumberSpriteRenderer.material.DOFloat(value, propertyName, duration));

            return seq;
        }

        //The set parts that need to be reset
        public void ResetDissolve()
        {
            // Sets _DissolveAmount to DISSOLVE_MIN (0) on the badge parts listed here; the fossil
            // renderer is left as it is.
            AvatarMeshRenderer.material.SetFloat("_DissolveAmount", DISSOLVE_MIN);
            PopulationMeshRenderer.material.SetFloat("_DissolveAmount", DISSOLVE_MIN);
            BadgeMeshRenderer.material.SetFloat("_DissolveAmount", DISSOLVE_MIN);
            BodySizeMeshRenderer.material.SetFloat("_DissolveAmount", DISSOLVE_MIN);
            for (int i = 0; i < TraitMeshRenderers.Length; i++)
            {
                TraitMeshRenderers[i].material.SetFloat("_DissolveAmount", DISSOLVE_MIN);
            }
            AvatarSpriteFront.material.SetFloat("_DissolveAmount", DISSOLVE_MIN);
            PopulationNumberSpriteRenderer.material.SetFloat("_DissolveAmount", DISSOLVE_MIN);
            BodySizeNumberSpriteRenderer.material.SetFloat("_DissolveAmount", DISSOLVE_MIN);
        }

        public void SetAvatarAndTextures( int type, int color )
        {
            _avatarIndex = type;
            _avatarColor = color;

            // Both diet variants are fetched up front, so later diet changes only swap cached
            // sprites.
            _omnivoreSprite = EvoManager.Instance.PlaySpaceController.SpeciesAvatars.GetAvatarSprite( _avatarIndex, AvatarType.Omnivore, _avatarColor );
            _carnivoreSprite = EvoManager.Instance.PlaySpaceController.SpeciesAvatars.GetAvatarSprite( _avatarIndex, AvatarType.Carnivore, _avatarColor );
            
            // Starts on the carnivore sprite only when the species has the Carnivore trait and
            // IsFaceUpCarnivore is false; otherwise it uses the omnivore sprite. Passing false
            // changes the avatar sprite only and leaves the badge textures as they are.
            if ( PSSpecies.HasTrait( "Carnivore" ) && !PSSpecies.Species.IsFaceUpCarnivore() )
                SetCarnivoreTexture( false );
            else
                SetOmnivoreTexture( false );
        }

        public void SetCarnivoreTexture( bool changeTexture )
        {
            SetTextures( _carnivoreSprite, BadgeCarnivoreTexture, changeTexture );
        }
        
        public void SetOmnivoreTexture( bool changeTexture )
        {
            SetTextures( _omnivoreSprite, BadgeOmnivoreTexture, changeTexture );
        }

        /// <summary>
        /// Always replaces the avatar sprite. The badge, population and avatar mesh textures change
        /// only when changeTexture is true, which lets callers swap the face without retexturing
        /// the badge.
        /// </summary>
        private void SetTextures( Sprite avatarSprite, Texture badgeTexture, bool changeTexture )
        {
            // Change sprite for FT for avatar
            _currentSprite = avatarSprite;
            AvatarSpriteFront.sprite = _currentSprite;


            if( changeTexture )
            {
                // _BaseTexture is set on these three mesh renderers only; the body size and trait
                // meshes keep theirs.
                BadgeMeshRenderer.material.SetTexture("_BaseTexture", badgeTexture);
                PopulationMeshRenderer.material.SetTexture("_BaseTexture", badgeTexture);
                AvatarMeshRenderer.material.SetTexture("_BaseTexture", badgeTexture);
            }
        }

        public void SetTextureOnPopulation( bool isCarnivore )
        {
            // Swaps only the population gem's base texture, independent of the avatar sprite.
            PopulationMeshRenderer.material.SetTexture("_BaseTexture", isCarnivore ? BadgeCarnivoreTexture : BadgeOmnivoreTexture);
        }
    }
}
