<%@ Control Language="C#" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:EditBox ID="eb_DashboardTitle" runat="server" />
<wx:EditBox ID="eb_DashboardRefresh" runat="server" />
<wx:DropDownBox ID="ddbViewSetting" runat="server" />
<wx:EditBox ID="ebApprovalAmtFrom" runat="server" />
<wx:EditBox ID="ebApprovalAmtTo" runat="server" />
