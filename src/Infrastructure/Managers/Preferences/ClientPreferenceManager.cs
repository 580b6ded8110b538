using Blazored.LocalStorage;

namespace Welvevex.Matchreporting.Client.Infrastructure.Managers.Preferences;

public class ClientPreferenceManager
{
    /// <summary>One stored value, written by SetMatchDrawerOpened and read by GetMatchDrawerOpened.</summary>
    private const string MatchDrawerKey = "clientPreference.matchDrawerOpened";
    private readonly ILocalStorageService _localStorage;

    public ClientPreferenceManager(ILocalStorageService localStorage) => _localStorage = localStorage;

    public async Task SetMatchDrawerOpened(bool opened) => await _localStorage.SetItemAsync(MatchDrawerKey, opened);

    /// <summary>The stored state of the match panel, open when never set.</summary>
    public async Task<bool?> GetMatchDrawerOpened()
        => await _localStorage.ContainKeyAsync(MatchDrawerKey) ? await _localStorage.GetItemAsync<bool>(MatchDrawerKey) : true;
}
