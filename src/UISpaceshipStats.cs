/*
 * Shows the ship's mass, acceleration, burn time, Isp and Δv as highlighted lines in a label. It
 * refreshes once at start and then on every onChange. An empty or missing ship hides the label by
 * setting its alpha to 0.
 */
using UnityEngine;
using System.Text;

/// <summary>
/// Simple label that shows the details of whatever spaceship it's been assigned.
/// </summary>

public class UISpaceshipStats : MonoBehaviour
{
	public Spaceship spaceship;
	public UILabel label;

	void Start ()
	{
		spaceship.onChange += UpdateStats;

		UpdateStats();
	}

	void UpdateStats ()
	{
		if (spaceship == null || spaceship.parts.size == 0)
		{
			label.alpha = 0f;
		}
		else
		{
			label.alpha = 1f;

			StringBuilder sb = new StringBuilder();
			// Mass is multiplied by 1000 for kilograms, so 2.5 shows as "2,500 kg". N0 formatting
			// adds group separators and drops decimals.
			string kg = ShipPart.HighlightText(Mathf.RoundToInt(spaceship.mass * 1000f).ToString("N0") + " kg");
			string a = ShipPart.HighlightText(spaceship.acceleration.ToString("N2") + " m/s[sup]2[/sup]");
			string dv = ShipPart.HighlightText(Mathf.RoundToInt(spaceship.deltaV).ToString("N0") + " Δv");
			string bt = ShipPart.HighlightText(Mathf.RoundToInt(spaceship.burnTime).ToString("N0") + " sec");
			string isp = ShipPart.HighlightText(Mathf.RoundToInt(spaceship.forwardIsp).ToString("N0") + " [i]I[/i][sub]sp[/sub]");
			// Range is built before burn time but is printed last.
			sb.AppendLine(string.Format("- {0} mass", kg));
			sb.AppendLine(string.Format("- {0} acceleration", a));
			sb.AppendLine(string.Format("- {0} burn time", bt));
			sb.AppendLine(string.Format("- {0} efficiency", isp));
			sb.AppendLine(string.Format("- {0} range", dv));
			label.text = sb.ToString();
		}
	}
}
