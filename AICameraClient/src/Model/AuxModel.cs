/*
 * Plain data holders: AuxRequestInfo carries a device id, an address, credentials and a category
 * object, and each of the four category classes implements IBehaviorCategory with only a settable
 * BehaviorKind. None of them validate or notify; the concrete category type is the only thing that
 * sets one group apart from another.
 */
using AICameraCommon.Models;
using System;

namespace AICameraClient.Model
{
    public class AuxRequestInfo
    {
        public Guid DeviceId { get; set; }
        public string Address { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public IBehaviorCategory BehaviorCategory { get; set; }

        public AuxRequestInfo()
        {
        }
    }

    public class PTZSupportGroup : IBehaviorCategory
    {
        public BehaviorKind BehaviorKind { get; set; }

        public PTZSupportGroup()
        {
        }
    }

    public class EventSourceGroup : IBehaviorCategory
    {
        public BehaviorKind BehaviorKind { get; set; }

        public EventSourceGroup()
        {
        }
    }

    public class ImageGroup : IBehaviorCategory
    {
        public BehaviorKind BehaviorKind { get; set; }

        public ImageGroup()
        {
        }
    }

    public class MediaGroup : IBehaviorCategory
    {
        public BehaviorKind BehaviorKind { get; set; }

        public MediaGroup()
        {
        }
    }
}
