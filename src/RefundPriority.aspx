<%@ Page Language="C#" Inherits="Welririx.Billing.RefundPriority" %>
<%@ Register TagPrefix="wx" Namespace="Welririx.UI.Web.Controls" Assembly="Welririx" %>
<html>
<body>
    <form runat="server">
        <wx:EditBox ID="ebPriority" runat="server" />
    </form>
</body>
</html>
