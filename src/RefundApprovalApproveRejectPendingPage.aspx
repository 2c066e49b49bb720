<%@ Page Language="C#" Inherits="Welririx.Billing.RefundApprovalApproveRejectPendingPage" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<body>
    <form runat="server">
        <wx:NavigationBar ID="nbApproval" runat="server" />
        <wx:GroupArea ID="gaOuter" runat="server">
            <wx:GroupArea ID="gaAccountRefundInformation" runat="server">
                <wx:EditBox ID="ebAccount" runat="server" />
                <wx:EditBox ID="ebAmount" runat="server" />
                <wx:EditBox ID="ebRefundReasonCode" runat="server" />
                <wx:EditBox ID="ebRefundReasonDescription" runat="server" />
                <wx:EditBox ID="ebRefundPriorityCode" runat="server" />
                <wx:EditBox ID="ebRefundPriorityDescription" runat="server" />
                <wx:EditBox ID="ebRefundTypeCode" runat="server" />
                <wx:EditBox ID="ebRefundTypeDescription" runat="server" />
                <wx:EditBox ID="ebRefundTypeDesignation" runat="server" />
                <wx:EditBox ID="ebSubmittedBy" runat="server" />
                <wx:EditBox ID="ebSubmissionDate" runat="server" />
            </wx:GroupArea>
            <wx:UserControlContainer ID="uccCommentsAll" runat="server">
                <wx:HTMLComments ID="HTMLApproveRejectComments" runat="server" />
            </wx:UserControlContainer>
            <wx:Button ID="btnApprove" runat="server" />
            <wx:Button ID="btnReject" runat="server" />
            <wx:Button ID="btnClear" runat="server" />
        </wx:GroupArea>
    </form>
</body>
</html>
