/*
 * Exposes the most recently awakened HUD root and its GameObject through static fields, and clears
 * both on destroy.
 */
using UnityEngine;

public class UIHudRoot : MonoBehaviour
{
    static public GameObject root;
    static public UIHudRoot instance;
    public Camera gameCamera;
    public Camera uiCamera;

    void Awake ()
    {
        instance = this;
        root = gameObject;
    }

    void OnDestroy () { instance = null; root = null; }
}
