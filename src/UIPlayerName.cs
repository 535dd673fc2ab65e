/*
 * Shows the local player's name each time the label is enabled.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UIPlayerName : MonoBehaviour { void OnEnable () { GetComponent<UILabel>().text = TNManager.playerName; } }
