/*
 * Describes the plugin to the host SDK: its display name, an empty description, the plugin GUID
 * shared through AICameraCommon, and its default configuration.
 */
namespace AICameraServer
{
    using System;
    using AICameraCommon;
    using Genetec.Sdk.Entities.Utilities;
    using Genetec.Sdk.Plugin;

    public class AICameraPluginDescriptor : PluginDescriptor
    {
        public override string Description
        {
            get
            {
                return "";
            }
        }

        public override string Name
        {
            get
            {
                return "Elmebex AI Camera plugin";
            }
        }

        public override Guid PluginGuid
        {
            get
            {
                return AICameraCommon.Globals.AICameraPluginGuid;
            }
        }

        public override string SpecificDefaultConfig
        {
            get
            {
                // The default configuration object is serialized to text because this property
                // hands the default configuration to the host as a string.
                return SerializationHelper.SerializeToString(PluginConfig.GetDefaultConfig());
            }
        }
    }
}
