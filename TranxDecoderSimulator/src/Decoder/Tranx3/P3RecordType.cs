namespace TranxDecoderSimulator.Decoder.Tranx3
{
	public enum P3RecordType : ushort
	{
		Reset = 0,
		Passing = 1,
		Status = 2,
		Version = 3,
		Resend = 4,
		ClearPassings = 5,
		TimeSetting = 18,
		Session = 21,
		NetSettings = 22,
		Ping = 32,
		GetTime = 36,
		GeneralSettings = 40,
		GpsSettings = 48,
		// The names P3Command's field maps use for the requests the decoder answers.
		SystemStatus = GetTime,
		VersionInfo = Version,
		SetWorkingTimes = Session,
		GetTranspondersByTime = Resend,
		/// <summary>
		/// 8192 * 8 - 1 = 65535, the top value of the ushort base type.
		/// </summary>
		Error = 8192 * 8 - 1		// Will function as the highest number
	}
}
