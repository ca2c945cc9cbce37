/*
 * Highlights an area by placing a rect with the given anchors, position, size and rotation, then
 * linearly tweening its material's "_Cutoff" from 1.0 down to 0.01 over 0.75 s. InitializeUI
 * caches the material and hides the object, and ResetTelestrator hides it and clears its rotation.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Evo.PlaySpace
{
	public class SequenceTelestratorUI : MonoBehaviour
	{
		public RectTransform TelestratorTransform;
		public Image Telestrator;

		private Material _cutoffMaterial;

		private const float ANIMATION_TIME = 0.75f;

		private const string CUTOFF_NAME = "_Cutoff";
		private const float MIN_CUTOFF = 1.0f;
		private const float MAX_CUTOFF = 0.01f;
		Vector2 INITIAL_POSITION = new Vector2(0, 0);
		Vector3 INITIAL_SCALE = Vector3.one;

		public void InitializeUI()
		{
			TelestratorTransform.anchoredPosition = INITIAL_POSITION;
			TelestratorTransform.localScale = INITIAL_SCALE;
			// Cached once here, so AnimateTelestrator can only be used after InitializeUI.
			_cutoffMaterial = Telestrator.materialForRendering;
			ResetTelestrator();
		}

		public void ResetTelestrator()
		{
			gameObject.SetActive(false);
			TelestratorTransform.localRotation = Quaternion.identity;
		}

		public void AnimateTelestrator(Vector2 anchorMin, Vector2 anchorMax, Vector3 position, Vector2 size, float rotation)
		{
			gameObject.SetActive(true);
			TelestratorTransform.anchorMin = anchorMin;
			TelestratorTransform.anchorMax = anchorMax;
			TelestratorTransform.anchoredPosition3D = position;
			TelestratorTransform.sizeDelta = size;
			// Resetting first makes the rotation absolute; calling twice with 30 gives 30°, not
			// 60°.
			TelestratorTransform.localRotation = Quaternion.identity;
			TelestratorTransform.Rotate(new Vector3(0.0f, 0.0f, rotation));
			// Despite the names, MIN_CUTOFF (1.0) is the start value and MAX_CUTOFF (0.01) is
			// where the tween ends.
			_cutoffMaterial.SetFloat(CUTOFF_NAME, MIN_CUTOFF);

			var endTween = _cutoffMaterial.DOFloat(MAX_CUTOFF, CUTOFF_NAME, ANIMATION_TIME);
			endTween.SetEase(Ease.Linear);
		}
	}
}
