namespace Welvevex.Matchreporting.Core.Enums;

/// <summary>Who may see a club-center download item; the create and change dialogs offer all three.</summary>
public enum DownloadItemAccessRole
{
    Club,
    Everyone,
    Association
}
