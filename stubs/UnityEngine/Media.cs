// Stand-in for the Unity engine (UnityEngine): Animation, renderers, materials, meshes, texts and textures (blank placeholders).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A clip state. The stand-in has no clips: every name exists and every clip lasts 2 s. A queued
    /// state (PlayQueued) plays once and then is gone (compares equal to null); the others loop until stopped.</summary>
    public sealed class AnimationState
    {
        internal readonly string clipName;
        internal bool queued;
        internal bool waiting;
        internal bool dead;

        public float speed = 1f;
        public float time;
        public int layer;
        public bool enabled;

        internal AnimationState(string clipName, bool queued)
        {
            this.clipName = clipName;
            this.queued = queued;
            waiting = queued;
        }

        public string name => queued ? clipName + " - Queued Clone" : clipName;
        public float length => 2f;
        private static bool IsNull(AnimationState s) => ReferenceEquals(s, null) || s.dead;

        public static bool operator ==(AnimationState a, AnimationState b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(AnimationState a, AnimationState b) => !(a == b);
        public static implicit operator bool(AnimationState s) => !IsNull(s);
        public override bool Equals(object o) => o is AnimationState ? this == (AnimationState)o : o == null && IsNull(this);
        public override int GetHashCode() => clipName.GetHashCode();
    }

    public class Animation : Behaviour, IEnumerable
    {
        private List<AnimationState> states = new List<AnimationState>();
        private AnimationState current;

        /// <summary>For the host's screen: the clip playing (the one started last), or "" when none plays.</summary>
        public string CurrentName
        {
            get
            {
                AnimationState s = current != null && current.enabled ? current : states.Find(x => x.enabled);
                return s != null ? s.clipName : string.Empty;
            }
        }

        public bool isPlaying => states.Exists(delegate(AnimationState s) { return s.enabled; });
        /// <summary>
        /// This stub switches clips at once as Play does, while Unity blends from the old clip to
        /// the new one over a fade time, 0.3 seconds by default.
        /// </summary>
        public void CrossFade(string name) => Play(name);
        public IEnumerator GetEnumerator() => states.ToArray().GetEnumerator();

        private AnimationState State(string name)
        {
            AnimationState s = states.Find(delegate(AnimationState x) { return !x.queued && x.clipName == name; });
            if (s == null)
            {
                s = new AnimationState(name, false);
                states.Add(s);
            }
            return s;
        }

        /// <summary>Plays the clip and stops the others; a clip already playing goes on from where it is.</summary>
        public bool Play(string name)
        {
            AnimationState s = State(name);
            // This stub halts every other state on any layer, while Unity's Play stops only the
            // clips on the same layer by default.
            states.Where(o => o != s).ToList().ForEach(Halt);
            if (!s.enabled)
            {
                s.enabled = true;
                s.time = 0f;
            }
            current = s;
            // This stub always returns true, while Unity returns false when the clip cannot be
            // played, such as a name the component has no clip for.
            return true;
        }

        public void Stop()
        {
            states.ToList().ForEach(Halt);
            current = null;
        }

        private void Halt(AnimationState s)
        {
            s.enabled = false;
            s.time = 0f;
            if (s.queued)
            {
                s.dead = true;
                states.Remove(s);
            }
        }

        /// <summary>A copy of the clip's state that starts when nothing else plays, plays once and is then gone.</summary>
        public AnimationState PlayQueued(string name)
        {
            AnimationState q = new AnimationState(name, true);
            q.speed = State(name).speed;
            states.Add(q);
            StartNextQueued();
            return q;
        }

        private void StartNextQueued()
        {
            if (!isPlaying)
            {
                AnimationState next = states.Find(delegate(AnimationState s) { return s.waiting; });
                if (next != null)
                {
                    next.waiting = false;
                    next.enabled = true;
                    current = next;
                }
            }
        }

        internal static void StepAll(IEnumerable<GameObject> objects)
        {
            foreach (GameObject go in objects)
            {
                Animation a = go.GetComponent<Animation>();
                if (a != null && a.enabled && go.Live)
                {
                    a.Step(Time.deltaTime);
                }
            }
        }

        private void Step(float dt)
        {
            foreach (AnimationState s in states.ToArray())
            {
                if (!s.enabled)
                {
                    continue;
                }
                s.time += dt * s.speed;
                if (s.queued && s.time >= s.length)
                {
                    Halt(s);
                }
                else if (s.time >= s.length)
                {
                    s.time %= s.length;
                }
            }
            StartNextQueued();
        }

        internal override void CopyTo(Component copy, Func<object, object> remap)
        {
            Animation a = (Animation)copy;
            a.enabledFlag = enabledFlag;
            foreach (AnimationState s in states)
            {
                if (!s.queued)
                {
                    AnimationState c = a.State(s.clipName);
                    c.speed = s.speed;
                    c.layer = s.layer;
                }
            }
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Vector2 mainTextureOffset;

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        private Material mat;

        /// <summary>This renderer's own material (a copy of the source's in an Instantiate copy).</summary>
        public Material material
        {
            get { return mat ?? (mat = new Material()); }
            set { mat = value; }
        }

        internal override void CopyTo(Component copy, Func<object, object> remap)
        {
            ((Renderer)copy).enabled = enabled;
            ((Renderer)copy).mat = mat != null ? new Material(mat) : null;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
    }

    /// <summary>Holds its own mesh: a unit quad (corners bottom left, bottom right, top left, top right) unless given another.</summary>
    public class MeshFilter : Component
    {
        private Mesh own;

        public Mesh mesh
        {
            get
            {
                return own ?? (own = new Mesh
                {
                    vertices = new Vector3[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) },
                    uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
                });
            }
            set { own = value; }
        }

        internal override void CopyTo(Component copy, Func<object, object> remap)
        {
            ((MeshFilter)copy).own = own == null ? null : new Mesh { vertices = (Vector3[])own.vertices.Clone(), uv = (Vector2[])own.uv.Clone() };
        }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
    }

    public class GUIText : Behaviour
    {
        public string text = string.Empty;
        private Material mat;

        public Material material
        {
            get { return mat ?? (mat = new Material()); }
            set { mat = value; }
        }
    }

    public class GUITexture : Behaviour
    {
        public Texture texture;
        public Rect pixelInset;

        /// <summary>Whether the screen point (pixels, origin bottom left) falls in the texture's rectangle: the
        /// transform's x, y as a fraction of the screen plus pixelInset.</summary>
        public bool HitTest(Vector3 screenPosition)
        {
            Vector3 p = transform.position;
            float x = p.x * Screen.width + pixelInset.x, y = p.y * Screen.height + pixelInset.y;
            return screenPosition.x >= x && screenPosition.x < x + pixelInset.width
                && screenPosition.y >= y && screenPosition.y < y + pixelInset.height;
        }
    }

    /// <summary>A blank placeholder with a size.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
