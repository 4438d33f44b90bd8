namespace ExponentialIdle
{
	public class Minigames
	{
		/// <summary>
		/// Expert size and reward are 0, so any size other than 3, 4 or 5 earns nothing.
		/// </summary>
		public Minigame Fifteen { get; private set; } = new Minigame(
			3,       // easySize
			4,       // mediumSize
			5,       // hardSize
			0,       // expertSize
			1,       // easyReward
			3,       // mediumReward
			6,       // hardReward
			0        // expertReward
		);
		public Minigame Torus { get; private set; } = new Minigame(
			3,       // easySize
			5,       // mediumSize
			6,       // hardSize
			0,       // expertSize
			1,       // easyReward
			8,       // mediumReward
			14,      // hardReward
			0        // expertReward
		);

		// size is stored as a number but it encodes 3 different numbers, defined with these bit shifts.
		public static int EncodeArrowSize(bool isHexagonal, int maxRotations, int size) => (isHexagonal ? 65536 : 0) + (maxRotations << 8) + size;
		/// <summary>
		/// Bit 16 and above flag hexagonal, bits 8 to 15 hold rotations and bits 0 to 7 hold size,
		/// so both must stay below 256. (true, 2, 7) encodes as 65536 + 512 + 7 = 66055.
		/// </summary>
		public static void DecodeArrowSize(int encodedSize, out bool isHexagonal, out int maxRotations, out int size) { isHexagonal = (encodedSize >> 16) > 0 ; maxRotations = (encodedSize >> 8) & 0xFF; size = encodedSize & 0xFF; }

		public Minigame Arrow { get; private set; } = new Minigame(
			EncodeArrowSize(false, 4, 3), // easySize (4 rotations, 3 size)
			EncodeArrowSize(false, 4, 4), // mediumSize
			EncodeArrowSize(true, 2, 7), // hardSize
			EncodeArrowSize(true, 6, 7), // expertSize
			1,       // easyReward
			8,      // mediumReward
			14,      // hardReward
			25        // expertReward
		);

		/// <summary>
		/// Passes the reset to each game. Only a full reset changes them.
		/// </summary>
		public void Reset(ResetType resetType)
		{
			Fifteen.Reset(resetType);
			Torus.Reset(resetType);
			Arrow.Reset(resetType);
		}
	}
}
