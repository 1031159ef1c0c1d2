<%@ Page Title="Status Web - MFT Job Logs" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" CodeBehind="ViewMFTLog.aspx.cs" Inherits="StatusWebWebsite.Views.JobLog.ViewMFTLog" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<%@ Register Src="~/Controls/WebErrorMessage.ascx" TagPrefix="uc1" TagName="WebErrorMessage" %>
<asp:Content ID="Content1" ContentPlaceHolderID="head" runat="server">
</asp:Content>
<asp:Content ID="Content2" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">

    <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server">
        <AjaxSettings>
            <telerik:AjaxSetting AjaxControlID="panelPage">
                <UpdatedControls>
                    <telerik:AjaxUpdatedControl ControlID="panelPage" />
                </UpdatedControls>
            </telerik:AjaxSetting>
        </AjaxSettings>
    </telerik:RadAjaxManagerProxy>

<asp:Panel ID="panelPage" runat="server">

    <div class="SoftHighlightPanel">
        <table>
            <tr>
                <td style="padding:12px;vertical-align:top;">
                    <div style="min-width:400px;">
                        <h3>SureSync MFT Log</h3>
                        <asp:Literal ID="lblLogHeader" runat="server"></asp:Literal>                        
                        <br />
                        <telerik:RadComboBox ID="comboJobs" runat="server" Width="400px"
                            DataTextField="DisplayName" DataValueField="ExecId"
                            DropDownAutoWidth="Enabled"
                            OnSelectedIndexChanged="comboJobs_SelectedIndexChanged"
                            OnDataBinding="comboJobs_DataBinding">
                        </telerik:RadComboBox>
                    </div>
                </td>
                <td style="padding:12px;vertical-align:top;">
                    <asp:CheckBox ID="chkShowDetails" runat="server" Text="Display Details" Checked="false" AutoPostBack="false" />
                    <br />
                    <asp:CheckBox ID="chkShowTrace" runat="server" ToolTip="This option forces the display of details. " Text="Display Trace Entries" Checked="false" AutoPostBack="false" />
                    <br />
                    <br />
                    File Name to select:
                    <br />
                    <telerik:RadTextBox ID="txtFileName" runat="server" Width="200px"></telerik:RadTextBox>
                </td>
                <td style="padding:12px;vertical-align:top;">
                    <asp:CheckBox ID="chkShowAdds" runat="server" ToolTip="Requires the display of details. " Text="Display Adds" Checked="true" AutoPostBack="false" />
                    <br />
                    <asp:CheckBox ID="chkShowReplaces" runat="server" ToolTip="Requires the display of details. " Text="Display Replaces" Checked="true" AutoPostBack="false" />
                    <br />
                    <asp:CheckBox ID="chkShowDeletes" runat="server" ToolTip="Requires the display of details. " Text="Display Deletes" Checked="true" AutoPostBack="false" />
                    <br />
                    <asp:CheckBox ID="chkShowAlters" runat="server" ToolTip="Requires the display of details. " Text="Display Alters" Checked="true" AutoPostBack="false" />
                </td>
                <td style="padding:12px;vertical-align:top;">
                    Lowest date/time to include:
                    <br />
                    <telerik:RadDateTimePicker ID="dateLowDate" runat="server" Width="200px"></telerik:RadDateTimePicker>
                    <br />
                    <br />
                    Latest date/time to include:
                    <br />
                    <telerik:RadDateTimePicker ID="dateHighDate" runat="server" Width="200px"></telerik:RadDateTimePicker>
                </td>
                <td style="padding:12px;">
                    <telerik:RadButton ID="btnRefresh" runat="server" ButtonType="SkinnedButton" Text="Refresh" RenderMode="Native" OnClick="btnRefresh_Click"></telerik:RadButton>
                </td>
            </tr>
            <tr>
                <td>
                    <asp:Panel ID="panelSegments" runat="server" Visible="false">
                        <div style="max-width:500px;">                            
                            The log display exceeds the maximum number of rows
                            that can be returned in a single query.
                            Select the desired segment and then click "Refresh"
                            to display a new segment.
                            Exports only include the current segment.
                        </div>
                    </asp:Panel>
                </td>
                <td>
                    <asp:Panel ID="panelSegments2" runat="server" Visible="false">
                        <asp:Literal ID="lblRecordCount" runat="server"></asp:Literal>
                        <br />
                        Segment Number: 
                        <telerik:RadComboBox ID="comboSegments" runat="server"></telerik:RadComboBox>
                    </asp:Panel>
                </td>
            </tr>
        </table>


    </div>
    <uc1:WebErrorMessage runat="server" ID="WebErrorMessage" />

    <telerik:RadGrid ID="gridLog" runat="server" AllowPaging="true" AllowSorting="true"
        ItemType="StatusWebWebsite.Models.MFTLogModel"
        AutoGenerateColumns="false" GridLines="Both" PageSize="20"
        OnNeedDataSource="gridLog_NeedDataSource"
        OnBiffExporting="gridLog_BiffExporting"
        OnItemCommand="gridLog_ItemCommand">
        <ExportSettings IgnorePaging="true" HideStructureColumns="true" ExportOnlyData="true" FileName="JobLog" OpenInNewWindow="true">
            <Pdf PageHeight="8.5in" PageWidth="11in" PageLeftMargin="0.5in" PageRightMargin="0.5in"
                PaperSize="Letter" PageTitle="Job Log" PageBottomMargin="0.75in" PageTopMargin="0.5in" />
            <Excel Format="Biff" />
            <Word Format="Docx" />
            <Csv ColumnDelimiter="Tab" FileExtension="txt" RowDelimiter="NewLine" />
        </ExportSettings>
        <HeaderContextMenu EnableAutoScroll="true"></HeaderContextMenu>
        <MasterTableView CommandItemDisplay="None" GridLines="Both" DataKeyNames="" UseAllDataFields="true"
            ItemType="StatusWebWebsite.Models.MFTLogModel">
            <PagerStyle PageSizes="20,50,100" />
            <HeaderStyle HorizontalAlign="Center" />
            <ItemStyle HorizontalAlign="Left" />
            <NoRecordsTemplate>
                <asp:Panel runat="server" SkinID="HighlightPanel">
			        No records have been found that match your criteria. 
                    Update your filters at the top of this page and click "Refresh".
                </asp:Panel>
            </NoRecordsTemplate>
            <NestedViewTemplate>                
                <div class="SoftHighlightPanel">
                    <%# HttpUtility.HtmlEncode(Eval("EventTimeFormatted")) %>
                    <br />
                    <table>
                        <tr>
                            <td style="text-align:right;padding-right:8px;">
                                Message:
                            </td>
                            <td>
                                <%# Eval("EventDesc") %>
                            </td>
                        </tr>
                        <tr>
                            <td style="text-align:right;padding-right:8px;">
                                File Name:
                            </td>
                            <td>
                                <%# HttpUtility.HtmlEncode(Eval("FileName")) %>
                            </td>
                        </tr>
                        <tr>
                            <td style="text-align:right;padding-right:8px;">
                                Destination Folder:
                            </td>
                            <td>
                                <%# HttpUtility.HtmlEncode(Eval("DestFolder")) %>
                            </td>
                        </tr>
                        <tr>
                            <td style="text-align:right;padding-right:8px;">
                                Source Folder:
                            </td>
                            <td>
                                <%# HttpUtility.HtmlEncode(Eval("SourceFolder")) %>
                            </td>
                        </tr>
                        <tr>
                            <td style="text-align:right;padding-right:8px;">
                                Bytes Copied:
                            </td>
                            <td>
                                <%# HttpUtility.HtmlEncode(Eval("BytesCopied")) %>
                            </td>
                        </tr>
                        <tr>
                            <td style="text-align:right;padding-right:8px;">
                                Bytes Transmitted:
                            </td>
                            <td>
                                <%# HttpUtility.HtmlEncode(Eval("BytesTransmittedFormatted")) %>
                            </td>
                        </tr>
                        <tr>
                            <td style="text-align:right;padding-right:8px;">
                                Duration:
                            </td>
                            <td>
                                <%# HttpUtility.HtmlEncode(Eval("DurationDisplay")) %>
                            </td>
                        </tr>
                    </table>
                </div>
            </NestedViewTemplate>
            <Columns>
                <telerik:GridTemplateColumn HeaderText="" AllowFiltering="false" Groupable="false"
                    SortExpression="EventIconPath" UniqueName="EventIconPath" ShowFilterIcon="false">
                    <ItemTemplate>
                        <asp:Image runat="server" CssClass="StatusIcon" ImageUrl='<%# Eval("EventIconPath") %>' />
                    </ItemTemplate>
                    <ItemStyle HorizontalAlign="Center" />
                    <HeaderStyle Width="30px" />
                </telerik:GridTemplateColumn>
                <telerik:GridBoundColumn HeaderText="Local Time" DataField="EventTimeMultiLine"
                    SortExpression="EventTime" UniqueName="EventTimeMultiLine">
                    <ItemStyle HorizontalAlign="Center" />
                    <HeaderStyle Width="80px" />
                </telerik:GridBoundColumn>
                <telerik:GridBoundColumn HeaderText="Local Time" Visible="false" DataField="EventTime"
                    SortExpression="EventTime" UniqueName="EventTime">
                    <ItemStyle HorizontalAlign="Center" />
                    <HeaderStyle Width="80px" />
                </telerik:GridBoundColumn>
                <telerik:GridBoundColumn HeaderText="Event Description" DataField="EventDesc" UniqueName="EventDesc">
                    <ItemStyle HorizontalAlign="Left" />
                    <HeaderStyle Width="300px" />
                </telerik:GridBoundColumn>
                <telerik:GridBoundColumn HeaderText="Event Description" Visible="false" DataField="EventDescForExport" UniqueName="EventDescForExport">
                    <ItemStyle HorizontalAlign="Left" />
                    <HeaderStyle Width="300px" />
                </telerik:GridBoundColumn>
                <telerik:GridBoundColumn HeaderText="File Name" DataField="FileName" HtmlEncode="true">
                    <ItemStyle HorizontalAlign="Left" />
                    <HeaderStyle Width="100px" />
                </telerik:GridBoundColumn>
                <telerik:GridBoundColumn HeaderText="Bytes Copied" DataField="BytesCopied">
                    <ItemStyle HorizontalAlign="Right" />
                    <HeaderStyle Width="80px" />
                </telerik:GridBoundColumn>
                <telerik:GridBoundColumn HeaderText="Duration" DataField="DurationDisplay">
                    <ItemStyle HorizontalAlign="Right" />
                    <HeaderStyle Width="80px" />
                </telerik:GridBoundColumn>
                <telerik:GridBoundColumn HeaderText="Destination Folder" DataField="DestFolder" HtmlEncode="true">
                    <HeaderStyle Width="200px" />
                </telerik:GridBoundColumn>
            </Columns>
        </MasterTableView>
        <ClientSettings>
            <Selecting AllowRowSelect="true" />
            <Scrolling AllowScroll="false" UseStaticHeaders="true" />
            <Resizing AllowColumnResize="true" EnableRealTimeResize="true" />
        </ClientSettings>
    </telerik:RadGrid>
</asp:Panel>

    <div>
        <p>
            <telerik:RadButton ID="btnExportExcel" runat="server" ButtonType="SkinnedButton" Width="150px" Text="Export to Excel" RenderMode="Native" OnClick="btnExportExcel_Click"></telerik:RadButton>


            <telerik:RadButton ID="btnExportCSV" runat="server" ButtonType="SkinnedButton" Width="150px" Text="Export to CSV" RenderMode="Native" OnClick="btnExportCSV_Click"></telerik:RadButton>
        </p>
    </div>

</asp:Content>
