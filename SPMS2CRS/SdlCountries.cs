// CRS data layer: countries and their ISO codes (table Country).
using System.Linq;

namespace SPMS2CRS
{
    public class SdlCountries
    {
        public static string GetCountryAlpha2Code(int pCountryID, string pCountryName)
        {
            // Matches by id or by exact name. If each matches a different row, the first row
            // returned wins, and the query sets no order.
            return SdlDB.Load<string>("SELECT Alpha2Code FROM Country WHERE CountryID = @p0 OR Name = @p1", pCountryID, pCountryName).FirstOrDefault();
        }

        public static string GetCountryAlpha3Code(int pCountryID, string pCountryName)
        {
            return SdlDB.Load<string>("SELECT Alpha3Code FROM Country WHERE CountryID = @p0 OR Name = @p1", pCountryID, pCountryName).FirstOrDefault();
        }

        public static int GetCountryByAlpha2Code(string pAlpha2Code)
        {
            // Returns 0 when no country has the code, as FirstOrDefault of an empty int list is 0;
            // a NULL CountryID also reads as 0.
            return SdlDB.Load<int>("SELECT CountryID FROM Country WHERE Alpha2Code = @p0", pAlpha2Code).FirstOrDefault();
        }
    }
}
