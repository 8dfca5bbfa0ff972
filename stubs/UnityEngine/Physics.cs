// Stand-in for Unity's colliders, physics queries and camera (UnityEngine.PhysicsModule and
// CoreModule). Colliders are axis-aligned boxes; Raycast and OverlapSphere test those boxes, and
// the camera projects with its position, rotation and vertical field of view.
using System;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public abstract Bounds bounds { get; }
    }

    /// <summary>
    /// The box is centred on the object's position plus center, and is not scaled or rotated.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    public struct RaycastHit
    {
        internal RaycastHit(Collider collider, float distance)
        {
            this.collider = collider;
            this.distance = distance;
        }

        public Collider collider { get; }

        public float distance { get; }
    }

    public static class Physics
    {
        /// <summary>
        /// The nearest enabled collider on an active object that the ray enters within
        /// maxDistance. A collider that holds the origin is not hit, as in Unity.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;

            foreach (Collider collider in ActiveColliders())
            {
                if (Enter(collider.bounds, origin, dir, out float distance) && distance <= maxDistance &&
                    (hitInfo.collider == null || distance < hitInfo.distance))
                {
                    hitInfo = new RaycastHit(collider, distance);
                }
            }

            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return ActiveColliders().Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();
        }

        private static Collider[] ActiveColliders()
        {
            return Object.FindObjectsByType<Collider>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Where(c => c.enabled)
                .ToArray();
        }

        private static bool Enter(Bounds box, Vector3 origin, Vector3 dir, out float distance)
        {
            distance = float.NegativeInfinity;
            float far = float.PositiveInfinity;
            Vector3 min = box.min, max = box.max;

            for (int i = 0; i < 3; i++)
            {
                if (dir[i] == 0f)
                {
                    if (origin[i] < min[i] || origin[i] > max[i])
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (min[i] - origin[i]) / dir[i];
                float t2 = (max[i] - origin[i]) / dir[i];
                distance = Math.Max(distance, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }

            return distance <= far && distance >= 0f;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        /// <summary>
        /// The first enabled camera, on an active object, tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        /// <summary>
        /// Pixels from the bottom-left corner of the screen; z is the depth in front of the camera,
        /// negative behind it.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float scale = Screen.height * 0.5f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(
                Screen.width * 0.5f + local.x / local.z * scale,
                Screen.height * 0.5f + local.y / local.z * scale,
                local.z);
        }
    }

    public static class Screen
    {
        public static int width => 1920;

        public static int height => 1080;
    }
}
