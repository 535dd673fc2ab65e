/// <summary>
/// Seeded pseudo-random number generator (xorshift). The same seed gives the same sequence on
/// every machine and every run, which is what procedural content shared between players needs.
/// </summary>

public class RandomGenerator
{
	uint mState = 2463534242u;

	public RandomGenerator () { }
	public RandomGenerator (uint seed) { SetSeed(seed); }

	/// <summary>
	/// Restart the sequence from the specified seed. The seed is mixed first, so neighbouring seeds
	/// give unrelated sequences.
	/// </summary>

	public void SetSeed (uint seed)
	{
		uint s = seed + 0x9E3779B9u;
		s = (s ^ (s >> 16)) * 0x85EBCA6Bu;
		s = (s ^ (s >> 13)) * 0xC2B2AE35u;
		s ^= (s >> 16);

		// Zero is the one state xorshift never leaves
		mState = (s != 0u) ? s : 2463534242u;
	}

	/// <summary>
	/// Next random 32-bit value.
	/// </summary>

	public uint GenerateUint ()
	{
		uint x = mState;
		x ^= x << 13;
		x ^= x >> 17;
		x ^= x << 5;
		mState = x;
		return x;
	}

	/// <summary>
	/// Random value from 0 (inclusive) to 1 (exclusive).
	/// </summary>

	public float GenerateFloat () { return (GenerateUint() >> 8) * (1f / 16777216f); }

	/// <summary>
	/// Random value from -1 to 1.
	/// </summary>

	public float GenerateRangeFloat () { return GenerateFloat() * 2f - 1f; }

	/// <summary>
	/// Random value from 0 (inclusive) to 1 (exclusive).
	/// </summary>

	public float value { get { return GenerateFloat(); } }

	/// <summary>
	/// Random integer from 0 (inclusive) to max (exclusive); 0 when max is not above 0.
	/// </summary>

	public int Range (int max) { return (max > 0) ? (int)(GenerateUint() % (uint)max) : 0; }

	/// <summary>
	/// Random integer from min (inclusive) to max (exclusive); min when the range is empty.
	/// </summary>

	public int Range (int min, int max)
	{
		if (max <= min) return min;
		return (int)(min + (long)(GenerateUint() % (ulong)((long)max - min)));
	}

	/// <summary>
	/// Random value from min to max.
	/// </summary>

	public float Range (float min, float max) { return min + (max - min) * GenerateFloat(); }
}
