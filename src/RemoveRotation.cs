using UnityEngine;

public class RemoveRotation : MonoBehaviour
{
    Transform mTrans;
    
    void Start ()
    {
        mTrans = transform;
    }

    /// <summary>
    /// Runs after every Update, so world rotation resets after any rotation applied this frame.
    /// </summary>
    void LateUpdate ()
    {
        mTrans.rotation = Quaternion.identity;
    }
}
