// Stand-in for Unity's trigger colliders (Collider, BoxCollider, SphereCollider) and LayerMask; no rigid-body physics.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Collider, this stub has no enabled property.
    /// </summary>
    public class Collider : Component
    {
        [SerializeField] internal bool m_IsTrigger;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

        /// <summary>World axis-aligned bounds.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] internal Vector3 m_Center;
        [SerializeField] internal Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        /// <summary>The box of the transformed corners.</summary>
        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 h = m_Size * 0.5f, min = Vector3.one * float.MaxValue, max = -min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = t.TransformPoint(m_Center + new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z));
                    for (int k = 0; k < 3; k++)
                    {
                        min[k] = Math.Min(min[k], p[k]);
                        max[k] = Math.Max(max[k], p[k]);
                    }
                }
                Bounds b = new Bounds();
                b.SetMinMax(min, max);
                return b;
            }
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] internal Vector3 m_Center;
        [SerializeField] internal float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = m_Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * r));
            }
        }
    }

    /// <summary>
    /// This stub holds no mask value and has only the name lookups; Unity's LayerMask wraps an int,
    /// with value and implicit int conversions.
    /// </summary>
    public struct LayerMask
    {
        /// <summary>-1 when the host's layer table has no such name.</summary>
        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(EngineHost.s_Layers, layerName);
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < EngineHost.s_Layers.Length ? EngineHost.s_Layers[layer] : "";
    }
}
