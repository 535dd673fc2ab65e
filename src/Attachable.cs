/*
 * Abstract base for behaviours on a GameUnit, which it caches for subclasses.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(GameUnit))]
public abstract class Attachable : TNBehaviour
{
	[NonSerialized] public PlayerItem item;
	[NonSerialized] protected GameUnit mUnit;

	public GameUnit unit { get { return mUnit; } }

	/// <summary>
	/// Subclasses overriding Awake must call base.Awake, or unit stays null.
	/// </summary>
	protected virtual void Awake () { mUnit = GetComponent<GameUnit>(); }
}
