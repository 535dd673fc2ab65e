using UnityEngine;
using System.Collections;

public class DelayedEnable : MonoBehaviour {
    public GameObject target;
    public float seconds;

    /// <summary>
    /// Unity runs this coroutine once when the component first starts, so activation happens only
    /// once.
    /// </summary>
    private IEnumerator Start() {
        // Waits in scaled game time, so a time scale of zero stalls it.
        yield return new WaitForSeconds(seconds);
        target.SetActive(true);
    }
}
