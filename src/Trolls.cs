using System.Collections.Generic;
using UnityEngine;

namespace GBCouchTest
{
    // ---------------------------------------------------------------
    // Trolls: pranks on the current target (TargetManager.CurrentTarget).
    // The toggles and the scale are applied by Tick and undone when
    // turned off; the buttons act once, on or around the target.
    // ---------------------------------------------------------------
    public static class Trolls
    {
        public static bool FreezeTarget;
        public static bool Slippery;
        public static bool Heavy;
        public static float Scale = 1f;       // 0.5..2, times the target's own scale
        public static float YeetPower = 20f;  // 5..60, launch speed
        public static string Status = "";

        /// <summary>
        /// The object each effect is applied to, and the values from before it, so that turning
        /// the effect off (or picking another target) puts them back once.
        /// </summary>
        static GameObject _heavyOn, _slipperyOn;
        static Transform _scaledOn;
        static Vector3 _ownScale;
        static readonly Dictionary<Rigidbody, float> _mass = new Dictionary<Rigidbody, float>();
        static readonly Dictionary<Collider, float[]> _friction = new Dictionary<Collider, float[]>();

        /// <summary>
        /// Runs every frame, menu open or closed. Heavy and Slippery are applied once, when they
        /// are turned on or the target changes; Freeze target pins the velocity every frame.
        /// </summary>
        public static void Tick()
        {
            Candidate cur = TargetManager.CurrentTarget();
            GameObject go = cur != null ? cur.Go : null;
            if (FreezeTarget && go != null)
            {
                foreach (Rigidbody rb in go.GetComponentsInChildren<Rigidbody>())
                {
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }

            GameObject heavy = Heavy ? go : null;
            if (heavy != _heavyOn)
            {
                foreach (var kv in _mass) kv.Key.mass = kv.Value;
                _mass.Clear();
                _heavyOn = heavy;
                if (heavy != null)
                {
                    foreach (Rigidbody rb in heavy.GetComponentsInChildren<Rigidbody>())
                    {
                        _mass[rb] = rb.mass;
                        rb.mass *= 5f;
                    }
                }
            }

            GameObject slippery = Slippery ? go : null;
            if (slippery != _slipperyOn)
            {
                foreach (var kv in _friction)
                {
                    kv.Key.material.dynamicFriction = kv.Value[0];
                    kv.Key.material.staticFriction = kv.Value[1];
                }
                _friction.Clear();
                _slipperyOn = slippery;
                if (slippery != null)
                {
                    foreach (Collider col in slippery.GetComponentsInChildren<Collider>())
                    {
                        if (col.material == null) continue;
                        _friction[col] = new[] { col.material.dynamicFriction, col.material.staticFriction };
                        col.material.dynamicFriction = 0f;
                        col.material.staticFriction = 0f;
                    }
                }
            }

            // The scale follows the slider; at 1 the target gets its own scale back.
            Transform scaled = (go != null && Scale != 1f) ? go.transform : null;
            if (scaled != _scaledOn)
            {
                if (_scaledOn != null) _scaledOn.localScale = _ownScale;
                _scaledOn = scaled;
                if (scaled != null) _ownScale = scaled.localScale;
            }
            if (_scaledOn != null) _scaledOn.localScale = _ownScale * Scale;
        }

        // Up and away from the middle of the arena (the world origin), at YeetPower.
        public static void Yeet()
        {
            Candidate cur = Target();
            if (cur == null) return;
            Vector3 p = cur.Go.transform.position;
            float d = Mathf.Sqrt(p.x * p.x + p.z * p.z);
            Vector3 outward = d > 0.01f ? new Vector3(p.x / d, 0f, p.z / d) : new Vector3(1f, 0f, 0f);
            foreach (Rigidbody rb in cur.Go.GetComponentsInChildren<Rigidbody>())
                rb.velocity = (Vector3.up + outward) * (YeetPower * 0.7071f);
            Status = "YEET: " + cur.Name + " launched at " + YeetPower.ToString("0");
        }

        // n rocks in a row 1.5 apart, 8 above the target, already falling.
        public static void DropRocks(int n)
        {
            Candidate cur = Target();
            if (cur == null) return;
            for (int i = 0; i < n; i++)
            {
                Vector3 at = cur.Go.transform.position + new Vector3((i - (n - 1) / 2f) * 1.5f, 8f, 0f);
                AddBody(Spawn("GBCouch_Rock", PrimitiveType.Sphere, at, Vector3.one * 0.6f), 20f, new Vector3(0f, -5f, 0f));
            }
            Status = n + " rocks dropped on " + cur.Name;
        }

        // A long heavy box 15 to the side of the target, driving at it.
        public static void SummonTruck()
        {
            Candidate cur = Target();
            if (cur == null) return;
            Vector3 at = cur.Go.transform.position + new Vector3(-15f, 1.5f, 0f);
            AddBody(Spawn("GBCouch_Truck", PrimitiveType.Cube, at, new Vector3(6f, 3f, 3f)), 2000f, new Vector3(25f, 0f, 0f));
            Status = "TRUCK sent at " + cur.Name;
        }

        // A small red sphere hovering 3 above the target.
        public static void SummonSoul()
        {
            Candidate cur = Target();
            if (cur == null) return;
            Vector3 at = cur.Go.transform.position + new Vector3(0f, 3f, 0f);
            GameObject soul = Spawn("GBCouch_Soul", PrimitiveType.Sphere, at, Vector3.one * 0.4f);
            soul.GetComponent<Renderer>().material.color = Color.red;
            Status = "Soul summoned above " + cur.Name;
        }

        /// <summary>
        /// The names start with GBCouch_ and hold none of the Players scan's cues.
        /// </summary>
        static GameObject Spawn(string name, PrimitiveType shape, Vector3 at, Vector3 scale)
        {
            GameObject go = GameObject.CreatePrimitive(shape);
            go.name = name;
            go.transform.position = at;
            go.transform.localScale = scale;
            return go;
        }

        static void AddBody(GameObject go, float mass, Vector3 velocity)
        {
            Rigidbody rb = go.AddComponent<Rigidbody>();
            rb.mass = mass;
            rb.velocity = velocity;
        }

        // The current target; with none, Status says so and the caller does nothing.
        static Candidate Target()
        {
            Candidate cur = TargetManager.CurrentTarget();
            if (cur != null && cur.Go != null) return cur;
            Status = "No target - pick one in Players (Rescan, select).";
            return null;
        }
    }
}
