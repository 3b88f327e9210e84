// Stand-in for Unity's physics queries and layers: Collider, Physics.OverlapSphereNonAlloc and
// LayerMask. A collider is a point at its object's position.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component { }

    public static class Physics
    {
        /// <summary>
        /// Fills results with the colliders of active objects within radius whose layer is in the
        /// mask, as many as fit, and returns how many it put there.
        /// </summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask)
        {
            int count = 0;
            foreach (Collider c in Object.s_live.OfType<Collider>())
            {
                if (count < results.Length && c.gameObject.activeInHierarchy && (layerMask & (1 << c.gameObject.layer)) != 0
                    && Vector3.Distance(position, c.transform.position) <= radius)
                {
                    results[count++] = c;
                }
            }
            return count;
        }
    }

    public struct LayerMask
    {
        private static readonly string[] s_layers = { "Default", "", "", "", "", "UI", "piece", "piece_nonsolid", "static_solid", "Default_small" };

        public static int NameToLayer(string layerName) => Array.IndexOf(s_layers, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
