#pragma warning disable 1591

namespace ASP {
    using System;
    using System.Web;
    using System.Web.Helpers;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.WebPages;
    using System.Web.Mvc;
    using System.Web.Mvc.Ajax;
    using System.Web.Mvc.Html;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("ASP.NETWebPages", "7.0.0.0")]
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object", Justification = "代码生成器生成的类名与命名空间名相同")]
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "由代码生成器生成")]
    public class _Page_Views_Status_EntStatus_cshtml : System.Web.Mvc.WebViewPage<object> {
        public _Page_Views_Status_EntStatus_cshtml() {
        }
        protected global_asax ApplicationInstance {
            get {
                return ((global_asax)(Context.ApplicationInstance));
            }
        }
        public override void Execute() {
            
            #line 3 "..\..\Views\Status\EntStatus.cshtml"
              
                ViewBag.Title = "SureSync Status Web";
                System.Boolean TraceJS = StatusWebWebsite.Hubs.JobStatusHub.TraceJS();
                String StatusErrorMessages = StatusWebWebsite.Models.AgentAccess.cStatusMon.StatusErrorMessages;


            
            #line default
            #line hidden
WriteLiteral("\r\n\r\n<script");

WriteAttribute("src", Tuple.Create(" src=\"", 228), Tuple.Create("\"", 287)
, Tuple.Create(Tuple.Create("", 234), Tuple.Create<System.Object, System.Int32>(Url.Content("~/Scripts/jquery.signalr-2.4.3.min.js")
, 234), false)
);

WriteLiteral("></script>\r\n<script");

WriteAttribute("src", Tuple.Create(" src=\"", 307), Tuple.Create("\"", 343)
, Tuple.Create(Tuple.Create("", 313), Tuple.Create<System.Object, System.Int32>(Url.Content("~/signalr/hubs")
, 313), false)
);

WriteLiteral("></script>\r\n\r\n<script");

WriteLiteral(" type=\"text/javascript\"");

WriteLiteral(">\r\n    // Globals needed by SPIEntStatus.js.\r\n    var TraceJS = \"");

            
            #line 27 "..\..\Views\Status\EntStatus.cshtml"
              Write(TraceJS);

            
            #line default
            #line hidden
WriteLiteral("\";\r\n    var RootFolder = \"");

            
            #line 28 "..\..\Views\Status\EntStatus.cshtml"
                Write(Url.Content("~/"));

            
            #line default
            #line hidden
WriteLiteral("\";\r\n    var ImagesFolder = \"");

            
            #line 29 "..\..\Views\Status\EntStatus.cshtml"
                   Write(Url.Content("~/Images/"));

            
            #line default
            #line hidden
WriteLiteral("\";\r\n    var StatusErrorMessages = \"");

            
            #line 30 "..\..\Views\Status\EntStatus.cshtml"
                          Write(Html.Raw(HttpUtility.JavaScriptStringEncode(Html.Encode(StatusErrorMessages))));

            
            #line default
            #line hidden
WriteLiteral("\";\r\n\r\n    function onFilterClick() {\r\n        window.location.href = \"");

            
            #line 33 "..\..\Views\Status\EntStatus.cshtml"
                          Write(Url.Content("~/JobFilter/Status"));

            
            #line default
            #line hidden
WriteLiteral("\";\r\n    }\r\n</script>\r\n<script");

WriteAttribute("src", Tuple.Create(" src=\"", 746), Tuple.Create("\"", 793)
, Tuple.Create(Tuple.Create("", 752), Tuple.Create<System.Object, System.Int32>(Url.Content("~/Scripts/SPIEntStatus.js")
, 752), false)
);

WriteLiteral("></script>\r\n<!-- HEADER -->\r\n<div");

WriteLiteral(" id=\"divHeaderWrapper\"");

WriteLiteral(">\r\n    <header>\r\n        <table");

WriteLiteral(" style=\"width:100%;\"");

WriteLiteral(">\r\n            <tr>\r\n                <td>\r\n                    ");

WriteLiteral("\r\n                    <div>\r\n                        <h2>\r\n                            SureSync Status Web\r\n                        </h2>\r\n\r\n                        <div>\r\n                            Use the \"spin down\" button in the left column\r\n                            <br />\r\n                            for additional details on a job.\r\n                        </div>\r\n                    </div>\r\n                </td>\r\n\r\n                <td");

WriteLiteral(" style=\"width:auto;\"");

WriteLiteral(">\r\n                    <div");

WriteLiteral(" style=\"text-align:center;margin-left:40px;\"");

WriteLiteral(">\r\n                        <strong>");

            
            #line 79 "..\..\Views\Status\EntStatus.cshtml"
                           Write(ViewData["FilterMsg"]);

            
            #line default
            #line hidden
WriteLiteral("</strong>\r\n                        <div");

WriteLiteral(" style=\"margin:2px;\"");

WriteLiteral(">\r\n");

WriteLiteral("                            ");

            
            #line 81 "..\..\Views\Status\EntStatus.cshtml"
                       Write(Html.Kendo().Button().Name("btnFilter").Content("Filter Listing").HtmlAttributes(new { @class = "button" })
                        .Events(ev => ev.Click("onFilterClick")));

            
            #line default
            #line hidden
WriteLiteral("\r\n                        </div>\r\n                        ");

WriteLiteral("\r\n                        <div");

WriteLiteral(" style=\"margin:2px;\"");

WriteLiteral(">\r\n");

WriteLiteral("                            ");

            
            #line 85 "..\..\Views\Status\EntStatus.cshtml"
                       Write(Html.ActionLink("Logoff", "Logoff", "Account"));

            
            #line default
            #line hidden
WriteLiteral("\r\n                        </div>\r\n                    </div>\r\n                </td>\r\n            </tr>\r\n        </table>\r\n        <div");

WriteLiteral(" id=\"panelOfflineMsgs\"");

WriteLiteral(" style=\"background-color:lightpink;text-align:left;\"");

WriteLiteral(">\r\n        </div>\r\n    </header>\r\n</div>\r\n\r\n\r\n");

WriteLiteral("\r\n");

            
            #line 96 "..\..\Views\Status\EntStatus.cshtml"
Write(Html.Kendo().Window().Name("winCommand").Title("").Modal(true)
    .Width(600).Height(400).Draggable().Resizable()
    .HtmlAttributes(new { @class = "iframeFormat" }).Visible(false)
    .Content(item => new System.Web.WebPages.HelperResult(__razor_template_writer => {

WriteLiteralTo(__razor_template_writer, "\r\n            <iframe");

WriteLiteralTo(__razor_template_writer, " id='iframeDialog'");

WriteLiteralTo(__razor_template_writer, " class='spifitcontentheight spiiframe'");

WriteLiteralTo(__razor_template_writer, "\r\n                src=''");

WriteLiteralTo(__razor_template_writer, "\r\n                scrolling='no'");

WriteLiteralTo(__razor_template_writer, "\r\n                style='height:350px;width:100%;border:none;margin:0;overflow:hidden;'");

WriteLiteralTo(__razor_template_writer, ">\r\n            </iframe>\r\n        ");

    })));

            
            #line default
            #line hidden
WriteLiteral("\r\n");

WriteLiteral("\r\n\r\n\r\n<script");

WriteLiteral(" id=\"detail-template\"");

WriteLiteral(" type=\"text/x-kendo-template\"");

WriteLiteral(">\r\n    <div class=\"SoftHighlightPanel\" style=\"max-width:900px;padding:8px;margin:8px;\">\r\n        <div>\r\n            #= JobPackageLine #\r\n        </div>\r\n        <table>\r\n            <tr class=\"NoBorders\">\r\n                <td class=\"NoBorders DetItemsScanned\" style=\"text-align:right; width:100px;\">\r\n                    #: ItemsScannedFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\" style=\"width:170px;\">\r\n                    Items Scanned\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetItemsAdded\" style=\"text-align:right; width:80px;\">\r\n                    #: ItemsAddedFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\" style=\"width:170px;\">\r\n                    Added\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetNumEx\" style=\"text-align:right; width:80px;\">\r\n                    #: NumExceptionsFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\" style=\"width:220px;\">\r\n                    Exceptions\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetBytesCopied\" style=\"text-align:right; width:80px;\">\r\n                    #: BytesCopiedFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\" style=\"width:220px;\">\r\n                    Copied\r\n                </td>\r\n            </tr>\r\n\r\n            <tr class=\"NoBorders\">\r\n                <td class=\"NoBorders DetFoldersScanned\" style=\"text-align:right;\">\r\n                    #: FoldersScannedFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Folders Scanned\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetItemsReplaced\" style=\"text-align:right;\">\r\n                    #: ItemsReplacedFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Replaced\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetNumErrors\" style=\"text-align:right;\">\r\n                    #: NumErrorsFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Warnings &amp. Errors\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetBytesTrans\" style=\"text-align:right;\">\r\n                    #: BytesTransmittedFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Bytes Transmitted\r\n                </td>\r\n            </tr>\r\n\r\n            <tr class=\"NoBorders\">\r\n                <td class=\"NoBorders\" style=\"text-align:right;\">\r\n                    #: NumLocksFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Active Locks\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetItemsDeleted\" style=\"text-align:right;\">\r\n                    #: ItemsDeletedFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Removed\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetNumAlerts\" style=\"text-align:right;\">\r\n                    #: NumAlertsFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Unresolved Alerts\r\n                </td>\r\n\r\n                <td class=\"NoBorders\" style=\"text-align:right;\">\r\n                    #: NumComparesFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    #: NumComparesHeader #\r\n                </td>\r\n            </tr>\r\n\r\n            <tr class=\"NoBorders\">\r\n                <td class=\"NoBorders DetTotalJrnl\" style=\"text-align:right;\">\r\n                    #: TotalJournalEventsFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Journal Events\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetItemsAltered\" style=\"text-align:right;\">\r\n                    #: ItemsAlteredFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Altered\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetAllAlerts\" style=\"text-align:right;\">\r\n                    #: TotalAlertsFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    All Unresolved Alerts\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetDuration\" style=\"text-align:right;\">\r\n                    #: DurationFormatted #\r\n                </td>\r\n                <td class=\"NoBorders DetDurationH\">\r\n                    #: DurationHeader #\r\n                </td>\r\n            </tr>\r\n\r\n            <tr class=\"NoBorders\">\r\n                <td class=\"NoBorders\" colspan=\"8\">\r\n                    <hr />\r\n                </td>\r\n            </tr>\r\n\r\n            <tr class=\"NoBorders\">\r\n                <td class=\"NoBorders DetActiveTasks\" style=\"text-align:right;\">\r\n                    #: NumActiveTasksFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Active Actions\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetActiveScans\" style=\"text-align:right;\">\r\n                    #: NumActiveScansFormatted #\r\n                </td>\r\n                <td class=\"NoBorders DetActiveScansH\">\r\n                    #: ActiveScansHeader #\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetQueuedRetries\" style=\"text-align:right;\">\r\n                    #: QueuedRetriesFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Retries Queued\r\n                </td>\r\n\r\n                <td class=\"NoBorders\" style=\"text-align:right;\">\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                </td>\r\n            </tr>\r\n\r\n            <tr class=\"NoBorders\">\r\n                <td class=\"NoBorders DetQueuedActions\" style=\"text-align:right;\">\r\n                    #: QueuedActionsFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    Actions Queued\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetQueuedFolderScans\" style=\"text-align:right;\">\r\n                    #: QueuedFolderScansFormatted #\r\n                </td>\r\n                <td class=\"NoBorders DetQueuedFolderScansH\" colspan=\"2\">\r\n                    #: FolderScansHeader #\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetJobStartStopH\" style=\"text-align:right;\" colspan=\"2\">\r\n                    #: JobStartStopTimeHeader #\r\n                </td>\r\n                <td class=\"NoBorders DetJobStartStop\">\r\n                    #: JobStartStopTime #\r\n                </td>\r\n            </tr>\r\n\r\n            <tr class=\"NoBorders\">\r\n                <td class=\"NoBorders DetBytesQueued\" style=\"text-align:right;\">\r\n                    #: BytesQueuedFormatted #\r\n                </td>\r\n                <td class=\"NoBorders\">\r\n                    To be Copied\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetQueuedStateScans\" style=\"text-align:right;\">\r\n                    #: QueuedStateScansFormatted #\r\n                </td>\r\n                <td class=\"NoBorders DetQueuedStateScansH\" colspan=\"2\">\r\n                    #: StateScansHeader #\r\n                </td>\r\n\r\n                <td class=\"NoBorders DetNextExecutionH\" style=\"text-align:right;\" colspan=\"2\">\r\n                    #: NextExecutionHeader #\r\n                </td>\r\n                <td class=\"NoBorders DetNextExecution\">\r\n                    #: NextExecution #\r\n                </td>\r\n            </tr>\r\n        </table>\r\n        <div class=\"DetStatusDisplay\" style=\"min-height: 80px;margin-top: 12px;\">\r\n            #= JobStatusDisplay #\r\n        </div>\r\n    </div>\r\n</script>\r\n\r\n<script");

WriteLiteral(" id=\"jobstemplate\"");

WriteLiteral(" type=\"text/x-kendo-template\"");

WriteLiteral(">\r\n\r\n");

WriteLiteral("    ");

            
            #line 282 "..\..\Views\Status\EntStatus.cshtml"
Write(Html.Kendo().Grid<StatusWebWebsite.Models.JobDetailModel>()
                    .Name("jobsgrid_#=Id#")
                    .HtmlAttributes(new { @class = "SPIFixedTable" })
                    .Columns(columns =>
                    {
                        columns.Bound(p => p.StatusIconName).Title("")
                        .Encoded(false)
                        .Groupable(false)
                        .ClientTemplate("<img class='StatusIcon' src='" + Url.Content("~/Images/#: StatusIconName #") + "' />")
                        .Width(56).IncludeInMenu(false)
                        .HtmlAttributes(new { @class = " #=JobIconType # ", @Class = " SPIStatusIcon SPIGridHeader" })
                        .Filterable(false);
                        
                        columns.Bound(p => p.ScheduleNameAndLinks).Title("Job").MinResizableWidth(100)
                        .Encoded(false)
                        .Groupable(false)
                        .HtmlAttributes(new { @class = "SPIScheduleNameAndLinks" })
                        .HeaderHtmlAttributes(new { @class = "SPIGridHeader" });

                        columns.Command(command =>
                        {
                            command.Custom("Cmd").Text("").Click("cmdJobOnClick");
                        }).Title("Action").Width(90).HtmlAttributes(new { @class = "SPICmd SPIHidden" });

                        columns.Bound(p => p.NumAlerts).Title("Alerts").Width(90).IncludeInMenu(false).Groupable(false)
                        .Encoded(false)
                        .Format("{0:n0}")
                        .HtmlAttributes(new { @class = "SPIAlerts SPIRight" })
                        .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
                        .Filterable(false);

                        columns.Bound(p => p.NumErrors).Title("Warnings").Width(100).IncludeInMenu(false).Groupable(false)
                        .Format("{0:n0}")
                        .HtmlAttributes(new { @class = "SPIWarnings SPIRight" })
                        .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
                        .Filterable(false);

                        columns.Bound(p => p.NumExceptions).Title("Exceptions").Width(110).IncludeInMenu(false).Groupable(false)
                        .Format("{0:n0}")
                        .HtmlAttributes(new { @class = "SPIExceptions SPIRight" })
                        .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
                        .Filterable(false);

                        columns.Bound(p => p.BytesCopiedFormatted).Title("Bytes Copied").Width(100).IncludeInMenu(false).Groupable(false)
                            .HtmlAttributes(new { @class = "SPICopied SPIRight" })
                            .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
                            .Filterable(false);

                        columns.Bound(p => p.BytesQueuedFormatted).Title("Bytes Queued").Width(100).IncludeInMenu(false).Groupable(false)
                            .HtmlAttributes(new { @class = "SPIBytesQueued SPIRight" })
                            .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
                            .Filterable(false);

                        columns.Bound(p => p.NumActiveTasks).Title("Active Actions").Width(90).IncludeInMenu(false).Groupable(false)
                        .Format("{0:n0}")
                        .HtmlAttributes(new { @class = "SPIActiveTasks SPIRight" })
                        .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
                        .Filterable(false);

                        columns.Bound(p => p.QueuedActions).Title("Actions Queued").Width(100).IncludeInMenu(false).Groupable(false)
                        .Format("{0:n0}")
                        .HtmlAttributes(new { @class = "SPIQueuedActions SPIRight" })
                        .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
                        .Filterable(false);
                    })
                    .NoRecords("There are no jobs defined, you are not authorized to display any jobs, or connections to SureSync Schedulers or SureSync MFT Hubs are unavailable. ")
                    .Resizable(resizing => resizing.Columns(true))
                    .ColumnResizeHandleWidth(6)
                    .ClientDetailTemplateId("detail-template")
                    .Events(e => e.DataBound("onJobDataBound").Sort("onJobSort"))
                    .Selectable()
                    .DataSource(dataSource => dataSource.Ajax()
                        .PageSize(20)
                        .Events(events => events.Error("error_handler"))
                        .Read(read => read.Action("JobData", "Status", new { id = "#=Id#" }))
                    )
                    .Pageable(paging => paging.Refresh(false).PageSizes(new int[] {10, 20, 50}))
                    .Sortable(sortable =>
                    {
                        sortable.AllowUnsort(true);
                        sortable.SortMode(Kendo.Mvc.UI.GridSortMode.SingleColumn);
                    })
                    .ToClientTemplate());

            
            #line default
            #line hidden
WriteLiteral("\r\n</script>\r\n\r\n");

            
            #line 369 "..\..\Views\Status\EntStatus.cshtml"
Write(Html.Kendo().Grid<StatusWebWebsite.Models.JobDetailModel>()
        .Name("groupsgrid")
        .HtmlAttributes(new { @class = "SPIFixedTable" })
        .Columns(columns =>
        {
            columns.Bound(p => p.StatusIconName).Title("")
            .Encoded(false)
            .Groupable(false)
            .ClientTemplate("<img class='StatusIcon' src='" + Url.Content("~/Images/#: StatusIconName #") + "' />")
            .Width(56).IncludeInMenu(false)
            .HtmlAttributes(new { @class = " #=JobIconType # ", @Class = " SPIStatusIcon SPIGridHeader" })
            .Filterable(false);

            columns.Bound(p => p.ScheduleName).Title("Job Group")
                .Encoded(false)
                .Groupable(false)
                .HtmlAttributes(new { @class = "SPIJobGroup" })
                .HeaderHtmlAttributes(new { @class = "SPIGridHeader" });

            columns.Bound(p => p.SchedulerName).Title("Server").Width(120)
                .Encoded(false)
                .Groupable(false)
                .HtmlAttributes(new { @class = "SPIScheduler" })
                .HeaderHtmlAttributes(new { @class = "SPIGridHeader" });

            columns.Command(command =>
            {
                command.Custom("Cmd").Text("").Click("cmdJobOnClick");
            }).Title("Action").Width(90).HtmlAttributes(new { @class = "SPICmd SPIHidden" });

            columns.Bound(p => p.NumAlerts).Title("Alerts").Width(90).IncludeInMenu(false).Groupable(false)
            .Encoded(false)
            .Format("{0:n0}")
            .HtmlAttributes(new { @class = "SPIAlerts SPIRight" })
            .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
            .Filterable(false);

            columns.Bound(p => p.NumErrors).Title("Warnings").Width(100).IncludeInMenu(false).Groupable(false)
            .Format("{0:n0}")
            .HtmlAttributes(new { @class = "SPIWarnings SPIRight" })
            .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
            .Filterable(false);

            columns.Bound(p => p.NumExceptions).Title("Exceptions").Width(110).IncludeInMenu(false).Groupable(false)
            .Format("{0:n0}")
            .HtmlAttributes(new { @class = "SPIExceptions SPIRight" })
            .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
            .Filterable(false);

            columns.Bound(p => p.BytesCopiedFormatted).Title("Bytes Copied").Width(100).IncludeInMenu(false).Groupable(false)
                .HtmlAttributes(new { @class = "SPICopied SPIRight" })
                .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
                .Filterable(false);

            columns.Bound(p => p.BytesQueuedFormatted).Title("Bytes Queued").Width(100).IncludeInMenu(false).Groupable(false)
                .HtmlAttributes(new { @class = "SPIBytesQueued SPIRight" })
                .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
                .Filterable(false);

            columns.Bound(p => p.NumActiveTasks).Title("Active Actions").Width(90).IncludeInMenu(false).Groupable(false)
            .Format("{0:n0}")
            .HtmlAttributes(new { @class = "SPIActiveTasks SPIRight" })
            .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
            .Filterable(false);

            columns.Bound(p => p.QueuedActions).Title("Actions Queued").Width(90).IncludeInMenu(false).Groupable(false)
            .Format("{0:n0}")
            .HtmlAttributes(new { @class = "SPIQueuedActions SPIRight" })
            .HeaderHtmlAttributes(new { @class = "SPIGridHeader" })
            .Filterable(false);
        })
       .NoRecords("There are no job groups defined, you are not authorized to display any jobs, or you are disconnected from the reporting servers. ")
       .Resizable(resizing => resizing.Columns(true))
       .ColumnResizeHandleWidth(6)
       .ClientDetailTemplateId("jobstemplate")
       .Events(e => e.DataBound("onDataBound").Sort("onSort"))
       .Selectable()
       .Sortable(sortable =>
       {
           sortable.AllowUnsort(true);
           sortable.SortMode(Kendo.Mvc.UI.GridSortMode.SingleColumn);
       })
       .Navigatable()
       .DataSource(dataSource => dataSource.SignalR()
        .Events(events => events.Error("error_handler"))
        .AutoSync(false)
        .Transport(trans => trans.Promise("hubStart").Hub("hub").Client(client => client.Create("create").Destroy("destroy")).Server(s => s.Read("ReadGroups")))
        .Schema(schema => schema.Model(model =>
        {
            model.Id(p => p.Id);
            model.Field(p => p.StatusIconName).Editable(false);
            model.Field(p => p.JobIconType).Editable(false);
            model.Field(p => p.ScheduleName).Editable(false);
            model.Field(p => p.SchedulerName).Editable(false);
            model.Field(p => p.NumAlerts).Editable(false);
            model.Field(p => p.TotalAlerts).Editable(false);
            model.Field(p => p.NumErrors).Editable(false);
            model.Field(p => p.NumExceptions).Editable(false);
            model.Field(p => p.BytesCopiedFormatted).Editable(false);
            model.Field(p => p.BytesQueuedFormatted).Editable(false);
            model.Field(p => p.NumActiveTasks).Editable(false);
            model.Field(p => p.QueuedActions).Editable(false);
        }))
        .Sort(sortfields =>
        {
            sortfields.Add(field => field.ScheduleName).Ascending();
            sortfields.Add(field => field.SchedulerName).Ascending();
        }
        )));

            
            #line default
            #line hidden
WriteLiteral("\r\n");

WriteLiteral("\r\n");

        }
    }
}
#pragma warning restore 1591
