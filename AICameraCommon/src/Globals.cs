/*
 * Fixed Guids shared by server and client: the plugin role, the AI camera report and the
 * IP-speaker custom action descriptor.
 */
using System;

namespace AICameraCommon
{
    public static class Globals
    {
        public static readonly Guid AICameraPluginGuid = new Guid("{6D3E2A51-7C84-4B1F-9E2D-3F5A8C0B7E14}");
        public static readonly Guid AICameraReportGUID = new Guid("{B1C4F7A2-5E93-4D6B-8A0F-2C7E9D3B6A58}");
        public static readonly Guid IpSpeakerCustomActionDescriptorGuid = new Guid("{E8A2D5C7-9B14-4F3E-A6C0-7D1B4E9F2A63}");
    }
}
