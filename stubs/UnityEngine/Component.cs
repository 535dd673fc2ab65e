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
		public T[] GetComponentsInChildren<T> (bool includeInactive = false) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T> () { return mGameObject.GetComponentInParent<T>(); }

		public void BroadcastMessage (string methodName) { mGameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage (string methodName, object value, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, value, options); }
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

		/// <summary>Cancels the pending Invokes of that method on this behaviour.</summary>
		public void CancelInvoke (string methodName) { Engine.CancelInvoke(this, methodName); }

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
	}
}
