// Stands in for Kendo UI for ASP.NET MVC (Kendo.Mvc): Html.Kendo(), the Button and Window
// wrappers and what every wrapper shares. A wrapper writes its element and a script that
// initializes the kendo widget on it with the options as JSON; the real kendo script runs it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kendo.Mvc.UI
{
    public static class HtmlHelperExtension
    {
        public static WidgetFactory Kendo(this HtmlHelper helper)
        {
            return new WidgetFactory(helper);
        }
    }

    public class WidgetFactory
    {
        private readonly HtmlHelper Html;

        public WidgetFactory(HtmlHelper html) { Html = html; }

        public ButtonBuilder Button() { return new ButtonBuilder(); }

        public WindowBuilder Window() { return new WindowBuilder(); }

        public GridBuilder<T> Grid<T>() where T : class { return new GridBuilder<T>(Html); }
    }

    public abstract class WidgetBuilderBase<TBuilder> : IHtmlString where TBuilder : WidgetBuilderBase<TBuilder>
    {
        // HTML escaping keeps '<', '>', '&', quotes and new lines out of the script as \uXXXX.
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml };

        protected string WidgetName;
        protected readonly Dictionary<string, object> Options = new Dictionary<string, object>();
        private readonly Dictionary<string, object> Attributes = new Dictionary<string, object>();
        private readonly string Kind;
        private readonly string Tag;
        protected string InnerHtml = "";

        protected WidgetBuilderBase(string kind, string tag) { Kind = kind; Tag = tag; }

        public TBuilder Name(string name) { WidgetName = name; return (TBuilder)this; }

        public TBuilder HtmlAttributes(object attributes)
        {
            foreach (KeyValuePair<string, object> a in Helpers.Dictionary(attributes)) Attributes[a.Key] = a.Value;
            return (TBuilder)this;
        }

        public TBuilder Events(Action<EventBuilder> configurator)
        {
            configurator(new EventBuilder(Options));
            return (TBuilder)this;
        }

        public string ToHtmlString() { return Render(false); }

        // Inside a kendo template the wrapper's own '#' is escaped and every backslash doubled, so the
        // script comes out of the template as written here; "#=...#" in names, urls and client
        // templates stay template expressions of the enclosing template.
        public MvcHtmlString ToClientTemplate() { return MvcHtmlString.Create(Render(true)); }

        protected virtual void Prepare(string hash) { }

        private string Render(bool inTemplate)
        {
            string hash = inTemplate ? "\\#" : "#";
            Prepare(hash);
            TagBuilder element = new TagBuilder(Tag) { InnerHtml = InnerHtml };
            element.MergeAttributes(Attributes);
            element.MergeAttribute("id", WidgetName, true);
            string script = "kendo.syncReady(function(){jQuery(\"" + hash + WidgetName + "\").kendo" + Kind + "("
                + JsonConvert.SerializeObject(Options, JsonSettings) + ");});";
            if (inTemplate) return element + "<script>" + script.Replace("\\", "\\\\") + "<\\/script>";
            return element + "<script>" + script + "</script>";
        }
    }

    internal static class Helpers
    {
        internal static Dictionary<string, object> Dictionary(object values)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(values)) result[p.Name.Replace('_', '-')] = p.GetValue(values);
            return result;
        }

        internal static string Member(LambdaExpression expression)
        {
            // Only the outermost member name is taken, so x => x.A.B gives B, where Kendo.Mvc
            // writes the whole path A.B; a body that is not a member access fails the cast here.
            return ((MemberExpression)expression.Body).Member.Name;
        }
    }

    public class EventBuilder
    {
        private readonly Dictionary<string, object> Options;

        public EventBuilder(Dictionary<string, object> options) { Options = options; }

        public EventBuilder Click(string handler) { return Handler("click", handler); }

        public EventBuilder DataBound(string handler) { return Handler("dataBound", handler); }

        public EventBuilder Sort(string handler) { return Handler("sort", handler); }

        public EventBuilder Error(string handler) { return Handler("error", handler); }

        private EventBuilder Handler(string name, string handler)
        {
            Options[name] = new JRaw(handler);
            return this;
        }
    }

    public class ButtonBuilder : WidgetBuilderBase<ButtonBuilder>
    {
        public ButtonBuilder() : base("Button", "button") { }

        public ButtonBuilder Content(string content) { InnerHtml = content; return this; }
    }

    public class WindowBuilder : WidgetBuilderBase<WindowBuilder>
    {
        public WindowBuilder() : base("Window", "div") { }

        public WindowBuilder Title(string title) { return Set("title", title); }

        public WindowBuilder Modal(bool modal) { return Set("modal", modal); }

        public WindowBuilder Width(int width) { return Set("width", width); }

        public WindowBuilder Height(int height) { return Set("height", height); }

        public WindowBuilder Draggable() { return Set("draggable", true); }

        public WindowBuilder Resizable() { return Set("resizable", true); }

        public WindowBuilder Visible(bool visible) { return Set("visible", visible); }

        public WindowBuilder Content(Func<object, object> content)
        {
            object html = content(null);
            InnerHtml = html is IHtmlString h ? h.ToHtmlString() : Convert.ToString(html);
            return this;
        }

        private WindowBuilder Set(string name, object value) { Options[name] = value; return this; }
    }
}
