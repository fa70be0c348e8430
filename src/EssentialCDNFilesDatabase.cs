using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The essential CDN files of each app version.
/// </summary>
public class EssentialCDNFilesDatabase : ScriptableObject
{
    [SerializeField] private List<EssentialCDNFileVersion> m_versions = new List<EssentialCDNFileVersion>();

    /// <summary>The entry of the running app version, or null when it has none.</summary>
    public EssentialCDNFileVersion? GetCurrentData()
    {
        foreach (EssentialCDNFileVersion version in m_versions)
        {
            if (version.appVersion == Application.version)
            {
                return version;
            }
        }
        return null;
    }
}
