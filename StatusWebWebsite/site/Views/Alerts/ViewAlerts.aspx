<%@ Page Title="SureSync Status Web Alerts" Language="C#" MasterPageFile="~/Site.Master" CodeBehind="ViewAlerts.aspx.cs" Inherits="StatusWebWebsite.Views.Alerts.ViewAlerts" %>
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
                <td style="padding:12px;">
                    <div style="min-width:300px;">
                        <h3>Alerts for 
                            <asp:Literal ID="lblJobName" runat="server"></asp:Literal>
                        </h3>
                        <asp:Literal ID="lblServer" runat="server"></asp:Literal>
                        <br />                        
                        <asp:CheckBox ID="chkIncludeResolved" runat="server" Text="Include Resolved Alerts" Checked="False" AutoPostBack="False" />
                        <br />
                        <asp:CheckBox ID="chkOnlyLastExec" runat="server" ToolTip="If Checked, the date range is ignored" Text="Display only last job execution" Checked="False" AutoPostBack="False" />
                    </div>
                </td>
                <td style="padding:12px;">
                    Lowest Date/Time to select:
                    <br />
                    <telerik:RadDateTimePicker ID="timeLow" runat="server" Width="220px" MinDate="2017-01-01" MaxDate="2100-01-01"></telerik:RadDateTimePicker>
                    <br />
                    <br />
                    Highest Date/Time to select:
                    <br />
                    <telerik:RadDateTimePicker ID="timeHigh" runat="server" Width="220px" MinDate="2017-01-01" MaxDate="2100-01-01"></telerik:RadDateTimePicker>
                </td>
                <td style="padding:12px;">
                    <telerik:RadButton runat="server" ButtonType="SkinnedButton" ID="btnRefresh" Text="Refresh" RenderMode="Native" OnClick="btnRefresh_Click"></telerik:RadButton>
                </td>
            </tr>
        </table>
    </div>

    <div>
        <telerik:RadButton runat="server" ButtonType="SkinnedButton" ID="btnCheckAllRetry" Text="Check all items for Retry" RenderMode="Native" Visible="False"></telerik:RadButton>

        <telerik:RadButton runat="server" ButtonType="SkinnedButton" ID="btnCheckAllResolved" Text="Check all items as Resolved" RenderMode="Native" Visible="False"></telerik:RadButton>

        <telerik:RadButton runat="server" ButtonType="SkinnedButton" ID="btnPerformActions" Text="Perform Requested Actions" RenderMode="Native" OnClick="btnPerformActions_Click"></telerik:RadButton>

    </div>
    <uc1:WebErrorMessage runat="server" ID="WebErrorMessage" />

    <telerik:RadGrid ID="gridAlerts" runat="server" AllowPaging="True" PageSize="100" AllowSorting="True"
        ItemType="StatusWebWebsite.Models.AlertModel" AutoGenerateColumns="False" GridLines="Both"
        OnNeedDataSource="gridAlerts_NeedDataSource">
        <HeaderContextMenu EnableAutoScroll="True"></HeaderContextMenu>
        <MasterTableView GridLines="Both" DataKeyNames="AlertId,MFTAlertId" PagerStyle-PageSizes="50,100,500,1000" ItemType="StatusWebWebsite.Models.AlertModel">
            <HeaderStyle HorizontalAlign="Center" />
            <ItemStyle HorizontalAlign="Left" />
            <Columns>
                <telerik:GridTemplateColumn HeaderText="Retry" AllowFiltering="False" Groupable="False" ShowFilterIcon="False">
                    <ItemTemplate>
                        
                        <asp:CheckBox ID="chkRetry" runat="server" ToolTip="Check to schedule a retry of this file." Text="" AutoPostBack="False"
                            Checked='<%# Eval("RetryEvent") %>' Visible='<%# Eval("AllowRetry") %>' />
                    </ItemTemplate>
                    <ItemStyle HorizontalAlign="Center" />
                    <HeaderStyle Width="60px" />
                </telerik:GridTemplateColumn>
                <telerik:GridTemplateColumn HeaderText="Resolved" AllowFiltering="False" Groupable="False" ShowFilterIcon="False">
                    <ItemTemplate>
                        <asp:CheckBox ID="chkResolved" runat="server" Text="" AutoPostBack="False"
                            Checked='<%# Eval("IsResolved") %>' Enabled='<%# !(bool)Eval("IsResolvedOriginal") %>' ToolTip='<%# Eval("IsResolvedTooltip") %>' />
                    </ItemTemplate>
                    <ItemStyle HorizontalAlign="Center" />
                    <HeaderStyle Width="60px" />
                </telerik:GridTemplateColumn>
                <telerik:GridBoundColumn HeaderText="Local Time" HtmlEncode="False" DataField="EventTimeLocal" SortExpression="StatusAlert.EventTime">
                    <ItemStyle HorizontalAlign="Center" />
                    <HeaderStyle Width="80px" />
                </telerik:GridBoundColumn>
                <telerik:GridBoundColumn HeaderText="Alert Type" DataField="AlertTypeText">
                    <ItemStyle HorizontalAlign="Center" />
                    <HeaderStyle Width="90px" />
                </telerik:GridBoundColumn>
                <telerik:GridBoundColumn HeaderText="Message" DataField="StatusAlert.Message">
                    <HeaderStyle Width="300px" />
                </telerik:GridBoundColumn>
                <telerik:GridBoundColumn HeaderText="Path" DataField="StatusAlert.DisplayPath">
                    <HeaderStyle Width="300px" />
                </telerik:GridBoundColumn>
            </Columns>
        </MasterTableView>
        <ClientSettings Selecting-AllowRowSelect="True">
            <Scrolling AllowScroll="False" UseStaticHeaders="True" />
            <Resizing AllowColumnResize="True" EnableRealTimeResize="True" />
        </ClientSettings>
    </telerik:RadGrid>
</asp:Panel>

</asp:Content>
