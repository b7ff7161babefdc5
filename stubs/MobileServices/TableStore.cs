// Stand-in for the Azure Mobile Services backend storage (not the real SDK): each table is <folder>/<Table>.json, a JSON array of rows.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    internal sealed class TableStore
    {
        internal static readonly object Gate = new object();

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            DateParseHandling = DateParseHandling.None
        });

        private readonly string folder;

        internal TableStore(string folder)
        {
            this.folder = folder;
        }

        /// <summary>Runs the work now, under the lock, and hands back a completed (or faulted) task.</summary>
        internal static Task<TResult> Run<TResult>(Func<TResult> work)
        {
            try
            {
                lock (Gate)
                {
                    // The real SDK's calls complete later over the network; here the work finishes
                    // on the caller's thread before Run returns, so awaiting the task continues
                    // synchronously, and only one call at a time touches the files.
                    return Task.FromResult(work());
                }
            }
            catch (Exception e)
            {
                return Task.FromException<TResult>(e);
            }
        }

        internal static string ResolveFolder(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentNullException(nameof(url));
            }
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                if (!uri.IsFile)
                {
                    throw new ArgumentException("Expected a data folder path or a file:// URL: " + url, nameof(url));
                }
                return uri.LocalPath;
            }
            return Path.GetFullPath(url);
        }

        internal JArray Load(string table)
        {
            string path = Path.Combine(folder, table + ".json");
            string text = File.Exists(path) ? File.ReadAllText(path) : null;
            if (string.IsNullOrWhiteSpace(text))
            {
                return new JArray();
            }
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader) as JArray
                    ?? throw new MobileServiceInvalidOperationException(path + " does not hold a JSON array.");
            }
        }

        internal void Save(string table, JArray rows)
        {
            Directory.CreateDirectory(folder);
            var text = new StringBuilder("[");
            for (int i = 0; i < rows.Count; i++)
            {
                text.Append(i == 0 ? "\n" : ",\n").Append(rows[i].ToString(Formatting.None));
            }
            text.Append("\n]\n");
            string path = Path.Combine(folder, table + ".json");
            File.WriteAllText(path + ".tmp", text.ToString());
            File.Move(path + ".tmp", path, true);
        }

        /// <summary>Current UTC time truncated to whole milliseconds, as an ISO string.</summary>
        internal static string Now()
        {
            long ticks = DateTime.UtcNow.Ticks;
            var now = new DateTime(ticks - ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
            return now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        internal static string IdOf(JToken row)
        {
            return (string)(row as JObject)?.GetValue("id", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A row's date column (ISO string or JSON date); null when missing or unreadable.</summary>
        internal static DateTimeOffset? DateOf(JToken row, string column)
        {
            var value = row[column] as JValue;
            switch (value?.Value)
            {
                case null:
                    return null;
                case DateTimeOffset offset:
                    return offset;
                case DateTime date:
                    return new DateTimeOffset(date.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(date, DateTimeKind.Utc) : date);
                default:
                    return DateTimeOffset.TryParse(value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal, out DateTimeOffset parsed) ? parsed : (DateTimeOffset?)null;
            }
        }

        /// <summary>A client date: "yyyy-MM-ddTHH:mm:ss" or "M/d/yyyy HH:mm:ss.fff", both UTC; empty means the beginning of time.</summary>
        internal static DateTimeOffset ParseClientDate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return DateTimeOffset.MinValue;
            }
            const DateTimeStyles styles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
            string[] formats = { "yyyy-MM-dd'T'HH:mm:ss", "M/d/yyyy HH:mm:ss.fff" };
            if (DateTime.TryParseExact(text.Trim(), formats, CultureInfo.InvariantCulture, styles, out DateTime date)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, styles, out date))
            {
                return new DateTimeOffset(date, TimeSpan.Zero);
            }
            throw new MobileServiceInvalidOperationException("Cannot read the date '" + text + "'.");
        }
    }
}
