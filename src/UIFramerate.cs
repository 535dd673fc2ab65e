using UnityEngine;

/// <summary>
/// Attaching this script to a label will turn it into a framerate counter.
/// </summary>

public class UIFramerate : MonoBehaviour
{
	UILabel m_Lbl;
	int m_Frame = 0;
	int m_FPS = 0;
	float m_NextFPS = 0.5f;

	void Start ()
	{
		m_Lbl = GetComponent<UILabel>();
	}

	void Update ()
	{
		++m_Frame;
		m_NextFPS += Time.unscaledDeltaTime;

		// A loop, not an if, so one long frame that spans several half-second windows is fully
		// used up and the timer never falls behind.
		while (m_NextFPS > 0.5f)
		{
			m_NextFPS -= 0.5f;

			// We want a framerate per second, but we're updating this twice per second for a least a little bit of responsiveness
			m_FPS = Mathf.RoundToInt(m_Frame * 2f);
			m_Frame = 0;
			m_Lbl.text = "FPS: " + m_FPS;
		}
	}
}
