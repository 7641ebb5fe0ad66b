/*
 * Checks the BigUnsigned arithmetic on its own, without any window. It covers parsing and printing
 * in bases 2, 8, 10 and 16 with digit groups and power suffixes, division with remainder, and the
 * invalid result of going below zero or dividing by zero. It also covers shifts and increments
 * that carry across 64 bits, the combinatorics, and equality as a hash key. Many cases sit at 2^64
 * (18446744073709551616), where a value moves from one 64-bit word to two.
 */
using System.Collections.Generic;
using Xunit;

public class EngineTests
{
    /// <summary>
    /// Reads a decimal string; every test builds its plain operands through this.
    /// </summary>
    static BigUnsigned N(string digits)
    {
        return BigUnsigned.Parse(digits, 10);
    }

    [Fact]
    public void ParseAndToStringInTheFourBasesWithSpacesAndPowers()
    {
        var million = N("1000000");
        // 1000000 is F4240 in hex, 3641100 in octal and 20 binary digits.
        Assert.Equal("F4240", million.ToString(16));
        Assert.Equal("3641100", million.ToString(8));
        Assert.Equal("11110100001001000000", million.ToString(2));
        // The third argument groups digits: by three in decimal, and by four in binary as shown
        // two lines down. The second argument writes trailing zeros as a power, so 1000000 prints
        // as 1 e:6.
        Assert.Equal("123 456 789 012 345 678 901", N("123456789012345678901").ToString(10, false, true));
        Assert.Equal("1 e:6", million.ToString(10, true, false));
        Assert.Equal("1111 0100 0010 0100 0000", million.ToString(2, false, true));
        Assert.Equal(million, BigUnsigned.Parse("F4240", 16));
        Assert.Equal(million, BigUnsigned.Parse("3 641 100", 8));
        Assert.Equal(million, BigUnsigned.Parse("1e:6", 10));
        // F424h:1 is F424 times 16, which is F4240. The next line expects 1x:5 in base 10 to give
        // 1048576, which is 16 to the fifth.
        Assert.Equal(million, BigUnsigned.Parse("F424h:1", 16));
        Assert.Equal(N("1048576"), BigUnsigned.Parse("1x:5", 10));
        // A power suffix must end in digits; a letter there yields the invalid value rather than
        // an exception.
        Assert.True(BigUnsigned.Parse("1e:x", 10).IsInvalid);
        // 3^100 spans several 64-bit words. Printing it with both groups and powers and parsing it
        // back must give the same value in each base.
        var big = BigUnsigned.Pow(3, 100);
        foreach (uint basis in new uint[] { 2, 8, 10, 16 })
            Assert.Equal(big, BigUnsigned.Parse(big.ToString(basis, true, true), basis));
    }

    [Fact]
    public void DivRemGivesQuotientAndRemainder()
    {
        var n = BigUnsigned.Pow(7, 60);
        // The divisors cover a small value, a 67-bit value, a divisor one factor of 7 below n
        // (quotient 7, remainder 0), and 1.
        foreach (var d in new[] { N("10"), N("1024"), N("123456789012345678901"), BigUnsigned.Pow(7, 59), N("1") })
        {
            BigUnsigned r;
            var q = BigUnsigned.DivRem(n, d, out r);
            Assert.True(r < d || d.IsOne);
            // The identity n = q·d + r must hold exactly for every divisor.
            Assert.Equal(n, q * d + r);
        }
        BigUnsigned rest;
        // A dividend below the divisor gives quotient 0 and keeps itself as the remainder.
        Assert.Equal("0", BigUnsigned.DivRem(N("5"), N("7"), out rest).ToString());
        Assert.Equal("5", rest.ToString());
        Assert.Equal("1", BigUnsigned.DivRem(n, n, out rest).ToString());
    }

    [Fact]
    public void BelowZeroAndDivisionByZeroAreInvalid()
    {
        Assert.True(BigUnsigned.Sub(N("3"), N("5")).IsInvalid);
        // 2^64 minus (2^64 + 1) has to borrow across the word boundary; it still ends below zero
        // and is invalid.
        Assert.True(BigUnsigned.Sub(N("18446744073709551616"), N("18446744073709551617")).IsInvalid);
        Assert.True(BigUnsigned.Div(N("5"), N("0")).IsInvalid);
        // The invalid value prints as N.
        Assert.Equal("N", BigUnsigned.Div(N("18446744073709551616"), N("0")).ToString());
        // 2^64 − (2^64 − 1) must print as 1, with nothing left over from the upper word.
        Assert.Equal("1", BigUnsigned.Sub(N("18446744073709551616"), N("18446744073709551615")).ToString());
    }

    [Fact]
    public void ShiftsCrossTheSixtyFourBitBoundary()
    {
        // 1 << 63 sets the top bit of the first word and 1 << 64 moves it into a second word. 3 <<
        // 63 = 27670116110564327424 splits its two bits between the words.
        Assert.Equal("9223372036854775808", BigUnsigned.Shl(N("1"), 63).ToString());
        Assert.Equal("18446744073709551616", BigUnsigned.Shl(N("1"), 64).ToString());
        Assert.Equal("27670116110564327424", BigUnsigned.Shl(N("3"), 63).ToString());
        Assert.Equal("9223372036854775808", BigUnsigned.Shr(N("18446744073709551616"), 1).ToString());
        // 27670116110564327424 >> 64 keeps only the upper bit, 1. Shifting by 200, beyond the
        // length, gives 0.
        Assert.Equal("1", BigUnsigned.Shr(N("27670116110564327424"), 64).ToString());
        Assert.Equal("0", BigUnsigned.Shr(N("27670116110564327424"), 200).ToString());
        BigUnsigned rem;
        // 55340232221128654849 is 3·2^64 + 1. The quotient is 3, and with the flag set the
        // shifted-out low bits come back through rem as 1.
        Assert.Equal("3", BigUnsigned.Shr(N("55340232221128654849"), 64, out rem, true).ToString());
        Assert.Equal("1", rem.ToString());
    }

    [Fact]
    public void EmptyProductIsOne()
    {
        // P(7,0), C(7,7), C(7,0) and 0! are empty products and all give 1; P(7,1) is the single
        // factor 7.
        Assert.Equal("1", BigUnsigned.Permutations(N("7"), N("0")).ToString());
        Assert.Equal("1", BigUnsigned.Combinations(N("7"), N("7")).ToString());
        Assert.Equal("1", BigUnsigned.Combinations(N("7"), N("0")).ToString());
        Assert.Equal("1", BigUnsigned.Factorial(N("0")).ToString());
        Assert.Equal("7", BigUnsigned.Permutations(N("7"), N("1")).ToString());
    }

    [Fact]
    public void CombinatoricsLeaveTheirArgumentsAlone()
    {
        BigUnsigned n = N("5"), k = N("3");
        Assert.Equal("10", BigUnsigned.Combinations(n, k).ToString());
        Assert.Equal("120", BigUnsigned.Factorial(n).ToString());
        // C(5,3) = 10 and 5! = 120 must leave n and k as they were; printing the pair checks both
        // at once.
        Assert.Equal("5 3", n.ToString() + " " + k.ToString());
    }

    [Fact]
    public void EqualValuesFindEachOtherInAHashSet()
    {
        // 2^64 and 1 go in. The second lookup finds a 1 made by subtraction, so a computed value
        // must hash and compare equal to a parsed one.
        var set = new HashSet<BigUnsigned> { N("18446744073709551616"), N("1") };
        Assert.Contains(N("18446744073709551616"), set);
        Assert.Contains(BigUnsigned.Sub(N("18446744073709551617"), N("18446744073709551616")), set);
    }

    [Fact]
    public void OctalKeepsTheTopDigit()
    {
        // 255 has 8 bits, so its top octal digit comes from a partial group of 2 bits. 2^63 gives
        // 1 and 21 zeros, and 2^64 − 1 gives 1 and 21 sevens; in both, the top digit comes from a
        // lone leftover bit.
        Assert.Equal("377", N("255").ToString(8));
        Assert.Equal("177777", N("65535").ToString(8));
        Assert.Equal("1000000000000000000000", N("9223372036854775808").ToString(8));
        Assert.Equal("1777777777777777777777", N("18446744073709551615").ToString(8));
    }

    [Fact]
    public void ShiftRemainderPastTheLengthIsTheWholeNumber()
    {
        BigUnsigned rem;
        // Shifting 2^64 − 1 right by 65 or 70 moves every bit out, so the remainder is the whole
        // number. The value is built both by parsing and by the ulong constructor.
        BigUnsigned.Shr(N("18446744073709551615"), 65, out rem, true);
        Assert.Equal("18446744073709551615", rem.ToString());
        BigUnsigned.Shr(new BigUnsigned(ulong.MaxValue), 70, out rem, true);
        Assert.Equal("18446744073709551615", rem.ToString());
        // Shifting zero left must not fail; its result is not checked. Shifting zero right gives 0
        // with remainder 0.
        BigUnsigned.Shl(BigUnsigned.Zero, 65);
        Assert.Equal("0", BigUnsigned.Shr(BigUnsigned.Zero, 65, out rem, true).ToString());
        Assert.Equal("0", rem.ToString());
    }

    [Fact]
    public void IncAndDecCarryThroughTheBytes()
    {
        // Adding 1 to 2^64 − 1 or to 2^70 − 1 carries through every set bit into a new top bit.
        // Dec borrows back from 2^64 to 2^64 − 1.
        Assert.Equal("18446744073709551616", BigUnsigned.Inc(N("18446744073709551615")).ToString());
        Assert.Equal("1180591620717411303424", BigUnsigned.Inc(N("1180591620717411303423")).ToString());
        Assert.Equal("18446744073709551616", BigUnsigned.Inc(new BigUnsigned(ulong.MaxValue)).ToString());
        Assert.Equal("18446744073709551615", BigUnsigned.Dec(N("18446744073709551616")).ToString());
    }
}
