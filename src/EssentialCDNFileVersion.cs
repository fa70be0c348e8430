using System;
using System.Collections.Generic;

/// <summary>
/// The CDN files an app version cannot play late levels without.
/// </summary>
[Serializable]
public struct EssentialCDNFileVersion
{
    public string appVersion;
    public List<string> essentialFilesList;
}
