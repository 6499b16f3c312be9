<%@ Page Language="C#" Inherits="CysaRix.Host.Pages.SignInPage, CysaRix.Host" %>
<%-- Stand-in for signing in to SharePoint: pick a user of the users file. --%>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>Sign In</title></head>
<body>
  <form id="aspnetForm" runat="server">
    <h1>Sign In</h1>
    <p><asp:Label ID="Current" runat="server" /></p>
    <asp:RadioButtonList ID="Users" runat="server" />
    <asp:Button ID="SignInButton" runat="server" Text="Sign In" OnClick="SignIn" />
    <asp:Button ID="SignOutButton" runat="server" Text="Sign Out" OnClick="SignOut" />
  </form>
</body>
</html>
