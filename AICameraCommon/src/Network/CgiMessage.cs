using System.Collections.Generic;

namespace AICameraCommon.Network
{
    public class CgiRequestMessage : RequestMessage
    {
        public CgiRequest CgiRequest { get; set; }    
    }

    public class CgiResponseMessage : ResponseMessage
    {
        public CgiResponse CgiResponse { get; set; }
    }

    /// <summary>
    /// One CGI call to a camera; AccountInfoList may hold several accounts to try for login.
    /// </summary>
    public class CgiRequest
    {
        public System.Guid Guid { get; set; }                        // AI 카메라와 AI SERVER와의 통신시 연결 ID
        public string Ip { get; set; }                            // AI 카메라 Ip
        public string Url { get; set; }
        public List<AccountInfo> AccountInfoList { get; set; }
        public ContentsFormat ContentsFormat { get; set; }
    }

    /// <summary>
    /// Result of a CGI call, echoing the request's Guid and Ip so replies can be matched.
    /// </summary>
    public class CgiResponse
    {
        public System.Guid Guid { get; set; }                        // AI 카메라와 AI SERVER와의 통신시 연결 ID
        public string Ip { get; set; }                           // AI 카메라 Ip
        /// <summary>
        /// When false, ErrorStatus gives the cause and Contents should not be relied on.
        /// </summary>
        public bool Success { get; set; }
        public CgiErrorType ErrorStatus { get; set; }                // 에러 타입
        public string Contents { get; set; }                             // CGI로 부터 리턴되어지는 값
        public AccountInfo AccountInfo { get; set; }                    // login에 성공했을 당시의 account를 돌려준다. 
        public CgiRequest CgiRequest { get; set; }
    }
}
