// Stands in for Kendo UI for ASP.NET MVC (Kendo.Mvc): DataSourceRequest, bound from the fields the
// "aspnetmvc-ajax" transport posts (page, pageSize, sort as "Field-asc~Other-desc"), and
// ToDataSourceResult, which sorts and pages a list into the { Data, Total } the grid reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.Mvc;
using Kendo.Mvc.UI;

namespace Kendo.Mvc
{
    public class SortDescriptor
    {
        public string Member { get; set; }
        public ListSortDirection SortDirection { get; set; }
    }
}

namespace Kendo.Mvc.UI
{
    public class DataSourceRequest
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public IList<SortDescriptor> Sorts { get; set; } = new List<SortDescriptor>();
    }

    public class DataSourceResult
    {
        public IEnumerable Data { get; set; }
        public int Total { get; set; }
    }

    public class DataSourceRequestAttribute : CustomModelBinderAttribute
    {
        public override IModelBinder GetBinder() { return new DataSourceRequestModelBinder(); }
    }

    public class DataSourceRequestModelBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            // Only page, pageSize and sort are read; the filter, group and aggregate fields that
            // the Kendo.Mvc binder also parses are dropped, so a bound request never carries
            // filters or groups.
            DataSourceRequest request = new DataSourceRequest();
            int.TryParse(Value(bindingContext, "page"), out int page);
            int.TryParse(Value(bindingContext, "pageSize"), out int pageSize);
            request.Page = page;
            request.PageSize = pageSize;
            foreach (string sort in (Value(bindingContext, "sort") ?? "").Split(new[] { '~' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int dash = sort.LastIndexOf('-');
                request.Sorts.Add(new SortDescriptor
                {
                    Member = sort.Substring(0, dash),
                    SortDirection = sort.Substring(dash + 1) == "desc" ? ListSortDirection.Descending : ListSortDirection.Ascending
                });
            }
            return request;
        }

        private static string Value(ModelBindingContext bindingContext, string key)
        {
            return bindingContext.ValueProvider.GetValue(key)?.AttemptedValue;
        }
    }
}

namespace Kendo.Mvc.Extensions
{
    public static class QueryableExtensions
    {
        /// <summary>
        /// This stub only sorts by a reflected property and then pages; the Kendo.Mvc version also
        /// filters, groups and aggregates.
        /// </summary>
        public static DataSourceResult ToDataSourceResult(this IEnumerable enumerable, DataSourceRequest request)
        {
            IEnumerable<object> data = enumerable.Cast<object>();
            IOrderedEnumerable<object> sorted = null;
            foreach (SortDescriptor sort in request.Sorts)
            {
                Func<object, object> key = item => item.GetType().GetProperty(sort.Member).GetValue(item, null);
                bool descending = sort.SortDirection == ListSortDirection.Descending;
                if (sorted == null) sorted = descending ? data.OrderByDescending(key) : data.OrderBy(key);
                else sorted = descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key);
            }
            List<object> all = (sorted ?? data).ToList();
            IEnumerable<object> page = request.PageSize > 0 ? all.Skip((request.Page - 1) * request.PageSize).Take(request.PageSize) : all;
            return new DataSourceResult { Data = page.ToList(), Total = all.Count };
        }
    }
}
