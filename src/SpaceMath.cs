using UnityEngine;

/// <summary>
/// Collection of useful math functions that you would need to use when dealing with space ships.
/// </summary>

public static class SpaceMath
{
	/// <summary>
	/// Given the specs of an engine, calculate the fuel consumption required for it to generate the specified amount of thrust.
	/// </summary>

	static public float GetFuelConsumption (float isp, float thrust)
	{
		// This is the inverse of GetThrust, so that could be re-used here, but the confusion is high enough to not warrant that
		return thrust / isp;
	}

	/// <summary>
	/// Given the specs of an engine, calculate the thrust value based on desired fuel consumption.
	/// </summary>

	static public float GetThrust (float isp, float fuelConsumption)
	{
		// Here isp acts as the factor between thrust and fuel flow, so 300 isp at 2 fuel/s gives
		// 600 thrust.
		return isp * fuelConsumption;
	}

	/// <summary>
	/// Calculate the exhaust velocity based on ISP.
	/// </summary>

	static public float IspToExhaustVelocity (float isp)
	{
		return isp * 9.80665f;
	}

	/// <summary>
	/// Given the specified delta V and exhaust velocity, calculate how much of the ship should be fuel tank vs payload.
	/// </summary>

	static public float GetPropellantRatio (float isp, float deltaV)
	{
		// Rocket equation solved for the propellant fraction. Example: Δv 2942 at isp 300 (ve
		// about 2942) gives 1 - e^-1, about 0.632.
		return 1f - Mathf.Pow(2.7182818284f, -deltaV / (isp * 9.80665f));
	}

	/// <summary>
	/// Given the specified ship specs, calculate the Δv (delta V).
	/// </summary>

	static public float CalculateDeltaV (float isp, float fullMass, float propellantMass)
	{
		// Zero propellant, or propellant at or above the full mass, would make the log zero or
		// undefined, so those cases return 0.
		if (propellantMass > 0f && propellantMass < fullMass)
		{
			float empty = fullMass - propellantMass;
			// Tsiolkovsky: ve times ln(m0/mf). Example: isp 300 with full mass 10 and propellant 5
			// gives about 2942 × 0.693, about 2039.
			return isp * 9.80665f * Mathf.Log(fullMass / empty);
		}
		return 0f;
	}
}
