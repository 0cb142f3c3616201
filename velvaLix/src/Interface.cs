#region Param
namespace velvaLix
{
    /// <summary>
    /// 정수 파라미터 인터페이스
    /// </summary>
    public interface IIntParam
    {
        /// <summary>
        /// 정수 값
        /// </summary>
        long IntValue { get; set; }

        /// <summary>
        /// 최소값
        /// </summary>
        long Min { get; set; }

        /// <summary>
        /// 최대값
        /// </summary>
        long Max { get; set; }

        /// <summary>
        /// 증가 단위
        /// </summary>
        long Inc { get; set; }
    }

    /// <summary>
    /// 실수 파라미터 인터페이스
    /// </summary>
    public interface IFloatParam
    { 
        /// <summary>
        /// 실수 값
        /// </summary>
        double FloatValue { get; set; }

        /// <summary>
        /// 최소값
        /// </summary>
        double MinF { get; set; }

        /// <summary>
        /// 최대값
        /// </summary>
        double MaxF { get; set; }
    }

    /// <summary>
    /// 문자열 파라미터 인터페이스
    /// </summary>
    public interface IStringParam
    { 
        /// <summary>
        /// 문자열 값
        /// </summary>
        string StrValue { get; set; }
    }

    /// <summary>
    /// 명령 파라미터 인터페이스
    /// </summary>
    public interface ICommandParam
    {
        /// <summary>
        /// 명령을 실행합니다.
        /// </summary>
        void Execute();
    }

    /// <summary>
    /// 열거형 파라미터 인터페이스
    /// </summary>
    public interface IEnumParam
    {
        /// <summary>
        /// 열거형 정수 값
        /// </summary>
        int EnumIntValue { get; set; }

        /// <summary>
        /// 열거형 문자열 값
        /// </summary>
        string EnumStrValue { get; set; }

        /// <summary>
        /// 열거형 표시 이름
        /// </summary>
        string EnumDisplayName { get; set; }

        /// <summary>
        /// 열거형 항목 목록
        /// </summary>
        System.Collections.Generic.IList<EnumEntry> EnumEntries { get; }
    }

    /// <summary>
    /// 불리언 파라미터 인터페이스
    /// </summary>
    public interface IBooleanParam
    {
        /// <summary>
        /// 불리언 값
        /// </summary>
        bool BoolValue { get; set; }
    }

    /// <summary>
    /// A node of the parameter tree. Typed values are not on this interface; they live on
    /// IIntParam, IFloatParam and the other typed interfaces. Besides ICloneable.Clone(),
    /// Clone(Visibilitys) copies only the children that have the given visibility.
    /// </summary>
    public interface IParam : System.ICloneable
    {
        /// <summary>
        /// 부모 노드. 최상위 노드는 null
        /// </summary>
        IParam Parent { get; set; }

        /// <summary>
        /// 통신 포트
        /// </summary>
        ISolmetorPort Port { get; set; }

        /// <summary>
        /// 노드 이름
        /// </summary>
        string Name { get; }
        
        /// <summary>
        /// 데이터 타입
        /// </summary>
        ParamType Type { get; }

        /// <summary>
        /// 읽기/쓰기 권한
        /// </summary>
        AccessMode AccessMode { get; }

        /// <summary>
        /// 표시 형식
        /// </summary>
        ParamRepresentation Representation { get; }

        /// <summary>
        /// 자식 및 형제 노드들을 관리하며, 항상 null일 수 없다.
        /// </summary>
        System.Collections.Generic.List<IParam> Children { get; }      
        
        /// <summary>
        /// 상위 노드 포함한 총 경로
        /// </summary>
        string ParamPath { get; }

        /// <summary>
        /// 의존성 파라미터 목록
        /// </summary>
        System.Collections.Generic.List<IParam> DependencyParams { get; }

        /// <summary>
        /// 파라미터 변경 콜백
        /// </summary>
        ParameterChangedCallBack ParameterChanged { get; set; }

        /// <summary>
        /// 하위 노드가 있으면 true 없으면 false -> 사실상 category type 파라미터만 사용
        /// </summary>
        bool HasChildren();

        /// <summary>
        /// 자식 노드 추가 추가된 노드는 부모 노드의 포트를 공유한다.
        /// </summary>
        /// <param name="param">추가할 파라미터 노드</param>
        void AddChild(IParam param);

        /// <summary>
        /// 파라미터를 문자열로 변환합니다.
        /// </summary>
        string ToString();

        /// <summary>
        /// 지정된 문자열을 포함하는 모든 노드를 검색합니다.
        /// </summary>
        /// <param name="paramName">검색할 문자열</param>
        /// <returns>검색된 파라미터 노드 목록</returns>
        System.Collections.Generic.List<IParam> GetContainsParamNodes(string paramName);

        /// <summary>
        /// 지정된 파라미터 이름과 일치하는 모든 노드를 검색합니다
        /// </summary>
        /// <param name="ParamName">검색할 파라미터 이름</param>
        /// <returns>검색된 파라미터 노드 목록</returns>
        System.Collections.Generic.List<IParam> GetParamNodes(string ParamName);

        /// <summary>
        /// 지정된 파라미터 이름과 일치하는 첫 번째 노드를 검색합니다.
        /// </summary>
        /// <param name="ParamName">검색할 파라미터 이름</param>
        /// <returns>검색된 파라미터 노드</returns>
        IParam GetParamNode(string ParamName);

        /// <summary>
        /// 값을 가진 노드 목록을 가져옵니다.
        /// </summary>
        System.Collections.Generic.List<IParam> GetValueParams();

        /// <summary>
        /// 최상위 부모 노드를 가져옵니다.
        /// </summary>
        /// <returns></returns>
        IParam GetRootParam();

        /// <summary>
        /// 지정된 포트를 노드에 바인딩합니다.
        /// </summary>
        /// <param name="Port">바인딩할 포트</param>
        /// <param name="PortName">식별을 위한 포트 이름</param>
        void BindingPort(ISolmetorPort Port, string PortName);

        /// <summary>
        /// 지정된 Visibility에 따라 파라미터의 복사본을 생성합니다.
        /// </summary>
        /// <param name="childrenVisibilitys">복사할 자식 노드의 Visibility</param>
        /// <returns>복사본 파라미터</returns>
        object Clone(Visibilitys childrenVisibilitys);
    }
}
#endregion Param
namespace velvaLix
{
    /// <summary>
    /// 바이트 배열 파라미터 인터페이스
    /// </summary>
    public interface IByteArrayParam
    {
        /// <summary>
        /// 바이트 배열 값
        /// </summary>
        byte[] ArrayValue { get; set; }
    }

    /// <summary>
    /// 단일 바이트 파라미터 인터페이스
    /// </summary>
    public interface IByteParam
    {
        /// <summary>
        /// 단일 바이트 값
        /// </summary>
        byte ByteValue { get; set; }

        /// <summary>
        /// 최소값
        /// </summary>
        byte MinB { get; set; }

        /// <summary>
        /// 최대값
        /// </summary>
        byte MaxB { get; set; }
    }

    /// <summary>
    /// 짧은 정수 파라미터 인터페이스
    /// </summary>
    public interface IShortParam
    {
        /// <summary>
        /// 짧은 정수 값
        /// </summary>
        short ShortValue { get; set; }
    }
}
