// Stand-in for the Unity engine's object model (UnityEngine): Object, GameObject, Component,
// Behaviour, MonoBehaviour, ScriptableObject and Transform. Host.cs runs their messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;
        internal string _name = "";

        public string name
        {
            get { return this is Component c ? c.gameObject._name : _name; }
            set { if (this is Component c) c.gameObject._name = value; else _name = value; }
        }

        /// <summary>A destroyed object compares equal to null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Only the name is returned here, while Unity's ToString puts the type in parentheses
        /// after the name.
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Anything that is not a GameObject is cast to Component here, so a ScriptableObject
            // original throws InvalidCastException, while Unity's Instantiate copies
            // ScriptableObjects as well.
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            GameObject copy = Host.Clone(source, position, rotation);
            if (original is GameObject) return (T)(Object)copy;
            return (T)(Object)copy.GetComponent(original.GetType());
        }

        /// <summary>At the frame's end, or after the delay in scaled time.</summary>
        public static void Destroy(Object obj, float t = 0f) => Host.ScheduleDestroy(obj, t);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject._dontDestroyOnLoad = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _dontDestroyOnLoad;
        internal bool _asset;

        /// <summary>
        /// Any string can be assigned here, while Unity throws when the tag assigned is not defined
        /// in the project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name = "GameObject", params Type[] components)
        {
            _name = name;
            _asset = Host.MakingAssets;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform._gameObject = this;
            _components.Add(transform);
            Host.Register(this);
            foreach (Type t in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(t);
        }

        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject._asset;
        /// <summary>Alive, active and in the world: what gets messages.</summary>
        internal bool Runs => !_destroyed && !IsAsset && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool wasRunning = Runs;
            _activeSelf = value;
            if (!wasRunning && Runs) Host.Activate(this);
            else if (wasRunning && !Runs) Host.Deactivate(this);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            Host.Added(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => _components.FirstOrDefault(c => !c._destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
        internal IEnumerable<Component> Components => _components.Where(c => !c._destroyed).ToList();

        /// <summary>Calls the named method on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var b in Components.OfType<MonoBehaviour>())
                Host.Call(b, methodName);
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awoken, _started;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject.transform;
        public bool CompareTag(string t) => _gameObject.CompareTag(t);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_awoken && _gameObject.Runs)
                {
                    if (value) Host.Enabled(this);
                    else Host.Disabled(this);
                }
            }
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator _routine;
        internal MonoBehaviour _owner;
        internal int _frame;
        internal float _untilTime = -1, _untilRealtime = -1;
        internal bool _endOfFrame, _done;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSecondsRealtime(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Host.StopCoroutines(c => c._routine == routine);
        public void StopCoroutine(Coroutine routine) => Host.StopCoroutines(c => c == routine);

        /// <summary>Calls the named method after the delay in scaled time.</summary>
        public void Invoke(string methodName, float time) => StartCoroutine(InvokeRoutine(methodName, time));

        private IEnumerator InvokeRoutine(string methodName, float time)
        {
            yield return new WaitForSeconds(time);
            Host.Call(this, methodName);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            // The new instance is named after its type here, while Unity leaves the name of a
            // newly created instance empty.
            so._name = typeof(T).Name;
            return so;
        }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => _parent;
        public Transform root => _parent == null ? this : _parent.root;
        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition);
            set
            {
                if (_parent == null) { localPosition = value; return; }
                Vector3 local = Quaternion.Inverse(_parent.rotation) * (value - _parent.position), s = _parent.lossyScale;
                localPosition = new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
            }
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            _parent?._children.Remove(this);
            _parent = newParent;
            newParent?._children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
            localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
    }

    public struct Rect
    {
        public float width, height;
        public Rect(float width, float height) { this.width = width; this.height = height; }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// These are plain fields here, so setting one leaves the others unchanged; in Unity
        /// offsetMin, offsetMax and sizeDelta are linked properties, and anchoredPosition is
        /// measured from the anchors rather than being localPosition in general.
        /// </summary>
        public Vector2 offsetMin, offsetMax, sizeDelta;
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
        /// <summary>
        /// The size is sizeDelta alone here, while Unity also adds the anchors' share of the
        /// parent's size, so the two agree only when the anchors coincide.
        /// </summary>
        public Rect rect => new Rect(sizeDelta.x, sizeDelta.y);
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName, menuName;
        public int order;
    }
}
