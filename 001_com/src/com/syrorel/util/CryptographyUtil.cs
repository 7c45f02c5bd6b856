/*
 * Computes a CRC-16 with initial value 0xFFFF and reflected polynomial 0xA001, the CRC-16/MODBUS
 * parameters. The 16-bit register is held as two separate bytes, so each shift moves a bit from
 * the high byte into the low byte by hand. An empty array returns the initial 0xFF, 0xFF.
 */
using System.Buffers.Binary;

namespace com.syrorel.util {
    public static class CryptographyUtil {
        [System.Obsolete]
        public static byte[] CRC16Bytes(byte[] data) //crc16 校验
        {
            byte[] res = new byte[2];
            byte CRC16_Hi = 0xFF; //高CRC字节初始化
            byte CRC16_Lo = 0xFF; //低CRC 字节初始化
            byte CL = 0x01, CH = 0xA0; //多项式码&HA001
            byte SaveHi, SaveLo; //暂存

            for (int i = 0; i < data.Length; ++i) {
                CRC16_Lo = (byte) (CRC16_Lo ^ data[i]); //每一个数据与CRC 寄存器进行异或
                for (int Flag1 = 0; Flag1 <= 7; Flag1++) {
                    SaveHi = CRC16_Hi;
                    SaveLo = CRC16_Lo;
                    // These two shifts plus the carry below shift the whole 16-bit register right
                    // by one; the saved copies keep the bits that the shifts drop.
                    CRC16_Hi = (byte) (CRC16_Hi >> 1); //高位右移一位
                    CRC16_Lo = (byte) (CRC16_Lo >> 1); //低位右移一位
                    if ((SaveHi & 0x01) == 0x01) //如果高位字节最后一位为1
                    {
                        CRC16_Lo = (byte) (CRC16_Lo | 0x80); //则低位字节右移后前面补1
                    } //否则自动补0

                    if ((SaveLo & 0x01) == 0x01) //如果LSB为1，则与多项式码进行异或
                    {
                        CRC16_Hi = (byte) (CRC16_Hi ^ CH);
                        CRC16_Lo = (byte) (CRC16_Lo ^ CL);
                    }
                } //Next
            } //Next

            res[0] = CRC16_Hi; //CRC 寄存器高位字节
            res[1] = CRC16_Lo; //CRC 寄存器低位字节
            return res;
        }

        [System.Obsolete]
        public static ushort CRC16UInt16(byte[] data) //crc16 校验
        {
            // Little-endian reading puts res[0], the register's high byte, into the low 8 bits, so
            // the number is the register with its two bytes swapped.
            return BinaryPrimitives.ReadUInt16LittleEndian(CRC16Bytes(data));
        }
    }
}
