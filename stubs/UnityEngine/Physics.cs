// Stand-in for the Unity engine (UnityEngine): plain physics (ground plane, box colliders, CharacterController, raycasts), NavMesh and Camera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has an Above = 2 flag for hits on the controller's top; this stub has no such
    /// flag, so Move never reports one.
    /// </summary>
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Below = 4,
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    /// <summary>
    /// Only point and collider are set; Unity's RaycastHit also gives distance, normal and more.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;

        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
    }

    /// <summary>An axis-aligned box of that size around the transform's position, rotation ignored.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The box also ignores the transform's scale and has no center offset, where Unity scales
        /// the box with the transform and shifts it by center.
        /// </summary>
        internal void WorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 c = transform.position;
            Vector3 s = size * 0.5f;
            min = c - s;
            max = c + s;
        }
    }

    public class ControllerColliderHit
    {
        public GameObject gameObject;
    }

    /// <summary>A body of radius and height standing on the object's position (its feet). It never goes below the
    /// ground plane (the object named "Ground", else y = 0); box colliders block its horizontal moves.</summary>
    public class CharacterController : Collider
    {
        public float height = 2f;
        public float radius = 0.5f;
        /// <summary>
        /// Has no effect in this stub; in Unity turning it off stops other bodies colliding with
        /// this controller.
        /// </summary>
        public bool detectCollisions = true;
        private bool grounded;
        private CollisionFlags flags;

        public bool isGrounded => grounded;
        public CollisionFlags collisionFlags => flags;

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            Vector3 p = start;
            CollisionFlags f = CollisionFlags.None;
            List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
            GameObject ground = Physics.Ground();

            Vector3 side = p + new Vector3(motion.x, 0, motion.z);
            BoxCollider box = Blocking(start, side, ground);
            // A blocked horizontal move is dropped whole; Unity's controller slides along the
            // obstacle.
            if (box != null)
            {
                f |= CollisionFlags.Sides;
                hits.Add(new ControllerColliderHit { gameObject = box.gameObject });
            }
            else
            {
                p = side;
            }
            // Boxes neither hold up nor stop vertical motion, so the controller cannot stand on
            // one as it can in Unity.
            Vector3 up = p + new Vector3(0, motion.y, 0);
            float groundY = Physics.GroundHeight(ground);
            if (up.y <= groundY + 1e-4f)
            {
                up.y = groundY;
                f |= CollisionFlags.Below;
                if (ground != null)
                {
                    hits.Add(new ControllerColliderHit { gameObject = ground });
                }
            }
            transform.position = up;
            flags = f;
            grounded = (f & CollisionFlags.Below) != 0;
            foreach (ControllerColliderHit hit in hits)
            {
                gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
            }
            return f;
        }

        // The first box the body would enter by going from one foot position to the other.
        private BoxCollider Blocking(Vector3 from, Vector3 to, GameObject ground)
        {
            foreach (BoxCollider box in Physics.Boxes(~0))
            {
                if (box.gameObject == ground || box.transform.root == transform.root)
                {
                    continue;
                }
                Vector3 min, max;
                box.WorldBox(out min, out max);
                if (Overlaps(to, min, max) && !Overlaps(from, min, max))
                {
                    return box;
                }
            }
            return null;
        }

        private bool Overlaps(Vector3 feet, Vector3 min, Vector3 max) =>
            feet.x + radius > min.x && feet.x - radius < max.x && feet.z + radius > min.z && feet.z - radius < max.z
                && feet.y + height > min.y && feet.y < max.y;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        internal static GameObject Ground() => GameObject.Find("Ground");
        internal static float GroundHeight(GameObject ground) => ground != null ? ground.transform.position.y : 0f;

        internal static IEnumerable<BoxCollider> Boxes(int layerMask)
        {
            foreach (GameObject go in Player.AllObjects)
            {
                if (go.Live && ((1 << go.layer) & layerMask) != 0)
                {
                    foreach (BoxCollider box in go.GetComponents<BoxCollider>())
                    {
                        yield return box;
                    }
                }
            }
        }

        /// <summary>Nearest hit among the box colliders of the mask's layers and, when the Ground object has a
        /// collider, the ground plane.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            float best = distance;
            GameObject ground = Ground();
            foreach (BoxCollider box in Boxes(layerMask))
            {
                Vector3 min, max;
                float t;
                box.WorldBox(out min, out max);
                if (box.gameObject != ground && HitBox(ray, min, max, best, out t))
                {
                    best = t;
                    found = true;
                    hitInfo = new RaycastHit { point = ray.GetPoint(t), collider = box };
                }
            }
            Collider groundCollider = ground != null ? ground.GetComponent<Collider>() : null;
            if (groundCollider != null && ((1 << ground.layer) & layerMask) != 0 && ray.direction.y != 0f)
            {
                // The ground is an endless plane at its object's height whatever its collider's
                // shape, where Unity tests the collider itself.
                float t = (GroundHeight(ground) - ray.origin.y) / ray.direction.y;
                if (t >= 0f && t <= best)
                {
                    found = true;
                    hitInfo = new RaycastHit { point = ray.GetPoint(t), collider = groundCollider };
                }
            }
            return found;
        }

        private static bool HitBox(Ray ray, Vector3 min, Vector3 max, float maxDistance, out float tmin)
        {
            tmin = 0f;
            float tmax = maxDistance;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i];
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < min[i] || o > max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - o) / d, t2 = (max[i] - o) / d;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                if (t1 > tmin)
                {
                    tmin = t1;
                    axis = i;
                }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax)
                {
                    return false;
                }
            }
            return axis >= 0;
        }
    }

    public struct NavMeshHit
    {
        public Vector3 position;
    }

    /// <summary>The walkable surface is the ground plane.</summary>
    public static class NavMesh
    {
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int allowedMask)
        {
            hit = new NavMeshHit();
            float y = Physics.GroundHeight(Physics.Ground());
            // Only the vertical distance counts and allowedMask is ignored; Unity looks for the
            // nearest nav mesh point in all axes within the mask's areas.
            float d = Math.Abs(sourcePosition.y - y);
            if (d > maxDistance)
            {
                return false;
            }
            hit.position = new Vector3(sourcePosition.x, y, sourcePosition.z);
            return true;
        }
    }

    /// <summary>Walks straight to its destination (on the ground plane) at speed, turning to face its way.</summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        private Vector3 target;
        private bool path;

        public Vector3 destination
        {
            get { return target; }
            set { SetDestination(value); }
        }

        /// <summary>A new destination's path is computed at the agent's next step, which runs after Update, as Unity's navigation update.</summary>
        public bool pathPending { get; private set; }

        /// <summary>Straight-line distance to the destination; 0 without one or while its path is pending (the agent loses it when disabled).</summary>
        public float remainingDistance => path && enabled && !pathPending ? Vector3.Distance(transform.position, target) : 0f;

        public bool SetDestination(Vector3 point)
        {
            target = new Vector3(point.x, Physics.GroundHeight(Physics.Ground()), point.z);
            pathPending = true;
            return path = true;
        }

        internal override void EnabledFlagChanged() => path = pathPending = false;

        internal static void StepAll(IEnumerable<GameObject> objects)
        {
            foreach (GameObject go in objects)
            {
                NavMeshAgent agent = go.GetComponent<NavMeshAgent>();
                if (agent != null && agent.enabled && agent.path && go.Live)
                {
                    agent.pathPending = false;
                    Vector3 p = agent.transform.position, d = agent.target - p;
                    float step = agent.speed * Time.deltaTime;
                    // Full speed with no acceleration and an instant turn; Unity's agent
                    // accelerates, turns at its angularSpeed and steers around obstacles.
                    agent.transform.position = d.magnitude <= step ? agent.target : p + d.normalized * step;
                    if (new Vector3(d.x, 0, d.z).sqrMagnitude > 1e-6f)
                    {
                        agent.transform.rotation = Quaternion.LookRotation(new Vector3(d.x, 0, d.z));
                    }
                }
            }
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;

        /// <summary>The camera being rendered: during OnGUI the main camera, during OnPostRender that camera; else null.</summary>
        public static Camera current { get; internal set; }

        /// <summary>The first enabled camera on an active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Player.AllObjects)
                {
                    Camera cam = go.tag == "MainCamera" && go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if (cam != null && cam.enabled)
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        public static Camera mainCamera => main;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>Perspective ray through a screen point (pixels, origin bottom left), starting on the near plane.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (2f * position.x / Screen.width - 1f) * tan * aspect;
            float y = (2f * position.y / Screen.height - 1f) * tan;
            Vector3 local = new Vector3(x, y, 1f);
            Quaternion r = transform.rotation;
            return new Ray(transform.position + r * (local * nearClipPlane), r * local);
        }
    }
}
