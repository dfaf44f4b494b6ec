// CRS data layer: rate rules (table RateRule) and the CRS's own accounts with the channels (table IntegratorAccount).
using System.Collections.Generic;
using System.Linq;

namespace SPMS2CRS
{
    public class RateRule
    {
        public class Rule { public int RuleType, ProductTypeID, RuleValue; public string OffsetType; public bool IsActive; }
        public struct IntegratorCodes { public string UserName, Password; }

        public static List<Rule> getRateRules(int pVenueID, int pRuleCategory, bool pFlag)
        {
            return SdlDB.Load<Rule>("SELECT * FROM RateRule WHERE VenueID = @p0 AND RuleCategory = @p1", pVenueID, pRuleCategory);
        }

        /// <summary>The CRS's own credentials with the channel, used when a venue has none of its own.</summary>
        public static IntegratorCodes GetIntegratorCodes(SdlDB.ChannelID pChannelID, int pVenueID = -1)
        {
            return SdlDB.Load<IntegratorCodes>("SELECT * FROM IntegratorAccount WHERE ChannelID = @p0", pChannelID).FirstOrDefault();
        }
    }
}
