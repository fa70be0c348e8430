// Stand-in for the NativeShare plugin (the device's share sheet): logs what would be shared and
// reports it shared.
using UnityEngine;

public static class NativeShare
{
    public static void Share(string body, string filePath, string url, string subject, string mimeType, bool chooser, string chooserText)
    {
        Debug.Log("Shared: " + subject + " | " + body + " | " + url + (string.IsNullOrEmpty(filePath) ? string.Empty : " | " + filePath));
    }
}
