using UnityEngine;

/// <summary>
/// Attach this script to a chat label and it will automatically become clickable.
/// </summary>

[RequireComponent(typeof(UILabel))]
public class UIClickableChat : MonoBehaviour
{

}
