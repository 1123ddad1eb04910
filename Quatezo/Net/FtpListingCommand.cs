namespace Quatezo.Net {
	/// <summary>
	/// Chooses the listing command, overriding automatic selection.
	/// </summary>
	public enum FtpListingCommand {
		/// <summary>
		/// Force the LIST command will be used.
		/// </summary>
		List,
		/// <summary>
		/// Force the MLST / MLSD command will be used.
		/// </summary>
		MachineProcessingList,
		/// <summary>
		/// Force the NLST command will be used.
		/// </summary>
		NameList
	}
}
