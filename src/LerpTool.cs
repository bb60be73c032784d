/*
 * Moves Transforms toward target positions over time from one lazily created component that
 * survives scene loads. StartLerp records each move with a rising ID, and Update advances every
 * move each frame and sets its position. Finished moves are queued and removed at the start of the
 * next frame, which is when their OnStop runs. StopLerp by ID removes a move without calling
 * OnStop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LerpTool : MonoBehaviour
{
    private static LerpTool _instance;
    /// <summary>
    /// The first access creates a "LerpTool" GameObject kept across scene loads, so callers need no
    /// scene setup.
    /// </summary>
    public static LerpTool Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject gameObject = new GameObject("LerpTool");
                DontDestroyOnLoad(gameObject);
                _instance = gameObject.AddComponent<LerpTool>();
            }
            return _instance;
        }
    }

    private readonly List<LerpToolItem> _lerps = new List<LerpToolItem>();
    /// <summary>
    /// Finished moves collect here because removing them from _lerps inside Update's foreach would
    /// throw.
    /// </summary>
    private readonly List<LerpToolItem> _toRemove = new List<LerpToolItem>();

    private static int _lastID;

    public static int StartLerp(Transform trans, Vector3 end, float lerpTime, bool smoothed, Action onStop = null)
    {
        LerpToolItem itm = new LerpToolItem() {
            Transform = trans,
            Start = trans.position,
            End = end,
            LerpTime = lerpTime,
            CurrentLerpTime = 0f,
            ID = _lastID,
            Smoothed = smoothed,
            OnStop = onStop,
        };
        _lastID++;
        Instance._lerps.Add(itm);
        return itm.ID;
    }

    public static void StopLerp(int ID)
    {
        LerpToolItem lerp = Instance._lerps.FirstOrDefault(x => x.ID == ID);
        if(lerp == null)
        {
            return;
        }
        Instance._lerps.Remove(lerp);
    }

    private static void StopLerp(LerpToolItem lerp)
    {
        lerp.OnStop?.Invoke();
        Instance._lerps.Remove(lerp);
    }

    private class LerpToolItem
    {
        public int ID;
        public Transform Transform;
        public Vector3 Start;
        public Vector3 End;
        public float LerpTime;
        public float CurrentLerpTime;
        public bool Smoothed;
        public Action OnStop = null;
    }

    private void Update()
    {
        if(_toRemove.Count > 0)
        {
            _toRemove.ForEach(StopLerp);
            _toRemove.Clear();
        }
        foreach (LerpToolItem itm in _lerps)
        {
            itm.CurrentLerpTime += Time.deltaTime;
            if(itm.CurrentLerpTime > itm.LerpTime)
            {
                // The position is still set this frame, and Vector3.Lerp clamps t above 1, so the
                // object lands exactly on End.
                _toRemove.Add(itm);
            }
            float t = itm.CurrentLerpTime / itm.LerpTime;
            if (itm.Smoothed)
            {
                // Smootherstep 6t^5-15t^4+10t^3 eases in and out: t=0.25 gives about 0.104, and
                // t=0.5 stays 0.5.
                t = t * t * t * (t * (6f * t - 15f) + 10f);
            }
            itm.Transform.position = Vector3.Lerp(itm.Start, itm.End, t);
        }
    }
}
