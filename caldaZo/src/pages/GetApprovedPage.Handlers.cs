/*
 * Handles clicks and taps on the get-approved page through the navigation stack: cancel pops this
 * page, and every other handler pushes a new one. Each pushing handler reads the shared
 * getApprovedData field, so it must already hold an AuctionApproval before these controls are
 * used.
 */
using caldaZo.components;
using caldaZo.components.views;
using caldaZo.managers;
using caldaZo.models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace caldaZo.pages
{
    public partial class GetApprovedPage : ContentPageExtendedView
    {
        /// <summary>
        /// Lists thirteen load states, with Normal first, so Normal is also the default value of an
        /// unassigned SignupLoadType.
        /// </summary>
        public enum SignupLoadType
        {
            Normal,
            SignupNotAvailable,
            AlreadyApproved,
            SignupApproved,
            SignupPending,
            SignupDenied,
            AccountBlacklisted,
            CreditCardBlacklisted,
            InvalidParams,
            UnknownApprovalStatus,
            NoAuction,
            NoRegistrant,
            SaveFailed
        }

        /// <summary>
        /// Returns to the previous page; async void matches the event handler signature, so callers
        /// cannot await it.
        /// </summary>
        private async void OnCancelButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Only the auction ID is passed on to TermsAndConditonsPage.
        /// </summary>
        private async void OnDesignateRegistrantClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new TermsAndConditonsPage(getApprovedData.AuctionApproval.AuctionID));

        }

        /// <summary>
        /// Four handlers, for a text view and a button under each of two labels, open the same
        /// ContactAuctioneerPage with auctioneer name, auctioneer ID and auction ID in that order.
        /// </summary>
        private async void TalkAuctioneerTextView_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ContactAuctioneerPage(getApprovedData.AuctionApproval.AuctioneerName, getApprovedData.AuctionApproval.AuctioneerID, getApprovedData.AuctionApproval.AuctionID));
        }

        private async void TalkAuctioneerButton_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ContactAuctioneerPage(getApprovedData.AuctionApproval.AuctioneerName, getApprovedData.AuctionApproval.AuctioneerID, getApprovedData.AuctionApproval.AuctionID));
        }

        private async void ContactAuctioneerButton_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ContactAuctioneerPage(getApprovedData.AuctionApproval.AuctioneerName, getApprovedData.AuctionApproval.AuctioneerID, getApprovedData.AuctionApproval.AuctionID));
        }

        private async void ContactAuctioneerTextView_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ContactAuctioneerPage(getApprovedData.AuctionApproval.AuctioneerName, getApprovedData.AuctionApproval.AuctioneerID, getApprovedData.AuctionApproval.AuctionID));
        }
    }
}
