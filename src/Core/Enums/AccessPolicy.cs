namespace Welvevex.Matchreporting.Core.Enums;

/// <summary>
/// A level of access to a report, rising in declaration order, so levels compare with &lt; and &gt;:
/// Read lists and shows it, Write edits answers, Full also reviews, Admin is an administrator's.
/// </summary>
public enum AccessPolicy
{
    None,
    Read,
    Write,
    Full,
    Admin
}
