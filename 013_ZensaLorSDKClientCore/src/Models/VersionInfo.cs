/*
 * Holds one product version with its number, release date, current flag and optional release
 * notes.
 */
using System;

namespace ZensaLor.SDK.Client.Core.Models
{
    public class VersionInfo
    {
        public int Id { get; set; }
        public string VersionNumber { get; set; } = string.Empty;
        public DateTime ReleaseDate { get; set; }
        public bool IsCurrent { get; set; }
        public string? ReleaseNotes { get; set; }
    }
}
