/*
 * Keeps a static list of periodic callbacks that run only when the host calls onProgramTimerTick,
 * which first advances a 64-bit millisecond counter and then polls each target. Owners are held
 * weakly, so registering does not keep them alive, and a target is dropped once its owner reads
 * null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace Alvetro.Utils {
	public class GlobalTimer {
		static List<Target> targets = new List<Target>();
		static long _t = 0;
		public static long TickCount64 { get { return _t; } }

		[DebuggerDisplay("Target = {targetname}")]
		class Target {
			public long lastInvoke_ms;
			public long interval_ms;
			public WeakReference owner;
			public MethodInfo method;
			public bool tick() {
				object target = this.owner.Target;
				if (target == null)
					return true;

				long thisTick = GlobalTimer.TickCount64;

				// The check is strictly greater: with an interval of 100 and a last run at 1000, a
				// tick at 1100 skips and one at 1101 runs.
				if ((thisTick - lastInvoke_ms) > interval_ms) {
					lastInvoke_ms = thisTick;
					method.Invoke(target, null);
				}
				return false;
			}
			private string targetname { get { return this.owner?.Target?.ToString(); } }
		}

		public static void addTimerTarget(Action onTick, int interval_ms) {
			Target target = new Target();
			target.interval_ms = interval_ms;
			target.owner = new WeakReference(onTick.Target);
			target.method = onTick.Method;
			targets.Add(target);
		}

		/// <summary>
		/// Every entry whose owner matches by reference gets its owner cleared, and the next tick
		/// then removes it.
		/// </summary>
		public static void removeTimerTarget(object owner) {
			for (int i = 0; i < targets.Count; i++) {
				if (targets[i].owner.Target == owner)
					targets[i].owner.Target = null;
			}
		}

		static int lastTick;
		static void updateTickCount64() {
			// Int subtraction wraps, so the delta stays right across a TickCount rollover; on the
			// first call lastTick is 0, so the whole current TickCount is added.
			int thisTick = Environment.TickCount;
			int delta = thisTick - lastTick;
			lastTick = thisTick;
			_t += delta;
		}
		public static void onProgramTimerTick() {
			updateTickCount64();

			for (int i = 0; i < targets.Count; i++) {
				if (targets[i].tick())
					targets.RemoveAt(i--);
			}
		}
	}
}
