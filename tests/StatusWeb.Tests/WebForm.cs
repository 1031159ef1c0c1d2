/*
 * Rebuilds, from one page's HTML, the name/value pairs a browser would post, and posts them back
 * with one clicked button. The constructor parses the page once into Fields. Set and Option
 * resolve short control ids against the same HTML to change those fields, and PostAsync sends a
 * copy of Fields plus the button. GetAsync fetches a page and parses it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace StatusWeb.Tests
{
    // The fields a browser posts back from a WebForms page: hidden and text inputs, checked boxes
    // and radios, selected options and text areas; then the clicked button.
    public class WebForm
    {
        /// <summary>
        /// Keyed by full posted control names, not short ids.
        /// </summary>
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();
        public readonly string Html;

        public WebForm(string html)
        {
            Html = html;
            foreach (Match m in Regex.Matches(html, "<input([^>]*)>"))
            {
                string a = m.Groups[1].Value, name = Attr(a, "name"), type = (Attr(a, "type") ?? "text").ToLowerInvariant();
                // Buttons are left out because only the clicked one is posted, in PostAsync. Boxes
                // and radios count as checked when "checked" appears anywhere in their attributes.
                if (name == null || type == "submit" || type == "button" || ((type == "checkbox" || type == "radio") && !a.Contains("checked"))) continue;
                // A checkbox with no value posts "on".
                Fields[name] = WebUtility.HtmlDecode(Attr(a, "value") ?? (type == "checkbox" ? "on" : ""));
            }
            foreach (Match m in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // Covers selected written before or after value. With no selected option both
                // groups are empty and the field becomes "".
                var o = Regex.Match(m.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected");
                Fields[m.Groups[1].Value] = o.Groups[1].Value + o.Groups[2].Value;
            }
            foreach (Match m in Regex.Matches(html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            {
                // Drops the line break that follows the opening tag, so "<textarea>\r\nabc" gives
                // "abc".
                Fields[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value.TrimStart('\r', '\n'));
            }
        }

        private static string Attr(string attrs, string name)
        {
            // The word boundary keeps, for example, "xname=" from matching "name". Null marks an
            // absent attribute so callers can supply defaults.
            var m = Regex.Match(attrs, "\\b" + name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        // The full name of a control whose id ends with the given one.
        public string Name(string id)
        {
            // Matches a name ending in "$" plus the id, such as a$b$txtPrompt for "txtPrompt". No
            // match gives "".
            return Regex.Match(Html, "name=\"([^\"]*\\$" + Regex.Escape(id) + ")\"").Groups[1].Value;
        }

        public WebForm Set(string id, string value)
        {
            Fields[Name(id)] = value;
            return this;
        }

        // The index a select posts for the option with this text.
        public string Option(string id, string text)
        {
            var select = Regex.Match(Html, "<select[^>]*name=\"[^\"]*\\$" + Regex.Escape(id) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value;
            // Gives the option's value for an exact text match, or "" if none.
            return Regex.Match(select, "<option[^>]*value=\"([^\"]*)\"[^>]*>" + Regex.Escape(text) + "</option>").Groups[1].Value;
        }

        public async Task<HttpResponseMessage> PostAsync(HttpClient client, string url, string button)
        {
            // Posting works on a copy, so the button is never added to Fields and one form can be
            // posted again with another button.
            var fields = Fields.ToDictionary(p => p.Key, p => p.Value);
            var name = Name(button);
            // Reads the button's value from its tag; this relies on name coming directly before
            // value.
            fields[name] = WebUtility.HtmlDecode(Regex.Match(Html, "name=\"" + Regex.Escape(name) + "\" value=\"([^\"]*)\"").Groups[1].Value);
            return await client.PostAsync(url, new FormUrlEncodedContent(fields));
        }

        public static async Task<WebForm> GetAsync(HttpClient client, string url)
        {
            // GetStringAsync throws on any non-success status, so a redirect fails here too.
            return new WebForm(await client.GetStringAsync(url));
        }
    }
}
