/*
 * Fades its material to full opacity when enabled, then drifts it along the parent's x axis at
 * speed units per second.
 */
using DG.Tweening;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class ArrowDash : EvoBehavior
    {
        private const float FADE_DURATION = .66f;
        public float speed = 1;

        void OnEnable()
        {
            GetComponent<Renderer>().material.DOFade(1, FADE_DURATION);
        }

        void Update()
        {
            transform.localPosition += Vector3.right * speed * Time.deltaTime;
        }
    }
}
