// Engine stand-in: Unity's clock. The frame loop (Engine.step) advances it; the host passes real
// elapsed time, tests pass steps of virtual time.
namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale = 1f;
        public static float realtimeSinceStartup { get; internal set; }
        // scaled time, for WaitForSeconds, InvokeRepeating and FixedUpdate
        internal static float time;
    }
}
