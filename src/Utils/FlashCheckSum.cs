namespace FENRETOR.CfgGen.Utils
{
    public static class FlashCheckSum
    {
        /// <summary>
        /// 8-bit checksum: the sum of data[0] to data[length - 1], wrapping at 256.
        /// </summary>
        public static byte Calc8(byte[] data, int length)
        {
            byte sum = 0;
            for (int i = 0; i < length; i++)
            {
                sum += data[i];
            }
            return sum;
        }
    }
}
