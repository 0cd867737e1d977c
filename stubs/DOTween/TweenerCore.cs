// Stand-in for DOTween's DG.Tweening.Core (TweenerCore, DOGetter, DOSetter): a tween of one value read
// through a getter and written through a setter, from its start value to its end value.
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening.Core {
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions {
        internal T2 startValue, endValue, changeValue;
        internal TPlugOptions plugOptions;
        internal DOGetter<T1> getter;
        internal DOSetter<T1> setter;
        internal readonly ABSTweenPlugin<T1, T2, TPlugOptions> plugin;
        bool hasStartValue;

        internal TweenerCore(ABSTweenPlugin<T1, T2, TPlugOptions> plugin, DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration) {
            this.plugin = plugin;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        internal override bool Startup() {
            if (!hasStartValue) {
                startValue = plugin.ToStartValue(this, getter());
                if (isRelative) endValue = plugin.Add(startValue, endValue);
            }
            changeValue = plugin.ChangeValue(this);
            return true;
        }

        internal override void Apply(float position, int loopIndex) =>
            setter(plugin.Evaluate(this, loopIndex + EasedPosition(this, position)));

        /// <summary>From(value): the tween starts at the given value instead of the current one.</summary>
        internal void SetFrom(T2 fromValue, bool setImmediately, bool relative) {
            if (relative) {
                var current = plugin.ToStartValue(this, getter());
                endValue = plugin.Add(current, endValue);
                fromValue = plugin.Add(current, fromValue);
            }
            startValue = fromValue;
            hasStartValue = true;
            if (setImmediately) SetStart();
        }

        internal override void SetFromCurrent(bool relative) {
            var current = plugin.ToStartValue(this, getter());
            startValue = relative ? plugin.Add(current, endValue) : endValue;
            endValue = current;
            hasStartValue = true;
            SetStart();
        }

        void SetStart() {
            changeValue = plugin.ChangeValue(this);
            setter(plugin.Evaluate(this, 0f));
        }
    }
}
