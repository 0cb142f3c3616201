namespace velvaLix
{
    /// <summary>
    /// 포트와 명령어를 정의한 인터페이스입니다.
    /// </summary>
    public interface ISolmetorPort
    {
        /// <summary>
        /// CommandScript 객체와 port를 사용하여 값을 write합니다.
        /// </summary>
        /// <param name="Info">통신 파라미터 정보</param>
        /// <param name="WriteValue">쓰고자 하는 값</param>
        void SetValue(CommParamInfo Info, object WriteValue);

        /// <summary>
        /// CommandScript 객체와 port를 사용하여 값을 read해옵니다.
        /// </summary>
        /// <param name="Info">통신 파라미터 정보</param>
        /// <returns>읽어온 값</returns>
        object GetValue(CommParamInfo Info);
    }
}
