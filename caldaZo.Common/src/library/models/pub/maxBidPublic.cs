/*
 * Describes a maximum bid: the amount, a preemptive flag, the target item group and any chosen
 * item IDs.
 */
using System;

namespace caldaZo.Common.library.models.pub
{
    public class MaxBidPublic
    {
        public Decimal MaxBidAmount { get; set; }

        public Boolean PreemptiveMaxBid { get; set; }

        public Int32 ItemGroupId { get; set; }

        public Int32[] ChoiceItemIds { get; set; }
    }
}
