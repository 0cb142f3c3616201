namespace velvaLix
{
    /// <summary>
    /// 카메라 인터페이스 타입을 정의하는 열거형입니다.
    /// </summary>
    public enum CameraInterface
    {
        /// <summary>
        /// GigE is 0, which makes it the default value of the enum.
        /// </summary>
        GigE,
        U3V
    }

    /// <summary>
    /// 카메라 정보 인터페이스
    /// </summary>
    public interface ICameraInfo
    {
        /// <summary>
        /// 카메라 인터페이스 타입 (GigE, USB 등)
        /// </summary>
        CameraInterface CamInterface { get; }

        /// <summary>
        /// 인터페이스 정보 (IP 주소, 서브넷 마스크, 게이트웨이 등)
        /// </summary>
        InterfaceInfo InterfaceInfo { get; }

        /// <summary>
        /// 사용자 지정 식별자
        /// </summary>
        string UserID { get; }

        /// <summary>
        /// 카메라 모델 이름
        /// </summary>
        string ModelName { get; }

        /// <summary>
        /// 카메라 일련번호
        /// </summary>
        string SerialNumber { get; }

        /// <summary>
        /// 카메라 펌웨어 버전
        /// </summary>
        string DeviceVersion { get; }

        /// <summary>
        /// 카메라의 MAC 주소
        /// </summary>
        string MacAddress { get; }

        /// <summary>
        /// 카메라의 IP 주소
        /// </summary>
        string IpAddress { get; }

        /// <summary>
        /// XML 파일과 카메라가 일치하는지 여부
        /// </summary>
        bool IsConfigurationValid { get; }
        
        /// <summary>
        /// 카메라 연결을 위한 식별자 문자열
        /// </summary>
        string ConnectID { get; }
    }

    /// <summary>
    /// 카메라 이벤트 타입을 정의하는 열거형입니다.
    /// </summary>
    public enum CameraEventType
    {
        /// <summary>
        /// Members are numbered from 0 in declaration order, so inserting one shifts the numeric
        /// values of every member after it.
        /// </summary>
        NewImage,
        Disconnected,
        Error,
        PortError
    }

    /// <summary>
    /// 이미지 그랩 모드를 정의하는 열거형입니다.
    /// </summary>
    public enum GrabMode
    {
        /// <summary>
        /// Manual is 0, so it is the default GrabMode.
        /// </summary>
        Manual,
        ContinuousGrab,
        SoftwareTrigger,
        HardwareTrigger
    }

    /// <summary>
    /// Bayer 패턴 이미지의 보간 방법을 정의하는 열거형입니다.
    /// </summary>
    public enum BayerInterpolation
    {
        /// <summary>
        /// No member has the value 0, so default(BayerInterpolation) matches neither name. The
        /// values 1 and 2 are fixed explicitly.
        /// </summary>
        FilterSimple = 1,
        Filter3X3 = 2
    }
}
