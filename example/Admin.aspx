<%@ Page Language="C#" %>
<%@ Register TagPrefix="provider" TagName="Settings" Src="~/Views/Admin/Settings.ascx" %>
<!DOCTYPE html>
<html>
<head><title>Admin: connector settings</title></head>
<body>
    <h1>Connector settings</h1>
    <form runat="server">
        <provider:Settings runat="server" />
    </form>
    <p><a href="Form.aspx">Form</a> | <a href="Personalisation.aspx">Personalisation</a></p>
</body>
</html>
