namespace ABB.Robotics.AW.PowerSources.Torvavel
{
	///<summary>
	///The data types of a UST tag.
	///</summary>
	public enum USTTagTypeNo
	{
		/// <summary>
		/// The numbers must match the VarType values in the tag file, since they are cast directly.
		/// </summary>
		Integer = 0,
		Word = 1,
		Boolean = 4,
	}
}
