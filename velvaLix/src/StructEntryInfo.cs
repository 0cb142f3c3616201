namespace velvaLix
{
    /// <summary>
    /// 구조체 내 개별 필드 정보를 나타내는 클래스입니다.
    /// CommParamInfo 와 동등한 마스킹 기능을 제공합니다.
    /// </summary>
    public class StructEntryInfo
    {
        public int StartIndex { get; private set; }      // 언패킹 시작 바이트 오프셋
        public int Length     { get; private set; }      // 바이트 단위 데이터 길이

        public MultiBit MBit { get; private set; }      // 다중 비트 마스크 범위
        public SingleBit SBit { get; private set; }     // 단일 비트 마스크 위치

        public object Mask   { get; private set; }      // 생성된 비트 마스크
        public int BitShift  { get; private set; }      // 값 추출 시 우측 시프트 양

        /// <summary>
        /// The mask rules are the same as in CommParamInfo: MBit wins over SBit, neither leaves
        /// Mask null and BitShift 0, and Length must be 1, 2, 4 or 8 when a bit is given.
        /// </summary>
        public StructEntryInfo(
          int StartIndex,
          int Length,
          MultiBit MBit = null,
          SingleBit SBit = null)
        {
            this.StartIndex = StartIndex;
            this.Length     = Length;
            this.MBit       = MBit;
            this.SBit       = SBit;

            if (MBit != null)
            {
                Mask     = SolmetorParamUtil.CreateMask(Length, MBit);
                BitShift = MBit.LSB;
            }
            else if (SBit != null)
            {
                Mask     = SolmetorParamUtil.CreateMask(Length, SBit);
                BitShift = SBit.Bit;
            }
        }
    }
}
