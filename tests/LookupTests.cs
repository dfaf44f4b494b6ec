// Code look-ups: getBDCLanguage, getChargeFrequencyCode, getChargeFrequency.
using Xunit;

namespace WEB2API.Tests
{
    public class LookupTests
    {
        [Fact]
        public void LanguageCodeGivesItsNameAndUnknownCodeComesBackUnchanged()
        {
            Assert.Equal("Bulgarian", BookingCom.getBDCLanguage("bg"));
            // A code missing from the language table is returned as given, not blanked.
            Assert.Equal("xx", BookingCom.getBDCLanguage("xx"));
        }

        [Fact]
        public void ChargeFrequencyMapsToItsCodeAndBack()
        {
            Assert.Equal(19, BookingCom.getChargeFrequencyCode("Per room per night"));
            Assert.Equal("Per room per night", BookingCom.getChargeFrequency("19"));
            // The two lookups fail in different ways: an unknown name gives -1, while an unknown
            // code gives an empty string.
            Assert.Equal(-1, BookingCom.getChargeFrequencyCode("Per fortnight"));
            Assert.Equal(string.Empty, BookingCom.getChargeFrequency("99"));
        }
    }
}
