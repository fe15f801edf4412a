/*
 * Contract for components receiving named custom audio events with an origin point, registering
 * themselves, reporting subscriptions and listing event groups.
 */
namespace DarkTonic.MasterAudio
{
    using System.Collections.Generic;
    using UnityEngine;

    public interface ICustomEventReceiver
    {
        void CheckForIllegalCustomEvents();
        void ReceiveEvent(string customEventName, Vector3 originPoint);
        bool SubscribesToEvent(string customEventName);
        void RegisterReceiver();
        void UnregisterReceiver();
        IList<AudioEventGroup> GetAllEvents();
    }
}
