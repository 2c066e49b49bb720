<%@ Control Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:EditBox ID="eb_DashboardTitle" runat="server" />
<wx:EditBox ID="eb_DashboardRefresh" runat="server" />
<wx:DropDownBox ID="ddbViewSetting" runat="server" />
<wx:EditBox ID="ebRefundType" runat="server" />
<wx:EditBox ID="ebPriority" runat="server" />
<wx:EditBox ID="ebBillingCycle" runat="server" />
