// A plain stand-in for Unity's Renderer and its kinds: the materials, kept as state (material is this
// renderer's own copy, made on the first get; sharedMaterial the shared asset). Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool enabledSelf = true;
        [SerializeField] private Material shared;
        private bool ownsMaterial;

        public bool enabled
        {
            get => enabledSelf;
            set => enabledSelf = value;
        }

        public Material sharedMaterial
        {
            get => shared;
            set
            {
                shared = value;
                ownsMaterial = false;
            }
        }

        // Setting it makes the renderer use the given material as its own, so a later get returns it.
        public Material material
        {
            get
            {
                if (!ownsMaterial && shared != null)
                {
                    shared = new Material(shared) { name = shared.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                ownsMaterial = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        [SerializeField] private Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public AnimationCurve widthCurve { get; set; }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];

        // Fills the first positionCount points from the array.
        public void SetPositions(Vector3[] points) => Array.Copy(points, positions, Math.Min(points.Length, positions.Length));
    }

    // The trail's points are kept as state: nothing records the object's path, the host adds points with AddPosition.
    public class TrailRenderer : Renderer
    {
        private readonly List<Vector3> points = new List<Vector3>();

        public int positionCount => points.Count;

        public int GetPositions(Vector3[] positions)
        {
            int count = Math.Min(positions.Length, points.Count);
            points.CopyTo(0, positions, 0, count);
            return count;
        }

        public void SetPositions(Vector3[] positions)
        {
            points.Clear();
            points.AddRange(positions);
        }

        public void AddPosition(Vector3 position) => points.Add(position);
    }
}
