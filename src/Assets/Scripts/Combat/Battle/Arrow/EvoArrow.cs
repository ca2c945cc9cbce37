/*
 * Draws a curved, dashed aiming arrow from this object's position to a target point. Each frame
 * UpdateArrow advances a dash phase and picks the target with a ray from the main camera. Setting
 * target rebuilds a three-node spline, turns the arrow, and lays the dashes along the path. Dashes
 * move between a stack of inactive instances and an ordered list of active ones. The first and
 * last active dashes fade with the phase, and the list is rotated each time the phase wraps. Dash
 * and head lengths are measured in Start and used by every later layout.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evo.PlaySpace
{
    public class EvoArrow : EvoBehavior
    {
        public enum ArrowColor
        {
            green,
            red,
            tan
        }

        public Transform arrowHead, dashPrefab, targetMarker;
        public Texture2D arrowGreen, arrowRed, arrowTan;

        /// <summary>
        /// dashOffset is the gap left between dashes, dashMoveSpeed is phase units per second, and
        /// curveHeight raises the middle spline node above the straight line.
        /// </summary>
        public float dashOffset = .5f, dashMoveSpeed = 1, curveHeight = .66f;

        public float targetSpinSpeed = 1;

        Vector3 _target;
        public Vector3 target
        {
            get { return _target; }
            // Every assignment reruns the whole layout, including the one UpdateArrow makes each
            // frame.
            set
            {
                _target = value;
                CalculateNewTarget();
            }
        }

        /// <summary>
        /// Inactive dash objects wait here; AddDash refills it, and UpdateDashCount moves dashes
        /// between it and dashes.
        /// </summary>
        Stack<GameObject> dashPool = new Stack<GameObject>();
        /// <summary>
        /// Active dashes in slot order: index 0 sits farthest along the line and the last index
        /// nearest the origin.
        /// </summary>
        List<Transform> dashes = new List<Transform>();

        /// <summary>
        /// animOffset is the phase, a fraction of one dash step kept in [0, 1) by UpdateArrow; the
        /// two lengths are world-space renderer widths along x.
        /// </summary>
        float animOffset,
        dashLength,
        arrowHeadLength;

        /// <summary>
        /// Cached renderers of the two end dashes, whose alpha follows the phase.
        /// </summary>
        Renderer firstDashRenderer, lastDashRenderer;
        Prime31.ZestKit.Spline spline;

        private float _yPaddingForTargetMarker = 0.10f;

        ArrowColor currentColor;

        /// <summary>
        /// Preallocates twelve pooled dashes, then measures dash and head widths. Peek cannot fail
        /// because the pool was just filled.
        /// </summary>
        void Start()
        {
            for (int i = 0; i < 12; i++)
                AddDash();
            dashLength = dashPool.Peek().GetComponent<Renderer>().bounds.size.x;
            arrowHeadLength = arrowHead.GetComponent<Renderer>().bounds.size.x;
        }

        /// <summary>
        /// Creates one dash under this transform, textured for the current color, fully transparent
        /// and inactive, and pushes it onto the pool.
        /// </summary>
        void AddDash()
        {
            var newdash = Instantiate(dashPrefab).gameObject;
            newdash.transform.parent = transform;
            newdash.SetActive(false);
            newdash.transform.position = transform.position;
            newdash.GetComponent<Renderer>().material.mainTexture = (Texture)GetArrowTexture();
            var currentDashColor = newdash.GetComponent<Renderer>().material.color;
            newdash.GetComponent<Renderer>().material.color = new Color(currentDashColor.r, currentDashColor.g, currentDashColor.b, 0f);
            newdash.SetActive(false);
            dashPool.Push(newdash);
        }

        /// <summary>
        /// Grows the active list from the pool, creating dashes when the pool is empty, or shrinks
        /// it by pushing the tail dashes back deactivated. The shrink loop stops at one dash. Only
        /// when the count changes are the end renderers recached and every active dash made opaque,
        /// which also undoes the zero alpha AddDash gave it.
        /// </summary>
        void UpdateDashCount(int numDashes)
        {
            // Read before the list changes, since both branches alter dashes.Count.
            bool resetTransparency = dashes.Count != numDashes;
            if (dashes.Count < numDashes)
                for (int i = 0, toAdd = numDashes - dashes.Count; i < toAdd; i++)
                {
                    if (dashPool.Count < 1)
                        AddDash();
                    GameObject dash = dashPool.Pop();
                    dash.SetActive(true);
                    dashes.Add(dash.GetComponent<Transform>());
                }
            else if (dashes.Count > numDashes)
                for (int i = dashes.Count - numDashes, j = 0; j < i && dashes.Count > 1; j++)
                {
                    dashPool.Push(dashes[dashes.Count - 1].gameObject);
                    dashPool.Peek().SetActive(false);
                    dashes.RemoveAt(dashes.Count - 1);
                }
            if (resetTransparency)
            {
                firstDashRenderer = dashes[0].GetComponent<Renderer>();
                lastDashRenderer = dashes[dashes.Count - 1].GetComponent<Renderer>();
                for (int i = 0; i < dashes.Count; i++)
                    SetDashTransparency(dashes[i].GetComponent<Renderer>(), 1);
            }
        }
        void CalculateDashes(float dashedLineLength)
        {
            // One dash per step of dash plus gap, rounded up, with at least one. Example: length
            // 3.2, dash 0.5, gap 0.5 gives ceil(3.2) = 4 dashes.
            int numDashes = Mathf.CeilToInt(dashedLineLength / (dashLength + dashOffset));
            numDashes = Mathf.Max(numDashes, 1);
            UpdateDashCount(numDashes);
            Vector3 offSet = new Vector3(dashedLineLength, 0f, 0f);
            for (int i = 0; i < dashes.Count; i++)
            {
                // Slot i starts i steps back from the far end along local x, before the phase
                // shift and the projection onto the curve.
                dashes[i].localPosition = new Vector3(offSet.x - i * (dashLength + dashOffset),
                    offSet.y, offSet.z);
                AnimateDash(i);
                Vector3 temp;
                // Moves the dash from the straight line onto the spline, faces it at a point just
                // ahead on the path, then turns it a quarter turn about y so its x axis, not its z
                // axis, runs along the path.
                dashes[i].position = WorldToSpline(dashes[i].position, out temp);
                dashes[i].LookAt(temp);
                dashes[i].Rotate(0, 90f, 0f);
            }
            // The far dash fades out as the phase grows while the near dash fades in; at phase
            // 0.25 their alphas are 0.75 and 0.25.
            SetDashTransparency(firstDashRenderer, 1 - animOffset);
            SetDashTransparency(lastDashRenderer, animOffset);
            // The head sits at the target, the spline's end, so it is aimed at the point 90% along
            // the path and given the same quarter turn as the dashes.
            Vector3 ahPos = spline.getPointOnPath(.9f);
            arrowHead.LookAt(ahPos);
            arrowHead.Rotate(0, 90f, 0);
        }

        void AnimateDash(int index)
        {
            // Pushes a slot forward by the phase fraction of one step; at phase 0.5 with step 1
            // the shift is 0.5.
            dashes[index].localPosition += new Vector3(animOffset * (dashLength + dashOffset), 0, 0);
        }

        /// <summary>
        /// Replaces only the alpha channel and keeps the material's RGB.
        /// </summary>
        void SetDashTransparency(Renderer r, float alpha)
        {
            r.material.color = new Color(r.material.color.r, r.material.color.g,
                r.material.color.b, alpha);
        }

        /// <summary>
        /// Restores both old ends to opaque, then moves the last dash to the front. The wrapped
        /// phase puts every slot back one step, so the visible pattern carries on without a jump.
        /// </summary>
        void DashReset()
        {
            SetDashTransparency(firstDashRenderer, 1);
            SetDashTransparency(lastDashRenderer, 1);
            Transform last = dashes[dashes.Count - 1];
            dashes.RemoveAt(dashes.Count - 1);
            dashes.Insert(0, last);
            firstDashRenderer = dashes[0].GetComponent<Renderer>();
            lastDashRenderer = dashes[dashes.Count - 1].GetComponent<Renderer>();
        }

        /// <summary>
        /// The spline must exist before CalculateDashes samples it. The rotation must be set before
        /// dash local positions are turned into world positions.
        /// </summary>
        void CalculateNewTarget()
        {
            Vector3 newVec = target - transform.position;
            float mag = newVec.magnitude;
            CreateArrowSpline();
            arrowHead.position = target;
            // Atan2(x, z) is the yaw from +z toward the target. The local -90 turn then points
            // local +x at the target in the horizontal plane, the axis the dashes are laid along.
            float tempAngle = Mathf.Atan2(newVec.x, newVec.z) * Mathf.Rad2Deg;
            Quaternion quat = Quaternion.AngleAxis(tempAngle, Vector3.up);
            transform.rotation = quat;
            transform.Rotate(0f, -90f, 0f);
            // Stops the dashes short of the head. Example: distance 5, head 0.6, dash 0.4 leaves
            // 4.2 for dashes.
            CalculateDashes(mag - arrowHeadLength - dashLength / 2);
        }

        void CreateArrowSpline()
        {
            // Middle node is halfway to the target, raised by curveHeight; it is relative here and
            // offset by the position in the node array.
            Vector3 firstPos = (target - transform.position) * .5f;
            firstPos.y += curveHeight;
            Vector3[] nodes = { transform.position, firstPos + transform.position, target };
            spline = new Prime31.ZestKit.Spline(nodes, false);
            spline.buildPath();
        }

        public void UpdateArrow(Vector3 inputPos)
        {
            // Subtracting 1, not zeroing, keeps the overshoot, so 1.03 becomes 0.03. DashReset
            // runs before target is set, so this frame's layout uses the rotated list.
            animOffset += Time.deltaTime * dashMoveSpeed;
            if (animOffset > 1)
            {
                animOffset--;
                DashReset();
            }
            // Camera height above the arrow minus 2.5 is used as a distance along the ray, not as
            // a plane hit. A camera 12.5 above aims 10 units out.
            float heightScalar = (Camera.main.transform.position - transform.position).y - 2.5f;
            Ray ray = Camera.main.ScreenPointToRay(inputPos);
            target = ray.GetPoint(heightScalar);
            targetMarker.position = target + new Vector3(0, -_yPaddingForTargetMarker, 0);
            // targetSpinSpeed is radians per second, converted to degrees for Rotate.
            targetMarker.Rotate(Vector3.up * Time.deltaTime * targetSpinSpeed * Mathf.Rad2Deg);
        }

        public void EnableTargetMarker()
        {
            targetMarker.gameObject.SetActive(true);
        }

        public void DisableTargetMarker()
        {
            targetMarker.gameObject.SetActive(false);
        }

        /// <summary>
        /// Maps the current color to its texture; an unmatched value yields null.
        /// </summary>
        Texture2D GetArrowTexture()
        {
            Texture2D tex = null;
            switch (currentColor)
            {
                case ArrowColor.green:
                    tex = arrowGreen;
                    break;
                case ArrowColor.red:
                    tex = arrowRed;
                    break;
                case ArrowColor.tan:
                    tex = arrowTan;
                    break;
                default:
                    break;
            }
            return tex;
        }

        public ArrowColor GetArrowColor { get { return currentColor; } }

        /// <summary>
        /// Retextures the head, marker, active dashes and pooled dashes, so dashes popped later
        /// match the new color.
        /// </summary>
        public void SetArrowColor(ArrowColor color)
        {
            currentColor = color;
            Texture2D tex = GetArrowTexture();
            arrowHead.GetComponent<Renderer>().material.mainTexture = (Texture)tex;
            targetMarker.GetComponent<Renderer>().material.mainTexture = (Texture)tex;
            for (int i = 0; i < dashes.Count; i++)
                dashes[i].GetComponent<Renderer>().material.mainTexture = (Texture)GetArrowTexture();
            GameObject[] dashesInPool = dashPool.ToArray();
            for (int i = 0; i < dashesInPool.Length; i++)
            {
                dashesInPool[i].GetComponent<Renderer>().material.mainTexture = (Texture)GetArrowTexture();
            }
        }

        Vector3 WorldToSpline(Vector3 worldPos, out Vector3 lookAtPoint)
        {
            // A dash's straight-line distance from the origin, as a share of the full distance, is
            // used as the spline parameter. Example: 2.5 of 5 samples 0.5 and aims at 0.51.
            float wholeLength = (target - transform.position).magnitude;
            float currentLength = (worldPos - transform.position).magnitude;
            Vector3 result = spline.getPointOnPath(currentLength / wholeLength);
            lookAtPoint = spline.getPointOnPath((currentLength / wholeLength) + .01f);
            return result;
        }
    }
}
