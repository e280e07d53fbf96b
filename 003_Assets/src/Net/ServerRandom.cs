public class ServerRandom
{
	private const long MULTIPLIER = 0x5DEECE66DL;
	private const long ADDEND = 0xBL;
	private const long MASK = (1L << 48) - 1;

	private long seed;

	public ServerRandom()
	{
		setSeed(0);
	}

	public void setSeed(long _seed)
	{
		seed = (_seed ^ MULTIPLIER) & MASK;
	}

	// The state, such that setSeed(getCurrentSeed()) on another instance continues the same sequence.
	public long getCurrentSeed()
	{
		return seed ^ MULTIPLIER;
	}

	// Next value in [0, 1).
	public float random()
	{
		seed = (seed * MULTIPLIER + ADDEND) & MASK;
		return (int)((ulong)seed >> 24) / (float)(1 << 24);
	}
}
