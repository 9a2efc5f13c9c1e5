// Stand-in for the DOTween tween library (DG.Tweening): real tweens of transforms, advanced each frame by a hidden
// MonoBehaviour as the library does. Only the calls the game scripts make.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, InOutQuad, OutQuad, InOutSine }
    public enum LoopType { Restart, Yoyo }

    public class Tween
    {
        internal Transform target;
        internal float duracion, pasado;
        internal Action<float> aplica;
        Action alTerminar;
        Ease ease = Ease.OutQuad;
        int loops = 1;
        LoopType loopType;
        internal bool hecho;
        public float timeScale = 1;

        public Tween OnComplete(Action action) { alTerminar = action; return this; }
        public Tween SetEase(Ease ease) { this.ease = ease; return this; }
        public Tween SetLoops(int loops, LoopType loopType) { this.loops = loops; this.loopType = loopType; return this; }
        internal bool Infinito => loops < 0;

        internal void Avanza(float dt)
        {
            pasado += dt * timeScale;
            int vuelta = duracion > 0 ? (int)(pasado / duracion) : int.MaxValue;
            if (!Infinito && vuelta >= loops) { Termina(true); return; }
            float t = pasado / duracion - vuelta;
            aplica(Curva(loopType == LoopType.Yoyo && vuelta % 2 == 1 ? 1 - t : t));
        }

        internal void Termina(bool llamar)
        {
            aplica(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0 : 1);
            hecho = true;
            if (llamar) alTerminar?.Invoke();
        }

        float Curva(float t) => ease switch
        {
            Ease.Linear => t,
            Ease.InOutQuad => t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t),
            Ease.OutQuad => 1 - (1 - t) * (1 - t),
            _ => (1 - MathF.Cos(MathF.PI * t)) / 2,
        };
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static GameObject motor;

        /// <summary>
        /// A target that is not a Transform throws here, unlike DOTween, which takes any object as
        /// target or id.
        /// </summary>
        public static bool IsTweening(object target) => tweens.Any(t => !t.hecho && t.target == (Transform)target);

        internal static Tween Nuevo(Transform target, float duracion, Action<float> aplica)
        {
            if (!motor) motor = new GameObject("[DOTween]").AddComponent<Motor>().gameObject;
            Tween t = new Tween { target = target, duracion = duracion, aplica = aplica };
            tweens.Add(t);
            return t;
        }

        internal static void Avanza(float dt)
        {
            foreach (Tween t in tweens.ToArray())
                if (!t.target) t.hecho = true;
                else if (!t.hecho) t.Avanza(dt);
            tweens.RemoveAll(t => t.hecho);
        }

        internal static int Para(Transform target, bool completar, bool llamar)
        {
            Tween[] suyos = tweens.Where(t => t.target == target && !t.hecho).ToArray();
            foreach (Tween t in suyos)
                if (completar && !t.Infinito) t.Termina(llamar);
                else t.hecho = true;
            return suyos.Length;
        }

        class Motor : MonoBehaviour
        {
            void Update() => Avanza(Time.deltaTime);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOMove(this Transform t, Vector3 endValue, float duration)
        {
            Vector3 desde = t.position;
            return DOTween.Nuevo(t, duration, k => t.position = Vector3.Lerp(desde, endValue, k));
        }

        public static Tween DOMoveY(this Transform t, float endValue, float duration)
        {
            float desde = t.position.y;
            return DOTween.Nuevo(t, duration, k => { Vector3 p = t.position; p.y = desde + (endValue - desde) * k; t.position = p; });
        }

        public static Tween DOLocalRotate(this Transform t, Vector3 endValue, float duration)
        {
            Quaternion desde = t.localRotation, hasta = Quaternion.Euler(endValue);
            return DOTween.Nuevo(t, duration, k => t.localRotation = Quaternion.Slerp(desde, hasta, k));
        }

        public static Tween DOLookAt(this Transform t, Vector3 towards, float duration)
        {
            Quaternion desde = t.rotation, hasta = (towards - t.position).sqrMagnitude > 1e-10f ? Quaternion.LookRotation(towards - t.position, Vector3.up) : desde;
            return DOTween.Nuevo(t, duration, k => t.rotation = Quaternion.Slerp(desde, hasta, k));
        }

        public static int DOComplete(this Transform t, bool withCallbacks = false) => DOTween.Para(t, true, withCallbacks);
        public static int DOKill(this Transform t, bool complete = false) => DOTween.Para(t, complete, false);
    }
}
