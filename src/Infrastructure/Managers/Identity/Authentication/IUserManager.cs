
namespace Welvevex.Matchreporting.Client.Infrastructure.Managers.Identity.Authentication;

/// <summary>The signed-in user's manager; the sign-in page injects it.</summary>
public interface IUserManager
{
}

public class UserManager : IUserManager
{
}
