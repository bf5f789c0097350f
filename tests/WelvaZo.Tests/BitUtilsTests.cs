using WelvaZo.Core;
using Xunit;

namespace WelvaZo.Tests
{
	// The bit and byte rules that the package format and the GeoPackage binary header rest on.
	public class BitUtilsTests
	{
		[Fact]
		public void BitRangesAndByteOrder()
		{
			uint lPacked = BitUtils.PutBits(0x5, 0xFFFFFFFF, 4, 3);
			Assert.Equal(0xFFFFFFDFu, lPacked);
			Assert.Equal(0x5u, BitUtils.GetBits(lPacked, 4, 3));
			Assert.True(BitUtils.IsBitSet(lPacked, 0));
			Assert.False(BitUtils.IsBitSet(lPacked, 5));

			byte[] lBuf = new byte[8];
			Assert.Equal(4u, BitUtils.CopyToBuffer(lBuf, 2, 0x11223344u));
			Assert.Equal(new byte[] { 0, 0, 0x44, 0x33, 0x22, 0x11, 0, 0 }, lBuf);
			Assert.Equal(0x44332211, BitUtils.SwapBytes(0x11223344));
			// 1.5 is 0x3FF8000000000000; swapped, its eight bytes come in the other order.
			Assert.Equal(0xF83FL, System.BitConverter.DoubleToInt64Bits(BitUtils.SwapBytes(1.5)));
		}
	}
}
