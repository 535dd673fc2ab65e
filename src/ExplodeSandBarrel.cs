using UnityEngine;
using TNet;
using Drararix;

/// <summary>
/// Barrel thrown by the sand clearing skill. Where it lands it blows up: trees nearby go away for
/// good, shallow sand is blown down into water, and ruined or friendly buildings are cleared. The
/// explosion is saved with the region, so players arriving later see the result too.
/// </summary>

public class ExplodeSandBarrel : TNBehaviour
{
	/// <summary>
	/// Radius of the cleared area.
	/// </summary>

	public float radius = 6f;

	/// <summary>
	/// Explosion effect.
	/// </summary>

	public string explosionPrefab = "Prefabs/Explosion - Medium Ship";

	[System.NonSerialized] bool mExploded = false;
	[System.NonSerialized] float mStart = 0f;

	void Start () { mStart = Time.time; }

	void FixedUpdate ()
	{
		// Landing in the water, or never landing at all, sets it off as well
		if (!mExploded && (transform.position.y < 0f || Time.time > mStart + 10f)) Trigger();
	}

	// Armed once it has cleared the ship that threw it
	void OnCollisionEnter (Collision col) { if (!mExploded && Time.time > mStart + 0.5f) Trigger(); }

	void Trigger ()
	{
		if (!tno.isMine) return;
		mExploded = true;
		Vector3 pos = transform.position;
		pos.y = Mathf.Max(0f, GameTools.SampleHeight(pos));
		tno.Send("OnExplodeSand", Target.AllSaved, pos);
	}

	/// <summary>
	/// The explosion, on every player's side.
	/// </summary>

	[RFC]
	protected void OnExplodeSand (Vector3 pos)
	{
		mExploded = true;
		Transform t = transform;
		t.position = pos;

		Rigidbody rb = GetComponent<Rigidbody>();
		if (rb != null) rb.isKinematic = true;
		foreach (Collider c in GetComponentsInChildren<Collider>()) c.enabled = false;
		foreach (Renderer r in GetComponentsInChildren<Renderer>()) r.enabled = false;

		if (!TNManager.isJoiningChannel && !string.IsNullOrEmpty(explosionPrefab))
		{
			GameObject go = DynamicRoot.Create(explosionPrefab, pos, Quaternion.identity);
			if (go != null) DynamicRoot.Destroy(go, 4f);
		}

		// Trees stay away from this spot from now on
		TreeInvalidator inv = gameObject.AddComponent<TreeInvalidator>();
		inv.radius = radius;

		// Blow the shallow sand down below the water line
		if (ZoneCreator.terrain != null) ZoneCreator.ModifyTerrain(pos, radius, -1f, -1.5f, 0.5f, true);

		// Clear away ruined buildings and those of the thrower's own faction
		if (tno.isMine)
		{
			int faction = MyPlayer.activeFaction;

			for (int i = GameBuilding.list.size; i > 0; )
			{
				GameBuilding b = GameBuilding.list[--i];
				if (!b) continue;
				if (b.isActive && b.factionID != faction) continue;
				if (GameTools.GetFlatDistance(pos, b.position) < radius) b.DestroySelf();
			}
		}
	}
}
