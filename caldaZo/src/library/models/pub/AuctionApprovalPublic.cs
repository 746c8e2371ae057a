/*
 * Two models describe what a bidder needs in order to be approved for an auction.
 * AuctionApprovalPublic gathers auction and auctioneer identity, currency, the event fee and
 * deposit rules, and many sign-up requirement flags with their optional variants and explanatory
 * texts. It also holds merchant statement details, three payment method lists, and the current
 * user's VIP flag and deposit on file. AuctionApprovalPublicMinimal repeats only the five
 * identifying fields at the top of the full model, with the same names and types.
 */
using System;
using System.Collections.Generic;

namespace caldaZo.library.models.pub
{
    public class AuctionApprovalPublic
    {
        public int AuctionID { get; set; }
        public int AuctioneerID { get; set; }
        public string AuctioneerName { get; set; }
        public string Title { get; set; }
        public DateTime? AuctioneerDateUpdated { get; set; }

        public int? NextSessionID { get; set; }

        public string CurrencyCode { get; set; }
        public decimal EventFee { get; set; }
        public decimal DepositSpendingLimitMultiplier { get; set; }
        public bool DepositOnce { get; set; }
        public bool UseDepositsTowardInvoices { get; set; }
        public string DepositCustomExplanation { get; set; }
        public bool EnableSpendingLimit { get; set; }

        public bool SignUpRequiresSameShippingBillingAddress { get; set; }
        public bool SignUpRequiresCompanyDetails { get; set; }
        public bool SignUpRequiresIDNumber { get; set; }
        public bool SignUpRequiresBirthDate { get; set; }
        public bool SignUpRequiresBankAccount { get; set; }
        public bool SignUpRequiresReference { get; set; }
        /// <summary>
        /// This is text rather than a flag, unlike the SignUpRequires* booleans around it.
        /// </summary>
        public string SignUpShowReferencesRequiredAgreement { get; set; }
        public bool SignUpRequiresReferralRepresentative { get; set; }
        public bool SignUpRequiresLivestockExtras { get; set; }
        public bool SignUpRequiresMembershipID { get; set; }
        /// <summary>
        /// This is a decimal amount, not a flag like its neighbours; any check on it compares a
        /// number.
        /// </summary>
        public decimal SignUpRequiresDepositMinimum { get; set; }
        public bool SignUpRequiresFFLPAL { get; set; }
        public bool SignUpRequiresFFLPALExpiry { get; set; }
        public bool SignUpRequiresFirearmsDetails { get; set; }
        public bool SignUpRequiresPaymentDetails { get; set; }
        public bool SignUpRequiresPreferredPaymentType { get; set; }
        public bool SignUpRequiresShippingPickUpOption { get; set; }
        /// <summary>
        /// The three *IsOptional flags match the payment details, preferred payment type and
        /// shipping/pick-up requirements listed above them.
        /// </summary>
        public bool SignUpPaymentDetailsIsOptional { get; set; }
        public bool SignUpPreferredPaymentTypeIsOptional { get; set; }
        public bool SignUpShippingPickUpOptionIsOptional { get; set; }

        public string SignUpAdditionalInstructions { get; set; }
        public string SignUpMembershipExplanation { get; set; }
        public bool SignUpRequiresHowHeardAboutAuction { get; set; }
        public bool SignUpRequiresCompanyTaxNumberDetails { get; set; }
        public string SignUpFFLMessage { get; set; }

        public string MerchantTypeName { get; set; }
        public string MerchantCurrencyCode { get; set; }
        public string MerchantStatementName { get; set; }
    
        /// <summary>
        /// These lists have no initializer and stay null until assigned. The registrant list uses a
        /// different element type from the two method lists.
        /// </summary>
        public List<PaymentMethodPublic> ApprovalPaymentMethods { get; set; }
        public List<PaymentMethodPublic> PreferredPaymentMethods { get; set; }
        public List<RegistrantPaymentMethodPublic> RegistrantPaymentMethods { get; set; }

        public bool UserIsVIP { get; set; }
        public decimal AmountOfDepositOnFile { get; set; }

        public string EventFeeStatementName { get; set; }
        public string InHouseStatementName { get; set; }
    }

    /// <summary>
    /// Same names and types as the first five members of AuctionApprovalPublic, without the fee,
    /// sign-up and payment data.
    /// </summary>
    public class AuctionApprovalPublicMinimal
    {
        public int AuctionID { get; set; }
        public int AuctioneerID { get; set; }
        public string AuctioneerName { get; set; }
        public string Title { get; set; }
        public DateTime? AuctioneerDateUpdated { get; set; }
    }
}
