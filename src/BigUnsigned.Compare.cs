/// <summary>
/// Size, zero and power-of-two tests and the comparisons, for both forms of the value.
/// </summary>
internal partial class BigUnsigned {

	/// <summary>
	/// Number of significant bytes; 0 for zero. High zero bytes of the array are not counted.
	/// </summary>
	public int Length {
		get {
			int length;
			if (Simple) {
				ulong data = small;
				for (length = 0; data != 0; length++) {
					data >>= 8;
				}
				return length;
			}
			for (length = bytes.Length; length > 0 && bytes[length - 1] == 0; length--) {
			}
			return length;
		}
	}

	public bool IsZero {
		get { return !error && Length == 0; }
	}

	/// <summary>
	/// True when exactly one bit is set; power receives its index, 0 for the value 1.
	/// </summary>
	public bool Is2PowerN(out int power) {
		power = -1;
		byte[] data = GetBytes();
		int length = Length;
		for (int i = 0; i < length; i++) {
			for (int j = 0; j < 8; j++) {
				if ((data[i] & (1 << j)) != 0) {
					if (power >= 0) {
						return false;
					}
					power = (i << 3) + j;
				}
			}
		}
		return power >= 0;
	}

	public static bool IsGreater(BigUnsigned data1, BigUnsigned data2) {
		return IsLess(data2, data1);
	}

	public static bool IsLess(BigUnsigned data1, BigUnsigned data2) {
		if (BothSimple(data1, data2)) {
			return data1.small < data2.small;
		}
		int l1 = data1.Length,
			l2 = data2.Length;
		if (l1 != l2) {
			return l1 < l2;
		}
		byte[] d1 = data1.GetBytes(),
			d2 = data2.GetBytes();
		for (int i = l1 - 1; i >= 0; i--) {
			if (d1[i] != d2[i]) {
				return d1[i] < d2[i];
			}
		}
		return false;
	}

	public static bool IsEqual(BigUnsigned data1, BigUnsigned data2) {
		return !IsLess(data1, data2) && !IsLess(data2, data1);
	}
}
