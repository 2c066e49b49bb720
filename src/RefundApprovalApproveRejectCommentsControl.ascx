<%@ Control Language="C#" Inherits="Welririx.Billing.RefundApprovalApproveRejectCommentsControl" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<wx:GroupArea ID="gaApproveRejectComments" runat="server">
    <wx:HTMLComments ID="HTMLApproveRejectComments" runat="server" Bind="RefundApproval.ApprovalComments.Text" />
</wx:GroupArea>
