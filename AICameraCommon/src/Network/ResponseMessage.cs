namespace AICameraCommon.Network
{
    /// <summary>
    /// Base for replies between processes; ContentsFormat states how the payload is encoded.
    /// </summary>
    public class ResponseMessage
    {
        public ContentsFormat ContentsFormat { get; set; }            // 프로세스간 통신에서 컨텐츠 포멧
    }
}
