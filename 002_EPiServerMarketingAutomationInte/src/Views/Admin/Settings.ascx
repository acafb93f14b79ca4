<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="Settings.ascx.cs" Inherits="EPiServer.MarketingAutomationIntegration.Pardot.Views.Admin.Settings" %>
<script runat="server">
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        DataBind(); // fills the validators' texts
    }
</script>
<asp:PlaceHolder ID="uxSettings" runat="server" Visible="false">
    <p id="pErrorMessage" runat="server" visible="false"></p>
    <p id="pStatusMessage" runat="server" visible="false"><%= Translate("/EPiServer/pardot/admin/savedmessage") %></p>
    <p>
        <asp:Label ID="lblEmail" runat="server" AssociatedControlID="uxEmail" />
        <asp:TextBox ID="uxEmail" runat="server" />
        <asp:RequiredFieldValidator ID="emailRequired" runat="server" ControlToValidate="uxEmail" EnableClientScript="false" ErrorMessage='<%# Translate("/EPiServer/pardot/admin/emailrequired") %>' />
    </p>
    <p>
        <asp:Label ID="lblPassword" runat="server" AssociatedControlID="uxPassword" />
        <asp:TextBox ID="uxPassword" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="passwordRequired" runat="server" ControlToValidate="uxPassword" EnableClientScript="false" ErrorMessage='<%# Translate("/EPiServer/pardot/admin/passwordrequired") %>' />
    </p>
    <p>
        <asp:Label ID="lblUserKey" runat="server" AssociatedControlID="uxUserKey" />
        <asp:TextBox ID="uxUserKey" runat="server" />
        <asp:RequiredFieldValidator ID="userKeyRequired" runat="server" ControlToValidate="uxUserKey" EnableClientScript="false" ErrorMessage='<%# Translate("/EPiServer/pardot/admin/userkeyrequired") %>' />
    </p>
    <asp:Button ID="uxSave" runat="server" OnClick="uxSave_OnClick" />
</asp:PlaceHolder>
