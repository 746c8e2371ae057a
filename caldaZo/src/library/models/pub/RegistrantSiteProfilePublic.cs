/*
 * Data holder for a registrant's notification preferences covering mass email, newsletters,
 * reminders, SMS, email and push notifications. Every setting is a nullable bool, so each one can
 * be true, false, or null when unset.
 */
namespace caldaZo.library.models.pub
{
	public class RegistrantSiteProfilePublic
	{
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
