/*
 * Maps an auction's sign-up options to and from JSON through Newtonsoft attributes, with no logic
 * of its own. Each JsonProperty name fixes the wire name, which here is the C# name with a
 * lower-case first letter, so renaming a property keeps the JSON unchanged while editing a
 * PropertyName string changes it. When a JSON member is absent, Newtonsoft leaves the property at
 * its default, so flags read false, amounts 0 and strings and lists null. Amount fields such as
 * CalculatedDepositAmount and ChargeAmount arrive as received; nothing in the class computes them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace caldaZo.Common.library.models.pub
{
    public class AuctionSignupPublic
    {
        /// <summary>
        /// Every property carries an explicit JsonProperty name; a new property without one would
        /// serialize under its C# name instead of the camelCase form used here.
        /// </summary>
        [JsonProperty(PropertyName = "auctionID")]
        public Int32 AuctionID { get; set; }

        [JsonProperty(PropertyName = "auctioneerID")]
        public Int32 AuctioneerID { get; set; }

        [JsonProperty(PropertyName = "auctioneerName")]
        public String AuctioneerName { get; set; }

        [JsonProperty(PropertyName = "title")]
        public String Title { get; set; }

        [JsonProperty(PropertyName = "nextSessionID")]
        public Int32? NextSessionID { get; set; }

        [JsonProperty(PropertyName = "currencyCode")]
        public String CurrencyCode { get; set; }

        [JsonProperty(PropertyName = "eventFee")]
        public Decimal EventFee { get; set; }

        /// <summary>
        /// A separate value from EventFee; no currency conversion between the two happens in this
        /// class.
        /// </summary>
        [JsonProperty(PropertyName = "eventFeeCAD")]
        public Decimal EventFeeCAD { get; set; }

        [JsonProperty(PropertyName = "enableAuctioneerVIPList")]
        public Boolean EnableAuctioneerVIPList { get; set; }


        [JsonProperty(PropertyName = "enableSpendingLimit")]
        public Boolean EnableSpendingLimit { get; set; }


        [JsonProperty(PropertyName = "signUpRequiresCompanyDetails")]
        public Boolean SignUpRequiresCompanyDetails { get; set; }

        [JsonProperty(PropertyName = "signUpRequiresIDNumber")]
        public Boolean SignUpRequiresIDNumber { get; set; }

        [JsonProperty(PropertyName = "signUpRequiresBirthDate")]
        public Boolean SignUpRequiresBirthDate { get; set; }
        [JsonProperty(PropertyName = "signUpRequiresBankAccount")]
        public Boolean SignUpRequiresBankAccount { get; set; }

        [JsonProperty(PropertyName = "signUpRequiresPaymentDetails")]
        public Boolean SignUpRequiresPaymentDetails { get; set; }

        [JsonProperty(PropertyName = "signUpRequiresReference")]
        public Boolean SignUpRequiresReference { get; set; }

        [JsonProperty(PropertyName = "signUpRequiresPreferredPaymentType")]
        public Boolean SignUpRequiresPreferredPaymentType { get; set; }
        /// <summary>
        /// Uses AuctionPaymentMethod items, a different element type from AuctionApprovalPublic's
        /// PaymentMethodPublic lists, and stays null if the JSON omits it.
        /// </summary>
        [JsonProperty(PropertyName = "preferredPaymentMethods")]
        public List<AuctionPaymentMethod> PreferredPaymentMethods { get; set; }

        [JsonProperty(PropertyName = "signUpRequiresReferralRepresentative")]
        public Boolean SignUpRequiresReferralRepresentative { get; set; }

        [JsonProperty(PropertyName = "signUpRequiresLivestockExtras")]
        public Boolean SignUpRequiresLivestockExtras { get; set; }

        [JsonProperty(PropertyName = "signUpMembershipExplanation")]
        public String SignUpMembershipExplanation { get; set; }
        /// <summary>
        /// A decimal amount despite the flag-like name, defaulting to 0 when absent.
        /// </summary>
        [JsonProperty(PropertyName = "signUpRequiresDepositMinimum")]
        public Decimal SignUpRequiresDepositMinimum { get; set; }

        /// <summary>
        /// Received as is; the class does not multiply it by any deposit or spending limit.
        /// </summary>
        [JsonProperty(PropertyName = "depositSpendingLimitMultiplier")]
        public Decimal DepositSpendingLimitMultiplier { get; set; }

        [JsonProperty(PropertyName = "depositOnce")]
        public Boolean DepositOnce { get; set; }

        [JsonProperty(PropertyName = "useDepositsTowardInvoices")]
        public Boolean UseDepositsTowardInvoices { get; set; }

        [JsonProperty(PropertyName = "enableAdobeESign")]
        public Boolean EnableAdobeESign { get; set; }

        [JsonProperty(PropertyName = "enableSignUpAuctioneerNotification")]
        public Boolean EnableSignUpAuctioneerNotification { get; set; }

        [JsonProperty(PropertyName = "signUpAdditionalInstructions")]
        public String SignUpAdditionalInstructions { get; set; }

        [JsonProperty(PropertyName = "signUpRequiresSameShippingBillingAddress")]
        public Boolean SignUpRequiresSameShippingBillingAddress { get; set; }

        [JsonProperty(PropertyName = "signUpRequiresFFLPAL")]
        public Boolean SignUpRequiresFFLPAL { get; set; }

        [JsonProperty(PropertyName = "signUpRequiresFFLPALExpiry")]
        public Boolean SignUpRequiresFFLPALExpiry { get; set; }
        [JsonProperty(PropertyName = "signUpRequiresFirearmsDetails")]
        public Boolean SignUpRequiresFirearmsDetails { get; set; }

        [JsonProperty(PropertyName = "signUpRequiresShippingPickUpOption")]
        public Boolean SignUpRequiresShippingPickUpOption { get; set; }

        /// <summary>
        /// Negative in sense: true means the registrant is not on the VIP list, the reverse of
        /// AuctionApprovalPublic's UserIsVIP.
        /// </summary>
        [JsonProperty(PropertyName = "registrantIsNotVip")]
        public Boolean RegistrantIsNotVip { get; set; }

        [JsonProperty(PropertyName = "showCreditCardSection")]
        public Boolean ShowCreditCardSection { get; set; }
        /// <summary>
        /// Kept as lowercase decimal alongside the Decimal members; both spell the same
        /// System.Decimal type.
        /// </summary>
        [JsonProperty(PropertyName = "chargeAmount")]
        public decimal ChargeAmount { get; set; }

        [JsonProperty(PropertyName = "amountOfDepositOnFile")]
        public Decimal AmountOfDepositOnFile { get; set; }

        /// <summary>
        /// Delivered as part of the payload, not derived from SignUpRequiresDepositMinimum,
        /// DepositSpendingLimitMultiplier or AmountOfDepositOnFile here.
        /// </summary>
        [JsonProperty(PropertyName = "calculatedDepositAmount")]
        public Decimal CalculatedDepositAmount { get; set; }

        [JsonProperty(PropertyName = "inHouseStatementName")]
        public string InHouseStatementName { get; set; }
        /// <summary>
        /// Its wire name "m1StatementName" follows the same lower-first-letter rule as the rest.
        /// </summary>
        [JsonProperty(PropertyName = "m1StatementName")]
        public string M1StatementName { get; set; }

        [JsonProperty(PropertyName = "merchantTypeName")]
        public String MerchantTypeName { get; set; }

        [JsonProperty(PropertyName = "merchantCurrencyCode")]
        public String MerchantCurrencyCode { get; set; }

        [JsonProperty(PropertyName = "merchantStatementName")]
        public String MerchantStatementName { get; set; }

        /// <summary>
        /// The numeric merchant type sits beside MerchantTypeName; the class keeps the two
        /// unlinked, so either can change without the other.
        /// </summary>
        [JsonProperty(PropertyName = "merchantType")]
        public Int32 MerchantType { get; set; }

        /// <summary>
        /// Unlike AuctionApprovalPublic, which names this SignUpPaymentDetailsIsOptional, the name
        /// here drops "Is" both in C# and on the wire.
        /// </summary>
        [JsonProperty(PropertyName = "signUpPaymentDetailsOptional")]
        public Boolean SignUpPaymentDetailsOptional { get; set; }

    }
}
