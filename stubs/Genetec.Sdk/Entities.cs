// Stand-in for the host SDK's entities (see Engine.cs): plain objects kept by the Engine; a
// change to a role's configuration is announced through the engine's EntitiesInvalidated.
using System;
using System.Windows.Media;

namespace Genetec.Sdk.Entities
{
    public class Entity
    {
        public Entity(EntityType entityType, Guid guid, string name)
        {
            EntityType = entityType;
            Guid = guid;
            Name = name;
        }

        public Guid Guid { get; }
        public string Name { get; set; }
        public EntityType EntityType { get; }
        internal Engine Engine { get; set; }

        /// <summary>The host draws entity icons; the stand-in has none.</summary>
        public ImageSource GetIcon(bool small) => null;
    }

    public class Camera : Entity
    {
        public Camera(Guid guid, string name, Guid unit) : base(EntityType.Camera, guid, name)
        {
            Unit = unit;
        }

        public Guid Unit { get; }
    }

    public class VideoUnit : Entity
    {
        public VideoUnit(Guid guid, string name, string ipAddress) : base(EntityType.Unit, guid, name)
        {
            IPAddress = ipAddress;
        }

        /// <summary>The address the unit's CGI is reached at (host, or host:port).</summary>
        public string IPAddress { get; }
    }

    public class User : Entity
    {
        public User(Guid guid, string name) : base(EntityType.User, guid, name)
        {
        }
    }

    public class Role : Entity
    {
        private string m_specificConfiguration;

        public Role(Guid guid, string name, RoleType type, Guid subType) : base(EntityType.Role, guid, name)
        {
            Type = type;
            SubType = subType;
        }

        public RoleType Type { get; }
        public Guid SubType { get; }

        public string SpecificConfiguration
        {
            get => m_specificConfiguration;
            set
            {
                m_specificConfiguration = value;
                Engine?.OnEntityChanged(this);
            }
        }
    }
}
