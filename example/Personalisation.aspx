<%@ Page Language="C#" Inherits="Example.PersonalisationPage" %>
<!DOCTYPE html>
<html>
<head><title>Personalisation</title></head>
<body>
    <h1>What the host asks the provider</h1>
    <pre><%= Server.HtmlEncode(Report()) %></pre>
    <p><a href="Admin.aspx">Admin</a> | <a href="Form.aspx">Form</a></p>
</body>
</html>
