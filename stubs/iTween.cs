// Stand-in for the iTween animation library: Hash and ScaleTo, a linear tween of localScale to
// "scale" over "time" seconds after "delay", stepped by the engine stand-in's frames.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween {
	class Tween { public Transform target; public Vector3 from, to; public float time, elapsed; }
	static readonly List<Tween> tweens = new List<Tween>();

	public static Hashtable Hash(params object[] args) {
		var hash = new Hashtable();
		for (int i = 0; i < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void ScaleTo(GameObject target, Hashtable args) => tweens.Add(new Tween {
		target = target.transform, from = target.transform.localScale, to = (Vector3)args["scale"],
		time = Convert.ToSingle(args["time"] ?? 1f), elapsed = -Convert.ToSingle(args["delay"] ?? 0f) });

	internal static void Step(float deltaTime) {
		foreach (var t in tweens.ToArray()) {
			if (!t.target) { tweens.Remove(t); continue; }
			if ((t.elapsed += deltaTime) < 0) continue;
			float k = Math.Min(1, t.elapsed / t.time);
			t.target.localScale = t.from + (t.to - t.from) * k;
			if (k >= 1) tweens.Remove(t);
		}
	}

	internal static void Reset() => tweens.Clear();
}
