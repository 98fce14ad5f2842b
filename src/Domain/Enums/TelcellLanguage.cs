namespace Renrelia.Hostpanel.Plugins.Telcell.Domain.Enums;

/// <summary>
/// Telcell's interface-language values (<c>lang</c>), which are names rather than the ISO codes the
/// rest of the host uses.
/// </summary>
internal enum TelcellLanguage
{
    /// <summary>Armenian.</summary>
    Armenian = 1,

    /// <summary>English.</summary>
    English = 2,

    /// <summary>Russian.</summary>
    Russian = 3
}
