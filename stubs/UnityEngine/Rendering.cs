// Stand-in for the Unity engine: assets, renderers, colliders with Physics.Raycast, the camera and
// text meshes. Nothing is drawn; each keeps what the scripts set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Sprite : Object { }

    public class Mesh : Object { }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureScale = new Vector2(1, 1);

        public Material() { }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
        }
    }

    public class Renderer : Component
    {
        Material assigned;
        bool ownCopy;

        /// <summary>The renderer's own copy of its material, made on the first read after assignment.</summary>
        public Material material
        {
            get
            {
                if (!ownCopy && assigned != null)
                {
                    assigned = new Material(assigned);
                    ownCopy = true;
                }
                return assigned;
            }
            set
            {
                assigned = value;
                ownCopy = false;
            }
        }

        /// <summary>A clone shares the material until it reads its own.</summary>
        internal override void Attached() { ownCopy = false; }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        internal static readonly List<BoxCollider> all = new List<BoxCollider>();
        public Vector3 size = new Vector3(1, 1, 1);
        internal override void Attached() { all.Add(this); }
        internal override void Removed() { all.Remove(this); }
    }

    public static class Physics
    {
        /// <summary>The nearest box collider along the ray within maxDistance; a ray that starts inside a box does not hit it.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            bool hit = false;
            foreach (BoxCollider box in BoxCollider.all)
            {
                Vector3 scale = box.transform.localScale;
                Vector3 half = new Vector3(box.size.x * scale.x / 2, box.size.y * scale.y / 2, box.size.z * scale.z / 2);
                float distance = Enter(ray, box.transform.position, half);
                if (distance >= 0 && distance <= maxDistance && (!hit || distance < hitInfo.distance))
                {
                    hit = true;
                    hitInfo.transform = box.transform;
                    hitInfo.distance = distance;
                }
            }
            return hit;
        }

        /// <summary>How far along the ray it enters the box, or -1; a box of no thickness on an axis is met only by crossing it.</summary>
        static float Enter(Ray ray, Vector3 centre, Vector3 half)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = ray.origin[axis] - centre[axis], direction = ray.direction[axis], h = half[axis];
                if (direction == 0)
                {
                    if (h == 0 || origin < -h || origin > h) return -1;
                    continue;
                }
                float t1 = (-h - origin) / direction, t2 = (h - origin) / direction;
                near = System.Math.Max(near, System.Math.Min(t1, t2));
                far = System.Math.Min(far, System.Math.Max(t1, t2));
            }
            return near <= far && near >= 0 ? near : -1;
        }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor;
        public float orthographicSize = 5;

        /// <summary>Orthographic: position + (screen - centre) * 2 * orthographicSize / height.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unit = 2 * orthographicSize / Screen.height;
            Vector3 at = transform.position;
            return new Vector3(at.x + (position.x - Screen.width / 2f) * unit, at.y + (position.y - Screen.height / 2f) * unit, at.z + position.z);
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }
}
