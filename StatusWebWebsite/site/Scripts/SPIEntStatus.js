// SPIEntStatus.js: the client side of the status dashboard (Views/Status/EntStatus.cshtml).
// The view sets TraceJS, RootFolder, ImagesFolder and StatusErrorMessages before this script, and
// its grids, set up at document ready, use what this script defines: "hub" and "hubStart" (the
// hub proxy and the start promise of the group grid's SignalR data source) and the handlers below.

var hub = $.connection.JobStatusHub;

// The cells of a job's open detail panel (detail-template) and the field each one shows.
var DetFields = {
    DetItemsScanned: "ItemsScannedFormatted", DetItemsAdded: "ItemsAddedFormatted",
    DetNumEx: "NumExceptionsFormatted", DetBytesCopied: "BytesCopiedFormatted",
    DetFoldersScanned: "FoldersScannedFormatted", DetItemsReplaced: "ItemsReplacedFormatted",
    DetNumErrors: "NumErrorsFormatted", DetBytesTrans: "BytesTransmittedFormatted",
    DetItemsDeleted: "ItemsDeletedFormatted", DetNumAlerts: "NumAlertsFormatted",
    DetTotalJrnl: "TotalJournalEventsFormatted", DetItemsAltered: "ItemsAlteredFormatted",
    DetAllAlerts: "TotalAlertsFormatted", DetDuration: "DurationFormatted", DetDurationH: "DurationHeader",
    DetActiveTasks: "NumActiveTasksFormatted", DetActiveScans: "NumActiveScansFormatted",
    DetActiveScansH: "ActiveScansHeader", DetQueuedRetries: "QueuedRetriesFormatted",
    DetQueuedActions: "QueuedActionsFormatted", DetQueuedFolderScans: "QueuedFolderScansFormatted",
    DetQueuedFolderScansH: "FolderScansHeader", DetJobStartStopH: "JobStartStopTimeHeader",
    DetJobStartStop: "JobStartStopTime", DetBytesQueued: "BytesQueuedFormatted",
    DetQueuedStateScans: "QueuedStateScansFormatted", DetQueuedStateScansH: "StateScansHeader",
    DetNextExecutionH: "NextExecutionHeader", DetNextExecution: "NextExecution"
};

// Ids of the open rows of each grid (by element id) to open again once it is drawn again.
var ExpandedRows = {};

// The hub's calls to this page, added before start() so that the connection subscribes to the
// hub. create and destroy are handled by the group grid's data source, which adds its own handlers
// when the grid is set up.
hub.on("updateGroup", updateGroup);
hub.on("updateJob", updateJob);
hub.on("ReloadJobsForGroup", ReloadJobsForGroup);
hub.on("updateOfflineMsgs", updateOfflineMsgs);
hub.on("create", function () { });
hub.on("destroy", function () { });

if (TraceJS == "True") {
    $.connection.hub.logging = true;
}

var hubStart = $.connection.hub.start();

// A lost connection is started again after a pause, and the groups are read again.
$.connection.hub.disconnected(function () {
    setTimeout(function () {
        hubStart = $.connection.hub.start().done(function () {
            groupsGrid().dataSource.read();
        });
    }, 5000);
});

$(function () {
    // The view writes the messages HTML-encoded; the hub sends them as plain text.
    updateOfflineMsgs($("<div/>").html(StatusErrorMessages).text());
});

function updateOfflineMsgs(msg) {
    $("#panelOfflineMsgs").text(msg || "").toggle(!!msg);
}

function groupsGrid() {
    return $("#groupsgrid").data("kendoGrid");
}

function updateGroup(m) {
    var grid = groupsGrid();
    if (grid && !updateRow(grid, m, false)) {
        grid.dataSource.pushCreate(m);
    }
}

function updateJob(m) {
    var grid = $(document.getElementById("jobsgrid_" + m.GroupId)).data("kendoGrid");
    if (grid) {
        updateRow(grid, m, true);
    }
}

function ReloadJobsForGroup(groupId) {
    var grid = $(document.getElementById("jobsgrid_" + groupId)).data("kendoGrid");
    if (grid) {
        grid.dataSource.read();
    }
}

// The job grids' data source names no model id, so rows are found by their Id field.
function findItem(grid, id) {
    return $.grep(grid.dataSource.data(), function (item) { return item.Id == id; })[0];
}

// Puts the model's fields into the row's data item without a change event (which would draw the
// whole grid again and close its open rows), then writes the row's cells, its status icon, its
// command button and, for a job, its open detail panel. False when the grid has no such row.
function updateRow(grid, m, withDetail) {
    var item = findItem(grid, m.Id);
    if (!item) {
        return false;
    }
    $.each(m, function (field, value) { item[field] = value; });

    var row = grid.tbody.children("tr[data-uid='" + item.uid + "']");
    var cells = row.children("td:not(.k-hierarchy-cell)");
    $.each(grid.columns, function (i, col) {
        if (col.field && !col.template) {
            var text = col.format ? kendo.format(col.format, item[col.field]) : (item[col.field] == null ? "" : item[col.field]);
            cells.eq(i).html(col.encoded === false ? text : kendo.htmlEncode(text));
        }
    });
    row.find("img.StatusIcon").attr("src", ImagesFolder + item.StatusIconName);
    setCommand(row, item);

    var detail = row.next(".k-detail-row");
    if (withDetail && detail.length) {
        $.each(DetFields, function (cls, field) { detail.find("." + cls).text(item[field] == null ? "" : item[field]); });
        detail.find(".DetStatusDisplay").html(item.JobStatusDisplay);
    }
    return true;
}

// The command button shows the row's command and is hidden when the row has none, or when the
// user may not use it (Stop and Disable need the stop right, Start and Enable the start right).
function setCommand(row, item) {
    var name = item.CommandButtonName || "";
    var allowed = (name == "Stop" || name == "Disable") ? item.CanStop : item.CanStart;
    row.children(".SPICmd").toggleClass("SPIHidden", !(item.CommandPath && allowed))
        .find(".k-grid-Cmd").html("<span class='k-button-text'>" + kendo.htmlEncode(name) + "</span>");
}

// Just before a grid is drawn again (a read, a sort, a row added or removed): notes its open rows
// and ends the job grids inside them (a job grid whose read is still under way would otherwise
// fail when the answer comes). Rows noted and not yet opened again are kept.
function keepExpanded(grid) {
    var ids = ExpandedRows[grid.element.attr("id")] = ExpandedRows[grid.element.attr("id")] || [];
    grid.tbody.children("tr.k-master-row").each(function () {
        var id = grid.dataItem(this).Id;
        if ($(this).next(".k-detail-row").is(":visible") && $.inArray(id, ids) < 0) {
            ids.push(id);
        }
    });
    kendo.destroy(grid.tbody.children(".k-detail-row"));
}

// Once a grid is bound: sets each row's command button and opens again the rows that were open.
function rowsBound(grid) {
    if (!grid.keepsExpanded) {
        grid.keepsExpanded = true;
        grid.bind("dataBinding", function () { keepExpanded(grid); });
    }
    grid.tbody.children("tr[data-uid]").each(function () { setCommand($(this), grid.dataItem(this)); });
    var id = grid.element.attr("id");
    $.each(ExpandedRows[id] || [], function (i, rowId) {
        var item = findItem(grid, rowId);
        if (item) {
            grid.expandRow(grid.tbody.children("tr[data-uid='" + item.uid + "']"));
        }
    });
    delete ExpandedRows[id];
}

// The hub sends create for every group the connection may view when it connects, so a group can
// arrive twice (after the grid has read its groups): the first row takes the later copy's fields
// and the later copy is removed once the data source has finished adding it.
function onDataBound(e) {
    var grid = e.sender, seen = {}, dup = null;
    $.each(grid.dataSource.data(), function (i, item) {
        if (seen[item.Id] && !dup) {
            dup = item;
            $.each(item.toJSON(), function (field, value) { seen[item.Id][field] = value; });
        }
        seen[item.Id] = seen[item.Id] || item;
    });
    if (dup) {
        setTimeout(function () { grid.dataSource.remove(dup); }, 0);
    } else {
        rowsBound(grid);
    }
}

function onJobDataBound(e) {
    rowsBound(e.sender);
}

// Sorting draws the grid again; its open rows are kept by keepExpanded.
function onSort(e) {
}

function onJobSort(e) {
}

function error_handler(e) {
    var message = "";
    if (e.errors) {
        $.each(e.errors, function (key, value) {
            if ("errors" in value) {
                $.each(value.errors, function () { message += this + "\n"; });
            }
        });
    } else {
        message = e.errorThrown || (e.xhr && e.xhr.message) || e.status;
    }
    alert("Errors:\n" + message);
}

// Opens the row's command page (CommandPath is relative to the site) in the command window. A job
// grid sits in its group's row: the click stops there, so the group grid does not take it too.
function cmdJobOnClick(e) {
    e.preventDefault();
    e.stopPropagation();
    var item = this.dataItem($(e.currentTarget).closest("tr"));
    if (!item.CommandPath) {
        return;
    }
    var win = $("#winCommand").data("kendoWindow");
    $("#iframeDialog").attr("src", RootFolder + item.CommandPath);
    // ScheduleName comes HTML-encoded from the server.
    win.title({ text: kendo.htmlEncode(item.CommandButtonName) + " - " + item.ScheduleName, encoded: false });
    win.center().open();
}
