<%@ Page Language="C#" Inherits="Example.FormPage" %>
<!DOCTYPE html>
<html>
<head><title>Form</title></head>
<body>
    <h1>Form</h1>
    <p><%= Server.HtmlEncode(Message) %></p>
    <form method="post" action="Form.aspx">
        <p><label for="email">Email</label> <input id="email" name="email" /></p>
        <p><label for="first__name">First name</label> <input id="first__name" name="first__name" /></p>
        <p><label for="last__name">Last name</label> <input id="last__name" name="last__name" /></p>
        <p><label for="favourite__colour">Favourite colour</label> <input id="favourite__colour" name="favourite__colour" /></p>
        <button type="submit" name="post" value="form">Send as a form post</button>
        <button type="submit" name="post" value="object">Save through SaveObject</button>
    </form>
    <p><a href="Admin.aspx">Admin</a> | <a href="Personalisation.aspx">Personalisation</a></p>
</body>
</html>
