/*
 * Holds one auction's approval and sign-up settings with no logic of its own: flags for which
 * registration fields are required or optional, deposit and spending-limit settings, merchant and
 * statement names, and three payment-method lists. Every member is an auto-property with a public
 * getter and setter, so until something assigns it each one keeps the language default: false, 0,
 * or null for strings, nullables and lists.
 */
using System;
using System.Collections.Generic;

namespace caldaZo.Common.library.models.pub
{
    public class AuctionApprovalPublic
    {
        public Int32 AuctionID { get; set; }
        public Int32 AuctioneerID { get; set; }
        public String AuctioneerName { get; set; }
        public String Title { get; set; }
        /// <summary>
        /// Nullable, so unlike AuctionPublic's non-nullable AuctioneerDateUpdated this can hold no
        /// value at all.
        /// </summary>
        public DateTime? AuctioneerDateUpdated { get; set; }
        public Int32? NextSessionID { get; set; }
        public String CurrencyCode { get; set; }
        public decimal EventFee { get; set; }
        /// <summary>
        /// Stored as given; nothing here ties it to EventFee, SignUpRequiresDepositMinimum or
        /// AmountOfDepositOnFile.
        /// </summary>
        public decimal DepositSpendingLimitMultiplier { get; set; }
        public Boolean DepositOnce { get; set; }
        public Boolean UseDepositsTowardInvoices { get; set; }
        public String DepositCustomExplanation { get; set; }
        public Boolean EnableSpendingLimit { get; set; }
        public Boolean SignUpRequiresSameShippingBillingAddress { get; set; }
        public Boolean SignUpRequiresCompanyDetails { get; set; }
        public Boolean SignUpRequiresIDNumber { get; set; }
        public Boolean SignUpRequiresBirthDate { get; set; }
        public Boolean SignUpRequiresBankAccount { get; set; }
        public Boolean SignUpRequiresReference { get; set; }
        /// <summary>
        /// Typed as String even though the neighbouring SignUp members are Boolean flags, so
        /// callers read text here rather than true or false.
        /// </summary>
        public String SignUpShowReferencesRequiredAgreement { get; set; }
        public Boolean SignUpRequiresReferralRepresentative { get; set; }
        public Boolean SignUpRequiresLivestockExtras { get; set; }
        public Boolean SignUpRequiresMembershipID { get; set; }
        /// <summary>
        /// Despite the flag-like name this is a decimal amount, not a Boolean, and it defaults to
        /// 0.
        /// </summary>
        public decimal SignUpRequiresDepositMinimum { get; set; }
        public Boolean SignUpRequiresFFLPAL { get; set; }
        public Boolean SignUpRequiresFFLPALExpiry { get; set; }
        public Boolean SignUpRequiresFirearmsDetails { get; set; }
        /// <summary>
        /// Each Requires flag and its matching IsOptional flag below are independent Booleans; the
        /// class does not stop both from being true at once.
        /// </summary>
        public Boolean SignUpRequiresPaymentDetails { get; set; }
        public Boolean SignUpRequiresPreferredPaymentType { get; set; }
        public Boolean SignUpRequiresShippingPickUpOption { get; set; }
        public Boolean SignUpPaymentDetailsIsOptional { get; set; }
        public Boolean SignUpPreferredPaymentTypeIsOptional { get; set; }
        public Boolean SignUpShippingPickUpOptionIsOptional { get; set; }
        public String SignUpAdditionalInstructions { get; set; }
        public String SignUpMembershipExplanation { get; set; }
        public Boolean SignUpRequiresHowHeardAboutAuction { get; set; }
        public Boolean SignUpRequiresCompanyTaxNumberDetails { get; set; }
        public String SignUpFFLMessage { get; set; }
        public Boolean SignUpRequiresBirthPlace { get; set; }
        public Boolean SignUpRequiresSalutation { get; set; }
        public Boolean SignUpRequiresMName { get; set; }

        public Boolean SignUpRequiresSuffix { get; set; }

        public Boolean SignUpRequiresCareOf { get; set; }

        public Boolean SignUpRequiresShippingAddressType { get; set; }
        public Boolean MaskAllItemsAsUndisclosed { get; set; }
        public Boolean MaskUnsoldItemsAsUndisclosed { get; set; }
        /// <summary>
        /// Nullable, unlike DefaultSpendingLimit below, so a missing value stays distinct from an
        /// explicit 0.
        /// </summary>
        public decimal? DefaultSpendingLimitNewBidder { get; set; }
        public decimal DefaultSpendingLimit { get; set; }
        public Boolean SpendingLimitPrefill { get; set; }
        public Boolean SpendingLimitAllowEdit { get; set; }
        public Boolean DefaultSpendingLimitToPrior { get; set; }
        public String MerchantTypeName { get; set; }
        public String MerchantCurrencyCode { get; set; }
        public String MerchantStatementName { get; set; }
        /// <summary>
        /// The two PaymentMethodPublic lists and the registrant list stay null until assigned, so
        /// callers that enumerate them must handle null.
        /// </summary>
        public List<PaymentMethodPublic> ApprovalPaymentMethods { get; set; }
        public List<PaymentMethodPublic> PreferredPaymentMethods { get; set; }
        public List<RegistrantPaymentMethodPublic> RegistrantPaymentMethods { get; set; }

        public Boolean UserIsVIP { get; set; }

        public decimal AmountOfDepositOnFile { get; set; }

        public string EventFeeStatementName { get; set; }

        public string InHouseStatementName { get; set; }

    }
}
