/*
 * Holds the settings for reading a barcode: which types to accept, which reading directions to
 * try, skew and length limits, and a rectangular search area. Every property stores its value
 * through BindableClass under its own name, taken with nameof, so renaming a property also renames
 * the key its value is kept under.
 */
namespace MelnoTec.ERP.Connection {
	using MelnoTec.Common.Base;

	public class ERPBarcodeConfig : BindableClass {
		/// <summary>
		/// Accepted barcode type names; no check here limits them to a known list.
		/// </summary>
		public string[] BarcodeTypes {
			get {
				return GetProperty<string[]>(nameof(BarcodeTypes));
			}

			set {
				SetProperty(value, nameof(BarcodeTypes));
			}
		}

		/// <summary>
		/// The four direction flags are independent; nothing here stops all four, or none of them,
		/// from being set.
		/// </summary>
		public bool LeftToRight {
			get {
				return GetProperty<bool>(nameof(LeftToRight));
			}

			set {
				SetProperty(value, nameof(LeftToRight));
			}
		}

		public bool RightToLeft {
			get {
				return GetProperty<bool>(nameof(RightToLeft));
			}

			set {
				SetProperty(value, nameof(RightToLeft));
			}
		}

		public bool TopToBottom {
			get {
				return GetProperty<bool>(nameof(TopToBottom));
			}

			set {
				SetProperty(value, nameof(TopToBottom));
			}
		}

		public bool BottomToTop {
			get {
				return GetProperty<bool>(nameof(BottomToTop));
			}

			set {
				SetProperty(value, nameof(BottomToTop));
			}
		}

		public int SkewTolerance {
			get {
				return GetProperty<int>(nameof(SkewTolerance));
			}

			set {
				SetProperty(value, nameof(SkewTolerance));
			}
		}

		/// <summary>
		/// No check here keeps MinLength at or below MaxLength.
		/// </summary>
		public int MaxLength {
			get {
				return GetProperty<int>(nameof(MaxLength));
			}

			set {
				SetProperty(value, nameof(MaxLength));
			}
		}

		public int MinLength {
			get {
				return GetProperty<int>(nameof(MinLength));
			}

			set {
				SetProperty(value, nameof(MinLength));
			}
		}

		public int AreaTop {
			get {
				return GetProperty<int>(nameof(AreaTop));
			}

			set {
				SetProperty(value, nameof(AreaTop));
			}
		}

		public int AreaLeft {
			get {
				return GetProperty<int>(nameof(AreaLeft));
			}

			set {
				SetProperty(value, nameof(AreaLeft));
			}
		}

		public int AreaBottom {
			get {
				return GetProperty<int>(nameof(AreaBottom));
			}

			set {
				SetProperty(value, nameof(AreaBottom));
			}
		}

		public int AreaRight {
			get {
				return GetProperty<int>(nameof(AreaRight));
			}

			set {
				SetProperty(value, nameof(AreaRight));
			}
		}
	}
}
