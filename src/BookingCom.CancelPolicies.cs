/*
 * Converts a cancellation policy between two forms: a set of three strings (the charge before the
 * deadline, the charge after it, and the deadline), and a numeric policy code held as a string.
 * getCancelPolicy turns the three strings into a code through nested string switches. It returns
 * an empty code, plus a reason in its out parameter, when the combination is unsupported.
 * getCancelPolicySetup goes the other way, from a code to a new PolicySetup holding the three
 * strings. Both methods are static, share no state and need no order of calls. Their two tables
 * must be edited together so that each code still maps back to the same three strings.
 */
using Newtonsoft.Json.Linq;
using static SPMS2CRS.SdlRoomType;
using SPMS2CRS;
using System.Security.Cryptography;
using System.Web;
using SHDClasses;

namespace WEB2API
{
    public partial class BookingCom
    {
        #region Cancellation Policy
        /// <summary>
        /// Finds the code by switching on CancelChargeBefore, then CancelChargeAfter, then
        /// CancelUntil, and returns from the first complete match. Matching is exact and ordinal,
        /// so a difference in case or spacing finds nothing. For example, Free, then 50%, then 7
        /// Days before arrival returns 65. Any path that ends without a return drops to the end of
        /// the method. That end returns an empty string and fills pErrorReason only for the two
        /// failure kinds the flags record. The policy object itself must not be null, because its
        /// properties are read directly.
        /// </summary>
        private static string getCancelPolicy(PolicySetup pBDCCancelPolicy, out string pErrorReason)
        {
            // Cleared on entry because every successful case returns straight away without
            // touching the reason. A non-empty code therefore always comes with an empty reason,
            // and callers can test the code alone to decide success.
            pErrorReason = string.Empty;
            // Set when the deadline is 2 PM or 6 PM on the day of arrival under a before charge
            // other than Free. Only the Free branch has codes for those two same-day deadlines.
            bool lChargeBeforeNotSupported = false;
            // Set when the before charge is recognised but has no branch for the given after
            // charge, for example 30% before with 70% after. On any one path at most one of the
            // two flags can be set, because they are set at different switch levels whose branches
            // exclude each other.
            bool lChargeAfterNotSupported = false;
            // A before charge that matches none of the cases, including a null string, skips every
            // branch. Neither flag is set, so the result is an empty code with an empty reason.
            // That pairing is how a wholly unrecognised value differs from a known but unsupported
            // combination.
            switch (pBDCCancelPolicy.CancelChargeBefore)
            {
                // Free is the only before charge that accepts all five after charges (30%, 50%,
                // 70%, 1 night, Total price), each with all eleven deadlines. That gives 55 codes
                // in this branch.
                case "Free":
                    switch (pBDCCancelPolicy.CancelChargeAfter)
                    {
                        //Free - 30%
                        case "30%":
                            // A deadline outside these eleven strings, such as 4 Days before
                            // arrival, matches no case and sets no flag. It ends as an empty code
                            // with an empty reason.
                            switch (pBDCCancelPolicy.CancelUntil)
                            {
                                // The two same-day deadlines are valid here under Free. The
                                // non-Free branches below accept the same strings only so they can
                                // reject them with a reason.
                                case "2 PM on day of arrival": return "44";
                                case "6 PM on day of arrival": return "48";
                                case "1 Day before arrival": return "51";
                                case "2 Days before arrival": return "54";
                                case "3 Days before arrival": return "57";
                                case "5 Days before arrival": return "61";
                                case "7 Days before arrival": return "64";
                                case "14 Days before arrival": return "67";
                                case "30 Days before arrival": return "71";
                                case "42 Days before arrival": return "114";
                                case "60 Days before arrival": return "118";
                            }
                            // This break leaves only the deadline switch. Control then leaves the
                            // after-charge switch at its own break and reaches the error handling
                            // with both flags still false.
                            break;
                        //Free - 50%
                        case "50%":
                            // Example: Free before, 50% after and 2 PM on day of arrival returns
                            // 45. getCancelPolicySetup maps 45 back to exactly those three
                            // strings.
                            switch (pBDCCancelPolicy.CancelUntil)
                            {
                                case "2 PM on day of arrival": return "45";
                                case "6 PM on day of arrival": return "49";
                                case "1 Day before arrival": return "52";
                                case "2 Days before arrival": return "55";
                                case "3 Days before arrival": return "58";
                                case "5 Days before arrival": return "62";
                                case "7 Days before arrival": return "65";
                                case "14 Days before arrival": return "68";
                                case "30 Days before arrival": return "72";
                                case "42 Days before arrival": return "115";
                                case "60 Days before arrival": return "119";
                            }
                            break;
                        //Free - 70%
                        case "70%":
                            switch (pBDCCancelPolicy.CancelUntil)
                            {
                                case "2 PM on day of arrival": return "46";
                                case "6 PM on day of arrival": return "50";
                                case "1 Day before arrival": return "53";
                                case "2 Days before arrival": return "56";
                                case "3 Days before arrival": return "59";
                                case "5 Days before arrival": return "63";
                                case "7 Days before arrival": return "66";
                                case "14 Days before arrival": return "69";
                                case "30 Days before arrival": return "73";
                                case "42 Days before arrival": return "116";
                                case "60 Days before arrival": return "120";
                            }
                            break;
                        //Free - 1 night
                        case "1 night":
                            // The codes in this column are not in deadline order (43, 42, 36, 34,
                            // 33, 60, 37, 30, 70, 113, 117). No arithmetic on codes can stand in
                            // for this table, and each value has to be looked up.
                            switch (pBDCCancelPolicy.CancelUntil)
                            {
                                case "2 PM on day of arrival": return "43";
                                case "6 PM on day of arrival": return "42";
                                case "1 Day before arrival": return "36";
                                case "2 Days before arrival": return "34";
                                case "3 Days before arrival": return "33";
                                case "5 Days before arrival": return "60";
                                case "7 Days before arrival": return "37";
                                case "14 Days before arrival": return "30";
                                case "30 Days before arrival": return "70";
                                case "42 Days before arrival": return "113";
                                case "60 Days before arrival": return "117";
                            }
                            break;
                        //Free - Total price
                        case "Total price":
                            // Free before with Total price after also uses scattered codes, from
                            // 12 at 42 days to 121 at 60 days. Each must match the row in
                            // getCancelPolicySetup that has the same deadline.
                            switch (pBDCCancelPolicy.CancelUntil)
                            {
                                case "2 PM on day of arrival": return "47";
                                case "6 PM on day of arrival": return "41";
                                case "1 Day before arrival": return "38";
                                case "2 Days before arrival": return "29";
                                case "3 Days before arrival": return "31";
                                case "5 Days before arrival": return "16";
                                case "7 Days before arrival": return "15";
                                case "14 Days before arrival": return "14";
                                case "30 Days before arrival": return "74";
                                case "42 Days before arrival": return "12";
                                case "60 Days before arrival": return "121";
                            }
                            break;
                        // Reached for Free with any after charge outside the five listed, such as
                        // 20% or 40%. The reason then reads: After charge of 20% not supported
                        // when before charge = Free.
                        default: lChargeAfterNotSupported = true; break;
                    }
                    break;
                //30% - 
                case "30%":
                    switch (pBDCCancelPolicy.CancelChargeAfter)
                    {
                        //30% - 20%
                        case "20%":
                            switch (pBDCCancelPolicy.CancelUntil)
                            {
                                // The same-day deadlines are matched here only to record why they
                                // fail. Without these cases they would fall through silently and
                                // leave the reason empty.
                                case "2 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                case "6 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                case "1 Day before arrival": return "75";
                                case "2 Days before arrival": return "79";
                                case "3 Days before arrival": return "83";
                                case "5 Days before arrival": return "87";
                                case "7 Days before arrival": return "91";
                                case "14 Days before arrival": return "95";
                                case "30 Days before arrival": return "99";
                                case "42 Days before arrival": return "130";
                                case "60 Days before arrival": return "134";
                            }
                            break;
                        //30% - 40%
                        case "40%":
                            switch (pBDCCancelPolicy.CancelUntil)
                            {
                                case "2 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                case "6 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                case "1 Day before arrival": return "76";
                                case "2 Days before arrival": return "80";
                                case "3 Days before arrival": return "84";
                                case "5 Days before arrival": return "88";
                                case "7 Days before arrival": return "92";
                                case "14 Days before arrival": return "96";
                                case "30 Days before arrival": return "100";
                                case "42 Days before arrival": return "131";
                                case "60 Days before arrival": return "135";
                            }
                            break;
                        //30% - Total price
                        case "Total price":
                            switch (pBDCCancelPolicy.CancelUntil)
                            {
                                case "2 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                case "6 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                // Example: 30% before, Total price after and 1 Day before arrival
                                // returns 122, while the same pair at 5 Days returns 11. Codes for
                                // one pair come from separate number ranges.
                                case "1 Day before arrival": return "122";
                                case "2 Days before arrival": return "124";
                                case "3 Days before arrival": return "126";
                                case "5 Days before arrival": return "11";
                                case "7 Days before arrival": return "10";
                                case "14 Days before arrival": return "9";
                                case "30 Days before arrival": return "128";
                                case "42 Days before arrival": return "7";
                                case "60 Days before arrival": return "136";
                            }
                            break;
                        default: lChargeAfterNotSupported = true; break;
                    }
                    break;
                //50% - 
                case "50%":
                    switch (pBDCCancelPolicy.CancelChargeAfter)
                    {
                        //50% - 20%
                        case "20%":
                            switch (pBDCCancelPolicy.CancelUntil)
                            {
                                case "2 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                case "6 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                case "1 Day before arrival": return "77";
                                case "2 Days before arrival": return "81";
                                case "3 Days before arrival": return "85";
                                case "5 Days before arrival": return "89";
                                case "7 Days before arrival": return "93";
                                case "14 Days before arrival": return "97";
                                case "30 Days before arrival": return "101";
                                case "42 Days before arrival": return "132";
                                case "60 Days before arrival": return "137";
                            }
                            break;
                        //50% - Total price
                        case "Total price":
                            // 50% before with Total price after also mixes ranges: 2, 4, 5 and 6
                            // for 42, 14, 7 and 5 days, and 123 to 138 for the rest.
                            switch (pBDCCancelPolicy.CancelUntil)
                            {
                                case "2 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                case "6 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                case "1 Day before arrival": return "123";
                                case "2 Days before arrival": return "125";
                                case "3 Days before arrival": return "127";
                                case "5 Days before arrival": return "6";
                                case "7 Days before arrival": return "5";
                                case "14 Days before arrival": return "4";
                                case "30 Days before arrival": return "129";
                                case "42 Days before arrival": return "2";
                                case "60 Days before arrival": return "138";
                            }
                            break;
                        default: lChargeAfterNotSupported = true; break;
                    }
                    break;
                //70% - 
                case "70%":
                    switch (pBDCCancelPolicy.CancelChargeAfter)
                    {
                        //70% - Total price
                        case "Total price":
                            switch (pBDCCancelPolicy.CancelUntil)
                            {
                                case "2 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                case "6 PM on day of arrival": lChargeBeforeNotSupported = true; break;
                                case "1 Day before arrival": return "78";
                                case "2 Days before arrival": return "82";
                                case "3 Days before arrival": return "86";
                                case "5 Days before arrival": return "90";
                                case "7 Days before arrival": return "94";
                                case "14 Days before arrival": return "98";
                                case "30 Days before arrival": return "102";
                                case "42 Days before arrival": return "133";
                                case "60 Days before arrival": return "139";
                            }
                            break;
                        default: lChargeAfterNotSupported = true; break;
                    }
                    break;
                //Total price - 
                case "Total price": return "1";
            }
            // Both messages embed the raw input strings. For 30% before, 20% after and 2 PM on day
            // of arrival the reason reads: Deadline of 2 PM on day of arrival not supported when
            // before charge = 30% and after charge = 20%.
            if (lChargeBeforeNotSupported) pErrorReason = "Deadline of " + pBDCCancelPolicy.CancelUntil + " not supported when before charge = " + pBDCCancelPolicy.CancelChargeBefore + " and after charge = " + pBDCCancelPolicy.CancelChargeAfter;
            else if (lChargeAfterNotSupported) pErrorReason = "After charge of " + pBDCCancelPolicy.CancelChargeAfter + " not supported when before charge = " + pBDCCancelPolicy.CancelChargeBefore;
            // Reached only when no case returned a code. If both flags are false the reason stays
            // empty, which means a string was not recognised rather than a known combination being
            // refused.
            return string.Empty;
        }

        /// <summary>
        /// Reverses getCancelPolicy by filling a new PolicySetup with the before charge, after
        /// charge and deadline strings that lead back to the given code. The match is on the exact
        /// string, so inputs such as 05 or a value with a space find no case. A code with no case
        /// here, such as 3, 8 or 13, gets the object with its properties as the PolicySetup
        /// constructor leaves them.
        /// </summary>
        private static PolicySetup getCancelPolicySetup(string policyCode)
        {
            // A new object is created on every call, so a caller that changes the result does not
            // affect any other call's result.
            PolicySetup pBDCCancelPolicy = new PolicySetup();
            switch (policyCode)
            {
                // Code 1 carries an empty after charge and an empty deadline. getCancelPolicy
                // still maps this back to 1, because its Total price branch returns before reading
                // either field.
                case "1": pBDCCancelPolicy.CancelChargeBefore = "Total price"; pBDCCancelPolicy.CancelChargeAfter = ""; pBDCCancelPolicy.CancelUntil = ""; break;
                // The rows are ordered by code, not by policy, so one before/after pair is spread
                // across the table. For example, 50% with Total price appears as 2, 4, 5 and 6
                // here and again as 123, 125, 127, 129 and 138 further down.
                case "2": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "42 Days before arrival"; break;
                case "4": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "14 Days before arrival"; break;
                case "5": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "7 Days before arrival"; break;
                case "6": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "5 Days before arrival"; break;
                // Codes 7, 9, 10 and 11 are the 30% with Total price rows for 42, 14, 7 and 5
                // days. The other deadlines for that pair sit at 122, 124, 126, 128 and 136.
                case "7": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "42 Days before arrival"; break;
                case "9": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "14 Days before arrival"; break;
                case "10": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "7 Days before arrival"; break;
                case "11": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "5 Days before arrival"; break;
                // Free with Total price is spread over eleven codes: 12, 14, 15, 16, 29, 31, 38,
                // 41, 47, 74 and 121. Each must equal the value getCancelPolicy returns for the
                // same deadline in that branch.
                case "12": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "42 Days before arrival"; break;
                case "14": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "14 Days before arrival"; break;
                case "15": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "7 Days before arrival"; break;
                case "16": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "5 Days before arrival"; break;
                case "29": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "2 Days before arrival"; break;
                // The Free with 1 night rows (30, 33, 34, 36, 37, 42, 43, 60, 70, 113, 117) are
                // interleaved with the Free with Total price rows. No code range marks a charge
                // type.
                case "30": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "1 night"; pBDCCancelPolicy.CancelUntil = "14 Days before arrival"; break;
                case "31": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "3 Days before arrival"; break;
                case "33": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "1 night"; pBDCCancelPolicy.CancelUntil = "3 Days before arrival"; break;
                case "34": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "1 night"; pBDCCancelPolicy.CancelUntil = "2 Days before arrival"; break;
                case "36": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "1 night"; pBDCCancelPolicy.CancelUntil = "1 Day before arrival"; break;
                case "37": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "1 night"; pBDCCancelPolicy.CancelUntil = "7 Days before arrival"; break;
                case "38": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "1 Day before arrival"; break;
                case "41": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "6 PM on day of arrival"; break;
                case "42": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "1 night"; pBDCCancelPolicy.CancelUntil = "6 PM on day of arrival"; break;
                case "43": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "1 night"; pBDCCancelPolicy.CancelUntil = "2 PM on day of arrival"; break;
                // From 44 to 69 the Free rows run through 30%, 50% and 70% for one deadline at a
                // time, from 2 PM on day of arrival up to 14 days. Total price at 2 PM (47) and 1
                // night at 5 days (60) sit in their own slots among them.
                case "44": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "30%"; pBDCCancelPolicy.CancelUntil = "2 PM on day of arrival"; break;
                case "45": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "50%"; pBDCCancelPolicy.CancelUntil = "2 PM on day of arrival"; break;
                case "46": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "70%"; pBDCCancelPolicy.CancelUntil = "2 PM on day of arrival"; break;
                case "47": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "2 PM on day of arrival"; break;
                case "48": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "30%"; pBDCCancelPolicy.CancelUntil = "6 PM on day of arrival"; break;
                case "49": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "50%"; pBDCCancelPolicy.CancelUntil = "6 PM on day of arrival"; break;
                case "50": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "70%"; pBDCCancelPolicy.CancelUntil = "6 PM on day of arrival"; break;
                case "51": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "30%"; pBDCCancelPolicy.CancelUntil = "1 Day before arrival"; break;
                case "52": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "50%"; pBDCCancelPolicy.CancelUntil = "1 Day before arrival"; break;
                case "53": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "70%"; pBDCCancelPolicy.CancelUntil = "1 Day before arrival"; break;
                case "54": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "30%"; pBDCCancelPolicy.CancelUntil = "2 Days before arrival"; break;
                case "55": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "50%"; pBDCCancelPolicy.CancelUntil = "2 Days before arrival"; break;
                case "56": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "70%"; pBDCCancelPolicy.CancelUntil = "2 Days before arrival"; break;
                case "57": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "30%"; pBDCCancelPolicy.CancelUntil = "3 Days before arrival"; break;
                case "58": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "50%"; pBDCCancelPolicy.CancelUntil = "3 Days before arrival"; break;
                case "59": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "70%"; pBDCCancelPolicy.CancelUntil = "3 Days before arrival"; break;
                case "60": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "1 night"; pBDCCancelPolicy.CancelUntil = "5 Days before arrival"; break;
                case "61": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "30%"; pBDCCancelPolicy.CancelUntil = "5 Days before arrival"; break;
                case "62": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "50%"; pBDCCancelPolicy.CancelUntil = "5 Days before arrival"; break;
                case "63": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "70%"; pBDCCancelPolicy.CancelUntil = "5 Days before arrival"; break;
                case "64": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "30%"; pBDCCancelPolicy.CancelUntil = "7 Days before arrival"; break;
                case "65": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "50%"; pBDCCancelPolicy.CancelUntil = "7 Days before arrival"; break;
                case "66": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "70%"; pBDCCancelPolicy.CancelUntil = "7 Days before arrival"; break;
                case "67": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "30%"; pBDCCancelPolicy.CancelUntil = "14 Days before arrival"; break;
                case "68": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "50%"; pBDCCancelPolicy.CancelUntil = "14 Days before arrival"; break;
                case "69": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "70%"; pBDCCancelPolicy.CancelUntil = "14 Days before arrival"; break;
                // Codes 70 to 74 cover the 30-day deadline for every Free after charge, in the
                // order 1 night, 30%, 50%, 70%, Total price.
                case "70": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "1 night"; pBDCCancelPolicy.CancelUntil = "30 Days before arrival"; break;
                case "71": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "30%"; pBDCCancelPolicy.CancelUntil = "30 Days before arrival"; break;
                case "72": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "50%"; pBDCCancelPolicy.CancelUntil = "30 Days before arrival"; break;
                case "73": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "70%"; pBDCCancelPolicy.CancelUntil = "30 Days before arrival"; break;
                case "74": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "30 Days before arrival"; break;
                // From 75 to 102 the codes come in groups of four per deadline, in the fixed order
                // 30% with 20%, 30% with 40%, 50% with 20%, 70% with Total price, from 1 Day up to
                // 30 Days before arrival. For example, 91 is 30% with 20% at 7 days and 94 is 70%
                // with Total price at 7 days. None of these rows uses a same-day deadline, which
                // matches getCancelPolicy rejecting those for non-Free charges.
                case "75": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "1 Day before arrival"; break;
                case "76": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "40%"; pBDCCancelPolicy.CancelUntil = "1 Day before arrival"; break;
                case "77": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "1 Day before arrival"; break;
                case "78": pBDCCancelPolicy.CancelChargeBefore = "70%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "1 Day before arrival"; break;
                case "79": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "2 Days before arrival"; break;
                case "80": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "40%"; pBDCCancelPolicy.CancelUntil = "2 Days before arrival"; break;
                case "81": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "2 Days before arrival"; break;
                case "82": pBDCCancelPolicy.CancelChargeBefore = "70%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "2 Days before arrival"; break;
                case "83": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "3 Days before arrival"; break;
                case "84": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "40%"; pBDCCancelPolicy.CancelUntil = "3 Days before arrival"; break;
                case "85": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "3 Days before arrival"; break;
                case "86": pBDCCancelPolicy.CancelChargeBefore = "70%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "3 Days before arrival"; break;
                case "87": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "5 Days before arrival"; break;
                case "88": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "40%"; pBDCCancelPolicy.CancelUntil = "5 Days before arrival"; break;
                case "89": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "5 Days before arrival"; break;
                case "90": pBDCCancelPolicy.CancelChargeBefore = "70%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "5 Days before arrival"; break;
                case "91": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "7 Days before arrival"; break;
                case "92": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "40%"; pBDCCancelPolicy.CancelUntil = "7 Days before arrival"; break;
                case "93": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "7 Days before arrival"; break;
                case "94": pBDCCancelPolicy.CancelChargeBefore = "70%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "7 Days before arrival"; break;
                case "95": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "14 Days before arrival"; break;
                case "96": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "40%"; pBDCCancelPolicy.CancelUntil = "14 Days before arrival"; break;
                case "97": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "14 Days before arrival"; break;
                case "98": pBDCCancelPolicy.CancelChargeBefore = "70%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "14 Days before arrival"; break;
                case "99": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "30 Days before arrival"; break;
                case "100": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "40%"; pBDCCancelPolicy.CancelUntil = "30 Days before arrival"; break;
                case "101": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "30 Days before arrival"; break;
                case "102": pBDCCancelPolicy.CancelChargeBefore = "70%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "30 Days before arrival"; break;
                // Codes 113 to 121 extend the Free rows to the longest deadlines. 113 to 116 cover
                // 42 days for 1 night, 30%, 50% and 70%, and 117 to 121 cover 60 days including
                // Total price. Free with Total price at 42 days stays at 12.
                case "113": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "1 night"; pBDCCancelPolicy.CancelUntil = "42 Days before arrival"; break;
                case "114": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "30%"; pBDCCancelPolicy.CancelUntil = "42 Days before arrival"; break;
                case "115": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "50%"; pBDCCancelPolicy.CancelUntil = "42 Days before arrival"; break;
                case "116": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "70%"; pBDCCancelPolicy.CancelUntil = "42 Days before arrival"; break;
                case "117": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "1 night"; pBDCCancelPolicy.CancelUntil = "60 Days before arrival"; break;
                case "118": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "30%"; pBDCCancelPolicy.CancelUntil = "60 Days before arrival"; break;
                case "119": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "50%"; pBDCCancelPolicy.CancelUntil = "60 Days before arrival"; break;
                case "120": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "70%"; pBDCCancelPolicy.CancelUntil = "60 Days before arrival"; break;
                case "121": pBDCCancelPolicy.CancelChargeBefore = "Free"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "60 Days before arrival"; break;
                // Codes 122 to 129 alternate a 30% and a 50% before charge, both with Total price
                // after, two codes per deadline for 1, 2, 3 and 30 days.
                case "122": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "1 Day before arrival"; break;
                case "123": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "1 Day before arrival"; break;
                case "124": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "2 Days before arrival"; break;
                case "125": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "2 Days before arrival"; break;
                case "126": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "3 Days before arrival"; break;
                case "127": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "3 Days before arrival"; break;
                case "128": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "30 Days before arrival"; break;
                case "129": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "30 Days before arrival"; break;
                // Codes 130 to 139 add the 42- and 60-day deadlines for the non-Free pairs. The
                // 42-day codes for the Total price pairs are 7 and 2, so 42 days has four codes
                // here (130 to 133) while 60 days has six (134 to 139).
                case "130": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "42 Days before arrival"; break;
                case "131": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "40%"; pBDCCancelPolicy.CancelUntil = "42 Days before arrival"; break;
                case "132": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "42 Days before arrival"; break;
                case "133": pBDCCancelPolicy.CancelChargeBefore = "70%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "42 Days before arrival"; break;
                case "134": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "60 Days before arrival"; break;
                case "135": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "40%"; pBDCCancelPolicy.CancelUntil = "60 Days before arrival"; break;
                case "136": pBDCCancelPolicy.CancelChargeBefore = "30%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "60 Days before arrival"; break;
                case "137": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "20%"; pBDCCancelPolicy.CancelUntil = "60 Days before arrival"; break;
                case "138": pBDCCancelPolicy.CancelChargeBefore = "50%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "60 Days before arrival"; break;
                case "139": pBDCCancelPolicy.CancelChargeBefore = "70%"; pBDCCancelPolicy.CancelChargeAfter = "Total price"; pBDCCancelPolicy.CancelUntil = "60 Days before arrival"; break;

            }
            // The object is returned whether or not a case matched, so the result is never null.
            // An unmatched code can be recognised only by the field values it holds.
            return pBDCCancelPolicy;
        }
        #endregion
    }
}
