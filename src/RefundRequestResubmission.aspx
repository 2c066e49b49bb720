<%@ Page Language="C#" Inherits="Welririx.Billing.RefundRequestResubmission" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<body>
    <form runat="server">
        <wx:NavigationBar ID="nbResubmission" runat="server" />
        <wx:GroupArea ID="gaOuter" runat="server">
            <wx:GroupArea ID="gaAccountRefundInformation" runat="server">
                <wx:EditBox ID="ebAccount" runat="server" />
                <wx:EditBox ID="ebAmount" runat="server" />
                <wx:EditBox ID="ebRefundReasonCode" runat="server" />
                <wx:EditBox ID="ebRefundReasonDescription" runat="server" />
                <wx:EditBox ID="ebRefundTypeCode" runat="server" />
                <wx:EditBox ID="ebRefundTypeDescription" runat="server" />
                <wx:EditBox ID="ebRefundTypeDesignation" runat="server" />
                <wx:EditBox ID="ebRejectedBy" runat="server" />
                <wx:EditBox ID="ebRejectionDate" runat="server" Bind="RefundApproval.ApprovalDateTime" />
            </wx:GroupArea>
            <wx:UserControlContainer ID="UCCApproveRejectComments" runat="server" />
            <wx:UserControlContainer ID="uccCommentsAll" runat="server">
                <wx:HTMLComments ID="HTMLResubmissionComments" runat="server" />
            </wx:UserControlContainer>
            <wx:Button ID="btnResubmit" runat="server" />
            <wx:Button ID="btnClear" runat="server" />
            <wx:Button ID="Button1" runat="server" />
            <wx:Button ID="Button2" runat="server" />
            <wx:Button ID="Button3" runat="server" />
            <wx:Button ID="Button4" runat="server" />
            <wx:Button ID="Button5" runat="server" />
            <wx:Button ID="Button6" runat="server" />
            <wx:Button ID="Button7" runat="server" />
        </wx:GroupArea>
    </form>
</body>
</html>
