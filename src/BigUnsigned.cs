/*
 * Holds an arbitrary-size unsigned integer in one of two forms: a ulong in small while bytes is
 * null, or a byte array whose index 0 is the least significant byte. Arithmetic takes a ulong path
 * when both operands are small and the result is sure to fit. Otherwise it switches the operands
 * to byte form in place through SetBytes and works byte by byte with carries, shifts and
 * shift-and-add loops. Multiplication and long division are built from Shl, Add and comparisons,
 * and DivRem feeds Div, Rem and decimal ToString. The error flag marks the shared Invalid value,
 * which Sub, DivRem and Parse return on underflow, division by zero or a bad exponent.
 */
using System;
using System.Text;

internal partial class BigUnsigned {

	/// <summary>
	/// Magnitude with bytes[0] as the lowest byte; null means the value lives in small.
	/// </summary>
	private byte[] bytes;
	/// <summary>
	/// Holds the value while bytes is null; once bytes is set, the byte routines read bytes
	/// instead.
	/// </summary>
	private ulong small;
	/// <summary>
	/// Set only by the parameterless constructor and carried over by the copy constructor, so it
	/// marks Invalid and its copies.
	/// </summary>
	private bool error;

	#region begin

	/// <summary>
	/// Shared instances: Inc and Dec copy them before changing anything, but several methods return
	/// them directly, so a result may be one of these very objects.
	/// </summary>
	public static readonly BigUnsigned
		Invalid = new BigUnsigned(),
		Zero = new BigUnsigned(0U),
		One = new BigUnsigned(1U);
	
	public BigUnsigned() {
		error = true;
	}
	
	public BigUnsigned(uint data) {
		small = data;
	}
	
	public BigUnsigned(ulong data) {
		small = data;
	}
	
	/// <summary>
	/// Keeps the given array itself, so later writes to that array change this value.
	/// </summary>
	public BigUnsigned(byte[] data) {
		bytes = data;
	}
	
	#region casting

	public bool IsInvalid {
		get { return error; }
	}
	
	public bool Simple {
		get { return bytes == null; }
	}
		
	public bool CanInt32 {
		get { return Simple || Length <= 4; }
	}
	
	public static explicit operator uint(BigUnsigned data) {
		return data.ToUInt32();
	}
	
	public static explicit operator ulong(BigUnsigned data) {
		return data.ToUInt64();
	}
	
	public static implicit operator BigUnsigned(uint data) {
		return new BigUnsigned(data);
	}
	
	public static implicit operator BigUnsigned(ulong data) {
		return new BigUnsigned(data);
	}
	
	public static explicit operator int(BigUnsigned data) {
		return (int)data.ToUInt32();
	}
	
	public static explicit operator long(BigUnsigned data) {
		return (long)data.ToUInt64();
	}
	
	#endregion
	#region operators
	
	public static BigUnsigned operator +(BigUnsigned data1, BigUnsigned data2) {
		return Add(data1, data2);
	}
	
	public static BigUnsigned operator -(BigUnsigned data1, BigUnsigned data2) {
		return Sub(data1, data2);
	}
	
	public static BigUnsigned operator *(BigUnsigned data1, BigUnsigned data2) {
		return Mul(data1, data2);
	}
	
	public static BigUnsigned operator %(BigUnsigned data1, BigUnsigned data2) {
		return Rem(data1, data2);
	}
	
	public static bool operator >(BigUnsigned data1, BigUnsigned data2) {
		return IsGreater(data1, data2);
	}
	
	public static bool operator <(BigUnsigned data1, BigUnsigned data2) {
		return IsLess(data1, data2);
	}
	
	public static bool operator >=(BigUnsigned data1, BigUnsigned data2) {
		return IsGreaterOrEqual(data1, data2);
	}
	
	public static bool operator <=(BigUnsigned data1, BigUnsigned data2) {
		return IsLessOrEqual(data1, data2);
	}
	
	public static bool operator ==(BigUnsigned data1, BigUnsigned data2) {
		return IsEqual(data1, data2);
	}
	
	public static bool operator !=(BigUnsigned data1, BigUnsigned data2) {
		return NotEqual(data1, data2);
	}
	
	#endregion
	/// <summary>
	/// A reference test is needed because the overloaded == would dispatch to IsEqual.
	/// </summary>
	public static bool IsNull(BigUnsigned data) {
		return ReferenceEquals(data, null);
	}
	
	public override bool Equals(object obj) {
		return obj is BigUnsigned && IsEqual(this, (BigUnsigned)obj);
	}
	
	/// <summary>
	/// Hashes the value, not the array, so equal values of either form hash alike.
	/// </summary>
	public override int GetHashCode() {
		if (Simple) {
			return small.GetHashCode();
		}
		// Rotating by 8 bits and xoring from the top byte down folds up to 8 bytes into the same
		// ulong; e.g. bytes {0x02, 0x01} give 0x0102, the value a small 0x0102 hashes.
		ulong hash = 0;
		for (int i = Length - 1; i >= 0; i--) {
			hash = (hash << 8 | hash >> 56) ^ bytes[i];
		}
		return hash.GetHashCode();
	}
	
	public byte[] GetBytes() {
		// The small form gets a fresh 8-byte array from BitConverter; the byte form returns the
		// internal array, so writing to the result changes this value.
		return Simple ? BitConverter.GetBytes(small) : bytes;
	}

	/// <summary>
	/// A small value gives its low 32 bits; a byte value longer than 4 bytes saturates to
	/// uint.MaxValue.
	/// </summary>
	public uint ToUInt32() {
		if (Simple) {
			return (uint)small;
		}
		if (Length > 4) {
			return uint.MaxValue;
		}
		// BitConverter.ToUInt32 needs 4 readable bytes, so a shorter array is replaced in place by
		// a zero-padded copy.
		if (BytesLength < 4) {
			IncreaseLength(4);
		}
		return BitConverter.ToUInt32(bytes, 0);
	}

	public ulong ToUInt64() {
		if (Simple) {
			return small;
		}
		// Same scheme as ToUInt32, saturating above 8 bytes and padding the array to 8.
		if (Length > 8) {
			return ulong.MaxValue;
		}
		if (BytesLength < 8) {
			IncreaseLength(8);
		}
		return BitConverter.ToUInt64(bytes, 0);
	}

	public override string ToString() {
		return ToString(10U);
	}
	
	public string ToString(uint basis) {
		return ToString(basis, false);
	}
	
	public string ToString(uint basis, bool power) {
		return ToString(basis, power, false);
	}

	public static int GetSpaces(uint basis) {
		// Digit group width used for spacing and for the exponent threshold in ToString.
		return basis == 10 || basis == 8 ? 3 : 4;
	}
	
	public bool IsOne {
		get { return Simple && small == 1 || OnlyLowestBit; }
	}
	
	public bool HasTopBit {
		// Only the small form reports this; two values below 2^63 sum below 2^64, which is what
		// the ulong paths of Add and Mul rely on.
		get { return Simple && (small & 0x8000000000000000) != 0; }
	}

	public static bool IsGreaterOrEqual(BigUnsigned data1, BigUnsigned data2) {
		return !IsLess(data1, data2);
	}

	public static bool IsLessOrEqual(BigUnsigned data1, BigUnsigned data2) {
		return !IsGreater(data1, data2);
	}
	
	public static bool NotEqual(BigUnsigned data1, BigUnsigned data2) {
		return !IsEqual(data1, data2);
	}
	
	public static bool BothSimple(BigUnsigned data1, BigUnsigned data2) {
		return data1.Simple && data2.Simple;
	}
	
	public static bool EitherHasTopBit(BigUnsigned data1, BigUnsigned data2) {
		return data1.HasTopBit || data2.HasTopBit;
	}

	public static BigUnsigned Factorial(BigUnsigned n) {
		// n! as the falling product n*(n-1)*...*1; a zero n gives 1.
		return !n.IsZero ? FallingFactorial(n, 1U) : 1U;
	}
	
	public static BigUnsigned Permutations(BigUnsigned n, BigUnsigned k) {
		// n!/(n-k)!: the product runs from n down to n-k+1, so n=5, k=2 gives 5*4 = 20.
		return FallingFactorial(n, Inc(Sub(n, k)));
	}
	
	public static BigUnsigned Combinations(BigUnsigned n, BigUnsigned k) {
		BigUnsigned d = Sub(n, k);
		// Making k the smaller of k and n-k keeps both the falling product and k! short; n=5, k=3
		// gives d=2, swapped to k=2, d=3, then (5*4)/2! = 10.
		if (k > d) {
			BigUnsigned temp = k;
			k = d;
			d = temp;
		}
		return Div(FallingFactorial(n, Inc(new BigUnsigned(d))), Factorial(k));
	}

	public static BigUnsigned FallingFactorial(BigUnsigned top, BigUnsigned bottom) {
		// An empty range gives 1, including bottom above top.
		if (top.IsZero || top.IsOne || bottom > top) {
			return One;
		}
		// Works on a copy of top because Dec changes its argument in place; top=5, bottom=3 gives
		// 5, then 5*4 = 20, then 20*3 = 60, stopping once top reaches bottom.
		BigUnsigned result = new BigUnsigned(top);
		top = new BigUnsigned(top);
		while (bottom < top) {
			result *= Dec(top);
		}
		return result;
	}

	public static BigUnsigned Div(BigUnsigned data1, BigUnsigned data2) {
		BigUnsigned remainder;
		return DivRem(data1, data2, out remainder);
	}

	public static BigUnsigned Rem(BigUnsigned data1, BigUnsigned data2) {
		BigUnsigned remainder;
		DivRem(data1, data2, out remainder);
		return remainder;
	}

	private static byte SumBytes(byte data1, byte data2, ref byte next) {
		// The sum is at most 255+255+1 = 511, so next is always 0 or 1.
		int val = data1;
		val += data2;
		val += next;
		next = (byte)(val >> 8);
		return (byte)(val & 0xFF);
	}
	
	private static byte SubBytes(byte data1, byte data2, ref byte next) {
		// Adds 256 until the minuend covers the subtrahend plus the incoming borrow; 0x05 - 0x07
		// borrows once, giving 0xFE with next = 1.
		int val = 0;
		int data = data1;
		int data0 = data2 + next;
		while (data < data0) {
			data += 0x100;
			val++;
		}
		next = (byte)val;
		return (byte)((data - data0) & 0xFF);
	}
	
	private static byte GetRBMask(int size) {
		return (byte)GetMask(size, 0);
	}
	
	private static byte GetLBMask(int size) {
		return (byte)GetMask(size, 8 - size);
	}
	
	private static ulong GetMask(int size, int plus) {
		// Sets size low bits, then shifts them up by plus; GetMask(3, 0) is 0b111 and GetLBMask(3)
		// is 0b11100000.
		ulong result = 0;
		while (size > 0) {
			result |= 1UL << --size;
		}
		return result << plus;
	}
	
	private static byte GetBits(byte data) {
		byte result = 0;
		if (data != 0) {
			for (int i = 0; i < 8; i++) {
				if ((data & (1 << i)) != 0) {
					result++;
				}
			}
		}
		return result;
	}
	
	private bool SetBytes() {
		// Switches the small form to byte form in place and reports whether it did, so a caller
		// such as ToString can restore the small form by clearing bytes; small keeps its value.
		if (!Simple) {
			return false;
		}
		bytes = GetBytes();
		return true;
	}

	private void IncreaseLength(int size) {
		// Grows the array with zero high bytes; size must be at least BytesLength, since every
		// current byte is copied.
		byte[] newb = new byte[size];
		Array.Copy(bytes, newb, BytesLength);
		bytes = newb;
	}

	public BigUnsigned(BigUnsigned data) {
		// Copies the first Length bytes into a new array, so the copy shares no storage with data.
		error = data.error;
		small = data.small;
		if (!data.Simple) {
			int length = data.Length;
			bytes = new byte[length];
			Array.Copy(data.bytes, bytes, length);
		}
	}

	#endregion
	#region private
	public int BytesLength {
		get { return bytes.Length; }
	}
	#endregion
	#region public
	
	public string ToString(uint basis, bool power, bool space) {
		if (IsZero) {
			return "0";
		}
		if (IsOne) {
			return "1";
		}
		if (IsInvalid) {
			return "N";
		}
		// Eight bits per byte; shifts is the bits per digit for bases 2, 8 and 16, and 0 selects
		// the decimal path, which every other basis also takes.
		long bits = Length << 3;
		int spaces = GetSpaces(basis);
		int shifts;
		switch(basis) {
			case  2: shifts = 1; break;
			case  8: shifts = 3; break;
			case 16: shifts = 4; break;
			default: shifts = 0; break;
		}
		// Capacity estimate of one digit per shifts bits, or about 0.3 decimal digits per bit,
		// plus 8; 8 bytes in decimal give 64*3/10+8 = 27.
		int size = (int)(shifts != 0 ? bits / shifts : (bits * 3) / 10) + 8;
		string sformat = shifts == 4 ? "X" : "D";
		if (Simple && !power && (basis > 8)) {
			return small.ToString(sformat);
		}
		if (space) {
			size += size / spaces;
		}
		StringBuilder result = new StringBuilder(size);
		// Repeated division by 10 yields one digit per pass, each remainder prepended.
		if (shifts == 0) {
			ulong remain;
			BigUnsigned div = this;
			do {
				div = DivRem(div, 10, out remain);
				result.Insert(0, remain.ToString());
			} while (!div.IsZero);
		}
		else {
			// Reads the bytes shifts bits at a time from the low end and prepends each group as
			// one digit; a small value is switched to byte form for this and restored afterwards.
			bool set = SetBytes();
			int i;
			byte b;
			for (i = 0; i < bits; i += shifts) {
				b = GetValue(i, shifts);
				result.Insert(0, b.ToString(sformat));
			}
			if (set) {
				bytes = null;
			}
		}
		// Whole bytes are read, so groups above the top set bit yield leading zeros, stripped
		// here; the value is not zero, so a nonzero digit ends the loop.
		while (result[0] == '0') {
			result.Remove(0, 1);
		}
		int l = result.Length;
		// Trailing zeros beyond one group are cut and written as " e:N", so 1000000 in decimal
		// becomes "1 e:6"; the first digit is never counted.
		if (power && l >= (spaces * 2)) {
			int zero = 0;
			for (int i = l - 1; i > 0; i--) {
				if (result[i] != '0') {
					break;
				}
				zero++;
			}
			if (zero > spaces) {
				result.Remove(l -= zero, zero);
				result.AppendFormat(" e:{0}", zero);
			}
		}
		if (space) {
			// Spaces go in every spaces digits counted from the right of the digits alone, since l
			// excludes the exponent suffix; "1234567" becomes "1 234 567".
			for (int i = l - spaces; i > 0; i -= spaces) {
				result.Insert(i, ' ');
			}
		}
		return result.ToString();
	}
	
	public static BigUnsigned Parse(string digits, uint basis) {
		// Characters that are not a digit below basis, such as spaces, are skipped.
		BigUnsigned result = Zero;
		BigUnsigned factor = Zero,
			place = One;
		// In a suffix like "x:4", the character just before ':' picks the radix and is dropped, so
		// "1 e:6" in base 10 yields 1 * 10^6; a non-numeric exponent gives Invalid.
		int i = digits.LastIndexOf(':');
		if (i > 0) {
			int e;
			if (!int.TryParse(digits.Substring(i + 1), out e)) {
				return Invalid;
			}
			uint radix;
			switch (Char.ToUpper(digits[i - 1])) {
				case 'X':
				case 'H':
					radix = 16;
					break;
				case 'D':
				case 'A':
					radix = 10;
					break;
				case 'O':
				case '8':
					radix = 8;
					break;
				case 'B':
				case '2':
					radix = 2;
					break;
				default:
					radix = basis;
					break;
			}
			digits = digits.Substring(0, i - 1);
			factor = Pow(radix, e);
		}
		bool f = false;
		for (i = digits.Length - 1; i >= 0; i--) {
			char chr = Char.ToUpper(digits[i]);
			// Characters outside 0-9 and A-F map to -1, which the cast turns into uint.MaxValue,
			// the rejected marker.
			uint n = (uint)(chr >= '0' && chr <= '9' ? chr -
				'0' : chr >= 'A' && chr <= 'F' ? chr - 'A' + 10 : -1);
			if (n != uint.MaxValue && n < basis) {
				// place grows by basis only after a digit is accepted, so skipped characters do
				// not shift later digits.
				if (f) {
					place *= basis;
				}
				result += n * place;
				f = true;
			}
		}
		// With a suffix and no digits the factor alone is returned, so "x:4" gives 16^4 = 65536;
		// otherwise the digits are multiplied by it.
		return !factor.IsZero ? !f ? factor :
			Mul(result, factor) : result;
	}

	public bool OnlyLowestBit {
		get { int power; return Is2PowerN(out power) && power == 0; }
	}
	
	public int BitCount {
		// One plus the set bits of the first Length bytes; Mul only compares two of these, so the
		// extra one cancels out.
		get {
			int result = 1;
			int length = Length;
			byte[] data = GetBytes();
			unsafe {
				fixed (byte* pdata = data) {
					for (int i = length - 1; i >= 0; i--) {
						result += GetBits(pdata[i]);
					}
				}
			}
			return result;
		}
	}

	public static BigUnsigned Shr(BigUnsigned data, int count,
		out BigUnsigned rem, bool right) {
		// With right set, rem receives the count low bits that the shift drops.
		rem = right ? LowBits(data, count) : Zero;
		int shift = count / 8;
		int length = data.Length;
		if (shift >= length) {
			return Zero;
		}
		if (data.Simple) {
			// The count < 64 guard is needed because C# takes ulong shift counts modulo 64, so
			// small >> 64 would leave small unchanged.
			return count < 64 ? data.small >> count : Zero;
		}
		byte last, part;
		byte prev = 0;
		// Each output byte joins the current byte shifted right with the low bits of the byte
		// above moved up; for count 12, out[k] = in[k+1] >> 4 | in[k+2] << 4. At a multiple of 8,
		// left_shift is 8 and prev becomes 0.
		byte right_shift = (byte)(count % 8);
		byte left_shift = (byte)(8 - right_shift);
		byte[] bytes = new byte[length - shift];
		unsafe {
			fixed (byte* pbytes = data.bytes, pwhere = bytes) {
				int j = length - 1, k = j - shift;
				while (j >= shift) {
					last = pbytes[j];
					part = (byte)(last >> right_shift);
					pwhere[k] = (byte)(part | prev);
					prev = (byte)(last << left_shift);
					j--; k--;
				}
			}
		}
		return new BigUnsigned(bytes);
	}

	public static BigUnsigned Shl(BigUnsigned data, int count) {
		if (data.Simple) {
			// MinPower is the bit length, so m bits shifted by count fit a ulong when m + count <=
			// 64; otherwise data itself is switched to byte form.
			if (data.MinPower + count <= 64) {
				return data.small << count;
			}
			else {
				data.SetBytes();
			}
		}
		int shift = count / 8;
		int length = data.Length;
		byte right_shift = (byte)(count % 8);
		byte left_shift = (byte)(8 - right_shift);
		byte last, part;
		byte prev = 0;
		// One spare byte takes the final spill, and the low shift bytes stay zero; count 10 puts
		// in[0] << 2 into out[1] and in[0] >> 6 into out[2].
		byte[] bytes = new byte[length + shift + 1];
		unsafe {
			fixed (byte* pbytes = data.bytes, pwhere = bytes) {
				int j = 0, k = shift;
				while (j < length) {
					last = pbytes[j];
					part = (byte)(last << right_shift);
					pwhere[k] = (byte)(prev | part);
					prev = (byte)(last >> left_shift);
					j++; k++;
				}
			}
		}
		bytes[length + shift] = prev;
		return new BigUnsigned(bytes);
	}
	
	/// <summary>
	/// Increments in place and returns the same instance, so the argument itself changes; a shared
	/// instance (Zero, One, Invalid) is copied first.
	/// </summary>
	public static BigUnsigned Inc(BigUnsigned data) {
		if (ReferenceEquals(data, Zero) || ReferenceEquals(data, One) || ReferenceEquals(data, Invalid)) {
			data = new BigUnsigned(data);
		}
		if (data.Simple) {
			if (data.small != UInt64.MaxValue) {
				data.small++;
				return data;
			}
			// At ulong.MaxValue the value moves to byte form so the carry can lengthen it.
			data.SetBytes();
		}
		byte prev, next;
		byte[] bytes = data.bytes;
		int length = data.BytesLength;
		for (int i = 0; i < length; i++) {
			prev = bytes[i];
			// Clearing the trailing 1 bits and setting the first 0 bit adds one to the byte, e.g.
			// 0b0111 becomes 0b1000.
			for (int j = 0; j < 8; j++) {
				next = (byte)(1 << j);
				if ((prev & next) != 0) {
					prev ^= next;
				}
				else {
					prev |= next;
					break;
				}
			}
			bytes[i] = prev;
			// A byte that wrapped to 0 carries into the next one.
			if (prev != 0) {
				return data;
			}
		}
		// Every byte wrapped, so a byte holding 1 is appended; ulong.MaxValue becomes 9 bytes with
		// bytes[8] = 1, i.e. 2^64.
		data.IncreaseLength(length + 1);
		data.bytes[length] = 1;
		return data;
	}
	
	/// <summary>
	/// Decrements in place and returns the same instance; a small zero stays zero. A shared instance
	/// (Zero, One, Invalid) is copied first.
	/// </summary>
	public static BigUnsigned Dec(BigUnsigned data) {
		if (ReferenceEquals(data, Zero) || ReferenceEquals(data, One) || ReferenceEquals(data, Invalid)) {
			data = new BigUnsigned(data);
		}
		if (data.Simple) {
			if (data.small != 0) {
				data.small--;
			}
			return data;
		}
		byte prev, next;
		byte[] bytes = data.bytes;
		int length = data.BytesLength;
		for (int i = 0; i < length; i++) {
			prev = bytes[i];
			// Mirror of Inc: trailing 0 bits become 1 and the first 1 bit becomes 0, e.g. 0b1000
			// becomes 0b0111.
			for (int j = 0; j < 8; j++) {
				next = (byte)(1 << j);
				if ((prev & next) == 0) {
					prev |= next;
				}
				else {
					prev ^= next;
					break;
				}
			}
			bytes[i] = prev;
			// A byte that wrapped to 0xFF borrows from the next one.
			if (prev != 0xFF) {
				break;
			}
		}
		return data;
	}
	
	public static BigUnsigned Sub(BigUnsigned data1, BigUnsigned data2) {
		if (data1 < data2) {
			return Invalid;
		}
		if (data1 == data2) {
			return Zero;
		}
		// Here data1 > data2, so the ulong subtraction cannot wrap.
		if (BothSimple(data1, data2)) {
			return data1.small - data2.small;
		}
		// Both arguments switch to byte form in place.
		data1.SetBytes();
		data2.SetBytes();
		byte[] d1 = data1.bytes,
			d2 = data2.bytes,
			d0;
		int l1 = data1.Length,
			l2 = data2.Length,
			l0 = Math.Max(l1, l2),
			lx = Math.Min(l1, l2),
			i = 0;
		// d0 is the longer operand; once the borrow clears, its remaining bytes copy through
		// unchanged.
		d0 = l1 > l2 ? d1 : d2;
		byte[] data = new byte[l0];
		byte next = 0;
		for (; i < lx; i++) {
			data[i] = SubBytes(d1[i], d2[i], ref next);
		}
		if (l0 > lx) {
			for (; i < l0 && next != 0; i++) {
				data[i] = SubBytes(d0[i], 0, ref next);
			}
			if (i < l0) {
				Array.Copy(d0, i, data, i, l0 - i);
			}
		}
		return new BigUnsigned(data);
	}

	public static BigUnsigned Add(BigUnsigned data1, BigUnsigned data2) {
		// A null or zero operand returns the other argument itself, not a copy; Mul depends on the
		// null case, since its running sum starts as null.
		if (IsNull(data1) || data1.IsZero) {
			return data2;
		}
		if (IsNull(data2) || data2.IsZero) {
			return data1;
		}
		if (data1 == data2) {
			return Shl(data1, 1);
		}
		if (BothSimple(data1, data2) && !EitherHasTopBit(data1, data2)) {
			return data1.small + data2.small;
		}
		data1.SetBytes();
		data2.SetBytes();
		byte[] d1 = data1.bytes,
			d2 = data2.bytes,
			d0;
		int l1 = data1.Length,
			l2 = data2.Length,
			l0 = Math.Max(l1, l2),
			lx = Math.Min(l1, l2),
			i = 0;
		d0 = l1 > l2 ? d1 : d2;
		// One extra byte takes the final carry, so 0xFF + 0x01 gives bytes 0x00, 0x01.
		byte[] data = new byte[l0 + 1];
		byte next = 0;
		for (; i < lx; i++) {
			data[i] = SumBytes(d1[i], d2[i], ref next);
		}
		if (l0 > lx) {
			for (; i < l0 && next != 0; i++) {
				data[i] = SumBytes(d0[i], 0, ref next);
			}
			if (i < l0) {
				Array.Copy(d0, i, data, i, l0 - i);
			}
		}
		data[l0] = next;
		return new BigUnsigned(data);
	}

	public static BigUnsigned Mul(BigUnsigned data1, BigUnsigned data2) {
		if (data1.IsZero || data2.IsZero) {
			return Zero;
		}
		if (data1.IsOne) {
			return new BigUnsigned(data2);
		}
		if (data2.IsOne) {
			return new BigUnsigned(data1);
		}
		// An m-bit and an n-bit value multiply to below 2^(m+n), so m + n < 64 keeps the product
		// in a ulong.
		if (BothSimple(data1, data2) && !EitherHasTopBit(data1, data2) &&
			data1.MinPower + data2.MinPower < 64) {
			return data1.small * data2.small;
		}
		int power;
		if (data1.Is2PowerN(out power)) {
			return Shl(data2, power);
		}
		if (data2.Is2PowerN(out power)) {
			return Shl(data1, power);
		}
		byte[] sparse;
		int i, l;
		BigUnsigned sum = null,
			data;
		// Shift-and-add: the operand with fewer set bits drives the loop, and each of its set bits
		// at j + k adds the other operand shifted that far; 0b101 gives data + (data << 2).
		if (data1.BitCount < data2.BitCount) {
			sparse = data1.GetBytes();
			l = data1.Length;
			data = data2;
		}
		else {
			sparse = data2.GetBytes();
			l = data2.Length;
			data = data1;
		}
		for (i = 0; i < l; i++) {			
			int j = i << 3;
			byte b = sparse[i];
			for (int k = 0; k < 8; k++) {
				if ((b & (1 << k)) != 0) {
					sum += Shl(data, j + k);
				}
			}
		}
		return sum;
	}

	public static BigUnsigned Shr(BigUnsigned data, int count) {
		BigUnsigned rem;
		return Shr(data, count, out rem, false);
	}

	public static BigUnsigned Two(int count) {
		// Above 63 it builds count/8 + 1 bytes with bit count % 8 set in the top one; count 70
		// sets bit 6 of bytes[8].
		if (count < 64) {
			return 1UL << count;
		}
		int shift = count / 8;
		byte[] bytes = new byte[shift + 1];
		bytes[shift] = (byte)(1 << count % 8);
		return new BigUnsigned(bytes);
	}

	public static BigUnsigned Pow(BigUnsigned data, int count) {
		if (data.IsZero || count == 1) {
			return data;
		}
		if (data.IsOne || count == 0) {
			return One;
		}
		int power;
		// A base of 2^p gives 2^(p*count), so 8^5 is Two(15).
		if (data.Is2PowerN(out power)) {
			return Two(power * count);
		}
		BigUnsigned sum = data;
		if (count <= 3) {
			while (--count > 0) {
				sum *= data;
			}
			return sum;
		}
		// sum is squared while i doubles, ending as data^(i/2), where i/2 is the largest power of
		// two not above count, and the rest recurses; count 11 gives data^8 * data^3.
		int i = 1;
		while ((i <<= 1) <= count) {
			sum *= sum;
		}
		count -= i >> 1;
		return count > 0 ? sum * Pow(data, count) : sum;
	}
	#endregion
	#region private
	/// <summary>
	/// Bit length, the position of the highest set bit plus one; 5 gives 3.
	/// </summary>
	public int MinPower {
		get {
			if (IsZero) {
				return 0;
			}
			if (IsOne) {
				return 1;
			}
			byte b;
			if (Simple) {
				// The loop exits through the return, since the IsZero check leaves at least one
				// set bit.
				for (byte i = 63; i >= 0; i--) {
					if ((small & (1UL << i)) != 0) {
						return i + 1;
					}
				}
			}
			else {
				// Only the byte at Length - 1 is searched, and byte i adds 8*i bits.
				int i = Length - 1;
				b = bytes[i];
				for (byte j = 7; j >= 0; j--) {
					if ((b & (1 << j)) != 0) {
						return (i << 3) + j + 1;
					}
				}
			}
			return 0;
		}
	}
	
	/// <summary>
	/// Reads size bits from bit pos, across a byte boundary if needed; pos 6, size 3 takes bits 6-7
	/// of bytes[0] and bit 0 of bytes[1]. Past the last byte the missing bits read as zero.
	/// </summary>
	private byte GetValue(int pos, int size) {
		int shift = pos / 8,
			old = pos % 8,
			add = 8 - old,
			sub = size - add;
		byte data = (byte)(bytes[shift] >> old);
		if (sub != 0) {
			if (sub > 0 && shift + 1 < bytes.Length) {
				data |= (byte)(bytes[shift + 1] << add);
			}
			// When the group ends inside a byte or spans two, the mask drops the bits above size;
			// a group ending at the byte top was already cleared by >>.
			data &= GetRBMask(size);
		}
		return data;
	}
	#endregion

	public static BigUnsigned DivRem(BigUnsigned data, ulong div, out ulong rem) {
		BigUnsigned remainder;
		BigUnsigned result = DivRem(data, new BigUnsigned(div), out remainder);
		// The remainder is below div, so it fits a ulong.
		rem = remainder.ToUInt64();
		return result;
	}

	/// <summary>
	/// Returns the quotient and puts the remainder in rem; division by zero gives Invalid.
	/// </summary>
	public static BigUnsigned DivRem(BigUnsigned data1, BigUnsigned data2,
		out BigUnsigned rem) {
		// Zero stays the remainder on the exact early exits.
		rem = Zero;
		if (data2.IsZero) {
			return Invalid;
		}
		if (data2.IsOne) {
			return new BigUnsigned(data1);
		}
		if (data1 == data2) {
			return One;
		}
		if (data1 < data2) {
			// The smaller dividend itself becomes the remainder, not a copy.
			rem = data1;
			return Zero;
		}
		// Below twice the divisor the quotient is 1.
		if (data1 < Shl(data2, 1)) {
			rem = data1 - data2;
			return One;
		}
		if (BothSimple(data1, data2)) {
			rem = data1.small % data2.small;
			return data1.small / data2.small;
		}
		int power;
		// Division by 2^p is a right shift that hands the dropped low bits to rem.
		if (data2.Is2PowerN(out power)) {
			return Shr(data1, power, out rem, true);
		}
		
		// The quotient has at most l1 + 1 bits. Each bit from high to low adds data2 << bit to sum
		// if that stays within data1; 100 / 7: l1 = 4, 112 is too big, 56, 28 and 14 fit (sum 98),
		// 7 does not, so the quotient is 0b1110 = 14 with rem 2.
		int l1 = data1.MinPower - data2.MinPower,
			l = l1 / 8 + 1;
		byte[] data = new byte[l];
		BigUnsigned sum = Zero, sum2;
		for (int i = l - 1; i >= 0; i--) {
			int j = i << 3;
			for (int k = 7; k >= 0; k--) {
				int l2 = j + k;
				if (l2 <= l1) {
					sum2 = sum + Shl(data2, l2);
					if (sum2 <= data1) {
						data[i] |= (byte)(1 << k);
						sum = sum2;
						// An exact match ends this byte's loop; any later bit would overshoot
						// data1.
						if (sum2 >= data1) {
							break;
						}
					}
				}
			}
		}
		rem = data1 - sum;
		return new BigUnsigned(data);
	}
	
	public static BigUnsigned LowBits(BigUnsigned data, int count) {
		// Takes ceil(count/8) bytes capped at Length and masks a partial top byte; count 12 copies
		// 2 bytes and ands the second with 0x0F. A count past the capped bytes keeps them whole.
		int shift = count / 8;
		int length = data.Length;
		int old = count % 8;
		if (old != 0) {
			shift++;
		}
		if (shift > length) {
			shift = length;
		}
		if (count > (shift << 3)) {
			count = shift << 3;
			old = 0;
		}
		if (data.Simple) {
			// A small value is masked with count low ones, or kept whole above 64.
			return count <= 64 ? data.small & GetMask(count, 0) : data.small;
		}
		byte[] bytes = new byte[shift];
		Array.Copy(data.bytes, bytes, shift);
		if (old != 0) {
			bytes[shift - 1] &= GetRBMask(old);
		}
		return new BigUnsigned(bytes);
	}
}
