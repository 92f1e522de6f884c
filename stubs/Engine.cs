// Stand-in for the Unity engine's player loop: scene loading through the host's builders, life cycle, coroutines, frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        // The host's scene builders, by scene name: each makes, in code, the objects of its scene.
        public static Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        public static string ActiveScene = "";
        public static bool QuitRequested;
        public static int frameCount;
        internal static float time;
        private static List<GameObject> objects = new List<GameObject>();
        private static List<Coroutine> routines = new List<Coroutine>();
        private static List<(float time, Action action)> timers = new List<(float, Action)>();
        private static List<Object> toDestroy = new List<Object>();
        private static List<Behaviour> toAwake;
        private static string sceneToLoad;

        // A fresh engine: no scene, no objects, prefs read again from the data folder.
        public static void Reset()
        {
            objects.Clear();
            routines.Clear();
            timers.Clear();
            toDestroy.Clear();
            sceneToLoad = null;
            ActiveScene = "";
            QuitRequested = false;
            frameCount = 0;
            time = 0;
            PlayerPrefs.Reload();
        }

        // Makes a GameObject held outside the scene: never found, started or updated; only its clones are.
        public static GameObject Prefab(string name)
        {
            GameObject g = new GameObject(name);
            g.isPrefab = true;
            return g;
        }

        internal static void Register(GameObject g)
        {
            objects.Add(g);
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(g => g.InScene).ToList();
        }

        internal static IEnumerable<Component> SceneComponents()
        {
            return SceneObjects().SelectMany(g => g.components).ToList();
        }

        // Runs an action after the given seconds of game time, at the end of a frame (the outside services' answers).
        internal static void After(float seconds, Action action)
        {
            timers.Add((time + seconds, action));
        }

        internal static void Call(Behaviour b, string method)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                m?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, a script's exception is logged and the frame goes on.
                Debug.LogError(e.InnerException);
            }
        }

        private static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                Call(b, "OnEnable");
            }
        }

        internal static void Added(Component c)
        {
            if (c is Behaviour b && c.gameObject.InScene)
            {
                if (toAwake != null)
                {
                    toAwake.Add(b);
                }
                else if (c.gameObject.activeInHierarchy)
                {
                    Wake(b);
                }
            }
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (was == now || !g.InScene || toAwake != null)
            {
                return;
            }
            foreach (Behaviour b in Tree(g).Where(o => o == g || o.activeSelf).SelectMany(o => o.components).OfType<Behaviour>().ToList())
            {
                if (now)
                {
                    Wake(b);
                }
                else if (b.awoken && b.enabled)
                {
                    routines.RemoveAll(r => r.owner == b);
                    Call(b, "OnDisable");
                }
            }
        }

        private static IEnumerable<GameObject> Tree(GameObject g)
        {
            yield return g;
            foreach (Transform child in g.transform.children.ToList())
            {
                foreach (GameObject o in Tree(child.gameObject))
                {
                    yield return o;
                }
            }
        }

        internal static void Destroy(Object o)
        {
            if (!(o is null))
            {
                toDestroy.Add(o);
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            Step(c);
            return c;
        }

        // Runs a coroutine to its next yield and notes when it resumes.
        private static void Step(Coroutine c)
        {
            routines.Remove(c);
            try
            {
                if (!c.routine.MoveNext())
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return;
            }
            c.endOfFrame = c.routine.Current is WaitForEndOfFrame;
            c.resumeFrame = frameCount + 1;
            c.resumeTime = c.routine.Current is WaitForSeconds w ? time + w.seconds : 0;
            routines.Add(c);
        }

        // Loads a scene at once: the old scene's objects go, the host's builder makes the new ones, then they wake.
        public static void LoadScene(string name)
        {
            // Unloading only marks the old scene's objects destroyed and calls no OnDisable or
            // OnDestroy. The new scene is then built at once, whereas Unity's
            // SceneManager.LoadScene completes in a later frame; RequestScene is the deferred
            // path, run at the end of Frame.
            foreach (GameObject g in SceneObjects())
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            routines.Clear();
            ActiveScene = name;
            toAwake = new List<Behaviour>();
            SceneBuilders[name]();
            List<Behaviour> created = toAwake;
            toAwake = null;
            foreach (Behaviour b in created)
            {
                if (b.gameObject.activeInHierarchy && !b.destroyed)
                {
                    Wake(b);
                }
            }
        }

        internal static void RequestScene(string name)
        {
            sceneToLoad = name;
        }

        public static void Frame()
        {
            frameCount++;
            time += Time.deltaTime;
            List<Behaviour> live = SceneComponents().OfType<MonoBehaviour>().Cast<Behaviour>().ToList();
            foreach (Behaviour b in live)
            {
                if (!b.started && Alive(b))
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            foreach (Behaviour b in live)
            {
                if (b.started && Alive(b))
                {
                    Call(b, "Update");
                }
            }
            foreach (Coroutine c in routines.ToList())
            {
                if (!c.endOfFrame && c.resumeFrame <= frameCount && time >= c.resumeTime && routines.Contains(c))
                {
                    Step(c);
                }
            }
            foreach ((float at, Action action) t in timers.ToList())
            {
                if (time >= t.at)
                {
                    timers.Remove(t);
                    t.action();
                }
            }
            foreach (Coroutine c in routines.ToList())
            {
                if (c.endOfFrame && routines.Contains(c))
                {
                    c.endOfFrame = false;
                    c.resumeFrame = frameCount;
                    Step(c);
                }
            }
            // Destroyed objects and components get no OnDisable or OnDestroy call here, unlike in
            // Unity; only their flags are set and their coroutines dropped.
            foreach (Object o in toDestroy.ToList())
            {
                IEnumerable<GameObject> gone = o is GameObject g ? Tree(g).ToList() : Enumerable.Empty<GameObject>();
                foreach (GameObject d in gone)
                {
                    d.destroyed = true;
                    d.components.ForEach(c => c.destroyed = true);
                    routines.RemoveAll(r => r.owner.gameObject == d);
                }
                if (o is GameObject root)
                {
                    root.transform.parentT?.children.Remove(root.transform);
                }
                else if (o is Component comp)
                {
                    comp.destroyed = true;
                    comp.gameObject.components.Remove(comp);
                }
            }
            toDestroy.Clear();
            objects.RemoveAll(g => g.destroyed);
            if (sceneToLoad != null)
            {
                string name = sceneToLoad;
                sceneToLoad = null;
                LoadScene(name);
            }
        }

        private static bool Alive(Behaviour b)
        {
            return !b.destroyed && b.enabled && b.awoken && b.gameObject.activeInHierarchy;
        }

        // Clones a GameObject, its children and its components' field values into the active scene.
        internal static GameObject Clone(GameObject original)
        {
            Dictionary<object, object> map = new Dictionary<object, object>();
            List<Behaviour> created = new List<Behaviour>();
            GameObject copy = CloneTree(original, null, map, created);
            foreach (KeyValuePair<object, object> pair in map.ToList())
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            foreach (Behaviour b in created)
            {
                Added(b);
            }
            return copy;
        }

        private static GameObject CloneTree(GameObject original, Transform parent, Dictionary<object, object> map, List<Behaviour> created)
        {
            GameObject copy = new GameObject(original.name);
            copy.tag = original.tag;
            copy.SetActive(original.activeSelf);
            copy.transform.SetParent(parent);
            map[original] = copy;
            map[original.transform] = copy.transform;
            foreach (Component c in original.components.Skip(1))
            {
                Component cc = (Component)Activator.CreateInstance(c.GetType());
                cc.go = copy;
                copy.components.Add(cc);
                map[c] = cc;
                if (cc is Behaviour b)
                {
                    created.Add(b);
                }
            }
            foreach (Transform child in original.transform.children)
            {
                CloneTree(child.gameObject, copy.transform, map, created);
            }
            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every instance field that is neither NonSerialized nor a delegate is copied,
                    // private fields without SerializeField included, while Unity's Instantiate
                    // copies only serialized fields.
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        private static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v != null && map.TryGetValue(v, out object mapped))
            {
                return mapped;
            }
            if (v is Events.UnityEvent e)
            {
                Events.UnityEvent copy = (Events.UnityEvent)Activator.CreateInstance(v.GetType());
                e.persistent.ForEach(p => copy.persistent.Add(((Object)CopyValue(p.target, map), p.method)));
                return copy;
            }
            if (v is IList list && !(v is Array))
            {
                IList copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            // Any other object is shared with the original by reference, where Unity gives a clone
            // its own copy of a serializable class.
            return v;
        }
    }
}
