// Stand-in for the Unity engine: raycasts against the BoxColliders of live objects.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator LayerMask(int mask) => new LayerMask { value = mask };
    }

    public struct RaycastHit
    {
        public Transform transform;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Raycast(origin, direction, out RaycastHit hitInfo, maxDistance, layerMask);
        }

        // The nearest box on a layer in the mask wins; a box the ray starts inside is not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            // Distances here are measured in lengths of direction, which is not normalized; Unity
            // measures maxDistance in world units whatever the direction's length.
            float nearest = maxDistance;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0)
                {
                    continue;
                }
                Quaternion back = Quaternion.Inverse(box.transform.rotation);
                Vector3 start = back * (origin - box.transform.position) - box.center;
                Vector3 way = back * direction;
                Vector3 half = box.size * 0.5f;
                if (Math.Abs(start.x) < half.x && Math.Abs(start.y) < half.y && Math.Abs(start.z) < half.z)
                {
                    continue;
                }
                float near = 0f;
                float far = nearest;
                if (Slab(start.x, way.x, half.x, ref near, ref far) && Slab(start.y, way.y, half.y, ref near, ref far)
                    && Slab(start.z, way.z, half.z, ref near, ref far))
                {
                    nearest = near;
                    hitInfo.transform = box.transform;
                }
            }
            return hitInfo.transform != null;
        }

        static bool Slab(float start, float way, float half, ref float near, ref float far)
        {
            if (Math.Abs(way) < 1e-6f)
            {
                return Math.Abs(start) <= half;
            }
            float a = (-half - start) / way;
            float b = (half - start) / way;
            near = Math.Max(near, Math.Min(a, b));
            far = Math.Min(far, Math.Max(a, b));
            return near <= far;
        }
    }
}
