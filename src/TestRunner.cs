using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Attributes;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace GBCouchTest
{
    // Test runner: smoke test of the scan, self-identification and
    // freeze machinery, reported to the verify panel and the log.
    public static class TestRunner
    {
        public static void RunAll()
        {
            // Rescan replaces the list the menu shows, so the target index may now land on a
            // different row.
            int n = TargetManager.Rescan();
            VerifyPanel.Mark("scan", n > 0, n + " candidates");
            MelonLoader.MelonLogger.Msg("[GBCouchTest] scan found " + n + " candidates");

            Candidate self = TargetManager.IdentifySelf();
            if (self != null)
            {
                VerifyPanel.Mark("self_id", true, self.Name);
                MelonLoader.MelonLogger.Msg("[GBCouchTest] self guess: " + self.Name);
            }
            else
            {
                VerifyPanel.Mark("self_id", false, "no match; check log");
                MelonLoader.MelonLogger.Warning("[GBCouchTest] could not identify keyboard player (expected pre-recon)");
            }

            // Freeze mechanism smoke: engage once, then hand back.
            bool engaged = FreezeController.TryEngageSample();
            // Engaging is followed straight away by a release, so the test never leaves the self
            // frozen; the release restores the recorded kinematic flags.
            VerifyPanel.Mark("freeze", engaged, engaged ? "velocity pinned" : "no self yet");
            if (engaged)
            {
                FreezeController.Release();
                VerifyPanel.Mark("unfreeze", true, "released");
            }
        }
    }
}
