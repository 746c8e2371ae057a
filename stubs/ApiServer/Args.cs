// Stand-in for the auction site's API (which cannot be had): the arguments of a request.
// The app sends its arguments in the query string (on GET, the URLs it builds itself and
// Api.SendRequestAsync's args) or as a JSON object in the body (Api.SendRequestAsync's args on
// other methods); Args merges both, keys matched without regard to case.
using System.Globalization;
using System.Text.Json;

namespace caldaZo.ApiServer;

public sealed class Args
{
    readonly Dictionary<string, List<string>> values = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The JSON body when it was an object (null otherwise), for endpoints that need nested values.</summary>
    public JsonElement? Body { get; private set; }

    public static async Task<Args> ReadAsync(HttpContext ctx)
    {
        var args = new Args();
        foreach (var q in ctx.Request.Query)
            foreach (var v in q.Value)
                args.Add(q.Key, v);

        if (ctx.Request.ContentLength > 0 || ctx.Request.Headers.TransferEncoding.Count > 0)
        {
            using var reader = new StreamReader(ctx.Request.Body);
            var text = await reader.ReadToEndAsync();
            if (!string.IsNullOrWhiteSpace(text))
            {
                try
                {
                    using var doc = JsonDocument.Parse(text);
                    if (doc.RootElement.ValueKind == JsonValueKind.Object)
                    {
                        args.Body = doc.RootElement.Clone();
                        foreach (var p in doc.RootElement.EnumerateObject())
                            args.AddJson(p.Name, p.Value);
                    }
                }
                catch (JsonException)
                {
                    // not JSON: a form-encoded body is read like a query string
                    foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
                    {
                        var kv = pair.Split('=', 2);
                        args.Add(Uri.UnescapeDataString(kv[0].Replace('+', ' ')), kv.Length > 1 ? Uri.UnescapeDataString(kv[1].Replace('+', ' ')) : "");
                    }
                }
            }
        }
        return args;
    }

    void Add(string key, string value)
    {
        if (!values.TryGetValue(key, out var list)) values[key] = list = new List<string>();
        list.Add(value);
    }

    void AddJson(string key, JsonElement v)
    {
        switch (v.ValueKind)
        {
            case JsonValueKind.Null:
            case JsonValueKind.Undefined:
                break;
            case JsonValueKind.String: Add(key, v.GetString()); break;
            case JsonValueKind.True: Add(key, "true"); break;
            case JsonValueKind.False: Add(key, "false"); break;
            case JsonValueKind.Array:
                foreach (var e in v.EnumerateArray()) AddJson(key, e);
                break;
            default: Add(key, v.GetRawText()); break;
        }
    }

    public bool Has(string key) => values.ContainsKey(key) && values[key].Any(v => !string.IsNullOrWhiteSpace(v));

    public string Str(string key) => values.TryGetValue(key, out var l) ? l.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) : null;

    public IEnumerable<string> All(string key) => values.TryGetValue(key, out var l) ? l : Enumerable.Empty<string>();

    public int? Int(string key)
    {
        var s = Str(key);
        if (s == null) return null;
        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i)) return i;
        if (decimal.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out var d)) return (int)d;
        return null;
    }

    /// <summary>An id filter: absent, unparsable, zero or negative all mean "no filter".</summary>
    public int? Id(string key)
    {
        var i = Int(key);
        return i > 0 ? i : null;
    }

    public bool? Bool(string key)
    {
        var s = Str(key);
        if (s == null) return null;
        if (bool.TryParse(s, out var b)) return b;
        if (s == "1") return true;
        if (s == "0") return false;
        return null;
    }

    public int Page(string key = "p") => Math.Max(1, Int(key) ?? 1);

    public int PerPage(string key, int fallback) => Math.Clamp(Int(key) ?? fallback, 1, 500);
}
