namespace MelnoTec.ERP.Util.vCard {
	/// <summary>
	/// The TYPE of a vCard address, e-mail or telephone entry; OTHER where the card names none of
	/// the others. The second names are the ones the vCard export of the ERP plug-in uses.
	/// </summary>
	public enum VSCType {
		OTHER,
		WORK,
		HOME,
		CELL,
		Other = OTHER,
		Work = WORK,
		Private = HOME,
		Mobile = CELL
	}
}
