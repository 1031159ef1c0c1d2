// The namespaces Views/Web.config gives every view; the precompiled views' own using lists lack
// some of them.
global using System.Web.Mvc.Html;
global using Kendo.Mvc.UI;
