using UnityEngine;

/// <summary>
/// The region's options, bindings, tips and housekeeping pieces: the sun with its day cycle, the
/// clouds and the music (no art: blank placeholders where the game names a clip or a material).
/// </summary>

static public class RegionOptions
{
	/// <summary>
	/// The sun (its light and the day's clip, sampled by GameSun), a cloud and the level's music.
	/// Built after the main camera, which the cloud follows.
	/// </summary>

	static public void Environment ()
	{
		GameObject sun = new GameObject("Sun");
		sun.AddComponent<TNObject>();
		sun.AddComponent<Light>().type = LightType.Directional;
		sun.AddComponent<Animation>().AddClip(Resources.Load<AnimationClip>("Sun/Day"), "Day");
		sun.AddComponent<GameSun>();

		// The cloud wakes with its layers linked
		GameObject cloud = new GameObject("Cloud");
		cloud.SetActive(false);
		GameCloud gc = cloud.AddComponent<GameCloud>();
		gc.upper = Layer(cloud, "Upper", 10f);
		gc.lower = Layer(cloud, "Lower", 0f);
		cloud.SetActive(true);

		GameMusic music = new GameObject("Music").AddComponent<GameMusic>();
		music.normal = new AudioClip[] { Resources.Load<AudioClip>("Music/Normal 1"), Resources.Load<AudioClip>("Music/Normal 2") };
		music.combat = new AudioClip[] { Resources.Load<AudioClip>("Music/Combat 1") };
	}

	/// <summary>
	/// One layer of a cloud (the cloud or its shadow) with its renderer and material.
	/// </summary>

	static Transform Layer (GameObject cloud, string name, float height)
	{
		GameObject go = Ui.Child(cloud, name);
		go.layer = 0;
		go.transform.localPosition = new Vector3(0f, height, 0f);
		go.AddComponent<MeshRenderer>().sharedMaterial = Resources.Load<Material>("Clouds/" + name);
		return go.transform;
	}
}
