/*
 * Single-use guard tower: it builds the tower and then removes the skill's item from the player.
 * It does not call base.OnUse, so the tower quest and achievement are skipped.
 */
using UnityEngine;
using TNet;

public class SkillBuildOneTower : SkillBuildTower
{
	protected override void OnUse(Vector3 pos)
	{
		string prefab = prefabPath;

		if (!string.IsNullOrEmpty(prefab))
		{
			float pitch = Random.Range(0.8f, 1.2f);
			PlayBuildSound(pos, pitch);
			tno.Send("PlayBuildSound", Target.Others, pos, pitch);
			GameBuilding.Create(prefabPath, pos, Random.Range(0f, 360f), placeRadius, 1f, mUnit.factionID, 0f);
		}

		if (mUnit == MyPlayer.myShip)
		{
			MyPlayer.RemoveItem(item);
			MyPlayer.saveNeeded = true;
			MyPlayer.Sync();
		}
	}
}
