// Stand-in for Microsoft.AspNet.Web.Optimization: bundles are lists of site files, and
// Scripts.Render / Styles.Render write one tag per file that exists (no minification or
// concatenation), in the order the bundle includes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;

namespace System.Web.Optimization
{
    public class Bundle
    {
        private readonly List<Func<IEnumerable<string>>> _includes = new List<Func<IEnumerable<string>>>();

        public Bundle(string virtualPath) { Path = virtualPath; }

        public string Path { get; private set; }

        public Bundle Include(params string[] virtualPaths)
        {
            foreach (var vp in virtualPaths)
            {
                string p = vp;
                _includes.Add(() => Match(VirtualPathUtility.GetDirectory(p), VirtualPathUtility.GetFileName(p), false));
            }
            return this;
        }

        public Bundle IncludeDirectory(string directoryVirtualPath, string searchPattern, bool searchSubdirectories)
        {
            _includes.Add(() => Match(VirtualPathUtility.AppendTrailingSlash(directoryVirtualPath), searchPattern, searchSubdirectories));
            return this;
        }

        // The site files of the bundle, as app-relative paths ("~/Scripts/x.js").
        public IEnumerable<string> Files()
        {
            return _includes.SelectMany(f => f()).Distinct();
        }

        private static IEnumerable<string> Match(string dirVirtualPath, string pattern, bool recurse)
        {
            string dir = HostingEnvironment.MapPath(dirVirtualPath);
            if (dir == null || !Directory.Exists(dir))
            {
                return Enumerable.Empty<string>();
            }
            // {version} stands for a dotted version number; * and ? are file wildcards.
            var rx = new Regex("^" + Regex.Escape(pattern).Replace(@"\{version}", @"\d+(\.\d+)*").Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
            // Every file the pattern matches is taken, with none left out, unlike the library's
            // BundleCollection, whose default ignore list drops files such as *.intellisense.js
            // and *-vsdoc.js and, with optimizations off, *.min.js.
            return Directory.GetFiles(dir, "*", recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Where(f => rx.IsMatch(System.IO.Path.GetFileName(f)))
                .OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(f => dirVirtualPath + f.Substring(dir.Length).TrimStart('/', '\\').Replace('\\', '/'));
        }
    }

    public class ScriptBundle : Bundle
    {
        public ScriptBundle(string virtualPath) : base(virtualPath) { }
    }

    public class StyleBundle : Bundle
    {
        public StyleBundle(string virtualPath) : base(virtualPath) { }
    }

    public class BundleCollection : List<Bundle>
    {
        public Bundle GetBundleFor(string bundleVirtualPath)
        {
            return this.FirstOrDefault(b => string.Equals(b.Path, bundleVirtualPath, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class BundleTable
    {
        public static BundleCollection Bundles { get; } = new BundleCollection();
    }

    internal static class TagWriter
    {
        internal static IHtmlString Render(string format, string[] paths)
        {
            var sb = new StringBuilder();
            foreach (var path in paths)
            {
                var bundle = BundleTable.Bundles.GetBundleFor(path);
                foreach (var file in bundle != null ? bundle.Files() : new[] { path })
                {
                    sb.AppendFormat(format, HttpUtility.HtmlAttributeEncode(VirtualPathUtility.ToAbsolute(file))).Append("\r\n");
                }
            }
            return new HtmlString(sb.ToString());
        }
    }

    public static class Scripts
    {
        public static IHtmlString Render(params string[] paths)
        {
            return TagWriter.Render("<script src=\"{0}\"></script>", paths);
        }
    }

    public static class Styles
    {
        public static IHtmlString Render(params string[] paths)
        {
            return TagWriter.Render("<link href=\"{0}\" rel=\"stylesheet\"/>", paths);
        }
    }
}
