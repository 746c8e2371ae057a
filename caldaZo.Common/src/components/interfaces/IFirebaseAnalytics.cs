using System;
using System.Collections.Generic;

namespace caldaZo.Common.components.interfaces
{
    /// <summary>
    /// Analytics events and caught exceptions, sent by the platform head.
    /// </summary>
    public interface IFirebaseAnalytics
    {
        void SendEvent(string eventId, IDictionary<string, string> parameters);
        void SendException(Exception exception);
    }
}
