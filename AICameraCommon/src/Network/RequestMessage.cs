namespace AICameraCommon.Network
{
    /// <summary>
    /// Base for messages passed between processes; MessageTypeVal selects the receiving handler,
    /// ContentsFormat the payload format.
    /// </summary>
    public class RequestMessage
    {
        public AccountInfo AccountInfo { get; set; }
        public MessageType MessageTypeVal { get; set; }            // 프로세스간 통신에서 수신 처리를 위한 구분
        public IMessageProcessor MessageProcessor { get; set; }
        public ContentsFormat ContentsFormat { get; set; }            // 프로세스간 통신에서 컨텐츠 포멧
    }
}
