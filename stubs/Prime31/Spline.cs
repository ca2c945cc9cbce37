// Stand-in for Prime31 ZestKit's Spline (Prime31.ZestKit): a Catmull-Rom curve (or straight lines) through nodes.
using System;
using UnityEngine;

namespace Prime31.ZestKit
{
    public class Spline
    {
        private readonly Vector3[] _nodes;
        private readonly bool _useStraightLines;
        private float[] _segmentEnds;

        public Spline(Vector3[] nodes, bool useStraightLines = false)
        {
            _nodes = nodes;
            _useStraightLines = useStraightLines;
        }

        // Spreads the path's 0..1 range over the segments in proportion to their lengths.
        public void buildPath()
        {
            _segmentEnds = new float[Math.Max(1, _nodes.Length - 1)];
            float total = 0f;
            for (int i = 0; i < _nodes.Length - 1; i++) _segmentEnds[i] = total += Vector3.Distance(_nodes[i], _nodes[i + 1]);
            for (int i = 0; i < _segmentEnds.Length; i++) _segmentEnds[i] = total > 0f ? _segmentEnds[i] / total : (i + 1f) / _segmentEnds.Length;
        }

        public Vector3 getPointOnPath(float t)
        {
            if (_segmentEnds == null) buildPath();
            if (_nodes.Length < 2) return _nodes.Length == 1 ? _nodes[0] : Vector3.zero;
            t = Mathf.Clamp01(t);
            int i = 0;
            while (i < _segmentEnds.Length - 1 && _segmentEnds[i] < t) i++;
            float start = i == 0 ? 0f : _segmentEnds[i - 1], span = _segmentEnds[i] - start;
            float u = span > 0f ? (t - start) / span : 1f;
            Vector3 p1 = _nodes[i], p2 = _nodes[i + 1];
            if (_useStraightLines) return Vector3.LerpUnclamped(p1, p2, u);
            Vector3 p0 = _nodes[Math.Max(i - 1, 0)], p3 = _nodes[Math.Min(i + 2, _nodes.Length - 1)];
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (3f * p1 - p0 - 3f * p2 + p3) * (u * u * u));
        }
    }
}
