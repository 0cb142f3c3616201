using System;

namespace velvaLix
{
    /// <summary>
    /// 카메라 이벤트 정보를 담는 클래스
    /// </summary>
    public class CameraEventArgs : EventArgs
    {
        /// <summary>
        /// 이벤트 유형
        /// </summary>
        public CameraEventType Event { get; set; }

        /// <summary>
        /// 데이터
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="eventType">이벤트 유형</param>
        /// <param name="data">데이터</param>
        public CameraEventArgs(CameraEventType eventType, object data)
        {            
            // Both values are stored as given, without checks. Data may be null, and its type is
            // not fixed here.
            Event = eventType;
            Data = data;
        }
    }
}
