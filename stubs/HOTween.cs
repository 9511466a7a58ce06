// Stand-in for the HOTween tweening library: tweens a field or property of its target by reflection,
// stepped once a frame by the host's loop (UnityEngine.Application.frame).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween {
	public enum EaseType { EaseOutQuad, EaseInCubic };

	public class TweenParms {
		internal List<(string name, object value, bool relative)> props = new List<(string, object, bool)>();
		internal Action onComplete;
		internal bool speedBased;
		internal EaseType ease;

		public TweenParms Prop(string name, object value, bool relative = false) {
			props.Add((name, value, relative));
			return this;
		}
		public TweenParms NewProp(string name, object value, bool relative = false) {
			props.Clear();
			return Prop(name, value, relative);
		}
		public TweenParms OnComplete(Action action) {
			onComplete = action;
			return this;
		}
		// The duration is read as units per second.
		public TweenParms SpeedBased() {
			speedBased = true;
			return this;
		}
		public TweenParms Ease(EaseType type) {
			ease = type;
			return this;
		}
	}

	public class Tweener {
		internal object target;
		internal float duration, elapsed;
		internal TweenParms parms;
		// From the share of the duration gone to the share of the way from start to end.
		internal Func<float, float> curve;
		(MemberInfo member, Vector3 from, Vector3 to)[] values;

		// Returns true once the tween is over; a tween whose target is destroyed ends at once.
		internal virtual bool Step(float deltaTime) {
			if (target is UnityEngine.Object obj && !obj) return true;
			if (values == null) {
				values = parms.props.Select(p => {
					var member = target.GetType().GetMember(p.name)[0];
					var from = ToVector(member is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)member).GetValue(target));
					return (member, from, p.relative ? from + ToVector(p.value) : ToVector(p.value));
				}).ToArray();
				if (parms.speedBased) duration = values.Max(v => (v.to - v.from).magnitude) / duration;
			}
			elapsed += deltaTime;
			var t = Math.Min(1, elapsed / duration);
			foreach (var v in values) {
				var value = v.from + (v.to - v.from) * curve(t);
				if (v.member is FieldInfo f) f.SetValue(target, FromVector(f.FieldType, value));
				else ((PropertyInfo)v.member).SetValue(target, FromVector(((PropertyInfo)v.member).PropertyType, value));
			}
			if (t < 1) return false;
			parms.onComplete?.Invoke();
			return true;
		}
		// Floats, Vector3s and rotations as Euler angles are all tweened as Vector3s.
		static Vector3 ToVector(object value) => value is Vector3 v ? v : value is Quaternion q ? q.eulerAngles : new Vector3(Convert.ToSingle(value), 0, 0);
		static object FromVector(Type type, Vector3 v) => type == typeof(Vector3) ? v : type == typeof(Quaternion) ? Quaternion.Euler(v) : (object)v.x;
	}

	// Plays its tweens one after another.
	public class Sequence : Tweener {
		List<Tweener> tweens = new List<Tweener>();

		public void Append(Tweener tween) {
			HOTween.tweens.Remove(tween);
			tweens.Add(tween);
		}
		public void Play() {
			HOTween.tweens.Add(this);
		}
		internal override bool Step(float deltaTime) {
			if (tweens.Count > 0 && tweens[0].Step(deltaTime)) tweens.RemoveAt(0);
			return tweens.Count == 0;
		}
	}

	public static class HOTween {
		internal static List<Tweener> tweens = new List<Tweener>();

		static HOTween() {
			Application.frame += () => {
				foreach (var tween in tweens.ToList()) {
					if (tween.Step(Time.deltaTime)) tweens.Remove(tween);
				}
			};
		}
		public static Tweener To(object target, float duration, TweenParms parms) {
			return Add(target, duration, parms, t => parms.ease == EaseType.EaseInCubic ? t * t * t : t * (2 - t));
		}
		// Swings the value towards the given one and back, fading out, so it ends where it began.
		public static Tweener Shake(object target, float duration, TweenParms parms, float amplitude, float period) {
			return Add(target, duration, parms, t => amplitude * (float)Math.Sin(2 * Math.PI * t * duration / period) * (1 - t));
		}
		// Ends the target's tweens without completing them.
		public static int Kill(object target) => tweens.RemoveAll(t => t.target == target);
		static Tweener Add(object target, float duration, TweenParms parms, Func<float, float> curve) {
			var tween = new Tweener { target = target, duration = duration, parms = parms, curve = curve };
			tweens.Add(tween);
			return tween;
		}
	}
}
