/*
 * Pairs a game object with its classification and a world-space box around its enabled colliders
 * on active objects; the box is computed once, in the constructor.
 */
using UnityEngine;

namespace PeakObjectIdentifier
{
    public sealed class HighlightEntry
    {
        public GameObject GameObject;
        public Classification Classification;
        /// <summary>
        /// The constructor never leaves this null: if no usable collider is found, or any exception
        /// occurs, a 0.75-unit cube at the object's position is used.
        /// </summary>
        public Bounds? Bounds;

        public HighlightEntry(GameObject go, Classification classification)
        {
            GameObject = go;
            Classification = classification;
            Bounds = CalculateBounds(go);
        }

        private static Bounds? CalculateBounds(GameObject go)
        {
            try
            {
                Bounds? result = null;
                Collider[] colliders = go.GetComponentsInChildren<Collider>();

                for (int i = 0; i < colliders.Length; i++)
                {
                    Collider c = colliders[i];
                    if (c == null || !c.enabled || c.gameObject == null || !c.gameObject.activeInHierarchy) continue;

                    if (!result.HasValue)
                    {
                        result = c.bounds;
                    }
                    else
                    {
                        // Value yields a copy, so Encapsulate runs on a local that is then stored
                        // back; calling it on result.Value would change only a temporary.
                        Bounds b = result.Value;
                        b.Encapsulate(c.bounds);
                        result = b;
                    }
                }

                if (!result.HasValue)
                {
                    result = new Bounds(go.transform.position, Vector3.one * 0.75f);
                }

                return result;
            }
            catch
            {
                return new Bounds(go.transform.position, Vector3.one * 0.75f);
            }
        }
    }
}
