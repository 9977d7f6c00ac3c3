// Stand-in for the DOTween tween library (DG.Tweening): a sprite's fade, frame by frame, with loops.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum LoopType { Restart, Yoyo }

    public static class DOTween
    {
        public static void Init() { }
    }

    public class Tweener
    {
        public float timeScale = 1;
        internal int loops = 1;
        internal LoopType loopType;

        // -1 loops for ever; Yoyo runs back and forth.
        public Tweener SetLoops(int loops, LoopType loopType)
        {
            this.loops = loops;
            this.loopType = loopType;
            return this;
        }
    }

    public static class ShortcutExtensions
    {
        // Moves the colour's alpha to the end value over the duration, scaled by the tween's timeScale.
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            Tweener tween = new Tweener();
            float from = target.color.a, to = endValue, elapsed = 0;
            int done = 0;
            Engine.updaters.Add(() =>
            {
                if (!target) return false;
                elapsed += Time.deltaTime * tween.timeScale;
                bool loopEnds = elapsed >= duration;
                Color c = target.color;
                c.a = Mathf.Lerp(from, to, elapsed / duration);
                target.color = c;
                if (!loopEnds) return true;
                if (tween.loops != -1 && ++done >= tween.loops) return false;
                elapsed -= duration;
                if (tween.loopType == LoopType.Yoyo) (from, to) = (to, from);
                return true;
            });
            return tween;
        }
    }
}

// AI_Control imports these namespaces and calls nothing in them; a namespace only exists with a type in it.
namespace DG.Tweening.Core.Enums { class Namespace { } }
namespace DG.Tweening.Plugins.Options { class Namespace { } }
