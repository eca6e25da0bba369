using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.BAF;

/// <summary>
/// Keeps the badges of the add-on's menu items: each registered item whose menu entry names an
/// indicator URL shows the number the BAF server answers there (GET on the server's address with the
/// session's token, a JSON number). Items sharing a URL share one request; the values are fetched
/// when an item is registered and again every minute.
/// </summary>
internal sealed class IndicatorRefresher : IDisposable
{
    private static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(1);

    private readonly ConnectionAddon addon;
    private readonly ConcurrentDictionary<IMenuItemViewModel, string> items = new ConcurrentDictionary<IMenuItemViewModel, string>();
    private readonly HttpClient client = new HttpClient { Timeout = AppDataConstants.ShortTimeout };
    private readonly Timer timer;

    public IndicatorRefresher(ConnectionAddon addon)
    {
        this.addon = addon;
        timer = new Timer(_ => Refresh(), null, RefreshInterval, RefreshInterval);
    }

    /// <summary>
    /// Registers the item with the indicator of its current menu entry and fetches its value.
    /// </summary>
    public Task vv(IMenuItemViewModel item)
    {
        string url = item.Item?.IndicatorUrl;
        if (string.IsNullOrEmpty(url))
            return Task.CompletedTask;
        items[item] = url;
        return RefreshAsync(new[] { url });
    }

    /// <summary>
    /// Unregisters the item, e.g. before its menu entry is replaced.
    /// </summary>
    public void vw(IMenuItemViewModel item)
    {
        items.TryRemove(item, out _);
    }

    public Task Refresh()
    {
        return RefreshAsync(items.Values.Distinct().ToArray());
    }

    private async Task RefreshAsync(string[] urls)
    {
        foreach (string url in urls)
        {
            int value;
            try
            {
                value = await GetValue(url).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                continue;
            }
            foreach (var entry in items.Where(e => e.Value == url))
                entry.Key.UpdateIndicator(value);
        }
    }

    private async Task<int> GetValue(string url)
    {
        using (var request = new HttpRequestMessage(HttpMethod.Get, new Uri(new Uri(addon.ServerURI), url.TrimStart('/'))))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", addon.BearerToken);
            using (var response = await client.SendAsync(request).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return JsonSerializer.Deserialize<int>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }

    public void Dispose()
    {
        timer.Dispose();
        client.Dispose();
    }
}
