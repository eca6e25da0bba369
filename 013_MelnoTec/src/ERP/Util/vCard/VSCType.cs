namespace MelnoTec.ERP.Util.vCard {
	/// <summary>
	/// The TYPE of a vCard address, e-mail or telephone entry; OTHER where the card names none of
	/// the others.
	/// </summary>
	public enum VSCType {
		OTHER,
		WORK,
		HOME,
		CELL
	}
}
