// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (engine absent): the script side of the life cycle.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Part of a game object.
	/// </summary>

	public class Component : Object
	{
		internal GameObject mGameObject;
		internal bool mAwoken = false;
		internal bool mStarted = false;
		internal bool mEnabledState = false;
		internal Engine.TypeInfo mInfo;
		internal Action mUpdate, mFixedUpdate, mLateUpdate;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject != null ? mGameObject.mTransform : null; } }
		public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }
		public bool CompareTag (string tag) { return mGameObject.mTag == tag; }

		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public T GetComponent<T> () { return mGameObject.GetComponent<T>(); }
		public Component GetComponent (Type type) { return mGameObject.GetComponent(type); }
		public Component GetComponent (string type) { return mGameObject.GetComponent(type); }
		public T[] GetComponents<T> () { return mGameObject.GetComponents<T>(); }
		public Component[] GetComponents (Type type) { return mGameObject.GetComponents(type); }
		public T GetComponentInChildren<T> (bool includeInactive = false) { return mGameObject.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren (Type type) { return mGameObject.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T> (bool includeInactive = false) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren (Type type, bool includeInactive = false) { return mGameObject.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T> () { return mGameObject.GetComponentInParent<T>(); }
		public Component GetComponentInParent (Type type) { return mGameObject.GetComponentInParent(type); }

		public void SendMessage (string methodName) { mGameObject.SendMessage(methodName); }
		public void SendMessage (string methodName, object value) { mGameObject.SendMessage(methodName, value); }
		public void SendMessage (string methodName, SendMessageOptions options) { mGameObject.SendMessage(methodName, options); }
		public void SendMessage (string methodName, object value, SendMessageOptions options) { mGameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage (string methodName) { mGameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage (string methodName, object value) { mGameObject.BroadcastMessage(methodName, value); }
		public void BroadcastMessage (string methodName, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage (string methodName, object value, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, value, options); }
		public void SendMessageUpwards (string methodName) { mGameObject.SendMessageUpwards(methodName); }
		public void SendMessageUpwards (string methodName, object value) { mGameObject.SendMessageUpwards(methodName, value); }
	}

	/// <summary>
	/// Component that can be enabled and disabled (OnEnable / OnDisable).
	/// </summary>

	public class Behaviour : Component
	{
		internal bool mEnabled = true;

		/// <summary>
		/// Enabled behaviours get Update; changing it calls OnEnable / OnDisable when the object is active.
		/// </summary>

		public bool enabled
		{
			get { return mEnabled; }
			set { if (mEnabled != value) { mEnabled = value; Engine.Activate(this); } }
		}
	}

	/// <summary>
	/// Base of the game's scripts: magic methods, Invoke and coroutines.
	/// </summary>

	public class MonoBehaviour : Behaviour
	{
		/// <summary>Calls the method after the given time (game time).</summary>
		public void Invoke (string methodName, float time) { Engine.AddInvoke(this, methodName, time, 0f); }

		/// <summary>Calls the method after the given time, then every repeatRate seconds.</summary>
		public void InvokeRepeating (string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }

		/// <summary>Cancels every pending Invoke of this behaviour.</summary>
		public void CancelInvoke () { Engine.CancelInvoke(this, null); }

		/// <summary>Cancels the pending Invokes of that method on this behaviour.</summary>
		public void CancelInvoke (string methodName) { Engine.CancelInvoke(this, methodName); }

		public bool IsInvoking () { return Engine.IsInvoking(this, null); }
		public bool IsInvoking (string methodName) { return Engine.IsInvoking(this, methodName); }

		/// <summary>
		/// Runs the routine at once up to its first yield, then resumes it as the engine does.
		/// </summary>

		public Coroutine StartCoroutine (IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

		/// <summary>Starts the coroutine method of that name (which StopCoroutine(name) can stop).</summary>
		public Coroutine StartCoroutine (string methodName) { return StartCoroutine(methodName, null); }

		/// <summary>Starts the coroutine method of that name with one argument.</summary>
		public Coroutine StartCoroutine (string methodName, object value)
		{
			MethodInfo mi = Engine.FindMethod(GetType(), methodName, value);

			if (mi == null || !typeof(IEnumerator).IsAssignableFrom(mi.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this);
				return null;
			}
			object[] args = mi.GetParameters().Length == 0 ? null : new object[] { value };
			return Engine.StartCoroutine(this, (IEnumerator)mi.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null), methodName);
		}

		public void StopCoroutine (string methodName) { Engine.StopCoroutines(this, c => c.mMethod == methodName); }
		public void StopCoroutine (IEnumerator routine) { Engine.StopCoroutines(this, c => c.mRoutine == routine); }
		public void StopCoroutine (Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
		public void StopAllCoroutines () { Engine.StopCoroutines(this, null); }

		/// <summary>Same as Debug.Log.</summary>
		static public void print (object message) { Debug.Log(message); }
	}
}
