/*
 * Fades the linked tab content in or out over 0.15 seconds whenever the attached toggle changes
 * state.
 */
using UnityEngine;

[RequireComponent(typeof(UIToggle))]
public class UIInventoryTab : MonoBehaviour
{
    public GameObject tabContent;
    UIToggle mToggle;

    void Awake () { mToggle = GetComponent<UIToggle>(); EventDelegate.Set(mToggle.onChange, OnTab); }
    void OnTab () { TweenAlpha.Begin(tabContent, 0.15f, UIToggle.current.value ? 1f : 0f); }
}
