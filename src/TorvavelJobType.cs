namespace ABB.Robotics.AW.PowerSources.Torvavel
{
	///<summary>
	///The job types reported by the power source.
	///</summary>
	public enum TorvavelJobType
	{
		MIGStandard = 0,
		MIGPulse = 1,
		Stick = 2,
		TIG = 3,
		Job = 4,
		MIGManual = 5,
		CC_CV = 6,
		MIG_CMT = 7,
		/// <summary>
		/// Reported for a schedule slot that holds no job, and skipped when listing.
		/// </summary>
		NotProgrammed = 127,
		/// <summary>
		/// Also returned locally when a read fails, so it cannot be told apart from a rejected
		/// schedule number.
		/// </summary>
		Invalid = 255,
	}
}
