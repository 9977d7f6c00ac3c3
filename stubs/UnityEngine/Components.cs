// Stand-in for the Unity engine's built-in components (UnityEngine): rendering, text, animation, sound and camera.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Sprite(string name) { this.name = name; }
    }

    public class Renderer : Component
    {
        // A 1x1 box times the object's scale.
        public Bounds bounds => new Bounds { extents = transform.localScale / 2 };
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class TextMesh : Component
    {
        public string text;
        public Color color = Color.white;
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
        public Rect rect => new Rect { width = sizeDelta.x };
        public Transform parent => transform.parent;
    }

    public class Animator : Behaviour
    {
        public string state;

        /// <summary>
        /// Here it only records and prints the state name; Unity's Animator plays that state from
        /// its controller.
        /// </summary>
        public void Play(string stateName)
        {
            state = stateName;
            Console.WriteLine($"anim {transform.path} {stateName}");
        }
    }

    public class AudioClip : Object
    {
        public readonly float length;
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public float pitch = 1;
        double until;

        // Playing while a clip started on it has not yet run its length in real time.
        public bool isPlaying => Engine.realTime < until - 1e-6;

        public void Play()
        {
            until = 0;
            PlayOneShot(clip);
        }

        public void PlayOneShot(AudioClip c)
        {
            if (!c) return;
            until = Math.Max(until, Engine.realTime + c.length);
            if (!mute) Console.WriteLine($"sound {name} {c.name}");
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// This is a fixed 16:9 here, whereas Unity works out a camera's aspect from its viewport
        /// and the screen size.
        /// </summary>
        public float aspect = 16f / 9;
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }
}
