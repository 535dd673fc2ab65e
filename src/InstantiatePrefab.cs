/*
 * At start, adds a child built from the prefab named prefabName.
 */
using UnityEngine;
using TNet;

public class InstantiatePrefab : MonoBehaviour
{
	public string prefabName;

	void Start () { UnityTools.AddChild(gameObject, prefabName); }
}
