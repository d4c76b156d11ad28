// Stand-in for the Unity engine: the player loop, time, input, coroutines and level loading.
// The host builds a level and calls Engine.RunFrame for each frame; a level's objects are those made since the last load.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static int frame;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int frame;
            public float time;
        }

        // One frame: Start for behaviours new since the last frame, Update on every live behaviour, then coroutines.
        public static void RunFrame(float deltaTime)
        {
            ++frame;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.NextFrame();
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.gameObject.live)
                {
                    behaviour.Call("Update");
                }
            }
            foreach (Routine routine in routines.ToArray())
            {
                // An owner that is not live only pauses its coroutines here, while Unity stops
                // them when the object is deactivated.
                if (routine.owner.gameObject.live && frame >= routine.frame && Time.time >= routine.time)
                {
                    Step(routine);
                }
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, body = body };
            routines.Add(routine);
            Step(routine);
        }

        // Runs a coroutine to its next yield: null waits a frame, WaitForSeconds its seconds of game time.
        static void Step(Routine routine)
        {
            if (!routine.body.MoveNext())
            {
                routines.Remove(routine);
                return;
            }
            routine.frame = frame + 1;
            routine.time = routine.body.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }

        internal static void Unload()
        {
            foreach (GameObject gameObject in objects)
            {
                gameObject.destroyed = true;
            }
            objects.Clear();
            routines.Clear();
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    // The host sets the mouse for the next frame; a press or release holds for that one frame.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseButtonHeld;
        static bool wasHeld;
        static bool down;
        static bool up;

        internal static void NextFrame()
        {
            down = mouseButtonHeld && !wasHeld;
            up = !mouseButtonHeld && wasHeld;
            wasHeld = mouseButtonHeld;
        }

        /// <summary>
        /// Only button 0 is ever reported, while Unity reports buttons 1 and 2 too.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && down;

        public static bool GetMouseButtonUp(int button) => button == 0 && up;
    }

    // Loading unloads the level's objects and coroutines; the host builds what the level holds.
    public static class Application
    {
        public static int loadedLevel { get; private set; }

        public static void LoadLevel(int index)
        {
            loadedLevel = index;
            Engine.Unload();
        }
    }
}
