/*
 * Fires the events of one container as time passes: each CheckTrigger advances time by dt times
 * speed unless paused and returns every event not yet fired whose triggerTime has been reached.
 * Events and fired flags share indices. Reset rewinds time and clears the flags, and the two query
 * methods report whether anything is left to fire or to run.
 */
using System.Collections.Generic;

namespace ArtSharedDll
{
    // 时间轴：按触发时间依次触发容器中的事件
    public class TimeLine
    {
        private List<TimeLineEvent> mEvents;
        private bool[] mTriggered;
        private float mSpeed;
        private float mTime = 0f;
        private bool mPaused = false;

        public TimeLine(TimeLineEffectContainer container, float speed) : this(container.Events, speed) { }

        public TimeLine(RuntimeSubObjContainer container, float speed) : this(container.Events, speed) { }

        private TimeLine(List<TimeLineEvent> events, float speed)
        {
            mEvents = events;
            // The flag array is sized once, so the event list must keep its length while this
            // timeline uses it.
            mTriggered = new bool[events.Count];
            mSpeed = speed;
        }

        // 返回本次触发的事件，没有则返回 null
        public List<TimeLineEvent> CheckTrigger(float dt, bool hasReseted)
        {
            // With dt 0.1 and speed 2, time moves by 0.2.
            if (!mPaused) mTime += dt * mSpeed;

            List<TimeLineEvent> res = null;
            for (int i = 0; i < mEvents.Count; ++i)
            {
                // One call can fire several events: going from 0.15 to 0.45 fires those at 0.2 and
                // 0.4 together.
                if (mTriggered[i] || mEvents[i].triggerTime > mTime) continue;
                mTriggered[i] = true;
                // 循环重置后，唯一触发的事件不再触发
                if (hasReseted && mEvents[i].onlyTriggerOnce) continue;
                if (res == null) res = new List<TimeLineEvent>();
                res.Add(mEvents[i]);
            }
            return res;
        }

        public float GetTime()
        {
            return mTime;
        }

        public void Reset(float time)
        {
            // Events at or before the new time fire on the next CheckTrigger, e.g. Reset(0.3)
            // fires one at 0.2 at once.
            mTime = time;
            for (int i = 0; i < mTriggered.Length; ++i)
                mTriggered[i] = false;
        }

        public void Pause()
        {
            mPaused = true;
        }

        public void Resume()
        {
            mPaused = false;
        }

        public bool HaveUntriggeredEvent()
        {
            for (int i = 0; i < mTriggered.Length; ++i)
            {
                if (!mTriggered[i]) return true;
            }
            return false;
        }

        // 所有特效都已触发，且都已过了持续时间
        public bool IsAllEffectShouldBeDead()
        {
            for (int i = 0; i < mEvents.Count; ++i)
            {
                EffectInfoBase eff = mEvents[i] as EffectInfoBase;
                if (eff == null) continue;
                // Only effect events count; each must have fired and run out, e.g. 0.2 + 0.5 = 0.7
                // for the slash. A list without effects gives true.
                if (!mTriggered[i] || mTime < eff.triggerTime + eff.maxDuration) return false;
            }
            return true;
        }
    }
}
