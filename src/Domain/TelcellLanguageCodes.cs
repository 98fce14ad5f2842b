/*
 * Maps Telcell languages to and from Telcell's wire codes and ISO language codes. Lookups are
 * tolerant of case and surrounding spaces and return null for anything unknown.
 */
using Renrelia.Hostpanel.Plugins.Telcell.Domain.Enums;

namespace Renrelia.Hostpanel.Plugins.Telcell.Domain;

internal static class TelcellLanguageCodes
{
    /// <summary>
    /// Armenian uses "am" on the wire but "hy" as its ISO code, so the two mappings are not
    /// interchangeable.
    /// </summary>
    public const string ArmenianWire = "am";
    public const string EnglishWire = "en";
    public const string RussianWire = "ru";

    public const string ArmenianIso = "hy";
    public const string EnglishIso = "en";
    public const string RussianIso = "ru";

    public static string ToWire(TelcellLanguage language) => language switch
    {
        TelcellLanguage.Armenian => ArmenianWire,
        TelcellLanguage.English => EnglishWire,
        TelcellLanguage.Russian => RussianWire,
        _ => throw new ArgumentOutOfRangeException(nameof(language), language, "Not a Telcell language."),
    };

    /// <summary>
    /// For example, " AM " maps to Armenian. Null, blank or unknown codes return null rather than
    /// throwing.
    /// </summary>
    public static TelcellLanguage? FromWire(string? code) => code?.Trim().ToLowerInvariant() switch
    {
        ArmenianWire => TelcellLanguage.Armenian,
        EnglishWire => TelcellLanguage.English,
        RussianWire => TelcellLanguage.Russian,
        _ => null,
    };

    /// <summary>
    /// The same rules apply here, so "am" returns null and only "hy" maps to Armenian.
    /// </summary>
    public static TelcellLanguage? FromIso(string? iso) => iso?.Trim().ToLowerInvariant() switch
    {
        ArmenianIso => TelcellLanguage.Armenian,
        EnglishIso => TelcellLanguage.English,
        RussianIso => TelcellLanguage.Russian,
        _ => null,
    };
}
