/*
 * Resolves time zone names, either tz-database style such as America/Chicago or short forms such
 * as IST, into a Windows TimeZoneInfo or a fixed-offset fallback entry. It then uses that result
 * to shift a time or to measure an offset against US/Central. FindProperTZ first looks the name up
 * case-sensitively in TZDatabase2WindowsTZMap. Only when that misses does it search the JavaTZ
 * list, ignoring case, and the LDSTZ it returns carries whichever was found. ConvertTime2TZ and
 * GetTimeSpanFromUSCentralTime branch on that LDSTZ, and GetTZIndex reports positions in an
 * ordered list of UI names. Every table is a static collection filled lazily on first use and
 * shared by all callers.
 */
using System;
using System.Collections.Generic;

namespace SelraVik.Class {
    /// <summary>
    /// Every member is static, so the fallback list, the name-to-Windows map and the two UI lists
    /// are shared by all callers for the life of the process. They are filled lazily by the lookup
    /// methods rather than by a static constructor. No member here empties them again, so whatever
    /// they hold after the first build stays.
    /// </summary>
    public class Utility4LDS {
        /// <summary>
        /// Fallback table, consulted only when a name is not a key in TZDatabase2WindowsTZMap. It
        /// starts empty, and FindJavaTZ treats emptiness as the signal to fill it. If other code
        /// adds even one entry before the first lookup, BuildJavaTZ never runs and only what was
        /// added can be found.
        /// </summary>
        public static List<JavaTZNotFoundinTZDB> JavaTZ = new List<JavaTZNotFoundinTZDB>();

        /// <summary>
        /// Appends each fallback entry in turn without clearing the list first, so a second call
        /// would leave a second copy of every entry behind the first. FindJavaTZ calls it only
        /// while the list is empty. FindJavaTZ also stops at the first name that matches, so
        /// whenever two entries share a name, the earlier one in this sequence is the one returned.
        /// </summary>
        public static void BuildJavaTZ() {
            // The constructor takes either two arguments (two whole-hour values) or four (hours
            // and minutes for each of two values). Where a zone has daylight time, the two values
            // differ, as with AET here at 10 and 11.
            JavaTZNotFoundinTZDB javaTZ = new JavaTZNotFoundinTZDB("AET", 10, 11);
            // The local is pointed at a newly constructed entry before each Add, so a later
            // assignment never alters an entry already in the list. The same pattern repeats for
            // every entry below.
            JavaTZ.Add(javaTZ);
            // ART gets the same whole-hour value twice. Names match only as whole strings, apart
            // from letter case, so ART has nothing to do with the UI name AGT, which is neither in
            // this list nor a key in the Windows map.
            javaTZ = new JavaTZNotFoundinTZDB("ART", 2, 2);
            JavaTZ.Add(javaTZ);
            // The Asia/Riyadh87 to 89 entries use the four-argument form with the same hour and
            // minute pair twice. The Windows map's only Riyadh key is Asia/Riyadh, so FindProperTZ
            // always reaches these entries for the suffixed names, which the UI list also offers.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Riyadh87", 3, 7, 3, 7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Riyadh88", 3, 7, 3, 7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Riyadh89", 3, 7, 3, 7);
            JavaTZ.Add(javaTZ);
            // BST, like every short upper-case name in this first run, is not a key in the Windows
            // map built below. FindProperTZ therefore always reaches this list for these names,
            // and the returned LDSTZ carries the entry here rather than a TimeZoneInfo.
            javaTZ = new JavaTZNotFoundinTZDB("BST", 6, 6);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("CAT", 2, 2);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("CTT", 8, 8);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("EAT", 3, 3);
            JavaTZ.Add(javaTZ);
            // ECT gets two values one hour apart, 1 and 2. Which one the UTCOffset property
            // reports is decided inside JavaTZNotFoundinTZDB. ConvertTime2TZ and
            // GetTimeSpanFromUSCentralTime use only that single UTCOffset value, never both.
            javaTZ = new JavaTZNotFoundinTZDB("ECT", 1, 2);
            JavaTZ.Add(javaTZ);
            // The name carries +8 while the values passed are -8 and -8. Lookups compare only the
            // name text, so the sign inside the name plays no part in the offset; only the
            // constructor arguments do. The same holds for Etc/GMT+9 below.
            javaTZ = new JavaTZNotFoundinTZDB("Etc/GMT+8", -8, -8);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Etc/GMT+9", -9, -9);
            JavaTZ.Add(javaTZ);
            // Etc/GMT-0, and the later Etc/GMT+0 and Etc/GMT0, are separate entries because
            // matching is exact apart from letter case. Each spelling that callers may send needs
            // its own line, even when the values are identical.
            javaTZ = new JavaTZNotFoundinTZDB("Etc/GMT-0", 0, 0);
            JavaTZ.Add(javaTZ);
            // Four-argument form: the hours and then the minutes of the first value, then the same
            // for the second, here 5 h 30 min twice. FindJavaTZ ignores case under the current
            // culture. Under a Turkish culture, lower-case i does not fold to I, so a request for
            // ist would miss this entry while IST still matches.
            javaTZ = new JavaTZNotFoundinTZDB("IST", 5, 30, 5, 30);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("JST", 9, 9);
            JavaTZ.Add(javaTZ);
            // MIT is matched only by its exact name. A caller passing an offset string such as
            // +13:00, or a Windows zone ID, finds nothing here, and FindJavaTZ returns null for
            // it.
            javaTZ = new JavaTZNotFoundinTZDB("MIT", 13, 13);
            JavaTZ.Add(javaTZ);
            // The Mideast spellings repeat the Asia/Riyadh87 to 89 values exactly. They are
            // distinct strings, so each needs its own entry for the whole-name match to succeed.
            javaTZ = new JavaTZNotFoundinTZDB("Mideast/Riyadh87", 3, 7, 3, 7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Mideast/Riyadh88", 3, 7, 3, 7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Mideast/Riyadh89", 3, 7, 3, 7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("NET", 4, 4);
            JavaTZ.Add(javaTZ);
            // NST gets 12 and 13, the same pair as the NZ entry further down. The two names
            // therefore yield equal offsets, even though each is found independently by name.
            javaTZ = new JavaTZNotFoundinTZDB("NST", 12, 13);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("PLT", 5, 5);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("SST", 11, 11);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("VST", 7, 7);
            // The order within this list matters only for names that occur more than once, and for
            // how far the linear scan in FindJavaTZ runs before it finds a match. Distinct names
            // resolve the same way wherever they sit.
            JavaTZ.Add(javaTZ);

            // This block is a second list. FindJavaTZ
            // returns the first match, so a name repeated here never takes effect.
            javaTZ = new JavaTZNotFoundinTZDB("Etc/GMT-14", 14, 14);
            JavaTZ.Add(javaTZ);
            // The "ACT" entry. No earlier entry shares its name, so FindJavaTZ returns this
            // 9 h 30 min entry by name lookup.
            javaTZ = new JavaTZNotFoundinTZDB("ACT", 9, 30, 9, 30);
            JavaTZ.Add(javaTZ);
            // Africa/Asmara resolves here with 3 and 3. The spelling Africa/Asmera, one letter
            // different, is a key in the Windows map, so the two names take different paths
            // through FindProperTZ.
            javaTZ = new JavaTZNotFoundinTZDB("Africa/Asmara", 3, 3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Africa/Timbuktu", 0, 0);
            JavaTZ.Add(javaTZ);
            // For zones behind UTC both values are negative, and here the second is one hour
            // higher than the first, -10 then -9. America/Atka and US/Aleutian further on get the
            // same pair, each as its own entry, so editing one leaves the others as they are.
            javaTZ = new JavaTZNotFoundinTZDB("America/Adak", -10, -9);
            JavaTZ.Add(javaTZ);
            // The Argentina names are split across both tables. Buenos_Aires, Catamarca,
            // ComodRivadavia, Cordoba, Jujuy and Mendoza under America/Argentina resolve here with
            // -3. La_Rioja, Rio_Gallegos, Salta, San_Juan, San_Luis, Tucuman and Ushuaia under the
            // same prefix are keys in the Windows map instead.
            javaTZ = new JavaTZNotFoundinTZDB("America/Argentina/Buenos_Aires", -3, -3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Argentina/Catamarca", -3, -3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Argentina/ComodRivadavia", -3, -3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Argentina/Cordoba", -3, -3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Argentina/Jujuy", -3, -3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Argentina/Mendoza", -3, -3);
            JavaTZ.Add(javaTZ);
            // America/Asuncion has the lower value first, -4 then -3. Two-argument entries carry
            // whole hours only, so any zone with a part-hour offset has to use the four-argument
            // form instead.
            javaTZ = new JavaTZNotFoundinTZDB("America/Asuncion", -4, -3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Atikokan", -5, -5);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Atka", -10, -9);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Bahia", -3, -2);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Creston", -7, -7);
            JavaTZ.Add(javaTZ);
            // America/Detroit resolves here to a fixed UTCOffset, while America/New_York is a map
            // key. A map key gets daylight handling from TimeZoneInfo in ConvertTime2TZ; names
            // resolved here get only the single offset of their entry.
            javaTZ = new JavaTZNotFoundinTZDB("America/Detroit", -5, -4);
            JavaTZ.Add(javaTZ);
            // America/Ensenada, and Mexico/BajaNorte further down, get -8 and -7 here, while
            // America/Tijuana is a key in the Windows map. Which path a name takes depends only on
            // whether its exact text is a map key.
            javaTZ = new JavaTZNotFoundinTZDB("America/Ensenada", -8, -7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Fort_Wayne", -5, -4);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Havana", -5, -4);
            JavaTZ.Add(javaTZ);
            // America/Indiana/Indianapolis resolves here, while the shorter America/Indianapolis
            // is a map key for US Eastern Standard Time. Both names appear in the UI list, so one
            // place offers both results.
            javaTZ = new JavaTZNotFoundinTZDB("America/Indiana/Indianapolis", -5, -4);
            JavaTZ.Add(javaTZ);
            // America/Kentucky/Louisville is a fallback entry, while America/Louisville and
            // America/Kentucky/Monticello are keys in the Windows map. Names that differ only in
            // their middle segment can land in different tables.
            javaTZ = new JavaTZNotFoundinTZDB("America/Kentucky/Louisville", -5, -4);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Knox_IN", -6, -5);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Kralendijk", -4, -4);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Lower_Princes", -4, -4);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Metlakatla", -8, -8);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Miquelon", -3, -2);
            JavaTZ.Add(javaTZ);
            // America/Porto_Acre, and Brazil/Acre further down, get -5 here, while
            // America/Rio_Branco is a map key. Adding a name to the map would make FindProperTZ
            // return a Windows zone for it, and its entry here would no longer be reached through
            // that method.
            javaTZ = new JavaTZNotFoundinTZDB("America/Porto_Acre", -5, -5);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Rosario", -3, -3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("America/Virgin", -4, -4);
            JavaTZ.Add(javaTZ);
            // Asia/Ashkhabad is a fallback entry, while Asia/Ashgabat is a map key for West Asia
            // Standard Time. Each spelling is matched on its own, with no normalisation between
            // them.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Ashkhabad", 5, 5);
            JavaTZ.Add(javaTZ);
            // Asia/Chungking resolves here, while Asia/Chongqing is a map key for China Standard
            // Time. The UI list offers both spellings side by side.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Chungking", 8, 8);
            JavaTZ.Add(javaTZ);
            // Asia/Dacca gets 6 and 6 here, while Asia/Dhaka is a map key. As with every pair like
            // this, only the exact text decides which table answers.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Dacca", 6, 6);
            JavaTZ.Add(javaTZ);
            // Asia/Ho_Chi_Minh is a fallback entry, while Asia/Saigon is mapped to SE Asia
            // Standard Time. ConvertTime2TZ therefore applies a fixed offset for the first name
            // and the Windows rules for the second.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Ho_Chi_Minh", 7, 7);
            JavaTZ.Add(javaTZ);
            // Asia/Istanbul gets 2 and 2 here, Turkey below gets 2 and 3, and Europe/Istanbul is a
            // map key for Turkey Standard Time. Three names for the same area can therefore
            // produce three different results.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Istanbul", 2, 2);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Kamchatka", 12, 12);
            JavaTZ.Add(javaTZ);
            // Asia/Kathmandu uses the four-argument form, 5 h 45 min twice, while Asia/Katmandu is
            // mapped to Nepal Standard Time. For the fallback entry, ConvertTime2TZ adds the hour
            // and minute parts of UTCOffset separately.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Kathmandu", 5, 45, 5, 45);
            JavaTZ.Add(javaTZ);
            // Asia/Kolkata resolves here with 5 h 30 min, while Asia/Calcutta is a map key for
            // India Standard Time. The same offset comes from a fixed entry for one name and a
            // system zone for the other.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Kolkata", 5, 30, 5, 30);
            JavaTZ.Add(javaTZ);
            // Asia/Macao is a fallback entry, while Asia/Macau is a map key for China Standard
            // Time. The UI list carries both.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Macao", 8, 8);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Tel_Aviv", 2, 3);
            JavaTZ.Add(javaTZ);
            // Asia/Thimbu gets 6 and 6 here, while Asia/Thimphu is a map key for Bangladesh
            // Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Thimbu", 6, 6);
            JavaTZ.Add(javaTZ);
            // Asia/Ujung_Pandang gets 8 and 8 here, while Asia/Makassar is a map key for Singapore
            // Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Ujung_Pandang", 8, 8);
            JavaTZ.Add(javaTZ);
            // Asia/Ulan_Bator resolves here, while Asia/Ulaanbaatar and Asia/Choibalsan are map
            // keys for Ulaanbaatar Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Asia/Ulan_Bator", 8, 8);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Atlantic/Bermuda", -4, -3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Atlantic/Bermuda", -4, -3);
            JavaTZ.Add(javaTZ);
            // Atlantic/Faroe is a fallback entry, while Atlantic/Faeroe is a map key for GMT
            // Standard Time. The UI list keeps both spellings.
            javaTZ = new JavaTZNotFoundinTZDB("Atlantic/Faroe", 0, 1);
            JavaTZ.Add(javaTZ);
            // Atlantic/Jan_Mayen gets 1 and 2 here, while Arctic/Longyearbyen is a map key for W.
            // Europe Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Atlantic/Jan_Mayen", 1, 2);
            JavaTZ.Add(javaTZ);
            // Atlantic/Madeira resolves here, while Europe/Madeira is a map key. The prefix is
            // part of the key, so the two do not meet.
            javaTZ = new JavaTZNotFoundinTZDB("Atlantic/Madeira", 0, 1);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Atlantic/Stanley", -3, -3);
            JavaTZ.Add(javaTZ);
            // Australia/ACT is a different string from the short ACT entry above, with its own
            // values, 10 and 11. The lookup never strips a prefix, so neither entry can stand in
            // for the other.
            javaTZ = new JavaTZNotFoundinTZDB("Australia/ACT", 10, 11);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Australia/Canberra", 10, 11);
            JavaTZ.Add(javaTZ);
            // Australia/Eucla is a four-argument entry at 8 h 45 min for both values, one of the
            // few part-hour offsets in this list.
            javaTZ = new JavaTZNotFoundinTZDB("Australia/Eucla", 8, 45, 8, 45);
            JavaTZ.Add(javaTZ);
            // The two pairs differ: 10 h 30 min, then 11 h with the minutes given explicitly as 0.
            // The four-argument form takes a minute value for both, even when one of them is a
            // whole hour. Australia/Lord_Howe repeats the same values.
            javaTZ = new JavaTZNotFoundinTZDB("Australia/LHI", 10, 30, 11, 0);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Australia/Lord_Howe", 10, 30, 11, 0);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Australia/NSW", 10, 11);
            JavaTZ.Add(javaTZ);
            // Australia/North gets 9 h 30 min in both values, while Australia/Darwin is mapped to
            // AUS Central Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Australia/North", 9, 30, 9, 30);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Australia/Queensland", 10, 10);
            JavaTZ.Add(javaTZ);
            // Australia/South, and Australia/Yancowinna below, get 9 h 30 min then 10 h 30 min.
            // Australia/Adelaide and Australia/Broken_Hill are map keys for Cen. Australia
            // Standard Time instead.
            javaTZ = new JavaTZNotFoundinTZDB("Australia/South", 9, 30, 10, 30);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Australia/Tasmania", 10, 11);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Australia/Victoria", 10, 11);
            JavaTZ.Add(javaTZ);
            // Australia/West gets 8 and 8 here, while Australia/Perth is mapped to W. Australia
            // Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Australia/West", 8, 8);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Australia/Yancowinna", 9, 30, 10, 30);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Brazil/Acre", -5, -5);
            JavaTZ.Add(javaTZ);
            // Brazil/DeNoronha gets -2 and -2, while America/Noronha is a map key for the Windows
            // ID UTC-02.
            javaTZ = new JavaTZNotFoundinTZDB("Brazil/DeNoronha", -2, -2);
            JavaTZ.Add(javaTZ);
            // Brazil/East gets -3 and -2, while America/Sao_Paulo is mapped to E. South America
            // Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Brazil/East", -3, -2);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Brazil/West", -4, -4);
            JavaTZ.Add(javaTZ);
            // CET gets 1 and 2 here. Names such as Europe/Paris and Europe/Berlin go through the
            // Windows map instead, so they receive the system zone's full rules rather than this
            // fixed pair.
            javaTZ = new JavaTZNotFoundinTZDB("CET", 1, 2);
            JavaTZ.Add(javaTZ);
            // Canada/Atlantic gets -4 and -3 here, while America/Halifax and the other Atlantic
            // keys are mapped to Atlantic Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Canada/Atlantic", -4, -3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Canada/Central", -6, -5);
            JavaTZ.Add(javaTZ);
            // Canada/East-Saskatchewan, and Canada/Saskatchewan below, get -6 and -6, while
            // America/Regina and America/Swift_Current are map keys for Canada Central Standard
            // Time.
            javaTZ = new JavaTZNotFoundinTZDB("Canada/East-Saskatchewan", -6, -6);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Canada/Eastern", -5, -4);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Canada/Mountain", -7, -6);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Canada/Newfoundland", -3, 30, -2, -30);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Canada/Pacific", -8, -7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Canada/Saskatchewan", -6, -6);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Canada/Yukon", -8, -7);
            JavaTZ.Add(javaTZ);
            // Chile/Continental gets -4 and -3, while America/Santiago is mapped to Pacific SA
            // Standard Time. Chile/EasterIsland and Pacific/Easter share the same fallback values,
            // -6 and -5.
            javaTZ = new JavaTZNotFoundinTZDB("Chile/Continental", -4, -3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Chile/EasterIsland", -6, -5);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Cuba", -5, -4);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("EET", 2, 3);
            JavaTZ.Add(javaTZ);
            // EST is a fallback entry at -5 and -5, while EST5EDT is a map key for Eastern
            // Standard Time. The two short names differ in whether daylight rules can apply at
            // all.
            javaTZ = new JavaTZNotFoundinTZDB("EST", -5, -5);
            JavaTZ.Add(javaTZ);
            // Egypt gets 2 and 2 here, while Africa/Cairo is a map key for Egypt Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Egypt", 2, 2);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Eire", 0, 1);
            JavaTZ.Add(javaTZ);
            // The Etc aliases for zero offset resolve here. Etc/GMT itself is a map key, whose
            // value is the Windows ID UTC, so Etc/GMT and Etc/GMT+0 come back through different
            // members of LDSTZ.
            javaTZ = new JavaTZNotFoundinTZDB("Etc/GMT+0", 0, 0);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Etc/GMT0", 0, 0);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Etc/Greenwich", 0, 0);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Etc/UCT", 0, 0);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Etc/UTC", 0, 0);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Etc/Universal", 0, 0);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Etc/Zulu", 0, 0);
            JavaTZ.Add(javaTZ);
            // Europe/Belfast gets 0 and 1 here, while Europe/London is mapped to GMT Standard
            // Time, as are Europe/Dublin and Europe/Lisbon.
            javaTZ = new JavaTZNotFoundinTZDB("Europe/Belfast", 0, 1);
            JavaTZ.Add(javaTZ);
            // Europe/Nicosia is a fallback entry, while Asia/Nicosia is a map key for E. Europe
            // Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Europe/Nicosia", 2, 3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Europe/Tiraspol", 2, 3);
            JavaTZ.Add(javaTZ);
            // GB and GB-Eire, like Eire above, are short aliases with 0 and 1. None of them is a
            // map key.
            javaTZ = new JavaTZNotFoundinTZDB("GB", 0, 1);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("GB-Eire", 0, 1);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("GMT", 0, 0);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("GMT0", 0, 0);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Greenwich", 0, 0);
            JavaTZ.Add(javaTZ);
            // HST gets -10 and -10 here, while Pacific/Honolulu is a map key for Hawaiian Standard
            // Time. US/Hawaii further down is another fallback entry with the same values.
            javaTZ = new JavaTZNotFoundinTZDB("HST", -10, -10);
            JavaTZ.Add(javaTZ);
            // Hongkong resolves here, while Asia/Hong_Kong is a map key for China Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Hongkong", 8, 8);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Iceland", 0, 0);
            JavaTZ.Add(javaTZ);
            // Iran uses the four-argument form, with 3 h 30 min then 4 h 30 min, while Asia/Tehran
            // is a map key for Iran Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Iran", 3, 30, 4, 30);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Israel", 2, 3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Jamaica", -5, -5);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Japan", 9, 9);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Kwajalein", 12, 12);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Libya", 2, 2);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("MET", 1, 2);
            JavaTZ.Add(javaTZ);
            // MST and MST7MDT are fallback entries. The map's key is America/MST7MDT, which is a
            // different string from MST7MDT, so a bare MST7MDT resolves here with -7 and -6.
            javaTZ = new JavaTZNotFoundinTZDB("MST", -7, -7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("MST7MDT", -7, -6);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Mexico/BajaNorte", -8, -7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Mexico/BajaSur", -7, -6);
            JavaTZ.Add(javaTZ);
            // Mexico/General gets -6 and -5, while America/Mexico_City is a map key for Central
            // Standard Time (Mexico).
            javaTZ = new JavaTZNotFoundinTZDB("Mexico/General", -6, -5);
            JavaTZ.Add(javaTZ);
            // NZ gets 12 and 13, while Pacific/Auckland and the Antarctic McMurdo and South_Pole
            // names are map keys for New Zealand Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("NZ", 12, 13);
            JavaTZ.Add(javaTZ);
            // NZ-CHAT, and Pacific/Chatham below, use the four-argument form, with 12 h 45 min
            // then 13 h 45 min. Neither name is a map key.
            javaTZ = new JavaTZNotFoundinTZDB("NZ-CHAT", 12, 45, 13, 45);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Navajo", -7, -6);
            JavaTZ.Add(javaTZ);
            // PRC gets 8 and 8 here, while Asia/Shanghai is a map key for China Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("PRC", 8, 8);
            JavaTZ.Add(javaTZ);
            // PST is a fallback entry with -8 and -7, while PST8PDT is a map key for Pacific
            // Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("PST", -8, -7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Pacific/Chatham", 12, 45, 13, 45);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Pacific/Chuuk", 10, 10);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Pacific/Easter", -6, -5);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Pacific/Gambier", -9, -9);
            JavaTZ.Add(javaTZ);
            // Pacific/Kiritimati gets 14 and 14, the same as Etc/GMT-14 above. No map key carries
            // a 14-hour Windows zone.
            javaTZ = new JavaTZNotFoundinTZDB("Pacific/Kiritimati", 14, 14);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Pacific/Marquesas", -9, -30, -9, -30);
            JavaTZ.Add(javaTZ);
            // Pacific/Norfolk uses the four-argument form, 11 h 30 min for both values.
            javaTZ = new JavaTZNotFoundinTZDB("Pacific/Norfolk", 11, 30, 11, 30);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Pacific/Pitcairn", -8, -8);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Pacific/Pohnpei", 11, 11);
            JavaTZ.Add(javaTZ);
            // Pacific/Samoa, and US/Samoa below, get -11 and -11, while Pacific/Pago_Pago is a map
            // key for the Windows ID UTC-11.
            javaTZ = new JavaTZNotFoundinTZDB("Pacific/Samoa", -11, -11);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Pacific/Yap", 10, 10);
            JavaTZ.Add(javaTZ);
            // Poland gets 1 and 2 here, while Europe/Warsaw is mapped to Central European Standard
            // Time.
            javaTZ = new JavaTZNotFoundinTZDB("Poland", 1, 2);
            JavaTZ.Add(javaTZ);
            // Portugal gets 0 and 1, while Europe/Lisbon is a map key for GMT Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("Portugal", 0, 1);
            JavaTZ.Add(javaTZ);
            // ROK gets 9 and 9, while Asia/Seoul is mapped to Korea Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("ROK", 9, 9);
            JavaTZ.Add(javaTZ);
            // Singapore is a fallback entry, while Asia/Singapore is mapped to Singapore Standard
            // Time. Only the exact string decides which one a caller gets.
            javaTZ = new JavaTZNotFoundinTZDB("Singapore", 8, 8);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Turkey", 2, 3);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("UCT", 0, 0);
            JavaTZ.Add(javaTZ);
            // US/Alaska gets -9 and -8 here, while America/Anchorage and the other Alaskan keys
            // are mapped to Alaskan Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("US/Alaska", -9, -8);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("US/Aleutian", -10, -9);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("US/Arizona", -7, -7);
            JavaTZ.Add(javaTZ);
            // GetTimeSpanFromUSCentralTime reads this entry on every call. US/Central is not a map
            // key, so FindProperTZ falls through to it. Changing these values shifts every offset
            // that method returns, and removing the entry leaves that method reading a null
            // JavaTZ.
            javaTZ = new JavaTZNotFoundinTZDB("US/Central", -6, -5);
            JavaTZ.Add(javaTZ);
            // US/East-Indiana gets -5 and -4, while America/Indianapolis is a map key for US
            // Eastern Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("US/East-Indiana", -5, -4);
            JavaTZ.Add(javaTZ);
            // US/Eastern is a fallback entry, while America/New_York is mapped to Eastern Standard
            // Time. US/Eastern therefore gets a fixed offset in ConvertTime2TZ.
            javaTZ = new JavaTZNotFoundinTZDB("US/Eastern", -5, -4);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("US/Hawaii", -10, -10);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("US/Indiana-Starke", -6, -5);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("US/Michigan", -5, -4);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("US/Mountain", -7, -6);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("US/Pacific", -8, -7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("US/Pacific-New", -8, -7);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("US/Samoa", -11, -11);
            JavaTZ.Add(javaTZ);
            // UTC here is a name a caller may pass. It is not a map key; UTC appears in the map
            // only as the Windows ID value for Etc/GMT and America/Danmarkshavn. So a request for
            // UTC resolves to this fallback entry.
            javaTZ = new JavaTZNotFoundinTZDB("UTC", 0, 0);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Universal", 0, 0);
            JavaTZ.Add(javaTZ);
            // W-SU gets 4 and 4 here, while Europe/Moscow is a map key for Russian Standard Time.
            javaTZ = new JavaTZNotFoundinTZDB("W-SU", 4, 4);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("WET", 0, 1);
            JavaTZ.Add(javaTZ);
            javaTZ = new JavaTZNotFoundinTZDB("Zulu", 0, 0);
            JavaTZ.Add(javaTZ);
        }

        /// <summary>
        /// Searches JavaTZ from the front and returns the first entry whose TZName equals the
        /// argument, ignoring case under the current culture, or null when none does. It fills the
        /// list on first use, so callers never need to call BuildJavaTZ themselves. FindProperTZ
        /// calls it only after the Windows map lookup has missed.
        /// </summary>
        public static JavaTZNotFoundinTZDB FindJavaTZ(string timeZone) {
            // Emptiness is the only trigger for a build. A list that already holds any entry,
            // whether from an earlier build or from outside code, is searched as it stands.
            if (JavaTZ.Count == 0) {
                BuildJavaTZ();
            }

            foreach (JavaTZNotFoundinTZDB javaTZ in JavaTZ) {
                // string.Equals with a comparison type returns false when its argument is null, so
                // a null name passes every entry and the method returns null. Comparing under the
                // current culture lets the same input match or miss depending on the thread's
                // culture. GetTZIndex, by contrast, uses the invariant culture.
                if (javaTZ.TZName.Equals(timeZone, StringComparison.CurrentCultureIgnoreCase)) {
                    return javaTZ;
                }
            }

            // Null means no fallback entry carries the name. FindProperTZ checks for it before
            // assigning, while GetTimeSpanFromUSCentralTime takes the US/Central entry as given.
            return null;
        }

        /// <summary>
        /// Turns a name into an LDSTZ in two stages. A case-sensitive key lookup in the Windows
        /// map, on success, loads the system TimeZoneInfo into WinTZ. Only on a miss does the
        /// case-insensitive fallback search run and set JavaTZ. This method assigns at most one of
        /// the two, and a name found in neither leaves both untouched.
        /// </summary>
        public static LDSTZ FindProperTZ(string timeZone) {
            // A new LDSTZ is created on every call, so no result is shared between callers, and
            // the object is returned even when nothing matched.
            LDSTZ ldstz = new LDSTZ();
            // The empty-string start value is never read: TryGetValue always writes the out
            // argument, setting it to null on a miss.
            string winTZS = string.Empty;

            // The map's emptiness gates both builds. BuildTimeZones4UI is called here only for its
            // side effect of filling the shared TimeZones list; its return value is dropped, and
            // it does nothing if that list is already filled.
            if (TZDatabase2WindowsTZMap.Count == 0) {
                BuildTZ2WindowsTZMapping();
                BuildTimeZones4UI();
            }

            // The dictionary uses its default ordinal, case-sensitive comparer. america/chicago
            // therefore misses the map and falls through to the fallback list, where case is
            // ignored. A null name throws ArgumentNullException here instead of reaching
            // FindJavaTZ.
            if (TZDatabase2WindowsTZMap.TryGetValue(timeZone, out winTZS)) {
                // The mapped value must be a time zone ID present on the running system.
                // FindSystemTimeZoneById throws TimeZoneNotFoundException when it is not, and that
                // exception reaches the caller rather than falling back to the JavaTZ list.
                ldstz.WinTZ = TimeZoneInfo.FindSystemTimeZoneById(winTZS);
            } else {
                // Reached only on a map miss, so a name present in both tables always resolves to
                // the Windows zone, and this method never reaches its fallback entry.
                JavaTZNotFoundinTZDB javaTZ = FindJavaTZ(timeZone);
                // Without a match, JavaTZ stays as the new LDSTZ had it, and the method still
                // returns that object rather than null.
                if (javaTZ != null) {
                    ldstz.JavaTZ = javaTZ;
                }
            }

            return ldstz;
        }

        /// <summary>
        /// Keys are tz-style names and values are Windows time zone IDs that FindProperTZ passes to
        /// FindSystemTimeZoneById. The map is created empty with the default comparer, so keys
        /// compare case-sensitively. FindProperTZ fills it through BuildTZ2WindowsTZMapping the
        /// first time it finds the map empty.
        /// </summary>
        public static Dictionary<string, string> TZDatabase2WindowsTZMap = new Dictionary<string, string>();

        /// <summary>
        /// Writes every key through the indexer, which adds a missing key and replaces the value of
        /// one already present. Unlike BuildJavaTZ, running this twice leaves the same keys and
        /// count. The order of the lines has no effect on lookups, since a dictionary is searched
        /// by key rather than by position.
        /// </summary>
        public static void BuildTZ2WindowsTZMapping() {
            // Several keys can share one Windows ID, as Sydney and Melbourne do here. Each then
            // resolves to the same system zone, and the value must match the system's ID character
            // for character, spaces and punctuation included.
            TZDatabase2WindowsTZMap[@"Australia/Darwin"] = "AUS Central Standard Time";
            TZDatabase2WindowsTZMap[@"Australia/Sydney"] = "AUS Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"Australia/Melbourne"] = "AUS Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Kabul"] = "Afghanistan Standard Time";
            TZDatabase2WindowsTZMap[@"America/Anchorage"] = "Alaskan Standard Time";
            TZDatabase2WindowsTZMap[@"America/Juneau"] = "Alaskan Standard Time";
            TZDatabase2WindowsTZMap[@"America/Nome"] = "Alaskan Standard Time";
            TZDatabase2WindowsTZMap[@"America/Sitka"] = "Alaskan Standard Time";
            TZDatabase2WindowsTZMap[@"America/Yakutat"] = "Alaskan Standard Time";
            // Asia/Riyadh is written here and again a few lines down with the same value. Through
            // the indexer the second write simply replaces the first, so the map holds a single
            // Asia/Riyadh key and no exception is raised, as Dictionary.Add would raise. The
            // repeated Mogadishu, Reykjavik, Magadan and Anadyr lines below behave the same way.
            TZDatabase2WindowsTZMap[@"Asia/Riyadh"] = "Arab Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Bahrain"] = "Arab Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Kuwait"] = "Arab Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Qatar"] = "Arab Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Riyadh"] = "Arab Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Aden"] = "Arab Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Dubai"] = "Arabian Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Muscat"] = "Arabian Standard Time";
            // Fixed Etc names such as Etc/GMT-4 are mapped to the same Windows zones as cities.
            // Through ConvertTime2TZ they then follow whatever rules that Windows zone carries,
            // not a fixed offset.
            TZDatabase2WindowsTZMap[@"Etc/GMT-4"] = "Arabian Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Baghdad"] = "Arabic Standard Time";
            // America/Buenos_Aires is a map key here, while America/Argentina/Buenos_Aires
            // resolves through the fallback list. The two names can therefore yield a WinTZ and a
            // JavaTZ respectively.
            TZDatabase2WindowsTZMap[@"America/Buenos_Aires"] = "Argentina Standard Time";
            TZDatabase2WindowsTZMap[@"America/Argentina/La_Rioja"] = "Argentina Standard Time";
            TZDatabase2WindowsTZMap[@"America/Argentina/Rio_Gallegos"] = "Argentina Standard Time";
            TZDatabase2WindowsTZMap[@"America/Argentina/Salta"] = "Argentina Standard Time";
            TZDatabase2WindowsTZMap[@"America/Argentina/San_Juan"] = "Argentina Standard Time";
            TZDatabase2WindowsTZMap[@"America/Argentina/San_Luis"] = "Argentina Standard Time";
            TZDatabase2WindowsTZMap[@"America/Argentina/Tucuman"] = "Argentina Standard Time";
            TZDatabase2WindowsTZMap[@"America/Argentina/Ushuaia"] = "Argentina Standard Time";
            TZDatabase2WindowsTZMap[@"America/Catamarca"] = "Argentina Standard Time";
            TZDatabase2WindowsTZMap[@"America/Cordoba"] = "Argentina Standard Time";
            TZDatabase2WindowsTZMap[@"America/Jujuy"] = "Argentina Standard Time";
            TZDatabase2WindowsTZMap[@"America/Mendoza"] = "Argentina Standard Time";
            // America/Bermuda is a map key for Atlantic Standard Time, while Atlantic/Bermuda is
            // handled in the fallback list.
            TZDatabase2WindowsTZMap[@"America/Halifax"] = "Atlantic Standard Time";
            TZDatabase2WindowsTZMap[@"America/Bermuda"] = "Atlantic Standard Time";
            TZDatabase2WindowsTZMap[@"America/Glace_Bay"] = "Atlantic Standard Time";
            TZDatabase2WindowsTZMap[@"America/Goose_Bay"] = "Atlantic Standard Time";
            TZDatabase2WindowsTZMap[@"America/Moncton"] = "Atlantic Standard Time";
            TZDatabase2WindowsTZMap[@"America/Thule"] = "Atlantic Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Baku"] = "Azerbaijan Standard Time";
            TZDatabase2WindowsTZMap[@"Atlantic/Azores"] = "Azores Standard Time";
            TZDatabase2WindowsTZMap[@"America/Scoresbysund"] = "Azores Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Dhaka"] = "Bangladesh Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Thimphu"] = "Bangladesh Standard Time";
            TZDatabase2WindowsTZMap[@"America/Regina"] = "Canada Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/Swift_Current"] = "Canada Central Standard Time";
            TZDatabase2WindowsTZMap[@"Atlantic/Cape_Verde"] = "Cape Verde Standard Time";
            // Etc/GMT+1 maps to Cape Verde Standard Time. The plus sign in Etc names stands for a
            // negative offset here as well, the same convention the fallback entries follow.
            TZDatabase2WindowsTZMap[@"Etc/GMT+1"] = "Cape Verde Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Yerevan"] = "Caucasus Standard Time";
            TZDatabase2WindowsTZMap[@"Australia/Adelaide"] = "Cen. Australia Standard Time";
            TZDatabase2WindowsTZMap[@"Australia/Broken_Hill"] = "Cen. Australia Standard Time";
            TZDatabase2WindowsTZMap[@"America/Guatemala"] = "Central America Standard Time";
            TZDatabase2WindowsTZMap[@"America/Belize"] = "Central America Standard Time";
            TZDatabase2WindowsTZMap[@"America/Costa_Rica"] = "Central America Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Galapagos"] = "Central America Standard Time";
            TZDatabase2WindowsTZMap[@"America/Tegucigalpa"] = "Central America Standard Time";
            TZDatabase2WindowsTZMap[@"America/Managua"] = "Central America Standard Time";
            TZDatabase2WindowsTZMap[@"America/El_Salvador"] = "Central America Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT+6"] = "Central America Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Almaty"] = "Central Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Antarctica/Vostok"] = "Central Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Indian/Chagos"] = "Central Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Bishkek"] = "Central Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Qyzylorda"] = "Central Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT-6"] = "Central Asia Standard Time";
            TZDatabase2WindowsTZMap[@"America/Cuiaba"] = "Central Brazilian Standard Time";
            TZDatabase2WindowsTZMap[@"America/Campo_Grande"] = "Central Brazilian Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Budapest"] = "Central Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Tirane"] = "Central Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Prague"] = "Central Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Podgorica"] = "Central Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Belgrade"] = "Central Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Ljubljana"] = "Central Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Bratislava"] = "Central Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Warsaw"] = "Central European Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Sarajevo"] = "Central European Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Zagreb"] = "Central European Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Skopje"] = "Central European Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Guadalcanal"] = "Central Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Antarctica/Macquarie"] = "Central Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Ponape"] = "Central Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Kosrae"] = "Central Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Noumea"] = "Central Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Efate"] = "Central Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT-11"] = "Central Pacific Standard Time";
            // America/Chicago and the other Central keys reach Central Standard Time through the
            // map. GetTimeSpanFromUSCentralTime does not take this path: it asks for US/Central,
            // which is not a key, and reads the fallback entry instead.
            TZDatabase2WindowsTZMap[@"America/Chicago"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/Winnipeg"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/Rainy_River"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/Rankin_Inlet"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/Resolute"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/Matamoros"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/Indiana/Knox"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/Indiana/Tell_City"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/Menominee"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/North_Dakota/Beulah"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/North_Dakota/Center"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"America/North_Dakota/New_Salem"] = "Central Standard Time";
            // CST6CDT and CST are both short keys for Central Standard Time, so unlike EST and
            // PST, which resolve in the fallback list, CST resolves to a Windows zone.
            TZDatabase2WindowsTZMap[@"CST6CDT"] = "Central Standard Time";
            TZDatabase2WindowsTZMap[@"CST"] = "Central Standard Time";
            // IDs carrying a parenthesised suffix, such as Central Standard Time (Mexico), are
            // distinct system IDs; the full text including the suffix is what
            // FindSystemTimeZoneById must find.
            TZDatabase2WindowsTZMap[@"America/Mexico_City"] = "Central Standard Time (Mexico)";
            TZDatabase2WindowsTZMap[@"America/Bahia_Banderas"] = "Central Standard Time (Mexico)";
            TZDatabase2WindowsTZMap[@"America/Cancun"] = "Central Standard Time (Mexico)";
            TZDatabase2WindowsTZMap[@"America/Merida"] = "Central Standard Time (Mexico)";
            TZDatabase2WindowsTZMap[@"America/Monterrey"] = "Central Standard Time (Mexico)";
            TZDatabase2WindowsTZMap[@"Asia/Shanghai"] = "China Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Chongqing"] = "China Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Harbin"] = "China Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Kashgar"] = "China Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Urumqi"] = "China Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Hong_Kong"] = "China Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Macau"] = "China Standard Time";
            // Etc/GMT+12 maps to Dateline Standard Time, the most negative of the Etc keys here;
            // Etc/GMT-12 below maps to UTC+12.
            TZDatabase2WindowsTZMap[@"Etc/GMT+12"] = "Dateline Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Nairobi"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Antarctica/Syowa"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Djibouti"] = "E. Africa Standard Time";
            // Africa/Asmera is the map spelling; Africa/Asmara resolves in the fallback list.
            TZDatabase2WindowsTZMap[@"Africa/Asmera"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Addis_Ababa"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Indian/Comoro"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Indian/Antananarivo"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Khartoum"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Mogadishu"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Juba"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Dar_es_Salaam"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Kampala"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Mogadishu"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Indian/Mayotte"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT-3"] = "E. Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Australia/Brisbane"] = "E. Australia Standard Time";
            TZDatabase2WindowsTZMap[@"Australia/Lindeman"] = "E. Australia Standard Time";
            // Asia/Nicosia is mapped to E. Europe Standard Time, while Europe/Nicosia is handled
            // by the fallback list.
            TZDatabase2WindowsTZMap[@"Asia/Nicosia"] = "E. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"America/Sao_Paulo"] = "E. South America Standard Time";
            TZDatabase2WindowsTZMap[@"America/New_York"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Nassau"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Toronto"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Iqaluit"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Montreal"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Nipigon"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Pangnirtung"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Thunder_Bay"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Grand_Turk"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Indiana/Petersburg"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Indiana/Vincennes"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Indiana/Winamac"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Kentucky/Monticello"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Louisville"] = "Eastern Standard Time";
            // EST5EDT is a map key for Eastern Standard Time, while EST alone is a fallback entry
            // with a fixed -5.
            TZDatabase2WindowsTZMap[@"EST5EDT"] = "Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Cairo"] = "Egypt Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Gaza"] = "Egypt Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Hebron"] = "Egypt Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Yekaterinburg"] = "Ekaterinburg Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Kiev"] = "FLE Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Mariehamn"] = "FLE Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Sofia"] = "FLE Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Tallinn"] = "FLE Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Helsinki"] = "FLE Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Vilnius"] = "FLE Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Riga"] = "FLE Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Simferopol"] = "FLE Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Uzhgorod"] = "FLE Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Zaporozhye"] = "FLE Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Fiji"] = "Fiji Standard Time";
            // Europe/London, Europe/Dublin, Europe/Lisbon and the Channel Island names share GMT
            // Standard Time. The aliases GB, GB-Eire, Eire and Europe/Belfast are not keys and
            // resolve in the fallback list.
            TZDatabase2WindowsTZMap[@"Europe/London"] = "GMT Standard Time";
            TZDatabase2WindowsTZMap[@"Atlantic/Canary"] = "GMT Standard Time";
            TZDatabase2WindowsTZMap[@"Atlantic/Faeroe"] = "GMT Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Guernsey"] = "GMT Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Dublin"] = "GMT Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Isle_of_Man"] = "GMT Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Jersey"] = "GMT Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Lisbon"] = "GMT Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Madeira"] = "GMT Standard Time";
            // These E. Europe lines sit among the GMT group but behave no differently. Only the
            // key decides a lookup, so where a line sits in this method has no effect.
            TZDatabase2WindowsTZMap[@"Europe/Bucharest"] = "E. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Athens"] = "E. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Chisinau"] = "E. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Tbilisi"] = "Georgian Standard Time";
            TZDatabase2WindowsTZMap[@"America/Godthab"] = "Greenland Standard Time";
            TZDatabase2WindowsTZMap[@"Atlantic/Reykjavik"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Ouagadougou"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Abidjan"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/El_Aaiun"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Accra"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Banjul"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Conakry"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Bissau"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Atlantic/Reykjavik"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Monrovia"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Bamako"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Nouakchott"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Atlantic/St_Helena"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Freetown"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Dakar"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Sao_Tome"] = "Greenwich Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Lome"] = "Greenwich Standard Time";
            // Pacific/Honolulu and several other Pacific names share Hawaiian Standard Time with
            // Etc/GMT+10. HST and US/Hawaii, by contrast, resolve to fixed fallback entries.
            TZDatabase2WindowsTZMap[@"Pacific/Honolulu"] = "Hawaiian Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Rarotonga"] = "Hawaiian Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Tahiti"] = "Hawaiian Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Fakaofo"] = "Hawaiian Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Johnston"] = "Hawaiian Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT+10"] = "Hawaiian Standard Time";
            // Asia/Calcutta is the map spelling for India Standard Time; Asia/Kolkata and IST are
            // fallback entries.
            TZDatabase2WindowsTZMap[@"Asia/Calcutta"] = "India Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Tehran"] = "Iran Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Jerusalem"] = "Israel Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Amman"] = "Jordan Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Kaliningrad"] = "Kaliningrad Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Minsk"] = "Kaliningrad Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Seoul"] = "Korea Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Pyongyang"] = "Korea Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Magadan"] = "Magadan Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Anadyr"] = "Magadan Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Magadan"] = "Magadan Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Anadyr"] = "Magadan Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/C"] = "Magadan Standard Time";
            TZDatabase2WindowsTZMap[@"Indian/Mauritius"] = "Mauritius Standard Time";
            TZDatabase2WindowsTZMap[@"Indian/Reunion"] = "Mauritius Standard Time";
            TZDatabase2WindowsTZMap[@"Indian/Mahe"] = "Mauritius Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Beirut"] = "Middle East Standard Time";
            TZDatabase2WindowsTZMap[@"America/Montevideo"] = "Montevideo Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Casablanca"] = "Morocco Standard Time";
            TZDatabase2WindowsTZMap[@"America/Denver"] = "Mountain Standard Time";
            TZDatabase2WindowsTZMap[@"America/Edmonton"] = "Mountain Standard Time";
            TZDatabase2WindowsTZMap[@"America/Cambridge_Bay"] = "Mountain Standard Time";
            TZDatabase2WindowsTZMap[@"America/Inuvik"] = "Mountain Standard Time";
            TZDatabase2WindowsTZMap[@"America/Yellowknife"] = "Mountain Standard Time";
            TZDatabase2WindowsTZMap[@"America/Ojinaga"] = "Mountain Standard Time";
            TZDatabase2WindowsTZMap[@"America/Boise"] = "Mountain Standard Time";
            TZDatabase2WindowsTZMap[@"America/Shiprock"] = "Mountain Standard Time";
            // The key here is America/MST7MDT, so a request for the bare MST7MDT misses the map
            // and resolves in the fallback list.
            TZDatabase2WindowsTZMap[@"America/MST7MDT"] = "Mountain Standard Time";
            TZDatabase2WindowsTZMap[@"America/Chihuahua"] = "Mountain Standard Time (Mexico)";
            TZDatabase2WindowsTZMap[@"America/Mazatlan"] = "Mountain Standard Time (Mexico)";
            TZDatabase2WindowsTZMap[@"Asia/Rangoon"] = "Myanmar Standard Time";
            TZDatabase2WindowsTZMap[@"Indian/Cocos"] = "Myanmar Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Novosibirsk"] = "N. Central Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Novokuznetsk"] = "N. Central Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Omsk"] = "N. Central Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Windhoek"] = "Namibia Standard Time";
            // Asia/Katmandu is the map spelling for Nepal Standard Time; Asia/Kathmandu is a
            // fallback entry.
            TZDatabase2WindowsTZMap[@"Asia/Katmandu"] = "Nepal Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Auckland"] = "New Zealand Standard Time";
            TZDatabase2WindowsTZMap[@"Antarctica/South_Pole"] = "New Zealand Standard Time";
            TZDatabase2WindowsTZMap[@"Antarctica/McMurdo"] = "New Zealand Standard Time";
            // America/St_Johns is mapped to Newfoundland Standard Time, while Canada/Newfoundland
            // is handled by the fallback list.
            TZDatabase2WindowsTZMap[@"America/St_Johns"] = "Newfoundland Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Irkutsk"] = "North Asia East Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Krasnoyarsk"] = "North Asia Standard Time";
            TZDatabase2WindowsTZMap[@"America/Santiago"] = "Pacific SA Standard Time";
            TZDatabase2WindowsTZMap[@"Antarctica/Palmer"] = "Pacific SA Standard Time";
            TZDatabase2WindowsTZMap[@"America/Los_Angeles"] = "Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Vancouver"] = "Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Dawson"] = "Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Whitehorse"] = "Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Tijuana"] = "Pacific Standard Time";
            // PST8PDT is a map key for Pacific Standard Time, while PST is a fallback entry.
            TZDatabase2WindowsTZMap[@"PST8PDT"] = "Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Santa_Isabel"] = "Pacific Standard Time (Mexico)";
            TZDatabase2WindowsTZMap[@"Asia/Karachi"] = "Pakistan Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Paris"] = "Romance Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Brussels"] = "Romance Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Copenhagen"] = "Romance Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Madrid"] = "Romance Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Ceuta"] = "Romance Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Moscow"] = "Russian Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Samara"] = "Russian Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Volgograd"] = "Russian Standard Time";
            TZDatabase2WindowsTZMap[@"America/Cayenne"] = "SA Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Fortaleza"] = "SA Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Araguaina"] = "SA Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Belem"] = "SA Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Maceio"] = "SA Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Recife"] = "SA Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Santarem"] = "SA Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Paramaribo"] = "SA Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT+3"] = "SA Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Bogota"] = "SA Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Coral_Harbour"] = "SA Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Guayaquil"] = "SA Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Port-au-Prince"] = "SA Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Jamaica"] = "SA Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Cayman"] = "SA Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Panama"] = "SA Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/Lima"] = "SA Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT+5"] = "SA Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"America/La_Paz"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Antigua"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Anguilla"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Aruba"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Barbados"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/St_Barthelemy"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Manaus"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Boa_Vista"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Eirunepe"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Porto_Velho"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Rio_Branco"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Blanc-Sablon"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Curacao"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Dominica"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Santo_Domingo"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Grenada"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Guadeloupe"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Guyana"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/St_Kitts"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/St_Lucia"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Marigot"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Martinique"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Montserrat"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Puerto_Rico"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Port_of_Spain"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/St_Vincent"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/Tortola"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"America/St_Thomas"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT+4"] = "SA Western Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Bangkok"] = "SE Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Antarctica/Davis"] = "SE Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Indian/Christmas"] = "SE Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Jakarta"] = "SE Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Pontianak"] = "SE Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Phnom_Penh"] = "SE Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Vientiane"] = "SE Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Hovd"] = "SE Asia Standard Time";
            // Asia/Saigon is mapped to SE Asia Standard Time, while Asia/Ho_Chi_Minh is a fallback
            // entry.
            TZDatabase2WindowsTZMap[@"Asia/Saigon"] = "SE Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT-7"] = "SE Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Apia"] = "Samoa Standard Time";
            // Asia/Singapore and the other keys here share Singapore Standard Time; the bare
            // Singapore alias is a fallback entry.
            TZDatabase2WindowsTZMap[@"Asia/Singapore"] = "Singapore Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Brunei"] = "Singapore Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Makassar"] = "Singapore Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Kuala_Lumpur"] = "Singapore Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Kuching"] = "Singapore Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Manila"] = "Singapore Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT-8"] = "Singapore Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Johannesburg"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Bujumbura"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Gaborone"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Lubumbashi"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Maseru"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Tripoli"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Blantyre"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Maputo"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Kigali"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Mbabane"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Lusaka"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Harare"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT-2"] = "South Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Colombo"] = "Sri Lanka Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Damascus"] = "Syria Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Taipei"] = "Taipei Standard Time";
            TZDatabase2WindowsTZMap[@"Australia/Hobart"] = "Tasmania Standard Time";
            TZDatabase2WindowsTZMap[@"Australia/Currie"] = "Tasmania Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Tokyo"] = "Tokyo Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Jayapura"] = "Tokyo Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Palau"] = "Tokyo Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Dili"] = "Tokyo Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT-9"] = "Tokyo Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Tongatapu"] = "Tonga Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Enderbury"] = "Tonga Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT-13"] = "Tonga Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Istanbul"] = "Turkey Standard Time";
            TZDatabase2WindowsTZMap[@"America/Indianapolis"] = "US Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Indiana/Marengo"] = "US Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Indiana/Vevay"] = "US Eastern Standard Time";
            TZDatabase2WindowsTZMap[@"America/Phoenix"] = "US Mountain Standard Time";
            // This key is a regular string literal rather than a verbatim one. It contains no
            // escape sequences, so the key text is the same either way.
            TZDatabase2WindowsTZMap["America/Dawson_Creek"] = "US Mountain Standard Time";
            TZDatabase2WindowsTZMap[@"America/Hermosillo"] = "US Mountain Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT+7"] = "US Mountain Standard Time";
            // The value UTC is a Windows time zone ID, not a key. A caller passing UTC as a name
            // misses the map and reaches the fallback entry of that name.
            TZDatabase2WindowsTZMap[@"Etc/GMT"] = "UTC";
            TZDatabase2WindowsTZMap[@"America/Danmarkshavn"] = "UTC";
            // The values UTC+12, UTC-02 and UTC-11 below are Windows IDs made of letters and
            // signs. They must match the system IDs exactly, like every other value here.
            TZDatabase2WindowsTZMap[@"Etc/GMT-12"] = "UTC+12";
            TZDatabase2WindowsTZMap[@"Pacific/Tarawa"] = "UTC+12";
            TZDatabase2WindowsTZMap[@"Pacific/Majuro"] = "UTC+12";
            TZDatabase2WindowsTZMap[@"Pacific/Kwajalein"] = "UTC+12";
            TZDatabase2WindowsTZMap[@"Pacific/Nauru"] = "UTC+12";
            TZDatabase2WindowsTZMap[@"Pacific/Funafuti"] = "UTC+12";
            TZDatabase2WindowsTZMap[@"Pacific/Wake"] = "UTC+12";
            TZDatabase2WindowsTZMap[@"Pacific/Wallis"] = "UTC+12";
            TZDatabase2WindowsTZMap[@"Etc/GMT+2"] = "UTC-02";
            TZDatabase2WindowsTZMap[@"America/Noronha"] = "UTC-02";
            TZDatabase2WindowsTZMap[@"Atlantic/South_Georgia"] = "UTC-02";
            TZDatabase2WindowsTZMap[@"Etc/GMT+11"] = "UTC-11";
            TZDatabase2WindowsTZMap[@"Pacific/Pago_Pago"] = "UTC-11";
            TZDatabase2WindowsTZMap[@"Pacific/Niue"] = "UTC-11";
            TZDatabase2WindowsTZMap[@"Pacific/Midway"] = "UTC-11";
            // Asia/Ulaanbaatar and Asia/Choibalsan share Ulaanbaatar Standard Time; the spelling
            // Asia/Ulan_Bator is a fallback entry.
            TZDatabase2WindowsTZMap[@"Asia/Ulaanbaatar"] = "Ulaanbaatar Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Choibalsan"] = "Ulaanbaatar Standard Time";
            TZDatabase2WindowsTZMap[@"America/Caracas"] = "Venezuela Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Vladivostok"] = "Vladivostok Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Sakhalin"] = "Vladivostok Standard Time";
            TZDatabase2WindowsTZMap[@"Australia/Perth"] = "W. Australia Standard Time";
            TZDatabase2WindowsTZMap[@"Antarctica/Casey"] = "W. Australia Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Lagos"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Luanda"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Porto-Novo"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Kinshasa"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Bangui"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Brazzaville"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Douala"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Algiers"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Libreville"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Malabo"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Niamey"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Ndjamena"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Africa/Tunis"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT-1"] = "W. Central Africa Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Berlin"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Andorra"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Vienna"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Zurich"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Gibraltar"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Rome"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Vaduz"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Luxembourg"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Monaco"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Malta"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Amsterdam"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Oslo"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Stockholm"] = "W. Europe Standard Time";
            // Arctic/Longyearbyen shares W. Europe Standard Time with the continental names here,
            // while Atlantic/Jan_Mayen is a fallback entry.
            TZDatabase2WindowsTZMap[@"Arctic/Longyearbyen"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/San_Marino"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Europe/Vatican"] = "W. Europe Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Tashkent"] = "West Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Antarctica/Mawson"] = "West Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Oral"] = "West Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Aqtau"] = "West Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Aqtobe"] = "West Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Indian/Maldives"] = "West Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Indian/Kerguelen"] = "West Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Dushanbe"] = "West Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Ashgabat"] = "West Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Samarkand"] = "West Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT-5"] = "West Asia Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Port_Moresby"] = "West Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Antarctica/DumontDUrville"] = "West Pacific Standard Time";
            // Pacific/Truk is mapped to West Pacific Standard Time, while Pacific/Chuuk is a
            // fallback entry.
            TZDatabase2WindowsTZMap[@"Pacific/Truk"] = "West Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Guam"] = "West Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Pacific/Saipan"] = "West Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Etc/GMT-10"] = "West Pacific Standard Time";
            TZDatabase2WindowsTZMap[@"Asia/Yakutsk"] = "Yakutsk Standard Time";
        }

        /// <summary>
        /// Produces the UI display names in the same order as TimeZones, building them only once.
        /// The names come from MyTimeZone.TZName, so each position matches the MyTimeZone at the
        /// same index and the index GetTZIndex returns.
        /// </summary>
        public static List<string> BuildTimeZoneStrings4Ui() {
            // The list is rebuilt only when null or empty. If anything is already in it, it is
            // returned as it stands, even if it no longer lines up with TimeZones.
            if (TimeZoneStrings == null || TimeZoneStrings.Count == 0) {
                // A fresh list replaces the field, so a null field is repaired. A caller still
                // holding the earlier empty list does not see it filled.
                TimeZoneStrings = new List<string>();

                // BuildTimeZones4UI fills the shared TimeZones list if needed and returns it, so
                // this loop also prepares the list that GetTZIndex searches.
                foreach (MyTimeZone tz in BuildTimeZones4UI()) {
                    TimeZoneStrings.Add(tz.TZName);
                }
            }
            // The shared list itself is returned, not a copy, so a caller that adds or removes
            // items changes what every later caller receives.
            return TimeZoneStrings;
        }

        /// <summary>
        /// Cache for BuildTimeZoneStrings4Ui. It starts empty, so the first call fills it.
        /// </summary>
        public static List<string> TimeZoneStrings = new List<string>();

        /// <summary>
        /// Fills the shared TimeZones list with one MyTimeZone per offered name, passing the same
        /// string as both constructor arguments, and returns that list. The names are laid out in
        /// character-code order, which is why Etc/GMT+10 comes before Etc/GMT+2. Inserting or
        /// removing a name shifts every later index that GetTZIndex and TimeZoneStrings report.
        /// </summary>
        public static List<MyTimeZone> BuildTimeZones4UI() {
            // Work happens only on the first call, or after the list has been emptied.
            // FindProperTZ, BuildTimeZoneStrings4Ui and GetTZIndex all reach this method, and
            // whichever runs first does the build.
            if (TimeZones == null || TimeZones.Count == 0) {
                TimeZones = new List<MyTimeZone>();

                // The list offers more names than the two lookup tables cover. ACT resolves
                // through the fallback list, but names such as AGT, AST and BET match neither a
                // map key nor a fallback entry, so FindProperTZ returns an LDSTZ with nothing
                // assigned for them.
                MyTimeZone tz = new MyTimeZone(@"ACT", @"ACT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"AET", @"AET");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"AGT", @"AGT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"ART", @"ART");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"AST", @"AST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Abidjan", @"Africa/Abidjan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Accra", @"Africa/Accra");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Addis_Ababa", @"Africa/Addis_Ababa");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Algiers", @"Africa/Algiers");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Asmara", @"Africa/Asmara");
                TimeZones.Add(tz);
                // Both Africa/Asmara and Africa/Asmera are offered. The first resolves in the
                // fallback list, the second through the Windows map.
                tz = new MyTimeZone(@"Africa/Asmera", @"Africa/Asmera");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Bamako", @"Africa/Bamako");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Bangui", @"Africa/Bangui");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Banjul", @"Africa/Banjul");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Bissau", @"Africa/Bissau");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Blantyre", @"Africa/Blantyre");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Brazzaville", @"Africa/Brazzaville");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Bujumbura", @"Africa/Bujumbura");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Cairo", @"Africa/Cairo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Casablanca", @"Africa/Casablanca");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Ceuta", @"Africa/Ceuta");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Conakry", @"Africa/Conakry");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Dakar", @"Africa/Dakar");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Dar_es_Salaam", @"Africa/Dar_es_Salaam");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Djibouti", @"Africa/Djibouti");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Douala", @"Africa/Douala");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/El_Aaiun", @"Africa/El_Aaiun");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Freetown", @"Africa/Freetown");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Gaborone", @"Africa/Gaborone");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Harare", @"Africa/Harare");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Johannesburg", @"Africa/Johannesburg");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Juba", @"Africa/Juba");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Kampala", @"Africa/Kampala");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Khartoum", @"Africa/Khartoum");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Kigali", @"Africa/Kigali");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Kinshasa", @"Africa/Kinshasa");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Lagos", @"Africa/Lagos");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Libreville", @"Africa/Libreville");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Lome", @"Africa/Lome");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Luanda", @"Africa/Luanda");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Lubumbashi", @"Africa/Lubumbashi");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Lusaka", @"Africa/Lusaka");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Malabo", @"Africa/Malabo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Maputo", @"Africa/Maputo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Maseru", @"Africa/Maseru");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Mbabane", @"Africa/Mbabane");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Mogadishu", @"Africa/Mogadishu");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Monrovia", @"Africa/Monrovia");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Nairobi", @"Africa/Nairobi");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Ndjamena", @"Africa/Ndjamena");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Niamey", @"Africa/Niamey");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Nouakchott", @"Africa/Nouakchott");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Ouagadougou", @"Africa/Ouagadougou");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Porto-Novo", @"Africa/Porto-Novo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Sao_Tome", @"Africa/Sao_Tome");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Timbuktu", @"Africa/Timbuktu");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Tripoli", @"Africa/Tripoli");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Tunis", @"Africa/Tunis");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Africa/Windhoek", @"Africa/Windhoek");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Adak", @"America/Adak");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Anchorage", @"America/Anchorage");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Anguilla", @"America/Anguilla");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Antigua", @"America/Antigua");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Araguaina", @"America/Araguaina");
                TimeZones.Add(tz);
                // The America/Argentina names offered here resolve through both tables.
                // Buenos_Aires, Catamarca, ComodRivadavia, Cordoba, Jujuy and Mendoza go to fixed
                // fallback entries; the remaining sub-names go to Argentina Standard Time.
                tz = new MyTimeZone(@"America/Argentina/Buenos_Aires", @"America/Argentina/Buenos_Aires");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/Catamarca", @"America/Argentina/Catamarca");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/ComodRivadavia", @"America/Argentina/ComodRivadavia");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/Cordoba", @"America/Argentina/Cordoba");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/Jujuy", @"America/Argentina/Jujuy");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/La_Rioja", @"America/Argentina/La_Rioja");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/Mendoza", @"America/Argentina/Mendoza");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/Rio_Gallegos", @"America/Argentina/Rio_Gallegos");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/Salta", @"America/Argentina/Salta");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/San_Juan", @"America/Argentina/San_Juan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/San_Luis", @"America/Argentina/San_Luis");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/Tucuman", @"America/Argentina/Tucuman");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Argentina/Ushuaia", @"America/Argentina/Ushuaia");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Aruba", @"America/Aruba");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Asuncion", @"America/Asuncion");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Atikokan", @"America/Atikokan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Atka", @"America/Atka");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Bahia", @"America/Bahia");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Bahia_Banderas", @"America/Bahia_Banderas");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Barbados", @"America/Barbados");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Belem", @"America/Belem");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Belize", @"America/Belize");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Blanc-Sablon", @"America/Blanc-Sablon");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Boa_Vista", @"America/Boa_Vista");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Bogota", @"America/Bogota");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Boise", @"America/Boise");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Buenos_Aires", @"America/Buenos_Aires");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Cambridge_Bay", @"America/Cambridge_Bay");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Campo_Grande", @"America/Campo_Grande");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Cancun", @"America/Cancun");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Caracas", @"America/Caracas");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Catamarca", @"America/Catamarca");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Cayenne", @"America/Cayenne");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Cayman", @"America/Cayman");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Chicago", @"America/Chicago");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Chihuahua", @"America/Chihuahua");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Coral_Harbour", @"America/Coral_Harbour");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Cordoba", @"America/Cordoba");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Costa_Rica", @"America/Costa_Rica");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Creston", @"America/Creston");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Cuiaba", @"America/Cuiaba");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Curacao", @"America/Curacao");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Danmarkshavn", @"America/Danmarkshavn");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Dawson", @"America/Dawson");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Dawson_Creek", @"America/Dawson_Creek");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Denver", @"America/Denver");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Detroit", @"America/Detroit");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Dominica", @"America/Dominica");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Edmonton", @"America/Edmonton");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Eirunepe", @"America/Eirunepe");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/El_Salvador", @"America/El_Salvador");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Ensenada", @"America/Ensenada");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Fort_Wayne", @"America/Fort_Wayne");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Fortaleza", @"America/Fortaleza");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Glace_Bay", @"America/Glace_Bay");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Godthab", @"America/Godthab");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Goose_Bay", @"America/Goose_Bay");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Grand_Turk", @"America/Grand_Turk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Grenada", @"America/Grenada");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Guadeloupe", @"America/Guadeloupe");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Guatemala", @"America/Guatemala");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Guayaquil", @"America/Guayaquil");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Guyana", @"America/Guyana");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Halifax", @"America/Halifax");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Havana", @"America/Havana");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Hermosillo", @"America/Hermosillo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Indiana/Indianapolis", @"America/Indiana/Indianapolis");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Indiana/Knox", @"America/Indiana/Knox");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Indiana/Marengo", @"America/Indiana/Marengo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Indiana/Petersburg", @"America/Indiana/Petersburg");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Indiana/Tell_City", @"America/Indiana/Tell_City");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Indiana/Vevay", @"America/Indiana/Vevay");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Indiana/Vincennes", @"America/Indiana/Vincennes");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Indiana/Winamac", @"America/Indiana/Winamac");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Indianapolis", @"America/Indianapolis");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Inuvik", @"America/Inuvik");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Iqaluit", @"America/Iqaluit");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Jamaica", @"America/Jamaica");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Jujuy", @"America/Jujuy");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Juneau", @"America/Juneau");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Kentucky/Louisville", @"America/Kentucky/Louisville");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Kentucky/Monticello", @"America/Kentucky/Monticello");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Knox_IN", @"America/Knox_IN");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Kralendijk", @"America/Kralendijk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/La_Paz", @"America/La_Paz");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Lima", @"America/Lima");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Los_Angeles", @"America/Los_Angeles");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Louisville", @"America/Louisville");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Lower_Princes", @"America/Lower_Princes");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Maceio", @"America/Maceio");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Managua", @"America/Managua");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Manaus", @"America/Manaus");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Marigot", @"America/Marigot");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Martinique", @"America/Martinique");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Matamoros", @"America/Matamoros");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Mazatlan", @"America/Mazatlan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Mendoza", @"America/Mendoza");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Menominee", @"America/Menominee");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Merida", @"America/Merida");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Metlakatla", @"America/Metlakatla");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Mexico_City", @"America/Mexico_City");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Miquelon", @"America/Miquelon");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Moncton", @"America/Moncton");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Monterrey", @"America/Monterrey");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Montevideo", @"America/Montevideo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Montreal", @"America/Montreal");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Montserrat", @"America/Montserrat");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Nassau", @"America/Nassau");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/New_York", @"America/New_York");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Nipigon", @"America/Nipigon");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Nome", @"America/Nome");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Noronha", @"America/Noronha");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/North_Dakota/Beulah", @"America/North_Dakota/Beulah");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/North_Dakota/Center", @"America/North_Dakota/Center");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/North_Dakota/New_Salem", @"America/North_Dakota/New_Salem");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Ojinaga", @"America/Ojinaga");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Panama", @"America/Panama");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Pangnirtung", @"America/Pangnirtung");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Paramaribo", @"America/Paramaribo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Phoenix", @"America/Phoenix");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Port-au-Prince", @"America/Port-au-Prince");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Port_of_Spain", @"America/Port_of_Spain");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Porto_Acre", @"America/Porto_Acre");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Porto_Velho", @"America/Porto_Velho");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Puerto_Rico", @"America/Puerto_Rico");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Rainy_River", @"America/Rainy_River");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Rankin_Inlet", @"America/Rankin_Inlet");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Recife", @"America/Recife");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Regina", @"America/Regina");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Resolute", @"America/Resolute");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Rio_Branco", @"America/Rio_Branco");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Rosario", @"America/Rosario");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Santa_Isabel", @"America/Santa_Isabel");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Santarem", @"America/Santarem");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Santiago", @"America/Santiago");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Santo_Domingo", @"America/Santo_Domingo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Sao_Paulo", @"America/Sao_Paulo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Scoresbysund", @"America/Scoresbysund");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Shiprock", @"America/Shiprock");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Sitka", @"America/Sitka");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/St_Barthelemy", @"America/St_Barthelemy");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/St_Johns", @"America/St_Johns");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/St_Kitts", @"America/St_Kitts");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/St_Lucia", @"America/St_Lucia");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/St_Thomas", @"America/St_Thomas");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/St_Vincent", @"America/St_Vincent");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Swift_Current", @"America/Swift_Current");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Tegucigalpa", @"America/Tegucigalpa");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Thule", @"America/Thule");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Thunder_Bay", @"America/Thunder_Bay");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Tijuana", @"America/Tijuana");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Toronto", @"America/Toronto");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Tortola", @"America/Tortola");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Vancouver", @"America/Vancouver");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Virgin", @"America/Virgin");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Whitehorse", @"America/Whitehorse");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Winnipeg", @"America/Winnipeg");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Yakutat", @"America/Yakutat");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"America/Yellowknife", @"America/Yellowknife");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Antarctica/Casey", @"Antarctica/Casey");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Antarctica/Davis", @"Antarctica/Davis");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Antarctica/DumontDUrville", @"Antarctica/DumontDUrville");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Antarctica/Macquarie", @"Antarctica/Macquarie");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Antarctica/Mawson", @"Antarctica/Mawson");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Antarctica/McMurdo", @"Antarctica/McMurdo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Antarctica/Palmer", @"Antarctica/Palmer");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Antarctica/Rothera", @"Antarctica/Rothera");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Antarctica/South_Pole", @"Antarctica/South_Pole");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Antarctica/Syowa", @"Antarctica/Syowa");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Antarctica/Vostok", @"Antarctica/Vostok");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Arctic/Longyearbyen", @"Arctic/Longyearbyen");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Aden", @"Asia/Aden");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Almaty", @"Asia/Almaty");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Amman", @"Asia/Amman");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Anadyr", @"Asia/Anadyr");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Aqtau", @"Asia/Aqtau");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Aqtobe", @"Asia/Aqtobe");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Ashgabat", @"Asia/Ashgabat");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Ashkhabad", @"Asia/Ashkhabad");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Baghdad", @"Asia/Baghdad");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Bahrain", @"Asia/Bahrain");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Baku", @"Asia/Baku");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Bangkok", @"Asia/Bangkok");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Beirut", @"Asia/Beirut");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Bishkek", @"Asia/Bishkek");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Brunei", @"Asia/Brunei");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Calcutta", @"Asia/Calcutta");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Choibalsan", @"Asia/Choibalsan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Chongqing", @"Asia/Chongqing");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Chungking", @"Asia/Chungking");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Colombo", @"Asia/Colombo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Dacca", @"Asia/Dacca");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Damascus", @"Asia/Damascus");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Dhaka", @"Asia/Dhaka");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Dili", @"Asia/Dili");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Dubai", @"Asia/Dubai");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Dushanbe", @"Asia/Dushanbe");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Gaza", @"Asia/Gaza");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Harbin", @"Asia/Harbin");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Hebron", @"Asia/Hebron");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Ho_Chi_Minh", @"Asia/Ho_Chi_Minh");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Hong_Kong", @"Asia/Hong_Kong");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Hovd", @"Asia/Hovd");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Irkutsk", @"Asia/Irkutsk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Istanbul", @"Asia/Istanbul");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Jakarta", @"Asia/Jakarta");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Jayapura", @"Asia/Jayapura");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Jerusalem", @"Asia/Jerusalem");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Kabul", @"Asia/Kabul");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Kamchatka", @"Asia/Kamchatka");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Karachi", @"Asia/Karachi");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Kashgar", @"Asia/Kashgar");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Kathmandu", @"Asia/Kathmandu");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Katmandu", @"Asia/Katmandu");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Kolkata", @"Asia/Kolkata");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Krasnoyarsk", @"Asia/Krasnoyarsk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Kuala_Lumpur", @"Asia/Kuala_Lumpur");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Kuching", @"Asia/Kuching");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Kuwait", @"Asia/Kuwait");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Macao", @"Asia/Macao");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Macau", @"Asia/Macau");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Magadan", @"Asia/Magadan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Makassar", @"Asia/Makassar");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Manila", @"Asia/Manila");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Muscat", @"Asia/Muscat");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Nicosia", @"Asia/Nicosia");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Novokuznetsk", @"Asia/Novokuznetsk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Novosibirsk", @"Asia/Novosibirsk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Omsk", @"Asia/Omsk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Oral", @"Asia/Oral");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Phnom_Penh", @"Asia/Phnom_Penh");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Pontianak", @"Asia/Pontianak");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Pyongyang", @"Asia/Pyongyang");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Qatar", @"Asia/Qatar");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Qyzylorda", @"Asia/Qyzylorda");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Rangoon", @"Asia/Rangoon");
                TimeZones.Add(tz);
                // Asia/Riyadh is a map key, while the Riyadh87 to 89 names that follow resolve
                // only in the fallback list.
                tz = new MyTimeZone(@"Asia/Riyadh", @"Asia/Riyadh");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Riyadh87", @"Asia/Riyadh87");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Riyadh88", @"Asia/Riyadh88");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Riyadh89", @"Asia/Riyadh89");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Saigon", @"Asia/Saigon");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Sakhalin", @"Asia/Sakhalin");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Samarkand", @"Asia/Samarkand");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Seoul", @"Asia/Seoul");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Shanghai", @"Asia/Shanghai");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Singapore", @"Asia/Singapore");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Taipei", @"Asia/Taipei");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Tashkent", @"Asia/Tashkent");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Tbilisi", @"Asia/Tbilisi");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Tehran", @"Asia/Tehran");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Tel_Aviv", @"Asia/Tel_Aviv");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Thimbu", @"Asia/Thimbu");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Thimphu", @"Asia/Thimphu");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Tokyo", @"Asia/Tokyo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Ujung_Pandang", @"Asia/Ujung_Pandang");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Ulaanbaatar", @"Asia/Ulaanbaatar");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Ulan_Bator", @"Asia/Ulan_Bator");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Urumqi", @"Asia/Urumqi");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Vientiane", @"Asia/Vientiane");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Vladivostok", @"Asia/Vladivostok");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Yakutsk", @"Asia/Yakutsk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Yekaterinburg", @"Asia/Yekaterinburg");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Asia/Yerevan", @"Asia/Yerevan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/Azores", @"Atlantic/Azores");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/Bermuda", @"Atlantic/Bermuda");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/Canary", @"Atlantic/Canary");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/Cape_Verde", @"Atlantic/Cape_Verde");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/Faeroe", @"Atlantic/Faeroe");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/Faroe", @"Atlantic/Faroe");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/Jan_Mayen", @"Atlantic/Jan_Mayen");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/Madeira", @"Atlantic/Madeira");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/Reykjavik", @"Atlantic/Reykjavik");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/South_Georgia", @"Atlantic/South_Georgia");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/St_Helena", @"Atlantic/St_Helena");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Atlantic/Stanley", @"Atlantic/Stanley");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/ACT", @"Australia/ACT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Adelaide", @"Australia/Adelaide");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Brisbane", @"Australia/Brisbane");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Broken_Hill", @"Australia/Broken_Hill");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Canberra", @"Australia/Canberra");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Currie", @"Australia/Currie");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Darwin", @"Australia/Darwin");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Eucla", @"Australia/Eucla");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Hobart", @"Australia/Hobart");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/LHI", @"Australia/LHI");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Lindeman", @"Australia/Lindeman");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Lord_Howe", @"Australia/Lord_Howe");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Melbourne", @"Australia/Melbourne");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/NSW", @"Australia/NSW");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/North", @"Australia/North");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Perth", @"Australia/Perth");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Queensland", @"Australia/Queensland");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/South", @"Australia/South");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Sydney", @"Australia/Sydney");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Tasmania", @"Australia/Tasmania");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Victoria", @"Australia/Victoria");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/West", @"Australia/West");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Australia/Yancowinna", @"Australia/Yancowinna");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"BET", @"BET");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"BST", @"BST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Brazil/Acre", @"Brazil/Acre");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Brazil/DeNoronha", @"Brazil/DeNoronha");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Brazil/East", @"Brazil/East");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Brazil/West", @"Brazil/West");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"CAT", @"CAT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"CET", @"CET");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"CNT", @"CNT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"CST", @"CST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"CST6CDT", @"CST6CDT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"CTT", @"CTT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Canada/Atlantic", @"Canada/Atlantic");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Canada/Central", @"Canada/Central");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Canada/East-Saskatchewan", @"Canada/East-Saskatchewan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Canada/Eastern", @"Canada/Eastern");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Canada/Mountain", @"Canada/Mountain");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Canada/Newfoundland", @"Canada/Newfoundland");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Canada/Pacific", @"Canada/Pacific");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Canada/Saskatchewan", @"Canada/Saskatchewan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Canada/Yukon", @"Canada/Yukon");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Chile/Continental", @"Chile/Continental");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Chile/EasterIsland", @"Chile/EasterIsland");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Cuba", @"Cuba");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"EAT", @"EAT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"ECT", @"ECT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"EET", @"EET");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"EST", @"EST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"EST5EDT", @"EST5EDT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Egypt", @"Egypt");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Eire", @"Eire");
                TimeZones.Add(tz);
                // In this run, each Etc name goes to one table or the other. Etc/GMT, the plus
                // names from 1 to 7 and 10 to 12, and the minus names from 1 to 13 are map keys.
                // Etc/GMT+0, +8, +9, Etc/GMT-0 and -14, and the zero aliases such as Etc/UTC, are
                // fallback entries.
                tz = new MyTimeZone(@"Etc/GMT", @"Etc/GMT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+0", @"Etc/GMT+0");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+1", @"Etc/GMT+1");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+10", @"Etc/GMT+10");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+11", @"Etc/GMT+11");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+12", @"Etc/GMT+12");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+2", @"Etc/GMT+2");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+3", @"Etc/GMT+3");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+4", @"Etc/GMT+4");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+5", @"Etc/GMT+5");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+6", @"Etc/GMT+6");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+7", @"Etc/GMT+7");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+8", @"Etc/GMT+8");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT+9", @"Etc/GMT+9");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-0", @"Etc/GMT-0");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-1", @"Etc/GMT-1");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-10", @"Etc/GMT-10");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-11", @"Etc/GMT-11");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-12", @"Etc/GMT-12");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-13", @"Etc/GMT-13");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-14", @"Etc/GMT-14");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-2", @"Etc/GMT-2");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-3", @"Etc/GMT-3");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-4", @"Etc/GMT-4");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-5", @"Etc/GMT-5");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-6", @"Etc/GMT-6");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-7", @"Etc/GMT-7");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-8", @"Etc/GMT-8");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT-9", @"Etc/GMT-9");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/GMT0", @"Etc/GMT0");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/Greenwich", @"Etc/Greenwich");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/UCT", @"Etc/UCT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/UTC", @"Etc/UTC");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/Universal", @"Etc/Universal");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Etc/Zulu", @"Etc/Zulu");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Amsterdam", @"Europe/Amsterdam");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Andorra", @"Europe/Andorra");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Athens", @"Europe/Athens");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Belfast", @"Europe/Belfast");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Belgrade", @"Europe/Belgrade");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Berlin", @"Europe/Berlin");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Bratislava", @"Europe/Bratislava");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Brussels", @"Europe/Brussels");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Bucharest", @"Europe/Bucharest");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Budapest", @"Europe/Budapest");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Chisinau", @"Europe/Chisinau");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Copenhagen", @"Europe/Copenhagen");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Dublin", @"Europe/Dublin");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Gibraltar", @"Europe/Gibraltar");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Guernsey", @"Europe/Guernsey");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Helsinki", @"Europe/Helsinki");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Isle_of_Man", @"Europe/Isle_of_Man");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Istanbul", @"Europe/Istanbul");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Jersey", @"Europe/Jersey");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Kaliningrad", @"Europe/Kaliningrad");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Kiev", @"Europe/Kiev");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Lisbon", @"Europe/Lisbon");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Ljubljana", @"Europe/Ljubljana");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/London", @"Europe/London");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Luxembourg", @"Europe/Luxembourg");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Madrid", @"Europe/Madrid");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Malta", @"Europe/Malta");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Mariehamn", @"Europe/Mariehamn");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Minsk", @"Europe/Minsk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Monaco", @"Europe/Monaco");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Moscow", @"Europe/Moscow");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Nicosia", @"Europe/Nicosia");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Oslo", @"Europe/Oslo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Paris", @"Europe/Paris");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Podgorica", @"Europe/Podgorica");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Prague", @"Europe/Prague");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Riga", @"Europe/Riga");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Rome", @"Europe/Rome");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Samara", @"Europe/Samara");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/San_Marino", @"Europe/San_Marino");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Sarajevo", @"Europe/Sarajevo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Simferopol", @"Europe/Simferopol");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Skopje", @"Europe/Skopje");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Sofia", @"Europe/Sofia");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Stockholm", @"Europe/Stockholm");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Tallinn", @"Europe/Tallinn");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Tirane", @"Europe/Tirane");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Tiraspol", @"Europe/Tiraspol");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Uzhgorod", @"Europe/Uzhgorod");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Vaduz", @"Europe/Vaduz");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Vatican", @"Europe/Vatican");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Vienna", @"Europe/Vienna");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Vilnius", @"Europe/Vilnius");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Volgograd", @"Europe/Volgograd");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Warsaw", @"Europe/Warsaw");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Zagreb", @"Europe/Zagreb");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Zaporozhye", @"Europe/Zaporozhye");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Europe/Zurich", @"Europe/Zurich");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"GB", @"GB");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"GB-Eire", @"GB-Eire");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"GMT", @"GMT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"GMT0", @"GMT0");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Greenwich", @"Greenwich");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"HST", @"HST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Hongkong", @"Hongkong");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"IET", @"IET");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"IST", @"IST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Iceland", @"Iceland");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Indian/Antananarivo", @"Indian/Antananarivo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Indian/Chagos", @"Indian/Chagos");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Indian/Christmas", @"Indian/Christmas");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Indian/Cocos", @"Indian/Cocos");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Indian/Comoro", @"Indian/Comoro");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Indian/Kerguelen", @"Indian/Kerguelen");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Indian/Mahe", @"Indian/Mahe");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Indian/Maldives", @"Indian/Maldives");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Indian/Mauritius", @"Indian/Mauritius");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Indian/Mayotte", @"Indian/Mayotte");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Indian/Reunion", @"Indian/Reunion");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Iran", @"Iran");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Israel", @"Israel");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"JST", @"JST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Jamaica", @"Jamaica");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Japan", @"Japan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Kwajalein", @"Kwajalein");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Libya", @"Libya");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"MET", @"MET");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"MIT", @"MIT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"MST", @"MST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"MST7MDT", @"MST7MDT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Mexico/BajaNorte", @"Mexico/BajaNorte");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Mexico/BajaSur", @"Mexico/BajaSur");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Mexico/General", @"Mexico/General");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Mideast/Riyadh87", @"Mideast/Riyadh87");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Mideast/Riyadh88", @"Mideast/Riyadh88");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Mideast/Riyadh89", @"Mideast/Riyadh89");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"NET", @"NET");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"NST", @"NST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"NZ", @"NZ");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"NZ-CHAT", @"NZ-CHAT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Navajo", @"Navajo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"PLT", @"PLT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"PNT", @"PNT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"PRC", @"PRC");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"PRT", @"PRT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"PST", @"PST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"PST8PDT", @"PST8PDT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Apia", @"Pacific/Apia");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Auckland", @"Pacific/Auckland");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Chatham", @"Pacific/Chatham");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Chuuk", @"Pacific/Chuuk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Easter", @"Pacific/Easter");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Efate", @"Pacific/Efate");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Enderbury", @"Pacific/Enderbury");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Fakaofo", @"Pacific/Fakaofo");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Fiji", @"Pacific/Fiji");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Funafuti", @"Pacific/Funafuti");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Galapagos", @"Pacific/Galapagos");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Gambier", @"Pacific/Gambier");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Guadalcanal", @"Pacific/Guadalcanal");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Guam", @"Pacific/Guam");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Honolulu", @"Pacific/Honolulu");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Johnston", @"Pacific/Johnston");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Kiritimati", @"Pacific/Kiritimati");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Kosrae", @"Pacific/Kosrae");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Kwajalein", @"Pacific/Kwajalein");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Majuro", @"Pacific/Majuro");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Marquesas", @"Pacific/Marquesas");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Midway", @"Pacific/Midway");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Nauru", @"Pacific/Nauru");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Niue", @"Pacific/Niue");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Norfolk", @"Pacific/Norfolk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Noumea", @"Pacific/Noumea");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Pago_Pago", @"Pacific/Pago_Pago");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Palau", @"Pacific/Palau");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Pitcairn", @"Pacific/Pitcairn");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Pohnpei", @"Pacific/Pohnpei");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Ponape", @"Pacific/Ponape");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Port_Moresby", @"Pacific/Port_Moresby");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Rarotonga", @"Pacific/Rarotonga");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Saipan", @"Pacific/Saipan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Samoa", @"Pacific/Samoa");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Tahiti", @"Pacific/Tahiti");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Tarawa", @"Pacific/Tarawa");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Tongatapu", @"Pacific/Tongatapu");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Truk", @"Pacific/Truk");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Wake", @"Pacific/Wake");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Wallis", @"Pacific/Wallis");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Pacific/Yap", @"Pacific/Yap");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Poland", @"Poland");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Portugal", @"Portugal");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"ROK", @"ROK");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SST", @"SST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Singapore", @"Singapore");
                TimeZones.Add(tz);
                // The SystemV names are neither keys in the Windows map nor entries in the
                // fallback list. For them FindProperTZ returns an LDSTZ with neither WinTZ nor
                // JavaTZ assigned.
                tz = new MyTimeZone(@"SystemV/AST4", @"SystemV/AST4");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/AST4ADT", @"SystemV/AST4ADT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/CST6", @"SystemV/CST6");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/CST6CDT", @"SystemV/CST6CDT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/EST5", @"SystemV/EST5");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/EST5EDT", @"SystemV/EST5EDT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/HST10", @"SystemV/HST10");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/MST7", @"SystemV/MST7");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/MST7MDT", @"SystemV/MST7MDT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/PST8", @"SystemV/PST8");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/PST8PDT", @"SystemV/PST8PDT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/YST9", @"SystemV/YST9");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"SystemV/YST9YDT", @"SystemV/YST9YDT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Turkey", @"Turkey");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"UCT", @"UCT");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/Alaska", @"US/Alaska");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/Aleutian", @"US/Aleutian");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/Arizona", @"US/Arizona");
                TimeZones.Add(tz);
                // US/Central is offered here and resolves to the fallback entry that
                // GetTimeSpanFromUSCentralTime also uses as its base.
                tz = new MyTimeZone(@"US/Central", @"US/Central");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/East-Indiana", @"US/East-Indiana");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/Eastern", @"US/Eastern");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/Hawaii", @"US/Hawaii");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/Indiana-Starke", @"US/Indiana-Starke");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/Michigan", @"US/Michigan");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/Mountain", @"US/Mountain");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/Pacific", @"US/Pacific");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/Pacific-New", @"US/Pacific-New");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"US/Samoa", @"US/Samoa");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"UTC", @"UTC");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Universal", @"Universal");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"VST", @"VST");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"W-SU", @"W-SU");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"WET", @"WET");
                TimeZones.Add(tz);
                tz = new MyTimeZone(@"Zulu", @"Zulu");
                TimeZones.Add(tz);

            }

            // The same shared list is returned on every call, filled or not. Callers that modify
            // it change what GetTZIndex and a later build of TimeZoneStrings see.
            return TimeZones;
        }

        /// <summary>
        /// Shared ordered list behind the UI names. GetTZIndex and BuildTimeZoneStrings4Ui both
        /// rely on its order, and it starts empty so that the first build fills it.
        /// </summary>
        public static List<MyTimeZone> TimeZones = new List<MyTimeZone>();

        /// <summary>
        /// Finds the position of a name in the ordered UI list, ignoring case under the invariant
        /// culture, and returns the index of the first match. TimeZoneStrings is built from the
        /// same list in the same order, so the index also addresses that string list.
        /// </summary>
        public static int GetTZIndex(string timezone) {
            int i = 0;
            // 98 is returned unchanged when no entry matches. An unknown name therefore yields an
            // in-range position rather than -1, and a caller cannot tell it apart from a real
            // match at that index.
            int index = 98;

            // Makes sure the list is built before the search. When the list is already filled,
            // BuildTimeZones4UI returns that same list, so the assignment leaves the field
            // pointing where it was.
            TimeZones = BuildTimeZones4UI();
            foreach (MyTimeZone mtz in TimeZones) {
                // Invariant-culture case folding makes act match ACT whatever the thread's
                // culture, unlike FindJavaTZ, which compares under the current culture.
                if (mtz.TZName.Equals(timezone, StringComparison.InvariantCultureIgnoreCase)) {
                    index = i;
                    // Breaking at the first hit means that if a name were listed twice, the
                    // earlier position is the one returned.
                    break;
                }
                i++;
            }

            return index;
        }

        /// <summary>
        /// Returns the US/Central offset minus the offset of the given zone: zero when they match,
        /// negative when the zone is ahead of US/Central. For a Windows zone with a base offset of
        /// +9 h, and a US/Central UTCOffset of -6 h, the result is -6 - 9 = -15 h. When neither
        /// flag is set the result is TimeSpan.Zero, the same value as for a zone at the US/Central
        /// offset.
        /// </summary>
        public static TimeSpan GetTimeSpanFromUSCentralTime(LDSTZ ldsTZ) {
            // With the map as built here, US/Central is not a key, so this call always resolves
            // through the fallback list to the US/Central entry and reads its UTCOffset. It also
            // triggers the lazy builds of the map and the UI list if they have not run yet.
            TimeSpan utcOffset = Utility4LDS.FindProperTZ("US/Central").JavaTZ.UTCOffset;

            // The Windows zone is checked first, so an LDSTZ reporting both kinds of zone is
            // measured by WinTZ.
            if (ldsTZ.FoundWinTZ) {
                // BaseUtcOffset is the zone's standard offset, without daylight saving, so for a
                // Windows zone this result stays the same all year. ConvertTime2TZ applies
                // daylight rules for the same zone, so the two methods can differ by the daylight
                // shift on such dates.
                return utcOffset - ldsTZ.WinTZ.BaseUtcOffset;
            } else {
                if (ldsTZ.FoundJavaTZ) {
                    // Fallback zones contribute their single fixed UTCOffset. With the US/Central
                    // entry at -6 h and an entry at 5 h 30 min, the result is -6 h - 5 h 30 min =
                    // -11 h 30 min.
                    TimeSpan ldsUTCOffset = ldsTZ.JavaTZ.UTCOffset;
                    return utcOffset - ldsUTCOffset;
                }
            }
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Converts a time into the clock time of the resolved zone. Windows zones go through
        /// TimeZoneInfo.ConvertTime with their full rules, and fallback zones get UTC plus their
        /// fixed UTCOffset. An LDSTZ with neither flag set gets the input back unchanged.
        /// </summary>
        public static DateTime ConvertTime2TZ(DateTime time, LDSTZ ldsTZ) {
            if (ldsTZ.FoundWinTZ) {
                // ConvertTime reads the source zone from time.Kind: Utc is taken as UTC, while
                // Local and Unspecified are taken as the machine's local zone. The result's Kind
                // is Unspecified unless the destination is the local or UTC zone.
                return TimeZoneInfo.ConvertTime(time, ldsTZ.WinTZ);
            } else {
                if (ldsTZ.FoundJavaTZ) {
                    TimeSpan javaUTCOffset = ldsTZ.JavaTZ.UTCOffset;
                    // Converting to UTC first makes the fixed offset apply to an absolute instant.
                    // A Local or Unspecified input is treated as local machine time and converted,
                    // while a Utc input comes back as it was.
                    DateTime convertedTime = time.ToUniversalTime();
                    // Only the Hours and Minutes parts are added. TimeSpan.Hours runs from -23 to
                    // 23, with whole days kept in Days, so an offset under a day carries over in
                    // full; seconds are not added.
                    convertedTime = convertedTime.AddHours((double)javaUTCOffset.Hours);
                    // For a negative offset both parts are negative, so -3 h 30 min adds -3 hours
                    // and then -30 minutes, and both steps move the same way. For 5 h 45 min,
                    // 12:00 UTC becomes 17:00 and then 17:45.
                    convertedTime = convertedTime.AddMinutes((double)javaUTCOffset.Minutes);
                    // AddHours and AddMinutes keep the Kind of their input, so the value returned
                    // here is marked DateTimeKind.Utc even though it holds the zone's clock time.
                    // A later ToLocalTime call on it would treat it as UTC.
                    return convertedTime;
                }
            }
            // The input comes back unchanged, its Kind included, when the LDSTZ reports neither
            // zone. The result alone does not show whether a conversion took place.
            return time;
        }
    }
}
