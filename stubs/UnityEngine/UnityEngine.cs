// Stand-in for the game engine, which is a host program and is not rebuilt here. It holds only the
// members that the game, the example host and the tests call, each doing plainly what the engine
// would: no physics solver (forces change velocity only), no hierarchy maths, no renderer, no device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public static implicit operator bool(Object o) { return o != null; }
    }

    public class GameObject : Object
    {
        // the loaded scene: every object made since the last LoadLevel
        internal static List<GameObject> scene = new List<GameObject>();
        private List<Component> m_components = new List<Component>();
        private bool m_active = true;
        public string name;
        public string tag = "Untagged";
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }
        public bool activeSelf { get { return m_active; } }
        public virtual void SetActive(bool value) { m_active = value; }
        public virtual T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            m_components.Add(component);
            return component;
        }
        public virtual T GetComponent<T>() where T : Component { return m_components.Find(c => c is T) as T; }
        public static GameObject Find(string name) { return scene.Find(o => o.name == name && o.activeSelf); }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public virtual T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component { public bool enabled = true; }
    public class MonoBehaviour : Behaviour { }
    public class Camera : Behaviour { }

    public class Transform : Component
    {
        public Vector3 position;
        /// <summary>
        /// position and localPosition are separate fields here; unlike Unity, setting one does not
        /// change the other through the parent.
        /// </summary>
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 localEulerAngles;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent;
        public Vector3 up { get { return rotation * new Vector3(0, 1, 0); } }
        public Vector3 forward { get { return rotation * new Vector3(0, 0, 1); } }
        public Vector3 right { get { return rotation * new Vector3(1, 0, 0); } }
        public virtual Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
        public virtual Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = InverseTransformDirection(point - position);
            return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float magnitude { get { return (float)Math.Sqrt(Dot(this, this)); } }
        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float half = angle * Mathf.Deg2Rad / 2;
            Vector3 a = axis * ((float)Math.Sin(half) / axis.magnitude);
            return new Quaternion(a.x, a.y, a.z, (float)Math.Cos(half));
        }
        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // v + 2w(q x v) + 2 q x (q x v)
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2 * Cross(u, v);
            return v + q.w * t + Cross(u, t);
        }
        private static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180);
        public const float Rad2Deg = (float)(180 / Math.PI);
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static float Sign(float f) { return f >= 0 ? 1 : -1; }
        public static float Tan(float f) { return (float)Math.Tan(f); }
        public static float Atan(float f) { return (float)Math.Atan(f); }
        public static float Acos(float f) { return (float)Math.Acos(f); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Math.Clamp(t, 0, 1); }
        public static float InverseLerp(float a, float b, float value) { return a == b ? 0 : Math.Clamp((value - a) / (b - a), 0, 1); }
    }

    public class Rigidbody : Component
    {
        public float mass = 1;
        public Vector3 velocity;
        public Vector3 centerOfMass;
        public float maxAngularVelocity = 7;
        public bool useConeFriction;
        public virtual void AddForce(Vector3 force) { velocity += force * (Time.fixedDeltaTime / mass); }
        /// <summary>
        /// The position is ignored, so no torque arises, unlike Unity, where a force off the centre
        /// of mass also turns the body.
        /// </summary>
        public virtual void AddForceAtPosition(Vector3 force, Vector3 position) { AddForce(force); }
        /// <summary>
        /// Returns the body's linear velocity for every point; Unity adds the velocity from the
        /// body's spin.
        /// </summary>
        public virtual Vector3 GetPointVelocity(Vector3 worldPoint) { return velocity; }
    }

    public class Collider : Component
    {
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.rigidbody)
                        return t.rigidbody;
                return null;
            }
        }
    }

    public struct WheelHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public class WheelCollider : Collider
    {
        public float radius = 0.5f;
        public float suspensionDistance = 0.3f;
        public float steerAngle;
        public Collider ground;     // set by the host: what the wheel stands on, null in the air
        public virtual bool GetGroundHit(out WheelHit hit)
        {
            hit = new WheelHit();
            if (ground == null)
                return false;
            hit.point = transform.position - transform.up * radius;
            hit.collider = ground;
            return true;
        }
    }

    public class Texture : Object { }
    public class GUIStyle { }
    public class GUISkin : Object { public GUIStyle[] customStyles = new GUIStyle[0]; }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class GUI
    {
        public static GUISkin skin;
        public static GUIStyle pressed;     // set by the host: the button pressed this frame
        public static void DrawTexture(Rect position, Texture image) { }
        /// <summary>
        /// Draws nothing. It returns true only for the style in GUI.pressed, whereas Unity reports
        /// a real click.
        /// </summary>
        public static bool Button(Rect position, string text, GUIStyle style) { return style != null && style == pressed; }
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime { get { return fixedDeltaTime * timeScale; } }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> m_values = new Dictionary<string, object>();
        public static bool HasKey(string key) { return m_values.ContainsKey(key); }
        public static void DeleteAll() { m_values.Clear(); }
        public static void SetInt(string key, int value) { m_values[key] = value; }
        public static void SetFloat(string key, float value) { m_values[key] = value; }
        public static int GetInt(string key) { return m_values.TryGetValue(key, out object v) && v is int i ? i : 0; }
        public static float GetFloat(string key) { return m_values.TryGetValue(key, out object v) && v is float f ? f : 0; }
    }

    public static class Application
    {
        public static string[] levels = new string[0];     // the build's scene names, set by the host
        public static int loadedLevel;
        public static string loadedLevelName = "";
        public static void LoadLevel(int index)
        {
            GameObject.scene.Clear();
            loadedLevel = index;
            loadedLevelName = levels[index];
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }

    public enum AndroidActivityIndicatorStyle { Large }

    public static class Handheld
    {
        /// <summary>
        /// Both calls do nothing here; on a device, Unity shows an activity indicator.
        /// </summary>
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { }
    }

    public class WaitForSeconds
    {
        /// <summary>
        /// The time is ignored, and nothing here runs coroutines.
        /// </summary>
        public WaitForSeconds(float seconds) { }
    }
}
