/*
 * Describes one parameter in communication terms: its name, type, address and byte length, with an
 * optional bit range. The constructor stores these and derives Mask and BitShift from whichever
 * bit description was supplied.
 */
namespace velvaLix
{
    /// <summary>
    /// 통신 파라미터 정보를 나타내는 클래스입니다.
    /// </summary>
    public class CommParamInfo
    {
        public string Name { get; private set; }
        public ParamType Type { get; private set; }
        public int Address { get; private set; }
        public int Length { get; private set; }
        public MultiBit MBit { get; private set; }
        public SingleBit SBit { get; private set; }
        /// <summary>
        /// The boxed type of Mask follows Length: byte for 1, ushort for 2, uint for 4 and ulong
        /// for 8.
        /// </summary>
        public object Mask { get; private set; }
        public int BitShift { get; private set; }

        /// <summary>
        /// 캐시된 데이터를 저장하는 필드입니다.
        /// </summary>
        public byte[] CacheData { get; set; }

        public CommParamInfo(string Name, ParamType Type, int Address, int Length, MultiBit MBit = null, SingleBit SBit = null)
        {
            this.Name = Name;
            this.Type = Type;
            this.Address = Address;
            this.Length = Length;
            this.MBit = MBit;
            this.SBit = SBit;

            // MBit takes precedence when both are passed. With neither, Mask stays null and
            // BitShift stays 0. For example, Length 2 with MBit(4,7) gives Mask (ushort)0x00F0 and
            // BitShift 4.
            if (MBit != null)
            {
                // CreateMask throws when Length is not 1, 2, 4 or 8 or the bits fall outside it,
                // so a bad description fails at construction.
                Mask = SolmetorParamUtil.CreateMask(Length, MBit);
                BitShift = MBit.LSB;
            }
            else if (SBit != null)
            {
                Mask = SolmetorParamUtil.CreateMask(Length, SBit);
                BitShift = SBit.Bit;
            }
        }
    }
}
