// CRS data layer: database access on SQLite (connection string "CRS"), logging and shared types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

namespace SPMS2CRS
{
    public class SdlDB
    {
        public enum LogType { None, Warning, BookingCom, Booking_Com, Inventory, ERROR, Sicser2bdc, SDLG_API_CAPI, EXCEPTION, PMS, Agoda, eRes, GranTurismo, SalesForce, TST, NextPax, Despegar, GiataHotelCodeGetter, BOOKINGDOTCOM, AGODA, MYALLOCATOR, ePayFind, PayGatePayment, Inserted, FreeSell }
        /// <summary>
        /// Several names share one value: BookingComLTG and BOOKINGDOTCOM equal BookingCom (84),
        /// and AGODA equals eps (2). Stored as integers, they cannot be told apart.
        /// </summary>
        public enum ChannelID { eRes = 1, eps = 2, GranTurismoHotelReservations = 3, SalesForce = 4, TST = 5, NextPax = 6, Despegar = 7, GiataHotelCodeGetter = 8, MYAllocator = 9, BookingCom = 84, BookingComLTG = BookingCom, BOOKINGDOTCOM = BookingCom, AGODA = eps }
        // Booking.com room type names (as OTA_HotelDescriptiveInfo returns them) and their codes
        public enum BDCRoomTypeCodes { Apartment = 1, Quadruple = 4, Suite = 5, Triple = 7, Twin = 8, Double = 9, Single = 10, Studio = 12, Family = 13, Bungalow = 27, Chalet = 28, Villa = 31, Tent = 33 }

        public struct BDCUploadStruct
        {
            public int VenueID;
            public ChannelProperty ChannelProperty;
            public List<SdlRoomType.PolicySetup> RoomTypeRateSetup;
            public string GeneralFirstname;
            public string GeneralLastname;
            public List<string> PaymentTypes;
        }

        public struct PropertyInfoStruct
        {
            public ChannelProperty ChannelProperty;
            public SdlRestaurant Restaurant;
            public List<SdlRoomType> Rooms;
            public List<SdlRoomType.PolicySetup> RoomRateSetups;
            public List<SdlFeePolicies> FeePolicies;
        }

        /// <summary>
        /// Read when the type is first used. Without a "CRS" connection string this line throws,
        /// the type initializer fails and every SdlDB call fails after it.
        /// </summary>
        private static readonly string mConnectionString = ConfigurationManager.ConnectionStrings["CRS"].ConnectionString;
        /// <summary>
        /// Settings missing from the configuration read as "" through Setting, never as null.
        /// </summary>
        public static readonly string VCSLordaliaTerminal = Setting("VCSLordaliaTerminal");
        public static readonly string VCSLordaliaTestTerminal = Setting("VCSLordaliaTestTerminal");
        public static readonly string VCSQueryURL = Setting("VCSQueryURL");
        public static readonly string ePayLive = Setting("ePayLive");
        public static readonly string EpayLordaliaQueryURL = Setting("EpayLordaliaQueryURL");

        private static string Setting(string pName)
        {
            return ConfigurationManager.AppSettings[pName] ?? string.Empty;
        }

        private class LogEntry { public int VenueID; public string LogType, Message, Created; }

        public static void WriteLog(string pMessage, int pVenueID, LogType pLogType, bool pFlag = false)
        {
            Execute("INSERT INTO Log (VenueID, LogType, Message, Created) VALUES (@VenueID, @LogType, @Message, @Created)",
                new LogEntry { VenueID = pVenueID, LogType = pLogType.ToString(), Message = pMessage, Created = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
        }

        public static void WriteLog(Exception pException, int pVenueID, LogType pLogType)
        {
            WriteLog(pException.ToString(), pVenueID, pLogType);
        }

        /// <summary>Logs the exception and returns the body of a WebException's response when there is one, else the message.</summary>
        public static string APIWriteLog(int pVenueID, Exception pException, LogType pLogType)
        {
            string lText = pException.Message;
            WebException lWebException = pException as WebException;
            // Only a WebException carrying a server response has a body to read; timeouts and
            // name-resolution failures keep the plain message.
            if (lWebException != null && lWebException.Response != null)
                using (StreamReader lReader = new StreamReader(lWebException.Response.GetResponseStream()))
                    lText = lReader.ReadToEnd();
            // The log gets the full exception with its stack trace plus that text, while the
            // caller gets only the text.
            WriteLog(pException + "\n" + lText, pVenueID, pLogType);
            return lText;
        }

        public static bool ListIsNullOrEmpty<T>(List<T> pList)
        {
            return pList == null || pList.Count == 0;
        }

        public static T DeepCopy<T>(T pObject)
        {
            // Copies through a JSON round trip, so only what Json.NET serializes is copied, and T
            // must be deserializable.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(pObject));
        }

        /// <summary>Runs a query and fills one T per row: its public fields from the columns of the same name (a simple T from the first column).
        /// Values bind as @p0, @p1 ...; a SqlParameter binds by its name; an object binds each public field as @FieldName.</summary>
        public static List<T> Load<T>(string pSQL, params object[] pValues)
        {
            List<T> lRows = new List<T>();
            // Opens a new connection per call; reader, command and connection close together when
            // reading ends or throws.
            using (SqliteConnection lConnection = Connect())
            using (SqliteCommand lCommand = Command(lConnection, pSQL, pValues))
            using (SqliteDataReader lReader = lCommand.ExecuteReader())
                while (lReader.Read())
                {
                    // A simple T (primitive, enum, string, decimal or DateTime) takes only the
                    // first column. NULL becomes default(T), for example 0 for int or null for
                    // string.
                    if (IsSimple(typeof(T)))
                    {
                        lRows.Add(lReader.IsDBNull(0) ? default(T) : (T)FromDB(lReader.GetValue(0), typeof(T)));
                        continue;
                    }
                    // T needs a parameterless constructor. The row is held as object so that, for
                    // a struct T such as RateCodeInfo, SetValue changes this one boxed copy, which
                    // the cast then unboxes.
                    object lRow = Activator.CreateInstance<T>();
                    for (int i = 0; i < lReader.FieldCount; i++)
                    {
                        // Columns match public instance fields ignoring case. A column without a
                        // field is skipped, a NULL leaves the field at its default, and properties
                        // are never filled.
                        FieldInfo lField = typeof(T).GetField(lReader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        if (lField != null && !lReader.IsDBNull(i))
                            lField.SetValue(lRow, FromDB(lReader.GetValue(i), lField.FieldType));
                    }
                    lRows.Add((T)lRow);
                }
            return lRows;
        }

        /// <summary>Executes a statement, values bound as in Load; returns the number of rows changed.</summary>
        public static int Execute(string pSQL, params object[] pValues)
        {
            // Each call uses its own connection, so separate calls share no transaction; for
            // example, Save's delete and insert in BDCPromotion are not atomic together.
            using (SqliteConnection lConnection = Connect())
            using (SqliteCommand lCommand = Command(lConnection, pSQL, pValues))
                return lCommand.ExecuteNonQuery();
        }

        /// <summary>Inserts or replaces the row's public fields that are columns of the table (a key TableID of 0 gets a new id); returns the row id.</summary>
        public static int Save(string pTable, object pRow)
        {
            // Keeps the table's columns that match a public field of exactly the same name; unlike
            // Load, case matters here. The key column, table name plus ID, is dropped when it
            // holds int 0, so SQLite assigns a new rowid.
            List<string> lColumns = Load<string>("SELECT name FROM pragma_table_info(@p0)", pTable)
                .Where(C => pRow.GetType().GetField(C) != null && !(C == pTable + "ID" && Equals(pRow.GetType().GetField(C).GetValue(pRow), 0))).ToList();
            // The row object binds every field, public or not, as @FieldName. INSERT OR REPLACE
            // removes any row clashing on a unique key before inserting, and the result is the
            // rowid read by the second statement.
            return Load<int>("INSERT OR REPLACE INTO " + pTable + " (" + string.Join(", ", lColumns) + ") VALUES (@" + string.Join(", @", lColumns) + "); SELECT last_insert_rowid();", pRow)[0];
        }

        private static SqliteConnection Connect()
        {
            SqliteConnection lConnection = new SqliteConnection(mConnectionString);
            lConnection.Open();
            return lConnection;
        }

        private static SqliteCommand Command(SqliteConnection pConnection, string pSQL, object[] pValues)
        {
            SqliteCommand lCommand = new SqliteCommand(pSQL, pConnection);
            for (int i = 0; i < pValues.Length; i++)
            {
                // Binds in three ways. A SqlParameter binds by its own name, used only as a name
                // and value holder. A non-simple object binds each instance field, public or not,
                // as @Name. Anything else, null included, binds by position as @p0, @p1 and so on;
                // positions count every argument, so mixing kinds shifts the numbers.
                if (pValues[i] is SqlParameter)
                    lCommand.Parameters.AddWithValue(((SqlParameter)pValues[i]).ParameterName, ToDB(((SqlParameter)pValues[i]).Value));
                else if (pValues[i] != null && !IsSimple(pValues[i].GetType()))
                    foreach (FieldInfo lField in pValues[i].GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
                        lCommand.Parameters.AddWithValue("@" + lField.Name, ToDB(lField.GetValue(pValues[i])));
                else
                    lCommand.Parameters.AddWithValue("@p" + i, ToDB(pValues[i]));
            }
            return lCommand;
        }

        private static bool IsSimple(Type pType)
        {
            return pType.IsPrimitive || pType.IsEnum || pType == typeof(string) || pType == typeof(decimal) || pType == typeof(DateTime);
        }

        private static object ToDB(object pValue)
        {
            // Converts values for SQLite. Dates become invariant text "yyyy-MM-dd HH:mm:ss",
            // dropping fractions of a second. Booleans and enums become integers (true gives 1,
            // ChannelID.AGODA gives 2). Decimals become double, which can round past about 15
            // significant digits.
            if (pValue == null || pValue is DBNull)
                return DBNull.Value;
            if (pValue is DateTime)
                return ((DateTime)pValue).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (pValue is bool || pValue.GetType().IsEnum)
                return Convert.ToInt32(pValue);
            if (pValue is decimal)
                return Convert.ToDouble(pValue);
            // Lists and other non-simple values are stored as JSON text, which FromDB reads back.
            return IsSimple(pValue.GetType()) ? pValue : JsonConvert.SerializeObject(pValue);
        }

        private static object FromDB(object pValue, Type pType)
        {
            // SQLite returns these dates as text, which is parsed with the invariant culture; an
            // already typed DateTime passes through unchanged.
            if (pType == typeof(DateTime))
                return pValue is DateTime ? pValue : DateTime.Parse(pValue.ToString(), CultureInfo.InvariantCulture);
            if (pType.IsEnum)
                return Enum.ToObject(pType, Convert.ToInt64(pValue));
            // Convert.ChangeType covers cases such as long 1 to bool true, or double to decimal or
            // float.
            if (IsSimple(pType))
                return Convert.ChangeType(pValue, pType, CultureInfo.InvariantCulture);
            // Any other type, such as a List<int> or ArrayList field, is read as JSON text.
            return JsonConvert.DeserializeObject(pValue.ToString(), pType);
        }

        /// <summary>The channel whose codes a sync type reads and writes: every Booking.com sync shares the Booking.com codes.</summary>
        internal static string Channel(SdlReservation.SyncType pSyncType)
        {
            // Only Agoda and MyAllocator get their own prefix. Every other sync type, including
            // Inventory, Future and Inserted, falls to BookingCom; for example, LordaliaBDC reads
            // BookingComHotelCode.
            return pSyncType == SdlReservation.SyncType.Agoda ? "Agoda" : pSyncType == SdlReservation.SyncType.MyAllocator ? "MyAllocator" : "BookingCom";
        }
    }
}
