/*
 * Records one registrant's profile on a single site: the site's ID, name and URL, the time of last
 * activity, and a set of notification switches for email, SMS and push alerts.
 */
using System;
using static caldaZo.Common.library.models.pub.BidderPublic;

namespace caldaZo.Common.library.models.pub
{
    public class RegistrantSiteProfilePublic
    {
        public int SiteID { get; set; }

        /// <summary>
        /// Null when no activity time is recorded.
        /// </summary>
        public DateTime? LastActive { get; set; }

        public string SiteName { get; set; }

        public string SiteURL { get; set; }

        /// <summary>
        /// Every Enable switch in this class is bool?, so null stays distinct from an explicit
        /// false; nothing here supplies a default, so consumers must decide how to treat null.
        /// </summary>
        public bool? EnableMassEmail { get; set; }

        public bool? EnableNewsletter { get; set; }

        public bool? EnableAuctionSessionReminder { get; set; }

        public bool? EnableMyAgent { get; set; }

        public bool? EnableOutBidSmsAlert { get; set; }

        public bool? EnableOutBidNotification { get; set; }

        public bool? EnableItemNotificationSMS { get; set; }

        public bool? EnableItemNotificationEmail { get; set; }

        public bool? EnableWonItemNotification { get; set; }

        public bool? EnableOutbidPushNotification { get; set; }


        public bool? EnableItemSubscriptionPushNotification { get; set; }
        public bool? EnableAuctionSessionPushNotificationReminder { get; set; }
        public bool? EnableSessionPublishedPushNotificationReminder { get; set; }

        public bool? EnableFirstItemAddedPushNotificationReminder { get; set; }
    }
}
