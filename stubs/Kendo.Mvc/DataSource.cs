// Stands in for Kendo UI for ASP.NET MVC (Kendo.Mvc): the DataSource builder of the wrappers,
// Ajax (the "aspnetmvc-ajax" transport of kendo.aspnetmvc.js, which posts sort, page, pageSize,
// group and filter to an action) and SignalR (kendo's "signalr" transport over a hub proxy).
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using System.Web.Routing;
using Newtonsoft.Json.Linq;

namespace Kendo.Mvc.UI
{
    public class DataSourceBuilder<T> where T : class
    {
        internal readonly Dictionary<string, object> Options = new Dictionary<string, object>();
        private readonly RequestContext RequestContext;

        public DataSourceBuilder(RequestContext requestContext) { RequestContext = requestContext; }

        // The action pages, sorts, filters and groups: ToDataSourceResult answers { Data, Total, ... }.
        public DataSourceBuilder<T> Ajax()
        {
            Options["type"] = "aspnetmvc-ajax";
            Options["transport"] = new Dictionary<string, object> { { "prefix", "" } };
            foreach (string server in new[] { "serverPaging", "serverSorting", "serverFiltering", "serverGrouping", "serverAggregates" }) Options[server] = true;
            Schema()["data"] = "Data";
            Schema()["total"] = "Total";
            Schema()["errors"] = "Errors";
            return this;
        }

        public DataSourceBuilder<T> SignalR()
        {
            Options["type"] = "signalr";
            Options["transport"] = new Dictionary<string, object>();
            return this;
        }

        public DataSourceBuilder<T> PageSize(int pageSize) { Options["pageSize"] = pageSize; return this; }

        public DataSourceBuilder<T> AutoSync(bool autoSync) { Options["autoSync"] = autoSync; return this; }

        public DataSourceBuilder<T> Events(Action<EventBuilder> configurator)
        {
            configurator(new EventBuilder(Options));
            return this;
        }

        public DataSourceBuilder<T> Read(Action<CrudOperationBuilder> configurator)
        {
            CrudOperationBuilder read = new CrudOperationBuilder(RequestContext);
            configurator(read);
            ((Dictionary<string, object>)Options["transport"])["read"] = read.Options;
            return this;
        }

        public DataSourceBuilder<T> Transport(Action<SignalRTransportBuilder> configurator)
        {
            SignalRTransportBuilder signalr = new SignalRTransportBuilder();
            configurator(signalr);
            ((Dictionary<string, object>)Options["transport"])["signalr"] = signalr.Options;
            return this;
        }

        public DataSourceBuilder<T> Schema(Action<DataSourceSchemaBuilder<T>> configurator)
        {
            configurator(new DataSourceSchemaBuilder<T>(Schema()));
            return this;
        }

        public DataSourceBuilder<T> Sort(Action<DataSourceSortDescriptorFactory<T>> configurator)
        {
            DataSourceSortDescriptorFactory<T> factory = new DataSourceSortDescriptorFactory<T>();
            configurator(factory);
            Options["sort"] = factory.Sorts;
            return this;
        }

        private Dictionary<string, object> Schema()
        {
            if (!Options.ContainsKey("schema")) Options["schema"] = new Dictionary<string, object>();
            return (Dictionary<string, object>)Options["schema"];
        }
    }

    public class CrudOperationBuilder
    {
        internal readonly Dictionary<string, object> Options = new Dictionary<string, object>();
        private readonly RequestContext RequestContext;

        public CrudOperationBuilder(RequestContext requestContext) { RequestContext = requestContext; }

        // A route value such as "#=Id#" comes back out of the url's escaping as a template expression.
        public CrudOperationBuilder Action(string actionName, string controllerName, object routeValues)
        {
            string url = new UrlHelper(RequestContext).Action(actionName, controllerName, routeValues);
            Options["url"] = Regex.Replace(url, "%23(.*?)%23", m => "#" + Uri.UnescapeDataString(m.Groups[1].Value) + "#");
            return this;
        }
    }

    public class SignalRTransportBuilder
    {
        internal readonly Dictionary<string, object> Options = new Dictionary<string, object>();

        // promise and hub name JavaScript variables: the hub start promise and the hub proxy.
        public SignalRTransportBuilder Promise(string promise) { Options["promise"] = new JRaw(promise); return this; }

        public SignalRTransportBuilder Hub(string hub) { Options["hub"] = new JRaw(hub); return this; }

        public SignalRTransportBuilder Client(Action<SignalRCrudOperationsBuilder> configurator) { return Methods("client", configurator); }

        public SignalRTransportBuilder Server(Action<SignalRCrudOperationsBuilder> configurator) { return Methods("server", configurator); }

        private SignalRTransportBuilder Methods(string side, Action<SignalRCrudOperationsBuilder> configurator)
        {
            SignalRCrudOperationsBuilder methods = new SignalRCrudOperationsBuilder();
            configurator(methods);
            Options[side] = methods.Methods;
            return this;
        }
    }

    public class SignalRCrudOperationsBuilder
    {
        internal readonly Dictionary<string, object> Methods = new Dictionary<string, object>();

        public SignalRCrudOperationsBuilder Create(string method) { Methods["create"] = method; return this; }

        public SignalRCrudOperationsBuilder Read(string method) { Methods["read"] = method; return this; }

        public SignalRCrudOperationsBuilder Destroy(string method) { Methods["destroy"] = method; return this; }
    }

    public class DataSourceSchemaBuilder<T> where T : class
    {
        private readonly Dictionary<string, object> Schema;

        public DataSourceSchemaBuilder(Dictionary<string, object> schema) { Schema = schema; }

        public DataSourceSchemaBuilder<T> Model(Action<DataSourceModelDescriptorFactory<T>> configurator)
        {
            DataSourceModelDescriptorFactory<T> model = new DataSourceModelDescriptorFactory<T>();
            configurator(model);
            Schema["model"] = model.Model;
            return this;
        }
    }

    public class DataSourceModelDescriptorFactory<T> where T : class
    {
        internal readonly Dictionary<string, object> Model = new Dictionary<string, object>();
        private readonly Dictionary<string, object> Fields = new Dictionary<string, object>();

        public DataSourceModelDescriptorFactory() { Model["fields"] = Fields; }

        public DataSourceModelDescriptorFactory<T> Id<TValue>(Expression<Func<T, TValue>> expression)
        {
            Field(expression);
            Model["id"] = Helpers.Member(expression);
            return this;
        }

        public DataSourceModelFieldDescriptorBuilder Field<TValue>(Expression<Func<T, TValue>> expression)
        {
            // Only string and bool are told apart: every other type, DateTime included, is written
            // as number, while Kendo.Mvc writes date for a DateTime field.
            string type = typeof(TValue) == typeof(string) ? "string" : typeof(TValue) == typeof(bool) ? "boolean" : "number";
            Dictionary<string, object> field = new Dictionary<string, object> { { "type", type } };
            Fields[Helpers.Member(expression)] = field;
            return new DataSourceModelFieldDescriptorBuilder(field);
        }
    }

    public class DataSourceModelFieldDescriptorBuilder
    {
        private readonly Dictionary<string, object> Field;

        public DataSourceModelFieldDescriptorBuilder(Dictionary<string, object> field) { Field = field; }

        public DataSourceModelFieldDescriptorBuilder Editable(bool editable) { Field["editable"] = editable; return this; }
    }

    public class DataSourceSortDescriptorFactory<T> where T : class
    {
        internal readonly List<Dictionary<string, object>> Sorts = new List<Dictionary<string, object>>();

        public DataSourceSortDescriptorBuilder Add<TValue>(Expression<Func<T, TValue>> expression)
        {
            Dictionary<string, object> sort = new Dictionary<string, object> { { "field", Helpers.Member(expression) }, { "dir", "asc" } };
            Sorts.Add(sort);
            return new DataSourceSortDescriptorBuilder(sort);
        }
    }

    /// <summary>
    /// Only Ascending exists here, and Add already writes asc; the Kendo.Mvc sort builder also
    /// offers Descending.
    /// </summary>
    public class DataSourceSortDescriptorBuilder
    {
        private readonly Dictionary<string, object> Sort;

        public DataSourceSortDescriptorBuilder(Dictionary<string, object> sort) { Sort = sort; }

        public DataSourceSortDescriptorBuilder Ascending() { Sort["dir"] = "asc"; return this; }
    }
}
