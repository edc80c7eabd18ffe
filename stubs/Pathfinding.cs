// Stand-in for the A* Pathfinding Project plug-in: every node is walkable, a path is the straight
// line to the nearest node, cut by the SimpleSmoothModifier, and AIPath walks straight.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    [Serializable]
    public class NavGraph
    {
    }

    [Serializable]
    public class GridGraph : NavGraph
    {
        public Vector3 center;
        public Vector3 rotation;
        public float nodeSize = 1;
        public int width;
        public int depth;

        private bool _isScanned;
        private Vector3 _scannedCenter;
        private Quaternion _scannedRotation;

        internal void Scan()
        {
            _isScanned = true;
            _scannedCenter = center;
            _scannedRotation = Quaternion.Euler(rotation);
        }

        /// <summary>
        /// The centre of the node nearest to position, or position itself before the first scan.
        /// </summary>
        internal Vector3 GetNearest(Vector3 position)
        {
            if (!_isScanned)
            {
                return position;
            }

            var local = Quaternion.Inverse(_scannedRotation) * (position - _scannedCenter);
            var x = Mathf.Clamp(Mathf.FloorToInt(local.x / nodeSize + width / 2f), 0, width - 1);
            var z = Mathf.Clamp(Mathf.FloorToInt(local.z / nodeSize + depth / 2f), 0, depth - 1);
            var nodeLocal = new Vector3((x + 0.5f - width / 2f) * nodeSize, 0, (z + 0.5f - depth / 2f) * nodeSize);
            return _scannedCenter + _scannedRotation * nodeLocal;
        }
    }

    public class GraphNode
    {
        public Vector3 position;
    }

    public struct NNInfo
    {
        public GraphNode node;
    }

    public class NNConstraint
    {
        public bool constrainWalkability = true;
        public bool walkable = true;

        public static NNConstraint Default
        {
            get { return new NNConstraint(); }
        }

        public static NNConstraint None
        {
            get { return new NNConstraint { constrainWalkability = false }; }
        }
    }

    public class AstarPath : MonoBehaviour
    {
        public static AstarPath active;

        public NavGraph[] graphs = new NavGraph[0];

        private void Awake()
        {
            active = this;
        }

        public void Scan()
        {
            foreach (var graph in graphs)
            {
                var gridGraph = graph as GridGraph;
                if (gridGraph != null)
                {
                    gridGraph.Scan();
                }
            }
        }

        /// <summary>
        /// Every node is walkable, so the constraint changes nothing.
        /// </summary>
        public NNInfo GetNearest(Vector3 position, NNConstraint constraint = null)
        {
            var nearest = position;
            // Only the first grid graph is searched, and with no grid graph the position itself
            // comes back as a node. The plug-in instead searches every graph for the closest node
            // and gives no node when none is found.
            foreach (var graph in graphs)
            {
                var gridGraph = graph as GridGraph;
                if (gridGraph != null)
                {
                    nearest = gridGraph.GetNearest(position);
                    break;
                }
            }

            return new NNInfo { node = new GraphNode { position = nearest } };
        }
    }

    public class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
    }

    public delegate void OnPathDelegate(Path p);

    public class SimpleSmoothModifier : MonoBehaviour
    {
        public float maxSegmentLength = 2;
        public int iterations = 2;
        public float strength = 0.5f;
    }

    /// <summary>
    /// Paths are computed at once but, as in the plug-in, handed to the callback in a later frame.
    /// A new request replaces one still pending.
    /// </summary>
    public class Seeker : MonoBehaviour
    {
        private Path _pendingPath;
        private OnPathDelegate _pendingCallback;

        public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback)
        {
            end = AstarPath.active.GetNearest(end).node.position;
            var path = new Path();
            var modifier = GetComponent<SimpleSmoothModifier>();
            // Points are only spaced along the straight line, at most maxSegmentLength apart: a
            // distance of 5 with maxSegmentLength 2 gives 3 pieces and 4 points, at fractions 0,
            // 1/3, 2/3 and 1. Iterations and strength are ignored, where the plug-in's modifier
            // also pulls the points toward a smooth curve.
            var pieces = modifier ? Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(start, end) / modifier.maxSegmentLength)) : 1;
            for (var i = 0; i <= pieces; i++)
            {
                path.vectorPath.Add(Vector3.Lerp(start, end, (float)i / pieces));
            }

            _pendingPath = path;
            _pendingCallback = callback;
            return path;
        }

        private void Update()
        {
            if (_pendingPath == null)
            {
                return;
            }

            var path = _pendingPath;
            _pendingPath = null;
            _pendingCallback(path);
        }
    }

    public class AIPath : MonoBehaviour
    {
        public bool canMove = true;
        public Vector3 destination;
        public float maxSpeed = 5;

        private void Awake()
        {
            destination = transform.position;
        }

        private void Update()
        {
            if (canMove)
            {
                // Moves straight toward destination at maxSpeed, with no acceleration, no turning
                // and no path search. The plug-in's AIPath asks its Seeker for a path to
                // destination, follows it and rotates toward its motion.
                transform.position = Vector3.MoveTowards(transform.position, destination, maxSpeed * Time.deltaTime);
            }
        }
    }
}
