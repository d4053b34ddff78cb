/*
 * Keeps visual buff controllers keyed by buff instance ID and applies pause, resume, per-frame
 * update and disposal to every one. Add keeps the first controller for an ID, and Remove and
 * Trigger log an error when the ID is missing.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ArtSharedDll
{
    public class BatchVisualBuffController
    {
        private Dictionary<int, VisualBuffCtrl> mBuffs = new Dictionary<int, VisualBuffCtrl>();

        public void Pause()
        {
            foreach (var item in mBuffs)
                item.Value.Pause();
        }

        public void Resume()
        {
            foreach (var item in mBuffs)
                item.Value.Resume();
        }

        public void Add(int buffInstId, VisualBuffCtrl buff)
        {
            if (mBuffs.ContainsKey(buffInstId))
            {
                LogWrapper.LogError(string.Format("buff inst {0} already added", buffInstId));
                // The rejected controller is disposed because the map never holds it; the
                // controller already stored under that ID stays active.
                buff.Dispose();
                return;
            }
            mBuffs.Add(buffInstId, buff);
        }

        public void Remove(int buffInstId)
        {
            VisualBuffCtrl buffCtrl = null;
            if (mBuffs.TryGetValue(buffInstId, out buffCtrl))
            {
                buffCtrl.Dispose();
                // The controller is disposed before its entry is removed, so it can release its
                // visuals.
                mBuffs.Remove(buffInstId);
            }
			else LogWrapper.LogError(string.Format("buff can't be found when removed, instId is {0}", buffInstId));
        }

        public void Trigger(int buffInstId)
        {
            VisualBuffCtrl buffCtrl = null;
            if (mBuffs.TryGetValue(buffInstId, out buffCtrl)) buffCtrl.Trigger();
			else LogWrapper.LogError("can't find buff to trigger, instId is " + buffInstId);
        }

        public void Update(float dt)
        {
            foreach (var item in mBuffs)
                item.Value.Update(dt);
        }

        /// <summary>
        /// After every controller is disposed, the map is emptied so the instance can take new
        /// buffs.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in mBuffs) 
                item.Value.Dispose();
            mBuffs.Clear();
        }
    }
}
