// CRS data layer: rate rule set-up codes.
namespace SPMS2CRS
{
    public class Miscellaneous
    {
        public class RateRuleSetups
        {
            public enum RuleCategory { API }
            public enum RuleType { CanBookXDaysBefore, CanBookUpToXDaysBefore }
        }
    }
}
