/*
 * Plain settable properties describing one item; FontSize starts at 14 unless a caller assigns
 * another value.
 */
using System;

namespace caldaZo.Common
{
    public class MasterPageItem
    {
        public string LabelText { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
        public bool IsCurrent { get; set; }
        public bool IsWebLink { get; set; }
        public int FontSize { get; set; } = 14;
    }
}
