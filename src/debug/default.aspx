<%@ Page Language="C#" Inherits="debug_Default" %>
<!DOCTYPE html>
<html>
<head><title>Debug</title></head>
<body>
  <form runat="server">
    <div id="divMessage" runat="server"></div>
    <div id="divContent" runat="server" visible="false">
      <a href="javascript:__doPostBack('clClearCache','')">Clear cache</a> |
      <a href="javascript:__doPostBack('clToggleMode','')">Toggle authentication mode</a> |
      <a href="?ToggleMembers=1">Show group members</a>
      <div id="divResults" runat="server"></div>
    </div>
  </form>
</body>
</html>
