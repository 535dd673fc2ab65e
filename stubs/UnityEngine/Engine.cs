// Stand-in for the engine's player loop (engine absent): scenes, prefabs, the frame loop on simulated time, reset.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// What the engine itself does: holds the scene builders and prefab builders the start registers, runs frames on a
	/// fixed simulated step, loads levels and resets everything between runs.
	/// </summary>

	static public partial class Engine
	{
		/// <summary>Length of one frame in simulated seconds (unscaled).</summary>
		internal const float frameStep = 0.02f;

		static List<KeyValuePair<string, Action>> mScenes = new List<KeyValuePair<string, Action>>();
		static internal Dictionary<string, Func<GameObject>> mPrefabs = new Dictionary<string, Func<GameObject>>(StringComparer.OrdinalIgnoreCase);
		static string mResourcesPath = null;
		static internal bool mQuit = false;
		static internal bool mInFrame = false;
		static internal bool mInFixed = false;
		static internal double mTime = 0.0, mUnscaled = 0.0, mFixedTime = 0.0;
		static internal float mDelta = 0f;
		static internal int mFrame = 0;
		static int mPendingLevel = -1;
		static internal bool mLoading = false;

		/// <summary>Raised at the end of every frame.</summary>
		static public event Action onFrameEnd;

		/// <summary>Raised after a level's builder ran (and its objects woke up), with the level's name.</summary>
		static public event Action<string> onLevelLoaded;

		/// <summary>
		/// The game's documents folder: env GAME_DOCUMENTS, else ~/GameDocuments; created on demand.
		/// </summary>

		static public string documentsPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DOCUMENTS");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "GameDocuments");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>Folder Resources.Load reads text assets from (default: Resources beside the program).</summary>
		static public string resourcesPath
		{
			get { return mResourcesPath ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { mResourcesPath = value; }
		}

		/// <summary>Application.Quit was called.</summary>
		static public bool quitRequested { get { return mQuit; } }

		/// <summary>
		/// Registers the builder of a level; LoadLevel(int) counts levels in registration order.
		/// </summary>

		static public void RegisterScene (string name, Action build)
		{
			for (int i = 0; i < mScenes.Count; ++i)
			{
				if (mScenes[i].Key == name)
				{
					mScenes[i] = new KeyValuePair<string, Action>(name, build);
					return;
				}
			}
			mScenes.Add(new KeyValuePair<string, Action>(name, build));
		}

		/// <summary>Registers the builder of the prefab that Resources.Load(path) returns.</summary>
		static public void RegisterPrefab (string path, Func<GameObject> build) { mPrefabs[path] = build; }

		/// <summary>Scene root objects in creation order.</summary>
		static public List<GameObject> GetRootGameObjects ()
		{
			return mObjects.FindAll(go => !go.mDestroyed && go.mTransform.mParent == null);
		}

		/// <summary>
		/// Destroys every object (OnDisable / OnDestroy run), clears time, timers, coroutines, input, the loaded level,
		/// the quit request, the log callback and the loaded assets. Builders stay.
		/// </summary>

		static public void Reset ()
		{
			mInFrame = false;
			mSuspend = 0;
			mDeferred.Clear();
			foreach (GameObject go in GetRootGameObjects()) DestroyNow(go);
			foreach (GameObject go in mObjects) go.mDestroyed = true;
			foreach (Component c in mLive) c.mDestroyed = true;
			Resources.Clear();
			mObjects.Clear();
			mLive.Clear();
			mCoroutines.Clear();
			mInvokes.Clear();
			mDestroyQueue.Clear();
			mBuildingPrefab = 0;
			mTime = mUnscaled = mFixedTime = 0.0;
			mDelta = 0f;
			mFrame = 0;
			mPendingLevel = -1;
			mLoading = false;
			mQuit = false;
			Time.mTimeScale = 1f;
			Time.mFixedDelta = 0.02f;
			Input.Clear();
			Application.mLevel = -1;
			Application.mLevelName = "";
			Application.mLogCallback = null;
			Screen.Clear();
			Physics.Clear();
			PlayerPrefs.mValues = null;
			Object.mNextID = 0;
			Random.seed = 0;
		}

		/// <summary>
		/// One frame: Start of new scripts, FixedUpdate and the physics step for each fixed step due, Update, Invokes,
		/// coroutines, LateUpdate, rendering, end-of-frame coroutines, destroys, then a level load if one was asked for.
		/// </summary>

		static public void Step ()
		{
			if (mInFrame) return;
			mInFrame = true;

			try
			{
				mObjects.RemoveAll(go => go.mDestroyed);
				mLive.RemoveAll(c => c.mDestroyed);
				mCoroutines.RemoveAll(c => c.mDone);

				++mFrame;
				mUnscaled += frameStep;
				mDelta = frameStep * Time.mTimeScale;
				mTime += mDelta;
				RunStarts();

				while (Time.mFixedDelta > 0f && mFixedTime + Time.mFixedDelta <= mTime + 1e-6)
				{
					mFixedTime += Time.mFixedDelta;
					mInFixed = true;
					foreach (Component c in mLive.ToArray()) if (Ready(c) && c.mInfo.fixedUpdate != null) Run(c, ref c.mFixedUpdate, c.mInfo.fixedUpdate);

					try { Physics.Step(Time.mFixedDelta); }
					catch (Exception e) { Debug.LogException(e); }
					mInFixed = false;
				}

				RunStarts();
				foreach (Component c in mLive.ToArray()) if (Ready(c) && c.mInfo.update != null) Run(c, ref c.mUpdate, c.mInfo.update);
				RunInvokes();
				RunCoroutines(false);
				foreach (Component c in mLive.ToArray()) if (Ready(c) && c.mInfo.lateUpdate != null) Run(c, ref c.mLateUpdate, c.mInfo.lateUpdate);
				Render();
				RunCoroutines(true);
				RunDestroys();
				if (onFrameEnd != null) onFrameEnd();
			}
			finally
			{
				mInFixed = false;
				mInFrame = false;
				Input.EndFrame();
			}
			LoadPendingLevel();
		}

		/// <summary>
		/// What drawing the frame asks of the scripts: while an enabled camera on an active object renders, every
		/// enabled renderer on an active object has OnWillRenderObject sent to its object.
		/// </summary>

		static void Render ()
		{
			if (!mLive.Exists(c => c is Camera && !c.mDestroyed && ((Camera)c).enabled && c.mGameObject.activeInHierarchy)) return;

			foreach (Component c in mLive.ToArray())
			{
				Renderer ren = c as Renderer;
				if (ren != null && !ren.mDestroyed && ren.isVisible) SendTo(ren.mGameObject, "OnWillRenderObject", null);
			}
		}

		/// <summary>
		/// Runs frames until that much simulated (unscaled) time passed; stops early when the game asks to quit.
		/// </summary>

		static public void Run (float seconds)
		{
			double end = mUnscaled + seconds - 1e-6;
			while (mUnscaled < end && !mQuit) Step();
		}

		/// <summary>
		/// Application.LoadLevel: at the end of the current frame, or at once between frames.
		/// </summary>

		static internal void RequestLevel (int index, string name)
		{
			if (name != null) index = mScenes.FindIndex(s => s.Key == name);

			if (index < 0 || index >= mScenes.Count)
			{
				Debug.LogError("Level '" + (name ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			mPendingLevel = index;
			if (!mInFrame && !mLoading) LoadPendingLevel();
		}

		/// <summary>True while a level load is pending or running.</summary>
		static internal bool isLoadingLevel { get { return mLoading || mPendingLevel >= 0; } }

		/// <summary>
		/// Destroys every scene object not kept by DontDestroyOnLoad, runs the level's builder, wakes the new objects
		/// once the builder is done (as a loaded scene does), then raises onLevelLoaded.
		/// </summary>

		static void LoadPendingLevel ()
		{
			while (mPendingLevel >= 0 && !mLoading)
			{
				int index = mPendingLevel;
				mPendingLevel = -1;
				mLoading = true;
				string name = mScenes[index].Key;

				try
				{
					foreach (GameObject go in GetRootGameObjects()) if (!go.mKeep) DestroyNow(go);
					Application.mLevel = index;
					Application.mLevelName = name;
					Suspend();

					try { mScenes[index].Value(); }
					catch (Exception e) { Debug.LogException(e); }
					finally { Resume(); }
				}
				finally { mLoading = false; }

				if (onLevelLoaded != null) onLevelLoaded(name);
			}
		}
	}
}
