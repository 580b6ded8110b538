namespace Welvevex.Matchreporting.Core.Enums;

/// <summary>Who may see a club-center download item; the create and change dialogs each offer three of these.</summary>
public enum DownloadItemAccessRole
{
    Private,
    Public,
    Admin,
    Club,
    Everyone,
    Association
}
