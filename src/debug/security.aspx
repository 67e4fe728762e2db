<%@ Page Language="C#" Inherits="debug_security" %>
<!DOCTYPE html>
<html>
<head><title>Security</title></head>
<body>
  <form runat="server">
    <div id="divMessage" runat="server"></div>
    <div id="divContent" runat="server" visible="false">
      <a href="javascript:__doPostBack('clToggleGroupListing','')">Toggle group listing</a>
      <div id="divResults" runat="server"></div>
    </div>
  </form>
</body>
</html>
